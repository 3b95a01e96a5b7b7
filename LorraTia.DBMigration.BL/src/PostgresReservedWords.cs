/*
 * Answers whether a name is one of the PostgreSQL key words held in a static set, so that callers
 * can tell when a table or column name would need quoting. The set is built once. The lookup
 * ignores case and trims the input first.
 */
using System;
using System.Collections.Generic;

namespace LorraTia.DBMigration.BL
{
    /// <summary>
    /// PostgreSQL key words that cannot be used unquoted as a table or column name (the "reserved" and
    /// "reserved (can be function or type)" key words of PostgreSQL).
    /// </summary>
    public static class PostgresReservedWords
    {
        /// <summary>
        /// The ordinal, case-insensitive comparer makes "SELECT", "Select" and "select" match the
        /// same entry, with no culture rules applied to the comparison.
        /// </summary>
        private static readonly HashSet<string> ReservedWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "all", "analyse", "analyze", "and", "any", "array", "as", "asc", "asymmetric", "authorization", "binary",
            "both", "case", "cast", "check", "collate", "collation", "column", "concurrently", "constraint", "create",
            "cross", "current_catalog", "current_date", "current_role", "current_schema", "current_time",
            "current_timestamp", "current_user", "default", "deferrable", "desc", "distinct", "do", "else", "end",
            "except", "false", "fetch", "for", "foreign", "freeze", "from", "full", "grant", "group", "having", "ilike",
            "in", "initially", "inner", "intersect", "into", "is", "isnull", "join", "lateral", "leading", "left", "like",
            "limit", "localtime", "localtimestamp", "natural", "not", "notnull", "null", "offset", "on", "only", "or",
            "order", "outer", "overlaps", "placing", "primary", "references", "returning", "right", "select",
            "session_user", "similar", "some", "symmetric", "table", "tablesample", "then", "to", "trailing", "true",
            "union", "unique", "user", "using", "variadic", "verbose", "when", "where", "window", "with"
        };

        public static bool IsWordReserved(string word)
        {
            // Null counts as not reserved instead of throwing. Surrounding spaces are trimmed, so
            // " user " is reserved, while "user_id" is not, because only whole entries match.
            return word != null && ReservedWords.Contains(word.Trim());
        }
    }
}
