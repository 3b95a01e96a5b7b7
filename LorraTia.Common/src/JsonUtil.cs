/*
 * Checks whether a string is a JSON object or array: a cheap bracket test first, then a full
 * Json.NET parse, with the reason written to msg.
 */
using System; 
#region Using Directives 

using System.Data.Common;
using System.Data.Odbc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Schema;
#endregion

namespace LorraTia.Common
{
    public static class JsonUtil

    {
       public static bool IsValidJson(string strInput, out string msg)
        {
            // Null input throws here, since Trim is called on it.
            strInput = strInput.Trim();
            // Valid scalar JSON such as 42 or true is rejected by this test.
            if ((strInput.StartsWith("{") && strInput.EndsWith("}")) || //For object
                (strInput.StartsWith("[") && strInput.EndsWith("]"))) //For array
            {
                try
                {
                    var obj = JToken.Parse(strInput);
                    msg = "OK";
                    return true;
                }
                catch (JsonReaderException jex)
                {
                    //Exception in parsing json

                    msg = jex.Message;
                    return false;
                }
                catch (Exception ex) //some other exception
                {

                    // Unexpected errors report the full exception text, stack trace included,
                    // unlike parse errors.
                    msg = ex.ToString();
                    return false;
                }
            }
            else
            {
                msg = "Malformatted.  Not Object or Array.";
                return false;
            }
        }
    }

}
