/*
 * Holds one LawSysIni row: a nullable pk plus section, key, comment, value and data text.
 */
namespace LorraTia.Domain.Setting.Model
{
    public class LawSysIniModel
    {
        public long? pk { get; set; }
        public string section { get; set; }
        public string key { get; set; }
        public string comment { get; set; }
        public string value { get; set; }
        public string data { get; set; }
    }

}
