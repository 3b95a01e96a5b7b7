/*
 * Turns a prefix, a login and an encrypted salt into an encoded password string. pwdConv takes the
 * text after the last underscore of login and decrypts salt with DES through RemoveBlankSpaces. It
 * passes prefix, that result and the number cp to HBCrypt.HB_Decrypt, then appends the trimmed,
 * upper-cased login tail. Scrambler AES-encrypts the combined text and returns it as Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace TeltaLix
{
    public static class StringExtensions
    {
        // Placeholder key material; supply the deployment's values.
        private static byte[] key = new byte[8] { 1, 2, 3, 4, 5, 6, 7, 8 };
        private static byte[] iv = new byte[8] { 1, 2, 3, 4, 5, 6, 7, 8 };
        /// <summary>
        /// key2's 32 bytes select AES-256, and iv2 matches AES's 16-byte block; key and iv above
        /// are the 8 bytes DES requires.
        /// </summary>
        private static byte[] key2 = new byte[32] { 1, 2, 3, 4, 5, 6, 7, 8,
                                                   9, 10, 11, 12, 13, 14, 15, 16,
                                                   17, 18, 19, 20, 21, 22, 23, 24,
                                                   25, 26, 27, 28, 29, 30, 31, 32 };
        private static byte[] iv2 = new byte[16] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };

        public static string pwdConv(this string prefix, string login, string salt)
        {
            // A login with no underscore yields the whole login as cut. For "dom_user", cut is
            // "user", which is appended as "USER"; a null login throws.
            string[] arr = login.Split('_');
            string cut = arr[arr.Length - 1];

            int cp = 1252; //Used in HB_Decrypt
            string st1 = salt.RemoveBlankSpaces();
            string st2 = LorraTia.Common.HBCrypt.HB_Decrypt(prefix, st1, cp);
            string pwdrc = st2.Trim() + cut.Trim().ToUpper();
            string st3 = pwdrc.Scrambler();

            return st3;
        }

        /// <summary>
        /// Despite its name, decodes text from Base64 and decrypts it with DES using key and iv, in
        /// the default CBC mode with PKCS7 padding. The plaintext is read as UTF-16
        /// (Encoding.Unicode). Invalid Base64 throws FormatException, and a failed padding check
        /// throws CryptographicException.
        /// </summary>
        public static string RemoveBlankSpaces(this string text)
        {
            var csp = System.Security.Cryptography.DES.Create();
            var cd = csp.CreateDecryptor(key, iv);
            byte[] inputBuffer = Convert.FromBase64String(text);
            byte[] outputBuffer = cd.TransformFinalBlock(inputBuffer, 0, inputBuffer.Length);

            return Encoding.Unicode.GetString(outputBuffer);
        }

        /// <summary>
        /// AES-encrypts the UTF-16 bytes of text with key2 and iv2, in the default CBC mode with
        /// PKCS7 padding, and returns Base64. Because key and IV are fixed, the same input always
        /// gives the same output.
        /// </summary>
        public static string Scrambler(this string text)
        {
            var csp = System.Security.Cryptography.Aes.Create();
            var ce = csp.CreateEncryptor(key2, iv2);
            byte[] inputBuffer = Encoding.Unicode.GetBytes(text);
            byte[] outputBuffer = ce.TransformFinalBlock(inputBuffer, 0, inputBuffer.Length);

            return Convert.ToBase64String(outputBuffer);
        }


    }
}
