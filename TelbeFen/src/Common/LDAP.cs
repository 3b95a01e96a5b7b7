/*
 * Builds the LDAP distinguished-name root of the current Active Directory domain for COM callers,
 * turning each dot-separated part of the domain name into a DC component. If the domain cannot be
 * read, the error goes to trace output and the log file, and an empty string is returned.
 */
using System;
using System.Diagnostics;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime.InteropServices;
using System.Text;

namespace TelbeFen.Common
{
    [ComVisible(true)]
    [Guid("8aaa77ab-ce01-46eb-ab0a-f348aaa0660e")]
    [ClassInterface(ClassInterfaceType.None)]
    public class LDAP : ILDAP
    {
        public LDAP() { }

        public string GetRoot()
        {
            Domain domain = null;
            string domainName = string.Empty;
            StringBuilder returnVal = new StringBuilder(200);

            try
            {
                domain = Domain.GetCurrentDomain();
                domainName = domain.Name;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[TelbeFen] : " + ex.ToString());
                Log.RecordError(GetType().Assembly.Location, "Could not get domain info", ex.ToString());
                return "";
            }
            finally
            {
                if (domain != null)
                    domain.Dispose();
            }

            bool bFirstPart = true;
            // Example: the domain "sales.corp" splits into two parts and yields
            // "DC=sales,DC=corp"; only the first part has no leading comma.
            foreach (string name in domainName.Split('.'))
            {
                if (bFirstPart)
                {
                    returnVal.Append("DC=");
                    bFirstPart = false;
                }
                else
                    returnVal.Append(",DC=");

                returnVal.Append(name);
            }

            return returnVal.ToString();
        }
    }
}
