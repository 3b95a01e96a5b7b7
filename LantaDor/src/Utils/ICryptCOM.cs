/*
 * Dual COM interface pairing Encrypt and Decrypt. Each takes a text string and a key string and
 * returns a string.
 */
using System.Runtime.InteropServices;

namespace LantaDor.Utils
{
    [ComVisible(true)]
    [Guid("64248adc-6b5f-4e30-a235-df85497b7f28"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ICryptCOM
    {
        [DispId(1)]
        string Encrypt(string plainText, string key);
        [DispId(2)]
        string Decrypt(string cipherText, string key);
    }
}
