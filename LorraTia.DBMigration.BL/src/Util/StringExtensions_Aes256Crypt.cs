/*
 * Encrypts and decrypts text with AES, using a key made by hashing the key text with SHA-256. The
 * random IV is written in front of the ciphertext, and the whole is Base64-encoded. Decrypt takes
 * the IV back from the first block, so each Encrypt call gives different output for the same
 * input, yet all of it decrypts with the same key text. The Encode/Decode pair adds a Base64 layer
 * around the plain text, so a value must be read back by the partner of the method that wrote it.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LorraTia.DBMigration.BL.Util
{
    /// <summary>
    /// The cipher of the values in DBMigration-BL.json and of Masters/NewDatabaseScript: AES-256-CBC
    /// keyed by SHA-256 of the key text, a random IV in front, Base64 out. DecryptAndDecode also
    /// Base64-decodes the decrypted text (values stored that way are encoded before encryption).
    /// A missing value (null) decrypts to null.
    /// </summary>
    public class StringExtensions_Aes256Crypt
    {
        public string Encrypt(string plainText, string key)
        {
            if (plainText == null) return null;
            using (Aes aes = Aes.Create())
            {
                // SHA-256 always yields 32 bytes, so the key is a 256-bit AES key whatever the
                // length of the key text, including empty or null text.
                aes.Key = KeyFrom(key);
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    // The IV goes first and unencrypted; for AES it is 16 bytes. Decrypt reads
                    // exactly that many bytes back.
                    output.Write(aes.IV, 0, aes.IV.Length);
                    // The CryptoStream must be disposed before output.ToArray, so that the final
                    // padded block is written into output.
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(plainText);
                        crypto.Write(plain, 0, plain.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public string EncodeAndEncrypt(string plainText, string key)
        {
            // Example: "abc" becomes "YWJj" before it is encrypted, so plain Decrypt would return
            // "YWJj" and only DecryptAndDecode gives back "abc".
            return plainText == null ? null : Encrypt(Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText)), key);
        }

        public string Decrypt(string cipherText, string key)
        {
            if (cipherText == null) return null;
            // Trim ignores spaces or line breaks around a stored value. Text that is not Base64
            // throws FormatException here.
            byte[] data = Convert.FromBase64String(cipherText.Trim());
            using (Aes aes = Aes.Create())
            {
                aes.Key = KeyFrom(key);
                byte[] iv = new byte[aes.BlockSize / 8];
                // Data shorter than one block cannot even hold the IV. A wrong key is not detected
                // here; it only shows when the decryptor runs.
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

        public string DecryptAndDecode(string cipherText, string key)
        {
            string decrypted = Decrypt(cipherText, key);
            return decrypted == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(decrypted));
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
