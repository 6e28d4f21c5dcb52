/*
 * Refreshes group policy on Windows XP by running GPUpdate.exe /force from the system directory on
 * a separate thread that Execute joins. Unlike the Vista handler, it redirects standard input so
 * the thread can answer any question GPUpdate asks. The thread waits in up to ten slices and
 * writes "N" after each slice in which the process has not exited. Launch and wait errors are
 * caught and logged inside the thread.
 */
using System;
using System.Diagnostics;
using sydeTix.Logger;
using System.Threading;
using System.IO;

namespace sydeTix.LogonPolicy
{
    internal class GroupPolicyXP : IGroupPolicy
    {
        #region members

        private readonly IAppLog _log;
        private Thread _gpUpdateThread;

        #endregion

        #region Create/Destory

        private GroupPolicyXP() { }

        public GroupPolicyXP(IAppLog log)
        {
            _log = log;
        }

        #endregion

        public void Execute()
        {
            _log.Info("Starting Group Policy Execution on XP...");

            _gpUpdateThread = ManagedThread.CreateThread("Group Policy Update Thread",
                new ThreadStart(GPUpdateThreadProc));
            _gpUpdateThread.Start();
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
                StreamWriter stdIn;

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

                // This stream is usable only because SetStartupInfo turns on
                // RedirectStandardInput.
                stdIn = gpUpdateProcess.StandardInput;
                int i;
                // The loop ends early when a wait sees the process finish. Otherwise it sends an N
                // and starts the next wait, at most ten times.
                for (i = 0; i < 10; i++)
                {
                    _log.Info("Waiting for GPUpdate.exe completion");
                    // wait for 10 mins
                    if (gpUpdateProcess.WaitForExit(Consts.MINUTE))
                        break;
                    stdIn.WriteLine("N");
                }

                // i reaches 10 only when all ten waits ended without the process exiting, because
                // a wait that succeeds breaks out with i below 10.
                if (i == 10)
                {
                    _log.Info("Wait for GPUpdate.exe completion timed out");
                }

                gpUpdateProcess.Close();

                _log.Info("GPUpdate thread completed");
            }
            catch (System.ComponentModel.Win32Exception x)
            {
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
            // No /Wait switch is passed here; the waiting is done by the loop in
            // GPUpdateThreadProc.
            gpProc.StartInfo.Arguments = " /force";

            gpProc.StartInfo.CreateNoWindow = true;
            gpProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            gpProc.StartInfo.UseShellExecute = false;

            // Required for the N answers to be written to the process. It also requires
            // UseShellExecute to be false, which is set just above.
            gpProc.StartInfo.RedirectStandardInput = true;

            return true;
        }

        #endregion //private methods
    }
}
