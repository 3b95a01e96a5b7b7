// Stand-in for the parent practice-management program (a host that can't be had here). It plays
// the parent's side of 021's stdin/stdout link: reads the framed calls
// "@#@<header>$#$<name>:<base64(JSON)>!#!" and answers Init, GetFieldValues, GetAvailableFields,
// PickMatter, Test and Bye with raw JSON, from the data file it is given.
//   PMParentHost <data.json>                  serve the peer on this program's own stdin/stdout
//   PMParentHost <data.json> <child> [args]   start the child with redirected stdio and serve it
// data.json: {"InitialData":{...}, "matters":[{"uid","matter","casenum","DNCFileName","fields":{name:value}}],
//             "pick":"<uid of the matter PickMatter answers>"}
// The matter open in the parent is InitialData's matter_uid until PickMatter opens the picked one.
// Every call received is written to stderr as "call <name> <json>".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PMParentHost
{
    public static class Program
    {
        static string openMatter;

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: PMParentHost <data.json> [child [args]]");
                return 2;
            }
            JObject data = JObject.Parse(File.ReadAllText(args[0]));
            if (args.Length == 1)
            {
                Serve(data, Console.In, Console.Out);
                return 0;
            }
            var psi = new ProcessStartInfo(args[1], string.Join(" ", args.Skip(2)))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (Process child = Process.Start(psi))
            {
                Serve(data, child.StandardOutput, child.StandardInput);
                child.WaitForExit();
                return child.ExitCode;
            }
        }

        /// <summary>Answers calls read from input until Bye or the end of input.</summary>
        public static void Serve(JObject data, TextReader input, TextWriter output)
        {
            openMatter = (string)data["InitialData"]?["matter_uid"];
            string call;
            while ((call = ReadFrame(input)) != null)
            {
                int body = call.IndexOf("$#$", StringComparison.Ordinal);
                int colon = body < 0 ? -1 : call.IndexOf(':', body + 3);
                if (colon < 0)
                {
                    Console.Error.WriteLine("bad frame " + call);
                    continue;
                }
                string name = call.Substring(body + 3, colon - body - 3);
                string payload = Encoding.UTF8.GetString(Convert.FromBase64String(call.Substring(colon + 1)));
                Console.Error.WriteLine("call " + name + " " + payload);
                // A line end after each reply: the child's reader (Mono's Console.In) returns only at one.
                output.WriteLine(Answer(data, name, payload).ToString(Formatting.None));
                output.Flush();
                if (name == "Bye")
                    return;
            }
        }

        private static string ReadFrame(TextReader input)
        {
            var sb = new StringBuilder();
            int c;
            while ((c = input.Read()) != -1)
            {
                if (sb.Length == 0 && c != '@')
                    continue;   // line ends between frames
                sb.Append((char)c);
                if (sb.Length >= 3 && sb[sb.Length - 1] == '!' && sb[sb.Length - 2] == '#' && sb[sb.Length - 3] == '!')
                    return sb.ToString(0, sb.Length - 3);
            }
            return null;
        }

        private static JObject Answer(JObject data, string name, string payload)
        {
            var reply = new JObject { ["ok"] = true, ["method"] = name, ["time"] = DateTime.Now.ToString("s") };
            var matters = (data["matters"] as JArray ?? new JArray()).OfType<JObject>().ToList();
            switch (name)
            {
                case "Init":
                    reply["version"] = "2";
                    reply["ParentWnd"] = 0;
                    reply["InitialData"] = data["InitialData"];
                    break;
                case "GetFieldValues":
                    JObject request = JObject.Parse(payload);
                    // A request that names no matter is for the matter open in the parent.
                    string uid = (string)request["MatterId"] ?? openMatter;
                    JObject matter = matters.FirstOrDefault(m => (string)m["uid"] == uid);
                    reply["MatterId"] = uid;
                    if (matter == null)
                    {
                        reply["ok"] = false;
                        reply["FieldList"] = new JArray();
                        break;
                    }
                    reply["DNCFileName"] = matter["DNCFileName"];
                    // Only the asked fields the matter holds are answered.
                    var wanted = (request["fields"] as JArray)?.Select(f => (string)f) ?? Enumerable.Empty<string>();
                    var held = matter["fields"] as JObject ?? new JObject();
                    reply["FieldList"] = new JArray(wanted.Where(f => held[f] != null).Select(f => new JArray(f, (string)held[f])));
                    break;
                case "GetAvailableFields":
                    var names = matters.SelectMany(m => ((JObject)m["fields"] ?? new JObject()).Properties().Select(p => p.Name)).Distinct();
                    reply["FieldList"] = new JArray(names.Select(f => new JArray(f, "")));
                    break;
                case "PickMatter":
                    JObject picked = matters.FirstOrDefault(m => (string)m["uid"] == (string)data["pick"]) ?? matters.FirstOrDefault();
                    reply["ok"] = picked != null;
                    if (picked != null)
                    {
                        openMatter = (string)picked["uid"];
                        reply["matter"] = new JObject { ["uid"] = picked["uid"], ["matter"] = picked["matter"], ["casenum"] = picked["casenum"] };
                    }
                    break;
                case "Test":
                case "Bye":
                    break;
                default:
                    reply["ok"] = false;
                    break;
            }
            return reply;
        }
    }
}
