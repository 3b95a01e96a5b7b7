/*
 * Describes one named query value; the commands shown bind only paramName and paramValue, and the
 * other fields are not read there.
 */
using System.Data;

namespace LorraTia.DataAccessLayer.Commands
{
    public class SqlParams
    {
        public string paramName { get; set; }
        public object paramValue { get; set; }        
        public string dbFieldName { get; set; }
        public DbType Type { get; set; }
        public string operation { get; set; }
        public string connector { get; set; }
        public bool openParen { get; set; }
        public bool closeParen { get; set; }
        public bool CaseSensitive { get; set; }

        /// <summary>
        /// Defaults: AnsiString type, no parentheses, case-sensitive.
        /// </summary>
        public SqlParams()
        {
            Type = DbType.AnsiString;
            openParen = false;
            closeParen = false;
            CaseSensitive = true;
        }
    }
}
