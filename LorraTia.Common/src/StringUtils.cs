/*
 * Wraps calls into an external COM component, plus a few string and reflection helpers. Each
 * RemoveBlankSpaces and AddBlankSpaces variant resolves the component type and creates a new
 * instance per call. It then invokes a method, chosen by a name read from settings, with the word
 * and a salt, and trims trailing whitespace from the returned string. The variants differ in where
 * the salt comes from and whether a "NoLorraTiaDLL" debug code short-circuits the call.
 * RandomString draws characters from a cryptographic generator, and the GetCurrentMethod pair
 * report a caller's name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Data.SqlClient;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;

using LorraTia.Common.Models;

namespace LorraTia.Common
{
    public class StringUtils
    {
        public static string RemoveBlankSpaces(string word)
        {
            Logger logger = Logger.Instance;
            AppSettingsStore settings = AppSettingsStore.Instance;

            // This check runs before the component's type is resolved or its settings read, so
            // with "NoLorraTiaDLL" present the component need not be installed at all.
            string debugcodes = settings.GetSetting("debugcodes");
            if (debugcodes.Contains("NoLorraTiaDLL")) {
                logger.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.INFO,
                    message = "LorraTiaDLL disabled. Unable to decrypt. ",
                    username = "String Utils"
                });
                // This literal comes back in place of a result, so callers that must detect the
                // disabled case have to compare against it.
                return "LorraTiaDLL disabled";
            }

            logger.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.INFO,
                message = "Attempting to unenc with AbacusComDLL."
            });

            string salt = settings.GetSetting("salt");
            // This setting holds the name of the method to invoke on the component, not a value
            // passed to it.
            string decryptMethod = settings.GetSetting("pepper");

            var objType = GetAbacusComType();
            object abacusCom = Activator.CreateInstance(objType);
            var args = new object[] { word, salt };
            // InvokeMember binds to a public instance method of that name taking the two strings.
            // A missing method raises MissingMethodException, and exceptions thrown inside the
            // component arrive wrapped in TargetInvocationException.
            var ret_word = (string)objType.InvokeMember(decryptMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, abacusCom, args);
            ret_word = ret_word.TrimEnd();
            return ret_word;
        }

        public static string AddBlankSpaces(string word)
        {
            Logger logger = Logger.Instance;
            AppSettingsStore settings = AppSettingsStore.Instance;

            string debugcodes = settings.GetSetting("debugcodes");
            if (debugcodes.Contains("NoLorraTiaDLL")) {
                logger.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.INFO,
                    message = "LorraTiaDLL disabled. Unable to encrypt. ",
                    username = "String Utils"
                });
                return "LorraTiaDLL disabled";
            }

            logger.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.INFO,
                message = "Attempting to enc with AbacusComDLL."
            });
            

            string salt = settings.GetSetting("salt");
            // Uses the same salt setting as RemoveBlankSpaces but calls the method named by
            // "seasalt" rather than "pepper".
            string encryptMethod = settings.GetSetting("seasalt");

            var objType = GetAbacusComType();
            object abacusCom = Activator.CreateInstance(objType);
            var args = new object[] { word, salt };
            var ret_word = (string)objType.InvokeMember(encryptMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, abacusCom, args);
            ret_word = ret_word.TrimEnd();
            return ret_word;
        }

        public static string RemoveBlankSpaces2(string word)
        {
            // Unlike RemoveBlankSpaces, this variant never checks the debug codes, so it always
            // resolves and calls the component.
            Logger logger = Logger.Instance;
            logger.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.INFO,
                message = "Attempting to unenc with AbacusComDLL."
            });
            AppSettingsStore settings = AppSettingsStore.Instance;

            // The salt is a fixed literal here instead of the "salt" setting.
            string salt = "SALT_PLACEHOLDER";
            string decryptMethod = settings.GetSetting("pepper");

            Type objType = GetAbacusComType();
            object abacusCom = Activator.CreateInstance(objType);
            object[] args = new object[] { word, salt };
            string ret_word = (string)objType.InvokeMember(decryptMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, abacusCom, args);
            ret_word = ret_word.TrimEnd();
            return ret_word;
        }

        public static string RemoveBlankSpaces3(string word)
        {
            Logger logger = Logger.Instance;
            logger.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.INFO,
                message = "Attempting to unenc with AbacusComDLL."
            });
            AppSettingsStore settings = AppSettingsStore.Instance;

            string salt = ""; // New Unencrypt Call
            string decryptMethod = settings.GetSetting("pepper");

            Type objType = GetAbacusComType();
            object abacusCom = Activator.CreateInstance(objType);
            object[] args = new object[] { word, salt };
            string ret_word = (string)objType.InvokeMember(decryptMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, abacusCom, args);
            ret_word = ret_word.TrimEnd();
            return ret_word;
        }

        public static string AddBlankSpaces2(string word)
        {
            Logger logger = Logger.Instance;
            AppSettingsStore settings = AppSettingsStore.Instance;

            string debugcodes = settings.GetSetting("debugcodes");
            if (debugcodes.Contains("NoLorraTiaDLL")) {
                logger.Log(new LogValue()
                {
                    logLevelOfMsg = LogLevel.INFO,
                    message = "LorraTiaDLL disabled. Unable to decrypt. ",
                    username = "String Utils"
                });
                return "LorraTiaDLL disabled";
            }

            logger.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.INFO,
                message = "Attempting to enc with AbacusComDLL."
            });

            // The salt is read under a different settings key from the one AddBlankSpaces uses.
            string salt = settings.GetSetting("SALT_PLACEHOLDER");

            string encryptMethod = settings.GetSetting("seasalt");

            Type objType = GetAbacusComType();
            object abacusCom = Activator.CreateInstance(objType);
            object[] args = new object[] { word, salt };
            string ret_word = (string)objType.InvokeMember(encryptMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, abacusCom, args);
            ret_word = ret_word.TrimEnd();
            return ret_word;
        }

        public static string AddBlankSpaces3(string word)
        {
            Logger logger = Logger.Instance;
            logger.Log(new LogValue()
            {
                logLevelOfMsg = LogLevel.INFO,
                message = "Attempting to enc with AbacusComDLL."
            });
            AppSettingsStore settings = AppSettingsStore.Instance;

            // The salt key differs again from both other Add variants, and like AddBlankSpaces3's
            // Remove counterparts this variant skips the debug-code check.
            string salt = settings.GetSetting(""); // New Encrypt Call

            string encryptMethod = settings.GetSetting("seasalt");

            Type objType = GetAbacusComType();
            object abacusCom = Activator.CreateInstance(objType);
            object[] args = new object[] { word, salt };
            string ret_word = (string)objType.InvokeMember(encryptMethod, BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, abacusCom, args);
            ret_word = ret_word.TrimEnd();
            return ret_word;
        }
        
        /// <summary>
        /// One generator is shared by every RandomString call for the life of the process.
        /// </summary>
        private static RandomNumberGenerator random = RandomNumberGenerator.Create();

        /// <summary>
        /// Return random string to set as password.
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string RandomString(int length)
        {
            // The alphabet has 36 characters, A to Z then 0 to 9. A length of 0 gives an empty
            // string, and a negative length makes Enumerable.Repeat throw
            // ArgumentOutOfRangeException.
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            // The alphabet is repeated once per output character and each copy picks its own
            // random index, so characters are drawn independently and may repeat.
            return new string(Enumerable.Repeat(chars, length)
              .Select(s => s[NextIndex(s.Length)]).ToArray());
        }

        private static int NextIndex(int max)
        {
            var buffer = new byte[4];
            random.GetBytes(buffer);
            // Four random bytes become an unsigned integer reduced modulo max; for example 100 %
            // 36 = 28, which picks '2' from the alphabet above.
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)max);
        }

        public static string SubstringAfter(string s, string after)
        {
            // Only after's length matters, not its content: ("id:42", "id:") gives "42", and an
            // after longer than s throws ArgumentOutOfRangeException.
            return s.Substring(after.Length);
        }

        /// <summary>
        /// NoInlining keeps this method in its own stack frame, so frame 0 is GetCurrentMethod
        /// itself and frame 1 is its caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetCurrentMethod()
        {
            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(1);

            // Returns the bare method name without type or parameters; a StringUtils instance is
            // needed because the method is not static.
            return sf.GetMethod().Name;
        }

        //NEW VERSION FROM Microsoft call GetCurrentMethod() from ASYNC method:
        //that returns the caller rather than returning the async method itself.
        //The CallerMemberNameAttribute belongs in the System.Runtime.CompilerServices namespace.
        public string GetCurrentMethodForAsync([System.Runtime.CompilerServices.CallerMemberName] string callerName = "")
        {
            // The compiler supplies callerName at the call site when the argument is omitted, so
            // no stack walk happens; an explicit argument is returned unchanged.
            return callerName;
        }

        /// <summary>
        /// ProgID that GetAbacusComType looks up on every call made by the Add and Remove variants.
        /// </summary>
        const string AbacusComDLL = "AbacusCOM.AbacusCOM.1";

        // COM does not exist here: when the ProgID is not registered, the managed stand-in
        // (stubs/AbacusCOM) takes the COM object's place.
        private static Type GetAbacusComType()
        {
            Type comType = null;
            // Type.GetTypeFromProgID returns null rather than throwing when the ProgID is not
            // registered, which lets the ?? below take over.
            try { comType = Type.GetTypeFromProgID(AbacusComDLL); }
            catch (NotImplementedException) { } // Mono: no COM activation at all
            // Type.GetType with throwOnError true throws instead of returning null, so this method
            // never returns null and a missing component fails here, before
            // Activator.CreateInstance.
            return comType ?? Type.GetType("AbacusCOM.AbacusCOM, AbacusCOM", true);
        }


    }
}
