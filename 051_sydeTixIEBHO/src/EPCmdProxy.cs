/*
 * Runs text commands through an external command assembly, which it finds beside a Windows
 * service's executable. A single lazily created instance reads the service's ImagePath from the
 * registry once and stores the resulting file path. Each ExecuteEPCmd call loads that assembly by
 * path and invokes its static command method through reflection with the command text and a
 * StringBuilder for output. Any failure becomes BusError with empty output.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace sydeTix.IEBHO
{
    public class EPCmdProxy
    {
        private const string BusServiceName = "iPlatformService";
        private const string EPCmdFileName = "epcmd.exe";
        private const string EPCmdClassName = "EPCmd.EPCmd";
        private const string EPCmdMethodName = "ExecuteSingleCommand";

        private static readonly Object _syncRoot = new Object();
        /// <summary>
        /// volatile together with the second null check inside the lock makes sure only one
        /// instance is created when several threads read Instance at once.
        /// </summary>
        private static volatile EPCmdProxy _instance = null;

        public static EPCmdProxy Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new EPCmdProxy();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Stays null when the service key or its ImagePath is missing. Assembly.LoadFile then
        /// throws, and ExecuteEPCmd returns BusError.
        /// </summary>
        private readonly string EPCmdFullPathName;

        public enum EPCmdReservedErrCode
        {
            /// <summary>
            /// Callers treat only OK, together with non-empty output, as a usable answer.
            /// </summary>
            OK = 0,
            InternalError = -3800,
            BusError = -3801,
            NotFoundError = -3802,
        }

        private EPCmdProxy()
        {
            RegistryKey busKey = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\" + BusServiceName);

            if (busKey != null)
            {
                string InstallPath = (string)busKey.GetValue("ImagePath",null);

                if (InstallPath != null)
                {
                    // Surrounding spaces and quotes are trimmed before the directory is taken. For
                    // example, "\"C:\Svc\host.exe\"" becomes C:\Svc\host.exe, giving
                    // C:\Svc\epcmd.exe.
                    EPCmdFullPathName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(InstallPath.Trim().Trim("\"".ToCharArray())), EPCmdFileName);
                }
            }
        }

        private int ExecuteDLL(string parameter, ref System.Text.StringBuilder outputstr)
        {
            string filePath = EPCmdFullPathName;
            object[] args;
            int retcode;

            // The assembly is loaded on every call; Assembly.LoadFile returns the already loaded
            // assembly when the same path is loaded again.
            Assembly epcmd = Assembly.LoadFile(filePath);
            Type epcmdType = epcmd.GetType(EPCmdClassName);

            // The command method is invoked as a public static method with a string and a
            // StringBuilder, which it fills with output text.
            args = new object[] { parameter, outputstr };
            retcode = (int)epcmdType.InvokeMember(EPCmdMethodName,
                    BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod 
                    , null, null, args);

            return retcode;
        }

        public int ExecuteEPCmd(string fullCommand, out string outputstr)
        {
            int ret;
            System.Text.StringBuilder sbOutput = new System.Text.StringBuilder();

            try
            {
                ret = ExecuteDLL(fullCommand, ref sbOutput);
                outputstr = sbOutput.ToString();

                return ret;
            }
            catch (System.Exception)
            {
                // Any exception, from loading, finding the type or the invoked method, gives empty
                // output and BusError (-3801).
                outputstr = "";
                return (int)EPCmdReservedErrCode.BusError;
            }
        }
    }
}
