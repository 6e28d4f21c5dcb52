/*
 * Runs bus commands in-process by loading epcmd.exe, found in the bus service's directory, as an
 * assembly and calling its static ExecuteSingleCommand through reflection. Thin wrappers build
 * command lines for message boxes, toasts, connection status and running as the current user on
 * top of that call. The static constructor builds the single Instance. If the registry lookup
 * fails, the path stays null, the load throws inside ExecuteEPCmd, and the caller gets BusError.
 * The class also remembers the last conflict-state XML and the last conflict message so identical
 * repeats are not sent again, and it caches localized strings for the current user's locale.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using ConflictDetection;
using sydeTix.EPcmdHelper;
using sydeTix.Localizer;
using sydeTix.Logger;
using Microsoft.Win32;

namespace sydeTix.ConflictDetection
{
    internal class ConflictDetectorEPCmdProxy
    {
        /// <summary>
        /// Locale the cached messages were read for; when the bus reports a different locale,
        /// GetResource rereads the messages.
        /// </summary>
        string _selectedLocale = string.Empty;

        const string BusServiceName = "iPlatformService";
        const string EPCmdFileName = "epcmd.exe";

        const string EPCmdClassName = "EPCmd.EPCmd";
        const string EPCmdMethodName = "ExecuteSingleCommand";

        /// <summary>
        /// Full path of epcmd.exe beside the bus service image; stays null when the service key or
        /// its ImagePath is missing.
        /// </summary>
        readonly string EPCmdFullPathName;


        static IAppLog _log;
        Localize _localize;
        Dictionary<string, string> _localizedMessages;

        /// <summary>
        /// Last XML that was written to the ConflictState bus variable; SetConflictState skips a
        /// state that serializes to the same text.
        /// </summary>
        string _conflictStateXml;
        /// <summary>
        /// Last message that was toasted; SendConflictMessage ignores a message equal to it.
        /// </summary>
        string _conflictMessage;

        public static ConflictDetectorEPCmdProxy Instance { get; private set; }

        /// <summary>
        /// Creates a default log before the single Instance; SetLog can replace that log afterward.
        /// </summary>
        static ConflictDetectorEPCmdProxy()
        {
            _log = new AppLog("", true);
            Instance = new ConflictDetectorEPCmdProxy();
        }

        /// <summary>
        /// Reserved negative results; in the shown code only BusError is produced, when a command
        /// throws.
        /// </summary>
        public enum EPCmdReservedErrCode
        {
            OK = 0,
            InternalError = -3800,
            BusError = -3801,
            NotFoundError = -3802,
        }

        private ConflictDetectorEPCmdProxy()
        {
            // Either lookup failing returns early and leaves EPCmdFullPathName null.
            var regKey = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\" + BusServiceName);
            if (regKey == null)
            {
                return;
            }

            var busServicePathName = (string)regKey.GetValue("ImagePath", null);
            if (busServicePathName == null)
            {
                return;
            }

            // ImagePath may be quoted, so "X:\Svc\host.exe" with its quotes is trimmed to
            // X:\Svc\host.exe, which yields X:\Svc\epcmd.exe below.
            var hostModuleFullPath = busServicePathName.Trim().Trim("\"".ToCharArray());

            EPCmdFullPathName = Path.Combine(Path.GetDirectoryName(hostModuleFullPath), EPCmdFileName);
        }

        private bool IsEPCmdAvailable
        {
            get { return EPCmdFullPathName != null; }
        }

        public static void SetLog(IAppLog log)
        {
            _log = log;
            _log.Info("SetLog()");
        }

        /// <summary>
        /// Loads the file as an assembly and invokes the public static ExecuteSingleCommand with
        /// the command and the output builder. The int it returns is the command's result. Text the
        /// command appends to that builder object is visible to the caller.
        /// </summary>
        private int ExecuteDLL(string parameter, ref StringBuilder outputstr)
        {
            string dllName = EPCmdFullPathName;

            Assembly assembly = Assembly.LoadFile(dllName);
            Type type = assembly.GetType(EPCmdClassName);

            object[] param = new object[2];
            param[0] = parameter;
            param[1] = outputstr;

            return (int)type.InvokeMember(EPCmdMethodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, param);
        }

        /// <summary>
        /// Clears the output, then runs the command. Any exception, including one from a null path
        /// or a failed load, is logged and becomes BusError (-3801).
        /// </summary>
        public int ExecuteEPCmd(string fullCommand, ref StringBuilder outputstr, bool toLog = false)
        {
            if (toLog)
            {
                _log.Info("ExecuteEPCmd({0})", fullCommand);
            }

            outputstr.Length = 0;  // reset output str

            try
            {
                int res = ExecuteDLL(fullCommand, ref outputstr);
                return res;
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return (int)EPCmdReservedErrCode.BusError;
        }

        /// <summary>
        /// Runs a command when only the result code matters; the output is discarded.
        /// </summary>
        public int ExecuteEPCmd(string fullCommand)
        {
            var output = new StringBuilder();
            return ExecuteEPCmd(fullCommand, ref output);
        }

        public void RunAsCurrentUser(string str)
        {
            var output = new StringBuilder();
            var ret = ExecuteEPCmd("RunAsCurrentUser " + str, ref output);
            // Only a negative result is treated as failure here, while the other wrappers check
            // for any non-zero result.
            if (ret < 0)
            {
                _log.Error("Failed to RunAsCurrentUser: " + str + ", output: " + output);
            }
        }

        public void DisconnectInternet()
        {

            StringBuilder outStr = new StringBuilder();
            int ret = ExecuteEPCmd("sydeTix.ConnManager.Disconnect", ref outStr);
            if (ret != 0)
            {
                _log.Error("Failed to disconnect Internet connection");
            }
        }

        public bool ConnManagerIsInternetConnected()
        {
            StringBuilder str = new StringBuilder();
            ExecuteEPCmd("var /get internetConnStatus", ref str);
            // A failed command leaves the output empty, which reads as not connected; only the
            // exact text Connected, ignoring case, gives true.
            return string.Equals(str.ToString(), "Connected", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the command's output text, which is empty if the command threw. The message and
        /// caption are quoted; buttons, icon and timeout are inserted as they are.
        /// </summary>
        public string UiMessageBoxEx(string msg, string caption, string buttons, string icon, uint timeout)
        {
            var res = new StringBuilder();
            var ret = ExecuteEPCmd(string.Format("sydeTix.UI.MessageBoxEx \"{0}\" /Caption \"{1}\" /Buttons {2} /Icon {3} /AutoDismiss {4} /TopMost", msg, caption, buttons, icon, timeout), ref res);
            if (ret != 0)
            {
                _log.Error("Failed to pop up message box");
            }
            return res.ToString();
        }

        public void UiMessageToast(string msg, string caption, string icon, TimeSpan? lifetime = null)
        {
            var sb = new StringBuilder("sydeTix.UI.MessageToastEx");
            // A null caption becomes empty and a null icon becomes None.
            sb.AppendFormat(" \"{0}\" /caption \"{1}\" /icon \"{2}\"", msg, caption ?? string.Empty, icon ?? "None");
            if (lifetime.HasValue)
            {
                // The TimeSpan is written in its default form, so 30 seconds appears as 00:00:30.
                sb.AppendFormat(" /lifetime {0}", lifetime.Value);
            }
            var parameter = sb.ToString();
            // The builder holds the command text until it is captured, then is reused as the
            // output buffer.
            sb.Length = 0;
            var ret = ExecuteEPCmd(parameter, ref sb);
            if (ret != 0)
            {
                _log.Error("Failed to toast message");
            }
        }

        /// <summary>
        /// Needs _localize, which GetResource creates before calling this method.
        /// </summary>
        public bool GetAllLanguageResources(string selectedLocale)
        {
            return _localize.ReadLocaleMessages(selectedLocale, out _localizedMessages);
        }

        public string GetResource(string id, string defaultValue)
        {
            string sRes;
            String selectedLocale;

            // Localize is created lazily from the directory of this assembly; the local variable
            // is then reused for the user's locale.
            if (_localize == null)
            { 
                selectedLocale = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                _localize = new Localize(selectedLocale);
            }

            // Find Current User's Locale
            sydeTix.EPcmdHelper.EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.UI.GetUserLocale", out selectedLocale);
            // See if we've looked for language resources yet
            if ((_localizedMessages == null || _localizedMessages.Count == 0) || !_selectedLocale.Equals(selectedLocale))
            {
                // if Old current user locale doesn't match with new current user locale then offer messages again for new user locale
                _selectedLocale = selectedLocale;
                // Read all language resources
                GetAllLanguageResources(_selectedLocale);
            }

            // Try to find the resource in _localizedMessages
            _localizedMessages.TryGetValue(id, out sRes);
            // A missing or empty entry falls back to defaultValue.
            if (string.IsNullOrEmpty(sRes))
            {
                sRes = defaultValue;
            }
            return sRes;
        }

        /// <summary>
        /// Serializes the state as indented XML without a declaration. It writes the ConflictState
        /// bus variable only when that text differs from the last successful write. A failed write
        /// leaves the cache unchanged, so the next call tries again.
        /// </summary>
        public void SetConflictState(ConflictState state)
        {
            StringBuilder str = new StringBuilder();
            var settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true };
            using (var writer = XmlWriter.Create(str, settings))
            {
                var serializer = new XmlSerializer(typeof(ConflictState));
                serializer.Serialize(writer, state);
                var xml = str.ToString();
                if (!string.Equals(xml, _conflictStateXml))
                {
                    var ret = EPCmdProxy.Instance.SetBusVariable(new BusVariable("ConflictState", xml), true);
                    if (!ret)
                    {
                        _log.Error("Failed to set conflict detection state.");
                    }
                    else
                    {
                        _conflictStateXml = xml;
                    }
                }
            }
        }

        public void SendConflictMessage(string message)
        {
            if (!string.Equals(message, _conflictMessage))
            {
                // The message is stored before the toast is sent, so the same text is suppressed
                // next time even if this toast failed; the toast lasts 30 seconds.
                UiMessageToast(_conflictMessage = message, string.Empty, null, TimeSpan.FromSeconds(30));
            }
        }
    }
}
