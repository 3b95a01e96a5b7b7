// Stand-in for the document-assembly REST service (see Server.cs): starts the listener and waits.
// Usage: mono HotDocsAdvanceServer.exe [baseUrl] [clientName] [servicePrincipalName] [servicePrincipalPassword]
// Defaults: http://127.0.0.1:5112, and the principal from the environment variables HDA_CLIENT, HDA_SP_NAME,
// HDA_SP_PASSWORD (else "lorratia-dev", "navigationapp", "dev-password").
using System;
using System.Threading;

namespace HotDocsAdvanceServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string Arg(int i, string env, string def) => args.Length > i ? args[i] : (Environment.GetEnvironmentVariable(env) ?? def);
            var server = new Server(Arg(0, "HDA_URL", "http://127.0.0.1:5112"), Arg(1, "HDA_CLIENT", "lorratia-dev"),
                                    Arg(2, "HDA_SP_NAME", "navigationapp"), Arg(3, "HDA_SP_PASSWORD", "dev-password"));
            server.Start();
            Console.WriteLine("Document-assembly stand-in listening on " + server.BaseUrl);
            new ManualResetEvent(false).WaitOne();
        }
    }
}
