/*
 * String extensions that AES-encrypt a string's UTF-16 bytes to Base64 and back, using the
 * Aes.Create defaults of CBC mode and PKCS7 padding. Both methods read the same static key and IV,
 * so Decrypt reverses only text produced by Encryptish with those values.
 */
using System;
using System.Data;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace LorraTia.DBMigration.BL.Util
{
    public static class AESStaticCrypt
    {
        /// <summary>
        /// 32 key bytes select AES-256, and the 16-byte IV matches the AES block size.
        /// </summary>
        static byte[] key = new byte[32];
        static byte[] iv = new byte[16];

        public static string Encryptish(this string text)
        {
            var aes = Aes.Create();
            var encryptor = aes.CreateEncryptor(key, iv);
            var encoded = Encoding.Unicode.GetBytes(text);
            var encrypted = encryptor.TransformFinalBlock(encoded, 0, encoded.Length);
            return Convert.ToBase64String(encrypted);
        }

        public static string Decrypt(this string text)
        {
            var aes = Aes.Create();
            var decryptor = aes.CreateDecryptor(key, iv);
            var encoded = Convert.FromBase64String(text);
            var decrypted = decryptor.TransformFinalBlock(encoded, 0, encoded.Length);
            return Encoding.Unicode.GetString(decrypted);
        }

    }
}
