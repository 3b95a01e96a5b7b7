/*
 * Adds a string extension that returns the text's UTF-8 bytes, with no byte-order mark.
 */
using System.Text;

namespace LorraTia.DBMigration.BL.Util
{
    public static class StringHelper
    {
        public static byte[] ToUTF8ByteArray(this string str)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            return encoding.GetBytes(str);
        }
    }
}
