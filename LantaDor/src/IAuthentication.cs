/*
 * Token COM interface. RefreshToken needs only apxUrl and an existing token, while CreateToken
 * takes customer, firm, machine and app identifiers.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor
{
    [ComVisible(true)]
    [Guid("3707f54d-9cb8-4101-8c57-1d88cc041a3d"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAuthentication
    {
        [DispId(1)]
        bool CreateToken(string apxUrl, string customerID, string firmName, string machineId, string appId, ref string responseOut);
        [DispId(2)]
        bool RefreshToken(string apxUrl, string token, ref string responseOut);
    }
}
