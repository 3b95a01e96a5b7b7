// Server stand-in for the document upload service (a cloud function keyed by ?code=) that the REST
// API (029) hands uploaded documents to: POST {prefix}upload stores the body as one chunk and
// answers its id; POST {prefix}uploadend with {fileName, chunkIdList, fileSize} puts the listed
// chunks together, in list order, into {folder}/files/{fileName} (backslashes as folders) and
// answers that path. A wrong code is refused with 401; an unknown chunk or a size that does not
// match with 400.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace DocUploadServer
{
    public class DocUploadServer : IDisposable
    {
        private HttpListener listener;

        public string Prefix { get; set; } = "http://127.0.0.1:5117/";
        public string Code { get; set; } = "";
        public string Folder { get; set; } = "doc-upload";

        public static DocUploadServer FromSettings()
        {
            Func<string, string, string> get = (k, d) => ConfigurationManager.AppSettings[k] ?? d;
            return new DocUploadServer { Prefix = get("prefix", "http://127.0.0.1:5117/"), Code = get("code", ""), Folder = get("folder", "doc-upload") };
        }

        public void Start()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "chunks"));
            listener = new HttpListener();
            listener.Prefixes.Add(Prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (listener != null && listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception ex) { Reply(context, 500, ex.Message); }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            string step = context.Request.Url.AbsolutePath.TrimEnd('/');
            step = step.Substring(step.LastIndexOf('/') + 1);
            if (context.Request.HttpMethod != "POST" || (step != "upload" && step != "uploadend"))
            {
                Reply(context, 404, "Not found");
                return;
            }
            if (context.Request.QueryString["code"] != Code)
            {
                Reply(context, 401, "Wrong code");
                return;
            }

            if (step == "upload")
            {
                string id = Guid.NewGuid().ToString("N");
                using (var file = File.Create(Path.Combine(Folder, "chunks", id)))
                    context.Request.InputStream.CopyTo(file);
                Reply(context, 200, id);
                return;
            }

            JObject end = JObject.Parse(new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
            string relative = ((string)end["fileName"]).Replace('\\', '/').TrimStart('/');
            string target = Path.Combine(Folder, "files", relative);
            string[] chunks = ((JArray)end["chunkIdList"]).ToObject<string[]>();
            foreach (string id in chunks)
                if (!File.Exists(Path.Combine(Folder, "chunks", Path.GetFileName(id))))
                {
                    Reply(context, 400, "Unknown chunk " + id);
                    return;
                }

            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using (var file = File.Create(target))
                foreach (string id in chunks)
                    using (var chunk = File.OpenRead(Path.Combine(Folder, "chunks", Path.GetFileName(id))))
                        chunk.CopyTo(file);
            if (new FileInfo(target).Length != (long)end["fileSize"])
            {
                File.Delete(target);
                Reply(context, 400, "The chunks do not make " + (long)end["fileSize"] + " bytes");
                return;
            }
            foreach (string id in chunks)
                File.Delete(Path.Combine(Folder, "chunks", Path.GetFileName(id)));
            Reply(context, 200, Path.GetFullPath(target));
        }

        private static void Reply(HttpListenerContext context, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            var l = listener;
            listener = null;
            try { l?.Stop(); l?.Close(); } catch (Exception) { }
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var server = DocUploadServer.FromSettings())
            {
                server.Start();
                Console.WriteLine("Document upload stand-in listening on " + server.Prefix + ", files in " + Path.GetFullPath(Path.Combine(server.Folder, "files")));
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                stop.WaitOne();
            }
        }
    }
}
