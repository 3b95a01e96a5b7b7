/*
 * Gives each test class a running document-assembly Server on a free loopback port, plus helpers
 * around it. NewSettings gives each test its own working folders under Root. MakePackage writes a
 * template package zip with a small .docx inside, and DocumentText reads back a document's body
 * XML. Dispose stops the server and removes Root, which takes every folder handed out by
 * NewSettings with it.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LorraTia.HotDocsAdvance.Library.Tests
{
    /// One document-assembly stand-in per test class, on a free loopback port, and a Settings pointing at it
    /// with working folders under a fresh temp folder.
    public sealed class TestServer : IDisposable
    {
        /// <summary>
        /// The client, principal and password the server is started with; NewSettings accepts a
        /// different password to test refusal.
        /// </summary>
        public const string Client = "lt-tests", Principal = "navigationapp", Password = "s3cret-for-tests";
        public readonly HotDocsAdvanceServer.Server Server;
        public readonly string Root;

        public TestServer()
        {
            // Binding to port 0 lets the system pick a free port; the port is read and the
            // listener stopped so the server can bind to it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Server = new HotDocsAdvanceServer.Server("http://127.0.0.1:" + port, Client, Principal, Password);
            Server.Start();
            // A GUID-named temp folder keeps runs and test classes apart; nothing here creates the
            // folder itself.
            Root = Path.Combine(Path.GetTempPath(), "lt_hda_tests_" + Guid.NewGuid().ToString("N"));
        }

        public Settings NewSettings(string password = Password)
        {
            var s = new Settings(Server.BaseUrl, null, Client, Principal, password);
            // Each Settings gets a fresh GUID subfolder of Root, so tests don't share answer files
            // or temp files.
            s.Dir_Base = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            s.Dir_AnswerTemplates = Path.Combine(s.Dir_Base, "AnswerFileTemplates");
            s.Dir_TempFiles = Path.Combine(s.Dir_Base, "Temp");
            return s;
        }

        /// A template package zip as the author tool makes it: manifest.xml naming the main template and its
        /// variables, VariableManifest.json, and a .docx whose text holds "[Variable]" fields.
        public static string MakePackage(string dir, string title, params string[] variables)
        {
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".zip");
            var body = new StringBuilder();
            // For the variables Name and City, the body becomes "Dear [Name]. Dear [City]. ".
            foreach (var v in variables) body.Append("Dear [" + v + "]. ");
            using (var za = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // The manifest lists itself and Letter.docx as package files, names Letter.docx as
                // the main template and gives each variable the type text.
                Add(za, "manifest.xml", "<?xml version=\"1.0\"?><templateManifest><mainTemplate><fileName>Letter.docx</fileName></mainTemplate>" +
                    "<files><file><fileName>manifest.xml</fileName></file><file><fileName>Letter.docx</fileName></file></files>" +
                    "<variables>" + string.Concat(Array.ConvertAll(variables, v => "<variable><name>" + v + "</name><type>text</type></variable>")) +
                    "</variables></templateManifest>");
                // VariableManifest.json carries the title and repeats each variable with the type
                // textVarType.
                Add(za, "VariableManifest.json", "{\"title\":\"" + title + "\",\"variables\":[" +
                    string.Join(",", Array.ConvertAll(variables, v => "{\"name\":\"" + v + "\",\"type\":\"textVarType\"}")) + "]}");
                using (var ms = new MemoryStream())
                {
                    // leaveOpen is true so the memory stream outlives the inner archive; disposing
                    // that archive writes its central directory, which must happen before the
                    // bytes are copied out below.
                    using (var docx = new ZipArchive(ms, ZipArchiveMode.Create, true))
                    {
                        // Content types, the package relationship and document.xml are the three
                        // parts of the .docx.
                        Add(docx, "[Content_Types].xml", "<?xml version=\"1.0\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
                        Add(docx, "_rels/.rels", "<?xml version=\"1.0\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
                        Add(docx, "word/document.xml", "<?xml version=\"1.0\"?><w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body><w:p><w:r><w:t>" + body + "</w:t></w:r></w:p></w:body></w:document>");
                    }
                    var e = za.CreateEntry("Letter.docx");
                    // Copies the finished .docx bytes into the Letter.docx entry of the outer zip.
                    using (var s = e.Open()) s.Write(ms.ToArray(), 0, (int)ms.Length);
                }
            }
            return path;
        }

        static void Add(ZipArchive za, string name, string text)
        {
            // Each entry is written as text through a StreamWriter, which uses UTF-8 by default.
            using (var w = new StreamWriter(za.CreateEntry(name).Open())) w.Write(text);
        }

        public static string DocumentText(string docxPath)
        {
            // Returns the raw XML of the document body, tags included, so tests search it for
            // text.
            using (var za = ZipFile.OpenRead(docxPath))
            using (var r = new StreamReader(za.GetEntry("word/document.xml").Open()))
                return r.ReadToEnd();
        }

        public void Dispose()
        {
            Server.Dispose();
            // Deletion errors are ignored, for example when Root was never created because no test
            // made a folder under it.
            try { Directory.Delete(Root, true); } catch { }
        }
    }
}
