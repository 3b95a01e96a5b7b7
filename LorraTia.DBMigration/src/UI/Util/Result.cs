namespace LorraTia.DBMigration.UI.Util
{
    /// <summary>
    /// Outcome of one database in the silent path (ResultsWindow).
    /// </summary>
    public enum Result
    {
        Cancelled,
        Success,
        Failed
    }
}
