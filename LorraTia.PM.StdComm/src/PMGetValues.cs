/*
 * Plain data classes with public fields only, shaped for JSON payloads handled with
 * Newtonsoft.Json. HDIntResponse carries the ok, method and time fields shared by its two
 * subclasses. One subclass adds a matter object, and the other adds a matter id, a file name and
 * name/value pairs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LorraTia.PM.StdComm
{
    public class NameValueTuple
    {
        public string Name;
        public string Value;
    }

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
    };

    public class HDProvisioning
    {
        public string Moniker;
        public string ClientLandingPage;
        public string ServicePrincipalName;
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

    public class HDIntResponsePickMatter : HDIntResponse
    {
        public HDIntMatter matter;
    }

    public class HDIntResponseGetFieldValues : HDIntResponse
    {
        public string MatterId;
        public string DNCFileName;
        /// <summary>
        /// An ordered list of pairs, so a name may repeat, unlike the dictionary form in
        /// PMResponse.
        /// </summary>
        public List<NameValueTuple> AbacusFormGen;
    }

}
