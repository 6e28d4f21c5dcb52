/*
 * Checks whether an EAP supplicant is registered and registers one. IsEapMethodRegistered tests
 * whether an author/method key exists under HKLM. RegisterEapMethod runs regsvr32 silently on a
 * DLL in the application's base directory, and before Vista it restarts wzcsvc. Both methods catch
 * every exception, log it and return false.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace sydeTix.CampusConnHelper
{
    public static class RegistrationUtil
    {
        static IAppLog _log = new AppLog("`Eap RegistrationUtil: ", true);
        public static bool IsEapMethodRegistered(string authorid, string method)
        {
            bool bStatus = false;
            try
            {
                // For author "2526" and method m, this opens the key
                // LocalMachine_EapMethodsRegistryPath\2526\m read-only. Only the key's existence
                // matters.
                string strSubKey = Consts.LocalMachine_EapMethodsRegistryPath + '\\' +
                                    authorid + '\\' + method;
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(strSubKey, false);
                if (null != regKey)
                {
                    bStatus = true;
                    regKey.Close();
                }
            }
            catch (Exception ex)
            {
                _log.Error("{0}", ex.Message);
            }

            return bStatus;
        }

        public static bool RegisterEapMethod(string dllName)
        {
            bool bStatus = false;
            try
            {

                string strCurrentPath = AppDomain.CurrentDomain.BaseDirectory;
                // The DLL path is quoted so that spaces in it stay one argument, and /s suppresses
                // regsvr32's message boxes.
                string strArgs = "/s " + "\"" + strCurrentPath + "\\" + dllName + "\"";

                Process app = new Process();
                app.StartInfo.FileName = "regsvr32.exe";
                app.StartInfo.WorkingDirectory = strCurrentPath;
                app.StartInfo.Arguments = strArgs;
                app.StartInfo.UseShellExecute = false;
                app.StartInfo.CreateNoWindow = true;
                app.StartInfo.RedirectStandardOutput = true;
                app.Start();
                // Waits at most 10 seconds. If regsvr32 is still running, reading ExitCode throws,
                // and the catch logs it and returns false.
                app.WaitForExit(10000);

                _log.Info("Registration exited with code = {0}", app.ExitCode);
                bStatus = (app.ExitCode == 0);
                app.Close();

                // This will cause all supplicants to restart from the stratch, and they will pick this new method for use.
                // Not needed on Windows 7, because Service itself monitors the registry changes
                if (!WinVersion.VistaOrAbove)
                {
                    ServiceControllerUtility svcUtil = new ServiceControllerUtility(15000);
                    // A failed restart returns false even when regsvr32 reported success.
                    if (!svcUtil.RestartSvc("wzcsvc"))
                    {
                        _log.Info("Failed to restart {0} after registration", "wzcsvc");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info(ex);
            }
            return bStatus;
        }
    }
}
