namespace LorraTia.DataAccessLayer.Models
{
    /// <summary>
    /// Adds the key field names to every member inherited from TableSchema.
    /// </summary>
    public class SisterTableSchema : TableSchema
    {

        /// <summary>
        /// Some tables have composit keys.
        /// </summary>
        public string pk_fieldname { get; set; }

        public string fk_fieldname { get; set; }
    }
}
