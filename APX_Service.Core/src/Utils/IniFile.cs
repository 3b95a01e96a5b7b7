/*
 * Offers one read and one write call for INI settings, choosing on each call between the kernel32
 * profile functions and a managed line-by-line parser by whether the platform is Win32NT. On both
 * paths a read of a missing file, section or key returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace APX_Service.Core.Utils
{
    /// <summary>
    /// Reads and writes INI files through the Windows profile APIs on Windows; elsewhere (Mono) the
    /// file is read and written in managed code with the same rules.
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
            if (!OnWindows) { WriteManaged(path, section, key, value); return; }
            // The native result is discarded, so a failed write is not reported to the caller.
            WritePrivateProfileString(section, key, value, path);
        }

        public static string ReadValue(string path, string section, string key)
        {
            if (!OnWindows) return ReadManaged(path, section, key);
            // A 255-character buffer leaves at most 254 characters plus the terminator;
            // ReadManaged truncates to 254 to return the same text.
            StringBuilder sb = new StringBuilder(255);
            GetPrivateProfileString(section, key, "", sb, 255, path);
            return sb.ToString();
        }

        /// <summary>
        /// Any other platform value, such as Unix, takes the managed path.
        /// </summary>
        private static bool OnWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        private static string ReadManaged(string path, string section, string key)
        {
            if (!File.Exists(path)) return "";
            var inSection = false;
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                // A header switches inSection: "[ Main ]" trims to Main, matched without regard to
                // case, and the next header for another section turns it off.
                if (line.StartsWith("["))
                {
                    inSection = line.TrimEnd(']').Substring(1).Trim().Equals(section, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                var eq = line.IndexOf('=');
                // eq > 0 skips lines with no '=' or an empty key; the first match in the section
                // is returned.
                if (inSection && eq > 0 && line.Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    var value = line.Substring(eq + 1).Trim();
                    return value.Length > 254 ? value.Substring(0, 254) : value;
                }
            }
            return "";
        }

        private static void WriteManaged(string path, string section, string key, string value)
        {
            // The whole file is read into a list, edited and rewritten; a missing file starts as
            // an empty list and is created.
            var lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            // end starts at the line count, so a matching last section runs to the end of the
            // file.
            int sectionAt = -1, end = lines.Count;
            for (var i = 0; i < lines.Count; i++)
            {
                var line = lines[i].Trim();
                if (!line.StartsWith("[")) continue;
                // Once the section is found, the next header marks its end: headers at 0 and 4
                // with the match at 0 give end 4.
                if (sectionAt >= 0) { end = i; break; }
                if (line.TrimEnd(']').Substring(1).Trim().Equals(section, StringComparison.OrdinalIgnoreCase)) sectionAt = i;
            }
            if (sectionAt < 0)
            {
                // A missing section is appended at the end of the file with the one key.
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                var at = -1;
                for (var i = sectionAt + 1; i < end && at < 0; i++)
                {
                    var eq = lines[i].IndexOf('=');
                    if (eq > 0 && lines[i].Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase)) at = i;
                }
                // An existing key line is replaced with the caller's spelling; a new key goes at
                // end, after any blank lines that close the section.
                if (at >= 0) lines[at] = key + "=" + value; else lines.Insert(end, key + "=" + value);
            }
            File.WriteAllLines(path, lines);
        }

    }
}
