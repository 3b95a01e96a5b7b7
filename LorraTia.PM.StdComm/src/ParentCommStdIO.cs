/*
 * Exchanges requests with a parent process over the console. Each call serializes its argument to
 * JSON and Base64-encodes it. It frames the result with the method name and length fields, writes
 * it as one line to standard output, then blocks until reply text arrives on standard input. The
 * first call runs an Init handshake whose reply sets the parent's window handle, protocol version
 * and initial data in static fields. The stored version picks the frame layout for later calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Dynamic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LorraTia.PM.StdComm
{
    internal class PMGetValues
    {
        public string MatterId;
        public List<string> fields;
    }

    internal class PMResponse
    {
        public string MatterId;
        public string DNCFileName;
        public Dictionary<string, string> AbacusFormGen;
        public List<string[]> FieldList;
        public bool ok;
        public string method;
        public string time;
    }

    static class ParentCommStdIO
    {
        /// <summary>
        /// Filled from the Init reply, and returned by InitialData only while initialization stands
        /// as successful.
        /// </summary>
        private static object _InitialData = null;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        // user32 exists only on Windows; elsewhere there is no window to bring back.
        private static readonly bool HasUser32 = Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static object InitialData
        {
            get
            {
                // Each read retries a failed handshake, so this getter can block on console I/O.
                Initialize();
                if (_Initialized)
                {
                    return _InitialData;
                }
                else
                {
                    return null;
                }
            }
        }

        private static bool _Initialized = false;
        public static bool Initialized
        {
            get
            {
                Initialize();
                return _Initialized;
            }
        }

        public static void Initialize()
        {
            if (!_Initialized)
            {
                // Set before the Init call because CallMethod reaches CallMethodJson, which calls
                // Initialize again, and the flag stops that recursion. It is reset on any
                // exception so a later call retries.
                _Initialized = true;

                try
                {
                    var myHandle = Process.GetCurrentProcess().MainWindowHandle.ToInt64();
                    dynamic data = new ExpandoObject();
                    data.ChildWnd = myHandle;
                    data.version = MyVersion;
                    // The Init request itself goes out in the version 1 frame, because LWVersion
                    // keeps its default until this reply is read.
                    dynamic result = ParentCommStdIO.CallMethod("Init", data);
                    if (result.ContainsKey("version"))
                    {
                        LWVersion = result["version"];
                    }
                    ParentWnd = result.ParentWnd;
                    _InitialData = result.InitialData;
                }
                catch (Exception ex)
                {
                    var message = "Error: " + ex.Message + (ex.InnerException?.Message != null ? "  " + ex.InnerException?.Message : "");
                    Log.Write("error: " + message, ex);
                    _Initialized = false;
                }
            }
        }

        /// <summary>
        /// LWVersion is the parent's version and decides framing; MyVersion is what this side
        /// announces in Init.
        /// </summary>
        static string LWVersion = "1";
        static string MyVersion = "2";

        public static object CallMethod<T1>(string name, T1 data)
        {

            string dataJson = JsonConvert.SerializeObject(data);

            string result = CallMethodJson(name, dataJson);
            // Returns Newtonsoft's untyped result (a JObject for an object reply), which callers
            // read through dynamic.
            return JsonConvert.DeserializeObject(result);
        }

        public static object CallMethod(string name, ExpandoObject data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            string dataJson = JsonConvert.SerializeObject(data);

            string result = CallMethodJson(name, dataJson);
            return JsonConvert.DeserializeObject(result);
        }

        public static async Task<string> CallMethodJsonAsync(string name, string data)
        {
            return await Task.Run(() =>
            {
                return CallMethodJson(name, data);
            }).ConfigureAwait(true);
        }

        public static string CallMethodJson(string name, string data)
        {
            Initialize();
            name = name.Trim();
            data = data.Trim();

            // Example for name Init and data {}: the Base64 text is e30= (4 chars). Version 1
            // gives @#@04:00004$#$Init:e30=!#!. Version 2 first builds 04:0000004 (10 chars) and
            // prefixes that length: @#@V2:010:04:0000004$#$Init:e30=!#!.
            string encoded = Base64Encode(data);
            string message;
            
            if(LWVersion == "2")
            {
                string methodData = name.Length.ToString().PadLeft(2,'0') + ":" + encoded.Length.ToString().PadLeft(7,'0');
                message = "@#@V2:" + methodData.Length.ToString().PadLeft(3,'0') + ":"  + methodData + "$#$" + name + ":" + encoded + "!#!";
            } else
            {
                message = "@#@" + name.Length.ToString().PadLeft(2, '0') + ":" + encoded.Length.ToString().PadLeft(5, '0') + "$#$" + name + ":" + encoded + "!#!";
            }

            Console.OpenStandardInput();
            Console.OpenStandardOutput();
            TextWriter writer = Console.Out;
            TextReader reader = Console.In;
            writer.WriteLine(message);
            writer.Flush();

            // The watcher compares focus against this to tell whether the user has switched
            // windows since sending.
            IntPtr initialWindow = HasUser32 ? GetForegroundWindow() : IntPtr.Zero;


            var response = "";
            var buff = new char[100000];
            var counter = -1;

            var cts = new CancellationTokenSource();
            CancellationToken ct = cts.Token;
            var task = Task.Run(() =>
            {
                while (!ct.IsCancellationRequested)
                {
                    // For PickMatter, while focus stays where it was at send time, the parent
                    // window is raised every 100 ms until the reply comes. This is skipped off
                    // Windows or when no parent handle was received.
                    if(ParentWnd != 0 && HasUser32)
                    {
                        if( name == "PickMatter" && GetForegroundWindow() == initialWindow)
                        {
                            SetForegroundWindow((IntPtr)ParentWnd);
                        }
                    }

                    ct.WaitHandle.WaitOne(100);
                }
                // Not started with the token: a reply that comes before the watcher runs would
                // otherwise leave the task cancelled, and Wait below would throw.
            });

            var charsRead = reader.Read(buff, 0, buff.Length);
            // Stops the watcher and waits for it, so focus is not touched after the reply.
            cts.Cancel();
            try
            {
                task.Wait();
            }
            finally
            {
                cts.Dispose();
            }

            counter = charsRead > 0 ? 1 : -1;

            while (counter != -1)
            {

                string output = new string(buff, 0, charsRead);
                response += output;
                Thread.Sleep(10);
                // Keeps reading while Peek reports more input, pausing 10 ms to let the rest of a
                // long reply arrive. An empty first read yields an empty string.
                counter = reader.Peek();
                if (counter != -1)
                {
                    buff = new char[100000];
                    charsRead = reader.Read(buff, 0, buff.Length);
                }
            }
            return response;
        }

        public class Result
        {
            public bool ok;
            public string ErrorMessage;
            public Object data;
        }

        /// <summary>
        /// Encodes the UTF-8 bytes, so the frame's length fields count Base64 characters.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }


        /// <summary>
        /// Stays 0 until the Init reply sets it, and 0 turns off focus handling.
        /// </summary>
        static int ParentWnd = 0;
    }
}
