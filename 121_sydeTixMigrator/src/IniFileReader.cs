/*
 * Reads INI files through the Win32 profile functions in kernel32, without keeping any state.
 * ReadIniSetting looks up one key in one section, and GetPersonalWifi returns the names of all
 * sections in a file, so the two can be called in any order.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace sydeTix.Migrator
{
    /// <summary>
    /// class IniFileReader
    /// </summary>
    public static class IniFileReader
    {
        const string ReadFromPrivateStringMethod = Constants.Kernel32Dll;
        [DllImport(ReadFromPrivateStringMethod)]
        private static extern Int32 GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        [DllImport(ReadFromPrivateStringMethod)]
        private static extern Int32 GetPrivateProfileSectionNames(IntPtr lpszReturnBuffer, uint nSize, string lpFileName);

        /// <summary>
        /// Read the IniSetting from iniFile
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string ReadIniSetting(string filePath, string section, string key)
        {
            // The buffer holds 128 characters including the terminator, so a longer value comes
            // back cut to 127 characters. The empty default turns a missing key into an empty
            // string.
            StringBuilder strBuilder = new StringBuilder(128);
            GetPrivateProfileString(section, key, string.Empty, strBuilder, 128, filePath);
            return strBuilder.ToString();
        }

        /// <summary>
        /// Get the personal wifi settings
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string[] GetPersonalWifi(string filePath)
        {
            // Buffer for the list of section names, each ending in a null; it is freed on both
            // return paths.
            uint uiSize = 32767;
            IntPtr ptr = Marshal.AllocCoTaskMem((Int32)uiSize);
            int sectionRet = GetPrivateProfileSectionNames(ptr, uiSize, filePath);

            // A missing file or a file with no sections gives zero here, and the caller gets null
            // rather than an empty array.
            if (sectionRet == 0)
            {
                Marshal.FreeCoTaskMem(ptr);
                return null;
            }
            // The count leaves out the final terminator. For example, "ssid0\0ssid1\0" splits into
            // "ssid0" and "ssid1", and empty entries are dropped.
            string buffer = Marshal.PtrToStringAnsi(ptr, sectionRet);
            Marshal.FreeCoTaskMem(ptr);
            return buffer.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
