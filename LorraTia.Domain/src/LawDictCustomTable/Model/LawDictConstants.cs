namespace LorraTia.Domain.LawDictCustomTable.Model
{
    public static class LawDictConstants
    {
        /// <summary>Key of the custom table's entry in the table map built for it.</summary>
        public const string CUSTOM_TABLE = "CustomTable";

        /// <summary>The custom tables' key field, as the custom table model map names it.</summary>
        public const string PrimaryKey = "PK";
    }
}
