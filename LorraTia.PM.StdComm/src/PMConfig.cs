/*
 * Field-only data types for request and response payloads: a request naming a matter and the
 * fields wanted, responses that report an ok flag, method name and time, folder settings, and
 * provisioning details. HDIntResponse is the shared base, and its subclasses add either a picked
 * matter or named field values.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LorraTia.PM.StdComm
{
    internal class PMGetValues
    {
        public string MatterId;

        /// <summary>
        /// Names of the fields to fetch for the matter in MatterId.
        /// </summary>
        public List<string> fields;
    }

    internal class PMResponse
    {
        public string MatterId;
        public string DNCFileName;
        /// <summary>
        /// Keyed by name, so each name can appear only once.
        /// </summary>
        public Dictionary<string, string> AbacusFormGen;
        public List<string[]> FieldList;

        public bool ok;
        public string method;
        public string time;
    }

    public class NameValueTuple
    {
        public string Name;
        public string Value;
    }

    /// <summary>
    /// represents PM, many items not used in the form, but lots of useful info
    /// </summary>
    public class ZalsaLixConfig
    {
        public string HDTemplatesFolder;
        public string HDInstallerFolder;

        public string TempFolder;
        public string LogsFolder;
    }

    public class HDIntMatter
    {
        public string uid;
        public string matter;
        public string casenum;
    }

    public class HDProvisioning
    {
        public string Moniker;
        public string ClientLandingPage;
        public string ServicePrincipalName; // app id in O365
        public string ServicePrincipalPassword;
        public string InitialUserEmailAddress;
        public string InitialUserPassword;
        public string ClientUniqueName;
    }

    public class HDIntResponse
    {
        public bool ok;
        public string method;
        public string time;
    }

    /// <summary>
    /// Inherits ok, method and time, and adds the picked matter.
    /// </summary>
    public class HDIntResponsePickMatter : HDIntResponse
    {
        public HDIntMatter matter;
    }

    public class HDIntResponseGetFieldValues : HDIntResponse
    {
        public string MatterId;
        public string DNCFileName;
        /// <summary>
        /// Unlike the dictionary in PMResponse, this list keeps order and can hold the same Name
        /// more than once.
        /// </summary>
        public List<NameValueTuple> AbacusFormGen;
    }
}
