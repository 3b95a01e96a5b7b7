namespace LorraTia.PostgresProvider
{
    /// <summary>
    /// Row shape for information_schema.tables; property names match the column names for Query&lt;T&gt;.
    /// </summary>
    public class InformationSchemaTables
    {
        public string table_catalog { get; set; }
        public string table_schema { get; set; }
        public string table_name { get; set; }
        public string table_type { get; set; }
    }
}
