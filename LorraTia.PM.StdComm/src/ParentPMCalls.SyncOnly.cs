/*
 * Wraps ParentCommStdIO in typed static calls: property getters read the initial data supplied
 * through ParentCommStdIO, and the methods send a named method with a JSON payload through
 * CallMethodJson. Each method deserializes the JSON reply into a response type, and its Json twin
 * serializes that object back to a string. The getters build a new object on every access instead
 * of caching one. GetFieldValues and GetAvailableFields convert between the parent's FieldList
 * pair arrays and NameValueTuple lists.
 */
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using LorraTia.PM.StdComm;

namespace LorraTia.PM.StdComm
{
    public static class ParentPMCalls
    {
        public static bool Initialized { get  { return ParentCommStdIO.Initialized; } }

        public static LorraTia.PM.StdComm.ZalsaLixConfig ALConfig
        {
            get
            {
                // InitialData is read through dynamic, so these member names are bound only at run
                // time and the compiler cannot catch a renamed key.
                dynamic d = LorraTia.PM.StdComm.ParentCommStdIO.InitialData;
                return new LorraTia.PM.StdComm.ZalsaLixConfig()
                {
                    HDTemplatesFolder = d.ZalsaLixHDTemplatesFolder,
                    HDInstallerFolder = d.ZalsaLixHDInstallerFolder,
                    TempFolder = d.ZalsaLixTempFolder,
                    LogsFolder = d.ZalsaLixLogsFolder
                };
            }
        }
        public static LorraTia.PM.StdComm.HDIntMatter InitialMatter
        {
            get
            {
                dynamic d = LorraTia.PM.StdComm.ParentCommStdIO.InitialData;
                return new LorraTia.PM.StdComm.HDIntMatter()
                {
                    uid = d.matter_uid,
                    matter = d.matter_matter,
                    casenum = d.matter_casenum
                };
            }
        }
        /// <summary>
        /// Unlike the other getters, this one reads from the nested HDInfo member, copying the
        /// service principal and initial user credentials into a new HDProvisioning each time.
        /// </summary>
        public static LorraTia.PM.StdComm.HDProvisioning HDProvisionInfo
        {
            get
            {
                dynamic d = LorraTia.PM.StdComm.ParentCommStdIO.InitialData;
                return new LorraTia.PM.StdComm.HDProvisioning()
                {
                    Moniker = d.HDInfo.Moniker,
                    ClientLandingPage = d.HDInfo.ClientLandingPage,
                    ServicePrincipalName = d.HDInfo.ServicePrincipalName,
                    ServicePrincipalPassword = d.HDInfo.ServicePrincipalPassword,
                    InitialUserEmailAddress = d.HDInfo.InitialUserEmailAddress,
                    InitialUserPassword = d.HDInfo.InitialUserPassword,
                    ClientUniqueName = d.HDInfo.ClientUniqueName
                };
            }
        }

        /// <summary>
        /// Same result as GetFieldValues, serialized back to JSON for callers that work with
        /// strings.
        /// </summary>
        public static string GetFieldValuesJson(string Inputjson)
        {
            var r = GetFieldValues(Inputjson);
            var res = JsonConvert.SerializeObject(r);
            return res;
        }
        public static HDIntResponseGetFieldValues GetFieldValues(string Inputjson)
        {
            HDIntResponseGetFieldValues IResponseGetFieldValues = JsonConvert.DeserializeObject<HDIntResponseGetFieldValues>(Inputjson);
            // The null-conditional means a request with no AbacusFormGen sends fields as null, not
            // as an empty list.
            List<string> fields = IResponseGetFieldValues.AbacusFormGen?.Select(item => item.Name).ToList();
            // Only the MatterId and the field names from the request are forwarded to the parent;
            // any values in the request are not sent.
            var pmgetvalues = new PMGetValues() { MatterId = IResponseGetFieldValues.MatterId, fields = fields };
            string PMgetvaluesjson = JsonConvert.SerializeObject(pmgetvalues);
            // The request JSON variable is reused to hold the parent's reply.
            PMgetvaluesjson = LorraTia.PM.StdComm.ParentCommStdIO.CallMethodJson("GetFieldValues", PMgetvaluesjson);
            var PMResponse = JsonConvert.DeserializeObject<PMResponse>(PMgetvaluesjson);
            // Each FieldList entry is read as a pair, with index 0 as the name and index 1 as the
            // value, so ["CaseType","Civil"] becomes Name CaseType, Value Civil. There is no
            // null-conditional here, unlike the field list above.
            List<NameValueTuple> PMAbacusFormGen = PMResponse.FieldList.Select(item => new NameValueTuple() { Name = item[0], Value = item[1] }).ToList();
            // A new response is built from the parent's reply, so MatterId comes from the reply,
            // not from the request.
            var Result = new HDIntResponseGetFieldValues() { ok = PMResponse.ok, AbacusFormGen = PMAbacusFormGen, MatterId = PMResponse.MatterId, DNCFileName = PMResponse.DNCFileName, method = PMResponse.method, time = PMResponse.time };

            return Result;
        }

        public static string TestJson()
        {
            var r = Test();
            var res = JsonConvert.SerializeObject(r);
            return res;
        }
        public static HDIntResponse Test()
        {
            // Test, Bye and PickMatter send an empty string as the payload.
            var res0 = LorraTia.PM.StdComm.ParentCommStdIO.CallMethodJson("Test", "");
            var IRes = JsonConvert.DeserializeObject<HDIntResponse>(res0);
            return IRes;
        }

        public static string ByeJson()
        {
            var r = Bye();
            var res = JsonConvert.SerializeObject(r);
            return res;
        }
        public static HDIntResponse Bye()
        {
            var res0 = LorraTia.PM.StdComm.ParentCommStdIO.CallMethodJson("Bye", "");
            var IRes = JsonConvert.DeserializeObject<HDIntResponse>(res0);
            return IRes;
        }

        public static string PickMatterJson()
        {
            var r = PickMatter();
            var res = JsonConvert.SerializeObject(r);
            return res;
        }
        public static HDIntResponsePickMatter PickMatter()
        {
            var res0 = LorraTia.PM.StdComm.ParentCommStdIO.CallMethodJson("PickMatter", "");
            var IRes = JsonConvert.DeserializeObject<HDIntResponsePickMatter>(res0);
            return IRes;
        }
    
        public static string GetAvailableFieldsJson()
        {
            var r = GetAvailableFields();
            var res = JsonConvert.SerializeObject(r);
            return res;
        }
        /// <summary>
        /// The reply's FieldList is mapped into the same response shape as GetFieldValues, but
        /// MatterId and DNCFileName are left unset.
        /// </summary>
        public static HDIntResponseGetFieldValues GetAvailableFields()
        {
            var res0 = LorraTia.PM.StdComm.ParentCommStdIO.CallMethodJson("GetAvailableFields", "");
            var PMResponse = JsonConvert.DeserializeObject<PMResponse>(res0);
            List<NameValueTuple> PMAbacusFormGen = PMResponse.FieldList.Select(item => new NameValueTuple() { Name = item[0], Value = item[1] }).ToList();
            var Result = new HDIntResponseGetFieldValues() { ok = PMResponse.ok, AbacusFormGen = PMAbacusFormGen, method = PMResponse.method, time = PMResponse.time };
            return Result;
        }
    }
}
