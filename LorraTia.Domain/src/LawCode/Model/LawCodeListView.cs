namespace LorraTia.Domain.LawCode.Model
{
    /// <summary>The law code columns that list views show beside a record.</summary>
    public class LawCodeListView
    {
        public string description { get; set; }
        public string codeType { get; set; }
        public string color { get; set; }
    }
}
