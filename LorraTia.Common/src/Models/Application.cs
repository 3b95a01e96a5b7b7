/*
 * Resolves a client identifier to an application name and id. Each nested static class holds one
 * Name and ClientId pair. GetApplication compares the incoming id against those pairs in a fixed
 * order and copies the first match into a new Application. When nothing matches, it copies the
 * Unknown pair instead. ApplicationSecurity extends the same pair with a nullable access flag.
 */
namespace LorraTia.Common.Models
{
    public class Application
    {
        public string Name { get; set; }
        public string ClientId { get; set; }
    }

    /// <summary>
    /// HasAccess is nullable, so it carries three states: unset (null), true or false.
    /// </summary>
    public class ApplicationSecurity : Application
    {
        public bool? HasAccess { get; set; }
    }

    public static class App
    {
        /// <summary>
        /// Returns a new object each call and never null; the pair's values are copied into it, so
        /// editing the result leaves the static fields unchanged.
        /// </summary>
        public static Models.Application GetApplication(string clientId)
        {
            Models.Application app = new Models.Application();

            // String equality here is ordinal and case-sensitive, and checks run top to bottom
            // with the first match winning: "mobileclient" yields Name "Mobile", while
            // "MobileClient", or a null id with the initial values, matches nothing and reaches
            // the Unknown branch.
            if (clientId == App.OA.ClientId)
            {
                app.Name = App.OA.Name;
                app.ClientId = App.OA.ClientId;
            }
            else if (clientId == App.CP.ClientId)
            {
                app.Name = App.CP.Name;
                app.ClientId = App.CP.ClientId;
            }
            else if (clientId == App.M.ClientId)
            {
                app.Name = App.M.Name;
                app.ClientId = App.M.ClientId;
            }
            else if (clientId == App.AL.ClientId)
            {
                app.Name = App.AL.Name;
                app.ClientId = App.AL.ClientId;
            }
            else if (clientId == App.PS.ClientId)
            {
                app.Name = App.PS.Name;
                app.ClientId = App.PS.ClientId;
            }
            else if (clientId == App.SELRATEC.ClientId)
            {
                app.Name = App.SELRATEC.Name;
                app.ClientId = App.SELRATEC.ClientId;
            }
            else if (clientId == App.JALNOBEX.ClientId)
            {
                 app.Name = App.JALNOBEX.Name;
                app.ClientId = App.JALNOBEX.ClientId;
            }
            else if(clientId == App.CSTS.ClientId)
            {
                app.Name = App.CSTS.Name;
                app.ClientId = App.CSTS.ClientId;
            }
            else if (clientId == App.LOPI.ClientId)
            {
                app.Name = App.LOPI.Name;
                app.ClientId = App.LOPI.ClientId;
            }
            else if (clientId == App.OL.ClientId)
            {
                app.Name = App.OL.Name;
                app.ClientId = App.OL.ClientId;
            }
            else
            {
                // An unmatched id is not echoed back; the result carries Name "Unknown" and
                // ClientId "??", the same code LogInitialsTypes.Unknown uses.
                app.Name = App.Unknown.Name;
                app.ClientId = App.Unknown.ClientId;
            }
            
            return app;
        }

        /// <summary>
        /// These are plain static fields, not constants, and GetApplication reads them on every
        /// call, so assigning any of them changes later lookups.
        /// </summary>
        public static class OA
        {
            public static string Name = "OAuth";
            public static string ClientId = "oauth";
        }
        public static class CP
        {
            public static string Name = "Client Portal";
            public static string ClientId = "angularwebapiclient";
        }
        public static class M
        {
            public static string Name = "Mobile";
            public static string ClientId = "mobileclient";
        }
        public static class AL
        {
            public static string Name = "ZalsaLix";
            public static string ClientId = "zalsalixapiclient";
        }
        public static class PS
        {
            public static string Name = "Professional Services";
            public static string ClientId = "professionalservicesapiclient";
        }
        public static class SELRATEC
        {
            public static string Name = "Office of the Attorney General";
            public static string ClientId = "officeoftheattorneygeneralapiclient";
        }
        public static class JALNOBEX
        {
            public static string Name = "Department of Consumer and Regulatory Affairs";
            public static string ClientId = "departmentofconsumerandregulatoryaffairsapiclient";
        }
        public static class CSTS
        {
            public static string Name = "Case Status";
            public static string ClientId = "casestatusapiclient";
        }
        public static class LOPI
        {
            public static string Name = "Local On-Prem Install";
            public static string ClientId = "localonpreminstallotxapiclient";
        }
        public static class OL
        {
            public static string Name = "AL Outlook Add-in";
            public static string ClientId = "oladdin";
        }
        public static class Unknown
        {
            public static string Name = "Unknown";
            public static string ClientId = "??";
        }

    }
}
