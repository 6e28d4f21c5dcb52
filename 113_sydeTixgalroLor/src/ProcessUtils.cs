using System;
using System.Diagnostics;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Working-set limits of a process.
    /// </summary>
    public static class ProcessUtils
    {
        private static readonly IAppLog _log = new AppLog("ProcessUtils: ");

        /// <summary>
        /// Caps the running process's working set at maxWorkingSet bytes; a system that refuses
        /// the limit leaves the process as it is, and that is logged.
        /// </summary>
        public static void SetCurrentProcessMaxWorkingSet(int maxWorkingSet)
        {
            try
            {
                Process.GetCurrentProcess().MaxWorkingSet = new IntPtr(maxWorkingSet);
            }
            catch (Exception ex)
            {
                _log.Error("The working set could not be limited to {0} bytes: {1}", maxWorkingSet, ex.Message);
            }
        }

        /// <summary>
        /// Caps the working set of the process with that id at maxWorkingSet bytes.
        /// </summary>
        public static void SetProcessMaxWorkingSet(int processId, long maxWorkingSet)
        {
            using (Process process = Process.GetProcessById(processId))
            {
                process.MaxWorkingSet = new IntPtr(maxWorkingSet);
            }
        }
    }
}
