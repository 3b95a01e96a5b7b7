/*
 * Encrypts and decrypts strings with Triple DES, producing and accepting Base64 text. Both
 * directions build their cipher through NewTDESProvider from the fixed Inputkey passphrase and a
 * caller-supplied salt. A value therefore decrypts only when the same salt is passed to Decrypt
 * that was passed to Encrypt.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace LorraTia.Domain.AbacusEmail.Service
{
    public class CommonLib
    {
        internal const string Inputkey = "YOUR_INPUT_KEY";


        /// <summary>
        /// Derives the key and IV with Rfc2898DeriveBytes (PBKDF2) from Inputkey and the ASCII
        /// bytes of salt; a salt shorter than eight bytes makes that constructor throw. At the
        /// provider defaults, KeySize/8 and BlockSize/8 are 24 and 8 bytes. Both reads come in turn
        /// from the same derived stream, so the IV is the bytes that follow the key, and swapping
        /// the two reads would change both values.
        /// </summary>
        private static TripleDESCryptoServiceProvider NewTDESProvider(string salt)
        {
            if (salt == null) throw new ArgumentNullException("salt");
            byte[] saltbytes = Encoding.ASCII.GetBytes(salt);
            Rfc2898DeriveBytes derivedBytes = new Rfc2898DeriveBytes(Inputkey, saltbytes);
            TripleDESCryptoServiceProvider tdesProvider = new TripleDESCryptoServiceProvider();
            tdesProvider.Key = derivedBytes.GetBytes(tdesProvider.KeySize / 8);
            tdesProvider.IV = derivedBytes.GetBytes(tdesProvider.BlockSize / 8);
            return tdesProvider;
        }

        // Encryption
        public string Encrypt(string text, string salt)
        {
            //validate inputs
            if (string.IsNullOrEmpty(text)) throw new ArgumentNullException("text");
            TripleDESCryptoServiceProvider tdesProvider = NewTDESProvider(salt);
            var encryptor = tdesProvider.CreateEncryptor(tdesProvider.Key, tdesProvider.IV);
            MemoryStream ms = new MemoryStream();

            // The CryptoStream has to be disposed before ms is read, because disposal writes the
            // final padded block; ToArray still works on the closed MemoryStream.
            using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
            {
                using (var sw = new StreamWriter(cs))
                {
                    sw.Write(text);
                }
            }
            return Convert.ToBase64String(ms.ToArray());
        }

        // Decryption
        public string Decrypt(string encryptedText, string salt)
        {
            //validate inputs
            if (string.IsNullOrEmpty(encryptedText)) throw new ArgumentNullException("encryptedText");
            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(encryptedText);
            }
            catch (ArgumentException)
            {
                throw new Exception("The cipherText input parameter is not base64 encoded");
            }
            TripleDESCryptoServiceProvider tdesProvider = NewTDESProvider(salt);
            var decryptor = tdesProvider.CreateDecryptor(tdesProvider.Key, tdesProvider.IV);

            using (var ms = new MemoryStream(bytes))
            {
                using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                {
                    using (var sr = new StreamReader(cs))
                    {
                        // With a different salt the derived key differs, and reading normally
                        // fails on the padding check instead of returning text.
                        return sr.ReadToEnd();
                    }
                }
            }
        }
    }
}
