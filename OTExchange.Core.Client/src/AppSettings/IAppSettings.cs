/*
 * Abstraction for looking up a configuration string by its key.
 */
namespace OTExchange.Core.Client.AppSettings
{
    public interface IAppSettings
    {
        string GetValue(string key);
    }
}
