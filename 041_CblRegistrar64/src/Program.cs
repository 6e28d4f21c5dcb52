/*
 * Registers or unregisters a provider by importing a .reg file with regedit, choosing between the
 * PLAP and credential-provider variants. Main reads a command and a provider type, and the
 * register and unregister paths set shared static fields for the .reg file name and the HKLM key.
 * IsRegistered then reads that key, so those fields must be set before it runs. The .reg file's
 * folder is built from an install path in the registry. Results are written only to the log;
 * nothing is returned to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace CblRegistrar64
{
    class Program
    {
        /// <summary>
        /// Matched with Contains against subkey names, so a braced name like {6489E1E2-...} also
        /// counts as a match.
        /// </summary>
        const string ProviderGUID = "6489E1E2-A995-4E75-B1ED-C973B9172577";
        const string PlapRegKeyName = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Authentication\\PLAP Providers";
        const string CPRegKeyName = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Authentication\\Credential Providers";
        static string _registerFileName = String.Empty;
        static string _unregisterFileName = String.Empty;
        /// <summary>
        /// Left empty when the provider type is neither PLAP nor CP, which makes IsRegistered
        /// return false.
        /// </summary>
        static string _regKeyName = String.Empty;
        const string RegPlapFileName64 = "\\Register_asPLAP64.reg";
        const string RegCPFileName64 = "\\Register_asCP64.reg";
        const string UnregPlapFileName = "\\Unregister_asPLAP.reg";
        const string UnregCPFileName = "\\Unregister_asCP.reg";
        const string ProviderDllName64 = "\\OMCredentialProvider64.dll";

        const string OMRegKey = @"Software\Wow6432Node\OM\MobilityClient";
        const string installSubkey = "InstallPath";
        /// <summary>
        /// Appended to the InstallPath value. With InstallPath "C:\OM", the CP register file
        /// becomes C:\OM\omsi\Plug-ins\sydeTix.CBLPlugin\Register_asCP64.reg, since each file-name
        /// constant starts with a backslash.
        /// </summary>
        const string CblPluginPath = "\\omsi\\Plug-ins\\sydeTix.CBLPlugin";

        /// <summary>
        /// Created when the type initializes, so the log file exists before Main runs.
        /// </summary>
        static Logger _logger = new Logger();

        const string RegisterArg = "/register";
        const string UnregisterArg = "/unregister";

        static void Main(string[] args)
        {
            // args[0] is the command and args[1] the provider type; any further arguments are
            // ignored.
            if (args.Length < 2)
            {
                _logger.WriteLog("Invalid arguments");
                return;
            }

            String msg = String.Format("Provider type is {0}", args[1]);
            _logger.WriteLog(msg);
            string providerType = args[1];
            // Command matching is exact and case-sensitive, unlike the provider type, which is
            // compared ignoring case.
            switch (args[0])
            {
                case RegisterArg:
                    _logger.WriteLog("Calling RegisterProvider");
                    RegisterProvider(providerType);
                    break;

                case UnregisterArg:
                    _logger.WriteLog("Calling UnregisterProvider");
                    UnregisterProvider(providerType);
                    break;

                default:
                    msg = String.Format("Unknown command passed {0}", args[0]);
                    _logger.WriteLog(msg);
                    break;
            }
        }

        /// <summary>
        /// Imports the register .reg file only when the provider GUID is not already present, the
        /// install path resolves, and both the provider DLL and the .reg file exist.
        /// </summary>
        static void RegisterProvider(string providerType)
        {
            if (providerType.Equals("PLAP", StringComparison.OrdinalIgnoreCase))
            {
                _registerFileName = RegPlapFileName64;
                _regKeyName = PlapRegKeyName;
            }
            else if (providerType.Equals("CP", StringComparison.OrdinalIgnoreCase))
            {
                _registerFileName = RegCPFileName64;
                _regKeyName = CPRegKeyName;
            }

            // The key name chosen above must be set first. For an unknown type it stays empty, so
            // this returns false and _registerFileName stays empty. The path built below is then
            // the plugin folder itself, which File.Exists rejects.
            if (IsRegistered())
            {
                _logger.WriteLog("Provider is already registered, no action");
                return;
            }

            // Used only for the existence check; it is not passed to regedit.
            string providerName = Environment.GetFolderPath(Environment.SpecialFolder.System) + ProviderDllName64;
            string regFileName = String.Empty;
            string omInstallPath = GetRegFilePath();
            if (String.IsNullOrEmpty(omInstallPath))
            {
                _logger.WriteLog("Registry file name is empty");
                return;
            }
            regFileName = omInstallPath + _registerFileName;
            _logger.WriteLog(String.Format("Registry file name is {0}", regFileName));
            _logger.WriteLog(String.Format("DLL file name is {0}", providerName));

            if (!File.Exists(providerName) || !File.Exists(regFileName))
            {
                _logger.WriteLog("Either provider dll is not installed or registry file is not found, no action");
                return;
            }

            // The path is quoted so spaces in the install path survive, and /s runs the import
            // without prompts.
            string args = "/s \"" + regFileName + "\"";
            Process regProc = Process.Start("regedit.exe", args);
            // If regedit is still running after 10 seconds, its exit code cannot be read yet.
            if (!regProc.WaitForExit(10000))
            {
                _logger.WriteLog("Registry import did not finish in time");
                return;
            }
            // Only exit code 0 is treated as success.
            int exitCode = regProc.ExitCode;
            if (exitCode != 0)
            {
                _logger.WriteLog("Failed to register credential provider");
            }
            else
            {
                _logger.WriteLog("Successfully registered credential provider");
            }


        }

        /// <summary>
        /// Mirrors RegisterProvider but uses the unregister .reg file, and it skips the
        /// file-existence checks on the DLL and the .reg file.
        /// </summary>
        static void UnregisterProvider(string providerType)
        {
            if (providerType.Equals("PLAP", StringComparison.OrdinalIgnoreCase))
            {
                _unregisterFileName = UnregPlapFileName;
                _regKeyName = PlapRegKeyName;
            }
            else if (providerType.Equals("CP", StringComparison.OrdinalIgnoreCase))
            {
                _unregisterFileName = UnregCPFileName;
                _regKeyName = CPRegKeyName;
            }

            // An unknown provider type leaves the key name empty, which lands here as "not
            // registered".
            if (!IsRegistered())
            {
                _logger.WriteLog("Provider is not registered, no action");
                return;
            }

            string unregFileName = String.Empty;

            string omInstallPath = GetRegFilePath();
            if (String.IsNullOrEmpty(omInstallPath))
            {
                _logger.WriteLog("Registry file name is empty");
                return;
            }
            unregFileName = omInstallPath + _unregisterFileName;
            _logger.WriteLog(String.Format("Registry file name is {0}", unregFileName));

            string args = "/s \"" + unregFileName + "\"";
            Process unregProc = Process.Start("regedit.exe", args);
            unregProc.WaitForExit(10000);
            _logger.WriteLog("Successfully unregistered credential provider");

        }

        /// <summary>
        /// Reports whether any subkey of the key in _regKeyName, under HKLM, contains the provider
        /// GUID. It returns false when the name is empty or the key cannot be opened.
        /// </summary>
        static bool IsRegistered()
        {
            _logger.WriteLog("IsRegistered **** start ****");
            bool exists = false;
            RegistryKey regKey = null;

            if (_regKeyName == String.Empty)
            {
                return false;
            }
            regKey = Registry.LocalMachine.OpenSubKey(_regKeyName);
            if (regKey == null)
            {
                _logger.WriteLog("Failed to open registry key");
                _logger.WriteLog("IsRegistered **** end ****");
                return exists;
            }
            else
            {
                _logger.WriteLog("Opened registry key");
            }
            // The first matching subkey stops the scan.
            string[] subkeys = regKey.GetSubKeyNames();
            foreach (var item in subkeys)
            {
                if (item.Contains(ProviderGUID))
                {
                    exists = true;
                    _logger.WriteLog("Provider found in registry");
                    break;
                }
            }
            if (!exists)
            {
                _logger.WriteLog("Provider not found in registry");
            }
            _logger.WriteLog("IsRegistered **** end ****");
            return exists;
        }

        /// <summary>
        /// Returns the plugin folder built from the InstallPath value. It returns an empty string
        /// if the key or value is missing or the read throws, and both callers stop on an empty
        /// result.
        /// </summary>
        static string GetRegFilePath()
        {
            string omInstallPath = String.Empty;
            try
            {
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(OMRegKey, false);
                if (regKey != null)
                {
                    Object objVal = regKey.GetValue(installSubkey);
                    if (objVal != null)
                    {
                        omInstallPath = objVal as String;
                        omInstallPath += CblPluginPath;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.WriteLog(ex.Message);
            }
            return omInstallPath;
        }
    }
}
