using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LorraTia.HotDocsAdvance.Library.Util
{
    /// <summary>
    /// AES behind IEnc, for the Keys.txt licence store: the key string is hashed (SHA-256) to the AES key,
    /// a fresh IV is put in front of the cipher text, and the whole is base64 (no ':' so the store's
    /// "KeyName:value" lines stay whole).
    /// </summary>
    public class EncAES : IEnc
    {
        public string AddEnc(string plainText, string key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(plainText ?? "");
                        cs.Write(bytes, 0, bytes.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public string RemoveEnc(string ciphertext, string key)
        {
            var all = Convert.FromBase64String(ciphertext.Trim());
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(all, iv, iv.Length);
                aes.IV = iv;
                using (var ms = new MemoryStream(all, iv.Length, all.Length - iv.Length))
                using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var sr = new StreamReader(cs, Encoding.UTF8))
                    return sr.ReadToEnd();
            }
        }

        private static byte[] DeriveKey(string key)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
        }
    }
}
