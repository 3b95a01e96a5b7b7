/*
 * Gives COM callers one object for bcrypt hashing and checking of passwords, fixed-key string
 * encryption through AESStaticCrypt, and password-keyed encryption through CryptAES. Each method
 * only forwards its arguments, so output formats and failures are those of the code it calls.
 */
using BCrypt.Net;
using System.Runtime.InteropServices;

namespace TelbeFen.Common
{
    [ComVisible(true)]
    [Guid("7cf56b7e-37af-4268-8147-64864dba8131")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ALCrypt : IALCrypt
    {
        public ALCrypt()
        {

        }

        public string GetHash(string input, int workFactor)
        {
            // The work factor is bcrypt's log2 cost, so raising it by one doubles hashing time;
            // the generated salt is stored inside the returned hash, which Verify reads back.
            return BCrypt.Net.BCrypt.HashPassword(input, workFactor);
        }

        public bool Verify(string input, string hash)
        {
            return BCrypt.Net.BCrypt.Verify(input, hash);
        }

        public string Encrypt(string text)
        {
            return AESStaticCrypt.Encryptish(text);
        }

        public string Decrypt(string text)
        {
            return AESStaticCrypt.Decryptish(text);
        }
        
        public string EncryptString(string text, string key)
        {
            return CryptAES.Encrypt(text, key);
        }

        public string DecryptString(string text, string key)
        {
            return CryptAES.Decrypt(text, key);
        }
    }
}
