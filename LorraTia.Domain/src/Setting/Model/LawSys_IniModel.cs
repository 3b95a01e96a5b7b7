/*
 * Holds the section, key, comment and value strings of one setting entry, with no logic.
 */
namespace LorraTia.Domain.Setting.Model
{
    public class LawSys_IniModel
    {
        public string section { get; set; }
        public string key { get; set; }
        public string comment { get; set; }
        public string value { get; set; }
    }
}
