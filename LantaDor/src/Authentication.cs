/*
 * Wraps the merchant web API's authentication endpoints for COM callers: CreateToken posts
 * customer, firm, machine and application identifiers to obtain a token, and RefreshToken sends an
 * existing token to get a new one. Both build the URL from the caller's base address and the
 * version stored for the Authentication feature, then send it through ApiHelper. On success they
 * return true with the response's Item value as text. On any exception they return false with
 * ExceptionHelper's text in responseOut.
 */
using LantaDor.Constants;
using LantaDor.Helpers;
using LantaDor.Models.Authentication;
using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LantaDor
{
    [ComVisible(true)]
    [Guid("6ebfb980-6b2c-491d-8bd7-148a52afba25")]
    public class Authentication : IAuthentication
    {
        /// <summary>
        /// Looked up when the object is constructed, outside any try block, so a failed lookup is
        /// thrown from the constructor instead of becoming a false return.
        /// </summary>
        private readonly string _apiVersion = ConstantValues.Version_Map[ApxFeature.Authentication];

        public bool CreateToken(string apxUrl, string customerID, string firmName, string machineId, string appId, ref string responseOut)
        {
            try
            {
                var requestUrl = apxUrl + "/api/merchantwebapi/" + _apiVersion + "/authentication/token";
                var requestBodyObj = new CreateTokenDto
                {
                    CustomerIdentifier = customerID,
                    FirmName = firmName,
                    MachineIdentifier = machineId,
                    ApplicationIdentifier = appId
                };
                var requestBody = JsonConvert.SerializeObject(requestBodyObj);
                // The third argument, which the other calls fill with a token, is null here
                // because this call is what produces one.
                var webRequest = ApiHelper.CreateWebRequest(HttpMethod.Post, requestUrl, null, requestBody);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                // If the body has no Item property, the indexer yields null and ToString throws,
                // and the catch below reports that as false.
                responseOut = JObject.Parse(webResponse)["Item"].ToString();
                return true;
            }
            catch (Exception e)
            {
                responseOut = ExceptionHelper.HandleException(e, null);
                return false;
            }
        }

        public bool RefreshToken(string apxUrl, string token, ref string responseOut)
        {
            try
            {
                var requestUrl = apxUrl + "/api/merchantwebapi/" + _apiVersion + "/authentication/RefreshToken";
                // The current token goes in the token slot with no body, and the replacement comes
                // back in Item.
                var webRequest = ApiHelper.CreateWebRequest(HttpMethod.Get, requestUrl, token, null);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                responseOut = JObject.Parse(webResponse)["Item"].ToString();
                return true;
            }
            catch (Exception e)
            {
                responseOut = ExceptionHelper.HandleException(e, null);
                return false;
            }
        }
    }
}
