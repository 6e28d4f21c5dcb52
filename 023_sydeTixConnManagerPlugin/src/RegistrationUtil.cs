/*
 * Registers the clientx URI scheme under HKEY_CLASSES_ROOT so the shell launches epcmd.exe from
 * the application's base directory with the clicked URI. IsRegistered checks for a non-empty
 * command, and Register uses it to skip rewriting existing keys.
 */
using System;

using Microsoft.Win32;

using sydeTix.Logger;

namespace sydeTix.ConnManagerPlugin
{
    internal class RegistrationUtil
    {
        const string CustomUriScheme = "clientx";
        public const string UriSchemeCommandRegistrationKey =
            CustomUriScheme + @"\shell\open\command";

        IAppLog _log;
        internal RegistrationUtil(IAppLog log)
        {
            _log = log;
        }

        /// <summary>
        /// True only when the command key exists and its default value is a non-empty string; a
        /// missing key gives false without an exception.
        /// </summary>
        internal bool IsRegistered()
        {
            bool result = false;

            RegistryKey key = Registry.
                                ClassesRoot.
                                OpenSubKey(UriSchemeCommandRegistrationKey, false);
            try
            {
                if (key != null)
                {
                    string value = key.GetValue("") as string;
                    result = (!string.IsNullOrEmpty(value));
                }
            }
            finally
            {
                if (key != null)
                {
                    key.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the command under shell\open\command, then gives the scheme key a URL description
        /// and an empty URL Protocol value, which the Windows shell needs to treat the scheme as a
        /// protocol handler.
        /// </summary>
        internal void Register()
        {
            if (IsRegistered())
            {
                return;
            }

            RegistryKey key = Registry.ClassesRoot.CreateSubKey(CustomUriScheme);
            RegistryKey subkey = null;
            try
            {
                if (key != null)
                {
                    subkey = Registry.ClassesRoot.CreateSubKey(UriSchemeCommandRegistrationKey);
                    if (subkey != null)
                    {
                        string assemblyLocation = AppDomain.CurrentDomain.BaseDirectory;
                        // The shell replaces %1 with the full URI, so a clicked clientx link
                        // becomes the argument after sydeTix.ConnManager.Activate.
                        string command = string.Format("\"{0}epcmd.exe\" sydeTix.ConnManager.Activate \"%1\"", assemblyLocation);
                        subkey.SetValue("", command, RegistryValueKind.String);
                        key.SetValue("", string.Format("URL:{0}", CustomUriScheme));
                        key.SetValue("URL Protocol", string.Empty, RegistryValueKind.String);
                   }
                }
            }
            finally
            {
                // Both keys are closed whether or not writing succeeded.
                if (key != null)
                {
                    key.Close();
                }
                if (subkey != null)
                {
                    subkey.Close();
                }
            }
        }
    }
}
