namespace LorraTia.PostgresProvider
{
    /// <summary>
    /// One statement with its parameters for NonQuery_Batch; only the first item's TableName is
    /// read, to label errors.
    /// </summary>
    public class SqlAndParamsBatch
    {
        public string TableName { get; set; }
        public string Sql { get; set; }
        public Parameters Parameters { get; set; }
    }
}
