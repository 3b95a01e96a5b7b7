// Stand-in for the payment gateway server: starts GatewayServer on 127.0.0.1 until Ctrl-C or SIGTERM.
// Usage: mono PaymentGateway.exe [--port 5110] [--application-id ID]...
using System;
using System.Collections.Generic;
using System.Threading;

namespace PaymentGateway
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = 5110;
            var applications = new List<string>();
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--application-id") applications.Add(args[i + 1]);
            }
            if (applications.Count == 0) applications.Add(GatewayServer.DefaultApplicationId);

            using (var server = new GatewayServer(port, applications))
            {
                server.Start();
                Console.WriteLine("Payment gateway stand-in listening on " + server.BaseUrl + " (applications: " + string.Join(", ", applications) + ")");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
