/*
 * Reads and updates values in an INI-style text file at a fixed path, scanning the whole file on
 * every call. Read returns the first key match in the named section. Write either rewrites the
 * matching line in place or adds the key at the end of its section, creating the section at the
 * file's end if needed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LorraTia.Domain.Setting.Service
{
    /// <summary>
    /// An INI file read and written by section and key (names match ignoring case): "[Section]"
    /// lines open a section, "key=value" lines give its values; a missing key reads as "".
    /// </summary>
    public class IniFile
    {
        private readonly string path;

        public IniFile(string iniPath)
        {
            path = iniPath;
        }

        public string Read(string key, string section)
        {
            string current = null;
            // The file is read again on each call, and a missing file throws from
            // File.ReadAllLines.
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                // Lines before the first section header have no section and are never matched.
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2).Trim();
                else if (current != null && string.Equals(current, section, StringComparison.OrdinalIgnoreCase))
                {
                    int eq = line.IndexOf('=');
                    // When eq > 0, lines with no '=' and lines that start with '=' are skipped.
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(eq + 1).Trim();
                }
            }
            return "";
        }

        public void Write(string key, string value, string section)
        {
            // A missing file starts as empty and is created by the write.
            var lines = new List<string>(File.Exists(path) ? File.ReadAllLines(path) : new string[0]);
            int sectionAt = -1, end = lines.Count;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // The next header ends the section, so a new key lands at the end of its own
                    // section. For "[A]", "x=1", "[B]", writing y in A gives end 2 and "y=..."
                    // goes before "[B]".
                    if (sectionAt >= 0) { end = i; break; }
                    if (string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                        sectionAt = i;
                }
                else if (sectionAt >= 0)
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        // The whole line is replaced, so its spacing and the key's original case
                        // are lost.
                        lines[i] = key + "=" + value;
                        File.WriteAllLines(path, lines);
                        return;
                    }
                }
            }
            if (sectionAt < 0)
            {
                lines.Add("[" + section + "]");
                end = lines.Count;
            }
            lines.Insert(end, key + "=" + value);
            File.WriteAllLines(path, lines);
        }
    }
}
