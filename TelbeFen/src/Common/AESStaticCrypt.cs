/*
 * Encrypts and decrypts strings with AES under one key and IV held in static fields, as extension
 * methods. Text becomes UTF-16 bytes, then ciphertext, then Base64, and Decryptish runs the same
 * steps in reverse. Because key and IV never change, equal inputs always give equal output.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TelbeFen.Common
{
    public static class AESStaticCrypt
    {
        // placeholder: supply the real 32-byte key
        private static byte[] key = new byte[32];
        // placeholder: supply the real 16-byte IV
        private static byte[] iv = new byte[16];

        public static string Encryptish(this string text)
        {
            Aes aes = Aes.Create();

            ICryptoTransform encryptor = aes.CreateEncryptor(key, iv);
            // Encoding.Unicode is UTF-16, so "ab" becomes 4 bytes, which pad to one 16-byte block
            // and give 24 Base64 characters.
            byte[] encrypted = Encoding.Unicode.GetBytes(text);
            byte[] r = encryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);

            return Convert.ToBase64String(r);
        }

        public static string Decryptish(this string text)
        {
            Aes aes = Aes.Create();

            ICryptoTransform decryptor = aes.CreateDecryptor(key, iv);

            byte[] txt = Convert.FromBase64String(text);
            byte[] r = decryptor.TransformFinalBlock(txt, 0, txt.Length);

            return Encoding.Unicode.GetString(r);
        }
    }
}
