/*
 * A plain property bag with a long key and four string fields, holding no logic.
 */
namespace LorraTia.AdvantageProvider
{
    public class LawPersistModel
    {
        public long pk { get; set; }
        public string Operator { get; set; }
        public string json { get; set; }
        public string note { get; set; }
        public string Name { get; set; }
 
    }
}
