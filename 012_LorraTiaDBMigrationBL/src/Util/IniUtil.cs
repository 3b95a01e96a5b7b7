using System.Runtime.InteropServices;
using System.Text;

namespace LorraTia.DBMigration.BL.Util
{
    public static class IniUtil
    {
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public static void WriteValue(string path, string section, string key, string value)
        {
            WritePrivateProfileString(section, key, value, path);
        }

        public static string ReadValue(string path, string section, string key){
            StringBuilder sb = new StringBuilder(255);
            _ = GetPrivateProfileString(section, key, "", sb, 255, path);
            return sb.ToString();
        }
    }
}
