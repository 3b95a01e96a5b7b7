/*
 * Builds and reads compact tokens that pack several strings into one. CreateQuickToken joins the
 * items, each followed by the separator, and encrypts the result through HBCrypt with the "salt"
 * setting and code page 1252. It then Base64-encodes the cipher text in URL-safe form without
 * padding. ReadQuickToken undoes these steps in reverse with the same salt and code page, so both
 * sides must share those settings.
 */
using LorraTia.Common.Interfaces;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LorraTia.Common
{
    public class TokenQuick
    {
        public string CreateQuickToken(string[] items, DateTime expiry, string separator)
        {
            string _concatenatedValue = "";
            char[] charsToTrim = { '=' };

            // Concatenate Into a SINGLE string
            foreach (string item in items)
            {
                // Every item, the last one included, is followed by the separator, so ["a", "b"]
                // with "|" becomes "a|b|".
                _concatenatedValue += item + separator;
            }

            string toEncrypt = _concatenatedValue;
            string salt = store.GetSetting("salt");
            int passedFromRightCode = 1252; // ANSII ASCII
            

            string encryptedReturnCipherText = HBCrypt.HB_Crypt(toEncrypt, salt, passedFromRightCode);
            // Padding '=' is stripped and '+' and '/' become '-' and '_', the URL-safe Base64
            // alphabet.
            string encodedFiltered = Base64Encode(encryptedReturnCipherText).TrimEnd(charsToTrim)
                                                                            .Replace('+', '-')
                                                                            .Replace('/', '_');

            return encodedFiltered;
        }

        public QuickTokenResult ReadQuickToken(string quickToken, char separator, out string[] items)
        {
            QuickTokenResult result = new QuickTokenResult();
            items = null;

            string salt = store.GetSetting("salt");
            int passedFromRightCode = 1252; // ANSII ASCII

            string base64Decoded, base64Encoded = quickToken.Replace('_', '/').Replace('-', '+');

            // Padding is restored from the length: a remainder of 2 needs "==", 3 needs "=" and 0
            // needs none. A remainder of 1 cannot come from Base64, so Convert.FromBase64String
            // throws FormatException.
            switch (quickToken.Length % 4) 
            {
                case 2: base64Encoded += "=="; break; //Two pad chars
                case 3: base64Encoded += "=";  break; //One pad char
            }

            base64Decoded = Base64Decode(base64Encoded);

            quickToken = HBCrypt.HB_Decrypt(base64Decoded, salt, passedFromRightCode).TrimEnd();

            // The trailing separator written by CreateQuickToken leaves an empty last element, so
            // "a|b|" splits into "a", "b" and "".
            string[] split = quickToken.Split(separator);
            items = split.ToArray();

            // Decode or decrypt failures surface as exceptions, so a returned result always
            // reports Success.
            result.Success = true;
            result.Message = "Success!";

            return result;
        }

        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
        
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }
       
        public static string ToHexString(string str)
        {
            StringBuilder sb = new StringBuilder();

            // Encoding.Unicode is UTF-16 little-endian with two bytes per character, so "A"
            // becomes "4100".
            byte[] bytes = Encoding.Unicode.GetBytes(str);
            foreach (var t in bytes)
            {
                sb.Append(t.ToString("X2"));
            }

            return sb.ToString();
        }
        
        public static string FromHexString(string hexString)
        {
            // Each pair of hex digits becomes one byte; with an odd length the integer division
            // drops the final digit, and "4100" decodes back to "A".
            var bytes = new byte[hexString.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }

            return Encoding.Unicode.GetString(bytes);
        }

        /// <summary>
        /// Resolved once per TokenQuick instance and read for the salt on every create and read
        /// call.
        /// </summary>
        AppSettingsStore store = AppSettingsStore.Instance;



        public class QuickTokenResult 
        {
            public bool Success { get; set; }
            public string Message { get; set; }
        }
        #region Date Comparison Helper
        private enum DateComparisonResult
        {
            Earlier = -1,
            TheSame = 0,
            Later = 1
        }
        #endregion

    }

   
}
