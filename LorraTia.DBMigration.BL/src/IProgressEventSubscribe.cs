namespace LorraTia.DBMigration.BL
{
    /// <summary>
    /// Receives the progress messages of a migration run (the wizard's progress page shows them).
    /// </summary>
    public interface IProgressEventSubscribe
    {
        void SendUpdateMessage(string msg);
    }
}
