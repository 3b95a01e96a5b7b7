/*
 * ReadValue and WriteValue check OnWindows on every call, so the same file may be handled by
 * either path. The managed writer rewrites the whole file and keeps every other line. It updates
 * the first matching key inside the first matching section, appends a new key at the end of that
 * section, or adds both section and key at the end of the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace LorraTia.DBMigration.BL.Util
{
    /// <summary>
    /// Reads and writes INI files through the Windows profile APIs on Windows; elsewhere (Mono) the
    /// file is read and written in managed code with the same rules ("[section]" lines, then
    /// "key=value" lines; names compare without case; a missing file or key reads as "").
    /// </summary>
    public static class IniUtil
    {
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public static void WriteValue(string path, string section, string key, string value)
        {
            if (!OnWindows) { WriteManaged(path, section, key, value); return; }
            WritePrivateProfileString(section, key, value, path);
        }

        /// <summary>
        /// The Windows path reads into a 255-character buffer, so a longer value comes back cut
        /// short, and a missing key yields the "" default.
        /// </summary>
        public static string ReadValue(string path, string section, string key){
            if (!OnWindows) return ReadManaged(path, section, key);
            StringBuilder sb = new StringBuilder(255);
            _ = GetPrivateProfileString(section, key, "", sb, 255, path);
            return sb.ToString();
        }

        private static bool OnWindows => System.Environment.OSVersion.Platform == PlatformID.Win32NT;

        private static void WriteManaged(string path, string section, string key, string value)
        {
            var lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            int sectionLine = lines.FindIndex(l => IsSection(l, section));
            if (sectionLine < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                // Lines before the matched header are never searched, so a key above the first
                // section header is never updated.
                int i = sectionLine + 1;
                // A section ends at the next line starting with "[" after leading spaces, or at
                // the end of the file. The new key goes there, after the last line of [A] and
                // before [B].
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

        private static string ReadManaged(string path, string section, string key)
        {
            if (!File.Exists(path)) return "";
            bool inSection = false;
            foreach (string line in File.ReadAllLines(path, Encoding.Default))
            {
                // Every header line resets inSection, so a key is only found under a header
                // matching section, and repeated sections with that name are searched in file
                // order.
                if (line.TrimStart().StartsWith("["))
                {
                    inSection = IsSection(line, section);
                }
                else if (inSection && IsKey(line, key))
                {
                    string value = line.Substring(line.IndexOf('=') + 1).Trim();
                    // Surrounding whitespace is trimmed, and one pair of enclosing double quotes
                    // is removed, so "a b" reads as a b while a lone quote character stays as it
                    // is.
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
            // The name is the trimmed text before the first "=", so a line with no "=" or one
            // starting with it never matches.
            return eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
