// Stand-in for the document-assembly (template package / work item) REST service that
// LorraTia.HotDocsAdvance.Library calls. Written from the client's calls only: it keeps workgroups,
// template packages and their versions, work items, assembly sessions, documents and users in memory,
// and assembles a document by its own plain rule: in the package's main .docx every "[Variable Name]"
// is replaced by that variable's answer from the work item's answer XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HotDocsAdvanceServer
{
    /// <summary>
    /// Serves an in-memory imitation of the document-assembly REST API. A POST of matching
    /// service-principal credentials to the login path returns a random token, and every request
    /// under the API root must carry that token as a Bearer header. Handle then sends the request
    /// to the workgroup, package, version, work item or user handler named by the first path
    /// segment after the API root. Each request is read and answered inside one lock, so the
    /// handlers share the collections without further locking. A work item is assembled either when
    /// it is created with AssembleImmediately or when its active session is completed, and only the
    /// latest assembly's document is kept.
    /// </summary>
    public class Server : IDisposable
    {
        const string ApiRoot = "/api/rest/v1.1/";
        const string LoginPath = "/auth/authorize/serviceprincipallogin";

        class Package { public Guid Id; public string Name, Description; public int? Live; }
        class Version { public Guid Id, PackageId; public int Number; public string Comment, Manifest; public DateTime Created; public byte[] Zip; }
        class Doc { public Guid Id, SessionId; public int Order; public string Name, FileName, Mime; public DateTime Created; public byte[] Content; }
        class WorkItem
        {
            public Guid Id, PackageId, WorkGroupId; public string Name, Description, AnswerXml; public bool Private;
            public DateTime Created; public Guid? ActiveSession; public List<Doc> Docs = new List<Doc>();
        }

        readonly HttpListener listener = new HttpListener();
        readonly object sync = new object();
        readonly string clientName, secretName, password;
        readonly HashSet<string> tokens = new HashSet<string>();
        readonly List<JObject> workgroups = new List<JObject>();
        readonly Dictionary<Guid, Package> packages = new Dictionary<Guid, Package>();
        readonly Dictionary<Guid, Version> versions = new Dictionary<Guid, Version>();
        readonly Dictionary<Guid, WorkItem> workItems = new Dictionary<Guid, WorkItem>();
        readonly Dictionary<Guid, JObject> users = new Dictionary<Guid, JObject>();

        public string BaseUrl { get; }

        /// <param name="baseUrl">e.g. http://127.0.0.1:5112 (no trailing slash)</param>
        public Server(string baseUrl, string clientName, string secretName, string password)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            this.clientName = clientName; this.secretName = secretName; this.password = password;
            listener.Prefixes.Add(BaseUrl + "/");
            workgroups.Add(new JObject { ["workGroupId"] = Guid.NewGuid().ToString(), ["name"] = "All Templates",
                ["description"] = "Every template package", ["hasAllTemplates"] = true, ["modifiedDate"] = DateTime.UtcNow });
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch { }
        }

        void OnContext(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try { ctx = listener.EndGetContext(ar); } catch { return; }
            try { listener.BeginGetContext(OnContext, null); } catch { }
            try
            {
                lock (sync) Handle(ctx);
            }
            catch (Exception ex)
            {
                try { Send(ctx, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message)); } catch { }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string path = req.Url.AbsolutePath;
            byte[] body;
            using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }

            if (req.HttpMethod == "POST" && path.Equals(LoginPath, StringComparison.OrdinalIgnoreCase))
            {
                var login = JObject.Parse(Encoding.UTF8.GetString(body));
                if ((string)login["ClientName"] != clientName || (string)login["SecretName"] != secretName || (string)login["Password"] != password)
                {
                    Send(ctx, 401, "text/plain", Encoding.UTF8.GetBytes("Invalid service principal"));
                    return;
                }
                var token = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=');
                tokens.Add(token);
                Send(ctx, 200, "text/plain", Encoding.UTF8.GetBytes(token)); // bare token text
                return;
            }

            if (!path.StartsWith(ApiRoot, StringComparison.OrdinalIgnoreCase)) { NotFound(ctx); return; }

            var auth = req.Headers["Authorization"] ?? "";
            if (!auth.StartsWith("Bearer ") || !tokens.Contains(auth.Substring(7).Trim()))
            {
                Send(ctx, 401, "text/plain", Encoding.UTF8.GetBytes("Unauthorized"));
                return;
            }

            var seg = path.Substring(ApiRoot.Length).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                          .Select(HttpUtility.UrlDecode).ToArray();
            var query = HttpUtility.ParseQueryString(req.Url.Query);
            string m = req.HttpMethod;
            string head = seg.Length > 0 ? seg[0].ToLowerInvariant() : "";

            switch (head)
            {
                case "workgroups": Workgroups(ctx, m, seg, query, body); return;
                case "templatepackages": TemplatePackages(ctx, m, seg, query, body); return;
                case "templatepackageversions": TemplatePackageVersions(ctx, m, seg, query); return;
                case "workitems": WorkItems(ctx, m, seg, query, body); return;
                case "users": Users(ctx, m, seg, query, body); return;
                case "tenancies":
                    if (m == "GET" && seg.Length == 3 && seg[2].Equals("AuthorConfiguration", StringComparison.OrdinalIgnoreCase))
                    {
                        var lines = string.Join("\r\n", seg[1], BaseUrl + "/auth/authorize", BaseUrl + "/auth/return",
                                                BaseUrl + ApiRoot + "TemplatePackages", BaseUrl + "/auth/redirect");
                        ctx.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + seg[1] + ".hdconfig\"");
                        Send(ctx, 200, "text/plain", Encoding.UTF8.GetBytes(lines));
                        return;
                    }
                    break;
            }
            NotFound(ctx);
        }

        // ---- workgroups
        void Workgroups(HttpListenerContext ctx, string m, string[] seg, System.Collections.Specialized.NameValueCollection q, byte[] body)
        {
            if (m == "GET" && seg.Length == 1) { SendList(ctx, workgroups, q); return; }
            var wg = seg.Length > 1 ? workgroups.FirstOrDefault(w => Same((string)w["workGroupId"], seg[1])) : null;
            if (m == "GET" && seg.Length == 2 && wg != null) { SendJson(ctx, wg); return; }
            if (m == "GET" && seg.Length == 3 && wg != null && Is(seg[2], "TemplatePackages"))
            {
                var ids = (wg["templatePackageIds"] as JArray)?.Select(t => (string)t).ToList();
                var list = packages.Values.Where(p => (bool?)wg["hasAllTemplates"] == true || (ids != null && ids.Any(i => Same(i, p.Id.ToString()))))
                                   .Select(PackageJson).ToList();
                SendList(ctx, list, q);
                return;
            }
            if (m == "PUT" && seg.Length == 2)
            {
                var edit = JObject.Parse(Encoding.UTF8.GetString(body));
                if (wg == null) { wg = new JObject { ["workGroupId"] = seg[1] }; workgroups.Add(wg); }
                wg["name"] = edit["name"]; wg["description"] = edit["description"];
                wg["hasAllTemplates"] = edit["hasAllTemplates"] ?? false; wg["modifiedDate"] = DateTime.UtcNow;
                SendJson(ctx, JValue.CreateString(""));
                return;
            }
            if (m == "PUT" && seg.Length == 3 && wg != null && Is(seg[2], "UserGroups"))
            {
                wg["userGroupIds"] = JArray.Parse(Encoding.UTF8.GetString(body));
                SendJson(ctx, JValue.CreateString(""));
                return;
            }
            NotFound(ctx);
        }

        // ---- template packages
        JObject PackageJson(Package p) => new JObject
        {
            ["templatePackageId"] = p.Id.ToString(), ["name"] = p.Name, ["description"] = p.Description, ["liveVersionNumber"] = p.Live
        };

        JObject VersionJson(Version v) => new JObject
        {
            ["templatePackageVersionId"] = v.Id.ToString(), ["templatePackageId"] = v.PackageId.ToString(), ["versionNumber"] = v.Number,
            ["comment"] = v.Comment, ["createdBy"] = new JObject { ["UserId"] = Guid.Empty, ["FullName"] = secretName },
            ["createdDate"] = v.Created, ["liveFromDate"] = v.Created, ["approvalStatus"] = "Approved", ["hasContent"] = v.Zip != null
        };

        void TemplatePackages(HttpListenerContext ctx, string m, string[] seg, System.Collections.Specialized.NameValueCollection q, byte[] body)
        {
            if (m == "GET" && seg.Length == 1) { SendList(ctx, packages.Values.Select(PackageJson).ToList(), q); return; }
            Guid id;
            if (seg.Length < 2 || !Guid.TryParse(seg[1], out id)) { NotFound(ctx); return; }
            Package p;
            packages.TryGetValue(id, out p);
            if (m == "GET" && seg.Length == 2 && p != null) { SendJson(ctx, PackageJson(p)); return; }
            if (m == "GET" && seg.Length == 3 && p != null && Is(seg[2], "Versions"))
            {
                SendList(ctx, versions.Values.Where(v => v.PackageId == id).Select(VersionJson).ToList(), q);
                return;
            }
            if (m == "POST" && seg.Length == 2)
            {
                // body: [int32 LE length][VariableManifest.json][int32 LE length][package zip]
                int mlen = BitConverter.ToInt32(body, 0);
                string manifest = Encoding.UTF8.GetString(body, 4, mlen);
                int zlen = BitConverter.ToInt32(body, 4 + mlen);
                var zip = new byte[zlen];
                Array.Copy(body, 8 + mlen, zip, 0, zlen);
                if (p == null)
                {
                    var title = ReadManifestTitle(manifest) ?? q["Comment"] ?? Path.GetFileNameWithoutExtension(MainTemplateName(zip) ?? "Template");
                    p = new Package { Id = id, Name = title, Description = q["Comment"] };
                    packages[id] = p;
                }
                var v = new Version
                {
                    Id = Guid.NewGuid(), PackageId = id, Comment = q["Comment"], Manifest = manifest, Zip = zip, Created = DateTime.UtcNow,
                    Number = versions.Values.Where(x => x.PackageId == id).Select(x => x.Number).DefaultIfEmpty(0).Max() + 1
                };
                versions[v.Id] = v;
                p.Live = v.Number;
                Send(ctx, 200, "text/plain", Encoding.UTF8.GetBytes(v.Id.ToString()));
                return;
            }
            NotFound(ctx);
        }

        void TemplatePackageVersions(HttpListenerContext ctx, string m, string[] seg, System.Collections.Specialized.NameValueCollection q)
        {
            if (m != "GET") { NotFound(ctx); return; }
            if (seg.Length == 1) { SendList(ctx, versions.Values.Select(VersionJson).ToList(), q); return; }
            Guid id; Version v;
            if (!Guid.TryParse(seg[1], out id) || !versions.TryGetValue(id, out v)) { NotFound(ctx); return; }
            if (seg.Length == 2) { SendJson(ctx, VersionJson(v)); return; }
            if (Is(seg[2], "Content"))
            {
                ctx.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + v.Id + ".hdpkg\"");
                Send(ctx, 200, "application/zip", v.Zip);
                return;
            }
            if (Is(seg[2], "VariableData")) { SendJson(ctx, VariableData(v)); return; }
            NotFound(ctx);
        }

        static string ReadManifestTitle(string manifest)
        {
            try { return (string)JObject.Parse(manifest)["title"]; } catch { return null; }
        }

        static XDocument ZipXml(byte[] zip, string name)
        {
            using (var za = new ZipArchive(new MemoryStream(zip)))
            {
                var e = za.Entries.FirstOrDefault(x => x.FullName.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (e == null) return null;
                using (var s = e.Open()) return XDocument.Load(s);
            }
        }

        static string MainTemplateName(byte[] zip)
        {
            var man = ZipXml(zip, "manifest.xml");
            var main = man?.Descendants().FirstOrDefault(e => e.Name.LocalName == "mainTemplate");
            var name = main?.Elements().FirstOrDefault(e => e.Name.LocalName == "fileName")?.Value ?? (string)main?.Attribute("fileName");
            if (!string.IsNullOrEmpty(name)) return name;
            using (var za = new ZipArchive(new MemoryStream(zip)))
                return za.Entries.Select(e => e.FullName).FirstOrDefault(n => n.EndsWith(".docx", StringComparison.OrdinalIgnoreCase));
        }

        // Variables from the uploaded VariableManifest.json when it lists them, else from manifest.xml.
        JObject VariableData(Version v)
        {
            JObject man = null;
            try { man = JObject.Parse(v.Manifest); } catch { }
            var vars = man?["variables"] as JArray;
            if (vars == null)
            {
                vars = new JArray();
                var xml = ZipXml(v.Zip, "manifest.xml");
                foreach (var e in xml?.Descendants().Where(x => x.Name.LocalName == "variable") ?? Enumerable.Empty<XElement>())
                {
                    string name = (string)e.Attribute("name") ?? e.Elements().FirstOrDefault(x => x.Name.LocalName == "name")?.Value;
                    string type = (string)e.Attribute("type") ?? e.Elements().FirstOrDefault(x => x.Name.LocalName == "type")?.Value ?? "text";
                    vars.Add(new JObject { ["name"] = name, ["type"] = type.EndsWith("VarType") ? type : type + "VarType" });
                }
            }
            return new JObject
            {
                ["title"] = packages.TryGetValue(v.PackageId, out var p) ? p.Name : "", ["fileName"] = MainTemplateName(v.Zip),
                ["templateId"] = v.PackageId.ToString(), ["variables"] = vars
            };
        }

        // ---- work items, sessions, documents
        JObject WorkItemJson(WorkItem w) => new JObject
        {
            ["workItemId"] = w.Id.ToString(), ["name"] = w.Name, ["description"] = w.Description, ["workGroupId"] = w.WorkGroupId.ToString(),
            ["templatePackageId"] = w.PackageId.ToString(), ["createdDate"] = w.Created, ["isPrivateToOwner"] = w.Private,
            ["inProgressAssemblySessionId"] = w.ActiveSession?.ToString(), ["status"] = w.Docs.Count > 0 ? "Completed" : "InProgress",
            ["templatePackageTitle"] = packages.TryGetValue(w.PackageId, out var p) ? p.Name : null,
            ["documents"] = new JArray(w.Docs.Select(d => new JObject { ["documentId"] = d.Id, ["title"] = d.Name, ["fileName"] = d.FileName, ["type"] = d.Mime }))
        };

        void WorkItems(HttpListenerContext ctx, string m, string[] seg, System.Collections.Specialized.NameValueCollection q, byte[] body)
        {
            if (m == "GET" && seg.Length == 1) { SendList(ctx, workItems.Values.Select(WorkItemJson).ToList(), q); return; }
            Guid id;
            if (seg.Length < 2 || !Guid.TryParse(seg[1], out id)) { NotFound(ctx); return; }
            workItems.TryGetValue(id, out var wi);
            if (seg.Length == 2)
            {
                if (m == "PUT")
                {
                    var c = JObject.Parse(Encoding.UTF8.GetString(body));
                    Guid pkg = (Guid)c["TemplatePackageId"];
                    if (!packages.ContainsKey(pkg)) { Send(ctx, 400, "text/plain", Encoding.UTF8.GetBytes("Unknown template package")); return; }
                    wi = new WorkItem
                    {
                        Id = id, Name = (string)c["Name"], Description = (string)c["Description"], PackageId = pkg,
                        WorkGroupId = (Guid)c["WorkGroupId"], AnswerXml = (string)c["AnswerXml"], Private = (bool)c["IsPrivateToOwner"], Created = DateTime.UtcNow
                    };
                    workItems[id] = wi;
                    if ((bool)c["AssembleImmediately"]) Assemble(wi, Guid.NewGuid());
                    Send(ctx, 200, "application/json", new byte[0]);
                    return;
                }
                if (wi == null) { NotFound(ctx); return; }
                if (m == "GET") { SendJson(ctx, WorkItemJson(wi)); return; }
                if (m == "DELETE") { workItems.Remove(id); SendJson(ctx, JValue.CreateString("")); return; }
                if (m == "PATCH")
                {
                    var e = JObject.Parse(Encoding.UTF8.GetString(body));
                    wi.Name = (string)e["Name"] ?? wi.Name; wi.Description = (string)e["Description"] ?? wi.Description;
                    SendJson(ctx, JValue.CreateString(""));
                    return;
                }
            }
            if (wi == null) { NotFound(ctx); return; }
            if (m == "PUT" && seg.Length == 4 && Is(seg[2], "Versions") && Guid.TryParse(seg[3], out var session))
            {
                wi.ActiveSession = session;
                // The interview URLs handed out here are not served by this stub: a request for
                // them matches neither the login path nor the API root, so Handle answers 404. The
                // real service serves the interview script at InterviewJsUrl.
                SendJson(ctx, new JObject
                {
                    ["HdaSessionId"] = session, ["CoreSessionId"] = session.ToString("N"),
                    ["InterviewJsUrl"] = BaseUrl + "/interview/" + session.ToString("N") + "/interview.js",
                    ["ServiceMetadataUrl"] = BaseUrl + "/interview/" + session.ToString("N") + "/metadata"
                });
                return;
            }
            if (m == "PUT" && seg.Length == 5 && Is(seg[2], "Versions") && Is(seg[3], "active") && Is(seg[4], "CompleteSession"))
            {
                if (wi.ActiveSession == null) { Send(ctx, 409, "text/plain", Encoding.UTF8.GetBytes("No active assembly session")); return; }
                Assemble(wi, wi.ActiveSession.Value);
                wi.ActiveSession = null;
                Send(ctx, 200, "application/json", new byte[0]);
                return;
            }
            if (m == "GET" && seg.Length == 3 && Is(seg[2], "Documents"))
            {
                SendList(ctx, wi.Docs.Select(d => new JObject
                {
                    ["documentId"] = d.Id.ToString(), ["assembledOrder"] = d.Order, ["name"] = d.Name, ["fileName"] = d.FileName,
                    ["mimeType"] = d.Mime, ["createdDate"] = d.Created, ["assemblySessionId"] = d.SessionId.ToString(), ["hasContent"] = true
                }).ToList(), q);
                return;
            }
            if (m == "GET" && seg.Length == 5 && Is(seg[2], "Documents") && Is(seg[4], "Content"))
            {
                var d = wi.Docs.FirstOrDefault(x => Same(x.Id.ToString(), seg[3]));
                if (d == null) { NotFound(ctx); return; }
                ctx.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + d.FileName + "\"");
                Send(ctx, 200, d.Mime, d.Content);
                return;
            }
            NotFound(ctx);
        }

        // The plain assembly rule: answers read from the answer XML (one value, or repeated values
        // joined with ", "); the live version's main .docx gets "[Name]" replaced in its body, headers
        // and footers. A package with no .docx gives a text document listing the answers.
        void Assemble(WorkItem wi, Guid session)
        {
            var p = packages[wi.PackageId];
            var v = versions.Values.Where(x => x.PackageId == p.Id).OrderByDescending(x => x.Number == p.Live).ThenByDescending(x => x.Number).First();
            var answers = ParseAnswers(wi.AnswerXml);
            var main = MainTemplateName(v.Zip);
            byte[] content; string fileName, mime;
            if (main != null && main.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
            {
                byte[] docx;
                using (var za = new ZipArchive(new MemoryStream(v.Zip)))
                using (var ms = new MemoryStream())
                {
                    za.Entries.First(e => e.FullName.Equals(main, StringComparison.OrdinalIgnoreCase)).Open().CopyTo(ms);
                    docx = ms.ToArray();
                }
                content = FillDocx(docx, answers);
                fileName = main; mime = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
            }
            else
            {
                content = Encoding.UTF8.GetBytes(string.Join("\r\n", answers.Select(a => a.Key + ": " + a.Value)));
                fileName = p.Name + ".txt"; mime = "text/plain";
            }
            wi.Docs.Clear();
            wi.Docs.Add(new Doc { Id = Guid.NewGuid(), SessionId = session, Order = 1, Name = p.Name, FileName = fileName, Mime = mime, Created = DateTime.UtcNow, Content = content });
        }

        static Dictionary<string, string> ParseAnswers(string answerXml)
        {
            var result = new Dictionary<string, string>();
            if (string.IsNullOrWhiteSpace(answerXml)) return result;
            var doc = XDocument.Parse(answerXml);
            foreach (var a in doc.Descendants().Where(e => e.Name.LocalName.Equals("answer", StringComparison.OrdinalIgnoreCase)))
            {
                var name = (string)a.Attribute("name");
                if (name == null) continue;
                var values = a.Descendants().Where(e => !e.HasElements && e.Attribute(XName.Get("nil", "http://www.w3.org/2001/XMLSchema-instance")) == null)
                              .Select(e => e.Value).Where(s => s.Length > 0).ToList();
                result[name] = string.Join(", ", values);
            }
            return result;
        }

        static byte[] FillDocx(byte[] docx, Dictionary<string, string> answers)
        {
            var ms = new MemoryStream();
            ms.Write(docx, 0, docx.Length);
            using (var za = new ZipArchive(ms, ZipArchiveMode.Update, true))
            {
                foreach (var e in za.Entries.Where(x => x.FullName.StartsWith("word/") && x.FullName.EndsWith(".xml")).ToList())
                {
                    string xml;
                    using (var r = new StreamReader(e.Open())) xml = r.ReadToEnd();
                    var filled = xml;
                    foreach (var a in answers)
                        filled = filled.Replace("[" + SecurityElement.Escape(a.Key) + "]", SecurityElement.Escape(a.Value));
                    if (filled == xml) continue;
                    var name = e.FullName;
                    e.Delete();
                    using (var w = new StreamWriter(za.CreateEntry(name).Open(), new UTF8Encoding(false))) w.Write(filled);
                }
            }
            return ms.ToArray();
        }

        // ---- users
        void Users(HttpListenerContext ctx, string m, string[] seg, System.Collections.Specialized.NameValueCollection q, byte[] body)
        {
            if (m == "GET" && seg.Length == 1) { SendList(ctx, users.Values.ToList(), q); return; }
            Guid id;
            if (seg.Length < 2 || !Guid.TryParse(seg[1], out id)) { NotFound(ctx); return; }
            users.TryGetValue(id, out var u);
            if (m == "POST" && seg.Length == 2)
            {
                var e = JObject.Parse(Encoding.UTF8.GetString(body));
                users[id] = new JObject { ["userId"] = id.ToString(), ["firstName"] = e["firstName"], ["lastName"] = e["lastName"],
                    ["loginName"] = e["emailAddress"], ["roles"] = e["roles"], ["isActive"] = true };
                SendJson(ctx, JValue.CreateString(id.ToString()));
                return;
            }
            if (u == null) { NotFound(ctx); return; }
            if (m == "GET" && seg.Length == 2) { SendJson(ctx, u); return; }
            if (m == "PUT" && seg.Length == 3 && Is(seg[2], "Active")) { u["isActive"] = JToken.Parse(Encoding.UTF8.GetString(body)); SendJson(ctx, JValue.CreateString("")); return; }
            if (m == "PUT" && seg.Length == 2)
            {
                var e = JObject.Parse(Encoding.UTF8.GetString(body));
                foreach (var k in new[] { "firstName", "lastName" }) if (e.GetValue(k, StringComparison.OrdinalIgnoreCase) != null) u[k] = e.GetValue(k, StringComparison.OrdinalIgnoreCase);
                SendJson(ctx, JValue.CreateString(""));
                return;
            }
            NotFound(ctx);
        }

        // ---- helpers
        static bool Is(string a, string b) => a.Equals(b, StringComparison.OrdinalIgnoreCase);
        static bool Same(string a, string b) => Guid.TryParse(a, out var x) && Guid.TryParse(b, out var y) ? x == y : a == b;

        // The list envelope, with the query's filter (on name), OrderBy, Direction, Number and Size.
        static void SendList(HttpListenerContext ctx, List<JObject> items, System.Collections.Specialized.NameValueCollection q)
        {
            IEnumerable<JObject> list = items;
            var filter = q["filter"];
            if (!string.IsNullOrEmpty(filter))
                list = list.Where(i => ((string)i["name"] ?? "").IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0);
            var orderBy = q["OrderBy"];
            if (!string.IsNullOrEmpty(orderBy))
            {
                Func<JObject, string> key = i => i.GetValue(orderBy, StringComparison.OrdinalIgnoreCase)?.ToString(Formatting.None).PadLeft(20) ?? "";
                list = string.Equals(q["Direction"], "Descending", StringComparison.OrdinalIgnoreCase)
                    ? list.OrderByDescending(key, StringComparer.OrdinalIgnoreCase) : list.OrderBy(key, StringComparer.OrdinalIgnoreCase);
            }
            int number = int.TryParse(q["Number"], out var n) && n > 0 ? n : 1;
            int size = int.TryParse(q["Size"], out var s) && s > 0 ? s : 1000;
            var all = list.ToList();
            var page = all.Skip((int)Math.Min((long)(number - 1) * size, int.MaxValue)).Take(size).ToList();
            SendJson(ctx, new JObject
            {
                ["pageInfo"] = new JObject { ["number"] = number, ["orderBy"] = orderBy, ["direction"] = q["Direction"], ["size"] = size },
                ["totalItems"] = all.Count, ["items"] = new JArray(page), ["totalPages"] = (all.Count + size - 1) / size
            });
        }

        static void SendJson(HttpListenerContext ctx, JToken json) =>
            Send(ctx, 200, "application/json", Encoding.UTF8.GetBytes(json.ToString(Formatting.None)));

        static void NotFound(HttpListenerContext ctx) =>
            Send(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("Not found: " + ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath));

        static void Send(HttpListenerContext ctx, int status, string contentType, byte[] data)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.OutputStream.Close();
        }
    }
}
