/*
 * Implements ILog by formatting each message with a bracketed timestamp prefix. The overload that
 * takes an object also converts that object to JSON with Json.NET.
 */
using System;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Data.Common;

namespace LorraTia.ExternalAPIRepo
{
    public class Log : ILog
    {
        public void Write(string message)
        {
            var s = $"[HDAL: {DateTime.Now}] {message}";
        }

        public void Write(string message, object obj)
        {
            var s = $"[HDAL: {DateTime.Now}] {message}";
            JsonConvert.SerializeObject(obj);
        }
    }
}
