/*
 * Static helpers for reading phonebook lines and locating folders: token counting and comment
 * detection for the list loaders, the executing assembly's folder, and two registry lookups under
 * the client configuration key. The lookups return an empty string when a key or value is missing
 * or reading fails.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using sydeTix.Constants;
using sydeTix.Logger;

namespace sydeTix.DialPhonebook
{
    class Util
    {
        static readonly IAppLog _log = new AppLog("", true);

        public static int GetTokenCount(string token, char cDelim)
        {
            // The count includes empty fields, e.g. "a,,b" gives 3 and an empty line gives 1.
            string[] tokenBuffer = token.Split(cDelim);
            return tokenBuffer.Length;
        }

        public static bool IsCommentLine(string buffer)
        {
            // A line whose first character is '#', a space or ';' is a comment; an empty line is
            // not, and a leading tab does not count.
            if (buffer.StartsWith("#") ||
                buffer.StartsWith(" ") ||
                buffer.StartsWith(";"))
            {
                return true;
            }
            return false;
        }

        public static string GetInstancePath()
        {
            // Takes the file path of the assembly's first module and returns its folder.
            string path = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            return System.IO.Path.GetDirectoryName(path);
        }

        public static string GetActiveProfilePath()
        {
            string regValue = "Path";
            string pathName = string.Empty;

            try
            {
                RegistryKey programFilesKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientConfigRegistryPath);
                if (programFilesKey != null)
                {
                    // The "Active" value names a profile subkey under the same key, and that
                    // subkey's "Path" value is returned.
                    object value = programFilesKey.GetValue("Active");
                    if (value != null)
                    {
                        // A value that is not a string makes the cast throw; the catch logs it,
                        // and the method returns the still-empty path.
                        string ProfileID = (string)value;
                        string ProfileKey = Consts.LocalMachine_MobilityClientConfigRegistryPath + "\\" + ProfileID;
                        RegistryKey ProfileSubKey = Registry.LocalMachine.OpenSubKey(ProfileKey); 
                        if (ProfileSubKey != null)
                        {
                            object pValue = ProfileSubKey.GetValue(regValue);
                            if (pValue != null)
                            {
                                pathName = (string)pValue;
                            }
                            else
                            {
                                pathName = string.Empty;
                            }
                            ProfileSubKey.Close();
                        }
                    }
                    programFilesKey.Close();
                }
            }
            catch (Exception exp)
            {
                _log.Error(exp);
            }
            return pathName;
        }

        public static string GetActiveDialPath()
        {
            string regValue = "ActiveDialPath";
            string pathName = string.Empty;

            try
            {
                RegistryKey programFilesKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientConfigRegistryPath);
                if (programFilesKey != null)
                {
                    object value = programFilesKey.GetValue(regValue);
                    if (value != null)
                    {
                        // The same cast rule applies: a non-string value is logged and an empty
                        // string is returned.
                        pathName = (string)value;
                    }
                    programFilesKey.Close();
                }
            }
            catch (Exception exec)
            {
                _log.Error(exec);
            }
            return pathName;
        }

    }
}
