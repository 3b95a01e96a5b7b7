/*
 * Sends firm registration details to the merchant web API and lists registered accounts. It
 * follows the same pattern as the other API wrappers: build a URL, call through ApiHelper, and
 * return the reply's Item text in responseOut with true, or an ExceptionHelper message with false.
 */
using LantaDor.Constants;
using LantaDor.Helpers;
using LantaDor.Models.Registration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Runtime.InteropServices;

namespace LantaDor
{
    [Guid("d64e8019-e80d-4185-896a-4bc42af6027b"), ComVisible(true)]
    public class Registration : IRegistration
    {
        /// <summary>
        /// Read from the Registration entry of the version map. Only Accounts uses it.
        /// </summary>
        private readonly string _apiVersion = ConstantValues.Version_Map[ApxFeature.Registration];
        public Registration() { }
        public bool SaveRegistration(string apxUrl, string token, string firstName, string lastName, string firmAdrdress1,
            string firmAddress2, string city, string state, string zip, string phone, string fax, string ein, string legalName, int userCount, string countryCode,
          ref string responseOut)
        {
            try
            {
                // This URL uses the fixed ApiVersion.v9 constant rather than _apiVersion, so
                // changing the map's Registration entry does not affect this call.
                var url = $"{apxUrl}/api/merchantwebapi/{ApiVersion.v9}/registration/SaveRegistration";
                // countryCode is passed to the model's constructor, while the remaining fields are
                // assigned by initializer after construction.
                var requestBody = new RequestSaveRegistration(countryCode)
                {
                    FirstName = firstName,
                    LastName = lastName,
                    Address1 = firmAdrdress1,
                    Address2 = firmAddress2,
                    City = city,
                    State = state,
                    Zip = zip,
                    Phone = phone,
                    Fax = fax,
                    EIN = ein,
                    LegalName = legalName,
                    UserCount = userCount
                };
                string requestBodyJson = JsonConvert.SerializeObject(requestBody);
                var webRequest = ApiHelper.CreateWebRequest(HttpMethod.Post, url, token, requestBodyJson);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
                return true;
            }
            catch (Exception ex)
            {
                responseOut = ExceptionHelper.HandleException(ex);
                return false;
            }
        }
        /// <summary>
        /// Fetches the registered accounts with a GET and no body, using the mapped _apiVersion.
        /// </summary>
        public bool Accounts(string apxUrl, string token, ref string responseOut)
        {
            try
            {
                var url = $"{apxUrl}/api/merchantwebapi/{_apiVersion}/registration/accounts";
                var webRequest = ApiHelper.CreateWebRequest(HttpMethod.Get, url, token);
                var webResponse = ApiHelper.GetWebResponse(webRequest);

                var jWebresponse = JObject.Parse(webResponse);
                responseOut = jWebresponse["Item"].ToString();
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
