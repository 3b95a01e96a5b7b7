namespace LorraTia.DBMigration.BL
{
    /// <summary>
    /// Where the migration writes its log lines; the wizard (030) supplies the file log.
    /// </summary>
    public interface ILog
    {
        void Write(string message);
    }
}
