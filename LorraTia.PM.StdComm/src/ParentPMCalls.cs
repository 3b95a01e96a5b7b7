/*
 * Wraps calls to a parent process made through ParentCommStdIO: typed requests become JSON, are
 * sent by method name with CallMethodJson, and the JSON reply is deserialized into typed
 * responses. The three properties instead read ParentCommStdIO.InitialData and copy named members
 * into a new object on every access. Each call has a ...Json twin that runs the typed call and
 * re-serializes its result, so callers can choose either string or object form.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace LorraTia.PM.StdComm
{
    public static class ParentPMCalls
    {
        public static bool Initialized
        {
            get
            {
                return ParentCommStdIO.Initialized;
            }
        }

        /// <summary>
        /// A fresh ZalsaLixConfig is built on each read; because temp is dynamic, member names such
        /// as ZalsaLixTempFolder are bound at run time and never checked by the compiler.
        /// </summary>
        public static ZalsaLixConfig ALConfig
        {
            get
            {
                dynamic temp = ParentCommStdIO.InitialData;
                ZalsaLixConfig data = new ZalsaLixConfig();
                data.HDTemplatesFolder = temp.ZalsaLixHDTemplatesFolder;
                data.HDInstallerFolder = temp.ZalsaLixHDInstallerFolder;
                data.TempFolder = temp.ZalsaLixTempFolder;
                data.LogsFolder = temp.ZalsaLixLogsFolder;
                return data;
            }
        }

        /// <summary>
        /// Maps the flat, matter_ prefixed members of InitialData onto uid, matter and casenum.
        /// </summary>
        public static HDIntMatter InitialMatter
        {
            get
            {
                dynamic temp = ParentCommStdIO.InitialData;
                HDIntMatter data = new HDIntMatter();
                data.uid = temp.matter_uid;
                data.matter = temp.matter_matter;
                data.casenum = temp.matter_casenum;
                return data;
            }
        }

        /// <summary>
        /// Every value is read through the nested HDInfo member of InitialData, so that member must
        /// be present for any of the seven copies to bind.
        /// </summary>
        public static HDProvisioning HDProvisionInfo
        {
            get
            {
                dynamic temp = ParentCommStdIO.InitialData;
                HDProvisioning data = new HDProvisioning();
                data.Moniker = temp.HDInfo.Moniker;
                data.InitialUserPassword = temp.HDInfo.InitialUserPassword;
                data.InitialUserEmailAddress = temp.HDInfo.InitialUserEmailAddress;
                data.ServicePrincipalName = temp.HDInfo.ServicePrincipalName;
                data.ServicePrincipalPassword = temp.HDInfo.ServicePrincipalPassword;
                data.ClientUniqueName = temp.HDInfo.ClientUniqueName;
                data.ClientLandingPage = temp.HDInfo.ClientLandingPage;
                return data;
            }

        }

        public static string GetFieldValuesJson(string Inputjson)
        {
            return JsonConvert.SerializeObject(GetFieldValues(Inputjson));
        }
        public static HDIntResponseGetFieldValues GetFieldValues(string Inputjson)
        {
            HDIntResponseGetFieldValues input = Newtonsoft.Json.JsonConvert.DeserializeObject<HDIntResponseGetFieldValues>(Inputjson);
            // Only the Name of each incoming AbacusFormGen entry is sent to the parent; if that
            // list is null, the ?. operator leaves fields null instead of throwing.
            string inputjson = JsonConvert.SerializeObject(
            new PMGetValues()
            {
                MatterId = input.MatterId,
                fields = input.AbacusFormGen?.Select(item => item.Name).ToList()
            });

            string resultjson = ParentCommStdIO.CallMethodJson("GetFieldValues", inputjson);
            PMResponse result = Newtonsoft.Json.JsonConvert.DeserializeObject<PMResponse>(resultjson);
            // Each FieldList item is read as a pair, so ["Court","Central"] becomes Name "Court"
            // and Value "Central".
            var AbacusFormGen = result.FieldList.Select(item => new NameValueTuple() { Name = item[0], Value = item[1] }).ToList();
            // MatterId, DNCFileName, method and time all come from the parent's reply, not from
            // the input JSON.
            return new HDIntResponseGetFieldValues()
            {
                ok = result.ok,
                AbacusFormGen = AbacusFormGen,
                MatterId = result.MatterId,
                DNCFileName = result.DNCFileName,
                method = result.method,
                time = result.time
            };
        }

        public static string TestJson()
        {
            return JsonConvert.SerializeObject(Test());
        }
        public static HDIntResponse Test()
        {
            // Sends an empty string as the argument and returns the reply deserialized as
            // HDIntResponse.
            string resultjson = ParentCommStdIO.CallMethodJson("Test", "");
            return Newtonsoft.Json.JsonConvert.DeserializeObject<HDIntResponse>(resultjson);
        }

        public static string ByeJson()
        {
            return JsonConvert.SerializeObject(Bye());
        }
        public static HDIntResponse Bye()
        {
            // Uses the same empty-argument call shape as Test, differing only in the method name
            // sent.
            string resultjson = ParentCommStdIO.CallMethodJson("Bye", "");
            return Newtonsoft.Json.JsonConvert.DeserializeObject<HDIntResponse>(resultjson);
        }

        public static string PickMatterJson()
        {
            return JsonConvert.SerializeObject(PickMatter());
        }
        public static HDIntResponsePickMatter PickMatter()
        {
            string resultjson = ParentCommStdIO.CallMethodJson("PickMatter", "");
            return Newtonsoft.Json.JsonConvert.DeserializeObject<HDIntResponsePickMatter>(resultjson);
        }
        public static async Task<HDIntResponsePickMatter> PickMatterAsync()
        {
            // ConfigureAwait(true) resumes on the captured synchronization context, so
            // deserialization and the caller's continuation run back on, for example, the UI
            // thread that started the call.
            string resultjson = await ParentCommStdIO.CallMethodJsonAsync("PickMatter", "").ConfigureAwait(true);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<HDIntResponsePickMatter>(resultjson);
        }

        public static string GetAvailableFieldsJson()
        {
            return JsonConvert.SerializeObject(GetAvailableFields());
        }
        public static HDIntResponseGetFieldValues GetAvailableFields()
        {
            string resultjson = ParentCommStdIO.CallMethodJson("GetAvailableFields", "");
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<PMResponse>(resultjson);
            // Uses the same pair mapping as GetFieldValues but with no request body; MatterId and
            // DNCFileName are not copied below, so they keep their default values.
            var AbacusFormGen = result.FieldList.Select(item => new NameValueTuple() { Name = item[0], Value = item[1] }).ToList();
            return new HDIntResponseGetFieldValues()
            {
                ok = result.ok,
                AbacusFormGen = AbacusFormGen,
                method = result.method,
                time = result.time
            };
        }
    }
}
