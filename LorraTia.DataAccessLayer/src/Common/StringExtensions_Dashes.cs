using LorraTia.Common;
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LorraTia.DataAccessLayer.Common
{
    /// <summary>
    /// Keyed, reversible cipher for the data-access relay (client: ExternalDALService, server: the
    /// data-access API). AddDashes encrypts and writes the bytes as dash-separated hex;
    /// RemoveDashes reverses it with the same key. Null stays null.
    /// </summary>
    public class StringExtensions_Dashes : IStringExtensions_Dashes
    {
        /// <summary>
        /// The relay key both ends add to the per-call key: setting "DALRelayKey", else the
        /// placeholder each end carries.
        /// </summary>
        public static string RelayKey(string placeholder)
        {
            return ConfigurationManager.AppSettings["DALRelayKey"] ?? placeholder;
        }

        public String AddDashes(String plainText, String key)
        {
            if (plainText == null) return null;
            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                aes.GenerateIV();
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] plain = Encoding.UTF8.GetBytes(plainText);
                        cs.Write(plain, 0, plain.Length);
                    }
                    return BitConverter.ToString(ms.ToArray());
                }
            }
        }

        public String RemoveDashes(String ciphertext, String key)
        {
            if (ciphertext == null) return null;
            string hex = ciphertext.Replace("-", "");
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);

            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform dec = aes.CreateDecryptor())
                {
                    byte[] plain = dec.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        private static byte[] DeriveKey(string key)
        {
            using (SHA256 sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
        }
    }

    /// <summary>MD5 hashes that the relay uses to check that a payload was not changed.</summary>
    public static class MD5StringExtensions
    {
        public static string CreateMD5(this string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input ?? ""));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        public static bool verifyMD5Hash(this string input, string hash)
        {
            return StringComparer.OrdinalIgnoreCase.Compare(input.CreateMD5(), hash) == 0;
        }
    }
}
