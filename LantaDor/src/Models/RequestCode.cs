/*
 * Holds a request's result value, code and message as strings.
 */
namespace LantaDor.Models
{
    public class RequestCode
    {
        public string ResultValue { get; set; }
        public string ResultCode { get; set; }
        public string ResultMessage { get; set; }

    }
}
