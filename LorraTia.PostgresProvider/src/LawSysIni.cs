/*
 * Row holder for Query<T>, which fills each property from a result column of exactly the same
 * name.
 */
namespace LorraTia.PostgresProvider
{
    public class LawSysIni
    {
        public long pk { get; set; }
        public string section { get; set; }
        public string key { get; set; }
        public string comment { get; set; }
        public string value { get; set; }
        public string data { get; set; }
    }
}
