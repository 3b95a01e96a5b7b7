/*
 * Dual COM interface with one token call that returns a bool and passes text back through
 * responseOut.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor.APXN
{
    [ComVisible(true)]
    [Guid("523dce29-0ec5-4c6c-9ea7-d5ec9eaa48b9"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAuthenticate
    {
        [DispId(1)]
        bool GetToken(string apxUrl, string applicationId, ref string responseOut);
    }

}
