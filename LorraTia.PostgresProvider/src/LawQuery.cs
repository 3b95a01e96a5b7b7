namespace LorraTia.PostgresProvider
{
    //corresponds to table lawquery
    public class LawQuery
    {
        /// <summary>
        /// Property names must match the lawquery column names for Query&lt;T&gt; mapping.
        /// PostgreSQL folds unquoted names to lowercase, so the selected columns may need aliases.
        /// </summary>
        public long Pk { get; set; }
        public string XSql { get; set; }
    }
}
