/*
 * COM contract for tokens. CreateToken issues one from customer and machine details, and
 * RefreshToken exchanges an existing one, both returning a string.
 */
using System;
using System.Runtime.InteropServices;

namespace LantaDor
{
    [Guid("e13faa6e-484f-42ad-adaf-d98c108cafc3")]
    [ComVisible(true)]
    public interface ISignup
    {
        [DispId(1)]
        string CreateToken(string customerID, string firmName, string machineId, string appId, string aPXURL);
        
        [DispId(2)]
        string RefreshToken(string aPXURL, string token);
    }
}
