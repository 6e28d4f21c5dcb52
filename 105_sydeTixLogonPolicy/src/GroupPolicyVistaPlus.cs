/*
 * Refreshes group policy on Vista and later by launching GPUpdate.exe from the system directory on
 * a separate named thread. Execute starts that thread and joins it, so the caller blocks until the
 * update finishes, times out or fails. SetStartupInfo must succeed before the process is started.
 * Launch and wait errors are caught and logged inside the thread, so none reach Execute.
 */
using System;
using System.Diagnostics;
using sydeTix.Logger;
using System.Threading;
using System.IO;

namespace sydeTix.LogonPolicy
{
    internal class GroupPolicyVistaPlus : IGroupPolicy
    {
        #region members

        private readonly IAppLog _log;
        private Thread _gpUpdateThread;

        #endregion

        #region Create/Destory

        private GroupPolicyVistaPlus() { }

        public GroupPolicyVistaPlus(IAppLog log)
        {
            _log = log;
        }

        #endregion

        public void Execute()
        {
            _log.Info("Starting Group Policy Execution...");

            _gpUpdateThread = ManagedThread.CreateThread("Group Policy Update Thread",
                new ThreadStart(GPUpdateThreadProc));
            _gpUpdateThread.Start();
            // Join makes Execute synchronous; the thread procedure itself bounds how long it waits
            // for GPUpdate.
            _gpUpdateThread.Join();

            _log.Info("Completed Group Policy Execution");
            return;
        }

        #region private methods

        private void GPUpdateThreadProc()
        {
            _log.Info("GPUpdate thread started");

            try
            {
                Process gpUpdateProcess = new Process();

                //Start the GPUpdate.exe with a yes
                if (!SetStartupInfo(ref gpUpdateProcess))
                    return;

                if (gpUpdateProcess.Start())
                {
                    _log.Info("Launched GPUpdate.exe Successfully");
                }
                else
                    _log.Info("Launching GPUpdate.exe FAILED");

                // 600000 ms is ten minutes, matching the 600 seconds passed to GPUpdate with
                // /Wait. The process handle is closed after this whether or not the process has
                // exited.
                gpUpdateProcess.WaitForExit(600000);


                gpUpdateProcess.Close();

                _log.Info("GPUpdate thread completed");
            }
            catch (System.ComponentModel.Win32Exception x)
            {
                // Win32 error 2 is file not found and error 5 is access denied; any other code is
                // logged with its message.
                if (x.NativeErrorCode == 2)
                    _log.Error("GPUpdate.exe is not present in {0}", System.Environment.SystemDirectory);
                else if (x.NativeErrorCode == 5)
                    _log.Error("Current user do not have permission to access this file: {0}", x.Message);
                else
                    _log.Error("exception : {0}", x.Message);
            }
            catch (System.Exception ex)
            {
                _log.Error("Exception in GPUpdateThreadProc: :{0}", ex.Message);
            }
        }

        private bool SetStartupInfo(ref Process gpProc)
        {
            string filePath = System.Environment.SystemDirectory;
            filePath += @"\GPUpdate.exe";
            if (!File.Exists(filePath))
            {
                _log.Error("GPUpdate.exe file is not present in {0}", filePath);
                return false;
            }

            gpProc.StartInfo.FileName = filePath;
            // /force reapplies all policy settings, and /Wait:600 lets GPUpdate wait up to 600
            // seconds for policy processing to finish.
            gpProc.StartInfo.Arguments = " /force /Wait:600";

            gpProc.StartInfo.CreateNoWindow = true;
            gpProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Shell execute must be off for CreateNoWindow to take effect.
            gpProc.StartInfo.UseShellExecute = false;

            return true;
        }

        #endregion //private methods
    }
}
