/*
 * Reads and writes values under HKEY_LOCAL_MACHINE for the active profile and the activation
 * state, and builds the shared global profile folder path. The active profile path takes two
 * registry steps. An "Active" value under the config key gives a profile id, and that id names a
 * subkey whose "Path" value is the folder. When that lookup gives nothing, GetActiveProfilePath
 * asks an external command through EPCmdProxy for the value. The registry helpers catch their
 * errors and return an empty string, zero or false, so callers cannot tell a missing value from a
 * failed read.
 */
using System;
using System.IO;
using Microsoft.Win32;
using sydeTix.EPcmdHelper;
using sydeTix.Constants;


namespace sydeTix.galroLor
{
    /// <summary>
    /// ActivePath:  Content all the functions involved in access the current 
    /// profile info in both UI and Service
    /// </summary>
    public class ActivePath
    {
        private const string ProfilePathKeyName = "Path";
        /// <summary>
        /// This folder is relative to the machine-wide common application data folder and is
        /// combined with it in GetGlobalProfileConfigPath.
        /// </summary>
        private const string NGCGlobalFolder = @"NGC\Open Mobile\Profiles\Global";

        /// <summary>
        /// For use by the UI only. UI impersonates the logged on user and therefore cannot
        /// by itself read the registry value under current user. Therefore it must be read
        /// by the sydeTix service
        /// </summary>
        /// <returns></returns>
        public static string GetActiveProfilePath()
        {
            string activeProfilePath = GetActiveProfilePathFromRegistry();

            if (string.IsNullOrEmpty(activeProfilePath))
            {
                string value;
                // The command's text output is taken as the path and trimmed so that surrounding
                // whitespace is not part of it.
                EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.UI.GetActiveProfilePathRegistry", out value);
                activeProfilePath = value.Trim();
            }

            return activeProfilePath;
        }

        public static string GetActiveProfilePathFromRegistry()
        {
            string path = string.Empty;

            // An empty id means no active profile is set, so the path stays empty and no second
            // registry read happens.
            string profileId = GetActiveProfileId();

            if (!string.IsNullOrEmpty(profileId))
            {
                // Path.Combine joins the key name with a backslash. For an id of 2, the "Path"
                // value is read from the config key plus \2.
                path = GetRegistryValue(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, profileId), ProfilePathKeyName);
            }



            return path;
        }
        
        public static string GetActiveProfileId()
        {
            return GetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active");
        }
        public static string GetAppDataPath()
        {
            return GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath");
        }
        
        public static string GetRegistryValue(string registryKeySubPath, string registryValueName)
        {
            string value = string.Empty;

            try
            {
                using (RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(registryKeySubPath, false))
                {
                    if (parentKey != null)
                    {
                        // A missing value, or one of a non-string type such as a DWORD, gives an
                        // empty string rather than null.
                        value = parentKey.GetValue(registryValueName) as string ?? string.Empty;
                    }
                }
            }
            catch
            {
                value = string.Empty;
            }

            return value;
        }

        public static int GetRegistryIntValue(string registryKeySubPath, string registryValueName)
        {
            int value = 0;

            try
            {
                using (RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(registryKeySubPath, false))
                {
                    if (parentKey != null)
                    {
                        object objValue = parentKey.GetValue(registryValueName);
                        // Only a value stored as a 32-bit DWORD unboxes to int. A string value, a
                        // QWORD (read back as long) or a missing value all fall back to 0.
                        value = (objValue is int) ? (int)(objValue) : 0;
                    }
                }
            }
            catch
            {
                value = 0;
            }

            return value;
        }

        public static bool SetRegistryValue(string registryKeySubPath, string registryValueName, string value)
        {
            bool iRet = false;

            try
            {
                // The key is opened writable but never created, so if it does not exist the method
                // returns false without writing.
                using (RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(registryKeySubPath, true))
                {
                    if (parentKey != null)
                    {
                        // A null value is stored as an empty string, so after a successful call
                        // the value exists as a string.
                        parentKey.SetValue(registryValueName, value ?? string.Empty);
                        iRet = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            // False covers both a missing key and any exception from opening or writing, such as
            // lacking rights to the machine hive.
            return iRet;
        }

        public static bool SetRegistryIntValue(string registryKeySubPath, string registryValueName, int value)
        {
            bool iRet = false;

            try
            {
                using (RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(registryKeySubPath, true))
                {
                    if (parentKey != null)
                    {
                        // An int is written as a DWORD, which is the only type GetRegistryIntValue
                        // reads back as a number.
                        parentKey.SetValue(registryValueName, value);
                        iRet = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return iRet;
        }

        
        public static bool IsDeactivated(out EnumActivationState state)
        {
            bool iRet = false;

            state = default(EnumActivationState);

            // A missing or non-DWORD value reads as 0 and is then compared like any other number.
            int iState = GetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "ActivationState");

            // Only these seven states count as deactivated. Any other stored number returns false
            // and leaves state at the enum's default.
            if ( iState == (int)EnumActivationState.DeviceUnregisteredDeactivated
                    || iState == (int)EnumActivationState.AcaDeactivated
                    || iState == (int)EnumActivationState.ProfileCorruptOrNotFound
                    || iState == (int)EnumActivationState.WebWizardDeactivated
                    || iState == (int)EnumActivationState.ActivationAwaitingSWUpdate
                    || iState == (int)EnumActivationState.UserSuspendedDeactivated
                    || iState == (int)EnumActivationState.CredentialsImportRequired)
            {
                iRet = true;
                state = (EnumActivationState)iState;
            }

            return iRet;
        }


        /// <summary>
        /// Get the Global Profile Configuration Dir
        /// </summary>
        /// <returns></returns>
        public static string GetGlobalProfileConfigPath()
        {
            // The folder is neither checked for existence nor created here.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                NGCGlobalFolder);

            return path;
        }


    }
}
