namespace LorraTia.AdvantageProvider
{
    /// <summary>
    /// The numbers are fixed so that any stored or serialized value keeps its meaning. No shown
    /// code switches on this enum.
    /// </summary>
    public enum ConnxType
    {
        Advantage_DataDictionary = 0,
        Advantage_DataDictionary_Enc = 1,
        Advantage_FreeTable = 2,
        // The name the migration settings (012) use for the free-table connection.
        AdvantageTablesFreeTable = Advantage_FreeTable
    }
}
