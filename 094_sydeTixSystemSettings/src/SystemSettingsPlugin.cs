/*
 * Exposes static entry points that each take a string parameter and a StringBuilder for messages,
 * and return an int status. One copies Windows event log files into a folder, one hands the
 * parameter to a settings helper, and two write or delete an HKLM registry key. Both registry
 * methods use the same key path, which Consts builds once from the process bitness. All exceptions
 * are caught, but only the log copy reports them in outputstr.
 */
using System;
using System.Text;
using System.IO;
using sydeTix.galroLor;
using Microsoft.Win32;

namespace sydeTix.SystemSettings
{
    public class SystemSettingsPlugin
    {
        /// <summary>
        /// Returns 1 in every case. Outcomes show only through outputstr, which receives text only
        /// for a missing Application log or an exception. A missing or non-existent folder does
        /// nothing and appends nothing.
        /// </summary>
        public static int CopySystemEventLogs(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                if (!String.IsNullOrEmpty(parameter) && Directory.Exists(parameter))
                {
                    string destpath = parameter;

                    string windowsDir = String.Empty;
                    string appEvtLogpath = String.Empty;
                    string secEvtLogpath = String.Empty;
                    string sysEvetLogpath = String.Empty;

                    // On a 64-bit OS the parent of Environment.SystemDirectory is used, so
                    // C:\Windows\System32 becomes C:\Windows\Sysnative.
                    if (!WinProgram.Is64BitOS)
                    {
                        windowsDir = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    }
                    else
                    {
                        // A 32-bit application cannot access the 64-bit System32 folder from SysWOW64 folder.
                        windowsDir = Path.Combine(Path.GetDirectoryName(Environment.SystemDirectory), "Sysnative");
                    }

                    // "XP" selects the older .evt files under config, and any other name selects
                    // winevt\Logs. The copies are always named .evtx, even when the source is an
                    // .evt file.
                    if (WinVersion.OsShortName == "XP")
                    {
                        appEvtLogpath = windowsDir + @"\config\AppEvent.evt";
                        secEvtLogpath = windowsDir + @"\config\SecEvent.evt";
                        sysEvetLogpath = windowsDir + @"\config\SysEvent.evt";
                    }
                    else
                    {
                        appEvtLogpath = windowsDir + @"\winevt\Logs\Application.evtx";
                        secEvtLogpath = windowsDir + @"\winevt\Logs\Security.evtx";
                        sysEvetLogpath = windowsDir + @"\winevt\Logs\System.evtx";
                    }

                    // Passing true to File.Copy overwrites any earlier copy with the same name in
                    // destpath.
                    if (File.Exists(appEvtLogpath))
                    {
                        File.Copy(appEvtLogpath, destpath + @"\Application.evtx", true);
                    }
                    else
                    {
                        outputstr.Append("File does not exist");
                    }

                    // Missing Security and System logs are skipped without any message, unlike the
                    // Application log.
                    if (File.Exists(secEvtLogpath))
                    {
                        File.Copy(secEvtLogpath, destpath + @"\Security.evtx", true);
                    }

                    if (File.Exists(sysEvetLogpath))
                    {
                        File.Copy(sysEvetLogpath, destpath + @"\System.evtx", true);
                    }

                    // The WLAN log path ignores the XP branch and is copied only if the file
                    // exists.
                    string wlAutoConfigEvtLogspath = windowsDir + @"\winevt\Logs\Microsoft-Windows-WLAN-AutoConfig%4Operational.evtx";

                    if (File.Exists(wlAutoConfigEvtLogspath))
                    {
                        File.Copy(wlAutoConfigEvtLogspath, destpath + @"\Wlan_AutoConfig.evtx", true);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops any remaining copies, but files already copied stay in
                // destpath.
                outputstr.Append(ex.Message);
            }
            return 1;
        }

        /// <summary>
        /// Returns 0 only when the parameter is non-empty and Set completes without throwing.
        /// Otherwise it returns 1, and outputstr is never written.
        /// </summary>
        public static int SetProperty(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                if (!String.IsNullOrEmpty(parameter))
                {
                    sydeTix.SystemSettingsHelper.Setting setting = new sydeTix.SystemSettingsHelper.Setting();
                    setting.Set(parameter);
                    return 0;
                }
            }
            catch (Exception)
            {
            }
            return 1;
        }

        // Configures sydeTix Connect 2.9.100 ITD - Install Path
        public static int WriteIPCRegistrySetting(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                if (!String.IsNullOrEmpty(parameter))
                {
                    // Opens the key for writing. If the key is missing, it is created and then
                    // reopened writable.
                    RegistryKey ipcKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_sydeTixConnectEngine, true);

                    if (ipcKey == null)
                    {
                        Registry.LocalMachine.CreateSubKey(Consts.LocalMachine_sydeTixConnectEngine);
                        ipcKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_sydeTixConnectEngine, true);
                    }

                    // Returns 0 even if the key still could not be opened, as long as nothing
                    // threw.
                    if (ipcKey != null)
                    {
                        ipcKey.SetValue(Consts.IPCInstallPath, parameter, RegistryValueKind.String);
                        ipcKey.Close();
                    }

                    return 0;
                }
            }
            catch (Exception)
            {
                return 1;
            }
            return 1;
        }

        // Removing key from Registry.
        public static int DeleteIPCPathFromRegistry(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                // DeleteSubKey throws if the key is missing or has subkeys. Both cases are
                // swallowed, so the method always returns 0.
                Registry.LocalMachine.DeleteSubKey(Consts.LocalMachine_sydeTixConnectEngine);
            }
            catch (Exception) { }
            return 0;
        }
    }

    public static class Consts
    {
        public const string IPCInstallPath = "InstallPath";

        public static readonly string LocalMachine_sydeTixConnectEngine;
        /// <summary>
        /// Runs once, before the path is first read. A 64-bit process, where IntPtr.Size is 8, gets
        /// Software\Wow6432Node\sydeTix\sydeTixConnectEngine, and a 32-bit process gets
        /// Software\sydeTix\sydeTixConnectEngine.
        /// </summary>
        static Consts()
        {
            bool is64BitProcess = (IntPtr.Size == 8);
            string newPath = @"Software\";
            if (is64BitProcess)
            {
                newPath += @"Wow6432Node\";
            }
            LocalMachine_sydeTixConnectEngine = newPath + @"sydeTix\sydeTixConnectEngine";
        }
    }
}
