using System;
using System.Diagnostics;
using System.Security.Principal;
using sydeTix.Bus;
using sydeTix.SoftwareManager.Config;

namespace sydeTix.SoftwareManager
{
    class CLITimeoutException : Exception
    {
        public CLITimeoutException(string msg) : base(msg) {}
    }

    class InvalidRunCLIContextException : Exception
    {
        public InvalidRunCLIContextException(string msg) : base(msg) { }
    }

    class CLIUtil
    {
        static private int ExecuteCLIinSYS(string cli, int timeout, string workingDir)
        {
            string procname;
            string args;
            OSUtil.SplitCommandLine(cli, out procname, out args);
            ProcessStartInfo ps = new ProcessStartInfo()
            {
                FileName = procname,
                Arguments = args,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                UseShellExecute = false,
                WorkingDirectory = workingDir,
            };

            Process p = Process.Start(ps);
            // A timeout of 0 returns at once unless the process has already exited. On timeout the
            // process is not killed.
            bool status = p.WaitForExit(timeout); // ms
            if (!status)
            {
                throw new CLITimeoutException("CLI execution timeout, cli: " + cli);
            }

            return p.ExitCode;
        }

        /// <summary>
        /// Execute cli command in USER context
        /// </summary>
        /// <param name="cli"></param>
        /// <param name="timeout"></param>
        /// <param name="workingDir">null means same working directory with current process.</param>
        /// <returns></returns>
        static private int ExecuteCLIInUSER(string cli, int timeout, string workingDir)
        {
            //split CLI to procname and arguments
            string procname;
            string args;
            OSUtil.SplitCommandLine(cli, out procname, out args);

            int pid;
            bool complete;
            int ret;
            // The full command line is passed; the split values above are not used here.
            Bus.LaunchInDiffSess.CreateProcessAsCurrentUser(cli, workingDir, false, true, timeout, out pid, out complete, out ret);

            // A process that does not finish within the timeout is reported as a timeout; its exit
            // code is not used.
            if (!complete)
            {
                throw new CLITimeoutException("CLI execution timeout, cli: " + cli);
            }

            return ret;
        }

        /// <summary>
        /// Runs as the system account of this process or in the logged-on user's session. The
        /// timeout is in ms and an unknown context throws.
        /// </summary>
        static public int ExecuteCLI(string cli, RunCLIContext context, int timeout, 
            string workingDir = null)
        {
            int ret = 0;
            switch(context)
            {
                case RunCLIContext.System:
                    ret = ExecuteCLIinSYS(cli, timeout, workingDir);
                    break;
                case RunCLIContext.User:
                    ret = ExecuteCLIInUSER(cli, timeout, workingDir);
                    break;
                default:
                    throw new InvalidRunCLIContextException(
                        string.Format("Unknown RunCLI context, context: {0}, CLI: {1}", context, cli));
            }
            return ret;
        }


        static public int ExecuteCLI(string cli, RunCLIContext context)
        {
            // The longest finite wait: a negative one makes the user-session launch return at once.
            return ExecuteCLI(cli, context, int.MaxValue);
        }
    }
}
