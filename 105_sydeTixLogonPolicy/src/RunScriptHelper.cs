using System;
using System.Diagnostics;

using sydeTix.Logger;

namespace sydeTix.LogonPolicy
{
    /// <summary>
    /// supporting utility for launching scripts
    /// </summary>
    public class RunScriptHelper
    {
        private IAppLog _log;

        /// <summary>
        /// Initializes a new instance of the <see cref="RunScriptHelper"/> class.
        /// </summary>
        /// <param name="log">The log.</param>
        public RunScriptHelper(IAppLog log)
        {
            _log = log;
        }
        /// <summary>
        /// initializes StartupInfo for the executable
        /// </summary>
        /// <param name="cmdProc">The CMD proc.</param>
        /// <returns></returns>
        protected bool SetStartupInfo(ref Process cmdProc)
        {
            cmdProc.StartInfo.CreateNoWindow = true;
            cmdProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Redirecting standard output requires UseShellExecute to be false.
            cmdProc.StartInfo.UseShellExecute = false;
            cmdProc.StartInfo.RedirectStandardOutput = true;
            // The handler is attached each time this runs, so calling it twice on one Process
            // would log every line twice.
            cmdProc.OutputDataReceived += new DataReceivedEventHandler(CommandOutputHandler);
            return true;
        }
        /// <summary>
        /// Output handler for the command, event.
        /// handle stdout and wait for all outputs.
        /// </summary>
        /// <param name="sendingProcess">The sending process.</param>
        /// <param name="outLine">The out line.</param>
        protected void CommandOutputHandler(Object sendingProcess, DataReceivedEventArgs outLine)
        {
            // The final event, raised when the stream closes, carries null data and is skipped.
            if (!string.IsNullOrEmpty(outLine.Data))
            {
                _log.Info(outLine.Data);
            }
        }
    }

        
}
