using System;
using System.Runtime.InteropServices;
using System.Text;

namespace sydeTix.MB
{
    /// <summary>
    /// Reads values from an INI file through the Windows profile functions (kernel32).
    /// </summary>
    internal class IniFile
    {
        private readonly string _path;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public IniFile(string path)
        {
            _path = path;
        }

        /// The value of key in section; defaultValue when either is missing.
        public string IniReadValue(string section, string key, string defaultValue)
        {
            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString(section, key, defaultValue, temp, temp.Capacity, _path);
            return temp.ToString();
        }
    }
}
