using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using System;
using System.Dynamic;
using System.Runtime.InteropServices;
using System.Text;

namespace LorraTia.PM.StdComm
{
    internal static class ParentCommStdIO
    {
        private static bool _Initialized = false; // set false; if set true, Init() assumed successful and called

        /// <summary>
        /// Zero means Init has not succeeded and no window is brought forward.
        /// </summary>
        private static int ParentWnd = 0; // handle of the parent window, set by Initialize

        public class Result
        {
            public bool ok;
            public string ErrorMessage;
            public object data;
        }

        private static object _InitialData;
        /// <summary>
        /// gets Initial data, can be usefull only to tag a starting message
        /// calls Initialize if needed to access data. Recommend accessing in InitializeComponent
        /// </summary>
        public static object InitialData
        {
            get
            {
                // Each read retries Initialize until it succeeds, so this can block on parent I/O.
                Initialize();
                if (_Initialized)
                    return _InitialData;
                return null;
            }
        }

        /// <summary>
        /// gets Initialized flag.
        /// calls Initialize if needed.
        /// </summary>
        public static bool Initialized
        {
            get { Initialize(); return _Initialized; }
        }

        /// <summary>
        /// calls the parent's Init method
        /// </summary>
        public static void Initialize()
        {
            if (!_Initialized)
            {
                // The flag is raised before the call because CallMethodJson calls Initialize
                // again; without this, Init would recurse without end. On failure it is cleared,
                // so the next access tries Init again.
                _Initialized = true;
                try
                {
                    long childWnd = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle.ToInt64();
                    dynamic eoData = new ExpandoObject();
                    eoData.ChildWnd = childWnd;

                    dynamic resultInit = CallMethod("Init", eoData);

                    // let this throw if it is not set properly
                    ParentWnd = resultInit.ParentWnd;

                    _InitialData = resultInit.InitialData;
                }
                catch (Exception)
                {
                    _Initialized = false;
                }
            }
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// performs method with json message
        /// </summary>
        /// <typeparam name="T1">object to serialize, or use dynamic</typeparam>
        /// <typeparam name="T2">return object to deserialize back to, or use dynamic</typeparam>
        /// <param name="name"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static T2 CallMethod<T1, T2>(string name, T1 data)
        {
            T2 result = default(T2);

            string jsonIn = Newtonsoft.Json.JsonConvert.SerializeObject(data);

            string jsonResult = CallMethodJson(name, jsonIn);

            // this will work for any object type; use to return Json, and then to return dynamic object
            dynamic dynResult = JsonConvert.DeserializeObject(jsonResult);

            // A JSON "null" or empty reply leaves default(T2) rather than deserializing.
            if (dynResult != null)
                result = JsonConvert.DeserializeObject<T2>(jsonResult);

            return result;
        }

        public static dynamic CallMethod<T1>(string name, T1 data)
        {
            string jsonIn = Newtonsoft.Json.JsonConvert.SerializeObject(data);

            string jsonResult = CallMethodJson(name, jsonIn);

            // this will work for any object type; use to return Json, and then to return dynamic object
            dynamic dynResult = JsonConvert.DeserializeObject(jsonResult);

            return dynResult;
        }

        /// <summary>
        /// This overload exists so Initialize can pass an ExpandoObject; null is rejected before
        /// serializing.
        /// </summary>
        public static dynamic CallMethod(string name, ExpandoObject data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            string jsonIn = Newtonsoft.Json.JsonConvert.SerializeObject(data);

            string jsonResult = CallMethodJson(name, jsonIn);

            dynamic dynResult = JsonConvert.DeserializeObject(jsonResult);

            return dynResult;
        }

        /// <summary>
        /// performs standard io method interaction
        /// assumes Initialize was successful as needed.
        /// if Initialize was not successful, will throw error
        /// </summary>
        /// <param name="name"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string CallMethodJson(string name, string data)
        {
            Initialize();
            // Trimming comes before the lengths are taken, so the header counts match the body
            // that is sent.
            name = name.Trim();
            data = data.Trim();
            string base64 = Base64Encode(data);

            // The frame is "@#@", the name length padded to 2 digits, ":", the base64 length
            // padded to 5 digits, "$#$", then name, ":", base64 and "!#!". Example: name "Init"
            // with a 12-char payload gives "@#@04:00012$#$Init:...!#!". A name over 99 chars or a
            // payload over 99999 chars widens its field, so the fixed widths no longer hold.
            string interimData = "@#@" + name.Length.ToString().PadLeft(2, '0') + ":" + base64.Length.ToString().PadLeft(5, '0') + @"$#$" +
                name + ":" + base64 + "!#!";

            // sync: make sure I/O for both sides is initialized correactly
            var inputStream = Console.OpenStandardInput();
            var outputStream = Console.OpenStandardOutput();

            if (ParentWnd != 0)
            {
                // Only PickMatter brings the parent window forward, and only once Init has
                // supplied a nonzero ParentWnd.
                if (name == "PickMatter")
                {
                    SetForegroundWindow(new IntPtr(ParentWnd));
                }
            }

            Console.Out.WriteLine(interimData);

            String result = "";
            char[] ch = new char[100000];
            // This Peek result is discarded; c is set from the Read count on the next line.
            int c = Console.In.Peek();
            int k = Console.In.Read(ch, 0, ch.Length);
            c = k > 0 ? 1 : -1;
            // Reading continues while Peek reports more characters, so a reply is whatever the
            // parent has written by then, in chunks of up to 100000 chars. An empty first read
            // returns "".
            while (c != -1)
            {
                string s = new string(ch, 0, k);

                result += s;
                System.Diagnostics.Debug.WriteLineIf(true, "Read: " + s);

                c = Console.In.Peek();
                if (c != -1)
                {
                    ch = new char[100000];
                    k = Console.In.Read(ch, 0, ch.Length);
                }
            }
            // The reply is returned raw; it is not base64-decoded here, and callers parse it
            // directly as JSON.
            return result;
        }

        public static string Base64Encode(string plainText)
        {
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public static string Base64Decode(string base64EncodedData)
        {
            byte[] base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }
    }
}
