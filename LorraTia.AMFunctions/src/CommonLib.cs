/*
 * Turns text into Base64 TripleDES ciphertext and back, deriving the key and IV from the fixed
 * Inputkey plus a caller salt. Encrypt and Decrypt each build a fresh provider through
 * NewTDESProvider, so a round trip needs the same salt on both sides.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Net.Mail;
using System.Security.Cryptography;

namespace LorraTia.AMFunctions
{
    public class CommonLib
    {
        internal const string Inputkey = "<ENCRYPTION-KEY>";

        //Encrypt & decrypt credentials

        private static TripleDESCryptoServiceProvider NewTDESProvider(string salt)
        {
            if (salt == null)
                throw new ArgumentNullException("salt");

            // Rfc2898DeriveBytes throws if the salt is under 8 bytes. ASCII maps every non-ASCII
            // character to '?', so salts that differ only in such characters derive the same key.
            byte[] saltBytes = System.Text.Encoding.ASCII.GetBytes(salt);

            // Create the KeyDerivationFunction
            Rfc2898DeriveBytes rdbKey = new Rfc2898DeriveBytes(Inputkey, saltBytes);
            TripleDESCryptoServiceProvider tdesProvider = new TripleDESCryptoServiceProvider();

            // Key and IV are read in order from one derived stream: 24 bytes for the default
            // 192-bit key, then 8 for the 64-bit block. Reordering these lines changes both and
            // breaks decryption of stored data.
            tdesProvider.Key = rdbKey.GetBytes(tdesProvider.KeySize / 8);
            tdesProvider.IV = rdbKey.GetBytes(tdesProvider.BlockSize / 8);

            return tdesProvider;
        }

        public string Encrypt(string text, string salt)
        {
            if (string.IsNullOrEmpty(text))
                throw new ArgumentNullException("text");

            var tdesAlgorithm = NewTDESProvider(salt);

            ICryptoTransform encryptor = tdesAlgorithm.CreateEncryptor(tdesAlgorithm.Key, tdesAlgorithm.IV);
            MemoryStream msEncrypt = new MemoryStream();

            using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
            {
                using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                {
                    swEncrypt.Write(text);
                }
            }

            // ToArray comes after the using blocks because disposing the CryptoStream writes the
            // final padded block. With 8-byte PKCS7 blocks, 5 ASCII characters give 8 bytes, which
            // is 12 Base64 characters.
            return Convert.ToBase64String(msEncrypt.ToArray());
        }

        public string Decrypt(string encryptedText, string salt)
        {
            if (string.IsNullOrEmpty(encryptedText))
                throw new ArgumentNullException("encryptedText");

            byte[] src;

            try
            {
                // Parse Base 64 String
                src = Convert.FromBase64String(encryptedText);
            }
            catch (ArgumentException)
            {
                throw new Exception("The cipherText input parameter is not base64 encoded");
            }

            var tdesAlgorithm = NewTDESProvider(salt);

            ICryptoTransform decryptor = tdesAlgorithm.CreateDecryptor(tdesAlgorithm.Key, tdesAlgorithm.IV);

            string text;

            using (MemoryStream msDecrypt = new MemoryStream(src))
            {
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader swDecrypt = new StreamReader(csDecrypt))
                    {
                        // A wrong salt or altered ciphertext usually fails the padding check here
                        // with a CryptographicException; otherwise it yields garbled text.
                        text = swDecrypt.ReadToEnd();
                    }
                }
            }

            return text;

        }
    }
}
