// Joined from TeltaLix/src/cls_TableDatastructs.cs (TeltaLix.TableSchema): the same class, here in 013's Models.
namespace LorraTia.DataAccessLayer.Models
{
    public class TableSchema
    {
        public string table_schema { get; set; }
        public string table_catalog { get; set; }
        public string table_name { get; set; }
        public string column_name { get; set; }
        public int ordinal_position { get; set; }
        public string data_type { get; set; }
        public int character_maximum_length { get; set; }
    }
}
