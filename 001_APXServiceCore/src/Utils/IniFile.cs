using System.Runtime.InteropServices;
using System.Text;

namespace APX_Service.Core.Utils
{
    /// <summary>
    /// Reads and writes INI files through the Windows profile APIs, so this only works on Windows.
    /// </summary>
    public static class IniFile
    {
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(
            string section,
            string key,
            string val,
            string filePath
        );
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        private static extern int GetPrivateProfileString(
            string section,
            string key,
            string def,
            StringBuilder retVal,
            int size,
            string filePath
        );
        public static void WriteValue(string path, string section, string key, string value)
        {
            // The return value is ignored, so a failed write goes unnoticed.
            WritePrivateProfileString(section, key, value, path);
        }

        /// <summary>
        /// Values longer than 254 characters are cut short, because the buffer holds 255 characters
        /// including the terminator. A missing key or file reads as an empty string, never null.
        /// </summary>
        public static string ReadValue(string path, string section, string key)
        {
            StringBuilder sb = new StringBuilder(255);
            GetPrivateProfileString(section, key, "", sb, 255, path);
            return sb.ToString();
        }

    }
}
