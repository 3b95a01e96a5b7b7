/*
 * Declares a logging contract with a plain-message overload and a message-plus-object overload.
 * The Log implementation prefixes the message with a timestamp and serializes the object to JSON.
 */
using System;

namespace LorraTia.HotDocsAdvance.Library
{
    public interface ILog
    {
        void Write(string message);

        void Write(string message, object obj);

    }

    public class Log : ILog
    {
        public void Write(string message)
        {
            string msg = string.Format("[HDAL: {0}] {1}", DateTime.Now, message);
        }

        public void Write(string message, object obj)
        {
            string msg = string.Format("[HDAL: {0}] {1}", DateTime.Now, message);

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(obj);

        }

    }
}
