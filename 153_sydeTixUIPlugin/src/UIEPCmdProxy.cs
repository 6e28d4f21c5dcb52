/*
 * Runs commands through an epcmd.exe found beside a Windows service's executable, located through
 * the registry and called by reflection. The lazily created singleton reads the service's image
 * path once, in its constructor. Each ExecuteEPCmd call then loads that assembly and invokes its
 * static command method. If the tool is unavailable or any exception occurs, the call returns
 * BusError with empty output.
 */
using System;
using System.Text;
using System.Reflection;
using sydeTix.Log;
using Microsoft.Win32;
using System.IO;

namespace sydeTix.UIPlugin
{
    class UIEPCmdProxy
    {
        /// <summary>
        /// Name of the key under HKLM\System\CurrentControlSet\Services whose ImagePath value
        /// locates epcmd.exe.
        /// </summary>
        private const string BusServiceName = "iPlatformService";
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Marked volatile so that the double-checked lock in Instance publishes a fully
        /// constructed object to other threads.
        /// </summary>
        private static volatile UIEPCmdProxy instance;
        public static UIEPCmdProxy Instance
        {

            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance while this one waited.
                        if (instance == null)
                            instance = new UIEPCmdProxy();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Stays null when the service key or its ImagePath value is missing, which makes
        /// IsEPCmdAvailable false.
        /// </summary>
        private readonly string EPCmdFullPathName;

        private UIEPCmdProxy()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\" + BusServiceName);
            if (key == null)
                return;
            string imagePath = (string)key.GetValue("ImagePath", null);
            if (imagePath == null)
                return;

            // Surrounding spaces and quotes are stripped before taking the directory, so
            // "\"C:\Svc\host.exe\"" becomes C:\Svc\host.exe and gives C:\Svc\epcmd.exe.
            EPCmdFullPathName = Path.Combine(
                Path.GetDirectoryName(imagePath.Trim().Trim("\"".ToCharArray())), "epcmd.exe");
        }

        /// <summary>
        /// The proxy itself only produces BusError; other values come from the invoked command.
        /// </summary>
        public enum EPCmdReservedErrCode
        {
            OK = 0,
            Error = -1,
            InternalError = -3800,
            BusError = -3801,
            NotFoundError = -3802,
            TimeoutError = -3803,
            EmptyResult = -3804
        }

        public bool IsEPCmdAvailable { get { return (EPCmdFullPathName == null) == false; } }

        private int ExecuteDLL(string parameter, ref StringBuilder outputstr)
        {
            string path = EPCmdFullPathName;

            // Loads the assembly on every call, then invokes the public static
            // EPCmd.EPCmd.ExecuteSingleCommand with the StringBuilder for the command to fill.
            Assembly asm = Assembly.LoadFile(path);
            Type t = asm.GetType("EPCmd.EPCmd");
            object[] args = { parameter, outputstr };
            int result = (int)t.InvokeMember("ExecuteSingleCommand",
                System.Reflection.BindingFlags.InvokeMethod |
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.Static,
                null,
                null,
                args
                );

            return result;
        }

        public int ExecuteEPCmd(string fullCommand, out string outputstr)
        {


            if (IsEPCmdAvailable == false)
            {
                outputstr = "";
                return (int)EPCmdReservedErrCode.BusError;
            }

            StringBuilder sb = new StringBuilder();
            // A failure to load, find or invoke the method, or an exception thrown by the command,
            // is reported as BusError with empty output.
            try
            {
                int res = ExecuteDLL(fullCommand, ref sb);
                outputstr = sb.ToString();
                return res;

            }
            catch (Exception)
            {
                outputstr = "";
                return (int)EPCmdReservedErrCode.BusError;
            }
        }

        /// <summary>
        /// Discards the command's text output and returns only its code.
        /// </summary>
        public int ExecuteEPCmd(string fullCommand)
        {
            string output;
            return ExecuteEPCmd(fullCommand, out output);
        }

    }

}
