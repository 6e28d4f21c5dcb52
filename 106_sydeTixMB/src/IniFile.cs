using System;
using System.IO;

namespace sydeTix.MB
{
    /// <summary>
    /// Reads values from an INI file: "[section]" headers and "key=value" lines, names compared
    /// without case, ';' starting a comment line.
    /// </summary>
    internal class IniFile
    {
        private readonly string _path;

        public IniFile(string path)
        {
            _path = path;
        }

        /// The value of key in section, trimmed; defaultValue when either is missing.
        public string IniReadValue(string section, string key, string defaultValue)
        {
            string current = null;
            foreach (string raw in File.ReadAllLines(_path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(eq + 1).Trim();
                }
            }
            return defaultValue;
        }
    }
}
