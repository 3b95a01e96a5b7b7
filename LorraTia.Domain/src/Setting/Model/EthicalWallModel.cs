/*
 * Plain holder for the pk, mode, config and enabled values of one row; every one of them can be
 * null.
 */
namespace LorraTia.Domain.Setting.Model
{
    public class EthicalWallModel
    {
        public long? pk { get; set; }
        public int? mode {get; set;}
        public string config {get; set;}
        public bool? enabled {get;set;}
    }
}
