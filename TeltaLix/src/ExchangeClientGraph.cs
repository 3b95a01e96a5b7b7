/*
 * Implements the exchange client over Microsoft Graph for one signed-in mailbox. It builds and
 * caches a GraphServiceClient from an OAuth2 access token, reads contact, calendar and To Do
 * changes through delta queries, looks items up by id or by extended-property values, and creates,
 * updates and deletes them. The lookup and delta methods call RenewIfTokenExpired and
 * GetExchService, then run the request in a retry loop: IsTokenExpiredException renews the token
 * on auth failures, and other failures sleep and retry while the throttle counter stays under its
 * threshold. Token state is held twice, as the typed oOAuth2 and as the dynamic JSON copy OAuth2.
 * A successful renewal replaces both copies, drops the cached client so the next GetExchService
 * rebuilds it with the new token, and hands the token to the base class. The async Graph calls are
 * all blocked on with Result, Wait or GetAwaiter().GetResult().
 */
using Microsoft.Graph;
using Newtonsoft.Json;
using static TeltaLix.ExchangeClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using GraphEventPriority = Microsoft.Graph.Models.Importance;
using GraphEventSensitivity = Microsoft.Graph.Models.Sensitivity;
using GraphEventShowAs = Microsoft.Graph.Models.FreeBusyStatus;

namespace TeltaLix
{
    class ExchangeClientGraph : ExchangeClientBase
    {
        /// <summary>
        /// Sent as client_id in the refresh-token request that RenewOAuth2TokenAsync builds.
        /// </summary>
        private const  string appId = "00000000-0000-0000-0000-000000000000";

        #region Class Definitions

        /// <summary>
        /// Cached client returned by GetExchService. Null means the next GetExchService call builds
        /// a fresh one. RenewOAuth2TokenAsync sets it back to null after a successful renewal so
        /// that the new access token is picked up.
        /// </summary>
        private Microsoft.Graph.GraphServiceClient GraphService;
       
        #endregion Class Definitions

        #region Methods
        /// <summary>
        /// Only the OAuth2 server type is usable, because GetExchService throws for any other
        /// value. The user argument is not stored, and user, pass and url are cleared. The token is
        /// kept as the typed oOAuth2, which the local expiry checks use, and as a dynamic copy that
        /// the token code reads by member name.
        /// </summary>
        public ExchangeClientGraph ( string user, OAuth2TokenInfo oOAuth2, int serverType = ExchangeClientServerTypeIndex.IsOAuth2)
            : base()
        {
            this.user = "";
            this.pass = "";
            this.ServerType = serverType;
            this.oOAuth2 = oOAuth2;
            // Serialising the typed token and parsing it again without a target type gives a
            // Json.NET dynamic object whose members carry the serialized property names. That is
            // why OAuth2["access_token"] and OAuth2.refresh_token can be read later without a
            // typed reference.
            this.OAuth2 = JsonConvert.DeserializeObject(
                JsonConvert.SerializeObject(oOAuth2));
            this.url = "";
        }

        /// <summary>
        /// Builds the Graph client on first use, then returns the cached one until a token renewal
        /// clears it. The first client sends the access token as a fixed Bearer header, the token
        /// is checked against its local expiry, and the header is rewritten if a renewal happened.
        /// While TimeZoneInfo is still null, that client is replaced by one that gets its token
        /// from an AbTokenProvider, so which client gets cached depends on that property at build
        /// time.
        /// </summary>
        private Microsoft.Graph.GraphServiceClient GetExchService()
        {
            if (this.GraphService == null)
            {
                // bOAuth2 is reset on every rebuild and set again only on the OAuth2 branch.
                this.bOAuth2 = false;

                Microsoft.Graph.GraphServiceClient graphServiceClient;
                if (ServerType == ExchangeClientServerTypeIndex.IsOAuth2)
                {
                    this.bOAuth2 = true;

                    // Configuration done - create a GraphServiceClient using an HttpClient made with the token
                    string accessToken = OAuth2 != null ? OAuth2["access_token"]?.Value : null;
              
                    // The final handler is named because the default one on .NET Framework loads winhttp.dll,
                    // which is not there under Mono.
                    var httpClient = Microsoft.Graph.GraphClientFactory.Create(finalHandler: new HttpClientHandler());
                    // A header on DefaultRequestHeaders goes out with every request made through
                    // this HttpClient, so the token is fixed for the client's lifetime. A later
                    // renewal therefore needs a rebuild, not a change here.
                    httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                    // Passing null as the authentication provider leaves authorization entirely to
                    // the default header set above.
                    Microsoft.Graph.GraphServiceClient gsc = new Microsoft.Graph.GraphServiceClient(httpClient, null, Properties.Settings.Default.GraphBaseUrl);
                    graphServiceClient = gsc;

                    try
                    {
                        // RenewIfTokenExpired only looks at the locally stored expiry time. If it
                        // renews, RenewOAuth2TokenAsync has already replaced OAuth2, so the header
                        // is rewritten from the new value. Any exception from the renewal is
                        // swallowed, and the client keeps the old token.
                        if (RenewIfTokenExpired() == true)
                        {
                            if (this.OAuth2 != null)
                            {
                                accessToken = OAuth2["access_token"]?.Value;
                                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                            }
                        }
                        
                    }
                    catch (Exception) { }

                    // This branch discards the header-based client built above and replaces it
                    // with one that asks an AbTokenProvider for the token on each request. The
                    // provider holds accessToken as captured at this point, including any value
                    // renewed in the step above.
                    if (this.TimeZoneInfo == null)
                    {
                        var scopes = new[] { "User.Read" };
                        
                        var annonymousTokenProvider = new AbTokenProvider() { token = accessToken };
                        var authenticationProvider = new Microsoft.Kiota.Abstractions.Authentication.BaseBearerTokenAuthenticationProvider(annonymousTokenProvider);
                        // This new HttpClient has no default Authorization header.
                        // BaseBearerTokenAuthenticationProvider adds the Bearer token to each
                        // request instead.
                        graphServiceClient = new Microsoft.Graph.GraphServiceClient(Microsoft.Graph.GraphClientFactory.Create(finalHandler: new HttpClientHandler()), authenticationProvider, Properties.Settings.Default.GraphBaseUrl);
                    }
                }
                else
                {
                    // A non-OAuth2 server type fails here before anything is cached, so each later
                    // call through GetExchService throws as well.
                    throw new NotImplementedException("Invalid Server type");
                }
                this.GraphService = graphServiceClient;
            }

            return this.GraphService;
        }

#region Validation

        /// <summary>
        /// Checks the stored credentials by counting the mailbox's contacts, making up to three
        /// attempts and renewing an expired token before each one. On success it sets the server
        /// version strings and sets accessValid to ok. On failure it logs the exception and an
        /// operator message, then either tries again after a successful token renewal or sets
        /// accessValid to authorization or other and stops. Returns true only if some attempt
        /// succeeded.
        /// </summary>
        public override bool ValidateAccess()
        {
            bool valid;

            Microsoft.Graph.GraphServiceClient client = GetExchService();

            valid = false;

            // At most three passes. A pass that neither succeeds nor renews the token falls
            // through to the break at the end of the loop.
            for (int i = 1; i <= 3; i++)

            {
                try
                {
                if (ServerType == ExchangeClientServerTypeIndex.IsOAuth2)
                {
                   
                    bool bIsTokenExpired = IsOAuth2TokenExpired();
                    if (bIsTokenExpired == true)
                    {
                        // The result is not checked. A failed renewal shows up instead as an
                        // exception from the count request below.
                        bool bRenewed = RenewOAuth2Token();
                    }
                   
                }
                // Fetched again because a successful renewal above nulls the cached client, and
                // this call then builds one that carries the new token.
                client = GetExchService();                  
                // The count is only a cheap authenticated request. Its value is not used; what
                // matters is whether it throws. Result blocks here, and any failure arrives in the
                // catch below.
                string cnt = client.Me.Contacts.Count.GetAsync().Result.ToString();
                valid = true;

                // These are fixed descriptive strings, not values read from the server.
                ServerVersion = "Microsoft 365 Exchange Online";
                    ServerVersionString = "Graph API v1.0";
                    accessValid= ExchangeClientAccessError.ok;
                }
                catch (Exception e)
                {
                    // Each failed attempt logs both the technical details and the operator
                    // message, even when a retry follows.
                    string error = "Error in ExchangeClient.ValidateAccess():\r\n" +
                    string.Format("{0}\r\nTarget: {1}\r\nSource: {2}\r\nStack: {3}",
                        e.Message, e.TargetSite, e.Source, e.StackTrace);
                    LogLine(error, Logger.Severity.Error);
                    error = "Operator " + this.pmOperator.Trim() + " - " + this.pmEmailAddress.Trim() + "\r\n" +
                        "login credentials are no longer valid.\r\n" +
                        "On this operator's workstation, go to File > Setup >\r\n" +
                        "User Preferences, Outlook Sync tab, then click the 'Setup' button.\r\n" +
                        "Next click the 'Authorize Access' button to enter the new credentials\r\n" +
                        "following the prompts Microsoft 365 provides.";
                    LogError(error);
                    if (this.ServerType== ExchangeClientServerTypeIndex.IsOAuth2)
                {
                    // With fromValidate true, IsTokenExpiredException only checks and renews the
                    // token. It does not call ValidateAccess again, so there is no recursion. True
                    // here means the token was renewed and the next pass can retry.
                    if (this.IsTokenExpiredException(e, true))
                    {
                        LogLine("Error successfully recovered.", Logger.Severity.Error);
                        this.accessValid = ExchangeClientAccessError.authorization;
                        continue;
                    }
                    string err = e.Message;
                    // A 401 or Unauthorized text counts as an authorization failure even when the
                    // token was not judged expired above. Renewal is tried once more. Success
                    // leads to another pass; otherwise the break ends the loop with accessValid
                    // left at authorization.
                    if (err.Contains("(401)") || err.Contains("Unauthorized"))
                    {
                        this.accessValid = ExchangeClientAccessError.authorization;
                        bool oauthExpired = IsOAuth2TokenExpired();
                        LogLine(string.Format("\r\nSecond check for token expiration {0}: {1}", i, oauthExpired), Logger.Severity.Error);
                        bool oauthRenewed = RenewOAuth2Token();
                        LogLine(string.Format("\r\nSecond attempt at token renewal {0}: {1}", i, oauthRenewed), Logger.Severity.Error);
                        if (oauthRenewed) continue;
                    }
                    else
                        accessValid = ExchangeClientAccessError.other;
                }
                else
                {
                    string err = e.Message;
                    if (err.Contains("(401)") || err.Contains("Unauthorized"))
                        this.accessValid = ExchangeClientAccessError.authorization;
                    else
                        this.accessValid = ExchangeClientAccessError.other;
                }

                }
                // Reached after a success, or after a failure that did not lead to a continue.
                break; // no exception is thrown
            }
            return valid;
        }

        /// <summary>
        /// Asks the server whether the access token has expired, which is used when no local expiry
        /// time is known. It sends GET /me with the current token through httpClient, and a 200
        /// means not expired. For any other status the body is read as a Graph error, and the token
        /// counts as expired only when the code is InvalidAuthenticationToken and the message
        /// contains "expired" in any letter case. Every other outcome, and every non-OAuth2 server
        /// type, returns false.
        /// </summary>
        private async Task<bool> IsOAuth2TokenExpiredAsync()
        {
            string url = Properties.Settings.Default.GraphBaseUrl + "/me";

            bool isExpired = false;

            if (ServerType == ExchangeClientServerTypeIndex.IsOAuth2)
            {
                // Calling /me without required scopes ('Contacts.Write', 'Calendars.ReadWrite', or 'Tasks.ReadWrite')
                using (var requestMessage = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", (string)OAuth2.access_token.Value);
                    using (var response = await httpClient.SendAsync(requestMessage))
                    {
                        string body = await response.Content.ReadAsStringAsync();

                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            isExpired = false;
                        }
                        else
                        {
                            // The body is parsed only for non-200 responses and is expected to
                            // hold a Graph error object with code and message members.
                            dynamic resp = JsonConvert.DeserializeObject(body);
                            LogLine("body: " + body, Logger.Severity.Verbose);
                            try { System.IO.File.WriteAllText(@"c:\temp\ESbody.txt", body); } catch (Exception) { }
                            // Other errors, such as a 401 with a different code, are not reported
                            // as expiry, so callers do not renew the token for them.
                            if (resp.error.code == "InvalidAuthenticationToken")
                            {
                                if (((string)resp.error.message).ToLower().Contains("expired"))
                                    isExpired = true;
                            }
                        }
                    }
                }
            }
            return isExpired;
        }

        /// <summary>
        /// Exchanges the stored refresh token for a new token set by posting a form-encoded
        /// refresh_token grant to the configured login URL. It returns true only when the server
        /// answers 200 with a token whose token_type is exactly "Bearer". Network errors, bad JSON
        /// and other failures are caught and logged, so callers see false rather than an exception.
        /// </summary>
        private async Task<bool> RenewOAuth2TokenAsync()
        {
            string url = Properties.Settings.Default.LoginUrl;

            bool isRenewed = false;
            var dict = new Dictionary<string, string>();
            dict.Add("client_id", appId);
            // The scopes cover contacts, calendars and tasks so the renewed token can serve each
            // request in this class. offline_access asks the server to return a refresh token with
            // the new access token.
            dict.Add("scope", "openid profile offline_access contacts.readwrite user.read calendars.readwrite tasks.readwrite");
            // Read from the dynamic copy, which each successful renewal keeps in step with
            // oOAuth2.
            dict.Add("refresh_token", (string)this.OAuth2.refresh_token.Value);
            dict.Add("grant_type", "refresh_token");

            try
            {
                using (var requestMessage = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    requestMessage.Content = new FormUrlEncodedContent(dict);
                    using (var response = await httpClient.SendAsync(requestMessage))
                    {
                        string body = await response.Content.ReadAsStringAsync();
                        dynamic resp = JsonConvert.DeserializeObject(body);

                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            try
                            {
                                OAuth2TokenInfo token = JsonConvert.DeserializeObject<OAuth2TokenInfo>(body);
                                // The server gives the lifetime in seconds, and expiry is made
                                // absolute from the local clock. For example, expires_in 3600 sets
                                // expiry to one hour after now. With expires_in of 0 or less,
                                // expiry stays as deserialized, so later local expiry checks
                                // depend on what the response carried.
                                if (token.expires_in > 0)
                                {
                                    token.expiry=DateTime.Now.AddSeconds(token.expires_in);
                                }
                                LogLine(string.Format("token type: {0}, {1}, , {2}", token.token_type,token.expires_in,token.expiry), Logger.Severity.Error);

                                // The comparison is case-sensitive, so any other spelling is
                                // logged below and the token is not accepted.
                                if (token.token_type == "Bearer")
                                {
                                    isRenewed = true;
                                    this.oOAuth2 = token;
                                    // save the new OAuth2 info and let the caller decide what to do about it.
                                    this.OAuth2 = JsonConvert.DeserializeObject(
                                        JsonConvert.SerializeObject(token));
                                    // Dropping the cached client forces GetExchService to build a
                                    // new one, because the old client's header or token provider
                                    // still holds the old access token.
                                    if (this.GraphService != null)
                                    {
                                        this.GraphService = null;
                                    }
                                    // The base class receives the new token through UpdateOAuth2,
                                    // after both local copies have been replaced.
                                    base.UpdateOAuth2(token);
                                }
                                else
                                {
                                    LogLine("Renewing token, unexpected type: " + token.token_type, Logger.Severity.Error);
                                }
                            }
                            catch (Exception e)
                            {
                                string innerString = JsonConvert.SerializeObject(e.InnerException);
                                string message = string.Format("Error renewing Token (2) \r\n{0}\r\nTarget: {1}\r\nSource: {2}\r\nStack: {3}\r\nInnerException: {4}\r\n",
                                    e.Message, e.TargetSite, e.Source, e.StackTrace, innerString == "null" ? "<none>" : innerString);
                                LogLine(message, Logger.Severity.Error);
                            }
                        }
                        else
                        {
                            LogLine(string.Format("Renewing token, Status code: {0}", response.StatusCode), Logger.Severity.Error);
                        }

                        // Reached both for a non-200 status and for a 200 whose body could not be
                        // used. The full response body is logged only at verbose level.
                        if (isRenewed == false)
                        {
                            LogLine(string.Format("Renewing token failed. statusCode: {0}", response.StatusCode), Logger.Severity.Error);
                            string logmsg = string.Format("Renewing, statusCode: {0}  content: {1}", response.StatusCode, body);
                            LogLine(logmsg, Logger.Severity.Verbose);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string innerString = JsonConvert.SerializeObject(e.InnerException);
                string message = string.Format("Error renewing Token (1) \r\n{0}\r\nTarget: {1}\r\nSource: {2}\r\nStack: {3}\r\nInnerException: {4}\r\n",
                                    e.Message, e.TargetSite, e.Source, e.StackTrace, innerString == "null" ? "<none>" : innerString);
                LogLine(message,Logger.Severity.Error);
            }

            return isRenewed;
        }

        /// <summary>
        /// Renews the token only when a local expiry time exists and has passed; it never asks the
        /// server. Returns true when no renewal was needed or the renewal succeeded, and false only
        /// when a renewal was attempted and failed. GetExchService acts on the result, while the
        /// lookup loops ignore it and let the following request fail instead.
        /// </summary>
        private bool RenewIfTokenExpired()
        {
            bool valid = true;

            if (ServerType == ExchangeClientServerTypeIndex.IsOAuth2)
            {
                if (this.oOAuth2 != null && this.oOAuth2.expiry!=null && this.oOAuth2.expired())
                {
                    valid = RenewOAuth2Token();
                    // valid == true  if token renewed successfully, else false.
                }
            }
            return valid;
        }

        /// <summary>
        /// Uses the local expiry time when there is one. Otherwise it falls back to the server
        /// probe in IsOAuth2TokenExpiredAsync and blocks the calling thread until the probe
        /// completes.
        /// </summary>
        private bool IsOAuth2TokenExpired()
        {
            if (oOAuth2!=null && oOAuth2.expiry!=null)
                return oOAuth2.expired();
            else
                return IsOAuth2TokenExpiredAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Synchronous wrapper that blocks until the refresh request finishes. Like the async
        /// method, it reports failure as false.
        /// </summary>
        private bool RenewOAuth2Token()
        {
            return RenewOAuth2TokenAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Decides whether a failure came from an expired token and, if so, tries to recover; true
        /// tells the caller to retry. With fromValidate, which ValidateAccess uses, it needs "401"
        /// in the message and a token judged expired, then renews directly. Otherwise it takes the
        /// message of an ODataError wrapped in an AggregateException and, on "401" or "token is
        /// expired", runs the whole ValidateAccess check, whose result it returns.
        /// </summary>
        private bool IsTokenExpiredException(Exception ex, bool fromValidate = false)
        {
            bool renewed = false;
            if (fromValidate)
            {
                if (ServerType == ExchangeClientServerTypeIndex.IsOAuth2 && ex.Message.Contains("401") && IsOAuth2TokenExpired())
                {
                    if (RenewOAuth2Token())
                        renewed = true;
                }
            }
            else
            {
                string msg = ex.Message;
                int code = 0;
                if (ex is AggregateException)
                {
                    // Blocking with Result wraps the Graph exception in an AggregateException, so
                    // the inner ODataError's message is examined instead of the wrapper's message.
                    if (ex.InnerException != null && ex.InnerException is Microsoft.Graph.Models.ODataErrors.ODataError)
                    {
                        var err = ex.InnerException as Microsoft.Graph.Models.ODataErrors.ODataError;
                        msg = err.Message;
                        code = err.ResponseStatusCode;
                    }
                }
                // A message with neither marker returns false, so the caller treats the failure as
                // transient and goes on to its sleep-and-throttle path.
                if (ServerType == ExchangeClientServerTypeIndex.IsOAuth2 && (msg.Contains("401") || msg.Contains("token is expired")))
                {
                    if (ValidateAccess())
                        renewed = true;
                }
            }
            return renewed;
        }
        #endregion Validation


        /// <summary>
        /// Wraps a new, empty Graph contact with AdditionalData already set to an empty dictionary,
        /// so entries can be added to it without a null check. No server call is made.
        /// </summary>
        internal override AbContact NewContact()
        {
            var g = new Microsoft.Graph.Models.Contact();
            g.AdditionalData = new Dictionary<string, object>();
            return new AbContactGraph(g);
        }

        /// <summary>
        /// Wraps a new, empty Graph event for the caller to fill in. No server call is made.
        /// </summary>
        internal override AbAppointment NewAppointment()
        {
            var g = new Microsoft.Graph.Models.Event();            

            return new AbAppointmentGraph(g);
        }

        /// <summary>
        /// Wraps a new, empty To Do task. No server call is made.
        /// </summary>
        internal override AbTask NewTask()
        {
            var g = new Microsoft.Graph.Models.TodoTask();

            return new AbTaskGraph(g);
        }

#endregion Methods
        #region Gets, Finds and Load of items

        /// <summary>
        /// Reads one page of contact changes through the Graph delta query and turns it into change
        /// records. With no sync state the query starts at /me/contacts/delta, and a state that has
        /// neither prefix also falls back to that URL. The returned collection carries the delta
        /// and next links from the response. Returns null when every attempt failed.
        /// </summary>
        public override AbChangeCollection GetContactUpdates(string cSyncState)
        {
            Microsoft.Graph.GraphServiceClient client = GetExchService();

            Microsoft.Graph.Me.Contacts.Delta.DeltaGetResponse changes = null;
            // Retry loop shared by the lookup methods. A success reaches the break, and a renewed
            // token continues at once. Any other failure sleeps one second and continues only
            // while nThrottleCount is under nThrottleThreshold. Each continue still uses up one of
            // the MaxRetries passes, and after the last one the result stays null.
            for (int retries = MaxRetries; retries > 0; retries--)
            {
                try
                {
                    // The result is ignored. If renewal fails, the request below fails and the
                    // catch handles it.
                    RenewIfTokenExpired();
                    client = GetExchService();
                    var CONTACTS_SET = epContactsExtendedPropertySet();
                    string deltaUrl = Properties.Settings.Default.GraphBaseUrl + "/me/contacts/delta";

                    if (cSyncState != null)
                    {
                        // The "NT:" and "DT:" prefixes are handled alike: the rest of the string
                        // after the three-character prefix is used unchanged as the request URL.
                        if (cSyncState.StartsWith("NT:"))
                        {
                            deltaUrl = cSyncState.Substring(3);
                        }
                        else if (cSyncState.StartsWith("DT:"))
                        {
                            deltaUrl = cSyncState.Substring(3);
                        }
                    }

                    changes = client.Me.Contacts.Delta.WithUrl(deltaUrl).GetAsDeltaGetResponseAsync(
                               requestConfiguration =>
                               {
                                   // Asks the server for one item per page, so a call normally
                                   // returns a single change. The remaining changes are reached
                                   // through the links carried in the returned collection.
                                   requestConfiguration.Headers.Add("Prefer", "odata.maxpagesize=1");
                               }).Result;
                }
                catch (Exception ex)
                {
                    // IsTokenExpiredException may run ValidateAccess, with its own logging and up
                    // to three attempts, before this retry.
                    if (IsTokenExpiredException(ex))
                        continue; // try again now that the token has been renewed.
                    LogLine(string.Format("GetContactUpdates: retry {0} remaining: [{1}] {2}",
                        retries - 1, ex.GetType().Name, ex.Message), Logger.Severity.Error);
                    Thread.Sleep(1000);
                    // This loop does not change the throttle counter. Only its current value
                    // against the threshold decides whether to retry.
                    if (nThrottleCount < nThrottleThreshold) continue;
                    LogLine("Exceeded throttle threshold - Service will restart.", Logger.Severity.Error);
                }
                break;  // no exception is thrown
            }

            if (changes != null)
            {
                // Sorting by display name only reorders the items within this page.
                changes.Value = changes.Value.OrderBy(c => c.DisplayName).ToList();
            }
            // A change is a delete when its AdditionalData holds the "@removed" annotation. A
            // deleted contact is wrapped from the delta entry as received, without a lookup. Other
            // changes are reloaded with FindContactsById so that the extended properties are
            // included, and a reload that fails gives an Update with a null contact.
            AbChangeCollection abc = changes == null ? null: new AbChangeCollectionGraph(changes.OdataDeltaLink, changes.OdataNextLink,
                  (from c in changes.Value
                  let extendedChangeType = c.AdditionalData.TryGetValue("@removed", out var v) ? "deleted" : ""
                  let found = extendedChangeType == "deleted" ? new AbContactGraph(c) : FindContactsById(c.Id)
                  select new AbItemChangeGraph(string.IsNullOrEmpty(extendedChangeType) ? AbChangeType.Update : AbChangeType.Delete, found)).ToList());

            return abc;
        }

        /// <summary>
        /// Reads one page of calendar changes through a calendarView delta query over a window from
        /// 30 days before now to 90 days after. Sync states are handled as for contacts, except
        /// that the window is appended to the stored URL. Every entry, deleted or not, is reloaded
        /// with FindAppointmentsById. Returns null when every attempt failed.
        /// </summary>
        internal override AbChangeCollection GetAppointmentUpdates(string cSyncState)
        {
            Microsoft.Graph.GraphServiceClient client = GetExchService();

            Microsoft.Graph.Me.Events.Delta.DeltaGetResponse changes = null;
            for (int retries = MaxRetries; retries > 0; retries--)
            {
                try
                {
                    RenewIfTokenExpired();
                    client = GetExchService();
                    var EVENTS_SET = epEventsExtendedPropertySet();
                    // The window is recomputed from the local clock on each call, so it moves
                    // forward between calls.
                    DateTime timeFrom = DateTime.Now.AddDays(-30);
                    DateTime timeTo = DateTime.Now.AddDays(90);
                    string start_datetime = Microsoft.Graph.Models.DateTimeTimeZoneExtensions.ToDateTimeTimeZone(timeFrom).DateTime;
                    string end_datetime = Microsoft.Graph.Models.DateTimeTimeZoneExtensions.ToDateTimeTimeZone(timeTo).DateTime;
                    string deltaUrl = Properties.Settings.Default.GraphBaseUrl + "/me/calendarView/delta?startdatetime=" + start_datetime + "&enddatetime=" + end_datetime;

                    if (cSyncState != null)
                    {
                        if (cSyncState.StartsWith("NT:"))
                        {
                            // The window goes into the link itself: the QueryParameters below
                            // are not applied to a raw URL.
                            deltaUrl = cSyncState.Substring(3) + $"&startdatetime={start_datetime}&enddatetime={end_datetime}";
                        }
                        else if (cSyncState.StartsWith("DT:"))
                        {
                            deltaUrl = cSyncState.Substring(3) + $"&startdatetime={start_datetime}&enddatetime={end_datetime}";
                        }
                    }

                    changes = client.Me.Events.Delta.WithUrl(deltaUrl).GetAsDeltaGetResponseAsync(
                               requestConfiguration => {
                                   requestConfiguration.QueryParameters.StartDateTime = start_datetime;
                                   requestConfiguration.QueryParameters.EndDateTime = end_datetime;
                                   requestConfiguration.Headers.Add("Prefer", "odata.maxpagesize=1");
                               }).Result;
                }
                catch (Exception ex)
                {
                    if (IsTokenExpiredException(ex))
                        continue; // try again now that the token has been renewed.
                    LogLine(string.Format("GetAppointmentUpdates: retry {0} remaining: [{1}] {2}",
                        retries - 1, ex.GetType().Name, ex.Message), Logger.Severity.Error);
                    Thread.Sleep(1000);
                    if (nThrottleCount < nThrottleThreshold) continue;
                    LogLine("Exceeded throttle threshold - Service will restart.", Logger.Severity.Error);
                }
                break;  // no exception is thrown
            }

            // An entry marked "@removed" whose event still loads with the same id is reported as
            // an Update carrying that event. For example, a removed entry with id X becomes an
            // Update when FindAppointmentsById(X) returns an event with id X. It becomes a Delete
            // with a null item when that lookup returns null. An entry without the mark is always
            // an Update, even if its lookup returned null.
            AbChangeCollection abc = changes == null? null: new AbChangeCollectionGraph(changes.OdataDeltaLink, changes.OdataNextLink,
                    (from c in changes.Value
                    let extendedChangeType = c.AdditionalData.TryGetValue("@removed", out var v) ? "deleted" : ""
                    let found = FindAppointmentsById(c.Id)
                    let changeType = (found != null && found.Id == c.Id && extendedChangeType == "deleted") ? "" : extendedChangeType
                    select new AbItemChangeGraph(string.IsNullOrEmpty(changeType) ? AbChangeType.Update : AbChangeType.Delete, found)).ToList());
            return abc;
        }

        /// <summary>
        /// Reads one page of To Do changes from the list named Tasks, and throws before any delta
        /// request if that list cannot be found. Without a usable sync state it uses the SDK's own
        /// delta request for the list; otherwise it uses the stored URL. Each change is resolved
        /// with FindTasksByExID, which gives null for a task it cannot load. Returns null when
        /// every attempt failed.
        /// </summary>
        internal override AbChangeCollection GetTaskUpdates(string cSyncState)
        {
            Microsoft.Graph.GraphServiceClient client = GetExchService();

            string listId = GetTasksListId();
            if (string.IsNullOrEmpty(listId))
            {
                throw new Exception("Default Tasks folder not found.");
            }

            Microsoft.Graph.Me.Todo.Lists.Item.Tasks.Delta.DeltaGetResponse changes = null;
            Task<Microsoft.Graph.Me.Todo.Lists.Item.Tasks.Delta.DeltaGetResponse> task = null;
            for (int retries = MaxRetries; retries > 0; retries--)
            {
                try
                {
                    RenewIfTokenExpired();
                    client = GetExchService();
                    string deltaUrl = string.Empty;
                    // A null state, or one with neither prefix, leaves deltaUrl empty and selects
                    // the initial delta request below.
                    if (cSyncState == null) { }
                    else if (cSyncState.StartsWith("NT:"))
                    {
                        deltaUrl = cSyncState.Substring(3);
                    }
                    else if (cSyncState.StartsWith("DT:"))
                    {
                        deltaUrl = cSyncState.Substring(3);
                    }

                    if (string.IsNullOrEmpty(deltaUrl))
                    {
                        task = client.Me.Todo.Lists[listId].Tasks.Delta.GetAsDeltaGetResponseAsync(
                                        requestConfiguration =>
                                        {
                                            requestConfiguration.Headers.Add("Prefer", "odata.maxpagesize=1");
                                        });
                    }
                    else
                    {
                        task = client.Me.Todo.Lists[listId].Tasks.Delta.WithUrl(deltaUrl).GetAsDeltaGetResponseAsync(
                                        requestConfiguration =>
                                        {
                                            requestConfiguration.Headers.Add("Prefer", "odata.maxpagesize=1");
                                        });
                    }

                    // Building the request and waiting on it both happen inside the try, so a
                    // failure from either one goes through the retry handling.
                    changes = task.Result;
                }
                catch (Exception ex)
                {
                    if (IsTokenExpiredException(ex))
                        continue; // try again now that the token has been renewed.
                    LogLine(string.Format("GetTaskUpdates: retry {0} remaining: [{1}] {2}",
                        retries - 1, ex.GetType().Name, ex.Message), Logger.Severity.Error);
                    Thread.Sleep(1000);
                    if (nThrottleCount < nThrottleThreshold) continue;
                    LogLine("Exceeded throttle threshold - Service will restart.", Logger.Severity.Error);
                }
                break;  // no exception is thrown
            }

            AbChangeCollection abc = changes == null? null: new AbChangeCollectionGraph(changes.OdataDeltaLink, changes.OdataNextLink,
                    (from c in changes.Value
                    let extendedChangeType = c.AdditionalData.TryGetValue("@removed", out var v) ? "deleted" : ""
                    let found = FindTasksByExID(c.Id)
                    select new AbItemChangeGraph(string.IsNullOrEmpty(extendedChangeType) ? AbChangeType.Update : AbChangeType.Delete, found)).ToList());
            return abc;
        }

        /// <summary>
        /// Builds the $expand value that loads a fixed set of single-value extended properties with
        /// each event, filtered by property id. The event lookups pass it to Expand, and the local
        /// search filters later match on these property ids.
        /// </summary>
        static string epEventsExtendedPropertySet()
        {
            return "SingleValueExtendedProperties($filter=Id eq 'String 0x3a4a'  or Id eq 'Integer 0x36'  or Id eq 'String {00062008-0000-0000-C000-000000000046} Id 0x00008534' or Id eq 'String {00062008-0000-0000-C000-000000000046} Id 0x00008535' or Id eq 'Integer {6ED8DA90-450B-101B-98DA-00AA003F1305} Id 0x26')";
        }

        /// <summary>
        /// Builds the same kind of $expand value for contacts, with a longer list of property ids.
        /// The list includes the two ids tested by FindContactsByCustIdOrMileage, so those values
        /// are present on the returned contacts when the local filter runs.
        /// </summary>
        static string epContactsExtendedPropertySet()
        {
            string str = 
                "SingleValueExtendedProperties($filter=Id eq 'String 0x3a4a'  or Id eq 'Integer 0x36'  or Id eq 'String {00062008-0000-0000-C000-000000000046} Id 0x00008534' or " +
                "Id eq 'String {00062008-0000-0000-C000-000000000046} Id 0x00008535' or Id eq 'String {00062004-0000-0000-C000-000000000046} Id 0x00008080' or " +
                "Id eq 'String {00062004-0000-0000-C000-000000000046} Id 0x00008082' or Id eq 'String {00062004-0000-0000-C000-000000000046} Id 0x00008083' or " +
                "Id eq 'String {00062004-0000-0000-C000-000000000046} Id 0x00008084' or Id eq 'String {00062004-0000-0000-C000-000000000046} Id 0x00008090' or " +
                "Id eq 'String {00062004-0000-0000-C000-000000000046} Id 0x00008092' or Id eq 'String {00062004-0000-0000-C000-000000000046} Id 0x00008093' or " +
                "Id eq 'String {00062004-0000-0000-C000-000000000046} Id 0x00008094' or Id eq 'String {00062004-0000-0000-C000-000000000046} Id 0x000080a0' or " +
                "Id eq 'String {00062004-0000-0000-C000-000000000046} Id 0x000080a2' or Id eq 'String {00062004-0000-0000-C000-000000000046} Id 0x000080a3' or " +
                "Id eq 'String {00062004-0000-0000-C000-000000000046} Id 0x000080a4' or Id eq 'String 0x3a59' or Id eq 'String 0x3a5a' or Id eq 'String 0x3a5b' or " +
                "Id eq 'String 0x3a5c' or Id eq 'String 0x3a5d' or Id eq 'String 0x3a27' or Id eq 'String 0x3a26' or Id eq 'String 0x3a2a' or " +
                "Id eq 'String 0x3a28' or Id eq 'String 0x3a29' or Id eq 'String 0x3a5f' or Id eq 'String 0x3a60' or Id eq 'String 0x3a61' or Id eq 'String 0x3a62' or " +
                "Id eq 'String 0x3a63' or Id eq 'String 0x3a09' or Id eq 'String 0x3a08' or Id eq 'String 0x3a1c' or Id eq 'String 0x3a1f' or Id eq 'String 0x3a25' or " +
                "Id eq 'String 0x3a24' or Id eq 'String 0x3a2f' or Id eq 'String 0x3a2f' or Id eq 'String 0x3a1e' or Id eq 'String 0x3a57' or Id eq 'String 0x3a1b' or " +
                "Id eq 'String 0x3a2e' or Id eq 'String 0x3a21' or Id eq 'String 0x3a23')";
            return str;
        }

        /// <summary>
        /// Loads one contact by Graph id, with a plain-text body and the extended properties from
        /// epContactsExtendedPropertySet. Failures go through the shared retry loop without logging
        /// each retry. Returns null if no attempt succeeded, which includes an id that does not
        /// exist.
        /// </summary>
        internal AbContactGraph FindContactsById(string Id)
        {
            Microsoft.Graph.GraphServiceClient client = GetExchService();

            Microsoft.Graph.Models.Contact contact = null;
   
            for (int retries = MaxRetries; retries > 0; retries--)
            {
                try
                {
                    RenewIfTokenExpired();
                    client = GetExchService();
                    contact = client.Me.Contacts[Id].GetAsync(requestConfiguration =>
                    {
                        // This Prefer header asks Graph to return the body as plain text instead
                        // of HTML.
                        requestConfiguration.Headers.Add("Prefer", "outlook.body-content-type='text'");
                        requestConfiguration.QueryParameters.Expand = new string[] { epContactsExtendedPropertySet() };
                    }).Result;
                 
                }
                catch (Exception ex)
                {
                    if (IsTokenExpiredException(ex))
                        continue; // try again now that the token has been renewed.
                    Thread.Sleep(1000);
                    if (nThrottleCount < nThrottleThreshold) continue;
                    LogLine("Exceeded throttle threshold - Service will restart.", Logger.Severity.Error);
                }
                break;  // no exception is thrown
            }
            return contact == null ? null : new AbContactGraph(contact);
        }

        /// <summary>
        /// Finds contacts whose customer-id property or mileage property equals the given value.
        /// The server gets an OData any() filter over singleValueExtendedProperties, and a matching
        /// predicate is applied again to the returned contacts. With neither value given it returns
        /// null without sending a request. It also returns null if all attempts fail, while a
        /// search with no matches returns an empty result.
        /// </summary>
        internal override AbFindItemsResults FindContactsByCustIdOrMileage(string custID, string mileage, int offset = 0, int pageSize = 0)
        {
            Microsoft.Graph.GraphServiceClient client = GetExchService();

            Microsoft.Graph.Models.ContactCollectionResponse items = null;

            if (pageSize == 0) pageSize = MaxItems;

            string filter = "";
            Func<Microsoft.Graph.Models.Contact, bool> filterContacts = null;
            try
            {
                if (mileage != null && mileage.Length > 0)
                {
                    // Single quotes are doubled to escape them inside the OData string literal, so
                    // ab'c becomes ab''c. The local predicate compares the unescaped value,
                    // because it sees the property as stored.
                    filter = "singleValueExtendedProperties/Any(ep:ep/id eq 'String {00062008-0000-0000-C000-000000000046} Id 0x00008534' and ep/value eq '" + mileage.Replace("'", "''") + "')";
                    filterContacts = contact => contact.SingleValueExtendedProperties.Any(ep => ep.Id == "String {00062008-0000-0000-C000-000000000046} Id 0x00008534" && ep.Value == mileage); 
                }
                if ((custID != null) && (custID.Length > 0))
                {
                    // With both values given, the server filter joins them with "or", and the
                    // local filter keeps contacts matching either test in the pass below.
                    filter += (filter.Length == 0 ? "" : " or ") + "singleValueExtendedProperties/Any(ep:ep/id eq 'String 0x3a4a' and ep/value eq '" + custID.Replace("'", "''") + "')";
                    // The earlier predicate is copied into a local first, and the new lambda calls
                    // that copy. If the lambda read filterContacts directly, it would by then
                    // refer to the new lambda and call itself.
                    var mileageFilter = filterContacts;
                    filterContacts = contact => (mileageFilter != null && mileageFilter(contact)) || contact.SingleValueExtendedProperties.Any(ep => ep.Id == "String 0x3a4a" && ep.Value == custID);
                }

                if (filter.Length == 0)
                    return null;
            }
            catch (Exception) 
            {
                throw;
            }

            for (int retries = MaxRetries; retries > 0; retries--)
            {
                try
                {
                    RenewIfTokenExpired();
                    client = GetExchService();
                    items = client.Me.Contacts.GetAsync(requestConfiguration =>
                    {
                        requestConfiguration.Headers.Add("Prefer", "outlook.body-content-type='text'");
                        requestConfiguration.QueryParameters.Expand = new string[] { epContactsExtendedPropertySet() };
                        requestConfiguration.QueryParameters.Filter = filter;
                    }).Result;
                }
                catch (Exception ex)
                {
                    if (IsTokenExpiredException(ex))
                        continue; // try again now that the token has been renewed.
                    Thread.Sleep(1000);
                    if (nThrottleCount < nThrottleThreshold) continue;
                    LogLine("Exceeded throttle threshold - Service will restart.", Logger.Severity.Error);
                }
                break;  // no exception is thrown
            }
            // The returned page is filtered again in memory with the same tests, using exact,
            // case-sensitive string equality.
            if (filterContacts != null && items != null)
            {
                var filteredContacts = items.Value.Where(filterContacts).ToList();
                items.Value = filteredContacts;
            }
            return items == null ? null : new AbFindItemsResultsGraph(items);
        }

        /// <summary>
        /// Event counterpart of FindContactsByCustIdOrMileage that matches the mileage and
        /// billing-information properties. The two tests are joined with "or" when both values are
        /// given, and it returns null when neither is given. The local filter runs only when the
        /// response holds at least one event.
        /// </summary>
        internal override AbFindItemsResults FindAppointmentsByBillingInfoOrMileage(string billingInformation, string mileage, int offset = 0, int pageSize = 0, bool loadProperties = true)
        {
            Microsoft.Graph.GraphServiceClient client = GetExchService();

            Microsoft.Graph.Models.EventCollectionResponse items = null;

            if (pageSize == 0) pageSize = MaxItems;

            string filter = "";
            Func<Microsoft.Graph.Models.Event, bool> filterAppointments = null;
            try
            {
                 if (mileage != null && mileage.Length > 0)               
                {
                    filter = "singleValueExtendedProperties/Any(ep:ep/id eq 'String {00062008-0000-0000-C000-000000000046} Id 0x8534' and ep/value eq '" + mileage.Replace("'", "''") + "')";
                    filterAppointments = ev => ev.SingleValueExtendedProperties.Any(ep => ep.Id == "String {00062008-0000-0000-C000-000000000046} Id 0x8534" && ep.Value == mileage);
                }

                if (billingInformation != null && billingInformation.Length > 0)
                { 
                    filter += (filter.Length == 0 ? "" : " or ") + "singleValueExtendedProperties/Any(ep:ep/id eq 'String {00062008-0000-0000-C000-000000000046} Id 0x8535' and ep/value eq '" + billingInformation.Replace("'", "''") + "')";
                    // Copied for the same reason as in the contact search: the new lambda must
                    // call the previous predicate, not itself.
                    var mileageFilter = filterAppointments;
                    filterAppointments = ev => (mileageFilter != null && mileageFilter(ev)) || ev.SingleValueExtendedProperties.Any(ep => ep.Id == "String {00062008-0000-0000-c000-000000000046} Id 0x8535" && ep.Value == billingInformation);
                }

                if (filter.Length == 0)
                    return null;
            }
            catch (Exception) 
            {
                throw;
            }

            for (int retries = MaxRetries; retries > 0; retries--)
            {
                try
                {
                    RenewIfTokenExpired();
                    client = GetExchService();
                    items = client.Me.Events.GetAsync(requestConfiguration => {
                        requestConfiguration.Headers.Add("Prefer", "outlook.body-content-type='text'");
                        requestConfiguration.QueryParameters.Expand = new string[] { epEventsExtendedPropertySet() };
                        requestConfiguration.QueryParameters.Filter = filter;
                    })
                       .Result;
                } 
                catch (Exception ex)
                {
                    if (IsTokenExpiredException(ex))
                        continue; // try again now that the token has been renewed.
                    Thread.Sleep(1000);
                    if (nThrottleCount < nThrottleThreshold) continue;
                    LogLine("Exceeded throttle threshold - Service will restart.", Logger.Severity.Error);
                }
                break;  // no exception is thrown
            }
            if (filterAppointments != null && items!= null && items.Value.Count() > 0)
            {
                var filteredEvents = items.Value.Where(filterAppointments).ToList();
                items.Value = filteredEvents;
            }
            return items == null ? null : new AbFindItemsResultsGraph(items);
        }


        /// <summary>
        /// Loads one event by Graph id and wraps it in a one-item collection, so callers get the
        /// same result type as a search. Returns null when the event cannot be loaded.
        /// </summary>
        internal override AbFindItemsResults FindAppointmentByExId(string exchId)
        {
            Microsoft.Graph.GraphServiceClient client = GetExchService();

            Microsoft.Graph.Models.Event apptItem = null;

            for (int retries = MaxRetries; retries > 0; retries--)
            {
                try
                {
                    RenewIfTokenExpired();
                    client = GetExchService();
                    apptItem = client.Me.Events[exchId]
                            .GetAsync(rc => rc.QueryParameters.Expand = new string[] { epEventsExtendedPropertySet() }).Result;
                }
                catch (Exception ex)
                {
                    if (IsTokenExpiredException(ex))
                        continue; // try again now that the token has been renewed.
                    Thread.Sleep(1000);
                    if (nThrottleCount < nThrottleThreshold) continue;
                    LogLine("Exceeded throttle threshold - Service will restart.", Logger.Severity.Error);
                }
                break;  // no exception is thrown
            }
            AbFindItemsResults results = null;
            if (apptItem != null)
            {
                var items = new Microsoft.Graph.Models.EventCollectionResponse { Value = new List<Microsoft.Graph.Models.Event> { apptItem } };
                results = new AbFindItemsResultsGraph(items);
            }
            return results;
        }

        /// <summary>
        /// Finds events whose start and end both exactly equal the given times. Each DateTime is
        /// formatted with yyyy-MM-ddTHH:mm:ssZ, in which T and Z are copied as literal characters.
        /// The clock value is written as stored with no conversion to UTC, so a value holding
        /// 14:30:00 is sent as T14:30:00Z.
        /// </summary>
        internal override AbFindItemsResults FindAppointmentsByDate(DateTime apptStart, DateTime apptEnd, int offset = 0, int pageSize = 0, bool loadProperties = true)
        {
            Microsoft.Graph.GraphServiceClient client = GetExchService();

            Microsoft.Graph.Models.EventCollectionResponse items = null;

            if (pageSize == 0) pageSize = MaxItems;

            string filter = "";
            try
            {
                bool prevFilter = false;
                filter = "start/dateTime eq '" + apptStart.ToString("yyyy-MM-ddTHH:mm:ssZ") + "' and ";
                filter += "end/dateTime eq '" + apptEnd.ToString("yyyy-MM-ddTHH:mm:ssZ") + "'";

                if (filter.Length == 0)
                    return null;
            }
            catch (Exception) 
            {
                throw;
            }


            for (int retries = MaxRetries; retries > 0; retries--)
            {
                try
                {
                    RenewIfTokenExpired();
                    client = GetExchService();
                    items = client.Me.Events.GetAsync(requestConfiguration => 
                    {
                        requestConfiguration.Headers.Add("Prefer", "outlook.body-content-type='text'");
                        requestConfiguration.QueryParameters.Expand = new string[] { epEventsExtendedPropertySet() };
                        requestConfiguration.QueryParameters.Filter = filter;
                    }).Result;
                }
                catch (Exception ex)
                {
                    if (IsTokenExpiredException(ex))
                        continue; // try again now that the token has been renewed.
                    Thread.Sleep(1000);
                    if (nThrottleCount < nThrottleThreshold) continue;
                    LogLine("Exceeded throttle threshold - Service will restart.", Logger.Severity.Error);
                }
                break;  // no exception is thrown
            }
            return items == null ? null : new AbFindItemsResultsGraph(items);
        }

        /// <summary>
        /// Loads one event by Graph id, with a text body and the event extended properties, to
        /// resolve each calendar delta entry. Returns null when no attempt succeeded.
        /// </summary>
        internal AbAppointmentGraph FindAppointmentsById(string Id)
        {
            Microsoft.Graph.GraphServiceClient client = GetExchService();

            Microsoft.Graph.Models.Event ev = null;

            for (int retries = MaxRetries; retries > 0; retries--)
            {
                try
                {
                    RenewIfTokenExpired();
                    client = GetExchService();
                    ev = client.Me.Events[Id].GetAsync(requestConfiguration =>
                    {
                        requestConfiguration.Headers.Add("Prefer", "outlook.body-content-type='text'");
                        requestConfiguration.QueryParameters.Expand = new string[] { epEventsExtendedPropertySet() };
                    }).Result;
                }
                catch (Exception ex)
                {
                    if (IsTokenExpiredException(ex))
                        continue; // try again now that the token has been renewed.
                    Thread.Sleep(1000);
                    if (nThrottleCount < nThrottleThreshold) continue;
                    LogLine("Exceeded throttle threshold - Service will restart.", Logger.Severity.Error);
                }
                break;  // no exception is thrown
            }
            return ev == null ? null : new AbAppointmentGraph(ev);
        }

        internal override AbFindItemsResults FindAppointmentsByGlobalID(string globalID, int offset = 0, int pageSize = 0, bool loadProperties = true)
        {
            throw new NotImplementedException();
        }


        internal override AbFindItemsResults FindTasksByBillingInfoOrMileage(string billingInformation, string mileage, int offset = 0, int pageSize = 0, bool loadProperties = true)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Gets the id of the To Do list named "Tasks" through a server filter, then confirms the
        /// name with a case-sensitive comparison on the returned lists. Returns null when every
        /// attempt failed or no list has exactly that name. The id is not cached, so each call
        /// sends a new request.
        /// </summary>
        internal string GetTasksListId()
        {
            string listName = "Tasks";

            Microsoft.Graph.GraphServiceClient client = GetExchService();

            Microsoft.Graph.Models.TodoTaskListCollectionResponse tlist = null;
            for (int retries = MaxRetries; retries > 0; retries--)
            {
                try
                {
                    RenewIfTokenExpired();
                    client = GetExchService();
                    tlist = client.Me.Todo.Lists.GetAsync(rc => rc.QueryParameters.Filter = $"DisplayName eq '{listName}'").Result;
                }
                catch (Exception ex)
                {
                    if (IsTokenExpiredException(ex))
                        continue; // try again now that the token has been renewed.
                    Thread.Sleep(1000);
                    if (nThrottleCount < nThrottleThreshold) continue;
                    LogLine("Exceeded throttle threshold - Service will restart.", Logger.Severity.Error);
                }

                break;  // no exception is thrown
            }
            // FirstOrDefault picks the first exact match when several lists share the name.
            return tlist==null ? null : tlist.Value.FirstOrDefault(t => t.DisplayName == listName)?.Id;
        }

        /// <summary>
        /// Loads one task from the Tasks list by id. A null or empty id returns null without any
        /// request. The list id is looked up again on every call, which costs one extra request per
        /// lookup.
        /// </summary>
        internal override AbTask FindTasksByExID(string id)
        {
            Microsoft.Graph.GraphServiceClient client;
            Microsoft.Graph.Models.TodoTask task;
            string listId;
            AbTask found;
            if (string.IsNullOrEmpty(id))
            {
                found = null;
            }
            else
            {
                client = GetExchService();
                task = null;
                listId = GetTasksListId();

                for (int retries = MaxRetries; retries > 0; retries--)
                {
                    try
                    {
                        RenewIfTokenExpired();
                        client = GetExchService();
                        task = client.Me.Todo.Lists[listId].Tasks[id].GetAsync(requestConfiguration =>
                        {
                            requestConfiguration.Headers.Add("Prefer", "outlook.body-content-type='text'");
                        }).Result;
                    }
                    catch (Exception ex)
                    {
                        if (IsTokenExpiredException(ex))
                            continue; // try again now that the token has been renewed.
                        Thread.Sleep(1000);
                        if (nThrottleCount < nThrottleThreshold) continue;
                        LogLine("Exceeded throttle threshold - Service will restart.", Logger.Severity.Error);
                    }
                    break;  // no exception is thrown
                }

                // The task is wrapped only when a request succeeded. Otherwise the caller gets
                // null, for example in the delta change records.
                found = task == null ? null : new AbTaskGraph(task);
            }
                return found;
        }

#endregion

        #region Save & Delete

        /// <summary>
        /// Creates or updates a task in the Tasks list from the wrapped Graph task. A new task is
        /// posted, and the server-assigned id is stored on the wrapped object; an existing one is
        /// patched by t.Id. The same wrapper is returned, not the server's response. There is no
        /// retry or token check here, so request errors reach the caller. PropertyError is always
        /// false.
        /// </summary>
        internal override AbTask TaskSaveOrUpdate(AbTask t, AbConflictResolutionMode mode, bool IsNew, bool ReloadProperties, out bool PropertyError)
        {
            PropertyError = false;
            Microsoft.Graph.GraphServiceClient client = GetExchService();

            // A missing Tasks list is logged and reported as a null return rather than an
            // exception.
            var listId = GetTasksListId();
            if (listId == null)
            {
                LogLine("Cannot find the Todo Tasks list.", Logger.Severity.Error);
                return null;
            }
            var myId = t.Id;
            var Id = t.Id;
            // t must be an AbTaskGraph, because the cast result is dereferenced without a check.
            var graphTask = (t as AbTaskGraph).task;
            try
            {
                Microsoft.Graph.Models.TodoTask result;
                if (IsNew)
                {
                    // Only the id is taken from the response; the rest of the wrapped task is left
                    // as the caller built it.
                    result = client.Me.Todo.Lists[listId].Tasks.PostAsync(graphTask).Result;
                    Id = result.Id;
                    graphTask.Id = Id;
                }
                else
                {
                    result = client.Me.Todo.Lists[listId].Tasks[Id].PatchAsync(graphTask).Result;
                }
            }
            catch (Exception)
            {
                Id = t.Id;
                throw;
            }

            Id = t.Id;


            return t;
        }


        /// <summary>
        /// Contact counterpart of TaskSaveOrUpdate. It patches an existing contact by c.Id, or
        /// posts a new one and copies the assigned id onto the wrapped contact. Errors are logged
        /// and rethrown, and the AbContactGraph passed in is returned, so c must be one.
        /// PropertyError is always false.
        /// </summary>
        internal override AbContact ContactSaveOrUpdate(AbContact c, AbConflictResolutionMode mode, bool IsNew, bool ReloadProperties, out bool PropertyError)
        {
            PropertyError = false;
            Microsoft.Graph.GraphServiceClient client = GetExchService();

            var custId = c.GetCustomerID();
            var Id = c.Id;
            Microsoft.Graph.Models.Contact graphContact = (c as AbContactGraph).contact;
            var abContact = (c as AbContactGraph);
            try
            {
                Microsoft.Graph.Models.Contact result;
                if (!IsNew)
                {
                    // Makes sure the contact sent in the patch always has a non-null
                    // AdditionalData dictionary.
                    if (graphContact.AdditionalData == null)
                    {
                        graphContact.AdditionalData = new Dictionary<string, object>();
                    }
                    result = client.Me.Contacts[Id].PatchAsync(graphContact).Result;
                    Id = c.Id;
                }
                else
                {
                    result = client.Me.Contacts.PostAsync(graphContact).Result;
                    Id = result.Id;
                    graphContact.Id = Id;
                }
            }
            catch (Exception ex) 
            {
                LogLine("Error in ContactSaveOrUpdate: " + ex.Message, Logger.Severity.Error);
                Id = c.Id;
                throw;
            }
            return abContact;
        }

        /// <summary>
        /// Event counterpart. It posts a new event and stores the assigned id on the wrapped event,
        /// or patches the existing one by a.Id. Errors reach the caller without logging, and the
        /// same wrapper is returned. PropertyError is always false.
        /// </summary>
        internal override AbAppointment AppointmentSaveOrUpdate(AbAppointment a, AbConflictResolutionMode mode, bool IsNew, bool ReloadProperties, out bool PropertyError)
        {
            PropertyError = false;
            Microsoft.Graph.GraphServiceClient client = GetExchService();

            string oldId = a.Id;
            var Id = a.Id;

            Microsoft.Graph.Models.Event graphAppt = (a as AbAppointmentGraph).appointment;
            try
            {
                Microsoft.Graph.Models.Event result;

                if (IsNew)
                {
                    result = client.Me.Events.PostAsync(graphAppt).Result;
                    Id = result.Id;
                    graphAppt.Id = Id;
                }
                else
                {
                    result = client.Me.Events[Id].PatchAsync(graphAppt).Result;
                }
            }
            catch (Exception)
            {
                Id = a.Id;
                throw;
            }

            Id = a.Id;


            return a;
        }

        /// <summary>
        /// Removes the ABItem from the Exchange Database.
        /// </summary>
        /// <param name="item">The ABItem to delete from the Exchange Server.</param>
        internal override void DeleteItem(AbItem item, bool MoveToTrash = false)
        {
            // Dispatches on the wrapper type to the matching Graph delete, and tasks first need
            // the Tasks list id. Each delete blocks with Wait, so failures arrive wrapped in an
            // AggregateException. Those failures, a missing Tasks list and an unsupported item
            // type are all logged by the catch and rethrown, with no retry.
            Microsoft.Graph.GraphServiceClient client = GetExchService();

            try
            {
                if ( item is AbContactGraph)
                {
                    var ct = (item as AbContactGraph);
                    if (MoveToTrash)
                    {
                        client.Me.Contacts[ct.Id].DeleteAsync().Wait();
                    }
                    else
                    {
                        client.Me.Contacts[ct.Id].DeleteAsync().Wait();
                    }
                }
                else if (item is AbAppointmentGraph)
                {
                    if (MoveToTrash)
                    {
                        client.Me.Events[(item as AbAppointmentGraph).Id].DeleteAsync().Wait();
                    }
                    else 
                    {
                        client.Me.Events[(item as AbAppointmentGraph).Id].DeleteAsync().Wait();
                    }
                }
                else if (item is AbTaskGraph)
                {
                    // Here a missing Tasks list raises an exception, so its message is logged once
                    // here and again by the catch below.
                    var listId = GetTasksListId();
                    if (listId == null)
                    {
                        string msg = "Cannot find the Todo Tasks list.";
                        LogLine(msg, Logger.Severity.Error);
                        throw new Exception(msg);
                    }

                    client.Me.Todo.Lists[listId].Tasks[(item as AbTaskGraph).Id].DeleteAsync().Wait();
                }
                else
                {
                    throw new NotImplementedException("Unsupported item type");
                }
            }
            catch (Exception ex) 
            {
                LogLine("Error in DeleteItem: " + ex.Message, Logger.Severity.Error);
                throw;
            }
    }
        #endregion

        /// <summary>
        /// Kiota token provider that hands out one fixed token, set through the token property, for
        /// any request URI. GetExchService gives it the access token that is current when the
        /// client is built.
        /// </summary>
        public class AbTokenProvider : Microsoft.Kiota.Abstractions.Authentication.IAccessTokenProvider
        {
            public string token { get; set; }

            public Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object> additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
            {
                // The URI and context are ignored, and the same token is returned until the
                // property is changed.
                return Task.FromResult(this.token);
            }

            public Microsoft.Kiota.Abstractions.Authentication.AllowedHostsValidator AllowedHostsValidator { get; }
        }
    }
}
