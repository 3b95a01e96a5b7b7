/*
 * Holds one law dictionary row as strings, with pk as the only typed value. LawDictModelMap fills
 * it from a result row, and pk is null when the stored key does not parse as a long.
 */
namespace LorraTia.Domain.LawDict.Model
{
    public class LawDictModel
    {
        public long? pk { get; set; }
        public string tableName { get; set; }
        public string fieldName { get; set; }
        public string fieldType { get; set; }
        public string fieldLength { get; set; }
        public string fieldDecimals { get; set; }
        public string displayText { get; set; }
        public string description { get; set; }
        public string picture { get; set; }
        public string validation { get; set; }
        public string listbox { get; set; }
        public string reader { get; set; }
        public string fieldNum { get; set; }
        public string access { get; set; }

    }
}
