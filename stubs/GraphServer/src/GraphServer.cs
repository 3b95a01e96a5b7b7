// Stand-in for the Microsoft Graph service: a small HTTP server on 127.0.0.1 serving the mailbox
// endpoints the sync service calls (contacts, calendar view and events, To Do lists and tasks,
// their delta queries, counts, single-value extended property filters) and the OAuth2 token
// endpoint (refresh_token grant). Each mailbox is kept in <data>/<user>.json.
// Accounts: <data>/accounts.json = [{"user": "...", "accessToken": "...", "refreshToken": "..."}].
// Start: mono GraphServer.exe [--prefix http://127.0.0.1:5111/] [--data DIR]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GraphServer
{
    public sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string dataDir;
        readonly object gate = new object();
        Thread thread;

        public Server(string prefix, string dataDir)
        {
            this.dataDir = dataDir;
            Directory.CreateDirectory(dataDir);
            listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
        }

        public static int Main(string[] args)
        {
            string prefix = "http://127.0.0.1:5111/", data = "graph-data";
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--prefix") prefix = args[++i];
                else if (args[i] == "--data") data = args[++i];
            }
            using (var server = new Server(prefix, data))
            {
                server.Start();
                Console.WriteLine("Graph stand-in listening on " + prefix + " (data in " + Path.GetFullPath(data) + ")");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Loop) { IsBackground = true, Name = "Graph stand-in" };
            thread.Start();
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        // ---------------------------------------------------------------- requests

        sealed class Reply
        {
            public int Status = 200;
            public string Body = "";
            public string ContentType = "application/json";
        }

        // Date-times stay text as sent: the service hands them back in its own fixed form.
        internal static JObject Parse(string json) =>
            JObject.Load(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });

        static Reply Json(JToken body, int status = 200) => new Reply { Status = status, Body = body.ToString(Formatting.None) };

        static Reply Error(int status, string code, string message) =>
            Json(new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } }, status);

        void Handle(HttpListenerContext ctx)
        {
            Reply reply;
            try
            {
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                lock (gate)
                    reply = Route(ctx.Request, body);
            }
            catch (Exception ex)
            {
                reply = Error(500, "generalException", ex.Message);
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Body);
                ctx.Response.StatusCode = reply.Status;
                ctx.Response.ContentType = reply.ContentType;
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.OutputStream.Close();
            }
            catch (Exception) { }
        }

        Reply Route(HttpListenerRequest req, string body)
        {
            string path = Uri.UnescapeDataString(req.Url.AbsolutePath).TrimEnd('/');
            var query = ParseQuery(req.Url.Query);
            string method = req.HttpMethod.ToUpperInvariant();

            // Only the refresh_token grant is served, and no client id, secret or scope is
            // checked. The Microsoft identity platform's token endpoint also serves other grants,
            // such as authorization_code and client_credentials, and requires a client_id.
            if (method == "POST" && path.EndsWith("/oauth2/v2.0/token"))
                return Token(body);

            int v = path.IndexOf("/v1.0/me", StringComparison.OrdinalIgnoreCase);
            if (v < 0)
                return Error(404, "ResourceNotFound", "Unknown resource " + path);
            string user = UserForToken(req.Headers["Authorization"]);
            if (user == null)
                return Error(401, "InvalidAuthenticationToken", "Access token has expired or is not yet valid.");
            string baseUrl = req.Url.GetLeftPart(UriPartial.Authority) + path.Substring(0, v) + "/v1.0";
            string[] seg = path.Substring(v + "/v1.0/".Length).Split('/'); // me, ...
            var box = Mailbox.Load(dataDir, user);
            int pageSize = PageSize(req.Headers["Prefer"]);

            // Here the id is the user name itself, with only these three properties. Graph gives
            // the user's object id, a GUID, along with many more properties.
            if (seg.Length == 1 && method == "GET")
                return Json(new JObject { ["id"] = user, ["userPrincipalName"] = user, ["mail"] = user });

            // /me/contacts..., /me/events..., /me/calendarView/delta
            if (seg[1] == "contacts" || seg[1] == "events" || seg[1] == "calendarView")
            {
                string coll = seg[1] == "contacts" ? "contacts" : "events";
                if (seg.Length == 3 && seg[2] == "$count" && method == "GET")
                    return new Reply { Body = box.Items(coll).Count().ToString(), ContentType = "text/plain" };
                if (seg.Length == 3 && (seg[2] == "delta" || seg[2] == "delta()") && method == "GET")
                {
                    // Without startdatetime and enddatetime the window here is unbounded. Graph
                    // requires both on the first calendarView delta request.
                    Func<JObject, bool> inWindow = seg[1] == "calendarView" ? Window(query) : null;
                    return Delta(box, coll, query, pageSize, baseUrl + "/me/" + seg[1] + "/delta", inWindow, req.Url.Query);
                }
                // Outside delta, a calendarView GET lists every stored event and ignores
                // startDateTime and endDateTime. Graph requires that window and answers only the
                // occurrences inside it.
                return ItemRoute(box, coll, seg.Skip(2).ToArray(), method, body, query, "/me/" + coll);
            }

            if (seg.Length >= 3 && seg[1] == "todo" && seg[2] == "lists")
            {
                if (seg.Length == 3 && method == "GET")
                {
                    var lists = box.Lists().Select(l => (JToken)new JObject { ["id"] = l.Key, ["displayName"] = l.Value, ["wellknownListName"] = l.Value == "Tasks" ? "defaultList" : "none" });
                    // A $filter other than displayName eq '...' is ignored here and every list is
                    // returned. Graph applies the filter or answers with an error.
                    var m = query.TryGetValue("$filter", out var f) ? Regex.Match(f, @"displayName eq '(.*)'", RegexOptions.IgnoreCase) : null;
                    if (m != null && m.Success) lists = lists.Where(l => (string)l["displayName"] == m.Groups[1].Value.Replace("''", "'"));
                    return Json(new JObject { ["value"] = new JArray(lists) });
                }
                if (seg.Length >= 5 && seg[4] == "tasks")
                {
                    string list = seg[3];
                    if (!box.Lists().ContainsKey(list))
                        return Error(404, "ErrorItemNotFound", "The specified list was not found.");
                    string coll = "tasks:" + list;
                    if (seg.Length == 6 && (seg[5] == "delta" || seg[5] == "delta()") && method == "GET")
                        return Delta(box, coll, query, pageSize, baseUrl + "/me/todo/lists/" + list + "/tasks/delta", null, req.Url.Query);
                    return ItemRoute(box, coll, seg.Skip(5).ToArray(), method, body, query, "/me/todo/lists/" + list + "/tasks");
                }
            }
            return Error(404, "ResourceNotFound", "Unknown resource " + path);
        }

        Reply ItemRoute(Mailbox box, string coll, string[] rest, string method, string body, Dictionary<string, string> query, string odataPath)
        {
            if (rest.Length == 0)
            {
                if (method == "GET")
                {
                    var items = box.Items(coll);
                    if (query.TryGetValue("$filter", out var filter))
                        items = items.Where(Filter(filter));
                    // Here every matching item comes back in one page, and $top, $select and
                    // $orderby are ignored. Graph pages such lists with @odata.nextLink and
                    // honours those options.
                    var list = items.Select(i => Shape(i, query)).ToList();
                    return Json(new JObject { ["@odata.context"] = odataPath, ["value"] = new JArray(list) });
                }
                if (method == "POST")
                {
                    var item = Parse(body);
                    // Here any property in the body is stored and answered back, including unknown
                    // ones, on create and on PATCH alike. Graph rejects a property that the
                    // resource type does not define with a 400 error.
                    var created = box.Create(coll, item);
                    return Json(Shape(created, null), 201);
                }
            }
            else if (rest.Length == 1)
            {
                var item = box.Find(coll, rest[0]);
                if (item == null)
                    return Error(404, "ErrorItemNotFound", "The specified object was not found in the store.");
                if (method == "GET") return Json(Shape(item, query));
                if (method == "PATCH") return Json(Shape(box.Update(coll, rest[0], Parse(body)), null));
                if (method == "DELETE") { box.Delete(coll, rest[0]); return new Reply { Status = 204 }; }
            }
            return Error(405, "MethodNotAllowed", method + " is not allowed here");
        }

        /// <summary>
        /// An extended property id in one form: "String {GUID} Id 0x00008534" and
        /// "string {guid} Id 0x8534" name the same property.
        /// </summary>
        internal static string PropertyKey(string id)
        {
            var m = Regex.Match(id ?? "", @"^\s*(\w+)\s+(\{[^}]*\}\s+)?(Id\s+)?0x([0-9a-fA-F]+)\s*$");
            if (!m.Success) return (id ?? "").Trim().ToLowerInvariant();
            return (m.Groups[1].Value + " " + m.Groups[2].Value.Trim() + " " + Convert.ToInt64(m.Groups[4].Value, 16)).ToLowerInvariant();
        }

        internal static bool SameProperty(string a, string b) => PropertyKey(a) == PropertyKey(b);

        /// <summary>
        /// An extended property id as the service answers it, whatever form it was written in: the
        /// GUID in lower case and the id without leading zeros ("String {00062008-0000-0000-c000-000000000046} Id 0x8535").
        /// </summary>
        static string Answered(string id)
        {
            var m = Regex.Match(id ?? "", @"^\s*(\w+)\s+(\{[^}]*\}\s+)?(Id\s+)?0x([0-9a-fA-F]+)\s*$");
            if (!m.Success) return id;
            return m.Groups[1].Value + " " + (m.Groups[2].Success ? m.Groups[2].Value.Trim().ToLowerInvariant() + " Id " : "") + "0x" + Convert.ToInt64(m.Groups[4].Value, 16).ToString("x");
        }

        // Item as returned: the single-value extended properties only when expanded, and then only those asked for.
        static JObject Shape(JObject stored, Dictionary<string, string> query)
        {
            var item = (JObject)stored.DeepClone();
            item.Remove("_seq");
            item.Remove("_created");
            var props = item["singleValueExtendedProperties"] as JArray;
            item.Remove("singleValueExtendedProperties");
            string expand = null;
            query?.TryGetValue("$expand", out expand);
            if (expand != null && props != null && expand.IndexOf("singleValueExtendedProperties", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var ids = Regex.Matches(expand, @"Id eq '([^']*)'", RegexOptions.IgnoreCase).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                var chosen = props.Where(p => ids.Count == 0 || ids.Any(id => SameProperty(id, (string)p["id"])));
                item["singleValueExtendedProperties"] = new JArray(chosen.Select(p => new JObject { ["id"] = Answered((string)p["id"]), ["value"] = p["value"] }));
            }
            return item;
        }

        /// <summary>
        /// Filters the sync service sends: "singleValueExtendedProperties/Any(ep:ep/id eq 'X' and ep/value eq 'Y')"
        /// terms joined by "or", and "start/dateTime eq '...' and end/dateTime eq '...'".
        /// </summary>
        static Func<JObject, bool> Filter(string filter)
        {
            var svep = Regex.Matches(filter, @"singleValueExtendedProperties/Any\(ep:\s*ep/id eq '((?:[^']|'')*)' and ep/value eq '((?:[^']|'')*)'\)", RegexOptions.IgnoreCase)
                .Cast<Match>().Select(m => (id: m.Groups[1].Value.Replace("''", "'"), value: m.Groups[2].Value.Replace("''", "'"))).ToList();
            if (svep.Count > 0)
                return item => svep.Any(t => (item["singleValueExtendedProperties"] as JArray)?.Any(p =>
                    SameProperty((string)p["id"], t.id) && (string)p["value"] == t.value) == true);
            var when = Regex.Match(filter, @"start/dateTime eq '([^']*)' and end/dateTime eq '([^']*)'", RegexOptions.IgnoreCase);
            if (when.Success)
            {
                DateTime s = ParseUtc(when.Groups[1].Value), e = ParseUtc(when.Groups[2].Value);
                return item => Utc(item["start"]) == s && Utc(item["end"]) == e;
            }
            // An unsupported filter throws here, and Handle turns that into a 500
            // generalException. Graph answers a filter it cannot run with a 400 error.
            throw new ArgumentException("Unsupported filter: " + filter);
        }

        static DateTime ParseUtc(string s) =>
            DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);

        // A dateTimeTimeZone value as a UTC instant (the zone named by timeZone; UTC when unknown).
        internal static DateTime? ToUtc(JToken dtz) => Utc(dtz);

        static DateTime? Utc(JToken dtz)
        {
            string dt = (string)dtz?["dateTime"];
            if (dt == null) return null;
            var local = DateTime.Parse(dt, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
            if (local.Kind == DateTimeKind.Utc) return local;
            if (local.Kind == DateTimeKind.Local) return local.ToUniversalTime();
            TimeZoneInfo zone = TimeZoneInfo.Utc;
            // A timeZone the host cannot find is read as UTC here. Graph accepts both Windows and
            // IANA zone names.
            try { zone = TimeZoneInfo.FindSystemTimeZoneById((string)dtz["timeZone"] ?? "UTC"); } catch (Exception) { }
            return TimeZoneInfo.ConvertTimeToUtc(local, zone);
        }

        static Func<JObject, bool> Window(Dictionary<string, string> query)
        {
            DateTime from = DateTime.MinValue, to = DateTime.MaxValue;
            if (query.TryGetValue("startdatetime", out var s) && DateTime.TryParse(s, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out var f)) from = f;
            if (query.TryGetValue("enddatetime", out var e) && DateTime.TryParse(e, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out var t)) to = t;
            return item => (Utc(item["start"]) ?? DateTime.MinValue) < to && (Utc(item["end"]) ?? DateTime.MaxValue) > from;
        }

        /// <summary>
        /// Delta query. Without a token (the initial round): the items the collection held at the
        /// round's start, in creation order. With $deltatoken=N: the items changed after change N
        /// (deleted ones as "@removed"). Pages end with a nextLink ($skiptoken=base.snapshot.offset,
        /// base "i" in the initial round) until the last, which carries the deltaLink.
        /// </summary>
        Reply Delta(Mailbox box, string coll, Dictionary<string, string> query, int pageSize, string link, Func<JObject, bool> inWindow, string rawQuery)
        {
            long baseSeq = 0, snapshot = box.Sequence; int offset = 0; bool initial = true;
            if (query.TryGetValue("$skiptoken", out var skip))
            {
                var p = skip.Split('.');
                initial = p[0] == "i";
                if (p.Length != 3 || !(initial || long.TryParse(p[0], out baseSeq)) || !long.TryParse(p[1], out snapshot) || !int.TryParse(p[2], out offset))
                    return Error(400, "badRequest", "Invalid skip token");
            }
            else if (query.TryGetValue("$deltatoken", out var delta))
            {
                if (!long.TryParse(delta, out baseSeq))
                    return Error(410, "syncStateNotFound", "The sync state is not valid.");
                initial = false;
            }
            if (initial && inWindow != null && query.ContainsKey("startdatetime") && query.ContainsKey("enddatetime"))
            {
                // The window of the first request goes with the initial round's links.
                link += "?startdatetime=" + Uri.EscapeDataString(query["startdatetime"]) + "&enddatetime=" + Uri.EscapeDataString(query["enddatetime"]);
            }

            List<JObject> changes;
            if (initial)
                changes = box.Items(coll).Where(i => (long)i["_created"] <= snapshot && (inWindow == null || inWindow(i))).OrderBy(i => (long)i["_created"]).ToList();
            else
                changes = box.ChangedSince(coll, baseSeq, snapshot);
            var page = changes.Skip(offset).Take(pageSize).Select(i => i["@removed"] != null ? i : Shape(i, null)).ToList();
            foreach (var i in page) i.Remove("_seq");
            string sep = link.Contains("?") ? "&" : "?";
            var result = new JObject { ["@odata.context"] = link, ["value"] = new JArray(page) };
            if (offset + page.Count < changes.Count)
                result["@odata.nextLink"] = link + sep + "$skiptoken=" + (initial ? "i" : baseSeq.ToString()) + "." + snapshot + "." + (offset + page.Count);
            else
                result["@odata.deltaLink"] = link + sep + "$deltatoken=" + snapshot;
            return Json(result);
        }

        static int PageSize(string prefer)
        {
            var m = Regex.Match(prefer ?? "", @"odata\.maxpagesize=(\d+)");
            return m.Success ? Math.Max(1, int.Parse(m.Groups[1].Value)) : 100;
        }

        static Dictionary<string, string> ParseQuery(string q)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var part in (q ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = part.IndexOf('=');
                string k = Uri.UnescapeDataString((eq < 0 ? part : part.Substring(0, eq)).Replace('+', ' '));
                string v = eq < 0 ? "" : Uri.UnescapeDataString(part.Substring(eq + 1).Replace('+', ' '));
                if (!d.ContainsKey(k)) d[k] = v;
            }
            return d;
        }

        // ---------------------------------------------------------------- accounts and tokens

        JArray Accounts()
        {
            string file = Path.Combine(dataDir, "accounts.json");
            return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
        }

        string UserForToken(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Bearer ")) return null;
            string token = authorization.Substring(7).Trim();
            return (string)Accounts().FirstOrDefault(a => (string)a["accessToken"] == token)?["user"];
        }

        Reply Token(string body)
        {
            var form = ParseQuery(body);
            // Here an unsupported grant is answered in Graph's nested error shape. An OAuth 2.0
            // token endpoint answers with top-level error and error_description fields, as the
            // invalid_grant reply below does.
            if (!form.TryGetValue("grant_type", out var grant) || grant != "refresh_token" || !form.TryGetValue("refresh_token", out var refresh))
                return Error(400, "unsupported_grant_type", "Only the refresh_token grant is served.");
            var accounts = Accounts();
            var account = accounts.FirstOrDefault(a => (string)a["refreshToken"] == refresh) as JObject;
            if (account == null)
                return Json(new JObject { ["error"] = "invalid_grant", ["error_description"] = "The refresh token is not valid." }, 400);
            // Both tokens are replaced at once, so the old access token stops working here
            // straight away, while expires_in is a fixed 3600 that nothing enforces. Real access
            // tokens stay valid until their lifetime ends, whether or not they are refreshed, and
            // then expire.
            account["accessToken"] = Guid.NewGuid().ToString("N");
            account["refreshToken"] = Guid.NewGuid().ToString("N");
            File.WriteAllText(Path.Combine(dataDir, "accounts.json"), accounts.ToString());
            return Json(new JObject
            {
                ["token_type"] = "Bearer", ["scope"] = form.TryGetValue("scope", out var scope) ? scope : "",
                ["expires_in"] = 3600, ["access_token"] = account["accessToken"], ["refresh_token"] = account["refreshToken"]
            });
        }
    }

    /// <summary>One user's mailbox: items by collection, and a change log numbered by sequence.</summary>
    sealed class Mailbox
    {
        [JsonProperty] long seq;
        [JsonProperty] Dictionary<string, Dictionary<string, JObject>> items = new Dictionary<string, Dictionary<string, JObject>>();
        [JsonProperty] Dictionary<string, string> lists = new Dictionary<string, string>();
        [JsonProperty] List<JObject> log = new List<JObject>();
        string file;

        internal long Sequence => seq;

        internal static Mailbox Load(string dir, string user)
        {
            string file = Path.Combine(dir, Regex.Replace(user.ToLowerInvariant(), @"[^a-z0-9@._-]", "_") + ".json");
            var box = File.Exists(file) ? JsonConvert.DeserializeObject<Mailbox>(File.ReadAllText(file), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) : new Mailbox();
            box.file = file;
            if (box.lists.Count == 0)
            {
                box.lists[NewId()] = "Tasks";
                box.Save();
            }
            return box;
        }

        void Save() => File.WriteAllText(file, JsonConvert.SerializeObject(this, Formatting.Indented));

        static string NewId() => "AAMk" + Guid.NewGuid().ToString("N");

        internal Dictionary<string, string> Lists() => lists;

        Dictionary<string, JObject> Coll(string coll) =>
            items.TryGetValue(coll, out var c) ? c : (items[coll] = new Dictionary<string, JObject>());

        internal IEnumerable<JObject> Items(string coll) => Coll(coll).Values;

        internal JObject Find(string coll, string id) => Coll(coll).TryGetValue(id, out var item) ? item : null;

        /// <summary>
        /// Values as the service gives them back: empty text and lists rather than nulls, and
        /// date-times converted to UTC with seven fraction digits.
        /// </summary>
        static void Normalize(string coll, JObject item)
        {
            void Default(string name, JToken value)
            {
                if (item[name] == null || item[name].Type == JTokenType.Null) item[name] = value;
            }
            Default("categories", new JArray());
            if (coll == "contacts")
            {
                Default("personalNotes", "");
                foreach (var list in new[] { "emailAddresses", "businessPhones", "homePhones", "imAddresses" }) Default(list, new JArray());
                foreach (var address in new[] { "homeAddress", "businessAddress", "otherAddress" }) Default(address, new JObject());
            }
            else
            {
                Default("body", new JObject { ["contentType"] = "text", ["content"] = "" });
                if (item["body"]["content"] == null || item["body"]["content"].Type == JTokenType.Null) item["body"]["content"] = "";
                Default("importance", "normal");
                if (coll == "events") { Default("location", new JObject { ["displayName"] = "" }); Default("attendees", new JArray()); }
            }
            // Date-times are kept and answered in UTC whatever zone was written, and a Prefer:
            // outlook.timezone header is never read. Graph answers in the zone that header names,
            // and in UTC only when it is absent.
            foreach (var name in new[] { "start", "end", "dueDateTime", "completedDateTime", "reminderDateTime" })
            {
                if (item[name] is JObject dtz && Server.ToUtc(dtz) is DateTime utc)
                    item[name] = new JObject { ["dateTime"] = utc.ToString("yyyy-MM-ddTHH:mm:ss.fffffff"), ["timeZone"] = "UTC" };
            }
        }

        const string Email1Address = "String {00062004-0000-0000-C000-000000000046} Id 0x8083";

        /// <summary>
        /// A contact's Email1 address (extended property 0x8083) and the first of its emailAddresses
        /// are one address: the one a write names sets the other.
        /// </summary>
        static void SameEmail1(JObject item, JObject written)
        {
            bool IsEmail1(JToken p) => Server.SameProperty((string)p["id"], Email1Address);
            var props = item["singleValueExtendedProperties"] as JArray;
            if ((written["singleValueExtendedProperties"] as JArray)?.Any(IsEmail1) == true)
            {
                string address = (string)props.First(IsEmail1)["value"] ?? "";
                var rest = (item["emailAddresses"] as JArray ?? new JArray()).Skip(1);
                item["emailAddresses"] = new JArray((address.Length > 0 ? new JToken[] { new JObject { ["address"] = address, ["name"] = address } } : new JToken[0]).Concat(rest));
            }
            else if (written["emailAddresses"] is JArray list)
            {
                string address = (string)list.FirstOrDefault()?["address"] ?? "";
                var prop = props?.FirstOrDefault(IsEmail1);
                if (prop != null) prop["value"] = address;
                else if (address.Length > 0)
                {
                    if (props == null) item["singleValueExtendedProperties"] = props = new JArray();
                    props.Add(new JObject { ["id"] = Email1Address, ["value"] = address });
                }
            }
        }

        void Stamp(string coll, JObject item, string change)
        {
            Normalize(coll, item);
            seq++;
            item["_seq"] = seq;
            item["lastModifiedDateTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            item["changeKey"] = Guid.NewGuid().ToString("N");
            log.Add(new JObject { ["seq"] = seq, ["coll"] = coll, ["id"] = item["id"], ["change"] = change });
        }

        internal JObject Create(string coll, JObject item)
        {
            item.Remove("@odata.type");
            item["id"] = NewId();
            item["createdDateTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
            if (coll == "events")
            {
                item["iCalUId"] = "040000008200E00074C5B7101A82E008" + Guid.NewGuid().ToString("N").ToUpperInvariant();
                item["isOrganizer"] = true;
                // Every created event is typed singleInstance here, even one with a recurrence,
                // and calendar views never expand occurrences. Graph types an event that has a
                // recurrence as seriesMaster and answers its occurrences in calendar views.
                item["type"] = "singleInstance";
                if (item["responseStatus"] == null)
                    item["responseStatus"] = new JObject { ["response"] = "organizer", ["time"] = "0001-01-01T00:00:00Z" };
            }
            if (coll.StartsWith("tasks:") && item["status"] == null)
                item["status"] = "notStarted";
            if (coll == "contacts") SameEmail1(item, item);
            Stamp(coll, item, "created");
            item["_created"] = seq;
            Coll(coll)[(string)item["id"]] = item;
            Save();
            return item;
        }

        internal JObject Update(string coll, string id, JObject patch)
        {
            var item = Coll(coll)[id];
            foreach (var p in patch.Properties().ToList())
            {
                if (p.Name == "id" || p.Name.StartsWith("@odata")) continue;
                if (p.Name == "singleValueExtendedProperties" && p.Value is JArray incoming)
                {
                    var current = item["singleValueExtendedProperties"] as JArray ?? new JArray();
                    foreach (var ep in incoming)
                    {
                        var same = current.FirstOrDefault(c => Server.SameProperty((string)c["id"], (string)ep["id"]));
                        if (same != null) same.Replace(ep.DeepClone()); else current.Add(ep.DeepClone());
                    }
                    item["singleValueExtendedProperties"] = current;
                }
                else
                    item[p.Name] = p.Value.DeepClone();
            }
            if (coll == "contacts") SameEmail1(item, patch);
            Stamp(coll, item, "updated");
            Save();
            return item;
        }

        internal void Delete(string coll, string id)
        {
            Coll(coll).Remove(id);
            seq++;
            log.Add(new JObject { ["seq"] = seq, ["coll"] = coll, ["id"] = id, ["change"] = "deleted" });
            Save();
        }

        /// <summary>Items changed in (since, upTo], oldest first; deleted ones as {id, @removed}.</summary>
        internal List<JObject> ChangedSince(string coll, long since, long upTo)
        {
            var latest = new Dictionary<string, JObject>();
            foreach (var entry in log.Where(e => (string)e["coll"] == coll && (long)e["seq"] > since && (long)e["seq"] <= upTo))
            {
                latest.Remove((string)entry["id"]);
                latest[(string)entry["id"]] = entry;
            }
            return latest.Values.Select(e =>
            {
                var item = Find(coll, (string)e["id"]);
                return item != null && (string)e["change"] != "deleted"
                    ? (JObject)item.DeepClone()
                    : new JObject { ["id"] = e["id"], ["@removed"] = new JObject { ["reason"] = "deleted" }, ["_seq"] = e["seq"] };
            }).ToList();
        }
    }
}
