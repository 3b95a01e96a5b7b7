/*
 * Registration COM interface. SaveRegistration takes firm and contact details as separate strings,
 * plus an int userCount and a countryCode string, while Accounts needs only apxUrl and a token.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor
{
    [ComVisible(true)]
    [Guid("4568bd7f-4fc3-49bc-9955-d383d083de6f"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IRegistration
    {
        [DispId(1)]
        bool SaveRegistration(string apxUrl, string token, string firstName, string lastName, string firmAddress1, string firmAddress2, string city, string state, string zip, string phone, string fax,
            string ein, string legalName, int userCount, string countryCode, ref string responseOut);

        [DispId(2)]
        bool Accounts(string apxUrl, string token, ref string responseOut);
    }
}
