/*
 * Converts single field values during migration by calling a component late-bound through
 * reflection. Each Run* method creates a fresh instance, calls its Validate member, then one
 * conversion member, and passes the result to CheckForReturnedError. A null or Int32 result
 * becomes an exception; an Int32 is first translated into a description on a separate instance,
 * which opens the data folder derived from DBPath. Any other result is returned as trimmed text,
 * and failures are written to Log with the field name and then rethrown unchanged.
 */
using System;
using Newtonsoft.Json;

namespace LorraTia.DBMigration.BL.Services
{
    public class AbacusCOMLib
    {
        /// <summary>
        /// ProgID resolved through COM registration by GetAbacusComType.
        /// </summary>
        private const string AbacusComDLL = "AbacusCOM.AbacusCOM.1";
        /// <summary>
        /// Receives the failure lines of every Run* method and of the error-code lookup.
        /// </summary>
        public ILog Log;

        // COM does not exist here: when the ProgID is not registered, the managed stand-in
        // (stubs/AbacusCOM) takes the COM object's place.
        private static Type GetAbacusComType()
        {
            // Type.GetTypeFromProgID returns null for an unregistered ProgID, so the ?? falls back
            // to loading the type by assembly-qualified name. Passing true makes that load throw
            // rather than return null when neither source has the type.
            Type comType = null;
            try { comType = Type.GetTypeFromProgID(AbacusComDLL); }
            catch (NotImplementedException) { } // Mono: no COM activation at all
            return comType ?? Type.GetType("AbacusCOM.AbacusCOM, AbacusCOM", true);
        }

        public AbacusCOMLib(string dbPath, string username, ILog log)
        {
            DBPath = dbPath;
            UserName = username;
            Log = log;
        }

        /// <summary>
        /// Every "abacus.add" in this path is removed to give the folder passed to OpenData and
        /// CloseData, so data\abacus.add becomes data\.
        /// </summary>
        public string DBPath { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Converts one binary field value to text through Ads2PGBin2Str on a new instance.
        /// tableAndFieldName is used only in the log line written before the exception is rethrown
        /// with throw;, which keeps its original stack trace.
        /// </summary>
        public string RunFunc(object fieldValue, string tableAndFieldName)
        {
            var mytype = GetAbacusComType();

            var instance = Activator.CreateInstance(mytype);

            var isOpen = false;
            var DataPath = DBPath;
            DataPath = DataPath.Replace("abacus.add", "");

            try
            {
                var tmp1 = ConvertBinaryData(mytype, instance, fieldValue);

                return tmp1;
            }
            catch (Exception ex)
            {
                Log.Write(
                    $"RunFunc failed. Problem with AbacusComDLL. Field: {tableAndFieldName}; Value:{fieldValue} " +
                    ex.Message);
                if (isOpen)
                {
                    CloseDB(DataPath, mytype, instance);
                }

                throw;
            }
        }

        /// <summary>
        /// Validate runs first on the same instance and its return value is discarded. Any result
        /// from Ads2PGBin2Str other than null or an Int32 is returned with trailing whitespace
        /// removed.
        /// </summary>
        public string ConvertBinaryData(Type mytype, object instance, object fieldValue)
        {
            object[] myValidateParams =
            {
                "<COM_VALIDATION_KEY>"
            };
            object[] myParams = { fieldValue };

            _ = mytype.InvokeMember("Validate",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.Public, null,
                instance, myValidateParams);
            var result = mytype.InvokeMember("Ads2PGBin2Str",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.Public, null,
                instance, myParams);
            var despec = CheckForReturnedError(result);
            if (despec != "OK")
            {
                throw new Exception("AbacusComDLL: " + despec);
            }

            return result.ToString().TrimEnd();
        }

        /// <summary>
        /// Same pattern as RunFunc, but the value goes through ALDecode and no data folder is
        /// involved.
        /// </summary>
        public string RunDecodeFunc(object fieldValue, string tableAndFieldName)
        {
            var mytype = GetAbacusComType();

            var instance = Activator.CreateInstance(mytype);

            try
            {
                var tmp1 = ALDecode(mytype, instance, fieldValue);

                return tmp1;
            }
            catch (Exception ex)
            {
                Log.Write(
                    $"RunFunc failed. Problem with AbacusComDLL. Field: {tableAndFieldName}; Value:{fieldValue} " +
                    ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Passes the value together with two fixed arguments to Decode, then checks and trims the
        /// result as ConvertBinaryData does.
        /// </summary>
        public string ALDecode(Type mytype, object instance, object fieldValue)
        {
            object[] myValidateParams =
            {
                "<COM_VALIDATION_KEY>"
            };
            object[] myParams = { fieldValue, 64, false };

            _ = mytype.InvokeMember("Validate",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.Public, null,
                instance, myValidateParams);
            var result = mytype.InvokeMember("Decode",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.Public, null,
                instance, myParams);

            var despec = CheckForReturnedError(result);
            if (despec != "OK")
            {
                throw new Exception("AbacusComDLL: " + despec);
            }

            return result.ToString().TrimEnd();
        }

        /// <summary>
        /// Takes several values for one hash conversion; unlike the single-value methods, its log
        /// line names only the field.
        /// </summary>
        public string RunLawUsersHashFunc(object[] fieldValues, string tableAndFieldName)
        {
            var mytype = GetAbacusComType();

            var instance = Activator.CreateInstance(mytype);

            try
            {
                var result = ReparseLawUsersHash(mytype, instance, fieldValues);

                return result;
            }
            catch (Exception ex)
            {
                Log.Write($"RunFunc failed. Problem with AbacusComDLL. Field: {tableAndFieldName}; " +
                          ex.Message);
                throw;
            }
        }

        /// <summary>
        /// fieldValues becomes the whole argument list, so its length and order must match the
        /// parameters of ReparseLawUsersHash, or InvokeMember throws a MissingMethodException.
        /// </summary>
        public string ReparseLawUsersHash(Type mytype, object instance, object[] fieldValues)
        {
            object[] myValidateParams =
            {
                "<COM_VALIDATION_KEY>"
            };
            var myParams = fieldValues;

            _ = mytype.InvokeMember("Validate",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.Public, null,
                instance, myValidateParams);
            var result = mytype.InvokeMember("ReparseLawUsersHash",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.Public, null,
                instance, myParams);

            var despec = CheckForReturnedError(result);
            if (despec != "OK")
            {
                throw new Exception("AbacusComDLL: " + despec);
            }

            return result.ToString().TrimEnd();
        }

        /// <summary>
        /// Same pattern as RunFunc, with StrToHex as the conversion.
        /// </summary>
        public string RunStringToHex(object fieldValue, string tableAndFieldName)
        {
            var mytype = GetAbacusComType();

            var instance = Activator.CreateInstance(mytype);

            var isOpen = false;
            var DataPath = DBPath;
            DataPath = DataPath.Replace("abacus.add", "");

            try
            {
                var tmp1 = ConvertStringToHex(mytype, instance, fieldValue);

                return tmp1;
            }
            catch (Exception ex)
            {
                Log.Write(
                    $"RunStringToHex failed. Problem with AbacusComDLL. Field: {tableAndFieldName}; Value:{fieldValue} " +
                    ex.Message);
                if (isOpen)
                {
                    CloseDB(DataPath, mytype, instance);
                }

                throw;
            }
        }

        public string ConvertStringToHex(Type mytype, object instance, object fieldValue)
        {
            object[] myValidateParams =
            {
                "<COM_VALIDATION_KEY>"
            };
            object[] myParams = { fieldValue };

            _ = mytype.InvokeMember("Validate",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.Public, null,
                instance, myValidateParams);
            var result = mytype.InvokeMember("StrToHex",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.Public, null,
                instance, myParams);
            var despec = CheckForReturnedError(result);
            if (despec != "OK")
            {
                throw new Exception("AbacusComDLL: " + despec);
            }

            return result.ToString().TrimEnd();
        }

        /// <summary>
        /// Throws when OpenData returns false, so callers only ever see true returned.
        /// </summary>
        public bool OpenDB(string dataPath, Type mytype, object instance)
        {
            object[] myParams = { dataPath };

            var result = (bool)mytype.InvokeMember("OpenData",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.Public, null,
                instance, myParams);

            if (!result)
            {
                throw new Exception("AbacusComDLL: Unable to open a DB connection from within the COM object. ");
            }

            return result;
        }

        /// <summary>
        /// The bool from CloseData is ignored, and true is returned whenever the call completes.
        /// </summary>
        public bool CloseDB(string dataPath, Type mytype, object instance)
        {
            object[] myParams = { dataPath };

            _ = (bool)mytype.InvokeMember("CloseData",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.Public, null,
                instance, myParams);

            return true;
        }

        /// <summary>
        /// Maps a component result to "OK" or an error text. null gives a fixed message, and an
        /// Int32 is treated as an error code and translated by GetErrorMessage; any other type,
        /// including a string that holds digits, counts as success.
        /// </summary>
        private string CheckForReturnedError(object text)
        {
            if (text == null)
            {
                return "No value returned. ";
            }

            if (text.GetType().FullName == "System.Int32")
            {
                _ = int.TryParse(text.ToString(), out var errNum);
                return GetErrorMessage(errNum);
            }

            return "OK";
        }

        /// <summary>
        /// Uses its own new instance: it opens the data folder, reads the description for errNum,
        /// then closes the folder. If GetErrorMsg fails after a successful open, the catch closes
        /// the folder before rethrowing; if OpenDB itself throws, nothing is closed.
        /// </summary>
        private string GetErrorMessage(int errNum)
        {
            var mytype = GetAbacusComType();
            var instance = Activator.CreateInstance(mytype);

            var isOpen = false;
            var DataPath = DBPath;
            DataPath = DataPath.Replace("abacus.add", "");


            Log.Write("AbacusComDLL: Attempting to get an error message to match error code sent by AbacusComDLL.");
            try
            {
                isOpen = OpenDB(DataPath, mytype, instance);
                var retVal = GetErrorMsg(mytype, instance, errNum);
                isOpen = CloseDB(DataPath, mytype, instance);

                return retVal;
            }
            catch (Exception ex)
            {
                Log.Write("AbacusComDLL: Error: " + ex.Message);
                if (isOpen)
                {
                    CloseDB(DataPath, mytype, instance);
                }

                throw;
            }
        }

        /// <summary>
        /// Unlike the conversion calls, no Validate call comes before GetErrorDesc, and its result
        /// is not checked for an error code.
        /// </summary>
        public string GetErrorMsg(Type mytype, object instance, int errorNum)
        {
            object[] myParams = { errorNum };

            var result = mytype.InvokeMember("GetErrorDesc",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.Public, null,
                instance, myParams);

            return result.ToString().TrimEnd();
        }

        /// <summary>
        /// Same pattern as the other Run* methods, but the log line carries neither field nor
        /// value.
        /// </summary>
        public string RunCOMVersionCheck(object fieldValue)
        {
            var mytype = GetAbacusComType();

            var instance = Activator.CreateInstance(mytype);

            try
            {
                var tmp1 = CheckAbacusComVersion(mytype, instance, fieldValue);

                return tmp1;
            }
            catch (Exception ex)
            {
                Log.Write(
                    "RunCOMVersionCheck failed. Problem with AbacusComDLL. " +
                    ex.Message);
                throw;
            }
        }

        public Version CheckAbacusComVersion2()
        {
            var path = AbacusComDLL;

            return System.Reflection.Assembly.LoadFrom(path).GetName().Version;
        }

        public string CheckAbacusComVersion(Type mytype, object instance, object fieldValue)
        {
            object[] myValidateParams =
            {
                "<COM_VALIDATION_KEY>"
            };
            object[] myParams = { fieldValue };

            _ = mytype.InvokeMember("Validate",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.Public, null,
                instance, myValidateParams);
            var result = mytype.InvokeMember("Version",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.Public, null,
                instance, myParams);

            // The Version result skips the Int32 error check and is not trimmed, unlike the
            // conversion results.
            return result.ToString();
        }
    }
}
