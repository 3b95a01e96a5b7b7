/*
 * Fetches a token from the remote API for a COM caller: a GET through ApiHelper, then the "token"
 * field of the JSON reply. The bool says whether the token or an error JSON string ends up in the
 * ref string.
 */
using LantaDor.Constants;
using LantaDor.Models;
using LantaDor.Models.Authentication;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LantaDor.Helpers;
using System;
using System.Net.Http;
using System.Runtime.InteropServices;

namespace LantaDor.APXN
{
    [Guid("0582befb-5e52-4d92-8a13-7515385ee9a5")]
    [ComVisible(true)]
    public class Authentication : IAuthenticate
    {
        public bool GetToken(string apxUrl, string applicationId, ref string responseOut)
        { 
            
            try
            {
                string reqUrl = apxUrl + "/api/authenticate/get_token?applicationId=" + applicationId;
                var req = ApiHelper.CreateWebRequest(HttpMethod.Get, reqUrl);
                var response = ApiHelper.GetWebResponse(req);
                // A reply without "token" makes the indexer yield null and ToString throw, so that
                // case is reported through the catch.
                responseOut = JObject.Parse(response)["token"].ToString();
                return true;

            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
            
        }

    }
}
