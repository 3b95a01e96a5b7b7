// Stand-in for the mail add-in's companion program (AbacusMO.exe, part of the practice program,
// which can't be had here). It takes the add-in's actions (LINK, ATTACH, SEND id smtp,
// SI_ADD id smtp, CI_WRITE id, AI_WRITE id, TI_WRITE id), appends each call as one line to the
// record file (ABACUSMO_RECORD, else AbacusMO.log beside it), and answers as the add-in reads it:
// ABACUSMO_ANSWER_<ACTION> = "exit:N" ends with exit code N; "clip:N" puts "MO:N" on the
// clipboard and holds it until the add-in has read and cleared it. No answer set: exit code 0.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace AbacusMO
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string action = args.Length > 0 ? args[0] : "";
            string record = Environment.GetEnvironmentVariable("ABACUSMO_RECORD")
                ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AbacusMO.log");
            File.AppendAllText(record, string.Join(" ", args) + Environment.NewLine);

            string answer = Environment.GetEnvironmentVariable("ABACUSMO_ANSWER_" + action) ?? "exit:0";
            string code = answer.Substring(answer.IndexOf(':') + 1);
            if (!answer.StartsWith("clip:"))
                return int.Parse(code);

            string text = "MO:" + code;
            Clipboard.SetText(text);
            var wait = Stopwatch.StartNew();
            // The clipboard lives in this process until the add-in clears it.
            while (wait.Elapsed < TimeSpan.FromSeconds(10) && Clipboard.GetText() == text)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return 0;
        }
    }
}
