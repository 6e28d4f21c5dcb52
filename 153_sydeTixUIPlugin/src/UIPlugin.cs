/*
 * Bridges a message bus and a separate GUI process. Static methods with the (string parameter, ref
 * StringBuilder outputstr) signature are bus commands, registered under "sydeTix.UI.<Method>"
 * names, and many of them forward a text command to the GUI over a named pipe and return an
 * integer code. The constructor detects whether it runs in the system context or in a user
 * session, subscribes bus handlers for that context, and schedules a one-shot timer that pushes an
 * initial round of notifications. Commands pass through ExecuteCommand, which on a bus-error code
 * launches the default GUI and retries, then through ExecuteCommandOnce and ExecutePipeCommand
 * into CallNamedPipe. Shared static state covers the credentials queue with its worker thread, the
 * default-GUI lock and event, the help cache and registry-backed launch-once flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using sydeTix.Constants;
using sydeTix.EPcmdHelper;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.PluginConstants;

namespace sydeTix.UIPlugin
{
    
    /// <summary>
    /// Only the constructor and Dispose are instance members; all fields and command methods are
    /// static, so every instance shares one queue, timer, lock and log.
    /// </summary>
    public class UIPlugin : IDisposable
    {

        #region Fields

        /// <summary>
        /// CallNamedPipe connects to a message pipe, writes the request, reads one reply and
        /// closes, all in one call; SetLastError lets ClientSendPipeMessage read the Win32 failure
        /// code afterwards.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CallNamedPipe(string lpNamedPipeName, byte[] lpInBuffer, uint nInBufferSize, [Out] byte[] lpOutBuffer, uint nOutBufferSize, out uint lpBytesRead, uint nTimeOut);

        /// <summary>
        /// One pending credentials request: the account to prompt for and the bus variable that
        /// receives the answer.
        /// </summary>
        class CCredentialQueueItem
        {
            public string AccountName { get; set; }
            public string VariableName { get; set; }
        }

        /// <summary>
        /// Value names under the current-user preferences key; both launch flags are stored as
        /// "True"/"False" strings through SetBool.
        /// </summary>
        private const string KEY_LAUNCH_UI_ONCE_ON_STARTUP = "LaunchUIOnceOnStartup";
        private const string KEY_LAUNCH_OMLITE_ONCE_ON_STARTUP = "LaunchOMLiteOnceOnStartup";
        private const string KEY_LANGUAGE = "Language";
        private const string KEY_DEFAULT_LANGUAGE = "DefaultLanguage";

        private const string DEF_LANGUAGE = "en-US";
        /// <summary>
        /// The process name is matched against Process.ProcessName, which has no extension, while
        /// the file name is joined to the assembly folder to start the GUI.
        /// </summary>
        private const string DefaultGUIProcess = "UIPluginApp";
        private const string DefaultGUIFileName = "UIPluginApp.exe";

        // string representing plugin code 'Vpn_Unknown' held by the "displayMessageCode" bus variable
        // this allows us to filter all but important events from VpnManager and prevent UI from updating too frequently
        private static readonly string Vpn_Unknown = PluginDefs.ReturnCodes.Vpn_Unknown.ToString();

        /// <summary>
        /// Subkey under the machine-wide client key that holds the "Supported" value behind
        /// IsNetworkBridgeSupported.
        /// </summary>
        private static readonly string LocalMachine_NetworkBridgePath = System.IO.Path.Combine(Consts.LocalMachine_MobilityClientRegistryPath, "NetworkBridge");

        /// <summary>
        /// Assigned in the static constructor only after AppLog.Initialize has run.
        /// </summary>
        private static readonly AppLog _log;
        /// <summary>
        /// Help sections keyed by command name, filled lazily by InitHelp on the first help
        /// request; lookups ignore case.
        /// </summary>
        private static readonly Dictionary<string, string> _helpTextMapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// One-shot 0.1 s timer: OnVpnStateChanged starts it, and its tick sends the
        /// VpnStateChanged command to the GUI from the timer rather than inside the bus handler.
        /// </summary>
        private static readonly ManagedTimer _vpnStateChangedTimer;

        /// <summary>
        /// Serializes LaunchDefaultGUI so that concurrent callers cannot each start the GUI
        /// process.
        /// </summary>
        private static readonly object _defaultGuiLock = new object();
        /// <summary>
        /// Set by RegisterDefaultGUI when the launched GUI reports its PID; LaunchDefaultGUI resets
        /// it before starting the process and then waits on it.
        /// </summary>
        private static readonly AutoResetEvent _defaultGUIEvent = new AutoResetEvent(false);
        /// <summary>
        /// Written once by the constructor; LaunchDefaultGUI uses it to decide between starting the
        /// process itself and going through the bus.
        /// </summary>
        private static bool _isSystemContext = false;

        /// <summary>
        /// Guarded by locking on the queue itself, which is also the Monitor object the worker
        /// waits on and that producers and Dispose pulse.
        /// </summary>
        private static readonly Queue<CCredentialQueueItem> _credentialsQueue = new Queue<CCredentialQueueItem>();
        /// <summary>
        /// Created by the first CredentialsDialog request and then reused for every later request.
        /// </summary>
        private static Thread _credentialsThread = null;
        /// <summary>
        /// Volatile so the worker loop sees the write made by Dispose on another thread.
        /// </summary>
        private static volatile bool _stopCredentialsThread = false;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once before any static or instance use, so logging and the VPN timer exist before
        /// the first bus callback arrives.
        /// </summary>
        static UIPlugin()
        {
            // Must precede the AppLog construction below, which writes into this log file.
            AppLog.Initialize("BusPlugins.log");

            _log = new AppLog("`UI:", true);
            _vpnStateChangedTimer = new ManagedTimer("VpnStateChanged Timer", TimeSpan.FromSeconds(0.1), OnVpnStateChanged_Tick) { AutoReset = false };
        }

        public UIPlugin()
        {
            // The assignment inside the condition stores the context flag that LaunchDefaultGUI
            // reads later.
            if ((_isSystemContext = CurrentUserUtils.IsSystemContext()))
            {
                InitSystemContext();
                return;
            }

            #region user context

            InitUserContext();

            #endregion
        }

        #endregion

        #region Registry Helpers

        /// <summary>
        /// System context: subscribes to CBL initialization and per-session VPN variables, then to
        /// logon and logoff so the VPN handlers can be dropped while a user is logged on and
        /// restored after logoff.
        /// </summary>
        private void InitSystemContext()
        {
            // init the messages
            InitSystemContextMessages();

            string result = String.Empty;

            // The logon handler unregisters the system VPN handlers and the logoff handler
            // registers them again; return codes of both registrations are ignored.
            var cblMessageCmdUser = "message /register /m OS.MsgSessionChange.SessionLogon sydeTix.UI.OnUserLoggedOn";
            EPCmdProxy.Instance.ExecuteEPCmd(cblMessageCmdUser, out result);
            _log.Info("Registered handler for Logon notification");

            var cblMessageCmdSys = "message /register /m OS.MsgSessionChange.SessionLogoff sydeTix.UI.OnUserLoggedOff";
            EPCmdProxy.Instance.ExecuteEPCmd(cblMessageCmdSys, out result);
            _log.Info("Registered handler for Logoff notification");

            // Runs OnCblStateChanged with a null parameter so the GUI gets one initial CBL state
            // command; its output is discarded.
            EventHandler timerTick = (sender, e) =>
            {
                StringBuilder outstr = new StringBuilder();
                OnCblStateChanged(null, ref outstr);
            };
            // Fires once after 100 ms, giving bus variables time to be defined before they are
            // read; the timer is not kept in a field.
            var initTimer = new ManagedTimer("FireInitialNotifications", TimeSpan.FromMilliseconds(100), timerTick) { AutoReset = false };
            initTimer.Start();
        }

        /// <summary>
        /// Starts the named executable from the application data folder; if that folder or the file
        /// is missing, nothing is started and no error is reported.
        /// </summary>
        private void StartOMGUIProcess(string name)
        {
            var appDataPath = ActivePath.GetAppDataPath();
            if (!String.IsNullOrEmpty(appDataPath) && Directory.Exists(appDataPath))
            {
                var path = Path.Combine(appDataPath, name);
                if (File.Exists(path))
                {
                    Process.Start(path);
                }
            }
        }

        /// <summary>
        /// User context: subscribes the user-session handlers, performs any pending one-time GUI
        /// launch requested by ShutdownForUpdate, then schedules the initial notifications.
        /// </summary>
        private void InitUserContext()
        {
            // init the messages
            InitUserContextMessages();

            // Each flag is cleared before its launch, so the launch happens at most once per
            // setting even if starting the process throws.
            if (LaunchOMLiteOnceOnStartup)
            {
                LaunchOMLiteOnceOnStartup = false;
                // Clearing the UI flag here means that when both flags are true only the OMLite
                // executable starts, because the next check then reads false.
                LaunchUIOnceOnStartup = false; // ensure OMLite gets launched when both registry settings are true
                StartOMGUIProcess("OMLite.exe");
            }
            if (LaunchUIOnceOnStartup)
            {
                LaunchUIOnceOnStartup = false;
                StartOMGUIProcess("iMobility.exe");
            }

            // force a silent update of the UI status at construction
            // this wait is necessary to allow all variables to be defined
            // before polling them
            EventHandler timerTick = (sender, e) =>
            {
                // All five handlers run with a null parameter; OnVpnStateChanged then derives a
                // null name, skips its filter and starts the debounce timer.
                StringBuilder outstr = new StringBuilder();
                OnAppsChanged(null, ref outstr);
                OnConflictDetectorChanged(null, ref outstr);
                OnEventActionsChanged(null, ref outstr);
                OnVpnStateChanged(null, ref outstr);
                OnDialSessionTimeout(null, ref outstr);
            };
            // Fires once after 100 ms so the variables polled by these handlers are defined before
            // they are read.
            var fireInitialNotificationsTimer = new ManagedTimer("FireInitialNotifications", TimeSpan.FromMilliseconds(100), timerTick) { AutoReset = false };
            fireInitialNotificationsTimer.Start();
        }

        /// <summary>
        /// The system context needs only the CBL initialization variable and the per-session VPN
        /// variables.
        /// </summary>
        private void InitSystemContextMessages()
        {
            InitCblStateMessages();
            InitSysVpnStateMessages();
        }

        private void InitUserContextMessages()
        {
            string result = String.Empty;
            // Routes the software manager's final shutdown notice to ShutdownForUpdate; this
            // registration carries no /m flag, unlike the variable registrations.
            EPCmdProxy.Instance.ExecuteEPCmd("message /register sydeTix.SoftwareManager.FinalNoticeShutdownIpsForUpdate sydeTix.UI.ShutdownForUpdate", out result);

            //separate messages related to VPN related events
            InitVpnMessages();

            // init message capturing for conflict detector
            InitConflictDetectorMessages();

            // init message capturing for event dispatcher
            InitEventActionsMessages();

            // init message capturing for connection status change
            InitConnectStatusMessageChange();

            // init message capturing for network status change
            InitDirectoryNetworkStatusUpdateMessageChange();

            // init message capturing for linked to directory network only via VPN
            InitLinkedOnlyToiPassNetworkMessageChange();

            //Init message capturing for OMLite Autoconnect Start / Stop
            InitOMLiteAutoconnectMessageChange();
        }

        /// <summary>
        /// Five variables with both change and delete messages, so ten register commands all land
        /// on OnVpnStateChanged.
        /// </summary>
        private static void InitVpnMessages()
        {
            var handler = "sydeTix.UI.OnVpnStateChanged";

            // subscribe to notifications concerning VPN status events
            RegisterForVariableChangeAndDeleteNotifications(handler,
                "vpnOnDemandEnabled",
                "tunnelStatus",
                "vpnIntegrationEnabled",
                "enableVpnControls",
                "displayMessageCode");
        }

        /// <summary>
        /// A change or deletion of CBLPluginInitialized makes OnCblStateChanged send its command to
        /// the GUI.
        /// </summary>
        private static void InitCblStateMessages()
        {
            var handler = "sydeTix.UI.OnCblStateChanged";

            // subscribe to notifications concerning CBL Plugin initialized events
            RegisterForVariableChangeAndDeleteNotifications(handler,
                "CBLPluginInitialized");
        }

        /// <summary>
        /// Same five variables as InitVpnMessages but routed to OnCblVpnStateChanged, which sends
        /// VpnStateChanged with no displayMessageCode filter and no timer.
        /// </summary>
        private static void InitSysVpnStateMessages()
        {
            var handler = "sydeTix.UI.OnCblVpnStateChanged";
            // subscribe to notifications concerning changes in any user session vpn state events
            RegisterForVariableChangeAndDeleteNotifications(handler,
                "vpnOnDemandEnabled",
                "tunnelStatus",
                "vpnIntegrationEnabled",
                "enableVpnControls",
                "displayMessageCode");

            _log.Info("Registered system Vpn messages handlers");
        }

        /// <summary>
        /// Mirror of InitSysVpnStateMessages with unregister commands; OnUserLoggedOn calls it at
        /// logon.
        /// </summary>
        private static void UnregisterSysVpnMessages()
        {
            var handler = "sydeTix.UI.OnCblVpnStateChanged";
            // unsubscribe from notifications concerning changes in any user session vpn state events
            UnregisterForVariableChangeAndDeleteNotications(handler,
                "vpnOnDemandEnabled",
                "tunnelStatus",
                "vpnIntegrationEnabled",
                "enableVpnControls",
                "displayMessageCode");

            _log.Info("Un-registered system Vpn messages handlers");
        }

        /// <summary>
        /// Both change and deletion of ConflictState reach OnConflictDetectorChanged.
        /// </summary>
        private static void InitConflictDetectorMessages()
        {
            var handler = "sydeTix.UI.OnConflictDetectorChanged";

            RegisterForVariableChangeAndDeleteNotifications(handler, "ConflictState");
        }

        /// <summary>
        /// Both change and deletion of EventActionsInitialized reach OnEventActionsChanged.
        /// </summary>
        private static void InitEventActionsMessages()
        {
            var handler = "sydeTix.UI.OnEventActionsChanged";

            RegisterForVariableChangeAndDeleteNotifications(handler, "EventActionsInitialized");
        }

        /// <summary>
        /// Change notifications only, no deletes, for the three connection variables; the handler
        /// only sets a named native event.
        /// </summary>
        private static void InitConnectStatusMessageChange()
        {
            var handler = "sydeTix.UI.OnConnectStatusChange";

            RegisterForVariableChangeNotifications(handler, "internetConnStatus", "venueType", "networkName");
        }

        /// <summary>
        /// Change notifications for detectedDirectoryNetwork only; the handler signals a named
        /// native event.
        /// </summary>
        private static void InitDirectoryNetworkStatusUpdateMessageChange()
        {
            var handler = "sydeTix.UI.OnDirectoryNetworkStatusUpdate";

            RegisterForVariableChangeNotifications(handler, "detectedDirectoryNetwork");
        }

        /// <summary>
        /// Change notifications for linkedOnlyToiPassNetwork only; the handler signals a named
        /// native event.
        /// </summary>
        private static void InitLinkedOnlyToiPassNetworkMessageChange()
        {
            var handler = "sydeTix.UI.OnLinkedOnlyToiPassNetwork";
            
            RegisterForVariableChangeNotifications(handler, "linkedOnlyToiPassNetwork");
        }
        /// <summary>
        /// Change notifications for OMLiteAutoconnect only; the handler signals a named native
        /// event.
        /// </summary>
        private static void InitOMLiteAutoconnectMessageChange()
        {
            var handler = "sydeTix.UI.OnOMLiteAutoconnect";
            RegisterForVariableChangeNotifications(handler, "OMLiteAutoconnect");
        }

	    /// <summary>
	    /// One register command per variable, for change messages only.
	    /// </summary>
	    private static void RegisterForVariableChangeNotifications(string handler, params string[] variables)
        {
            SetCommandMessageEvents(variables, "message /register /m System.MsgVarChanged.{0} " + handler);
        }

        /// <summary>
        /// Two commands per variable; for example handler "sydeTix.UI.OnConflictDetectorChanged"
        /// and variable "ConflictState" give "message /register /m
        /// System.MsgVarChanged.ConflictState sydeTix.UI.OnConflictDetectorChanged" and the
        /// matching MsgVarDeleted command.
        /// </summary>
        private static void RegisterForVariableChangeAndDeleteNotifications(string handler, params string[] variables)
        {
            SetCommandMessageEvents(variables, new[]
                                        {
                                            "message /register /m System.MsgVarChanged.{0} " + handler,
                                            "message /register /m System.MsgVarDeleted.{0} " + handler
                                        });
        }

        /// <summary>
        /// Builds the unregister commands for the same change and delete message names that the
        /// register commands used.
        /// </summary>
        private static void UnregisterForVariableChangeAndDeleteNotications(string handler, params string[] variables)
        {
            SetCommandMessageEvents(variables, new[]
                                        {
                                            "message /unregister System.MsgVarChanged.{0} " + handler,
                                            "message /unregister System.MsgVarDeleted.{0} " + handler
                                        });
        }

        /// <summary>
        /// Substitutes each variable into each format and runs the commands variable by variable;
        /// results and return codes are discarded, so a failed registration is not reported to the
        /// caller.
        /// </summary>
        private static void SetCommandMessageEvents(string[] variables, params String[] commandFormats)
        {
            string result;

            foreach (string variable in variables)
            {
                    foreach (string cmdFormat in commandFormats)
                    {
                        EPCmdProxy.Instance.ExecuteEPCmd(string.Format(cmdFormat, variable), out result);
                    }
            }
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Sets the stop flag and pulses the queue so a worker blocked in Monitor.Wait wakes, sees
        /// the flag and leaves its loop; a dialog already running finishes first. Then it sends
        /// Dispose to the GUI once, without launching it.
        /// </summary>
        public void Dispose()
        {
            _stopCredentialsThread = true;

			// awaken the thread if it is waiting
            lock (_credentialsQueue)
            {
                // Monitor.Pulse must be called while the lock is held, hence the lock block.
                Monitor.Pulse(_credentialsQueue);
            }

            var outputstr = new StringBuilder();
            ExecuteCommandOnce("Dispose", ref outputstr);
        }

        #endregion
        
        /// <summary>
        /// Registry-backed flag read by InitUserContext; a missing or unparsable value reads as
        /// false.
        /// </summary>
        private static bool LaunchUIOnceOnStartup
        {
            get { return GetBool(Registry.CurrentUser, Consts.CurrentUser_MobilityPreferencesRegistryPath, KEY_LAUNCH_UI_ONCE_ON_STARTUP, false); }
            set { SetBool(Registry.CurrentUser, Consts.CurrentUser_MobilityPreferencesRegistryPath, KEY_LAUNCH_UI_ONCE_ON_STARTUP, value); }
        }

        /// <summary>
        /// Registry-backed flag set by ShutdownForUpdate when OMLite was running and cleared by
        /// InitUserContext when it relaunches that executable.
        /// </summary>
        private static bool LaunchOMLiteOnceOnStartup
        {
             get { return GetBool(Registry.CurrentUser, Consts.CurrentUser_MobilityPreferencesRegistryPath, KEY_LAUNCH_OMLITE_ONCE_ON_STARTUP, false); }
             set { SetBool(Registry.CurrentUser, Consts.CurrentUser_MobilityPreferencesRegistryPath, KEY_LAUNCH_OMLITE_ONCE_ON_STARTUP, value); }
        }        

        /// <summary>
        /// Stored under the local machine hive, so writing needs matching rights; SetValue logs a
        /// failed write instead of throwing.
        /// </summary>
        private static bool IsNetworkBridgeSupported
        {
            get { return GetBool(Registry.LocalMachine, LocalMachine_NetworkBridgePath, "Supported", false); }
            set { SetBool(Registry.LocalMachine, LocalMachine_NetworkBridgePath, "Supported", value); }
        }

        /// <summary>
        /// Reads the value as a string with the default's text ("False" or "True") as fallback. A
        /// value of another registry type fails the cast, which is caught and logged, and the
        /// default is returned.
        /// </summary>
        private static bool GetBool(RegistryKey registryKey, string subKey, string name, bool defaultValue)
        {
            bool retValue = defaultValue;

            try
            {
                string value = (string)GetValue(registryKey, subKey, name, defaultValue.ToString());
                // TryParse sets its out argument to false on failure, so the default must be
                // restored; it ignores case, so "true" gives true while "1" falls back to the
                // default.
                if (!bool.TryParse(value, out retValue))
                {
                    retValue = defaultValue;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return retValue;
        }

        private static void SetBool(RegistryKey registryKey, string subKey, string name, bool value)
        {
            // Writes "True" or "False", which GetBool parses back.
            SetValue(registryKey, subKey, name, value.ToString());
        }

        /// <summary>
        /// Returns the default when the subkey is missing, when the value is absent, or when
        /// opening or reading throws; the result may be of any registry type, not only string.
        /// </summary>
        private static object GetValue(RegistryKey registryKey, string subKey, string name, object defaultValue)
        {
            var retValue = defaultValue;  // if the key doesn't exist, this will be the default value returned
            try
            {
                using (var key = registryKey.OpenSubKey(subKey))
                {
                    if (key != null)
                    {
                        try
                        {
                            retValue = key.GetValue(name, defaultValue);
                        }
                        catch (ArgumentException ae)
                        {
                            _log.Error(ae);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return retValue;
        }

        /// <summary>
        /// CreateSubKey opens the subkey for writing or creates it; every failure is logged, never
        /// thrown to the caller.
        /// </summary>
        private static void SetValue(RegistryKey registryKey, string subKey, string name, object value)
        {
            try
            {
                using (var key = registryKey.CreateSubKey(subKey))
                {
                    if (key != null)
                    {
                        try
                        {
                            key.SetValue(name, value);
                        }
                        catch (ArgumentException ae)
                        {
                            _log.Error(ae);
                        }
                    }
                    else
                    {
                        // The "as string" cast logs an empty value for anything that is not a
                        // string.
                        _log.Info("Failed to create or open subkey {0} to add key {1} with value {2}", subKey, name, value as string);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                _log.Info("EXCEPTION: failed to create or open subkey {0} to add key {1} with value {2}", subKey, name, value as string);
            }
        }

        #region public UIPlugin communication methods

        /// <summary>
        /// Returns the whole help resource, the same text InitHelp splits into per-command
        /// sections.
        /// </summary>
        public static int GetInfo(string parameter, ref StringBuilder outputstr)
        {
            outputstr.Append(UIPluginResources.GetInfo);
            return 0;
        }

        /// <summary>
        /// Parameter is ignored; 0 when the GUI is already running or starts and registers,
        /// otherwise -1.
        /// </summary>
        public static int LaunchDefaultGUI(string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;

            if (!LaunchDefaultGUI())
            {
                ret = -1;
            }
            return ret;
        }

        /// <summary>
        /// The parameter must be the decimal PID of a running process named UIPluginApp; only then
        /// is the launch event set and 0 returned. Non-numeric text, an unknown PID (GetProcessById
        /// throws and is caught) or another process name return InternalError.
        /// </summary>
        public static int RegisterDefaultGUI(string parameter, ref StringBuilder outputstr)
        {
            int result = (int)EPCmdProxy.EPCmdReservedErrCode.InternalError;

            int pid;

            try
            {
                // Validate the registration request
                if (int.TryParse(parameter, out pid))
                {
                    using (var process = Process.GetProcessById(pid))
                    {
                        if (process != null && String.Equals(process.ProcessName, DefaultGUIProcess, StringComparison.OrdinalIgnoreCase))
                        {
                            _defaultGUIEvent.Set();
                            _log.Info("Default GUI Registered (PID='{0}')", parameter);
                            result = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return result;
        }

        public static int ShowCredentials(string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;
            if (!DisplayHelp(parameter, "ShowCredentials", outputstr))
            {
                string cmd = String.Format("Credentials {0}", parameter);
                ret = ExecuteCommand(cmd, ref outputstr);
            }
            return ret;
        }

        /// <summary>
        /// After forwarding, ValidateMessageBoxReturn turns a successful but empty reply into
        /// EmptyResult.
        /// </summary>
        public static int MessageBox(string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;
            if (!DisplayHelp(parameter, "MessageBox", outputstr))
            {
                string cmd = String.Format("MessageBox {0}", parameter);
                ret = ExecuteCommand(cmd, ref outputstr);
                ret = ValidateMessageBoxReturn(ret, outputstr);
            }
            return ret;
        }

        public static int MessageBoxEX(string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;
            if (!DisplayHelp(parameter, "MessageBoxEX", outputstr))
            {
                string cmd = String.Format("MessageBoxEX {0}", parameter);
                ret = ExecuteCommand(cmd, ref outputstr);
                ret = ValidateMessageBoxReturn(ret, outputstr);
            }
            return ret;
        }

        public static int MessageToast(string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;
            if (!DisplayHelp(parameter, "MessageToast", outputstr))
            {
                string cmd = String.Format("MessageToast {0}", parameter);
                ret = ExecuteCommand(cmd, ref outputstr);
            }
            return ret;
        }

        public static int ShowInDetailsSection(string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;
            if (!DisplayHelp(parameter, "ShowInDetailsSection", outputstr))
            {
                string cmd = String.Format("ShowInDetailsSection {0}", parameter);
                ret = ExecuteCommand(cmd, ref outputstr);
            }
            return ret;
        }

        // Returns path from registry
        public static int GetActiveProfilePathRegistry(string parameter, ref StringBuilder outputstr)
        {
            // Parameter is ignored; always returns 0 with the path appended to the output.
            outputstr.Append(ActivePath.GetActiveProfilePathFromRegistry());
            return 0;
        }

        public static int MessageToastEx(string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;
            if (!DisplayHelp(parameter, "MessageToastEx", outputstr))
            {
                string cmd = String.Format("MessageToastEx {0}", parameter);
                ret = ExecuteCommand(cmd, ref outputstr);
            }
            return ret;
        }

        public static int MessageComboBox(string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;
            if (!DisplayHelp(parameter, "MessageComboBox", outputstr))
            {
                string cmd = String.Format("MessageComboBox {0}", parameter);
                ret = ExecuteCommand(cmd, ref outputstr);
            }
            return ret;
        }

        public static int GenericDialog(string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;
            if (!DisplayHelp(parameter, "GenericDialog", outputstr))
            {
                string cmd = String.Format("GenericDialog {0}", parameter);
                ret = ExecuteCommand(cmd, ref outputstr);
            }
            return ret;
        }

        /// <summary>
        /// Identical behavior under a second command name.
        /// </summary>
        public static int SysCredentialsDialog(string parameter, ref StringBuilder outputstr)
        {
            return CredentialsDialog(parameter, ref outputstr);
        }

        /// <summary>
        /// Asynchronous: returns 0 as soon as the request is queued, and the worker later writes
        /// the entered user name to the named bus variable. The parameter must parse to exactly two
        /// arguments, for example "acct1 resultVar"; one or three arguments give -1 and nothing is
        /// queued.
        /// </summary>
        public static int CredentialsDialog(string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;
            if (!DisplayHelp(parameter, "CredentialsDialog", outputstr))
            {
                string accountName;
                string variableName;
                if (!(ParseCredentialsDialogParameters(parameter, out accountName, out variableName)))
                {
                    ret = -1;
                }
                else
                {
                    lock (_credentialsQueue)
                    {
                        _credentialsQueue.Enqueue(new CCredentialQueueItem { AccountName = accountName, VariableName = variableName });
						Monitor.Pulse(_credentialsQueue);  // awaken the thread if waiting
                    }

                    // The worker is started on the first request and loops until Dispose sets the
                    // stop flag; as a background thread it does not keep the process alive.
                    if (_credentialsThread == null)
                    {
                        _credentialsThread = ManagedThread.CreateThread("CredentialsDialogThread", CredentialsDialogThread);
                        _credentialsThread.IsBackground = true;
                        _credentialsThread.Start();
                    }
                    
                    ret = 0;
                }
            }

            return ret;
        }

        public static int ProgressDialog(string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;
            if (!DisplayHelp(parameter, "ProgressDialog", outputstr))
            {
                string cmd = String.Format("ProgressDialog {0}", parameter);
                ret = ExecuteCommand(cmd, ref outputstr);
            }
            return ret;
        }

        /// <summary>
        /// If OMLite is running it is signaled through a named event and marked to relaunch at next
        /// startup. The command is still sent to the GUI once, without a launch, and only when
        /// OMLite was not running does a reply of "True" set the UI launch flag.
        /// </summary>
        public static int ShutdownForUpdate(string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;
            if (!DisplayHelp(parameter, "ShutdownForUpdate", outputstr))
            {
                bool hideMainWindow = false;
                Process[] processes = Process.GetProcessesByName("OMLite");
                if (processes.Length > 0)
                {
                    _log.Info("Firing Windows event OMShutdownEvent");
                    FireNativeWindowsEvent("OMShutdownEvent");

                    hideMainWindow = true;
                    LaunchOMLiteOnceOnStartup = true;
                }

                string execCommand = String.Format("ShutdownForUpdate {0}", parameter);
                ret = ExecuteCommandOnce(execCommand, ref outputstr);

                bool launchUI;
                // For example, code 0 with reply "True" sets LaunchUIOnceOnStartup, so the next
                // user-context constructor starts the main UI; "False" or unparsable text leaves
                // the flag unchanged.
                if (!hideMainWindow && ret == 0 && Boolean.TryParse(outputstr.ToString(), out launchUI))
                {
                    if (launchUI)
                    {
                        LaunchUIOnceOnStartup = true;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// The code from ExecuteCommand is discarded, so the result is 0 whether or not the GUI
        /// accepted the prompt.
        /// </summary>
        public static int ShowVPNGatewayPrompt(string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;
            if (!DisplayHelp(parameter, "ShowVPNGatewayPrompt", outputstr))
            {
                string cmd = String.Format("ShowVPNGatewayPrompt {0}", parameter);
                ExecuteCommand(cmd, ref outputstr);

                ret = 0;
            }

            return ret;
        }

        // used to invoke a discovery of installed apps on MM
        public static int OnAppsChanged(string parameter, ref StringBuilder outputstr)
        {
            // Sent once without launching the GUI; the result is ignored and 0 returned.
            ExecuteCommandOnce("AppsChanged", ref outputstr);

            return 0;
        }

        // will cause a reload / redisplay of entire UI to be invoked!!
        public static int OnVpnStateChanged(string parameter, ref StringBuilder outputstr)
        {
            // Keeps the text after the last dot, so "System.MsgVarChanged.displayMessageCode"
            // gives "displayMessageCode"; text without a dot is kept whole, and null stays null.
            string name = parameter == null ? null : parameter.Substring(parameter.LastIndexOf('.') + 1);

            // be a little pedantic in filtering this path
            bool enabled = false;
            // Only a displayMessageCode change whose current bus value equals the Vpn_Unknown code
            // is dropped; every other variable, and a null parameter, starts the timer.
            if (name == "displayMessageCode" && EPCmdProxy.Instance.GetBusVariableValue("displayMessageCode", false) == Vpn_Unknown)
            {
                enabled = true;
            }
            if (!enabled)
            {
                _vpnStateChangedTimer.Start();
            }

            return 0;
        }

        /// <summary>
        /// Timer tick: sends VpnStateChanged once, without launching the GUI, and discards the
        /// reply.
        /// </summary>
        private static void OnVpnStateChanged_Tick(object sender, EventArgs e)
        {
            var outputstr = new StringBuilder();
            ExecuteCommandOnce("VpnStateChanged", ref outputstr);
        }

        /// <summary>
        /// System-context counterpart: sends OnCblStateChanged once to the GUI and ignores the
        /// result.
        /// </summary>
        public static int OnCblStateChanged(string parameter, ref StringBuilder outputstr)
        {
            ExecuteCommandOnce("OnCblStateChanged", ref outputstr);

            return 0;
        }

        /// <summary>
        /// Sends VpnStateChanged immediately, without the filter and timer used in the user
        /// context.
        /// </summary>
        public static int OnCblVpnStateChanged(string parameter, ref StringBuilder outputstr)
        {
            ExecuteCommandOnce("VpnStateChanged", ref outputstr);

            return 0;
        }

        public static int GetIsNetworkBridgeSupported(string parameter, ref StringBuilder outputstr)
        {
            // Appending a bool writes "True" or "False".
            outputstr.Append(IsNetworkBridgeSupported);
            return 0;
        }

        /// <summary>
        /// Parsing ignores case; invalid text is reported in the output and the log, yet the method
        /// still returns 0.
        /// </summary>
        public static int SetIsNetworkBridgeSupported(string parameter, ref StringBuilder outputstr)
        {
            bool isSupported;
            if (Boolean.TryParse(parameter, out isSupported))
            {
                IsNetworkBridgeSupported = isSupported;
            }
            else
            {
                outputstr.AppendFormat("Invalid parameter '{0}' passed to SetIsNetworkBridgeSupported, valid values are 'True' or 'False", parameter);
                _log.Error("Invalid parameter '{0}' passed to SetIsNetworkBridgeSupported, valid values are 'True' or 'False", parameter);
            }

            return 0;
        }

        public static int OnUserLoggedOn(string parameter, ref StringBuilder outputstr)
        {
            // The first space-separated token of the parameter must equal the logon message name
            // exactly, with case-sensitive comparison.
            string[] parametres = parameter.Split(new[] { ' ' });
            var msg = parametres[0];

            if (msg.Equals("OS.MsgSessionChange.SessionLogon"))
            {
                UnregisterSysVpnMessages(); //When user logs in stop keeping track session state changes
            }

            return 0;
        }

        public static int OnUserLoggedOff(string parameter, ref StringBuilder outputstr)
        {
            // Same token check for logoff; a match re-registers the system VPN handlers.
            string[] parametres = parameter.Split(new[] { ' ' });
            var msg = parametres[0];

            if (msg.Equals("OS.MsgSessionChange.SessionLogoff"))
            {
                InitSysVpnStateMessages();//When user logs off start keeping track of session state changes.
            }

            return 0;
        }

        /// <summary>
        /// Sends ConflictDetectorChanged once without launching the GUI; always returns 0.
        /// </summary>
        public static int OnConflictDetectorChanged(string parameter, ref StringBuilder outputstr)
        {
            ExecuteCommandOnce("ConflictDetectorChanged", ref outputstr);

            return 0;
        }

        /// <summary>
        /// Sends EventActionsChanged once without launching the GUI; always returns 0.
        /// </summary>
        public static int OnEventActionsChanged(string parameter, ref StringBuilder outputstr)
        {
            ExecuteCommandOnce("EventActionsChanged", ref outputstr);

            return 0;
        }

        /// <summary>
        /// Sends DialSessionTimeout once without launching the GUI; always returns 0.
        /// </summary>
        public static int OnDialSessionTimeout(string parameter, ref StringBuilder outputstr)
        {
            ExecuteCommandOnce("DialSessionTimeout", ref outputstr);

            return 0;
        }

        /// <summary>
        /// Only sets a named native event; listeners then read the connection variables themselves.
        /// </summary>
        public static int OnConnectStatusChange(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("Firing Windows event OMConnectStatusChangedEvent");
            FireNativeWindowsEvent("OMConnectStatusChangedEvent");
			return 0;
        }

        public static int OnDirectoryNetworkStatusUpdate(string parameter, ref StringBuilder outputstr)
        {
            _log.Verbose("Firing Windows event OnDirectoryNetworkStatusUpdate");
            FireNativeWindowsEvent("OMOnDirectoryNetworkStatusUpdateEvent");
            return 0;
        }

        public static int OnLinkedOnlyToiPassNetwork(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("Firing Windows event OMOnLinkedOnlyToiPassNetworkEvent");
            FireNativeWindowsEvent("OMOnLinkedOnlyToiPassNetworkEvent");
            return 0;
        }

        public static int OnOMLiteAutoconnect(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("Firing Windows event OMLiteAutoconnectEvent");
            FireNativeWindowsEvent("OMLiteAutoconnectEvent");
            return 0;
        }

        /// <summary>
        /// Help is handled first; otherwise the locale text is appended and 0 returned.
        /// </summary>
        public static int GetUserLocale(string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;
            if (!DisplayHelp(parameter, "GetUserLocale", outputstr))
            {
                string locale = CurrentUserUtils.GetUserLocale();
                outputstr.Append(locale);
            }
            return ret;
        }

        /// <summary>
        /// When locale changes are allowed, writes the per-user Language value, signals the locale
        /// event, then asks the bus to run SetUserLocaleToSystem with the same text and returns
        /// that call's code. When not allowed, nothing changes and 0 is returned.
        /// </summary>
        public static int SetUserLocale(string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;
            if (!DisplayHelp(parameter, "SetUserLocale", outputstr))
            {
                if (CurrentUserUtils.GetAllowUserModifyLocale())
                {
                    try
                    {
                        SetValue(Registry.CurrentUser, Consts.CurrentUser_MobilityPreferencesRegistryPath, KEY_LANGUAGE, parameter);
                        _log.Info("Firing Windows event OMLocaleChangedEvent");
                        FireNativeWindowsEvent("OMLocaleChangedEvent");
                        string cmd = "sydeTix.UI.SetUserLocaleToSystem " + parameter;
                        string output;
                        ret = EPCmdProxy.Instance.ExecuteEPCmd(cmd, out output);
                    }
                    catch
                    {
                        ret = -1;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Writes the machine-wide DefaultLanguage value under the same permission check; SetValue
        /// logs a failed write without throwing, so the result stays 0.
        /// </summary>
        public static int SetUserLocaleToSystem(string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;
            if (!DisplayHelp(parameter, "SetUserLocaleToSystem", outputstr))
            {
                if (CurrentUserUtils.GetAllowUserModifyLocale())
                {
                    try
                    {
                        SetValue(Registry.LocalMachine, Consts.LocalMachine_MobilityClientRegistryPath, KEY_DEFAULT_LANGUAGE, parameter);
                    }
                    catch
                    {
                        ret = -1;
                    }
                }
            }

            return ret;
        }

        // Maximize Display of UI
        public static int Maximize(string parameter, ref StringBuilder outputstr)
        {
            // Sends ShowMainWindow, launching the GUI first if the pipe is not available.
            int ret = 0;
            if (!DisplayHelp(parameter, "Maximize", outputstr))
            {
                ret = ExecuteCommand("ShowMainWindow", ref outputstr);
            }
            return ret;
        }

        // Minimize Display of UI
        public static int Minimize(string parameter, ref StringBuilder outputstr)
        {
            // Sends HideMainWindow, launching the GUI first if the pipe is not available.
            int ret = 0;
            if (!DisplayHelp(parameter, "Minimize", outputstr))
            {
                ret = ExecuteCommand("HideMainWindow", ref outputstr);
            }
            return ret;
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// convert a string of command line arguments to an 
        /// array of command line arguments
        /// </summary>
        private static string[] ParseToArray(string command)
        {
            string[] retValue = null;

            if (command != null)
            {
                retValue = CommandLineParser.ParseToArray(command, false);
            }

            // A null input or parser result becomes an empty array, so callers can rely on Length.
            return retValue ?? new string[0];
        }

        /// <summary>
        /// Succeeds only with exactly two arguments; on failure both outputs stay empty strings.
        /// </summary>
        private static bool ParseCredentialsDialogParameters(string parameter, out string accountName, out string variableName)
        {
            var success = false;
            accountName = String.Empty;
            variableName = String.Empty;

            var parameters = ParseToArray(parameter);
            if (parameters.Length == 2)
            {
                accountName = parameters[0];
                variableName = parameters[1];
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Takes one request under the lock or waits for a pulse, then shows the dialog outside the
        /// lock so producers are not blocked. After a wait it loops back and checks the stop flag
        /// again before dequeuing.
        /// </summary>
        private static void CredentialsDialogThread()
        {
            while (!_stopCredentialsThread)
            {
                CCredentialQueueItem item = null;

                lock (_credentialsQueue)
                {
                    if (_credentialsQueue.Count > 0)
                    {
                        item = _credentialsQueue.Dequeue();
                    }
                    else
					{
                        // block until enqueue or Pulse
                        Monitor.Wait(_credentialsQueue);
					}
                }

                if (item != null)
                {
                    // Popup dialog and then set the bus variable for this particular request
                    var outputstr = new StringBuilder();

                    string cmd = String.Format("CredentialsDialog {0}", item.AccountName);
                    // ExecuteCommand may start the GUI and wait up to a minute for it; any
                    // non-zero code stores the text "Error" as the answer.
                    int rc = ExecuteCommand(cmd, ref outputstr);
                    string username = (rc == 0) ? outputstr.ToString() : "Error";
                    EPCmdProxy.Instance.SetBusVariable(new BusVariable(item.VariableName, username), true);

                    // Now look at the queue and see if there are other dialogs with the same account name
                    lock (_credentialsQueue)
                    {
                        // Other requests for the same account get the same answer without a second
                        // dialog, and the rest keep their order. For example, queue [A/v1, B/v2,
                        // A/v3] shows one dialog for A, writes v1 and v3, and leaves [B/v2].
                        if (_credentialsQueue.Count > 0)
                        {
                            var enqueue = new Queue<CCredentialQueueItem>();
                            while (_credentialsQueue.Count > 0)
                            {
                                var queuedItem = _credentialsQueue.Dequeue();
                                if (queuedItem != null && queuedItem.AccountName == item.AccountName)
                                {
                                    EPCmdProxy.Instance.SetBusVariable(new BusVariable(queuedItem.VariableName, username), true);
                                }
                                else if (queuedItem != null)
                                {
                                    enqueue.Enqueue(queuedItem);
                                }
                            }
                            while (enqueue.Count > 0)
                            {
                                _credentialsQueue.Enqueue(enqueue.Dequeue());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validates MessageBox's expected and unexpected returns.
        /// </summary>
        private static int ValidateMessageBoxReturn(int inputReturn, StringBuilder outstr)
        {
            // A successful call with no reply text becomes EmptyResult; the code is logged with
            // its enum name when it matches a reserved value.
            if (inputReturn == 0)
            {
                if ((outstr == null) || (outstr.Length == 0))
                {
                    inputReturn = (int)EPCmdProxy.EPCmdReservedErrCode.EmptyResult;
                }
            }
            if (Enum.IsDefined(typeof(EPCmdProxy.EPCmdReservedErrCode), inputReturn))
            {
                _log.Info("MessageBox returned: '{0}' [{1}-{2}]", outstr, inputReturn, (EPCmdProxy.EPCmdReservedErrCode)inputReturn);
            }
            else
            {
                _log.Info("MessageBox returned: '{0}' [{1}]", outstr, inputReturn);
            }
            return inputReturn;
        }

        /// <summary>
        /// Locks on the default GUI object and checks if the
        /// Default GUI is running.  If not, it is launched (through
        /// the bus when in the system context) and the method waits
        /// up to a minute for the GUI to register itself.
        /// </summary>
        /// <returns>true if the GUI is running or could be started</returns>
        private static bool LaunchDefaultGUI()
        {
            bool result = false;

            lock (_defaultGuiLock)
            {
                // The GUI counts as running when any process has this name, even if it has not
                // registered yet.
                var processes = Process.GetProcessesByName(DefaultGUIProcess);
                if (processes.Length == 0)
                {
                    var gui = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), DefaultGUIFileName);

                    try
                    {
                        _log.Info("Launching default UI: {0}", gui);

                        // Make a synchronous call to our bus plugin when launching from the system context
                        if (_isSystemContext)
                        {
                            string ret;
                            // In the system context the bus runs the same command in another
                            // context; the result is true only for a return code of 0.
                            result = (EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.UI.LaunchDefaultGUI", out ret) == 0);
                        }
                        else
                        {
                            // Clearing the event before starting prevents a leftover registration
                            // from satisfying the wait below.
                            _defaultGUIEvent.Reset();

                            var startInfo = new ProcessStartInfo { FileName = gui };
                            var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };

                            process.Exited += (sender, e) => _log.Info("Default UI has exited");

                            process.Start();

                            // True only if RegisterDefaultGUI signals within one minute; the
                            // caller's thread is blocked for that time while holding the lock.
                            result = _defaultGUIEvent.WaitOne(TimeSpan.FromMinutes(1.0));
                            if (!result)
                            {
                                _log.Error("Default UI failed to launch");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex);
                        sydeTix.Logger.Logic.Fail(ex.Message);
                    }
                }
                else
                {
                    // An existing process counts as success without waiting for registration.
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Only a BusError code triggers the launch and retries. After a successful launch there
        /// are up to 9 more attempts, since --retries counts 10 down to 1, 250 ms apart, for
        /// roughly 2.25 s in total.
        /// </summary>
        private static int ExecuteCommand(string cmd, ref StringBuilder outputstr)
        {
            int ret = ExecuteCommandOnce(cmd, ref outputstr);
            if (ret == (int)EPCmdProxy.EPCmdReservedErrCode.BusError)
            {
                if (LaunchDefaultGUI())
                {
                    int retries = 10;
                    while (--retries > 0 && ret == (int)EPCmdProxy.EPCmdReservedErrCode.BusError)
                    {
                        Thread.Sleep(250);
                        ret = ExecuteCommandOnce(cmd, ref outputstr);
                    }
                }
            }

            return ret;
        }

        // Line breaks (\r\n, \n\r, \n or \r) are replaced with an escaped "\n",
        // because a raw line feed is not accepted in the IPC Pipe.
        // Only the first found of \r\n and \n\r is treated as the line break.
        private static string EscapeLineFeeds(string input)
        {
            string output = String.Empty;
            // For example "a\r\nb\n\rc" has \r\n at index 1 and \n\r at index 4, so only \r\n
            // pairs are replaced and the later \n\r stays raw.
            int r_nIndex = input.IndexOf("\r\n");
            int n_rIndex = input.IndexOf("\n\r");
            if (r_nIndex >= 0 && n_rIndex >= 0)
            {
                if (r_nIndex < n_rIndex)
                    n_rIndex = -1;
                else
                    r_nIndex = -1;
            }
            if (r_nIndex >= 0)
            {
                output = input.Replace("\r\n", "\\n");
            }
            else if (n_rIndex >= 0)
            {
                output = input.Replace("\n\r", "\\n");
            }
            else
            {
                // With neither pair present, each lone \n and each lone \r becomes the
                // two-character text \n.
                output = input.Replace("\n", "\\n");
                output = output.Replace("\r", "\\n");
            }

            return output;
        }

        /// <summary>
        /// Sends one command without launching the GUI. Pipe result 0 maps to OK, 2 or 258 to
        /// BusError, and any other Win32 error to InternalError; a reply, if any, is appended to
        /// the output.
        /// </summary>
        private static int ExecuteCommandOnce(string cmd, ref StringBuilder outputstr)
        {
            _log.Info("ExecuteTheCommand(\"{0}\",outputstr)", cmd);

            int retval = (int)EPCmdProxy.EPCmdReservedErrCode.InternalError;

            string escapedCommand = EscapeLineFeeds(cmd);
            
            _log.Info(string.Format("Sending command: \"{0}\"", escapedCommand));

            int pipeRetVal = ExecutePipeCommand(escapedCommand, ref outputstr);

            if (pipeRetVal == (int)EPCmdProxy.EPCmdReservedErrCode.OK)
            {
                retval = (int)EPCmdProxy.EPCmdReservedErrCode.OK;
            }
            // GUI not yet up: pipe not found (2) or timed out (258)
            else if (pipeRetVal == 2 ||
                pipeRetVal == 258)
            {
                retval = (int)EPCmdProxy.EPCmdReservedErrCode.BusError;
            }

            _log.Info("Returning ({0}) outputstr=\"{1}\"", retval, outputstr);
            return retval;
        }

        /// <summary>
        /// The error is read immediately after the call so no other API call can overwrite it;
        /// callers use it only when the call fails.
        /// </summary>
        private static bool ClientSendPipeMessage(string lpNamedPipeName, byte[] lpInBuffer, ref byte[] lpOutBuffer, out int lpBytesRead, int nTimeOut, out int win32Error)
        {
            uint bytesRead = 0;
            bool success = CallNamedPipe(lpNamedPipeName, lpInBuffer, (uint)lpInBuffer.Length, lpOutBuffer, (uint)lpOutBuffer.Length, out bytesRead, (uint)nTimeOut);

            win32Error = Marshal.GetLastWin32Error();
            lpBytesRead = (int)bytesRead;
            return success;
        }

        /// <summary>
        /// Sends the command as UTF-16 text (no byte order mark from GetBytes) and waits up to
        /// 120000 ms, two minutes, for a pipe instance. The reply buffer holds 32768 bytes, that is
        /// up to 16384 characters. On failure the Win32 error code is returned and the output is
        /// left untouched.
        /// </summary>
        private static int ExecutePipeCommand(string full_cmd, ref StringBuilder outputstr)
        {
            var byteEncoding = new UnicodeEncoding();
            int ret;
            int nTimeOut = 120000;

            // The \\.\pipe\ prefix addresses a pipe on the local machine.
            var lpNamedPipeName = "\\\\.\\pipe\\" + GetPipeName();
            var data = byteEncoding.GetBytes(full_cmd);
            var lpOutBuffer = new Byte[32768];
            int bytesRead;

            if (!ClientSendPipeMessage(lpNamedPipeName, data, ref lpOutBuffer, out bytesRead, nTimeOut, out ret))
            {
                return ret;
            }

            // append string returned to the outputstr stringbuilder for returning to caller
            string resultstr = byteEncoding.GetString(lpOutBuffer, 0, bytesRead);
            var sr = new StringReader(resultstr);
            outputstr.Append(sr.ReadToEnd());

            return 0;
        }

        /// <summary>
        /// Gets the name of the pipe served by the UI process.  The SYSTEM
        /// account (or an unknown user) uses the system pipe, any other
        /// user the user pipe.
        /// </summary>
        private static string GetPipeName()
        {
            string strPipeName = string.Empty;

            try
            {
                // The LocalSystem account reports its user name as "SYSTEM", which selects the
                // system pipe.
                string strUserName = Environment.UserName;
                if (strUserName == "SYSTEM" || String.IsNullOrEmpty(strUserName))
                {
                    strPipeName = "iMobility-UIPlugin-{5E088AC0-48D8-4f99-9545-A26F3447E4F5}_SYSTEM";
                }
                else
                {
                    //non-administrator mode
                    strPipeName = "iMobility-UIPlugin-{5E088AC0-48D8-4f99-9545-A26F3447E4F5}";
                }
            }
            catch (Exception)
            {
                strPipeName = "iMobility-UIPlugin-{5E088AC0-48D8-4f99-9545-A26F3447E4F5}_SYSTEM";
            }

            return strPipeName;
        }

        /// <summary>
        /// Opens an existing named event, sets it and closes the handle; if no listener has created
        /// the event the handle is zero and nothing happens. Exceptions are logged, not thrown.
        /// </summary>
        private static void FireNativeWindowsEvent(string eventName)
        {
            try
            {
                IntPtr ptr = NativeMethods.OpenEvent(eventName, NativeMethods.EnumEventAccess.EVENT_ALL_ACCESS, false, false);
                if (ptr != IntPtr.Zero)
                {
                    NativeMethods.SetEvent(ptr);

                    NativeMethods.CloseHandle(ptr);
                }
            }
            catch (Exception ex)
            {
                _log.Info(ex);
            }
        }

        /// <summary>
        /// Returns true when the trimmed parameter is "/?" or "-?", so " /? " counts; the caller
        /// then skips its command. The help section is looked up by command name, with a bare usage
        /// header when no section exists.
        /// </summary>
        private static bool DisplayHelp(string parameter, string command, StringBuilder outputstr)
        {
            bool retVal = false;
            string helpText;
            if (!String.IsNullOrEmpty(parameter))
            {
                switch (parameter.Trim())
                {
                    case "/?":
                    case "-?":
                        retVal = true;
                        break;
                }
            }
            if (retVal)
            {
                // The help cache is filled on the first help request of any command.
                if (_helpTextMapping.Count == 0)
                {
                    InitHelp();
                }
                if (_helpTextMapping.TryGetValue(command, out helpText))
                {
                    outputstr.Append(helpText);
                }
                else
                {
                    outputstr.AppendLine("sydeTix.UI." + command);
                    outputstr.AppendLine();
                    outputstr.AppendLine("Usage:");
                }
            }

            return retVal;
        }

        /// <summary>
        /// Splits the help resource on \n; a line starting with "sydeTix.UI." opens a section and
        /// the lines up to a "--------" line form its text. Lines outside a section are skipped,
        /// and the header line is not part of the text.
        /// </summary>
        private static void InitHelp()
        {
            var help = UIPluginResources.GetInfo;
            var lines = help.Split(new[] { '\n' });
            string lastCommand = null;
            var text = new StringBuilder();
            foreach (var line in lines)
            {
                if (lastCommand == null)
                {
                    if (line.StartsWith("sydeTix.UI.", StringComparison.Ordinal))
                    {
                        // A header line is "sydeTix.UI.<Command> ..." and the name runs up to the
                        // first space; a header with no space makes Substring throw.
                        lastCommand = line.Substring("sydeTix.UI.".Length, line.IndexOf(' ') - "sydeTix.UI.".Length);
                    }
                }
                else
                {
                    if (line.StartsWith("--------", StringComparison.Ordinal))
                    {
                        _helpTextMapping[lastCommand] = text.ToString();
                        lastCommand = null;
                        text.Length = 0;
                    }
                    else
                    {
                        // TrimEnd also removes the \r left by splitting on \n alone, so the stored
                        // text has clean line ends.
                        text.AppendLine(line.TrimEnd());
                    }
                }
            }
            // A final section without a closing dashed line is still stored.
            if (lastCommand != null)
            {
                _helpTextMapping[lastCommand] = text.ToString();
            }
        }

        #endregion private methods
    }
}
