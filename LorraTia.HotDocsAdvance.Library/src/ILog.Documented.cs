using System;

namespace LorraTia.HotDocsAdvance.Library
{
    /// <summary>
    /// A simple log interface to expose to provisioning
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// Repository methods default this parameter to null, so logging is optional.
        /// </summary>
        void Write(string message);
        void Write(string message, Object obj);
    }
}
