/*
 * Exposes Crypt's static Encrypt and Decrypt to COM clients as instance methods. The fixed GUID
 * keeps the class identity stable for COM registration.
 */
using System.Runtime.InteropServices;
namespace LantaDor.Utils
{
    [ComVisible(true), GuidAttribute("2072c3b5-8443-42ca-9869-8dad53576e81")]
    public class CryptCOM:ICryptCOM
    {
        public string Encrypt(string plainText, string key)
        {
            return Crypt.Encrypt(plainText, key);
        }

        public string Decrypt(string cipherText, string key)
        {
            return Crypt.Decrypt(cipherText, key);
        }
    }
}
