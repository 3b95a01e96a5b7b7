/*
 * Converts text to and from hex for COM callers through the Windows-1252 code page, where each
 * character maps to one byte and so to two hex digits.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TelbeFen.Common
{
    [ComVisible(true)]
    [Guid("af1833d2-9232-451b-8e3d-14254d1da676")]
    public class ConvertToHex : IConvertToHex
    {
        public ConvertToHex() { }

        public string StrToHex(string str)
        {
            // BitConverter gives "48-69" for "Hi"; removing the dashes leaves "4869".
            return BitConverter.ToString(Encoding.GetEncoding("Windows-1252").GetBytes(str)).Replace("-", "");
        }

        public string HexToStr(string hexStr)
        {
            // Halving drops an odd trailing digit, and a pair that is not hex makes Convert.ToByte
            // throw.
            byte[] buffer = new byte[hexStr.Length / 2];
            for (int i = 0; i < buffer.Length; i++)
            {
                string hexByte = hexStr.Substring(i * 2, 2);
                buffer[i] = Convert.ToByte(hexByte, 16);
            }

            return System.Text.Encoding.GetEncoding("Windows-1252").GetString(buffer);
        }
    }
}
