/*
 * Wraps an Exchange Web Services connection that syncs contacts, calendar appointments and tasks.
 * It builds one cached ExchangeService, using OAuth for cloud mailboxes and user/password
 * otherwise, then runs folder syncs, searches, saves and deletes through it. Most server calls sit
 * in a loop of up to MaxRetries attempts: it renews an expired OAuth token first, retries after a
 * token recovery, stops on errors classed as not retryable, honours server-busy back-off and gives
 * up once the shared throttle counter reaches its threshold. Token state lives in two mirrored
 * fields, the typed oOAuth2 and the dynamic OAuth2, which renewal rewrites together while also
 * swapping the credentials on the cached service. Sync and search results are fetched first, then
 * their full property sets are loaded in a batch with a per-item fallback, and the results are
 * returned wrapped in the Ab* types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using static TeltaLix.ExchangeClient;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Task = Microsoft.Exchange.WebServices.Data.Task;

namespace TeltaLix
{
    /// <summary>
    /// Exchange Web Services implementation of ExchangeClientBase. Each instance owns one lazily
    /// built ExchangeService, while the on-premises host set and the HTTP client are static and
    /// shared across the process.
    /// </summary>
    class ExchangeClientEWS : ExchangeClientBase
    {
        /// <summary>
        /// Sent as client_id when a refresh token is exchanged for a new access token. Under OAuth
        /// rules it must be the application id the refresh token was issued to, or the token
        /// endpoint refuses the request.
        /// </summary>
        private const string appId = "YOUR_APP_CLIENT_ID";
        /// <summary>
        /// Hosts of on-premises servers registered by ValidateAccess, used as a set (the byte value
        /// is ignored) and compared without regard to case. Only these hosts can pass the relaxed
        /// certificate check in CertificateValidationCallBack. It is static and concurrent because
        /// that callback is process-wide and may run on any thread.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, byte> onPremisesHosts =
            new System.Collections.Concurrent.ConcurrentDictionary<string, byte>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Built on the first GetExchService call and reused afterwards. RenewOAuth2TokenAsync
        /// swaps its credentials in place, so every holder of this object sends the new token.
        /// </summary>
        ExchangeService ExchService;

        /// <summary>
        /// Runs once for the type before its first use, so the Accept header is set on the shared
        /// client a single time rather than per instance. The Graph and token calls below then get
        /// JSON bodies back.
        /// </summary>
        static ExchangeClientEWS()
        {
            // Clear the HTTP client's existing request headers using the default request headers property.
            httpClient.DefaultRequestHeaders.Accept.Clear();
            // Additionally, you'll likely need an accept header to get consistent responses.
            httpClient.DefaultRequestHeaders.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));
        }
        /// <summary>
        /// Sets nothing. Fields must be filled in before any server call, because GetExchService
        /// reads ServerType, url and the credentials when it first builds the service.
        /// </summary>
        public ExchangeClientEWS()
        {
        }
        /// <summary>
        /// OAuth constructor that takes the token as a dynamic JSON object exposing access_token
        /// and refresh_token. The user argument is not kept, and oOAuth2 stays unset, so expiry
        /// checks fall back to asking Graph and RenewIfTokenExpired never renews on its own.
        /// </summary>
        public ExchangeClientEWS(string user, dynamic OAuth2, int serverType = (int)ExchangeServerType.Exchange365)
        {
            this.user = "";
            this.pass = "";
            this.ServerType = serverType;
            this.OAuth2 = OAuth2;
            // A non-empty EwsUrl setting wins. Otherwise isGCC picks the government cloud endpoint
            // over the commercial one. For the ExchangeServer type, GetExchService later replaces
            // this value with the configured server's address.
            this.url = !string.IsNullOrEmpty(Properties.Settings.Default.EwsUrl) ? Properties.Settings.Default.EwsUrl : (isGCC ? "https://outlook.office365.us/EWS/Exchange.asmx" : "https://outlook.office365.com/EWS/Exchange.asmx");
        }
        /// <summary>
        /// OAuth constructor from a typed token. It keeps the typed copy for local expiry checks
        /// and derives the dynamic copy from it.
        /// </summary>
        public ExchangeClientEWS(string user, OAuth2TokenInfo oOAuth2, int serverType = (int)ExchangeServerType.Exchange365)
        {
            this.user = "";
            this.pass = "";
            this.ServerType = serverType;
            this.oOAuth2 = oOAuth2;
            // Serialising and parsing again yields a JSON object with the same field names, so
            // OAuth2["access_token"] and OAuth2.refresh_token resolve to the typed token's values.
            this.OAuth2 = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(oOAuth2));
            this.url = !string.IsNullOrEmpty(Properties.Settings.Default.EwsUrl) ? Properties.Settings.Default.EwsUrl : (isGCC ? "https://outlook.office365.us/EWS/Exchange.asmx" : "https://outlook.office365.com/EWS/Exchange.asmx");
        }

        /// <summary>
        /// User name and password constructor for servers that do not use OAuth. exchServer is read
        /// only when ServerType is ExchangeServer.
        /// </summary>
        public ExchangeClientEWS(string user, string pwd, int serverType = (int)ExchangeServerType.ExchangeOnline, string exchServer = "")
        {
            this.user = user;
            this.pass = pwd;
            this.ServerType = serverType;
            this.ExchServer = exchServer;
            this.url = !string.IsNullOrEmpty(Properties.Settings.Default.EwsUrl) ? Properties.Settings.Default.EwsUrl : (isGCC ? "https://outlook.office365.us/EWS/Exchange.asmx" : "https://outlook.office365.com/EWS/Exchange.asmx");
        }
        /// <summary>
        /// Builds the service on the first call and returns the cached one afterwards, so later
        /// changes to ServerType, url, the credentials or TimeZoneInfo do not reach it. Exchange365
        /// gets OAuth credentials and the 2013 SP1 schema. Every other type gets user/password
        /// credentials and the 2007 SP1 schema.
        /// </summary>
        private ExchangeService GetExchService()
        {
            if (ExchService == null)
            {
                // bOAuth2 records which kind of credential the cached service was built with.
                bOAuth2 = false;
                if (ServerType == (int) ExchangeServerType.Exchange365)
                {
                    bOAuth2 = true;
                    string? oatoken = null;
                    // Reads the token through the dynamic indexer. A missing OAuth2 object leaves
                    // oatoken null.
                    if (OAuth2 != null) oatoken = OAuth2["access_token"]?.Value;
                    // When TimeZoneInfo is set, the service converts times in that zone. Otherwise
                    // the ExchangeService constructor uses its default zone.
                    if (TimeZoneInfo == null)
                        ExchService = new ExchangeService(ExchangeVersion.Exchange2013_SP1)
                        {
                            Credentials = new OAuthCredentials(oatoken)
                            ,
                            Url = new Uri(url)
                        };
                    else
                        ExchService = new ExchangeService(ExchangeVersion.Exchange2013_SP1, TimeZoneInfo)
                        {
                            Credentials = new OAuthCredentials(oatoken)
                            ,
                            Url = new Uri(url)
                        };
                }
                else
                {
                    // On-premises servers are addressed by name: the endpoint is the fixed EWS
                    // path on that host over HTTPS. Writing it to url means later reads of url see
                    // the same address.
                    if (ServerType == (int) ExchangeServerType.ExchangeServer)
                    {
                        url = "https://" + ExchServer + "/EWS/Exchange.asmx";
                    }
                    // With UseDefaultCredentials false, the service sends the given WebCredentials
                    // instead of the Windows logon identity.
                    if (TimeZoneInfo == null)
                        ExchService = new ExchangeService(ExchangeVersion.Exchange2007_SP1)
                        {
                            Credentials = new WebCredentials(user, pass),
                            UseDefaultCredentials = false,
                            Url = new Uri(url)
                        };
                    else
                        ExchService = new ExchangeService(ExchangeVersion.Exchange2007_SP1, TimeZoneInfo)
                        {
                            Credentials = new WebCredentials(user, pass),
                            UseDefaultCredentials = false,
                            Url = new Uri(url)
                        };
                }
            }
            return ExchService;
        }
        /// <summary>
        /// Certificate check that ValidateAccess installs for the whole process. A certificate with
        /// no errors passes for any host. When there are errors, only requests to hosts in
        /// onPremisesHosts are considered, and those pass only if the chain's sole fault is an
        /// untrusted root on a self-signed certificate and the name matches.
        /// </summary>
        private static bool CertificateValidationCallBack(
            object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate? certificate,
            System.Security.Cryptography.X509Certificates.X509Chain? chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {

            // If the certificate is a valid, signed certificate, return true.
            if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }

            // Certificates with errors are only considered for configured on-premises Exchange servers.
            var request = sender as System.Net.HttpWebRequest;
            if (request == null || request.RequestUri == null || certificate == null
                || !onPremisesHosts.ContainsKey(request.RequestUri.Host))
            {
                return false;
            }

            // If there are errors in the certificate chain, look at each error to determine the cause.
            if ((sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors) != 0
                && (sslPolicyErrors & System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch) == 0)
            {
                if (chain != null && chain.ChainStatus != null)
                {
                    foreach (System.Security.Cryptography.X509Certificates.X509ChainStatus status in chain.ChainStatus)
                    {
                        // Subject equal to Issuer is taken as self-signed. Every chain status is
                        // checked, so a single other flag anywhere in the chain rejects the
                        // certificate.
                        if ((certificate.Subject == certificate.Issuer) &&
                           (status.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot))
                        {
                            // Self-signed certificates with an untrusted root are valid. 
                            continue;
                        }
                        else
                        {
                            if (status.Status != System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError)
                            {
                                // If there are any other errors in the certificate chain, the certificate is invalid,
                                // so the method returns false.
                                return false;
                            }
                        }
                    }
                }

                // When processing reaches this line, the only errors in the certificate chain are 
                // untrusted root errors for self-signed certificates. These certificates are valid
                // for default Exchange server installations, so return true.
                return true;
            }
            else
            {
                // In all other cases, return false.
                return false;
            }
        }
        /// <summary>
        /// Probes the mailbox with a small Contacts folder search in up to three attempts and
        /// returns true on the first success. Success records the server version and sets
        /// accessValid to ok. Failure leaves accessValid saying whether the problem was
        /// authorization or something else. The on-premises host is registered and the certificate
        /// callback installed before the first request, because the callback relaxes checks only
        /// for registered hosts.
        /// </summary>
        public override bool ValidateAccess()
        {
            bool val = false;
            ExchangeService svc = GetExchService();

            val = false;
            if (ServerType == (int)ExchangeServerType.ExchangeServer && svc.Url != null)
            {
                onPremisesHosts.TryAdd(svc.Url.Host, 0);
            }
            // ServicePointManager is static, so this replaces any callback set elsewhere in the
            // process. It is assigned again on every call.
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
new System.Net.Security.RemoteCertificateValidationCallback(CertificateValidationCallBack);
            // Each pass ends at the break at its bottom unless the catch continues after a token
            // recovery. That gives three attempts at most, two of which can follow a renewal.
            for (int f = 1; f <= 3; f++)
            {
                try
                {
                    // Checks expiry before the probe, locally when a typed token with an expiry
                    // exists and through Graph otherwise. The renewal result is not needed here,
                    // because a failed renewal shows up as a 401 on the probe.
                    if (ServerType == (int)ExchangeServerType.Exchange365)
                    {
                        bool bIsExp = IsOAuth2TokenExpired();

                        if (bIsExp)
                        {
                            bool bIsR = RenewOAuth2Token();
                        }
                    }
                    // The folder search only serves as a probe. The filter and the ten-folder view
                    // keep the reply small, and an empty result still counts as success.
                    FindFoldersResults folders = svc.FindFolders(
                        WellKnownFolderName.Contacts
                        , new SearchFilter.IsGreaterThan(FolderSchema.TotalCount, 0)
                        , new FolderView(10)
                    );
                    val = true;
                    // ServerInfo is filled from the reply to the call above, so it is read only
                    // after a request has succeeded.
                    ServerVersion = svc.ServerInfo.ToString();
                    ServerVersionString = svc.ServerInfo.VersionString;
                    accessValid = ExchangeClientAccessError.ok;
                }
                catch (Exception ex)
                {
                    // The technical detail goes to LogLine. The operator-facing text below goes to
                    // LogError on every failed attempt, including attempts that are later
                    // recovered.
                    string err = "Error in ExchangeClient.ValidateAccess():\r\n" +
                            string.Format("{0}\r\nTarget: {1}\r\nSource: {2}\r\nStack: {3}",
                            ex.Message, ex.TargetSite, ex.Source, ex.StackTrace);
                    LogLine(err);
                    err = "Operator " + pmOperator.Trim() + " - " + pmEmailAddress.Trim() + "\r\nlogin credentials are no longer valid.\r\n" +
                        "On this operator's workstation, go to File > Setup >\r\n" +
                        "User Preferences, Outlook Sync tab, then click the 'Setup' button.\r\n" +
                        "Next click the 'Authorize Access' button to enter the new credentials\r\n" +
                        "following the prompts Microsoft 365 provides.";
                    LogError(err);
                    // Cloud mailboxes have three outcomes. A 401 with an expired token that renews
                    // retries. Any other 401 or Unauthorized renews once more and retries only if
                    // that worked. Anything else is classed as other and ends the loop.
                    if (ServerType == (int)ExchangeServerType.Exchange365)
                    {
                        // With fromValidate true, IsTokenExpiredException renews by itself and
                        // does not call back into this method.
                        if (IsTokenExpiredException(ex,true))
                        {
                            LogLine("Error successfully recovered.");
                            accessValid = ExchangeClientAccessError.authorization;
                            continue;
                        }
                        else if (ex.Message.Contains("(401)") || ex.Message.Contains("Unauthorized"))
                        {
                            accessValid = ExchangeClientAccessError.authorization;
                            // These two results are only logged; isExp does not gate the renewal
                            // that follows.
                            bool isExp = IsOAuth2TokenExpired();
                            LogLine($"\r\nSecond check for token expiration {f}: {isExp}");
                            bool isRenewed = RenewOAuth2Token();
                            LogLine($"\r\nSecond attempt at token renewal {f}: {isRenewed}");

                            if (isRenewed) continue;
                        }
                        else
                            accessValid = ExchangeClientAccessError.other;
                    }
                    else
                    {
                        // Servers using basic credentials have nothing to renew, so a 401 ends the
                        // loop as an authorization failure.
                        if (ex.Message.Contains("(401)") || ex.Message.Contains("Unauthorized"))
                            accessValid = ExchangeClientAccessError.authorization;
                        else
                            accessValid = ExchangeClientAccessError.other;
                    }
                }
                // Reached after a success or an unrecovered failure. Only the continue statements
                // above start another attempt.
                break;
            }
            return val;
        }
        /// <summary>
        /// Asks Microsoft Graph for the signed-in user with the current access token and reads the
        /// error body. It returns true only for error code InvalidAuthenticationToken whose message
        /// contains expired in any case. A successful reply, any other error, or a non-cloud server
        /// type gives false. OAuth2 must carry access_token for the header to be built.
        /// </summary>
        private async Task<bool> IsOAuth2TokenExpiredAsync()
        {
            // GCC uses the fixed Graph URL here, while other tenants take GraphBaseUrl from
            // settings.
            string url = isGCC ? "https://graph.microsoft.com/v1.0/me" : Properties.Settings.Default.GraphBaseUrl + "/me";
            bool isExpired = false;
            if (ServerType == (int)ExchangeServerType.Exchange365)
            {
                using (var requestMessage = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    requestMessage.Headers.Authorization =
                        new AuthenticationHeaderValue("Bearer", (string)OAuth2.access_token.Value);
                    using (var response = await httpClient.SendAsync(requestMessage))
                    {
                        string body = await response.Content.ReadAsStringAsync();
                        dynamic resp = JsonConvert.DeserializeObject(body);
                        // The body is parsed whatever the status code. An empty body parses to
                        // null, which the null-conditional check treats as not expired.
                        if (resp?.error != null
                            && resp.error.code == "InvalidAuthenticationToken"
                            && ((string)resp.error.message).ToLower().Contains("expired")
                            ) isExpired = true;
                    }
                }
            }
            return isExpired;
        }
        /// <summary>
        /// Performs the OAuth refresh-token grant against the login endpoint. On a 200 with a
        /// Bearer token, it installs the new token everywhere it is kept: oOAuth2, the dynamic
        /// OAuth2, the cached service's credentials and UpdateOAuth2. Any other status, token type
        /// or exception inside the try is logged and gives false.
        /// </summary>
        private async Task<bool> RenewOAuth2TokenAsync()
        {
            // LoginUrl comes from settings, except for GCC, which uses the government login
            // endpoint.
            string url = isGCC ? "https://login.microsoftonline.us/common/oauth2/v2.0/token" : Properties.Settings.Default.LoginUrl;

            bool isRenewed = false;
            // The scope asks for EWS access in the matching cloud. The refresh token is read from
            // the dynamic copy before the try below, so OAuth2 must hold refresh_token; a failure
            // of that read reaches the caller instead of being logged.
            var dict = new Dictionary<string, string>
                {
                    {"client_id", appId},
                    {"scope", isGCC ? "https://outlook.office365.us/EWS.AccessAsUser.All" : "https://outlook.office.com/EWS.AccessAsUser.All"},
                    {"refresh_token", (string) OAuth2.refresh_token.Value},
                    {"grant_type", "refresh_token"},
                };
            try
            {
                using (var requestMessage = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    // FormUrlEncodedContent sends the pairs as a form-encoded body, the format a
                    // token endpoint takes for this grant.
                    requestMessage.Content = new FormUrlEncodedContent(dict);
                    using (var response = await httpClient.SendAsync(requestMessage))
                    {
                        string body = await response.Content.ReadAsStringAsync();
                        dynamic resp = JsonConvert.DeserializeObject(body);
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            try
                            {
                                // The body is parsed into the typed token. A parse failure lands
                                // in the inner catch and leaves the old token in place.
                                var token = JsonConvert.DeserializeObject<OAuth2TokenInfo>(body);

                                // expiry is computed locally from expires_in. A token with
                                // expires_in 3600 received at 10:00 gets expiry 11:00 local time,
                                // which RenewIfTokenExpired and IsOAuth2TokenExpired later compare
                                // against. Zero or a missing value leaves expiry as parsed.
                                if (token.expires_in > 0)
                                {
                                    token.expiry = DateTime.Now.AddSeconds(token.expires_in);
                                }
                                LogLine($"token type: {token.token_type}, {token.expires_in}, , {token.expiry}");

                                // Only the exact string Bearer is accepted; any other type leaves
                                // every stored token untouched.
                                if (token.token_type == "Bearer")
                                {
                                    isRenewed = true;
                                    oOAuth2 = token;
                                    // Both copies are rewritten together, so the indexer read in
                                    // GetExchService and the property reads in this method see the
                                    // same token.
                                    OAuth2 = JsonConvert.DeserializeObject(
                                        JsonConvert.SerializeObject(token));
                                    // Updating the existing service in place means every holder of
                                    // it, including a retry loop's local svc, sends the new token
                                    // on its next request.
                                    if (ExchService != null)
                                    {
                                        ExchService.Credentials = new OAuthCredentials(token.access_token);
                                    }
                                    UpdateOAuth2(token);
                                }
                                else
                                {
                                    LogLine("Renewing token, unexpected type: " + token.token_type);
                                }
                            }
                            catch (Exception x)
                            {
                                string innerString = JsonConvert.SerializeObject(x.InnerException);
                                string message = string.Format("Error renewing Token (2) \r\n{0}\r\nTarget: {1}\r\nSource: {2}\r\nStack: {3}\r\nInnerException: {4}\r\n",
                                        x.Message, x.TargetSite, x.Source, x.StackTrace,
                                        innerString == "null" ? "<none>" : innerString);
                                LogLine(message);
                            }
                        }
                        else
                        {
                            LogLine($"Renewing token, Status code: {response.StatusCode}");
                        }
                        if (!isRenewed)
                        {
                            LogLine($"Renewing token failed. statusCode: {response.StatusCode}");
                            // The response body is logged only when the status is not 200, so a
                            // 200 whose token was rejected does not write the new token to the
                            // log.
                            LogLine($"Renewing, statusCode: {response.StatusCode}  content: {(response.StatusCode == System.Net.HttpStatusCode.OK ? "<omitted>" : body)}", 5);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                string innerString = JsonConvert.SerializeObject(x.InnerException);
                string message = string.Format("Error renewing Token (1) \r\n{0}\r\nTarget: {1}\r\nSource: {2}\r\nStack: {3}\r\nInnerException: {4}\r\n",
                        x.Message, x.TargetSite, x.Source, x.StackTrace,
                        innerString == "null" ? "<none>" : innerString);
                LogLine(message);

            }
            return isRenewed;
        }
        /// <summary>
        /// Renews only when the typed token has a known expiry that has already passed, which needs
        /// no network call. Returns true when nothing needed doing, otherwise the renewal result.
        /// The retry loops call it at the top of each attempt.
        /// </summary>
        private bool RenewIfTokenExpired()
        {
            bool val = true;
            if (ServerType == (int)ExchangeServerType.Exchange365)
            {
                if (oOAuth2 != null 
                    && oOAuth2.expiry != null
                    && oOAuth2.expired() 
                    )
                {
                    val = RenewOAuth2Token();
                }
            }
            return val;
        }
        /// <summary>
        /// Uses the local expiry check when oOAuth2 has an expiry, and a Graph round trip
        /// otherwise.
        /// </summary>
        private bool IsOAuth2TokenExpired()
        {
            if (oOAuth2 != null && oOAuth2.expiry != null)
                return oOAuth2.expired();
            else
                return IsOAuth2TokenExpiredAsync().GetAwaiter().GetResult();
        }
        private bool RenewOAuth2Token()
        {
            return RenewOAuth2TokenAsync().GetAwaiter().GetResult();
        }
        /// <summary>
        /// Decides whether a failed call should be retried because of the token. From
        /// ValidateAccess it renews directly when the message contains 401 and the token is
        /// expired. From any other caller, a 401 triggers a full ValidateAccess, which may renew
        /// and probe up to three times; true then means access works again, and the caller's
        /// continue retries with fresh credentials. Only Exchange365 can return true.
        /// </summary>
        private bool IsTokenExpiredException(Exception ex, bool fromValidate = false)
        {
            bool bval = false;
            if (fromValidate)
            {
                // from ValidateAccess
                if (ServerType == (int)ExchangeServerType.Exchange365
                    && ex.Message.Contains("401")
                    && IsOAuth2TokenExpired()
                    )
                {
                    // we found we should renew it
                    if (RenewOAuth2Token())
                        bval = true;
                }
            }
            else
            {
                // from some other exchange operation that threw an exception
                if (
                    ServerType == (int)ExchangeServerType.Exchange365
                    && ex.Message.Contains("401")
                    )
                {
                    // ValidateAccess with a working token returns true even if the 401 had another
                    // cause, so the caller retries. Each such retry still uses up one of its
                    // MaxRetries attempts.
                    if (ValidateAccess())
                        bval = true;
                }
            }
            return bval;
        }
        /// <summary>
        /// Creates an unsaved contact bound to the cached service. ContactSaveOrUpdate with IsNew
        /// true saves it.
        /// </summary>
        internal override AbContact NewContact()
        {
            ExchangeService svc = GetExchService();
            Contact newItem = new Contact(svc);
            return new AbContactEWS(newItem);
        }

        /// <summary>
        /// Creates an unsaved appointment bound to the cached service. It is saved through
        /// AppointmentSaveOrUpdate with IsNew true.
        /// </summary>
        internal override AbAppointment NewAppointment()
        {
            ExchangeService svc = GetExchService();
            Appointment newItem = new Appointment(svc);
            return new AbAppointmentEWS(newItem);
        }

        /// <summary>
        /// Creates an unsaved task bound to the cached service. It is saved through
        /// TaskSaveOrUpdate with IsNew true.
        /// </summary>
        internal override AbTask NewTask()
        {
            ExchangeService svc = GetExchService();
            Task newItem = new Task(svc);
            return new AbTaskEWS(newItem);
        }

        /// <summary>
        /// Runs one SyncFolderItems page on a well-known folder from sync state cSyncState, then
        /// loads psLoad onto each changed item. The sync uses ps, which can be lighter than psLoad.
        /// It returns the change collection even when the load step fails, and null when the sync
        /// itself failed on every attempt or was stopped early.
        /// </summary>
        private ChangeCollection<ItemChange> TryGetUpdates(string cSyncState, WellKnownFolderName folder, PropertySet ps,
                PropertySet psLoad, bool processIndividualItems = false)
        {
            //Get a list of any changes that have occured since the last sync, 
            //eg, subsequent calls to GetUpdates
            ExchangeService svc = GetExchService();
            ChangeCollection<ItemChange> sfiChanges = null;
            // The retry loops in this class apply the same rule to each failure: token recovery
            // retries at once, do-not-retry errors stop, and anything else honours server
            // back-off, sleeps one second and retries unless the throttle count has reached its
            // threshold. Example: with MaxRetries 3 and three timeouts, the caller gets null after
            // about three seconds of sleep.
            int i = MaxRetries;
            for (; i > 0; --i)
            {
                try
                {
                    RenewIfTokenExpired();

                    // MaxItems caps the page, and NormalItems leaves out folder-associated items.
                    // A null sync state starts from the beginning of the folder.
                    sfiChanges = svc.SyncFolderItems(new FolderId(folder), ps, null, MaxItems, SyncFolderItemsScope.NormalItems, cSyncState);
                }
                catch (Exception x)
                {
                    if (IsTokenExpiredException(x, false))
                        continue;
                    // A corrupt sync state is dropped so that the next attempt does a full resync.
                    // That attempt counts against MaxRetries, so with MaxRetries 1 the loop ends
                    // before the reset is tried.
                    if (x is ServiceResponseException
                        && ((ServiceResponseException)x).ErrorCode == ServiceError.ErrorInvalidSyncStateData)
                    {
                        LogLine($"TryGetUpdates({folder}): sync state invalid/corrupt — resetting for full resync.");
                        cSyncState = null;
                        continue;
                    }
                    if (IsDoNotRetryException(x))
                    {
                        LogLine($"TryGetUpdates({folder}): do-not-retry: [{x.GetType().Name}] {x.Message}");
                        break;
                    }
                    HandleServerBusyException(x);
                    LogLine($"TryGetUpdates({folder}): retry {i-1} remaining: [{x.GetType().Name}] {x.Message}");
                    System.Threading.Thread.Sleep(1000);
                    if (nThrottleCount >= nThrottleThreshold)
                    {
                        LogLine($"Exceeded throttle threshold - Service will restart.");
                        break;
                    }
                    continue;
                }
                break; // success
            }
            // A null psLoad skips loading, and the items come back as the sync delivered them.
            if (sfiChanges != null && psLoad != null)
            {
                if (sfiChanges.Count > 0)
                {
                    // Changes without an Item are skipped. The query is lazy, so Items is
                    // evaluated again each time it is read.
                    var Items = sfiChanges.Cast<ItemChange>()
                                       .Where(ic => ic.Item != null)
                                       .Select(ic => ic.Item);
                    if (Items.Count() > 0)
                    {
                        if (!processIndividualItems)
                        {
                            // All or none..
                            for (i = MaxRetries; i > 0; --i)
                            {
                                try
                                {
                                    RenewIfTokenExpired();

                                    svc.LoadPropertiesForItems(Items, psLoad);
                                }
                                catch (Exception x)
                                {
                                    if (IsTokenExpiredException(x, false))
                                        continue;
                                    if (x is System.ArgumentNullException)
                                    {
                                        processIndividualItems = true;
                                        break;
                                    }
                                    if (IsDoNotRetryException(x))
                                    {
                                        break;
                                    }
                                    HandleServerBusyException(x);
                                    System.Threading.Thread.Sleep(1000);
                                    if (nThrottleCount >= nThrottleThreshold)
                                    {
                                        LogLine($"Exceeded throttle threshold - Service will restart.");
                                        break;
                                    }
                                    continue;
                                }
                                break;
                            }
                        }
                        if (processIndividualItems)
                        {
                            // Each item gets its own MaxRetries attempts. A failure that ends an
                            // item's loop is written to the console and the next item is still
                            // tried, so some items may come back without the loaded properties.
                            foreach (var item in Items)
                            {
                                for (i = MaxRetries; i > 0; --i)
                                {
                                    try
                                    {
                                        RenewIfTokenExpired();

                                        item.Load(psLoad);
                                        break;
                                    }
                                    catch (Exception x)
                                    {
                                        if (IsTokenExpiredException(x, false))
                                            continue;
                                        Console.WriteLine("Exception on item '" + item.Subject + "': " + x.Message);
                                        if (x is System.ArgumentNullException)
                                        {
                                            break;
                                        }
                                        if (IsDoNotRetryException(x))
                                        {
                                            break;
                                        }
                                        HandleServerBusyException(x);
                                        System.Threading.Thread.Sleep(1000);
                                        if (nThrottleCount >= nThrottleThreshold)
                                        {
                                            LogLine($"Exceeded throttle threshold - Service will restart.");
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return sfiChanges;
        }
        public override AbChangeCollection
            GetContactUpdates(string cSyncState)
        {
            PropertySet contactPropertySet = GetContactPropertySet();
            // Contacts use the same full property set for both the sync and the load.
            ChangeCollection<ItemChange> s = TryGetUpdates(cSyncState, WellKnownFolderName.Contacts, contactPropertySet, contactPropertySet);
            return s == null ? null : new AbChangeCollectionEWS(s);
        }

        internal override AbChangeCollection
            GetAppointmentUpdates(string cSyncState)
        {
            PropertySet appointmentPropertySet = GetAppointmentPropertySet();
            ChangeCollection<ItemChange> s = TryGetUpdates(cSyncState, WellKnownFolderName.Calendar, appointmentPropertySet, appointmentPropertySet);
            return s == null ? null : new AbChangeCollectionEWS(s);
        }

        internal override AbChangeCollection
            GetTaskUpdates(string cSyncState)
        {
            PropertySet taskChangeSet = GetTaskPropertySet();
            // The task sync asks only for ids, so every task's properties come from the load step.
            ChangeCollection<ItemChange> s = TryGetUpdates(cSyncState, WellKnownFolderName.Tasks, PropertySet.IdOnly, taskChangeSet);
            return s == null ? null : new AbChangeCollectionEWS(s);
        }
        /// <summary>
        /// Extended property definitions identify custom MAPI properties by tag, or by property set
        /// plus id, together with their type. Any code that writes these values must use the same
        /// definition for the searches here to match.
        /// </summary>
        private static ExtendedPropertyDefinition GetContactCustIdDefinition()
        {
            var extendedPropertyDefinition = new ExtendedPropertyDefinition(14922, MapiPropertyType.String);

            return extendedPropertyDefinition;
        }
        /// <summary>
        /// Mileage and billing are read as named properties in the Common set, not through the
        /// typed schema fields used for tasks and for contact mileage.
        /// </summary>
        private static ExtendedPropertyDefinition GetAppointmentMileageDefinition()
        {
            var extendedPropertyDefinition = new ExtendedPropertyDefinition(
                DefaultExtendedPropertySet.Common, 34100
                , MapiPropertyType.String);
            return extendedPropertyDefinition;
        }
        private static ExtendedPropertyDefinition GetAppointmentBillingDefinition()
        {
            var extendedPropertyDefinition = new ExtendedPropertyDefinition(
                DefaultExtendedPropertySet.Common, 34101
                , MapiPropertyType.String);
            return extendedPropertyDefinition;
        }
        /// <summary>
        /// Start and end are searched through these SystemTime properties, which are compared in
        /// UTC.
        /// </summary>
        private static ExtendedPropertyDefinition GetAppointmentStartTime()
        {
            var extendedPropertyDefinition = new ExtendedPropertyDefinition(
                DefaultExtendedPropertySet.Appointment, 33293
                , MapiPropertyType.SystemTime);
            return extendedPropertyDefinition;
        }
        private static ExtendedPropertyDefinition GetAppointmentEndTime()
        {
            var extendedPropertyDefinition = new ExtendedPropertyDefinition(
                DefaultExtendedPropertySet.Appointment, 33294
                , MapiPropertyType.SystemTime);
            return extendedPropertyDefinition;
        }
        /// <summary>
        /// Binary property in the Meeting set, searched with a hex string in
        /// FindAppointmentsByGlobalID.
        /// </summary>
        private static ExtendedPropertyDefinition GetAppointmentGlobalID()
        {
            var extendedPropertyDefinition = new ExtendedPropertyDefinition(
                DefaultExtendedPropertySet.Meeting, 3
                , MapiPropertyType.Binary);
            return extendedPropertyDefinition;
        }

        /// <summary>
        /// First-class properties with the body requested as plain text, plus the customer id
        /// property so that searches and syncs return it.
        /// </summary>
        public static PropertySet GetContactPropertySet()
        {
            var propertySet = new PropertySet(BasePropertySet.FirstClassProperties)
            {
                RequestedBodyType = BodyType.Text
            };
            ExtendedPropertyDefinition contactCustIdDefinition = GetContactCustIdDefinition();
            propertySet.Add(contactCustIdDefinition);
            return propertySet;
        }
        /// <summary>
        /// Same base as the contact set, plus the mileage and billing named properties that the
        /// appointment searches filter on.
        /// </summary>
        public static PropertySet GetAppointmentPropertySet()
        {
            var propertySet = new PropertySet(BasePropertySet.FirstClassProperties)
            {
                RequestedBodyType = BodyType.Text
            };
            ExtendedPropertyDefinition appointmentMileageDefinition = GetAppointmentMileageDefinition();
            ExtendedPropertyDefinition appointmentBillingDefinition = GetAppointmentBillingDefinition();
            propertySet.Add(appointmentMileageDefinition);
            propertySet.Add(appointmentBillingDefinition);
            return propertySet;
        }
        /// <summary>
        /// Adds no extended property, unlike the contact and appointment sets.
        /// </summary>
        public static PropertySet GetTaskPropertySet()
        {
            var propertySet = new PropertySet(BasePropertySet.FirstClassProperties)
            {
                RequestedBodyType = BodyType.Text
            };
            return propertySet;
        }

        /// <summary>
        /// Searches Contacts for items whose mileage or customer id equals the given text exactly;
        /// either one matching is enough. Null or empty arguments are left out, and with both
        /// missing it returns null without calling the server. offset and pageSize page through the
        /// results, with pageSize 0 meaning MaxItems.
        /// </summary>
        internal override AbFindItemsResults
                FindContactsByCustIdOrMileage(string? custID, string? mileage, int offset = 0, int pageSize = 0)
        {
            ExchangeService svc = GetExchService();
            if (pageSize == 0) pageSize = MaxItems;

            var iv = new ItemView(pageSize, offset); //DO NOT CHANGE pageSize
            FindItemsResults<Item> fi = null;
            iv.PropertySet = GetContactPropertySet();
            var customerDefinition = GetContactCustIdDefinition();
            var itemSearchFilterCollection = new List<SearchFilter>();

            // FullString with Exact means the whole value must equal the argument, case included:
            // A12 matches neither a12 nor A123.
            if (mileage != null && mileage.Length > 0)
                itemSearchFilterCollection.Add(new SearchFilter.ContainsSubstring(ContactSchema.Mileage, mileage, ContainmentMode.FullString, ComparisonMode.Exact));
            if (custID != null && custID.Length > 0)
                itemSearchFilterCollection.Add(new SearchFilter.ContainsSubstring(customerDefinition, custID, ContainmentMode.FullString, ComparisonMode.Exact));
            if (itemSearchFilterCollection.Count == 0) return null;

            var searchFilterCollection = new SearchFilter.SearchFilterCollection(
                                LogicalOperator.Or,
                                itemSearchFilterCollection
            );
            for (int i = MaxRetries; i > 0; --i)
            {
                try
                {
                    RenewIfTokenExpired();

                    fi = svc.FindItems(WellKnownFolderName.Contacts, searchFilterCollection, iv);
                }
                catch (Exception x)
                {
                    if (IsTokenExpiredException(x, false))
                        continue;
                    if (IsDoNotRetryException(x))
                    {
                        break;
                    }
                    HandleServerBusyException(x);
                    System.Threading.Thread.Sleep(1000);
                    if (nThrottleCount >= nThrottleThreshold)
                    {
                        LogLine($"Exceeded throttle threshold - Service will restart.");
                        break;
                    }
                    continue;
                }
                break;
            }
            // FindItems replies carry only part of the requested properties and never the body, so
            // a second load fills them in. A null result is passed through untouched.
            LoadPropertiesForFindItemsResults(svc, fi, iv.PropertySet);

            return fi == null ? null : new AbFindItemsResultsEWS(fi);
        }
        /// <summary>
        /// Loads ps onto every found item, first as one batch with the usual retries. It falls back
        /// to item-by-item loads only when an exception escapes the batch loop's own catch, such as
        /// one thrown while handling a failure. Per-item errors are swallowed, so callers get
        /// whatever loaded.
        /// </summary>
        private void LoadPropertiesForFindItemsResults(ExchangeService service, FindItemsResults<Item> find, PropertySet ps)
        {
            if (find != null)
            {
                // An empty page needs no load.
                if (find.Count() > 0)
                {
                    try
                    {
                        for (int i = MaxRetries; i > 0; --i)
                        {
                            try
                            {
                                RenewIfTokenExpired();

                                service.LoadPropertiesForItems(find.Items, ps);
                                break;
                            }
                            catch (Exception x)
                            {
                                if (IsTokenExpiredException(x, false))
                                    continue;
                                if (IsDoNotRetryException(x))
                                {
                                    break;
                                }
                                HandleServerBusyException(x);
                                System.Threading.Thread.Sleep(1000);
                                if (nThrottleCount >= nThrottleThreshold)
                                {
                                    LogLine($"Exceeded throttle threshold - Service will restart.");
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        foreach (var item in find.Items)
                        {
                            try
                            {
                                for (int i = MaxRetries; i > 0; --i)
                                {
                                    try
                                    {
                                        RenewIfTokenExpired();

                                        item.Load(ps);
                                        break;
                                    }
                                    catch (Exception x)
                                    {
                                        if (IsTokenExpiredException(x, false))
                                            continue;
                                        if (IsDoNotRetryException(x))
                                        {
                                            break;
                                        }
                                        HandleServerBusyException(x);
                                        System.Threading.Thread.Sleep(1000);
                                        if (nThrottleCount >= nThrottleThreshold)
                                        {
                                            LogLine($"Exceeded throttle threshold - Service will restart.");
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same pattern as the contact search, on the Calendar folder and matching the mileage and
        /// billing named properties. With loadProperties false, the caller gets the FindItems page
        /// as returned.
        /// </summary>
        internal override AbFindItemsResults
                FindAppointmentsByBillingInfoOrMileage(string? billingInformation, string? mileage, int offset = 0,
                   int pageSize = 0, bool loadProperties = true)
        {
            ExchangeService svc = GetExchService();
            if (pageSize == 0) pageSize = MaxItems;

            var iv = new ItemView(pageSize, offset); //DO NOT CHANGE pageSize
            FindItemsResults<Item> fi = null;
            var mileageDefinition = GetAppointmentMileageDefinition();
            var billingDefinition = GetAppointmentBillingDefinition();
            iv.PropertySet = GetAppointmentPropertySet();
            var itemSearchFilterCollection = new List<SearchFilter>();

            if (mileage != null && mileage.Length > 0)
                itemSearchFilterCollection.Add(new SearchFilter.ContainsSubstring(mileageDefinition, mileage, ContainmentMode.FullString, ComparisonMode.Exact));
            if (billingInformation != null && billingInformation.Length > 0)
                itemSearchFilterCollection.Add(new SearchFilter.ContainsSubstring(billingDefinition, billingInformation, ContainmentMode.FullString, ComparisonMode.Exact));
            if (itemSearchFilterCollection.Count == 0) return null;

            var searchFilterCollection = new SearchFilter.SearchFilterCollection(
                                LogicalOperator.Or,
                                itemSearchFilterCollection
            );
            for (int i = MaxRetries; i > 0; --i)
            {
                try
                {
                    RenewIfTokenExpired();

                    fi = svc.FindItems(WellKnownFolderName.Calendar, searchFilterCollection, iv);
                }
                catch (Exception x)
                {
                    if (IsTokenExpiredException(x, false))
                        continue;
                    if (IsDoNotRetryException(x))
                    {
                        break;
                    }
                    HandleServerBusyException(x);
                    System.Threading.Thread.Sleep(1000);
                    if (nThrottleCount >= nThrottleThreshold)
                    {
                        LogLine($"Exceeded throttle threshold - Service will restart.");
                        break;
                    }
                    continue;
                }
                break;
            }
            if (loadProperties)
            {
                LoadPropertiesForFindItemsResults(svc, fi, iv.PropertySet);
            }
            return fi == null ? null : new AbFindItemsResultsEWS(fi);
        }
        /// <summary>
        /// Finds calendar items whose start and end both equal the given times exactly. Each
        /// DateTime is converted to UTC according to its Kind, with Unspecified treated as local. A
        /// 09:00 local start therefore matches only items starting at that same instant; 09:00:30
        /// would not match.
        /// </summary>
        internal override AbFindItemsResults 
            FindAppointmentsByDate(DateTime apptStart, DateTime apptEnd, int offset = 0,
            int pageSize = 0, bool loadProperties = true)
        {
            ExchangeService svc = GetExchService();
            if (pageSize == 0) pageSize = MaxItems;

            var iv = new ItemView(pageSize, offset); //DO NOT CHANGE pageSize
            FindItemsResults<Item> fi = null;
            var appointmentStartTime = GetAppointmentStartTime();
            var appointmentEndTime = GetAppointmentEndTime();
            iv.PropertySet = GetAppointmentPropertySet();
            var itemSearchFilterCollection = new List<SearchFilter>();

            //start 'picker' condition
            itemSearchFilterCollection.Add(new SearchFilter.IsEqualTo(appointmentStartTime,
                TimeZoneInfo.ConvertTimeToUtc(apptStart)));
            //end 'picker' condition
            itemSearchFilterCollection.Add(new SearchFilter.IsEqualTo(appointmentEndTime,
                TimeZoneInfo.ConvertTimeToUtc(apptEnd)));
            if (itemSearchFilterCollection.Count == 0)
                return null;
            // And requires both the start and the end to match.
            var searchFilterCollection = new SearchFilter.SearchFilterCollection(
                                LogicalOperator.And,
                                itemSearchFilterCollection
            );
            for (int i = MaxRetries; i > 0; --i)
            {
                try
                {
                    RenewIfTokenExpired();

                    fi = svc.FindItems(WellKnownFolderName.Calendar, searchFilterCollection, iv);
                }
                catch (Exception x)
                {
                    if (IsTokenExpiredException(x, false))
                        continue;
                    if (IsDoNotRetryException(x))
                    {
                        break;
                    }
                    HandleServerBusyException(x);
                    System.Threading.Thread.Sleep(1000);
                    if (nThrottleCount >= nThrottleThreshold)
                    {
                        LogLine($"Exceeded throttle threshold - Service will restart.");
                        break;
                    }
                    continue;
                }
                break;
            }
            if (loadProperties)
            {
                LoadPropertiesForFindItemsResults(svc, fi, iv.PropertySet);
            }
            return fi == null ? null : new AbFindItemsResultsEWS(fi);
        }
        /// <summary>
        /// Looks up calendar items by a global id passed as a hex string. It uses Substring
        /// containment instead of the FullString used by the other searches. Unlike them, it adds
        /// its one filter whatever the argument holds, including an empty string.
        /// </summary>
        internal override AbFindItemsResults 
            FindAppointmentsByGlobalID(string globalID, int offset = 0, int pageSize = 0
                    , bool loadProperties = true)
        {
            ExchangeService svc = GetExchService();
            if (pageSize == 0) pageSize = MaxItems;

            var iv = new ItemView(pageSize, offset); //DO NOT CHANGE pageSize
            FindItemsResults<Item> fi = null;
            var appointmentGlobalID = GetAppointmentGlobalID();
            iv.PropertySet = GetAppointmentPropertySet();
            var itemSearchFilterCollection = new List<SearchFilter>();

            // hex string
            itemSearchFilterCollection.Add(new SearchFilter.ContainsSubstring(appointmentGlobalID,
                    globalID, ContainmentMode.Substring, ComparisonMode.Exact));
    
            if (itemSearchFilterCollection.Count == 0)
                return null;
            var searchFilterCollection = new SearchFilter.SearchFilterCollection(
                                LogicalOperator.Or,
                                itemSearchFilterCollection
            );
            for (int i = MaxRetries; i > 0; --i)
            {
                try
                {
                    RenewIfTokenExpired();

                    fi = svc.FindItems(WellKnownFolderName.Calendar, searchFilterCollection, iv);
                }
                catch (Exception x)
                {
                    if (IsTokenExpiredException(x, false))
                        continue;
                    if (IsDoNotRetryException(x))
                    {
                        break;
                    }
                    HandleServerBusyException(x);
                    System.Threading.Thread.Sleep(1000);
                    if (nThrottleCount >= nThrottleThreshold)
                    {
                        LogLine($"Exceeded throttle threshold - Service will restart.");
                        break;
                    }
                    continue;
                }
                break;
            }
            if (loadProperties)
            {
                LoadPropertiesForFindItemsResults(svc, fi, iv.PropertySet);
            }
            return fi == null ? null : new AbFindItemsResultsEWS(fi);
        }

        /// <summary>
        /// Searches Tasks through the typed Mileage and BillingInformation fields. The view keeps
        /// its default property set, so task properties come only from the load step. With
        /// loadProperties false, the results hold only what FindItems returns by default.
        /// </summary>
        internal override AbFindItemsResults 
            FindTasksByBillingInfoOrMileage(string? billingInformation,
                    string? mileage, int offset = 0, int pageSize = 0
            , bool loadProperties = true)
        {
            ExchangeService svc = GetExchService();
            if (pageSize == 0) pageSize = MaxItems;

            var iv = new ItemView(pageSize, offset); //DO NOT CHANGE pageSize
            var taskPropertySet = GetTaskPropertySet();
            FindItemsResults<Item> fi = null;
            var itemSearchFilterCollection = new List<SearchFilter>();

            if (mileage != null && mileage.Length > 0)
                itemSearchFilterCollection.Add(new SearchFilter.ContainsSubstring(TaskSchema.Mileage, mileage, ContainmentMode.FullString, ComparisonMode.Exact));
            if (billingInformation != null && billingInformation.Length > 0)
                itemSearchFilterCollection.Add(new SearchFilter.ContainsSubstring(TaskSchema.BillingInformation, billingInformation, ContainmentMode.FullString, ComparisonMode.Exact));
            if (itemSearchFilterCollection.Count == 0)
                return null;
            var searchFilterCollection = new SearchFilter.SearchFilterCollection(
                                LogicalOperator.Or,
                                itemSearchFilterCollection
            );
            for (int i = MaxRetries; i > 0; --i)
            {
                try
                {
                    RenewIfTokenExpired();

                    fi = svc.FindItems(WellKnownFolderName.Tasks, searchFilterCollection, iv);
                }
                catch (Exception x)
                {
                    if (IsTokenExpiredException(x, false))
                        continue;
                    if (IsDoNotRetryException(x))
                    {
                        break;
                    }
                    HandleServerBusyException(x);
                    System.Threading.Thread.Sleep(1000);
                    if (nThrottleCount >= nThrottleThreshold)
                    {
                        LogLine($"Exceeded throttle threshold - Service will restart.");
                        break;
                    }
                    continue;
                }
                break;
            }
            if (loadProperties)
            {
                LoadPropertiesForFindItemsResults(svc, fi, taskPropertySet);
            }
            return fi == null ? null : new AbFindItemsResultsEWS(fi);
        }
        /// <summary>
        /// Finds tasks whose subject or body equals note exactly; a null or empty note returns
        /// null. It returns the raw EWS results rather than a wrapper. Token recovery here happens
        /// only after a failed call, through IsTokenExpiredException.
        /// </summary>
        public FindItemsResults<Item> FindTasksBySubjectOrNote(string note, int offset = 0, int pageSize = 0
            , bool loadProperties = true)
        {
            ExchangeService svc = GetExchService();
            if (pageSize == 0) pageSize = MaxItems;

            var iv = new ItemView(pageSize, offset); //DO NOT CHANGE pageSize
            var taskPropertySet = GetTaskPropertySet();
            FindItemsResults<Item> fi = null;
            var itemSearchFilterCollection = new List<SearchFilter>();

            if (note != null && note.Length > 0)
                itemSearchFilterCollection.Add(new SearchFilter.ContainsSubstring(ItemSchema.Subject, note, ContainmentMode.FullString, ComparisonMode.Exact));
            if (note != null && note.Length > 0)
                itemSearchFilterCollection.Add(new SearchFilter.ContainsSubstring(ItemSchema.Body, note, ContainmentMode.FullString, ComparisonMode.Exact));
            if (itemSearchFilterCollection.Count == 0)
                return null;
            var searchFilterCollection = new SearchFilter.SearchFilterCollection(
                                LogicalOperator.Or,
                                itemSearchFilterCollection
            );
            for (int i = MaxRetries; i > 0; --i)
            {
                try
                {
                    fi = svc.FindItems(WellKnownFolderName.Tasks, searchFilterCollection, iv);
                }
                catch (Exception x)
                {
                    if (IsTokenExpiredException(x, false))
                        continue;
                    if (IsDoNotRetryException(x))
                    {
                        break;
                    }
                    HandleServerBusyException(x);
                    System.Threading.Thread.Sleep(1000);
                    if (nThrottleCount >= nThrottleThreshold)
                    {
                        LogLine($"Exceeded throttle threshold - Service will restart.");
                        break;
                    }
                    continue;
                }
                break;
            }
            if (loadProperties)
            {
                LoadPropertiesForFindItemsResults(svc, fi, taskPropertySet);
            }
            // Returned unwrapped. It is null when nothing was searched or every attempt failed.
            return fi;
        }


        /// <summary>
        /// Binds one task by its Exchange item id with the task property set; a null or empty id
        /// returns null at once. A missing item is a do-not-retry error, so it also gives null
        /// after a single try.
        /// </summary>
        internal override AbTask FindTasksByExID(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;
            ExchangeService svc = GetExchService();
            Task task = null;
            for (int i = MaxRetries; i > 0; --i)
            {
                try
                {
                    RenewIfTokenExpired();

                    task = Task.Bind(svc, new ItemId(id), GetTaskPropertySet());
                }
                catch (Exception x)
                {
                    if (IsTokenExpiredException(x, false))
                        continue;
                    if (IsDoNotRetryException(x))
                    {
                        break;
                    }
                    HandleServerBusyException(x);
                    System.Threading.Thread.Sleep(1000);
                    if (nThrottleCount >= nThrottleThreshold)
                    {
                        LogLine($"Exceeded throttle threshold - Service will restart.");
                        break;
                    }
                    continue;
                }
                break;
            }
            return task == null ? null : new AbTaskEWS(task);
        }

        /// <summary>
        /// Creates or updates one item with retries, and returns the item or null on failure.
        /// PropertyError is true only when the last failure was an invalid property request or a
        /// property validation failure. Those stop retrying at once, so the same bad data is not
        /// sent again.
        /// </summary>
        private Item ItemSaveOrUpdate(Item item
                , ConflictResolutionMode mode, bool IsNew, bool ReloadProperties, out bool PropertyError)
        {
            PropertyError = false;
            for (int i = MaxRetries; i > 0; --i)
            {
                // Reset on each attempt so that a property error from an earlier attempt does not
                // carry into the result.
                PropertyError = false; // possibly set in catch{...}
                try
                {
                    RenewIfTokenExpired();

                    // Appointments are saved without sending invitations, and other supported
                    // types use plain Save. Any other item type throws here and is handled like
                    // any other failure.
                    if (IsNew)
                    {
                        // New items - there is no conflict resolution
                        if (item is Appointment)
                        {
                            ((Appointment)item).Save(SendInvitationsMode.SendToNone);
                        }
                        else if (item is Contact)
                        {
                            ((Contact)item).Save();
                        }
                        else if (item is Task)
                        {
                            ((Task)item).Save();
                        }
                        else
                        {
                            throw new Exception("ItemSaveOrUpdate: item type is " + item.GetType().Name);
                        }
                        // After a successful save the item exists on the server. Clearing IsNew
                        // makes any later attempt an update instead of a second save.
                        IsNew = false;
                    }
                    else
                    {
                        // updates can specify whether a conflict should be auto-resolved
                        if (item is Appointment)
                        {
                            ((Appointment)item).Update(mode, SendInvitationsOrCancellationsMode.SendToNone);
                        }
                        else
                        {
                            item.Update(mode);
                        }
                    }
                    // The reload result is ignored, so the item is returned even if reloading its
                    // extended properties failed.
                    if (ReloadProperties) ItemLoadExtendedProperties(item);
                    return item; // success
                }
                catch (Exception x)
                {
                    String s = "{unknown}";
                    String err = string.Format("\r\n{0}\r\nTarget: {1}\r\nSource: {2}\r\nStack: {3}",
                        x.Message, x.TargetSite, x.Source, x.StackTrace);
                    if (IsTokenExpiredException(x,false))
                    {
                        LogLine("Error recovered in ExchangeClient.ItemSaveOrUpdate():" + err);
                        continue;
                    }
                    // The error properties are read only on the first attempt, when i still equals
                    // MaxRetries; later attempts log {unknown}.
                    if (x is ServiceResponseException && ((ServiceResponseException)x) != null)
                    {
                        if (i == MaxRetries && ((ServiceResponseException)x).Response.ErrorProperties.Count() > -1)
                        {
                            try
                            {
                                // First() throws on an empty list, and the catch turns that into
                                // placeholder text.
                                s = ((ServiceResponseException)x).Response.ErrorProperties.First().ToString();
                            }
                            catch { s = "{unknown/invalid}"; }
                        }
                        if (((ServiceResponseException)x).ErrorCode == ServiceError.ErrorInvalidPropertyRequest)
                            PropertyError = true;
                        if (((ServiceResponseException)x).ErrorCode == ServiceError.ErrorPropertyValidationFailure)
                            PropertyError = true;
                    }
                    err = string.Format("\r\n{0} => {1}\r\nTarget: {2}\r\nSource: {3}\r\nStack: {4}",
                            x.Message, s, x.TargetSite, x.Source, x.StackTrace);
                    // A property error cannot succeed on retry, so the loop stops and null is
                    // returned with PropertyError true.
                    if (PropertyError)
                    {
                        LogLine("Property Error in ExchangeClient.ItemSaveOrUpdate():" + err);
                        break;
                    }
                    else
                    {
                        if (IsDoNotRetryException(x))
                        {
                            LogLine("DoNotRetry Error in ExchangeClient.ItemSaveOrUpdate():" + err);
                            break;
                        }
                        LogLine("Error in ExchangeClient.ItemSaveOrUpdate():" + err);
                        HandleServerBusyException(x);
                        System.Threading.Thread.Sleep(1000);
                        if (nThrottleCount >= nThrottleThreshold)
                        {
                            LogLine($"Exceeded throttle threshold - Service will restart.");
                            break;
                        }
                    }
                }
            }
            // Reached when every attempt failed or a stop rule broke the loop.
            return null;
        }
        /// <summary>
        /// The wrapper's enum value is cast straight to the EWS conflict mode, so both enums must
        /// keep the same numeric values. A successful save returns a new wrapper around the same
        /// task object.
        /// </summary>
        internal override AbTask TaskSaveOrUpdate(AbTask t
            , AbConflictResolutionMode mode, bool IsNew, bool ReloadProperties, out bool PropertyError)
        {
            return ItemSaveOrUpdate(((AbTaskEWS) t).task, (ConflictResolutionMode)mode, IsNew, ReloadProperties,
                out PropertyError) is Task saved ? new AbTaskEWS(saved) : null;
        }
        /// <summary>
        /// Before saving, each e-mail slot whose address is empty or whitespace is set to null, so
        /// it is sent as a cleared entry rather than a blank address. The save then runs as it does
        /// for tasks and appointments.
        /// </summary>
        internal override AbContact ContactSaveOrUpdate(AbContact c
            , AbConflictResolutionMode mode, bool IsNew, bool ReloadProperties, out bool PropertyError)
        {
            PropertyError = false;
            Contact? contact = ((AbContactEWS)c).contact;
            if (contact != null)
            {
                // Enum.GetValues covers every key, and Contains avoids reading slots the contact
                // never had.
                foreach (EmailAddressKey key in Enum.GetValues(typeof(EmailAddressKey)))
                {
                    if (contact.EmailAddresses.Contains(key))
                    {
                        if (string.IsNullOrWhiteSpace(contact.EmailAddresses[key].Address))
                        {
                            contact.EmailAddresses[key] = null;
                        }
                    }
                }
            }
            return ItemSaveOrUpdate(((AbContactEWS) c).contact, (ConflictResolutionMode)mode, IsNew,
                ReloadProperties, out PropertyError) is Contact saved ? new AbContactEWS(saved) : null;
        }
        internal override AbAppointment AppointmentSaveOrUpdate(AbAppointment a
            , AbConflictResolutionMode mode, bool IsNew, bool ReloadProperties, 
            out bool PropertyError)
        {
            // Same cast and wrapping as TaskSaveOrUpdate, applied to the appointment held by the
            // wrapper.
            return ItemSaveOrUpdate(((AbAppointmentEWS) a).appointment, (ConflictResolutionMode)mode, IsNew,
                ReloadProperties,out PropertyError) is Appointment saved ? new AbAppointmentEWS(saved) : null;
        }
        /// <summary>
        /// Loads the item's extended properties with retries, and returns the item or null once
        /// every attempt has failed or throttling stopped it. This loop has no do-not-retry exit,
        /// so a persistent error costs MaxRetries one-second sleeps.
        /// </summary>
        private Item ItemLoadExtendedProperties(Item item)
        {
            for (int i = MaxRetries; i > 0; --i)
            {
                try
                {
                    RenewIfTokenExpired();

                    if (item is Contact)
                        ((Contact)item).LoadExtendedProperties();
                    else if (item is Appointment)
                        ((Appointment)item).LoadExtendedProperties();
                    else if (item is Task)
                        ((Task)item).LoadExtendedProperties();
                    return item; // success
                }
                catch (Exception x)
                {
                    // Without the fromValidate flag, a 401 here goes through a full
                    // ValidateAccess.
                    if (IsTokenExpiredException(x))
                        continue;
                    // Back-off applies only to service errors; other exceptions just wait the one
                    // second below.
                    if (x is ServiceRequestException
                        || x is ServiceResponseException
                        )
                    // - Server is busy.
                    {
                        HandleServerBusyException(x);
                    }
                    System.Threading.Thread.Sleep(1000);
                    if (nThrottleCount >= nThrottleThreshold)
                    {
                        LogLine($"Exceeded throttle threshold - Service will restart.");
                        break;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Typed wrappers over ItemLoadExtendedProperties; a null result casts to null.
        /// </summary>
        private Contact ContactLoadExtendedProperties(Contact item)
        {
            return (Contact)ItemLoadExtendedProperties(item);
        }
        private Appointment AppointmentLoadExtendedProperties(Appointment item)
        {
            return (Appointment)ItemLoadExtendedProperties(item);
        }
        private Task TaskLoadExtendedProperties(Task item)
        {
            return (Task)ItemLoadExtendedProperties(item);
        }
        /// <summary>
        /// When the exception, or its direct inner exception, is a ServerBusyException, sleeps for
        /// the server's requested back-off. It also adds to the counters nThrottleCount and
        /// nThrottleTime, which callers compare with nThrottleThreshold. Example: a first 5000 ms
        /// back-off sets the count to 1 and logs 5 secs in total, and the caller then sleeps one
        /// more second. Other exceptions pass through with no effect, and nothing in this class
        /// resets the counters.
        /// </summary>
        private void HandleServerBusyException(Exception ex)
        {
            if (ex is ServerBusyException busyException)
            {
                nThrottleCount++;
                nThrottleTime += busyException.BackOffMilliseconds;
                string message =
                    $"Throttling detected, sleeping for backoff {busyException.BackOffMilliseconds}ms (Total: {nThrottleCount} - {nThrottleTime / 1000.0} secs) - {busyException.ErrorCode}: {busyException.Message}";
                LogLine(message);
                System.Threading.Thread.Sleep(busyException.BackOffMilliseconds);
            }
            else if (ex.InnerException != null
                    && ex.InnerException is ServerBusyException busyException2)
            {
                nThrottleCount++;
                nThrottleTime += busyException2.BackOffMilliseconds;
                string message =
                    $"Throttling detected (inner), sleeping for backoff {busyException2.BackOffMilliseconds}ms (Total: {nThrottleCount} - {nThrottleTime / 1000.0} secs) - {busyException2.ErrorCode}: {busyException2.Message}";
                LogLine(message);
                System.Threading.Thread.Sleep(busyException2.BackOffMilliseconds);
            }
        }
        /// <summary>
        /// Treats two failures as access problems: a disabled account, or a request failure whose
        /// inner WebException has ProtocolError status, which means the server answered with an
        /// HTTP error code.
        /// </summary>
        public bool HandleExchangeAccessException(Exception ex)
        {
            if (ex is ServiceResponseException)
            {
                ServiceResponseException? sre = ex as ServiceResponseException;
                if (sre == null)
                    return false;
                if (sre.ErrorCode == ServiceError.ErrorAccountDisabled)
                    return true;
            }
            else if (ex is ServiceRequestException)
            {
                if (ex.InnerException != null && ex.InnerException is System.Net.WebException)
                {
                    System.Net.WebException? wex = ex.InnerException as System.Net.WebException;
                    if (wex != null && wex.Status == System.Net.WebExceptionStatus.ProtocolError)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Errors that no retry can fix: those above, plus item not found, access denied, a missing
        /// mailbox and property validation failure. Invalid property requests are not listed;
        /// ItemSaveOrUpdate and ItemDelete stop on them through PropertyError. Callers test
        /// IsTokenExpiredException first, because a 401 can also arrive as an HTTP protocol error
        /// and would otherwise stop the retries here.
        /// </summary>
        public bool IsDoNotRetryException(Exception ex)
        {
            if (HandleExchangeAccessException(ex))
                return true;
            {
                var sre = ex as ServiceResponseException;
                if (sre != null)
                {
                    if (sre.ErrorCode == ServiceError.ErrorItemNotFound)
                        return true;
                    if (sre.ErrorCode == ServiceError.ErrorAccessDenied)
                        return true;
                    if (sre.ErrorCode == ServiceError.ErrorNonExistentMailbox)
                        return true;
                    if (sre.ErrorCode == ServiceError.ErrorPropertyValidationFailure)
                        return true;
                }
            }
            {
                if (ex is ServiceRequestException)
                {
                    if (ex.InnerException != null && ex.InnerException is System.Net.WebException)
                    {
                        System.Net.WebException? wex = ex.InnerException as System.Net.WebException;
                        if (wex != null && wex.Status == System.Net.WebExceptionStatus.ProtocolError)
                            return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Deletes once, with no retries and no token renewal. MoveToTrash moves the item to
        /// Deleted Items; otherwise it is deleted permanently. Failures, including an unsupported
        /// wrapper type, are logged and rethrown to the caller.
        /// </summary>
        internal override void DeleteItem(AbItem item, bool MoveToTrash = false)
        {
            ExchangeService svc = GetExchService();
            try
            {
                if (item is AbContactEWS cEWS)
                {
                    cEWS.contact
                        .Delete(MoveToTrash ? DeleteMode.MoveToDeletedItems : DeleteMode.HardDelete);
                }
                else if (item is AbAppointmentEWS aEWS)
                {
                    aEWS.appointment
                        .Delete(MoveToTrash ? DeleteMode.MoveToDeletedItems : DeleteMode.HardDelete);
                }
                else if (item is AbTaskEWS aTEWS)
                {
                    aTEWS.task.Delete(MoveToTrash ? DeleteMode.MoveToDeletedItems : DeleteMode.HardDelete);
                }
                else
                {
                    throw new Exception("Unknown item type");
                }
            }
            catch (Exception x)
            {
                string err = string.Format("\r\n{0}\r\nTarget: {1}\r\nSource: {2}\r\nStack: {3}",
                        x.Message, x.TargetSite, x.Source, x.StackTrace);
                LogLine("Error in ExchangeClient.DeleteItem():" + err);
                throw;
            }
        }
        /// <summary>
        /// Deletes with retries and returns the item, or null. The property-error check runs before
        /// token recovery is tried. After it come token recovery, the do-not-retry check and
        /// back-off, as in the other loops.
        /// </summary>
        private Item ItemDelete(Item item, DeleteMode mode, bool ReloadProperties, out bool PropertyError)
        {
            PropertyError = false;
            for (int i = MaxRetries; i > 0; --i)
            {
                PropertyError = false; // possibly set in catch{...}
                try
                {
                    RenewIfTokenExpired();

                    if (item is Appointment)
                        ((Appointment)item).Delete(mode, true);
                    else
                        item.Delete(mode, true);
                    if (ReloadProperties) ItemLoadExtendedProperties(item);
                    return item;
                }
                catch (Exception x)
                {
                    String s = "{unknown}";
                    if (x is ServiceResponseException && (ServiceResponseException)x != null)
                    {
                        if (i == MaxRetries && ((ServiceResponseException)x).Response.ErrorProperties.Count() > -1)
                        {
                            try
                            {
                                s = ((ServiceResponseException)x).Response.ErrorProperties.First().ToString();
                            }
                            catch { s = "{unknown/invalid}"; }
                        }

                        if (((ServiceResponseException)x).ErrorCode == ServiceError.ErrorInvalidPropertyRequest)
                            PropertyError = true;
                        if (((ServiceResponseException)x).ErrorCode == ServiceError.ErrorPropertyValidationFailure)
                            PropertyError = true;

                    }
                    // The error is logged only when i equals MaxRetries, that is on the first
                    // attempt.
                    if (i == MaxRetries)
                        LogLine(string.Format("Error in ExchangeClient.ItemDelete():\r\n{0} => {1}\r\nTarget: {2}\r\nSource: {3}\r\nStack: {4}",
                            x.Message, s, x.TargetSite, x.Source, x.StackTrace));
                    if (PropertyError)
                    {
                        break;
                    }
                    if (IsTokenExpiredException(x))
                        continue;
                    if (IsDoNotRetryException(x))
                    {
                        break;
                    }
                    else
                    {
                        HandleServerBusyException(x);
                        System.Threading.Thread.Sleep(1000);
                        if (nThrottleCount >= nThrottleThreshold)
                        {
                            LogLine($"Exceeded throttle threshold - Service will restart.");
                            break;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Overload for callers that do not need PropertyError; it discards the flag.
        /// </summary>
        public Contact ContactDelete(Contact c, DeleteMode mode, bool ReloadProperties = false)
        {
            bool propertyError;
            return ContactDelete(c, mode, ReloadProperties, out propertyError);
        }
        /// <summary>
        /// Casts the shared result back to Contact; null stays null.
        /// </summary>
        public Contact ContactDelete(Contact c, DeleteMode mode, bool ReloadProperties, out bool PropertyError)
        {
            PropertyError = false;
            return (Contact)ItemDelete(c, mode, ReloadProperties, out PropertyError);
        }
        /// <summary>
        /// Appointment counterpart of the contact overload, discarding PropertyError.
        /// </summary>
        public Appointment AppointmentDelete(Appointment c, DeleteMode mode, bool ReloadProperties = false)
        {
            bool propertyError;
            return AppointmentDelete(c, mode, ReloadProperties, out propertyError);
        }
        /// <summary>
        /// Casts the shared result back to Appointment; null stays null.
        /// </summary>
        public Appointment AppointmentDelete(Appointment c, DeleteMode mode, bool ReloadProperties, out bool PropertyError)
        {
            PropertyError = false;
            return (Appointment)ItemDelete(c, mode, ReloadProperties, out PropertyError);
        }
        /// <summary>
        /// Task counterpart of the contact overload, discarding PropertyError.
        /// </summary>
        public Task TaskDelete(Task c, DeleteMode mode, bool ReloadProperties = false)
        {
            bool propertyError;
            return TaskDelete(c, mode, ReloadProperties, out propertyError);
        }
        /// <summary>
        /// Casts the shared result back to Task; null stays null.
        /// </summary>
        public Task TaskDelete(Task c, DeleteMode mode, bool ReloadProperties, out bool PropertyError)
        {
            PropertyError = false;
            return (Task)ItemDelete(c, mode, ReloadProperties, out PropertyError);
        }
     }
}
