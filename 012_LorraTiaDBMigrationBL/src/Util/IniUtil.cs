using System;
using System.IO;
using System.Text;

namespace LorraTia.DBMigration.BL.Util
{
    /// <summary>
    /// Reads and writes INI files ("[section]" lines, then "key=value" lines; names compare without
    /// case, as the Windows profile calls do). A missing file or key reads as "".
    /// </summary>
    public static class IniUtil
    {
        public static void WriteValue(string path, string section, string key, string value)
        {
            var lines = File.Exists(path) ? new System.Collections.Generic.List<string>(File.ReadAllLines(path)) : new System.Collections.Generic.List<string>();
            int sectionLine = lines.FindIndex(l => IsSection(l, section));
            if (sectionLine < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                int i = sectionLine + 1;
                for (; i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
                {
                    if (IsKey(lines[i], key))
                    {
                        lines[i] = key + "=" + value;
                        File.WriteAllLines(path, lines);
                        return;
                    }
                }
                lines.Insert(i, key + "=" + value);
            }
            File.WriteAllLines(path, lines);
        }

        public static string ReadValue(string path, string section, string key){
            if (!File.Exists(path)) return "";
            bool inSection = false;
            foreach (string line in File.ReadAllLines(path, Encoding.Default))
            {
                if (line.TrimStart().StartsWith("["))
                {
                    inSection = IsSection(line, section);
                }
                else if (inSection && IsKey(line, key))
                {
                    string value = line.Substring(line.IndexOf('=') + 1).Trim();
                    return value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"' ? value.Substring(1, value.Length - 2) : value;
                }
            }
            return "";
        }

        private static bool IsSection(string line, string section)
        {
            return string.Equals(line.Trim().TrimStart('[').TrimEnd(']').Trim(), section, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsKey(string line, string key)
        {
            int eq = line.IndexOf('=');
            return eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
