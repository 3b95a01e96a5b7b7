/*
 * Declares a logging contract: write a message, alone or together with an object.
 */
using LorraTia.Common.Models;

namespace LorraTia.Common.Interfaces
{
    public interface ILog
    {
        void Write(string message);
        void Write(string message, object obj);
    }
}
