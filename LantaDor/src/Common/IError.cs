/*
 * Takes a status, a message and optional details (default ""), and returns an object.
 */
namespace LantaDor.Common
{
    public interface IError
    {
        object SetProperties(int status, string errorMessage, string details = "");
    }
}
