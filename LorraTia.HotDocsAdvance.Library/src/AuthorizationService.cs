/*
 * Obtains a bearer token for the HotDocs Advance API by posting service-principal credentials as
 * JSON to the configured token URL, then caches the response body in Settings.Token.
 * GetTokenIfNotFound is the usual entry point. It returns the cached token when one is present.
 * Otherwise it checks that the client name, principal name and password are set, then calls
 * GetTokenUsingServicePrincipal. GetProvisioningTokenIfNotFound copies provisioning settings into
 * a temporary Settings aimed at the provisioning token URL and reuses the same path. Failures
 * surface as HotDocsServiceException with an A-series error number.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace LorraTia.HotDocsAdvance.Library
{
    public static class AuthorizationService
    {
        /// <summary>
        /// Sends the client name, principal name and password as a JSON body and treats the whole
        /// response body as the token, so the returned value and Settings.Token are the same
        /// string.
        /// </summary>
        public static async Task<string> GetTokenUsingServicePrincipal(Settings settings, ILog log = null)
        {

            try
            {
                log?.Write("GetTokenUsingServicePrincipal started");

                var httpClient = new HttpClient();
                var content = new StringContent(JsonConvert.SerializeObject(new
                {
                    ClientName = settings.Auth_ClientName,
                    SecretName = settings.Auth_ServicePrincipalName,
                    Password = settings.Auth_ServicePrincipalPassword
                }), System.Text.Encoding.UTF8, "application/json");

                // A second body with the password masked is built only for logging, so the real
                // password is never written to ILog.
                var logJsonReq = JsonConvert.SerializeObject(new
                {
                    ClientName = settings.Auth_ClientName,
                    SecretName = settings.Auth_ServicePrincipalName,
                    Password = "*****"
                });

                log?.Write("POST " + settings.TokenUrl);
                log?.Write("BODY " + logJsonReq);


                // The POST is waited on synchronously and the body is then read asynchronously; in
                // both cases execution continues only after the response has arrived.
                var responseTask = httpClient.PostAsync(settings.TokenUrl, content);
                responseTask.Wait();
                var response = responseTask.Result;

                var responseString = await response.Content.ReadAsStringAsync();
                log?.Write($"SUCCESS {response.IsSuccessStatusCode}");
                // On a non-success status the body is logged and passed to
                // Exceptions.ThrowAdvanceException; any exception raised there is caught below and
                // rewrapped.
                if (!response.IsSuccessStatusCode)
                {
                    log?.Write("RESPONSE " + responseString);
                    Exceptions.ThrowAdvanceException("There was a problem communicating with the HotDocs Advance Auth service. " + responseString, "");

                }
                // Storing the token on the settings object lets GetTokenIfNotFound skip the
                // request on later calls that use the same Settings instance.
                settings.Token = responseString;
                return responseString;

            }
            catch (System.Exception e)
            {
                // Any exception from the try block, including HTTP and JSON errors, is wrapped as
                // A01 with the original kept as the inner exception.
                throw new HotDocsServiceException("Authorization Service: Authentication Error", e)
                {
                    ResourceReferenceProperty = "Method: GetTokenUsingServicePrincipal; Generic Catch Block",
                    ErrorNumberReferenceProperty = "A01",
                };
            }
        }

        /// <summary>
        /// A non-blank cached token short-circuits everything, so credentials are checked only when
        /// a request is needed; a whitespace-only token counts as missing.
        /// </summary>
        public static async Task<string> GetTokenIfNotFound(Settings settings, ILog log = null)
        {
            if (!string.IsNullOrWhiteSpace(settings.Token))
                return settings.Token;
            
            // The three credential checks run in order and throw outside the try, so A02, A03 and
            // A04 reach the caller unwrapped, and the first blank field decides which one is
            // thrown.
            if (string.IsNullOrWhiteSpace(settings.Auth_ClientName))
                throw new HotDocsServiceException("Authorization Service: Authentication Error.  Auth_ClientName is required and was not provided.  Please set a value in Settings.")
                {
                    ResourceReferenceProperty = "Method: GetTokenIfNotFound; Generic Catch Block",
                    ErrorNumberReferenceProperty = "A02",
                };

            if (string.IsNullOrWhiteSpace(settings.Auth_ServicePrincipalName))
                throw new HotDocsServiceException(
                        "Authorization Service: Authentication Error.  Auth_ServicePrincipalName is required and was not provided. Please set a value in Settings.")
                {
                    ResourceReferenceProperty = "Method: GetTokenIfNotFound; Generic Catch Block",
                    ErrorNumberReferenceProperty = "A03",
                };

            if (string.IsNullOrWhiteSpace(settings.Auth_ServicePrincipalPassword))
                throw new HotDocsServiceException(
                        "Authorization Service: Authentication Error.  Auth_ServicePrincipalPassword is required and was not provided. Please set a value in Settings.")
                {
                    ResourceReferenceProperty = "Method: GetTokenIfNotFound; Generic Catch Block",
                    ErrorNumberReferenceProperty = "A04",
                };

            try
            {
                return await GetTokenUsingServicePrincipal(settings, log);
            }
            catch (System.Exception e)
            {
                // Exceptions from the inner call are already wrapped as A01 there and get wrapped
                // again, so callers see an A01 whose inner exception is also an A01.
                throw new HotDocsServiceException("Authorization Service: Authentication Error", e)
                {
                    ResourceReferenceProperty = "Method: GetTokenUsingServicePrincipal; Generic Catch Block",
                    ErrorNumberReferenceProperty = "A01",
                };
            }
        }

        /// <summary>
        /// Copies the domain URL and credentials into a new Settings with TokenUrl set to
        /// ProvisioningTokenUrl; the token cached by GetTokenUsingServicePrincipal is stored on
        /// this temporary object, not on the SettingsProvisioning argument.
        /// </summary>
        public static async Task<string> GetProvisioningTokenIfNotFound(SettingsProvisioning settings, ILog log = null)
        {
            var tmpSettings = new Settings(settings.DomainUrl, null, settings.Auth_ClientName, settings.Auth_ServicePrincipalName, settings.Auth_ServicePrincipalPassword)
            {
                TokenUrl = settings.ProvisioningTokenUrl
            };
            return await GetTokenIfNotFound(tmpSettings, log);
        }
    }
}
