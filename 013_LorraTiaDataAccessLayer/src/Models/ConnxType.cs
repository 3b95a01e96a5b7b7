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
        ABACUSOLEDB
    }
}
