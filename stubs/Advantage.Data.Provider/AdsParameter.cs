// Stand-in for Advantage.Data.Provider.AdsParameter (Advantage Database Server ADO.NET provider).
// Names are used as written (":name" or "name"); SQLite binds both to ":name" in the SQL.
using System.Data;

namespace Advantage.Data.Provider
{
    public class AdsParameter
    {
        public AdsParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public AdsParameter(string parameterName, DbType dbType)
        {
            ParameterName = parameterName;
            DbType = dbType;
        }

        public string ParameterName { get; set; }
        public DbType DbType { get; set; }
        public object Value { get; set; }
    }
}
