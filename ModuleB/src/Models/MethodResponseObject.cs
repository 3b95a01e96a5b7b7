/*
 * Reports a call's outcome as a success flag and a message.
 */
namespace ModuleB.Models
{
    public class MethodResponseObject
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }
}
