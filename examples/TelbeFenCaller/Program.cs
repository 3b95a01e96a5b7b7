// Example caller of TelbeFen through its COM interfaces (IALCrypt, IStmpHelper), as the program
// that loads the library would: a BCrypt hash checked, a text round trip through the AES cipher, and
// a mail sent to the SMTP stand-in, started first (stubs/SmtpSink).
//   TelbeFenCaller [smtp host=127.0.0.1] [smtp port=2525]
using System;
using TelbeFen.Common;

namespace TelbeFenCaller
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : "127.0.0.1";
            int port = args.Length > 1 ? int.Parse(args[1]) : 2525;

            IALCrypt crypt = new ALCrypt();
            string hash = crypt.GetHash("s3cret", 10);
            Console.WriteLine("BCrypt hash: " + hash);
            Console.WriteLine("verify s3cret: " + crypt.Verify("s3cret", hash) + ", verify wrong: " + crypt.Verify("wrong", hash));

            string cipher = crypt.EncryptString("Settlement draft for M-1001", "example key");
            Console.WriteLine("AES cipher text: " + cipher);
            Console.WriteLine("decrypted: " + crypt.DecryptString(cipher, "example key"));

            IStmpHelper smtp = new SmtpHelper();
            string response = "";
            bool sent = smtp.Initialize(host, port, "", "", false, ref response)
                && smtp.SendEmail("ann@firm.example", "Demo", "demo@firm.example", "TelbeFen example", "Sent through SmtpHelper.", false, ref response);
            Console.WriteLine("mail sent: " + sent + " (" + response + ")");
            return sent ? 0 : 1;
        }
    }
}
