namespace LorraTia.DataAccessLayer.Models
{
    /// <summary>
    /// Connection kinds. Only Advantage_DataDictionary is assigned in this code.
    /// </summary>
    public enum ConnxType
    {
        Advantage_DataDictionary,
        Advantage_DataDictionary_Enc,
        Advantage_FreeTable,
        ABACUSOLEDB,
        // What the data-access relay (015) sets on the calls it receives: like
        // Advantage_DataDictionary_Enc, it runs them here instead of relaying them again.
        AbacusWeb = Advantage_DataDictionary_Enc
    }
}
