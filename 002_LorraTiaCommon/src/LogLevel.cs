using System.Runtime.Remoting.Messaging;

namespace LorraTia.Common
{
    public enum LogLevel
    {
        ALL = 1, LOGIN = 2, SQL = 4, DEBUG = 8, INFO = 16, WARN = 32, ERROR = 64, FATAL = 128,  OFF = 256
    };
}
