namespace LorraTia.Domain.Zip.Model
{
    /// <summary>One postal code row: the code with its city and state.</summary>
    public class ZipModel
    {
        public long? pk { get; set; }
        public string zipCode { get; set; }
        public string city { get; set; }
        public string state { get; set; }
    }
}
