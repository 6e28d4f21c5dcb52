/*
 * Runs text commands through an external command runner and hands back its integer result and text
 * output, through one shared instance. The constructor finds the runner once, first beside this
 * assembly and then beside the executable registered for the bus service. Every public helper
 * builds a command string and passes it through ExecuteEPCmd. ExecuteEPCmd clears the caller's
 * StringBuilder, loads the runner assembly by reflection, calls its static command method, and
 * turns any exception into the BusError code. Helpers then either check the result, logging
 * failures through the same runner, or read the output text, and the download helpers throw on
 * negative results.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using sydeTix.SoftwareManager.Config;
using System.Net;


namespace sydeTix.SoftwareManager
{
    /// <summary>
    /// A proxy for EPCmd.exe
    /// </summary>
    internal class EPCmdProxy
    {
        /// <summary>
        /// Codes returned in place of a runner result when the failure happens on this side; this
        /// class only ever produces BusError, as -3801.
        /// </summary>
        public enum EPCmdReservedErrCode
        {
            OK = 0,
            InternalError = -3800,
            BusError = -3801,
            NotFoundError = -3802
        }

        /// <summary>
        /// Name of the service whose registered ImagePath gives the fallback folder for the runner;
        /// the other constants name the runner file and the static method found in it by
        /// reflection.
        /// </summary>
        const string BusServiceName = "iPlatformService";
        const string EPCmdFileName = "epcmd.exe";
        const string EPCmdClassName = "EPCmd.EPCmd";
        const string EPCmdMethodName = "ExecuteSingleCommand";

        /// <summary>
        /// Lock and volatile field for the double-checked singleton in Instance; volatile stops
        /// another thread from seeing a reference to an instance that is only partly built.
        /// </summary>
        static private readonly object syncRoot = new Object();
        private static volatile EPCmdProxy instance;

        /// <summary>
        /// Set once in the constructor and reused by every ExecuteDLL call, so a runner installed
        /// or moved later is not found until the process restarts.
        /// </summary>
        private readonly string EPCmdFullPathName;

        /// <summary>
        /// Singleton of EPCmdProxy
        /// </summary>
        public static EPCmdProxy Instance
        {
            get
            {
                // The outer null test skips the lock once the instance exists; the inner test
                // stops two threads that both saw null from each building an instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new EPCmdProxy();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Private so instances come only from Instance; the file and registry lookup therefore
        /// runs once per process.
        /// </summary>
        private EPCmdProxy()
        {
            EPCmdFullPathName = GetEPCmdPath();
        }

        private bool IsEPCmdAvailable
        {
            get { return (EPCmdFullPathName != null); }
        }


        /// <summary>
        /// Gives the runner beside this assembly when that file exists, otherwise the runner beside
        /// the service executable; returns String.Empty when the service key or its ImagePath value
        /// is absent.
        /// </summary>
        private string GetEPCmdPath()
        {
            /*
            * 1) Try to load from the current launched folder
            * 
            * 2) Try to load from iPlatformService folder
            */

           string result = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

           string fullpath = Path.Combine(result, EPCmdFileName);

           if (File.Exists(fullpath))
               return fullpath;

           RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\" + BusServiceName);

           if (regkey == null)
               return String.Empty;

           // Any %VAR% tokens in the path are expanded.
           String _result = (String)regkey.GetValue("ImagePath", null);

           if (_result == null)
               return String.Empty;

           // ImagePath may be stored in quotes; trimming whitespace and then quote characters from
           // both ends gives a bare path, e.g. a quoted C:\Svc\svc.exe becomes C:\Svc\svc.exe.
           string dll = _result.Trim().Trim("\"".ToCharArray());

           // Continuing the example, the directory C:\Svc gives C:\Svc\epcmd.exe; this path is
           // returned without an existence check, so a missing file only shows up when ExecuteDLL
           // loads it and ExecuteEPCmd reports BusError.
           fullpath = Path.Combine(Path.GetDirectoryName(dll), EPCmdFileName);

           return fullpath;
        }

        /// <summary>
        /// Execute epcmd with DLL method
        /// </summary>
        /// <returns>return value</returns>
        private Int32 ExecuteDLL(String parameter, ref StringBuilder outputstr, int timeout)
        {
            // The assembly is loaded again on every call; the output StringBuilder travels inside
            // the args array, so the runner writes into the same instance the caller holds.
            Assembly assembly = Assembly.LoadFile(EPCmdFullPathName);
            Type epcmdType = assembly.GetType(EPCmdClassName);
            object[] args = new object[] { parameter, outputstr, timeout };
            // Looks up a public static member; if GetType finds no such type it returns null and
            // this call throws, and the cast needs the method to return an int.
            return (int)epcmdType.InvokeMember(EPCmdMethodName, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, args);
        }

        private Int32 ExecuteDLL(String parameter, ref StringBuilder outputstr)
        {
            Assembly assembly = Assembly.LoadFile(EPCmdFullPathName);
            Type epcmdType = assembly.GetType(EPCmdClassName);
            object[] args = new object[] { parameter, outputstr };
            return (int)epcmdType.InvokeMember(EPCmdMethodName, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, args);
        }

        public int ExecuteEPCmd(String fullCommand, ref StringBuilder outputstr, int timeout)
        {
            // Clearing first means callers see empty output after any failure, including an
            // exception raised before the runner writes anything; a null outputstr throws here,
            // outside the try.
            outputstr.Length = 0;

            try
            {
                int retval = ExecuteDLL(fullCommand, ref outputstr, timeout);
                return retval;
            }
            catch (Exception)
            {
                // Every exception, whether from loading the file, finding the type or the runner
                // itself, becomes BusError (-3801), so callers cannot tell these causes apart.
                return ((int) EPCmdReservedErrCode.BusError);
            }
        }

        public int ExecuteEPCmd(String fullCommand, ref StringBuilder outputstr)
        {
            outputstr.Length = 0;

            try
            {
                int retval = ExecuteDLL(fullCommand, ref outputstr);
                return retval;
            }
            catch (Exception)
            {
                return ((int)EPCmdReservedErrCode.BusError);
            }
        }

        /// <summary>
        /// Overload for commands whose output nobody reads: the text is thrown away and no timeout
        /// is passed, so the two-argument form of the runner method is called.
        /// </summary>
        public int ExecuteEPCmd(String fullCommand)
        {
            StringBuilder sb = new StringBuilder();
            return this.ExecuteEPCmd(fullCommand, ref sb);
        }

        /// <summary>
        /// Debug log
        /// </summary>
        /// <param name="str"></param>
        public void LogDebug(string str)
        {
            // Logging goes through the runner itself and its result is ignored, so if the runner
            // cannot be loaded, debug and error lines are dropped without notice.
            this.ExecuteEPCmd("log /debug " + str);
        }

        /// <summary>
        /// Error log
        /// </summary>
        /// <param name="str"></param>
        public void LogError(string str)
        {
            this.ExecuteEPCmd("log /error " + str);
        }

        /// <summary>
        /// Run application, as current user
        /// </summary>
        /// <param name="str">application name</param>
        /// <returns>return code</returns>
        public int RunAsCurrentUser(String str)
        {
            StringBuilder outputstr = new StringBuilder();
            // Only negative results count as failure here and are logged with the runner output;
            // zero and positive values are returned without logging.
            int retval = this.ExecuteEPCmd("RunAsCurrentUser " + str, ref outputstr);
            if (retval < 0)
            {
                LogError("Failed to RunAsCurrentUser: " + str + ", output: " + outputstr);
            }
            return retval;
        }

        /// <summary>
        /// Run application and wait, as current user
        /// </summary>
        /// <param name="str">application name</param>
        /// <returns>return code</returns>
        public int RunAsCurrentUserAndWait(string str, string currentDirectory, int wait_time_in_ms)
        {
            StringBuilder outputstr = new StringBuilder();
            // E.g. wait 5000, folder C:\Temp and app.exe build: RunAsCurrentUser /wait:5000
            // /currentdirectory:"C:\Temp" app.exe, with only the folder quoted.
            int retval = this.ExecuteEPCmd("RunAsCurrentUser /wait:" + wait_time_in_ms + " /currentdirectory:\""+currentDirectory+"\" " + str, ref outputstr);
            if (retval < 0)
            {
                LogError("Failed to RunAsCurrentUser: " + str + ", output: " + outputstr);
            }
            return retval;
        }

        /// <summary>
        /// Parse power string
        /// </summary>
        /// <param name="str">power string</param>
        /// <returns>parsed power string</returns>
        public string ParsePowerString(string str)
        {
            StringBuilder outputstr = new StringBuilder();
            // Unlike the run helpers, any non-zero result is logged, yet the output text is still
            // returned, and that text is empty after an exception; EvalPowerString follows the
            // same pattern.
            int retval = this.ExecuteEPCmd("var /parse " + str, ref outputstr);
            if (retval != 0)
            {
                LogError("Failed to parse power string");
            }
            return outputstr.ToString();
        }

        /// <summary>
        /// Evaluate power string
        /// </summary>
        /// <param name="str">power string</param>
        /// <returns>evaluated power string</returns>
        public string EvalPowerString(string str)
        {
            StringBuilder outputstr = new StringBuilder();
            int retval = this.ExecuteEPCmd("var /eval " + str, ref outputstr);
            if (retval != 0)
            {
                LogError("Failed to eval power string");
            }
            return outputstr.ToString();
        }

        /// <summary>
        /// Disconnect Internet connection
        /// </summary>
        public void DisconnectInternet()
        {
            StringBuilder outputstr = new StringBuilder();
            // Disconnect commands report failure only through the error log, and callers get no
            // result; DisconnectVPN works the same way.
            int retval = this.ExecuteEPCmd("sydeTix.ConnManager.Disconnect", ref outputstr);
            if (retval != 0)
            {
                LogError("Failed to disconnect Internet connection");
            }
        }

        /// <summary>
        /// Check if connection manager is connected to Internet
        /// </summary>
        /// <returns></returns>
        public bool ConnManagerIsInternetConnected()
        {
            StringBuilder outputstr = new StringBuilder();
            // The result code is ignored: a failed query leaves the output empty, which does not
            // match Connected and gives false; VPNIsConnected relies on the same behaviour.
            this.ExecuteEPCmd("var /get internetConnStatus", ref outputstr);
            if (String.Compare(outputstr.ToString(), "Connected", true) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Check if connection manager is connected to the internet over disconnectable devices
        /// </summary>
        /// <returns></returns>
        public bool ConnManagerIsDisconnectable()
        {
            StringBuilder outputstr = new StringBuilder();
            this.ExecuteEPCmd("var /get mediaType", ref outputstr);
            string str = outputstr.ToString();
            // Case-insensitive match against four media types, e.g. wifi gives true while an empty
            // or unknown type gives false; IsConnManagerConnectedToWAN uses the same list without
            // Wifi.
            if ((String.Compare(str, "Wifi", true) == 0)
                || (String.Compare(str, "MobileData", true) == 0)
                || (String.Compare(str, "Dial", true) == 0) 
                || (String.Compare(str, "WiMax", true) == 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Disconnect vpn connection
        /// </summary>
        public void DisconnectVPN()
        {
            StringBuilder outputstr = new StringBuilder();
            int retval = this.ExecuteEPCmd("sydeTix.VPNAssistant.Disconnect", ref outputstr);
            if (retval != 0)
            {
                LogError("Failed to disconnect VPN connection");
            }
        }

        /// <summary>
        /// Check if VPN is connected
        /// </summary>
        /// <returns></returns>
        public bool VPNIsConnected()
        {
            StringBuilder outputstr = new StringBuilder();
            this.ExecuteEPCmd("var /get tunnelStatus", ref outputstr);
            if (String.Compare(outputstr.ToString(), "Connected", true) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pop up message box, return clicked button name
        /// </summary>
        /// <returns></returns>
        public string UiMessageBoxEx(string msg, string caption, string buttons, string icon, UInt32 timeout)
        {
            StringBuilder outputstr = new StringBuilder();
            // Message and caption are quoted while buttons, icon and the auto-dismiss timeout are
            // passed bare, and /TopMost is always added; the returned text is the runner output,
            // which is empty after an exception.
            int retval = this.ExecuteEPCmd(String.Format("sydeTix.UI.MessageBoxEx \"{0}\" /Caption \"{1}\" /Buttons {2} /Icon {3} /AutoDismiss {4} /TopMost", msg, caption, buttons, icon, timeout), ref outputstr);
            if (retval != 0)
            {
                LogError("Failed to pop up message box");
            }
            return outputstr.ToString();
        }

        /// <summary>
        /// Toast message
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="caption"></param>
        /// <param name="icon"></param>
        public void UiMessageToast(string msg, string caption, string icon)
        {
            StringBuilder outputstr = new StringBuilder();
            // Uses the same quoting as the message box but adds no options; a failure is only
            // logged.
            int retval = this.ExecuteEPCmd(String.Format("sydeTix.UI.MessageToast \"{0}\" \"{1}\" {2}", msg, caption, icon), ref outputstr);
            if (retval != 0)
            {
                LogError("Failed to toast message");
            }
        }

        /// <summary>
        /// Send final notice shutdown ip msg for software update
        /// </summary>
        public void SendSoftwareUpdateFinalNoticeMsg()
        {
            // Notification messages are sent without checking the result, so a failed send goes
            // unreported; the later Send methods do the same.
            this.ExecuteEPCmd("message /send sydeTix.SoftwareManager.FinalNoticeShutdownIpsForUpdate");
        }

        /// <summary>
        /// Send software update completed successfully msg
        /// </summary>
        public void SendSoftwareUpdateCompletedSuccessfullyMsg()
        {
            this.ExecuteEPCmd("message /send sydeTix.SoftwareManager.SoftwareUpdateCompletedSuccessfully");
        }

        /// <summary>
        /// Send user answered download prompt msg
        /// </summary>
        public void SendUserAnsweredDownloadPromptMsg(SoftwareManager.UserAnswer answer)
        {
            string answerString;
            // Any answer other than Yes is sent as postponed.
            if (answer == SoftwareManager.UserAnswer.Yes) answerString = "yes";
            else answerString = "postponed";

            this.ExecuteEPCmd("message /send sydeTix.SoftwareManager.UserAnsweredDownloadPrompt " + answerString);
        }

        /// <summary>
        /// Send user answered update prompt msg
        /// </summary>
        public void SendUserAnsweredUpdatePromptMsg(SoftwareManager.UserAnswer answer)
        {
            string answerString;
            if (answer == SoftwareManager.UserAnswer.Yes) answerString = "yes";
            else answerString = "postponed";

            this.ExecuteEPCmd("message /send sydeTix.SoftwareManager.UserAnsweredUpdatePrompt " + answerString);
        }

        /// <summary>
        /// Check if Wide Area Network connection is connected
        /// </summary>
        /// <returns></returns>
        public bool IsConnManagerConnectedToWAN()
        {
            StringBuilder outputstr = new StringBuilder();
            this.ExecuteEPCmd("var /get mediaType", ref outputstr);
            string str = outputstr.ToString();
            if (  (String.Compare(str, "MobileData", true) == 0) 
                || (String.Compare(str, "Dial", true) == 0) 
                || (String.Compare(str, "WiMax", true) == 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Software update connection includes 3 parts:
        /// (1) active system connection
        /// (2) connected to internet
        /// (3) software update activation logic
        /// </summary>
        /// <returns></returns>
        public bool HasSoftwareUpdateQualifiedInternetConnection()
        {
            // The system-level check from Utils must pass first; after that, either the connection
            // manager reporting Connected or SoftwareManager.IsActivation() being true is enough.
            // E.g. system connected, manager not connected and activation true gives true, but
            // with activation false it gives false.
            bool connected = Utils.IsConnectedToInternet();
            if (!connected)
            {
                return false;
            }

            if (!ConnManagerIsInternetConnected() && !SoftwareManager.IsActivation())
                return false;

            return true;
        }

        /// <summary>
        /// Get user locale name
        /// </summary>
        /// <returns></returns>
        public string GetCultureName()
        {
            StringBuilder out_str = new StringBuilder();
            int ret = this.ExecuteEPCmd("sydeTix.UI.GetUserLocale", ref out_str);
            if (ret != 0)
            {
                // Falls back to en-US on any non-zero result, BusError included, so callers always
                // get a name when the runner reports failure.
                return "en-US";
            }
            return out_str.ToString();
        }

        public void SendRunOncePackagePreExecutionMsg(Config.RunOncePackage rop)
        {
            // The UID is passed bare while name and version are quoted, as in the two related
            // messages below.
            this.ExecuteEPCmd(String.Format("message /send sydeTix.SoftwareManager.RunOncePackagePreExecution {0} \"{1}\" \"{2}\"", rop.UID, rop.Name, rop.Version));
        }

        public void SendRunOncePackageExecutionFailureMsg(Config.RunOncePackage rop)
        {
            this.ExecuteEPCmd(String.Format("message /send sydeTix.SoftwareManager.RunOncePackageExecutionFailure {0} \"{1}\" \"{2}\"", rop.UID, rop.Name, rop.Version));
        }

        public void SendRunOncePackageExecutionSuccessMsg(Config.RunOncePackage rop)
        {
            this.ExecuteEPCmd(String.Format("message /send sydeTix.SoftwareManager.RunOncePackageExecutionSuccess {0} \"{1}\" \"{2}\"", rop.UID, rop.Name, rop.Version));
        }

        private void CopyStream(Stream input, Stream output)
        {
            // Copies in 32 KB chunks until Read returns zero or less; each write forwards only the
            // count actually read, so short reads are handled.
            byte[] buffer = new byte[32768];
            while (true)
            {
                int read = input.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                    return;
                output.Write(buffer, 0, read);
            }
        }
        
        /// <summary>
        /// Check if the URI is a HTTP URL
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        private bool IsWebURI(string uri)
        {
            if (uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                return true;
            if (uri.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return true;
            if (uri.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase))
                return true;
            return false;
        }

        /// <summary>
        /// Download resource as current user
        /// </summary>
        /// <param name="remoteURI"></param>
        /// <param name="localFile"></param>
        /// <returns></returns>
        /// <exception cref="WebException"></exception>
        /// <exception cref="InvalidDataException"></exception>
        public int DownloadAsCurrentUserAndWait(string remoteURI, string localFile)
        {
            int retVal = 0;
            StringBuilder out_sb = new StringBuilder();
            
            // Web URIs go to the updater download command with redirects disabled, and anything
            // else goes to DownloadAsCurrentUser with /trynoproxy. Any negative result, including
            // BusError from a runner that failed to load, is thrown as InvalidDataException
            // carrying the runner output; non-negative results are returned.
            if (IsWebURI(remoteURI))
            {
                retVal = this.ExecuteEPCmd("sydeTix.Updater.DownloadFile /disableredirect " + " \"" + remoteURI + "\" " + " \"" + localFile + "\""
                    , ref out_sb);
            }
            else
            {
                out_sb = new StringBuilder();
                retVal = this.ExecuteEPCmd("DownloadAsCurrentUser /trynoproxy " + "\"" + remoteURI + "\" " + "\"" + localFile + "\"", ref out_sb);
                if (retVal < 0)
                {
                    throw new InvalidDataException("Failed to DownloadAsCurrentUser, remote: " + remoteURI + ", local: " + localFile + "\r\noutput: "
                        + out_sb);
                }

                return retVal;
            }

            if (retVal < 0)
            {
                throw new InvalidDataException("Failed to DownloadAsCurrentUser, remote: " + remoteURI + ", local: " + localFile + "\r\noutput: "
                    + out_sb);
            }

            return retVal;
        }

        /// <summary>
        /// Download resource as current user with timeout
        /// </summary>
        /// <param name="remoteURI"></param>
        /// <param name="localFile"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        /// <exception cref="WebException"></exception>
        /// <exception cref="InvalidOperationException"></exception>
        public int DownloadAsCurrentUserAndWait(string remoteURI, string localFile, int timeout)
        {
            int retVal = 0;
            StringBuilder out_sb = new StringBuilder();

            // Routes requests the same way as the two-argument overload, but passes the timeout on
            // to the runner and raises InvalidOperationException on negative results instead.
            if (IsWebURI(remoteURI))
            {
                retVal = this.ExecuteEPCmd("sydeTix.Updater.DownloadFile " + " /disableredirect " + "\"" + remoteURI + "\" " + " \"" + localFile + "\""
                    , ref out_sb, timeout);
            }
            else
            {
                retVal = this.ExecuteEPCmd("DownloadAsCurrentUser /trynoproxy " + "\"" + remoteURI + "\" " + "\"" + localFile + "\"", ref out_sb, timeout);
                if (retVal < 0)
                {
                    throw new InvalidOperationException("Failed to DownloadAsCurrentUser, remote: " + remoteURI + ", local: " + localFile + "\r\noutput: "
                        + out_sb);
                }

                return retVal;
            }

            if (retVal < 0)
            {
                throw new InvalidOperationException("Failed to DownloadAsCurrentUser, remote: " + remoteURI + ", local: " + localFile + "\r\noutput: "
                    + out_sb);
            }

            return retVal;
        }
    }
}
