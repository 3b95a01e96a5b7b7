namespace LorraTia.DBMigration.BL
{
    /// <summary>
    /// Where the destination server runs: PROD creates a tablespace per customer, AWS puts the new
    /// database in it, LawSys_Unknown creates the database in it.
    /// </summary>
    public enum Environment
    {
        OnPrem,
        PROD,
        AWS,
        LawSys_Unknown
    }
}
