/*
 * Row shapes for the generic ExecuteReader and QueryAbacusFreeFile mappers, whose property names
 * must match the returned column names.
 */
namespace LorraTia.AdvantageProvider
{
    public class SystemColumns
    {
        public string Name { get; set; }
        public int Field_Num { get; set; }
        /// <summary>
        /// Holds one of the ADSFieldType codes; a column mapped here is set through reflection, so
        /// its value must be accepted as that enum type.
        /// </summary>
        public AdvantageFieldTypes.ADSFieldType Field_Type { get; set; }
        public int Field_Length { get; set; }
        public int Field_Decimal { get; set; }
        public int Field_Min_Value { get; set; }
        public int Field_Max_Value { get; set; }
        public bool Field_Can_Be_Null { get; set; }
        public string Field_Default_Value { get; set; }
        public string Field_Validation_Msg { get; set; }
        public string Comment { get; set; }
        public string Parent { get; set; }
    }

    public class SystemTables
    {
        public string Name { get; set; }
        public string Table_Primary_Key { get; set; }
        public string Table_Relative_Path { get; set; }
    }

    public class SystemTable
    {
        public long Field_Count { get; set; }
    }


}
