/*
 * Holds one query entry's uid, id and description for drop-downs.
 */
namespace ModuleB.Models
{
    public class ILawQueryModel
    {
        public string uid { get; set; }
        public string id { get; set; }
        public string description { get; set; }
    }
}
