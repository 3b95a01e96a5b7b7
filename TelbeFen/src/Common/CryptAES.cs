/*
 * Encrypts strings with a password as extension methods, using AES with key and IV both derived by
 * PBKDF2 from the password and a random 32-byte salt. Encrypt returns Base64 of the salt followed
 * by the ciphertext; the IV is not stored, because Decrypt derives it again from password and
 * salt. WriteMemoryStream runs the encryption and joins the two parts, and DecryptWithAES runs the
 * reverse stream. Null or empty text returns null in both directions, while an empty key throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace TelbeFen.Common
{
    public static class CryptAES
    {
        /// <summary>
        /// Salt length, and also the key length requested in Decrypt; both directions rely on it
        /// being 32.
        /// </summary>
        private static readonly int _saltSize = 32;

        public static string Encrypt(this string plainText, string key)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return null;
            }

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }            

            // This constructor creates a random salt of the given size; the key and then the IV
            // are read from one derived stream, and Decrypt must read them in the same order to
            // get the same pair.
            using (var deriveBytes = new Rfc2898DeriveBytes(key, _saltSize))
            {
                var saltBytes = deriveBytes.Salt;
                var keyBytes = deriveBytes.GetBytes(32);
                var ivBytes = deriveBytes.GetBytes(16);

                using (var aesManaged = new AesManaged())
                {
                    aesManaged.KeySize = 32 * 8;

                    using (var encryptor = aesManaged.CreateEncryptor(keyBytes, ivBytes))
                    {
                        MemoryStream memoryStream = null;
                        CryptoStream cryptoStream = null;

                        // Example: "hi" is 2 UTF-8 bytes, padded to one 16-byte block, so 32 + 16
                        // = 48 bytes become 64 Base64 characters.
                        return WriteMemoryStream(plainText, ref saltBytes, encryptor, ref memoryStream, ref cryptoStream);
                    }
                }
            }
        }

        public static string Decrypt(this string ciphertext, string key)
        {
            if (string.IsNullOrEmpty(ciphertext))
            {
                return null;
            }

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(ciphertext);
            var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(_saltSize).ToArray();
            // ivStringBytes receives every byte after the salt, that is the ciphertext handed to
            // DecryptWithAES.
            var ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(_saltSize).Take(cipherTextBytesWithSaltAndIv.Length - _saltSize).ToArray();

            // With no iteration count this uses the same default as Encrypt's constructor, so the
            // same salt and password yield the same key and IV.
            using (var deriveBytes = new Rfc2898DeriveBytes(key, saltStringBytes))
            {
                var keyBytes = deriveBytes.GetBytes(_saltSize);
                var ivBytes = deriveBytes.GetBytes(16);

                return DecryptWithAES(ivStringBytes, keyBytes, ivBytes);
            }
        }

        private static string WriteMemoryStream(string plainText, ref byte[] saltBytes, ICryptoTransform encryptor, ref MemoryStream memoryStream, ref CryptoStream cryptoStream)
        {
            try
            {
                memoryStream = new MemoryStream();
                try
                {
                    cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
                    using (var streamWriter = new StreamWriter(cryptoStream))
                    {
                        streamWriter.Write(plainText);
                    }
                }
                finally
                {
                    cryptoStream?.Dispose();
                }

                // Disposing the writer flushed the final block and closed the crypto stream and,
                // through it, the memory stream; ToArray still works on a closed MemoryStream.
                var cipherTextBytes = memoryStream.ToArray();
                Array.Resize(ref saltBytes, saltBytes.Length + cipherTextBytes.Length);
                // The ciphertext goes in at offset 32, right after the salt, which assumes the
                // salt is exactly _saltSize bytes long.
                Array.Copy(cipherTextBytes, 0, saltBytes, _saltSize, cipherTextBytes.Length);

                return Convert.ToBase64String(saltBytes);
            }
            finally
            {
                memoryStream?.Dispose();
            }
        }

        private static string DecryptWithAES(byte[] ciphertextBytes, byte[] keyBytes, byte[] ivBytes)
        {
            using (var aesManaged = new AesManaged())
            {
                using (var decryptor = aesManaged.CreateDecryptor(keyBytes, ivBytes))
                {
                    MemoryStream memoryStream = null;
                    try
                    {
                        memoryStream = new MemoryStream(ciphertextBytes);
                        using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                        using (var streamReader = new StreamReader(cryptoStream))
                        {
                            // StreamReader decodes as UTF-8 by default, matching the StreamWriter
                            // default used when encrypting.
                            return streamReader.ReadToEnd();
                        }
                    }
                    finally
                    {
                        if (memoryStream != null)
                        {
                            memoryStream.Dispose();
                            memoryStream = null;
                        }
                    }
                }
            }
        }
    }
}
