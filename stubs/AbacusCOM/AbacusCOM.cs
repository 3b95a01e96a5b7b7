// Stand-in for the COM object "AbacusCOM.AbacusCOM.1" (a native COM server, not to be had
// here). Written from its callers: 002's StringUtils invokes, late-bound, the method named by
// setting "seasalt" to encrypt and the one named by setting "pepper" to decrypt, each with
// (text, key) where key is setting "salt". Both ends of that cipher are this project (016
// encrypts claim values, 018 and 029 decrypt them), so this stand-in only has to be reversible:
// AES-256-CBC keyed by SHA-256 of the key, a random IV in front, Base64 out.
// Settings for this stand-in: seasalt = Encrypt, pepper = Decrypt.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace AbacusCOM
{
    [ProgId("AbacusCOM.AbacusCOM.1")]
    public partial class AbacusCOM
    {
        public string Encrypt(string text, string key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = KeyFrom(key);
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(text ?? "");
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public string Decrypt(string text, string key)
        {
            byte[] data = Convert.FromBase64String(text ?? "");
            using (Aes aes = Aes.Create())
            {
                aes.Key = KeyFrom(key);
                byte[] iv = new byte[aes.BlockSize / 8];
                if (data.Length < iv.Length) throw new CryptographicException("The text is not a value this cipher made.");
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var input = new MemoryStream(data, iv.Length, data.Length - iv.Length))
                using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static byte[] KeyFrom(string key)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
            }
        }
    }
}
