/*
 * Looks up one value in an INI-style text file, reading the whole file again on every call.
 */
using System;
using System.IO;

namespace SoltaNex
{
    public class IniFile
    {
        public string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        // The value of Key in [Section], trimmed; "" where the file, the section or the key is missing.
        public string IniReadValue(string Section, string Key)
        {
            if (!File.Exists(path))
                return "";
            // Null until the first [header], so keys above any header match only a null Section.
            string section = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                // Names compare ignoring case, lines starting with ; are skipped and the first
                // match wins; "a=b=c" gives "b=c".
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith(";") && line.Contains("=")
                    && string.Equals(section, Section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), Key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return "";
        }
    }
}
