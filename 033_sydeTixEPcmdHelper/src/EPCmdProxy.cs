/*
 * Runs epcmd commands in process by loading epcmd.exe as a .NET assembly and invoking its static
 * ExecuteSingleCommand through reflection. The command text goes in and the output comes back in a
 * StringBuilder. The executable is looked for next to this assembly first, then in the folder of
 * the bus service's registered image path. On top of that sit helpers that get and set bus
 * variables, with retries on reads and a local cache of values written, and helpers that build
 * message and toast commands. Their switches are quoted and their embedded quotes escaped with a
 * tilde. Callers go through the single Instance.
 */
using sydeTix.Logger;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace sydeTix.EPcmdHelper
{
    public class EPCmdProxy
    {
        /// <summary>
        /// Service name used to look up the registry ImagePath when epcmd.exe is not beside this
        /// assembly.
        /// </summary>
        private const string BusServiceName = "iPlatformService";

        private const string EPCmdFileName = "epcmd.exe";
        /// <summary>
        /// Type and static method looked up in the loaded assembly; the method gets the command
        /// string and the output builder as its two arguments.
        /// </summary>
        private const string EPCmdClassName = "EPCmd.EPCmd";
        private const string EPCmdMethodName = "ExecuteSingleCommand";

        /// <summary>
        /// Resolved once in the static constructor, before Instance is created, because the
        /// instance constructor loads from it.
        /// </summary>
        private static readonly string EPCmdFullPathName;
        /// <summary>
        /// Guards writes to the variables cache. The getter and setter of VariablesCache do not
        /// take this lock.
        /// </summary>
        private static readonly object _syncRoot = new object();

        private static readonly IAppLog _log = new AppLog("", true);

        /// <summary>
        /// Records each value passed to SetBusVariable, keyed by variable name. It is filled before
        /// the set command runs, so it holds the value even when the command fails. Reads never
        /// consult it.
        /// </summary>
        private Dictionary<string, string> _variablesCache = new Dictionary<string, string>();
        private Assembly _assembly;

        /// <summary>
        /// The order matters: the path must be set before the instance constructor runs, or no
        /// assembly would be loaded.
        /// </summary>
        static EPCmdProxy()
        {
            EPCmdFullPathName = GetEPCmdPath();
            Instance = new EPCmdProxy();
        }

        /// <summary>
        /// If the file is missing, _assembly stays null and every command returns code 1 without
        /// running.
        /// </summary>
        private EPCmdProxy()
        {
            if (!string.IsNullOrEmpty(EPCmdFullPathName) && File.Exists(EPCmdFullPathName))
            {
                _assembly = Assembly.LoadFile(EPCmdFullPathName);
            }
        }

        public static EPCmdProxy Instance { get; private set; }

        public Dictionary<string, string> VariablesCache
        {
            get
            {
                return _variablesCache;
            }

            set
            {
                _variablesCache = value;
            }
        }

        /// <summary>
        /// Codes that the command wrapper returns; any other value comes straight from
        /// ExecuteSingleCommand.
        /// </summary>
        public enum EPCmdReservedErrCode
        {
            OK = 0,                 // PASS!
            InternalError = -3800,  // dll internal error
            BusError = -3801,       // Bus error
            NotFoundError = -3802,  // Bus variable not found
            EmptyResult = -3804,    // a reply that should hold text came back empty
        }


        private bool IsEPCmdAvailable
        {
            get { return _assembly != null; }
        }

        private void SetVariableInCache(string key, string val)
        {
            lock (_syncRoot)
            {
                _variablesCache[key] = val;
            }
        }

        /// <summary>
        /// Example: if this assembly sits in C:\App and there is no C:\App\epcmd.exe, an ImagePath
        /// of "C:\Svc\bus.exe" (quotes and spaces trimmed) gives C:\Svc\epcmd.exe. With no registry
        /// value the result is an empty string.
        /// </summary>
        private static string GetEPCmdPath()
        {
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string path = Path.Combine(directory, EPCmdFileName);
            if (!File.Exists(path))
            {
                path = Registry.GetValue(@"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Services\" + BusServiceName, "ImagePath", null) as string ?? string.Empty;
                if (!string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetDirectoryName(path.Trim().Trim('"')), EPCmdFileName);
                }
            }
            return path;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int ExecuteDLL(string parameter, ref StringBuilder outputstr)
        {
            Logic.AssertNonUiThread();
            // Returned unchanged when no assembly is loaded, so 1 means the executable was not
            // available.
            int retCode = 1;
            if (_assembly != null)
            {
                try
                {
                    // If the type is missing, executor is null and the call below throws
                    // NullReferenceException. That is not caught here, so it reaches the
                    // ExecuteEPCmd wrappers, which turn it into BusError.
                    Type executor = _assembly.GetType(EPCmdClassName);

                    //The invoked method will have these 2 parameters
                    //var /get KeyName
                    object[] param = new object[] { parameter, outputstr };
                    // Output is read back through the StringBuilder the caller passed in; its
                    // contents are changed by the invoked method.
                    retCode = (int)executor.InvokeMember(EPCmdMethodName,
                                     BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod,
                                     null,
                                     null,
                                     param);
                }
                catch (TargetInvocationException)
                {
                    retCode = (int)EPCmdReservedErrCode.BusError;
                }
            }
            return retCode;
        }

        /// <summary>
        /// Same as the out-string ExecuteEPCmd but writes no log line on failure. Any exception
        /// gives BusError and an empty output.
        /// </summary>
        public int ExecuteEPCmdWithoutLog(string fullCommand, out string outputstr)
        {
            int errCode;
            StringBuilder outputBuilder = new StringBuilder();
            try
            {
                errCode = ExecuteDLL(fullCommand, ref outputBuilder);
                outputstr = outputBuilder.ToString();
            }
            catch
            {
                outputstr = "";
                errCode = (int)EPCmdReservedErrCode.BusError;
            }
            return errCode;
        }

        /// <summary>
        /// With no args the command is passed through unformatted, so literal braces in it are
        /// kept. With args, string.Format applies. For example, ("var /get {0}", "x") becomes "var
        /// /get x". The output is discarded; only the code is returned.
        /// </summary>
        public int ExecuteEPCmd(string commandFormat, params object[] args)
        {
            //commandFormat should be a good format string which can be read by string.Format;
            var fullCommand = (args == null || args.Length == 0) ? commandFormat
                : string.Format(commandFormat, args);

            string outputstr;
            return ExecuteEPCmd(fullCommand, out outputstr);
        }

        /// <summary>
        /// Output starts empty, so it is an empty string and never null when an exception occurs.
        /// Exceptions are logged with the full command and returned as BusError.
        /// </summary>
        public int ExecuteEPCmd(string fullCommand, out string outputstr)
        {
            int errCode;
            StringBuilder outputBuilder = new StringBuilder();
            outputstr = string.Empty;

            try
            {
                errCode = ExecuteDLL(fullCommand, ref outputBuilder);
                outputstr = outputBuilder.ToString();
            }
            catch (TargetInvocationException ex)
            {
                _log.Error("Failed to execute EPCMD, cmd: {0}\n{1}", fullCommand, (ex.InnerException ?? ex).Message);
                errCode = (int)EPCmdReservedErrCode.BusError;
            }
            catch (Exception ex)
            {
                _log.Error("Failed to execute EPCMD, cmd: {0}\n{1}", fullCommand, string.Format("Exception Details:\n{0}\n", ex));
                errCode = (int)EPCmdReservedErrCode.BusError;
            }
            return errCode;
        }

        /// <summary>
        /// Clears a builder the caller passes in, or creates one when given null, so the output
        /// never carries old text. Exceptions become BusError without logging.
        /// </summary>
        public int ExecuteEPCmd(string fullCommand, ref StringBuilder outputstr)
        {
            if (outputstr != null)
            {
                outputstr.Length = 0;
            }
            else
            {
                outputstr = new StringBuilder();
            }
            try
            {
                return ExecuteDLL(fullCommand, ref outputstr);
            }
            catch (Exception)
            {
                return (int)EPCmdReservedErrCode.BusError;
            }
        }

        public void SendInvalidConfigMessage(string configfile)
        {
            //epcmd.exe message /send sydeTix.InvalidConfig "configfile"
            ExecuteEPCmd(@"message /send sydeTix.InvalidConfig ""{0}""", configfile);
        }

        /// <summary>
        /// Returns the value text on OK, or an empty string once every attempt has failed. The
        /// result is never null.
        /// </summary>
        public string GetBusVariableValue(string variableName, bool ignoreNotFound = false)
        {
            string value = null;
            string command = @"var /get " + variableName;

            // The command runs up to three times and stops at the first success. Otherwise the
            // value returned is whatever the last pass left in value.
            for (var i = 0; i < 3; i++)
            {
                int errCode = ExecuteEPCmd(command, out value);

                switch (errCode)
                {
                    case (int)EPCmdReservedErrCode.OK:
                        return value ?? string.Empty;

                    // Bus errors are retried; if all three attempts fail this way the result is
                    // empty.
                    case (int)EPCmdReservedErrCode.BusError:
                        _log.Error("GetBusVariableValue({0}) failed with error code {1}.", variableName, errCode);
                        value = string.Empty;
                        continue;

                    // When ignoreNotFound is set, a missing variable is retried silently and ends
                    // as an empty string. Otherwise it falls through to the error logging below
                    // and is retried too.
                    case (int)EPCmdReservedErrCode.NotFoundError:        // Variable not found
                        if (ignoreNotFound)
                        {
                            value = string.Empty;
                            continue;
                        }
                        break;
                }
                // Reached for NotFound without ignoreNotFound and for any code with no case above.
                // It logs the output text, then the code, and the loop tries again.
                _log.Error(value);
                _log.Error("GetBusVariableValue({0}) failed with error code {1}.", variableName, errCode);
                value = string.Empty;
            }

            return value ?? string.Empty;
        }

        /// <summary>
        /// Returns true whenever no exception is thrown. The command's error code is not checked,
        /// and an empty Name returns true without sending anything. A null Value is replaced with
        /// an empty string on the caller's object before it is cached and sent. Embedded quotes in
        /// Value are not escaped here.
        /// </summary>
        public bool SetBusVariable(
            BusVariable busVariable,
            bool logIntoBus = true // use var /donotlog so that the script won't wipe out the log
            )
        {
            bool success = false;
            string output = string.Empty;

            try
            {
                string command;

                // Any mode other than EnumVarMode.System writes the variable in user scope.
                var scope = busVariable.VarMode.Equals(EnumVarMode.System) ? "sys" : "user";

                //
                // For command-line strings, use the string delimiters (").  The equal sign
                // (=) cannot be omitted.
                // If a string surrounded by quotes contains a quotation mark character, escape the 
                // quote by using a tilde (~) preceding the character you want to preserve.
                //            
                if (!string.IsNullOrEmpty(busVariable.Name))
                {
                    if (busVariable.Value == null)
                    {
                        busVariable.Value = string.Empty;
                    }

                    SetVariableInCache(key: busVariable.Name, val: busVariable.Value);

                    // epcmd.exe var /set /{sys,user} varname "value"
                    if (!logIntoBus)
                    {
                        // Example: Name "a", Value "1", System mode and logIntoBus false give: var
                        // /set /sys a "1" /donotlog.
                        command = string.Format(@"var /set /{0} {1} ""{2}"" {3}", scope, busVariable.Name, busVariable.Value, "/donotlog");
                    }
                    else
                    {
                        command = string.Format(@"var /set /{0} {1} ""{2}""", scope, busVariable.Name, busVariable.Value);
                    }
                    ExecuteEPCmd(command, out output);
                }

                success = true;
            }
            catch
            {
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Sets each variable in order, always with logging into the bus. Individual results are
        /// ignored, so this is false only when an exception escapes, such as a null array.
        /// </summary>
        public bool SetBusVariables(params BusVariable[] busVariables)
        {
            bool success = false;
            try
            {
                foreach (BusVariable busVariable in busVariables)
                {
                    SetBusVariable(busVariable);
                }

                success = true;
            }
            catch
            {
                success = false;
            }

            return success;
        }

        public void DisplayToastMessage(string message, ToastUIIcon icon)
        {
            MessageToastEx(message: message, icon: icon);
        }

        public void DisplayToastMessage(string message, string title)
        {
            MessageToastEx(message: message, title: title);
        }

        /// <summary>
        /// Toasts never get the topMost or showAgain switches, and the command's result is
        /// discarded.
        /// </summary>
        public void MessageToastEx(
            string message,
            string title = null,
            MsgBoxButton? buttons = null,
            ToastUIIcon? icon = null,
            TimeSpan? timeout = null,
            bool noAutoReset = false,
            string miscSwitches = null
            )
        {
            var command = FormatMessageCommand("sydeTix.UI.MessageToastEx",
                message: message,
                title: title,
                buttons: buttons,
                icon: icon,
                timeout: timeout,
                noAutoReset: noAutoReset,
                topMost: false,
                showAgain: false,
                miscSwitches: miscSwitches
                );

            ExecuteEPCmd(command);
        }

        /// <summary>
        /// Reads the button and showagain texts from the first child of the reply's root element.
        /// Names are matched without case and the last match wins. Both outputs stay empty when
        /// absent. The return value is 0 in every case, and malformed XML throws from LoadXml.
        /// </summary>
        public int DecodeMessageBoxExResult(string sResult, out string sButton, out string sShowAgain)
        {
            sButton = "";
            sShowAgain = "";

            var xdoc = new XmlDocument();
            // With no resolver set, loading the reply does not fetch external resources.
            xdoc.XmlResolver = null;
            xdoc.LoadXml(sResult);

            XmlNode rootNode = xdoc.FirstChild;
            if (rootNode.HasChildNodes)
            {
                foreach (XmlNode node in rootNode.ChildNodes)
                {
                    if (string.Equals(node.Name, "button", StringComparison.OrdinalIgnoreCase))
                    {
                        sButton = node.InnerText;
                    }
                    else if (string.Equals(node.Name, "showagain", StringComparison.OrdinalIgnoreCase))
                    {
                        sShowAgain = node.InnerText;
                    }
                }
            }

            return 0;
        }

        //Example: message /send sydeTix.UI.MessageBoxEx
        ///message "test one two three" 
        ///caption "My TestCaption" 
        ///buttons OKCancel 
        ///icon Warning 
        ///autodismiss 100 
        ///noAutoReset
        //
        //        <Result>
        //        <button>yes</button>
        //        <showagain>false</showagain>
        //        </Result>
        public string MessageBoxEx(
            string message,
            string title = null,
            MsgBoxButton? buttons = null,
            ToastUIIcon? icon = null,
            TimeSpan? timeout = null,
            bool noAutoReset = false,
            bool topMost = false,
            bool showAgain = false,
            string miscSwitches = null
            )
        {
            // Returns the raw reply, normally the Result XML shown above. When the code is not OK
            // it returns the literal "Error" instead.
            string sResult;
            var command = FormatMessageCommand("sydeTix.UI.MessageBoxEx",
                message: message,
                title: title,
                buttons: buttons,
                icon: icon,
                timeout: timeout,
                noAutoReset: noAutoReset,
                topMost: topMost,
                showAgain: showAgain,
                miscSwitches: miscSwitches
                );

            var errCode = ExecuteEPCmd(command, out sResult);

            // Client hangs when UI messages are donated after autodismiss
            if (errCode != (int)EPCmdReservedErrCode.OK)
            {
                return "Error";
            }

            return sResult;
        }

        //Keeping this version of the method to make it backwards compatable
        public string UIMessageBoxNoAutoReset(string message, string title, string buttons, string icon, uint timeout)
        {
            // Button and icon names that do not match an enum value, ignoring case, become null,
            // and their switches are then left out. The timeout is in milliseconds.
            return MessageBoxEx(
                message: message,
                title: title,
                buttons: ParseArg<MsgBoxButton>(buttons),
                icon: ParseArg<ToastUIIcon>(icon),
                timeout: TimeSpan.FromMilliseconds(timeout),
                noAutoReset: true,
                topMost: true
                );
        }

        //Display a message box with a checkbox
        //Returns : show check box or not
        public bool UIMessageBoxWithCheckbox(string message, string title, MsgBoxButton button, ToastUIIcon icon, uint timeout)
        {
            // The showAgain argument is true, so /showAgain is added and the reply carries the
            // checkbox state.
            const bool NotShowAgain = true;

            // Stays true when the reply is "Error", has no Result, lacks the element, or holds
            // text that does not parse as a boolean.
            bool bShowAgain = true;

            string sResult = MessageBoxEx(
                message: message,
                title: title,
                buttons: button,
                icon: icon,
                timeout: TimeSpan.FromMilliseconds(timeout),
                noAutoReset: false,
                topMost: false,
                showAgain: NotShowAgain);

            // An "Error" reply does not contain "Result", so it skips parsing and the default is
            // returned.
            if (!string.IsNullOrEmpty(sResult) && sResult.IndexOf("Result", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                try
                {
                    XDocument xdoc = XDocument.Load(new StringReader(sResult));
                    // Element names here are case-sensitive, so both the documented <showagain>
                    // and <ShowAgain> are tried. A missing element throws and is swallowed
                    // below.
                    XElement eShowAgain = xdoc.Element("Result").Element("showagain") ?? xdoc.Element("Result").Element("ShowAgain");
                    string sTemp = eShowAgain.Value;
                    if (sTemp != null)
                    {
                        if (!bool.TryParse(sTemp, out bShowAgain))
                        {
                            bShowAgain = true;
                        }
                    }
                }
                catch (Exception ee)
                {
                }
            }

            return bShowAgain;
        }

        /// <summary>
        /// Builds the command text in a fixed switch order. Null strings, null enums and false
        /// flags are left out. Example: message 'Say "hi"', buttons OK, a 5-second timeout and
        /// noAutoReset give: sydeTix.UI.MessageBoxEx /message "Say ~"hi~"" /buttons "OK"
        /// /autodismiss "00:00:05" /noAutoReset.
        /// </summary>
        private string FormatMessageCommand(
            string command,
            string message,
            string title,
            MsgBoxButton? buttons,
            ToastUIIcon? icon,
            TimeSpan? timeout,
            bool noAutoReset,
            bool topMost,
            bool showAgain,
            string miscSwitches)
        {
            FormatParam(ref message);

            FormatParam(ref title);

            var commandBuilder = new StringBuilder(command);
            AppendArg(commandBuilder, "/message", message);
            AppendArg(commandBuilder, "/caption", title);
            AppendArg(commandBuilder, "/buttons", buttons);
            AppendArg(commandBuilder, "/icon", icon);
            AppendArg(commandBuilder, "/autodismiss", timeout);

            AppendArg(commandBuilder, "/noAutoReset", noAutoReset);
            AppendArg(commandBuilder, "/topMost", topMost);
            AppendArg(commandBuilder, "/showAgain", showAgain);
            // miscSwitches goes through the string overload with a null switch name, so it is
            // appended inside quotes after the other switches.
            AppendArg(commandBuilder, null, miscSwitches);

            return commandBuilder.ToString();
        }

        #region Parsing Methods

        /// <summary>
        /// Case-insensitive name lookup through Enums; null, empty or unknown text gives null
        /// rather than a default value.
        /// </summary>
        private T? ParseArg<T>(string arg)
            where T : struct
        {
            T value;

            return Enums.TryParse<T>(arg, out value) ? value : (T?)null;
        }

        #endregion

        #region Message formatting

        /// <summary>
        /// Member names are written verbatim into /buttons and /icon, so renaming one changes the
        /// command text that is sent.
        /// </summary>
        public enum MsgBoxButton
        {
            None,
            OK,
            OKCancel,
            YesNo,
            YesNoCancel,
        }

        public enum ToastUIIcon
        {
            None,
            Asterisk,
            Error,
            Exclamation,
            Hand,
            Information,
            Question,
            Stop,
            Warning,
        }

        public enum MsgReturnAction
        {
            OK = 0,
            Cancel = 2,
        }

        /// <summary>
        /// Escapes each double quote with a leading tilde, as the quoted-string rule in
        /// SetBusVariable describes. For example, a "b becomes a ~"b. Null is left as null.
        /// </summary>
        private void FormatParam(ref string param)
        {
            if (param != null && param.IndexOf('"') >= 0)
            {
                param = param.Replace("\"", "~\"");
            }
        }

        private void AppendArg(StringBuilder commandBuilder, string commandSwitch, string arg)
        {
            if (arg != null)
            {
                commandBuilder.AppendFormat(" {0} \"{1}\"", commandSwitch, arg);
            }
        }

        /// <summary>
        /// Flags are written as bare switches with no value and only when true.
        /// </summary>
        private void AppendArg(StringBuilder commandBuilder, string commandSwitch, bool arg)
        {
            if (arg)
            {
                commandBuilder.AppendFormat(" {0}", commandSwitch);
            }
        }

        /// <summary>
        /// The value's ToString goes in quotes. For enums that is the member name; for a TimeSpan
        /// it is the hh:mm:ss form.
        /// </summary>
        private void AppendArg<T>(StringBuilder commandBuilder, string commandSwitch, T? arg)
            where T : struct
        {
            if (arg != null)
            {
                commandBuilder.AppendFormat(" {0} \"{1}\"", commandSwitch, arg.Value);
            }
        }

        #endregion
    }
}
