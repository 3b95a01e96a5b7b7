/*
 * Logging contract: write a message, optionally with an accompanying object.
 */
namespace LorraTia.ExternalAPIRepo
{
    public interface ILog
    {
        void Write(string message);
        void Write(string message, object obj);
    }
}
