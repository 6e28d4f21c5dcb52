/*
 * Runs EPCmd commands in-process by loading epcmd.exe, found next to the iPlatformService
 * executable, and invoking its static ExecuteSingleCommand method through reflection. ExecuteEPCmd
 * is the single gateway: it clears the output buffer, runs the command, and maps any exception to
 * the reserved BusError code. Every public helper builds a command string, calls that gateway, and
 * then logs on a non-zero result, compares the text output, or returns it. A lazily created
 * singleton holds the resolved path and a cache of localized messages for GetResource. The static
 * log can be swapped with SetLog at any time.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.ServiceProcess;
using System.Collections.Generic;
using sydeTix.Utils;
using sydeTix.Logger;
using sydeTix.Localizer;
using sydeTix.EPcmdHelper;
using Microsoft.Win32;

namespace sydeTix.PolicyEnforcer
{
    /// <summary>
    /// Proxy for executing EPCmd commands. This wrapper loads epcmd.exe and invokes
    /// its command entry point.
    /// </summary>
    internal class EnforcerEPCmdProxy
    {
        /// <summary>
        /// Name of the service key under HKLM\System\CurrentControlSet\Services whose ImagePath
        /// locates epcmd.exe.
        /// </summary>
        private const string BusServiceName = "iPlatformService";

        private const string EPCmdFileName = "epcmd.exe";
        private const string EPCmdClassName = "EPCmd.EPCmd";
        private const string EPCmdMethodName = "ExecuteSingleCommand";

        private static object syncRoot = new Object();
        /// <summary>
        /// Volatile so that the lock-free first check in Instance sees a fully constructed object.
        /// </summary>
        private static volatile EnforcerEPCmdProxy instance;
        /// <summary>
        /// Used until SetLog replaces it. It is shared by all callers because it is static.
        /// </summary>
        private static IAppLog _log = new AppLog("", true); // when no specific SetLog is called, use a default do-nothing log

        public static EnforcerEPCmdProxy Instance
        {
            get
            {
                // Double-checked locking: the lock is taken only while the instance is still null,
                // and the second check stops two threads that raced past the first from both
                // constructing one.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new EnforcerEPCmdProxy();
                    }
                }

                return instance;
            }
        }

        public static void SetLog(IAppLog log)
        {
            // Replaces the log for every later call on the singleton. Passing null would make this
            // next line throw.
            _log = log;
            _log.Info("SetLog()");
        }

        /// <summary>
        /// Left null when the service key or its ImagePath is missing. ExecuteDLL then fails, and
        /// ExecuteEPCmd reports BusError.
        /// </summary>
        private readonly string EPCmdFullPathName;
        private Localize _localize;
        private Dictionary<string, string> _localizedMessages;
        /// <summary>
        /// Starts empty, so the first GetResource call always differs from the user's locale and
        /// loads messages.
        /// </summary>
        private string _selectedLocale = string.Empty;

        // Convention: Negative 4-digit error codes are reserved for error returns that originate 
        // from the proxy.  This works because EPCmd itself can only return error codes up to 
        // –3781.
        public enum EPCmdReservedErrCode
        {
            OK = 0,
            InternalError = -3800,
            BusError = -3801,
            NotFoundError = -3802
        }

        private EnforcerEPCmdProxy()
        {
            // Returns null when the service is not registered. The constructor then exits and
            // leaves the path unset.
            RegistryKey bussvc = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\" + BusServiceName);
            if (bussvc == null)
            {
                return;
            }

            // Environment variables in ImagePath are expanded, so the path is a usable folder.
            string path = (string)bussvc.GetValue("ImagePath", null);
            if (path == null)
            {
                return;
            }

            // Strips whitespace and then surrounding quotes, for example "\"C:\\Svc\\svc.exe\""
            // becomes C:\Svc\svc.exe. Combining its directory with the file name gives
            // C:\Svc\epcmd.exe.
            string temPath = path.Trim().Trim("\"".ToCharArray());

            EPCmdFullPathName = Path.Combine(Path.GetDirectoryName(temPath), EPCmdFileName);
        }

        /// <summary>
        /// <c>true</c> if EPCmd.exe file could be located. 
        /// </summary>
        private bool IsEPCmdAvailable { get { return EPCmdFullPathName != null; } }

        /// <summary>
        /// Loads epcmd.exe from the folder of the iPlatform service and invokes
        /// <code>ClassName.MethodName</code>, passing "parameter" to the method.
        /// </summary>
        private int ExecuteDLL(string parameter, ref StringBuilder outputstr)
        {
            string pdll = EPCmdFullPathName;

            // Loads the assembly on each call. Any load failure, including a null path, surfaces
            // as an exception to ExecuteEPCmd.
            Assembly SampleAssembly = Assembly.LoadFile(pdll);

            Type myType ;
            myType = SampleAssembly.GetType(EPCmdClassName);

            // The caller's StringBuilder instance goes into the argument array, so any text the
            // invoked method writes into that instance is visible through outputstr.
            Object[] MethodArguments = new Object[] { parameter, outputstr };
            // Static invoke with a null target. The return value is unboxed as int, which must
            // match the invoked method's return type.
            return (int) myType.InvokeMember(EPCmdMethodName, BindingFlags.Static | BindingFlags.InvokeMethod | BindingFlags.Public, null, null, MethodArguments);
        }

        /// <summary>
        /// Executes an EPCmd command string such as “policy /reload”.
        /// </summary>
        /// <param name="fullCommand"></param>
        /// <param name="outputstr"></param>
        /// <param name="toLog">=ture to log the execute</param>
        /// <returns>a POLICY_ERR_XXX value, which may include EPCmdReservedErrCode.</returns>
        public int ExecuteEPCmd(string fullCommand, ref StringBuilder outputstr, bool toLog = false)
        {
            if (toLog) _log.Info("ExecuteEPCmd({0})", fullCommand);

            // Clears any earlier content so that the buffer holds only this command's output.
            outputstr.Length = 0;
            try
            {
                int retcode = ExecuteDLL(fullCommand, ref outputstr);
                return retcode;
            }
            catch (System.Exception ex)
            {
                _log.Error(ex);
                // Every exception, whether a missing file, a type not found or a failure inside
                // the command, becomes -3801. Callers cannot tell these apart.
                return (int)EPCmdReservedErrCode.BusError;
            }
        }
        // This version of ExecuteEPCmd discards the command output.
        public int ExecuteEPCmd(string fullCommand)
        {
            StringBuilder outputBldr = new StringBuilder();
            // Logging stays off, because the optional toLog argument is left at its default.
            return ExecuteEPCmd(fullCommand, ref outputBldr);
        }

        #region EPCmd.exe commands

        public void RunAsCurrentUser(string str)
        {
            StringBuilder outputstr = new StringBuilder();
            int ret = ExecuteEPCmd("RunAsCurrentUser " + str, ref outputstr);
            // Only negative codes are treated as failure here, while the other helpers treat any
            // non-zero code as failure.
            if (ret < 0)
            {
                _log.Error("Failed to RunAsCurrentUser: " + str + ", output: " + outputstr);
            }
        }
        public string ParsePowerString(string str)
        {
            StringBuilder outputstr = new StringBuilder();
            int ret = ExecuteEPCmd("var /parse " + str, ref outputstr);
            if (ret != 0)
            {
                _log.Error("Failed to parse power string");
            }
            // The output is returned even when the command failed, so a caller may receive empty
            // or error text.
            return outputstr.ToString();
        }

        public string EvalPowerString(string str)
        {
            StringBuilder outputstr = new StringBuilder();
            int ret = ExecuteEPCmd("var /eval " + str, ref outputstr);
            if (ret != 0)
            {
                _log.Error("Failed to eval power string");
            }
            return outputstr.ToString();
        }

        /// <summary>
        /// Disconnect Internet connection, currently it does not deal with satellite connection.
        /// </summary>
        public void DisconnectInternet()
        {
            StringBuilder outputstr = new StringBuilder();
            int ret = ExecuteEPCmd("sydeTix.ConnManager.Disconnect", ref outputstr);
            if (ret != 0)
            {
                _log.Error("Failed to disconnect Internet connection");
            }
        }

        public bool ConnManagerIsInternetConnected()
        {
            StringBuilder outputstr = new StringBuilder();
            ExecuteEPCmd("var /get internetConnStatus", ref outputstr);
            // The return code is ignored. The answer depends only on the output matching
            // "Connected" ignoring case, and any extra text gives false.
            if (String.Compare(outputstr.ToString(), "Connected", true) == 0)
                return true;
            else
                return false;
        }

        public bool ConnManagerIsDisconnectable()
        {
            StringBuilder outputstr = new StringBuilder();
            ExecuteEPCmd("var /get mediaType", ref outputstr);
            string tmpString = outputstr.ToString();
            // Only these four media types, compared without regard to case, count as
            // disconnectable. Any other output, including an empty one, gives false.
            if ((String.Compare(tmpString, "Wifi", true) == 0) ||
                (String.Compare(tmpString, "MobileData", true) == 0) ||
                (String.Compare(tmpString, "Dial", true) == 0) ||
                (String.Compare(tmpString, "WiMax", true) == 0))
            {
                return true;
            }
            else
                return false;
        }

        public void DisconnectVPN()
        {
            StringBuilder outputstr = new StringBuilder();
            int ret = ExecuteEPCmd("sydeTix.VPNAssistant.Disconnect", ref outputstr);
            if (ret != 0)
            {
                _log.Error("Failed to disconnect VPN connection");
            }
        }

        public bool VPNIsConnected()
        {
            StringBuilder outputstr = new StringBuilder();
            ExecuteEPCmd("var /get tunnelStatus", ref outputstr);
            if (String.Compare(outputstr.ToString(), "Connected", true) == 0)
                return true;
            else
                return false;
        }

        public string UiMessageBoxEx(string msg, string caption, string buttons, string icon, uint timeout)
        {
            StringBuilder outputstr = new StringBuilder();
            // For example, msg "Hi", caption "Note", buttons OK, icon Info and timeout 30 build:
            // sydeTix.UI.MessageBoxEx "Hi" /Caption "Note" /Buttons OK /Icon Info /AutoDismiss 30
            // /TopMost.
            int ret = ExecuteEPCmd(
                String.Format("sydeTix.UI.MessageBoxEx \"{0}\" /Caption \"{1}\" /Buttons {2} /Icon {3} /AutoDismiss {4} /TopMost", msg, caption, buttons, icon, timeout),
                ref outputstr);
            if (ret != 0)
            {
                _log.Error("Failed to pop up message box");
            }
            // The button the user chose, or any other text the command produced, is handed back
            // unparsed.
            return outputstr.ToString();
        }

        public void UiMessageToast(string msg, string caption, string icon)
        {
            StringBuilder outputstr = new StringBuilder();
            int ret = ExecuteEPCmd(
                String.Format("sydeTix.UI.MessageToast \"{0}\" \"{1}\" {2}", msg, caption, icon),
                ref outputstr);
            if (ret != 0)
            {
                _log.Error("Failed to toast message");
            }
        }

        public bool GetAllLanguageResources(string selectedLocale)
        {
            // Requires _localize to be set already, which GetResource does before it calls this
            // method.
            return _localize.ReadLocaleMessages(selectedLocale, out _localizedMessages);
        }

        /// <summary>
        /// Read the resources required by the plugin
        /// </summary>
        /// <param name="id">resource id for which the value has to be retrieved.</param>
        /// <param name="defaultValue"></param>
        public string GetResource(string id, string defaultValue)
        {
            string resourceValue;

            // Created on first use from the folder of the currently executing assembly, then
            // reused.
            if (_localize == null)
            {
                string localizerPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                _localize = new Localize(localizerPath);
            }

            string selectedLocale;
            // The user's locale is fetched on every call, so a locale change is detected on the
            // next lookup.
            EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.UI.GetUserLocale", out selectedLocale);

            // Reloads when nothing is cached, when the cache is empty, or when the locale differs
            // from the one last loaded. The message load's boolean result is not checked.
            if (_localizedMessages == null || _localizedMessages.Count.Equals(0) || !_selectedLocale.Equals(selectedLocale))
            {
                _selectedLocale = selectedLocale;
                GetAllLanguageResources(_selectedLocale);
            }
            // A missing id and an empty stored value both fall back to defaultValue.
            _localizedMessages.TryGetValue(id, out resourceValue);
            if (String.IsNullOrEmpty(resourceValue))
            {
                resourceValue = defaultValue;
            }

            return resourceValue;
        }

        // Enable the Security Interface
        private bool EnableSecurityInterface(string op, int productId, string productVersion)
        {
            StringBuilder sb = new StringBuilder();
            const string dllName = "sydeTix.PolicyEnforcer";
            // Builds e.g. "sydeTix.PolicyEnforcer.EnableFirewall 123 4.5", which EPCmd runs with
            // the output logged.
            string fullCmd = String.Format("{0}.{1} {2} {3}", dllName, op, productId, productVersion);
            int ret = ExecuteEPCmd(fullCmd, ref sb, true);
            // Only a return code of 0 counts as success. Reserved negative codes and EPCmd errors
            // both count as failure.
            bool success = (ret == 0);
            if (success)
            {
                _log.Info("{0} Success", op);
            }
            else
            {
                _log.Error("{0} Failure: {1}", op, sb);
            }

            return success;
        }

        public bool EnableAntivirus(int productId, string productVersion)
        {
            bool success = EnableSecurityInterface("EnableAntivirus", productId, productVersion);
            return success;
        }

        public bool EnableAntiSpyware(int productId, string productVersion)
        {
            bool success = EnableSecurityInterface("EnableAntiSpyware", productId, productVersion);
            return success;
        }

        public bool EnableFirewall(int productId, string productVersion)
        {
            bool success = EnableSecurityInterface("EnableFirewall", productId, productVersion);
            return success;
        }

        #endregion
    }
}
