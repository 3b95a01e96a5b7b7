namespace LorraTia.PostgresProvider
{
    /// <summary>
    /// Holds one role name; rolname matches the pg_roles column, so Query&lt;T&gt; can fill it by
    /// name.
    /// </summary>
    public class PostgresRoles
    {
        public string rolname { get; set; }
    }
}
