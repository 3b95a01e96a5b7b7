using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LorraTia.HotDocsAdvance.Library;
using ModuleA.ZalsaLix;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ModuleA.Tests
{
    /// The module as the parent program starts it: the parent stand-in on the other end of this process's
    /// stdin/stdout (the link is set up once per process), the document-assembly stand-in on a free port,
    /// and the parent's folders under a fresh temp folder.
    public sealed class AppFixture : IDisposable
    {
        public const string Client = "lt-modulea", Principal = "navigationapp", Password = "modulea-test-pw";
        public readonly HotDocsAdvanceServer.Server Server;
        public readonly string Root;
        public readonly IStdComm StdComm = new StdCommWrapper();
        readonly Process parent;
        readonly TextReader oldIn;
        readonly TextWriter oldOut;

        public AppFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "lt_modulea_tests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Server = new HotDocsAdvanceServer.Server("http://127.0.0.1:" + port, Client, Principal, Password);
            Server.Start();

            // The matter's fields are the answers the parent gives the templates. The FORMID part
            // of DNCFileName is later replaced by the document's own name.
            var data = new JObject
            {
                ["InitialData"] = new JObject
                {
                    ["ZalsaLixHDTemplatesFolder"] = Path.Combine(Root, "templates"), ["ZalsaLixHDInstallerFolder"] = Path.Combine(Root, "installer"),
                    ["ZalsaLixTempFolder"] = Path.Combine(Root, "temp"), ["ZalsaLixLogsFolder"] = Path.Combine(Root, "logs"),
                    ["matter_uid"] = "M1", ["matter_matter"] = "Smith v Jones", ["matter_casenum"] = "CV-1",
                    ["HDInfo"] = new JObject
                    {
                        ["Moniker"] = "tenant1", ["ClientLandingPage"] = Server.BaseUrl, ["ServicePrincipalName"] = Principal,
                        ["ServicePrincipalPassword"] = Password, ["ClientUniqueName"] = Client
                    }
                },
                ["matters"] = new JArray(new JObject
                {
                    ["uid"] = "M1", ["matter"] = "Smith v Jones", ["casenum"] = "CV-1", ["DNCFileName"] = Path.Combine(Root, "out", "FORMID_Smith.docx"),
                    ["fields"] = new JObject { ["Client Name"] = "Ann Smith", ["Matter"] = "Smith v Jones", ["Attorney Name"] = "J. Law" }
                })
            };
            string dataFile = Path.Combine(Root, "parent.json");
            File.WriteAllText(dataFile, data.ToString());
            string host = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PMParentHost.exe");
            parent = Process.Start(new ProcessStartInfo("mono", "\"" + host + "\" \"" + dataFile + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            });
            // From here Console.Out writes into the host's stdin and Console.In reads its stdout.
            // The old streams are kept so Dispose can put them back.
            oldIn = Console.In;
            oldOut = Console.Out;
            Console.SetOut(parent.StandardInput);
            Console.SetIn(parent.StandardOutput);
        }

        /// Settings as InitializeAL makes them: the service from the parent's provisioning info, the folders
        /// from the parent's configuration.
        public Settings NewSettings()
        {
            // Each call gets its own Dir_Base, named by a new GUID under the working-file folder,
            // so tests sharing the fixture don't share working files.
            var p = StdComm.HDProvisionInfo;
            var s = new Settings(p.ClientLandingPage, null, p.ClientUniqueName, p.ServicePrincipalName, p.ServicePrincipalPassword);
            s.Dir_AnswerTemplates = GetALSettings.GetHDWorkspaceDirectory(StdComm);
            s.Dir_TempFiles = GetALSettings.GetALTemporaryDirectory(StdComm);
            s.Dir_Base = Path.Combine(GetALSettings.GetHDWorkingFileDirectory(StdComm), Guid.NewGuid().ToString("N"));
            return s;
        }

        public void Dispose()
        {
            // The session is closed first, while the console still reaches the parent. Any failure
            // is ignored so the rest of the teardown still runs.
            try { CloseALConnx.CloseAL(); } catch { }
            Console.SetIn(oldIn);
            Console.SetOut(oldOut);
            // Waits at most five seconds for the host to exit and then carries on either way.
            parent.WaitForExit(5000);
            Server.Dispose();
            try { Directory.Delete(Root, true); } catch { }
        }
    }

    /// <summary>
    /// xUnit builds one AppFixture for all classes in the app collection and runs those classes one
    /// after another.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
