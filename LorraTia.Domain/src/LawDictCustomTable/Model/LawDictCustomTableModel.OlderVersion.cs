/*
 * Holds one row of the LawDict table as read by LawDictCustomTableModelMap, which fills only pk
 * and TabText, so every other property stays null after mapping. pk is null when the stored key
 * does not parse as a long.
 */
using System;

namespace LorraTia.Domain.LawDictCustomTable.Model
{
    public class LawDictCustomTableModel
    {

        public System.Nullable<long> pk { get; set; }

        public string DbfAlias { get; set; }
        public string FieldName { get; set; }
        public string FieldType { get; set; }
        public string FieldLen { get; set; }
        public string FieldDec { get; set; }
        public string Display { get; set; }
        public string Descript { get; set; }
        public string Picture { get; set; }
        public string Valid { get; set; }
        public string ListBox { get; set; }
        public string Reader { get; set; }
        public string FieldNum { get; set; }
        public string TabText { get; set; }

    }
}
