using NpgsqlTypes;

namespace LorraTia.PostgresProvider
{
    /// <summary>
    /// Column shape of a destination table, as the migration (012) describes each column it creates.
    /// </summary>
    public class InformationSchemaColumns
    {
        public string column_name { get; set; }
        public int maximum_length { get; set; }
        public int numeric_precision { get; set; }
        public int numeric_scale { get; set; }
        public NpgsqlDbType SytemDBType_data_type { get; set; }
    }
}
