// Stand-in for an outside SMTP server: listens on 127.0.0.1, accepts every message (no TLS, no
// authentication offered), keeps each one in memory and, when a folder is given, writes it there as
// a .eml file. Start: mono SmtpSink.exe [port=2525] [folder=./smtp-sink]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpSink
{
    public class ReceivedMessage
    {
        public string From;
        public List<string> To = new List<string>();
        public string Data;
    }

    public class SmtpSinkServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string folder;
        private readonly List<ReceivedMessage> messages = new List<ReceivedMessage>();

        public SmtpSinkServer(int port, string folder = null)
        {
            this.folder = folder;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public int Port { get; }

        public List<ReceivedMessage> Messages
        {
            get { lock (messages) return new List<ReceivedMessage>(messages); }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                writer.WriteLine("220 localhost SMTP sink ready");
                var current = new ReceivedMessage();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                    switch (verb)
                    {
                        case "EHLO":
                            writer.WriteLine("250-localhost");
                            writer.WriteLine("250 8BITMIME");
                            break;
                        case "HELO":
                            writer.WriteLine("250 localhost");
                            break;
                        case "MAIL":
                            current = new ReceivedMessage { From = Address(line) };
                            writer.WriteLine("250 OK");
                            break;
                        case "RCPT":
                            current.To.Add(Address(line));
                            writer.WriteLine("250 OK");
                            break;
                        case "DATA":
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            current.Data = ReadData(reader);
                            Keep(current);
                            writer.WriteLine("250 OK queued");
                            break;
                        case "RSET":
                            current = new ReceivedMessage();
                            writer.WriteLine("250 OK");
                            break;
                        case "NOOP":
                            writer.WriteLine("250 OK");
                            break;
                        case "QUIT":
                            writer.WriteLine("221 Bye");
                            return;
                        default:
                            writer.WriteLine("502 Command not implemented");
                            break;
                    }
                }
            }
        }

        private static string Address(string line)
        {
            int start = line.IndexOf('<'), end = line.IndexOf('>');
            return start >= 0 && end > start ? line.Substring(start + 1, end - start - 1) : line.Substring(line.IndexOf(':') + 1).Trim();
        }

        private static string ReadData(StreamReader reader)
        {
            var data = new StringBuilder();
            string line;
            while ((line = reader.ReadLine()) != null && line != ".")
                data.Append(line.StartsWith("..") ? line.Substring(1) : line).Append("\r\n");
            return data.ToString();
        }

        private void Keep(ReceivedMessage message)
        {
            lock (messages)
            {
                messages.Add(message);
                if (folder != null)
                {
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_" + messages.Count + ".eml"), message.Data);
                }
            }
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 2525;
            string folder = args.Length > 1 ? args[1] : Path.Combine(Directory.GetCurrentDirectory(), "smtp-sink");
            using (var server = new SmtpSinkServer(port, folder))
            {
                Console.WriteLine("SMTP sink listening on 127.0.0.1:" + server.Port + ", writing to " + folder);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
