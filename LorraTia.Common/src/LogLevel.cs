/*
 * Defines logging levels as single-bit values from ALL (1) up to OFF (256), then adds alias names
 * that reuse the values of DEBUG, INFO, WARN, ERROR and FATAL.
 */
using System.Runtime.Remoting.Messaging;

namespace LorraTia.Common
{
    public enum LogLevel
    {
        /// <summary>
        /// Each base level doubles the one before it, so ordering by value ranks severity; parsing
        /// an alias such as "Trace" yields DEBUG's value 8.
        /// </summary>
        ALL = 1, LOGIN = 2, SQL = 4, DEBUG = 8, INFO = 16, WARN = 32, ERROR = 64, FATAL = 128,  OFF = 256,

        // Other spellings that the parts use, as aliases of the levels above.
        L4 = DEBUG, L7 = ERROR,
        Debug = DEBUG, debug = DEBUG, DEBUG3 = DEBUG, DEBUGGER = DEBUG, DEV = DEBUG, Detail = DEBUG, Trace = DEBUG, TRACE = DEBUG, trace = DEBUG,
        VERBOSE = DEBUG, Verbose = DEBUG, verbose = DEBUG, PIMSClientPortalDebug = DEBUG,
        Info = INFO, info = INFO, Informational = INFO, API_INFO = INFO, Message = INFO, Write = INFO, Webapi = INFO,
        Warning = WARN,
        Error = ERROR, error = ERROR, EXCEPTION = ERROR, ClientFacingError = ERROR,
        Fatal = FATAL, CRITICAL = FATAL,
        Addition = INFO, Actions = INFO, SimpleElapsed = INFO, DeviatedElapse = INFO,
        ClientModuleEventLevelDebug = DEBUG, TCP_Packet = DEBUG
    };
}
