/*
 * Connects a command host to the connectivity engine and to a Windows mobility service. The
 * instance constructor registers message-to-handler bindings through EPCmdProxy. The public static
 * methods each take a parameter string and a StringBuilder and mostly return 0 for success or 1
 * for failure; they serve those messages and direct commands. Service start-up runs on background
 * threads and, when the DelayedStart registry value is true, follows UI start and shutdown
 * messages, plus a process monitor in _isOmLite mode. Handlers share lazily created static engine
 * managers, the static log and the _isOmLite flag; the static constructor sets up the log before
 * any of them can run.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using sydeTix.ConnectivitySDK;
using sydeTix.ClientUtilitySDK;
using sydeTix.DeviceSDK;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.BasicStructs;
using System.Security.Principal;
using System.IO;

namespace sydeTix.ConnManagerPlugin
{
    /// <summary>
    /// Every handler and helper is static, so the state they use is shared by the whole process.
    /// The instance constructor only wires up message registration and start-up, and Dispose only
    /// asks for the service to stop.
    /// </summary>
    public class ConnManagerPlugin : IDisposable
    {
        #region Constructor/Destructor
        /// <summary>
        /// Runs once, before the first use of the type, so _log is non-null in every static handler
        /// even if no instance is ever constructed.
        /// </summary>
        static ConnManagerPlugin()
        {
            // The shared log file has to be initialized before an AppLog instance is created on
            // the next line, which writes through it with the given prefix.
            AppLog.Initialize("BusPlugins.log", null);
            _log = new AppLog("ConnMgrPlugin: ", true);
        }

        /// <summary>
        /// Construction has two side effects and no fields are set apart from the static ones.
        /// InitMessages may start the service thread and sets _isOmLite, and registration then runs
        /// through RegistrationUtil.
        /// </summary>
        public ConnManagerPlugin()
        {
            // Must run before any message can reach OnUIStartup or the lite UI handlers, because
            // it decides _isOmLite, which those handlers read.
            InitMessages();

            // Registration runs after message binding; how RegistrationUtil uses the log passed in
            // is decided inside that class.
            RegistrationUtil regUtil = new RegistrationUtil(_log);
            regUtil.Register();
        }

        /// <summary>
        /// This method handles startup the iMobilityService. When the
        /// iMobility Server is brought up, there is no guarantee that
        /// that service starts immediately.  As a result
        /// </summary>
        private static void StartMobilityService()
        {
            // Returns right after launching the worker. The retry loop in
            // StartMobilityServiceThread may run for minutes, so callers such as InitMessages and
            // OnUIStartup are never blocked by it.
            _log.Info("StartMobilityService Enter..");
            Thread startService = ManagedThread.CreateThread("Start MS Thread", StartMobilityServiceThread);
            // A background thread does not keep the process alive, so a retry loop still sleeping
            // does not hold up process exit.
            startService.IsBackground = true;
            startService.Start();
            _log.Info("StartMobilityService Done...");
        }

        /// <summary>
        /// This method watches the OM Lite process and handles its shutdown once it is no longer running
        /// </summary>
        private static void StartOMLiteProcessMonitor()
        {
            // The loop has no exit. It keeps checking every 30 seconds for the life of the process
            // once OnOMliteUIStartup has launched it on a background thread.
            while (true)
            {
                // The sleep comes before the first check, so a UI process that is still starting
                // gets at least 30 seconds before it is looked for.
                Thread.Sleep(30000);
                // An empty array means no process with that name is running in any session visible
                // to this process.
                Process[] omProcess = Process.GetProcessesByName("OMLite");
                if (omProcess.Length == 0)
                {
                    StringBuilder o = null;
                    // Reuses the shutdown message handler so that its delayed-start and _isOmLite
                    // checks still decide whether the service is stopped. The null StringBuilder
                    // is passed because that handler never writes to it.
                    OnOMliteUIShutdown(string.Empty, ref o);
                }
            }
        }

        /// <summary>
        /// Chooses between starting the service at once or waiting for a UI start, then binds every
        /// message this plugin handles to its named command. Example: with DelayedStart false the
        /// service thread starts immediately; with DelayedStart true and no UI process running,
        /// nothing starts until a startup message arrives.
        /// </summary>
        private void InitMessages()
        {
            // Read from the registry on each call; a missing value or a failed read counts as
            // false (see IsDelayedStart).
            bool delayedStart = IsDelayedStart();
            _log.Info("DelayedStart ={0}", delayedStart);

            if (!delayedStart)
            {
                StartMobilityService();
            }
            else
            {
                // Only read under delayed start, so _isOmLite stays false whenever delayed start
                // is off. The lite UI handlers then do nothing, since they also require
                // IsDelayedStart.
                string OMLite = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "OMLiteSupport");
                _log.Info("OMLiteSupport ={0}", OMLite);
                // The comparison ignores case, so "true" and "TRUE" both enable lite mode; a null
                // or any other value leaves it off.
                if (string.Equals(OMLite, Boolean.TrueString, StringComparison.OrdinalIgnoreCase))
                {
                    _isOmLite = true;
                    string output = null;
                    // The lite UI start and stop messages are bound only in lite mode; in the
                    // other mode the plain UI messages registered below drive start and stop.
                    EPCmdProxy.Instance.ExecuteEPCmd(@"message /register UI.MsgOMliteUIOnShutdown sydeTix.ConnManager.OnOMliteUIShutdown", out output);
                    EPCmdProxy.Instance.ExecuteEPCmd(@"message /register UI.MsgOMliteUIOnStartup sydeTix.ConnManager.OnOMliteUIStartup", out output);
                }

                // The process to look for follows the mode, so a UI that was already running
                // before this plugin loaded still gets the service started.
                string processtoCheck = _isOmLite ? "OMLite" : "iMobility";

                // If the process is not found, the service is left stopped and the UI startup
                // message is expected to start it later.
                Process[] oProcess = Process.GetProcessesByName(processtoCheck);
                if( oProcess.Length > 0 )
                {
                    _log.Info("{0} is running", processtoCheck);
                    StartMobilityService();
                }
            }

            string output1;
            // The plain UI bindings are registered in both modes; OnUIStartup and OnUIShutdown
            // return early in lite mode, so only one pair of handlers acts.
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register UI.MsgUIOnShutdown sydeTix.ConnManager.OnUIShutdown", out output1);
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register UI.MsgUIOnStartup sydeTix.ConnManager.OnUIStartup", out output1);

            // Both upload messages go to one handler, which passes the raw parameter on to
            // ProcessSQMUploaded unchanged.
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register Updater.Uploaded.SQMConnection sydeTix.ConnManager.OnSQMFileUploaded", out output1);
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register Updater.Uploaded.SQMClient sydeTix.ConnManager.OnSQMFileUploaded", out output1);
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register sydeTix.SoftwareManager.UserAnsweredUpdatePrompt sydeTix.ConnManager.CreateSoftwareUpdateAcceptanceRecord", out output1);
            // Five reload messages share OnUpdateReload, which hands its parameter to
            // ProcessDownloadedUpdate unchanged.
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register /m Updater.CompleteReload.Profile sydeTix.ConnManager.OnUpdateReload", out output1);
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register /m Updater.SpecificReload.Directory sydeTix.ConnManager.OnUpdateReload", out output1);
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register /m Updater.SpecificReload.Policy sydeTix.ConnManager.OnUpdateReload", out output1);
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register /m Updater.SpecificReload.BrownList sydeTix.ConnManager.OnUpdateReload", out output1);
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register /m Updater.SpecificReload.FHISV2 sydeTix.ConnManager.OnUpdateReload", out output1);            
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register sydeTix.SoftwareManager.RunOncePackageExecutionFailure sydeTix.ConnManager.CreateROPFailedApplicationRecord", out output1);
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register sydeTix.SoftwareManager.RunOncePackageExecutionSuccess sydeTix.ConnManager.CreateROPSuccessApplicationRecord", out output1);
            // After each connected message the hotspot tethering check runs again through
            // DetectHotspotTetheredDevice.
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register /m ConnManager.MsgConnected sydeTix.ConnManager.DetectHotspotTetheredDevice", out output1);
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register /m sydeTix.InvalidConfig sydeTix.ConnManager.CreateEventAuditRecord", out output1);
            // A session logon installs and starts the service on a separate thread (see
            // OnSessionLogon).
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register /m OS.MsgSessionChange.SessionLogon sydeTix.ConnManager.OnSessionLogon", out output1);
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register /m Updater.Activation.Failed sydeTix.ConnManager.OnActivationFailed", out output1);
            EPCmdProxy.Instance.ExecuteEPCmd(@"message /register /m Updater.Activation.Event sydeTix.ConnManager.OnActivationEvent", out output1);

            _log.Info("Registered for messages");
        }

        /// <summary>
        /// Copies each entry of the engine's variables cache into the command host with a "var /set
        /// name value" command. Example: a cache entry with key "Mode" and value "2" produces "var
        /// /set Mode 2". The returned code belongs to the last command only; with an empty cache it
        /// stays 0.
        /// </summary>
        private static int InitVariables()
        {
            int rc = 0;
            // The utility manager is shared with the activation and upload handlers, so it is
            // created once and then reused.
            if (_engineClientUtilityManager == null)
            {
                _engineClientUtilityManager = new ClientUtilityMgr();
            }

            if (_engineClientUtilityManager != null)
            {
                // Values are appended as they are, after a single space, so the host command
                // parser decides how a value that contains spaces is split.
                Dictionary<string, string> variablesCache = _engineClientUtilityManager.GetVariablesCache();
                foreach (KeyValuePair<string, string> kvpVarValue in variablesCache)
                {
                    string strVarCacheCmd = "var /set ";
                    string strVarName = kvpVarValue.Key;
                    string strVarValue = strVarName + " " + kvpVarValue.Value;
                    strVarCacheCmd += strVarValue;
                    string command = strVarCacheCmd;
                    string output = null;
                    // Each command overwrites rc, so an earlier failure is hidden by a later
                    // success.
                    rc = EPCmdProxy.Instance.ExecuteEPCmd(command, out output);
                }
            }
            // GetInfo, the only caller shown, ignores this value and always returns 0.
            return rc;
        }

        public void Dispose()
        {
            string output;
            // Goes through the command host rather than calling StopMS directly, so StopMS runs as
            // the host dispatches that command.
            EPCmdProxy.Instance.ExecuteEPCmd(@"sydeTix.ConnManager.StopMS", out output);
        }
        #endregion

        private static void StartMobilityServiceThread()
        {
            // Counts the attempts made so far. It starts at 1 because the first StartMS call
            // happens before the loop.
            int numRetries = 1;
            _log.Info("StartMobilityServiceThread Enter..");

            // The service must be installed before StartMS can start it, because StartMS only acts
            // when IsMobilityServiceExists is true.
            InstallMobilityService();
            string output;
            int rc = EPCmdProxy.Instance.ExecuteEPCmd(@"sydeTix.ConnManager.StartMS", out output);
            // Convert.ToBoolean turns 0 into false and any other value into true, so b is true
            // only when the StartMS command returned 0.
            bool b = !Convert.ToBoolean(rc);

            // Retries until the command succeeds, with no upper limit. Example: after three
            // failures the waits have been 60, 60 and 60 seconds; numRetries is then 4, so every
            // later wait is 180 seconds.
            while (!b)
            {
                // Attempts 1 to 3 are followed by a one-minute wait and later attempts by a
                // three-minute wait, so the polling slows down while the service stays
                // unavailable.
                if (numRetries >= 1 && numRetries <= 3)
                {
                    Thread.Sleep(60000);
                }
                else
                {
                    Thread.Sleep(180000);
                }
                ++numRetries;
                rc = EPCmdProxy.Instance.ExecuteEPCmd(@"sydeTix.ConnManager.StartMS", out output);
                b = !Convert.ToBoolean(rc);
            }
            _log.Info("StartMobilityServiceThread End..");
        }

        #region Exported Methods
        /// <summary>
        /// This exported method starts the iMobilityService Service.
        /// </summary>
        /// <param name="parameter"> is null</param>
        /// <param name="outputstr"> is null</param>
        /// <returns>
        /// Returns the execution status.
        /// 0 ConnManager.StartMobilityService : success
        /// 1 ConnManager.StartMobilityService : failure
        /// </returns>
        public static int StartMS(string parameter, ref StringBuilder outputstr)
        {
            // The comparison order matters: Status is read only after IsMobilityServiceExists is
            // true, and reading Status for a service that is not installed throws.
            try
            {
                ServiceController sc = new ServiceController(OMServiceName);
                // Only a stopped service is started. A running or pending service, or one that is
                // missing, goes to the else branch instead.
                if (MobilityServiceConfig.IsMobilityServiceExists() && sc.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    _log.Info("Starting iMobilityService");
                    sc.Start();
                }
                else
                {
                    // When no start is needed, the GetInfo command pushes the engine variables
                    // cache into the host, so variables are refreshed even when the service is
                    // already running or absent.
                    string output;
                    EPCmdProxy.Instance.ExecuteEPCmd(@"sydeTix.ConnManager.GetInfo", out output);
                }
                // Success is reported when the start request is issued or GetInfo is run, not when
                // the service is actually running; StartMSEx adds that wait.
                return 0;
            }
            catch (Exception e)
            {
                _log.Error(e);
                return 1;
            }
        }

        /// <summary>
        /// This exported method stops the iMobilityService Service.
        /// </summary>
        /// <param name="parameter"> is null</param>
        /// <param name="outputstr"> is null</param>
        /// <returns>
        /// Returns the execution status.
        /// 0 ConnManager.StopMobilityService : success
        /// 1 ConnManager.StopMobilityService : failure
        /// </returns>
        public static int StopMS(string parameter, ref StringBuilder outputstr)
        {
            // Unlike StartMS, this reports failure when there is nothing to do. A missing service
            // or one in any state other than Running returns 1.
            try
            {
                _log.Info("Stopping iMobilityService");
                ServiceController sc = new ServiceController(OMServiceName);
                if (MobilityServiceConfig.IsMobilityServiceExists() && sc.Status.Equals(ServiceControllerStatus.Running))
                { 
                    sc.Stop();
                }
                else
                {
                    // Returning 1 here makes StopMSEx skip the wait for the Stopped state.
                    return 1;
                }
                return 0;
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// This exported method starts the iMobilityService Service.
        /// This method is expected to block until the service starts
        /// </summary>
        /// <param name="parameter"> is null</param>
        /// <param name="outputstr"> is null</param>
        /// <returns>
        /// Returns the execution status.
        /// 0 ConnManager.StartMobilityService : success
        /// 1 ConnManager.StartMobilityService : failure
        /// </returns>
        public static int StartMSEx(string parameter, ref StringBuilder outputstr)
        {
            // Starts at 1 so that an exception thrown before StartMS returns is reported as
            // failure.
            int ret = 1;
            try
            {
                // Passes the same parameter and output builder through, so results match a direct
                // StartMS call except for the added wait.
                ret = StartMS(parameter, ref outputstr);
                if (ret == 0)
                {
                    // Blocks up to 60 seconds for the Running state. A timeout is logged inside
                    // EnsureServiceActionCompletion and does not change ret, so 0 is still
                    // returned.
                    EnsureServiceActionCompletion(ServiceActionStart);
                }
                return ret;
            }
            catch (Exception e)
            {
                _log.Error(e);
                return ret;
            }
        }

        /// <summary>
        /// This exported method stops the iMobilityService Service.
        /// </summary>
        /// <param name="parameter"> is null</param>
        /// <param name="outputstr"> is null</param>
        /// <returns>
        /// Returns the execution status.
        /// 0 ConnManager.StopMobilityService : success
        /// 1 ConnManager.StopMobilityService : failure
        /// </returns>
        public static int StopMSEx(string parameter, ref StringBuilder outputstr)
        {
            // Keeps the value 1 if StopMS throws before returning.
            int ret = 1;
            try
            {
                ret = StopMS(parameter, ref outputstr);
                if (ret == 0)
                {
                    // Waits up to 60 seconds for Stopped only when StopMS actually issued a stop.
                    EnsureServiceActionCompletion(ServiceActionStop);
                }
                return ret;
            }
            catch
            {
                return ret;
            }
        }
        #region Login Option


        /// <summary>
        /// ConnectBeforeLogin. requests connection manager to check for a policy change
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="outputstr"></param>
        /// <returns>
        /// 0 ConnManager.ConnectBeforeLogin : success
        /// 1 ConnManager.ConnectBeforeLogin : failure
        /// </returns>
        public static int ConnectBeforeLogin(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("In ConnectBeforeLogin");

            // The state is read from the host's internetConnStatus variable; a connection already
            // up returns success without any engine call.
            if(IsInternetConnected())
            {
                _log.Info("Internet Is connected, no action");
                return 0;
            }

            // The same lazy-creation check appears in most handlers; the one instance is shared by
            // every handler that uses the connectivity manager.
            if (_engineConnectivityManager == null)
            {
                _engineConnectivityManager = new ConnectivityManager();
            }

            _log.Info("Calling ForceAutoConnect()");
             // The bool result is only logged; the return value comes from polling the connection
             // state.
             bool rc = _engineConnectivityManager.ForceAutoConnect();
            _log.Info("AutoConnect() result {0}", rc);

            // Polls once a second for up to SERVICE_INIT_WAIT_TIME checks. Example: if the
            // variable reads Connected on the fifth check, 0 is returned after about four seconds;
            // if it never does, 1 is returned after about 120 seconds.
            return WaitActionCompletion(true);
        }

        /// <summary>
        /// Calls CBLConnectionInit and returns 0. Unlike the connect handlers, it does not check or
        /// wait for the connection state.
        /// </summary>
        public static int CBLPreConnect(string parameter, ref StringBuilder outputstr)
        {
            int rc = 0;
            _log.Info("In CBLPreConnect");


            if (_engineConnectivityManager == null)
            {
                _engineConnectivityManager = new ConnectivityManager();
            }

             _log.Info("Calling CBLConnectionInit");
            _engineConnectivityManager.CBLConnectionInit();
            _log.Info("CBLConnectionInit() done");
            return rc;
        }

        /// <summary>
        /// DisconnectBeforeLogin exported method instructs the iMobilityService to disconnect.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="outputstr"></param>
        /// <returns>
        /// 0 ConnManager.DisconnectBeforeLogin : success
        /// 1 ConnManager.DisconnectBeforeLogin : failure
        /// </returns>
        public static int DisconnectBeforeLogin(string parameter, ref StringBuilder outputstr)
        {
            // Nothing to disconnect, so 0 is returned at once and AutoDisconnect is not called.
            if(!IsInternetConnected())
            {
                return 0;
            }
            _log.Info("In DisconnectBeforeLogin");


            if (_engineConnectivityManager == null)
            {
                _engineConnectivityManager = new ConnectivityManager();
            }

            _engineConnectivityManager.AutoDisconnect();

            // Waits for internetConnStatus to stop reading Connected, using the same 120-check
            // limit as the connect path.
            return WaitActionCompletion(false);
        }

        public static int GetInfo(string parameter, ref StringBuilder outputstr)
        {
            // The result of pushing the variables cache is ignored, so this command always reports
            // 0.
            InitVariables();
            return 0;
        }
        #endregion          // End Login Option

        #region Connect Option
        /// <summary>
        /// Pre Login Connection
        /// Use ConnectivitySDK
        /// When invoked with force parameter, do a forced connect
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="outputstr"></param>
        /// <returns></returns>
        public static int Connect(string parameter, ref StringBuilder outputstr)
        {

            int rc = 0;
            // An existing connection short-circuits both the normal and the forced paths, so the
            // force parameter has no effect while connected.
            if (IsInternetConnected())
            {
                return 0;
            }
            _log.Info("In Connect");

            if (_engineConnectivityManager == null)
            {
                _engineConnectivityManager = new ConnectivityManager();
            }
            //unless forced, do a normal auto connect
            if (!String.Equals(parameter, "force", StringComparison.OrdinalIgnoreCase))
            {
                _engineConnectivityManager.AutoConnect();
            }
            else
            {
                _engineConnectivityManager.ForceAutoConnect();
            }

            // Success depends only on the connection variable reaching Connected within the
            // polling limit, not on which connect call was made.
            rc = WaitActionCompletion(true);
            return rc;
        }
        #endregion          // End Connect Option

        #region Disconnect Option

        /// <summary>
        /// No Internet Prior to Login
        /// Use ConnectivitySDK
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="outputstr"></param>
        /// <returns></returns>
        public static int Disconnect(string parameter, ref StringBuilder outputstr)
        {
            if (!IsInternetConnected())
            {
                return 0;
            }

            _log.Info("In Disconnect");

            if (_engineConnectivityManager == null)
            {
                _engineConnectivityManager = new ConnectivityManager();
            }

            _engineConnectivityManager.AutoDisconnect();

            return WaitActionCompletion(false);
        }

        /// <summary>
        /// Cancels every Ethernet or WiFi connection that is still in progress or connected, and
        /// leaves other media types alone. Returns 1 only when the network list cannot be fetched;
        /// an empty list or no matches still returns 0.
        /// </summary>
        public static int CancelConnection(string parameter, ref StringBuilder outputstr)
        {
            if(_engineConnectivityManager == null)
            {
                _engineConnectivityManager = new ConnectivityManager();
            }

            _log.Info("In CancelConnection");
            List<CNetwork> lstAlLNetworks = null;
            int rc = 0;
            // The list comes back through the out parameter and is only used when the call returns
            // true.
            if(_engineConnectivityManager.GetAvailableNetworks(out lstAlLNetworks))
            {
                if(null != lstAlLNetworks && lstAlLNetworks.Count > 0)
                {
                    //Keep the LAN networks whose connection is not idle or finished
                    //Those are the only one we want to cancel
                    List<CNetwork> lstNetworks = lstAlLNetworks.FindAll(cnet =>{
                                                                    if(((cnet.MediaType == EnumMediaType.Ethernet ) ||
                                                                        (cnet.MediaType == EnumMediaType.WiFi)) &&
                                                                        ((cnet.ConnectionState != ConnectionState.Failed) &&
                                                                        (cnet.ConnectionState != ConnectionState.Disconnected) &&
                                                                        (cnet.ConnectionState != ConnectionState.Cancelled )))
                                                                    {
                                                                        return true;
                                                                    }
                                                                    return false;
                                                                });
                    // FindAll returns an empty list, not null, when nothing matches, so this check
                    // simply skips the loop.
                    if(null != lstNetworks && lstNetworks.Count > 0)
                    {
                        for(int i = 0; i < lstNetworks.Count; i++)
                        {
                            CNetwork cnet = lstNetworks[i];
                            _log.Info("Cancelling connection on network : {0}  Media: {1} ConnState: {2}", cnet.NetworkName, cnet.MediaType, cnet.ConnectionState);
                            // Passes the filtered entry itself; the null second argument is handed
                            // to Cancel unchanged.
                            _engineConnectivityManager.Cancel(lstNetworks[i], null);
                        }
                    }
                }
            }
            else
            {
                // Only a failed fetch of the network list is reported as failure; failures from
                // the individual Cancel calls are not seen here.
                rc = 1;         // Mark Failure
            }

            return rc;
        }
        #endregion          // End Disconnect Option

        /// <summary>
        /// Detects if the device is nearby a hotspot tethered device
        /// </summary>
        public static int DetectHotspotTetheredDevice(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("ConnManagerPlugin.DetectHotspotTetheredDevice");

            if (_engineConnectivityManager == null)
            {
                _engineConnectivityManager = new ConnectivityManager();
            }
            // Runs the engine check and always reports 0; any result of the detection stays inside
            // the engine.
            _engineConnectivityManager.DetectHotspotTetheredDevice();
            return 0;
        }

        /// <summary>
        /// Checks if Internet is available.
        /// </summary>
        /// <param name="parameter">Options string UseAmIOn will check internet by using am i on</param>
        /// <param name="outputstr">true or false</param>
        /// <returns> Returns 0 to indicate that output is in outputstr</returns>
        public static int IsInternetAvailable(string parameter, ref StringBuilder outputstr)
        {
            // Parsing fills both collections, but only the options dictionary is read. It ignores
            // case, so "useamion" matches as well.
            List<string> args = new List<string>();
            Dictionary<string, string> optionsDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            bool useOnIn = false;
            // Only the presence of the UseAmIOn option matters; any value given with it is
            // ignored.
            CommandLineParser.ParseToDictionary(parameter, ref args, ref optionsDict,false);
            //Check if Amion is to be used to validate internet. Any value is ignored
            if (optionsDict.Count > 0)
            {
                //Just check if this keyword exists in dictionary parameters
                if (optionsDict.ContainsKey("UseAmIOn"))
                {
                    useOnIn = true;
                }
            }

            if (_engineConnectivityManager == null)
            {
                _engineConnectivityManager = new ConnectivityManager();
            }
            bool bInternetAvailable = _engineConnectivityManager.IsInternetAvailable(useOnIn);
            // Appending a bool writes "True" or "False". outputstr must be non-null, because this
            // method has no try block around the Append.
            outputstr.Append(bInternetAvailable);
            return 0;
        }

        /// <summary>
        /// Returns 0 or 1 from the bool that ProcessSQMUploaded reports for the raw parameter.
        /// </summary>
        public static int OnSQMFileUploaded(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("ConnManagerPlugin.OnSQMFileUploaded params : {0}", parameter);
            if (_engineClientUtilityManager == null)
            {
                _engineClientUtilityManager = new ClientUtilityMgr();
            }
            if (_engineClientUtilityManager.ProcessSQMUploaded(parameter))
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Stops the service when the regular UI shuts down, but only under delayed start and not
        /// in lite mode; every path returns 0.
        /// </summary>
        public static int OnUIShutdown(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("ConnManagerPlugin.OnUIShutdown ");

            if (IsDelayedStart())
            {
                // In lite mode the lite UI shutdown handler and the process monitor own stopping,
                // so this handler must not act.
                if (_isOmLite)
                {
                    return 0;
                }
                _log.Info("Delayed start Enabled");
                ServiceController sc = new ServiceController(OMServiceName);
                // The service must exist and be running before the stop command is sent, so a
                // repeated shutdown message does nothing.
                if (MobilityServiceConfig.IsMobilityServiceExists() && sc.Status.Equals(ServiceControllerStatus.Running))
                {
                    string output = string.Empty;
                    EPCmdProxy.Instance.ExecuteEPCmd(@"sydeTix.ConnManager.StopMS", out output);
                }
            }
            return 0;
        }

        /// <summary>
        /// Mirrors OnUIShutdown. Under delayed start and not in lite mode, a stopped service is
        /// started on the retry thread.
        /// </summary>
        public static int OnUIStartup(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("ConnManagerPlugin.OnUIStartup ");

            if (IsDelayedStart())
            {
                if (_isOmLite)
                {
                    return 0;
                }
                _log.Info("Delayed start Enabled");
                ServiceController sc = new ServiceController(OMServiceName);
                // Only Stopped triggers a start; a service that is already starting or running is
                // left as it is.
                if (MobilityServiceConfig.IsMobilityServiceExists() && sc.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    // Returns before the service is running, because StartMobilityService only
                    // launches the retry thread.
                    StartMobilityService();
                }
            }

            return 0;
            
        }

        /// <summary>
        /// Lite-mode counterpart of OnUIShutdown, also called by the process monitor when the lite
        /// UI process is gone. It stops a running service when both delayed start and _isOmLite are
        /// set.
        /// </summary>
        public static int OnOMliteUIShutdown(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("ConnManagerPlugin.OnOMliteUIShutdown ");

            // _isOmLite is false unless InitMessages found OMLiteSupport set to true, so outside
            // lite mode this handler only logs.
            if (IsDelayedStart() && _isOmLite)
            {
                _log.Info("Delayed start Enabled");
                ServiceController sc = new ServiceController(OMServiceName);
                if (MobilityServiceConfig.IsMobilityServiceExists() && sc.Status.Equals(ServiceControllerStatus.Running))
                {
                    string output = string.Empty;
                    EPCmdProxy.Instance.ExecuteEPCmd(@"sydeTix.ConnManager.StopMS", out output);
                }
            }
            return 0;
        }

        /// <summary>
        /// In lite mode under delayed start, starts a stopped service and then launches a
        /// background monitor that stops it again once the lite UI process disappears.
        /// </summary>
        public static int OnOMliteUIStartup(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("ConnManagerPlugin.OnOMliteUIStartup ");

            if (IsDelayedStart() && _isOmLite)
            {
                _log.Info("Delayed start Enabled");
                ServiceController sc = new ServiceController(OMServiceName);
                if (MobilityServiceConfig.IsMobilityServiceExists() && sc.Status.Equals(ServiceControllerStatus.Stopped))
                {
                    // The start is asynchronous, so the monitor below is launched right away; its
                    // first check waits 30 seconds anyway.
                    StartMobilityService();
                }
                // Each startup message starts its own monitor thread with its own endless
                // 30-second loop.
                Thread startService = ManagedThread.CreateThread("Start OM Lite Monitor Thread", StartOMLiteProcessMonitor);
                startService.IsBackground = true;
                startService.Start();
            }
            return 0;
        }


        public static int OnUpdateReload(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("ConnManagerPlugin.OnUpdateReload Params: {0}",parameter);
            try
            {
                // A new manager is created per call here instead of using the shared
                // _engineClientUtilityManager.
                ClientUtilityMgr cMgr = new ClientUtilityMgr();
                // The raw message parameter is passed through; the bool result becomes 0 or 1.
                if (cMgr.ProcessDownloadedUpdate(parameter))
                {
                    _log.Info("Completed execution of ProcessDownloadedUpdate");
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception e)
            {
                _log.Error("Exception in ConnManagerPlugin.OnUpdateReload");
                _log.Info(e);
                return 1;
            }
        }

        /// <summary>
        /// Exports user-defined APN settings to the path in parameter and maps the engine error
        /// code to 0 or 1, with a reason text for two known failures.
        /// </summary>
        public static int ExportApnConfiguration(string parameter, ref StringBuilder outputstr)
        {
            // An empty path is only logged; the call below still runs with it and the engine
            // decides the outcome.
            if (string.IsNullOrEmpty(parameter))
            {
                _log.Info("ConnManagerPlugin.ExportApnConfiguration. Export file path not specified");
            }
            else
            {
                _log.Info("ConnManagerPlugin.ExportApnConfiguration : Exporting APN config to file {0}", parameter);
            }
            try
            {
                // A caller may pass a null builder; one is created so the reason messages can be
                // appended, and because outputstr is by ref the caller receives it.
                if (outputstr == null)
                {
                    outputstr = new StringBuilder();
                }
                if (_engineMobileDataManager == null)
                {
                    _engineMobileDataManager = new MobileDataManager();
                }
                // Error codes map as follows: ERROR_SUCCESS gives 0; the policy and extension
                // codes give 1 with a message; ERROR_FAIL and any other code give 1 without one.
                EnumErrorCode retVal = _engineMobileDataManager.ExportUserDefinedApnInfo(parameter);
                int rc = 0;
                switch (retVal)
                {
                    case EnumErrorCode.ERROR_SUCCESS:
                        {
                            rc = 0;
                            break;
                        }
                    //Policy does not allow import/export
                    case EnumErrorCode.ERROR_IMPORT_EXPORT_DISABLED_BY_POLICY:
                        {
                            outputstr.Append("3G connection profiles import export is disabled by policy");
                            rc = 1;
                            break;
                        }
                    //Output file has an invalid extension
                    case EnumErrorCode.ERROR_IMPORT_EXPORT_INVALID_FILE_EXTENSION:
                        {
                            outputstr.Append("specified import or export file has an invalid extension");
                            rc = 1;
                            break;
                        }
                    case EnumErrorCode.ERROR_FAIL:
                        {
                            rc = 1;
                            break;
                        }
                    // Appending an empty string leaves the builder unchanged, so any other error
                    // code returns 1 with no reason text.
                    default:
                        {
                            outputstr.Append("");
                            rc = 1;
                            break;
                        }
                }
                return rc;
            }
            catch (Exception e)
            {
                _log.Error("Exception in ConnManagerPlugin.ExportUserDefinedApnInfo {0}",e);
                return 1;
            }

        }

        /// <summary>
        /// Imports user-defined APN settings from the file named in parameter. A null parameter is
        /// logged and passed on as it is.
        /// </summary>
        public static int ImportApnConfiguration(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("ConnManagerPlugin.ImportApnConfiguration : Importing APN from file {0}", parameter);
            try
            {
                if (outputstr == null)
                {
                    outputstr = new StringBuilder();
                }
                if (_engineMobileDataManager == null)
                {
                    _engineMobileDataManager = new MobileDataManager();
                }
                // Error codes map as follows: success and ERROR_IMPORT_PARTIAL_SUCCESS give 0; the
                // policy, missing-file, corrupted-file and extension codes give 1 with a reason;
                // any other code gives 1 with no text.
                EnumErrorCode retVal = _engineMobileDataManager.ImportUserDefinedApnInfo(parameter);
                int rc = 0;
                switch (retVal)
                {
                    case EnumErrorCode.ERROR_SUCCESS:
                        {
                            rc = 0;
                            break;
                        }
                    //Policy does not allow import/export
                    case EnumErrorCode.ERROR_IMPORT_EXPORT_DISABLED_BY_POLICY:
                        {
                            outputstr.Append("3G connection profiles import export is disabled by policy");
                            rc = 1;
                            break;
                        }

                    //Parameter or other path related error
                    case EnumErrorCode.ERROR_IMPORT_FILE_DOES_NOT_EXIST:
                        {
                            outputstr.Append("specified import file does not exist");
                            rc = 1;
                            break;
                        }

                    //Could not import file, invalidate extension or backup file saving failed
                    case EnumErrorCode.ERROR_IMPORT_FILE_CORRUPTED:
                        {
                            outputstr.Append("specified import file is corrupted");
                            rc = 1;
                            break;
                        }
                    //Output file has an invalid extension
                    case EnumErrorCode.ERROR_IMPORT_EXPORT_INVALID_FILE_EXTENSION:
                        {
                            outputstr.Append("specified import or export file has an invalid extension");
                            rc = 1;
                            break;
                        }
                    // A partial import counts as success and appends no message, so callers cannot
                    // tell it apart from a full import by the return value.
                    case EnumErrorCode.ERROR_IMPORT_PARTIAL_SUCCESS:
                        {
                             rc = 0;
                             break;
                        }
                    default:
                        {
                            outputstr.Append("");
                            rc = 1;
                            break;
                        }
                }
                return rc;
            }
            catch (Exception e)
            {
                _log.Error("Exception in ConnManagerPlugin.ImportApnConfiguration {0}",e);
                return 1;
            }
        }

        /// <summary>
        /// CreateROPSuccessApplicationRecord: For the ROP successful, this method creates an application record for a Portal based ROP
        /// parameter will contain ROPUID, appname and appversion
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="outputstr"></param>
        /// <returns></returns>
        public static int CreateROPSuccessApplicationRecord(string parameter, ref StringBuilder outputstr)
        {
            // Empty input is rejected before any record is built, so CreateROPRecordDetails is
            // never given an empty string from here.
            if (string.IsNullOrEmpty(parameter))
            {
                _log.Info("ConnManagerPlugin.CreateROPApplicationRecord Invalid param. Param null or empty");
                return 1;
            }

            _log.Info("ConnManagerPlugin.CreateROPApplicationRecord : ROP successful.Details: {0}", parameter);

            try
            {
                //Build the ROP Record
                string application = CreateROPRecordDetails(parameter, true);
                //Write the ROP Record
                CreateApplicationRecord(application, ref outputstr);
                // Returns 0 whenever no exception reaches the catch; the code returned by
                // CreateApplicationRecord is not looked at.
                return 0;
            }
            catch (Exception e)
            {
                _log.Error("Exception in ConnManagerPlugin.CreateROPApplicationRecord");
                _log.Info(e);
                return 1;
            }
        }

        /// <summary>
        /// CreateROPFailedApplicationRecord: In case of ROP failure, creates an application record for a Portal based ROP
        /// parameter will contain ROPUID, appname and appversion.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="outputstr"></param>
        /// <returns></returns>
        public static int CreateROPFailedApplicationRecord(string parameter, ref StringBuilder outputstr)
        {
            // Same flow as CreateROPSuccessApplicationRecord; the only difference is the false
            // flag, which records the execution status as Fail.
            if (string.IsNullOrEmpty(parameter))
            {
                _log.Info("ConnManagerPlugin.CreateROPApplicationRecord Invalid param. Param null or empty");
                return 1;
            }

            _log.Info("ConnManagerPlugin.CreateROPApplicationRecord . ROP Failed. Details: {0}", parameter);
            
            try
            {
                //Build the ROP Record
                string w32LogAndApp = CreateROPRecordDetails(parameter, false);
                //Write the ROP Record
                CreateApplicationRecord(w32LogAndApp, ref outputstr);
                return 0;
            }
            catch (Exception e)
            {
                _log.Error("Exception in ConnManagerPlugin.CreateROPApplicationRecord");
                _log.Info(e);
                return 1;
            }
        }

        /// <summary>
        /// This method creates an CreateEventAuditRecord for the listed event
        /// </summary>
        /// <param name="parameters">event to create as parameter. Currently supports only sydeTix.InvalidConfig</param>
        /// <param name="outputstr"></param>
        /// <returns>0 on success, 1 on failure</returns>
        public static int CreateEventAuditRecord(string parameters, ref StringBuilder outputstr)
        {
            // Handles only the InvalidConfig event name in the switch below. It expects the event
            // name as the first parsed token and the audit item as the second, and returns 0 only
            // after a record is requested.
            try
            {
                if (!string.IsNullOrEmpty(parameters))
                {
                    // Tokens are split by the shared command-line parser; the false argument is
                    // passed as it is.
                    string[] row = CommandLineParser.ParseToArray(parameters, false);
                    if (row != null && !string.IsNullOrEmpty(row[0]))
                    {
                        string messageType = row[0];
                        switch (messageType)
                        {
                            // Only sydeTix.InvalidConfig is handled. Any other event type, or an
                            // empty item, falls through to the default of 1.
                            case "sydeTix.InvalidConfig":
                                // Reads the second token. If the parse yields only one token, the
                                // index throws and the catch below logs it, so the method returns
                                // 1.
                                if(!string.IsNullOrEmpty(row[1]))
                                {
                                    CreateConfigValidationAuditRecord(false, row[1]);
                                    return 0;

                                }
                                // An empty audit item falls out of the switch to the default
                                // return of 1.
                                break;
                        } 
                    }
                }
            }
            catch (Exception e)
            {
                    _log.Error("Exception in CreateEventAuditRecord {0}", e);
            }
            //Return 1 by default
            return 1;
        }

        /// <summary>
        /// Builds a configuration-validation audit entry for auditItem, serializes it, and hands
        /// the text to the connectivity manager. Failures are logged and not reported to the
        /// caller, so CreateEventAuditRecord returns 0 even when writing fails.
        /// </summary>
        private static void CreateConfigValidationAuditRecord(bool validationPassed, string auditItem)
        {
            EventAuditRecord eventAuditRecord = new EventAuditRecord();
            EventAuditDetails eventAuditDetails = new EventAuditDetails();

            eventAuditDetails.AuditItemName = auditItem;
            eventAuditDetails.Description = AuditDescriptionType.Validation;

            eventAuditDetails.GroupType = AuditGroupType.Configuration;
            // Local time is used here, while ROP records use UTC (see CreateROPRecordDetails).
            eventAuditDetails.OccurrenceTime = DateTime.Now;

            if (validationPassed)
            {
                eventAuditDetails.Status = AuditStatusType.Success;
            }
            else
            {
                eventAuditDetails.Status = AuditStatusType.Fail;
            }

            // Serialization happens outside the try below, so an exception from it reaches the
            // caller's catch.
            string inputData = eventAuditRecord.SerializeEventAuditDetails(eventAuditDetails);

            try
            {
                if (_engineConnectivityManager == null)
                {
                    _engineConnectivityManager = new ConnectivityManager();
                }
                // The engine method name is spelled CreateEvenAuditRecord, and it receives the
                // serialized string.
                _engineConnectivityManager.CreateEvenAuditRecord(inputData);
            }
            catch (Exception e)
            {
                _log.Error("Exception in ConnManagerPlugin.CreateEvenAuditRecord");
                _log.Info(e);
            }
        }

        /// <summary>
        /// CreateROPRecordDetails: Constructs the ROP Application details as per details in the input parameters.
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="executionSuccessful"></param>
        /// <returns>ApplicationDetails object as string</returns>
        private static string CreateROPRecordDetails(string parameters, bool executionSuccessful)
        {
            // Stays empty when parameters is empty or when any step throws, so an empty return
            // means no record was built.
            string serializedApplicationRecord = string.Empty;
            ApplicationRecord appRecord = new ApplicationRecord();
            // The details object comes from the record itself and is filled in place before
            // SerializeApplicationDetails reads it.
            ApplicationDetails appDetails = appRecord.GetApplicationDetailsObject();
            try
            {
                if (!string.IsNullOrEmpty(parameters))
                {
                    // Positional tokens: the first is the ROP UID, the second the app name and the
                    // third the app version.
                    string[] ropParams = CommandLineParser.ParseToArray(parameters, false);

                    appDetails.AppType = ApplicationType.ROP;
                    appDetails.LaunchTrigger = LaunchType.NA;
                    // Stored in UTC, unlike the audit record's local time.
                    appDetails.RopApplication.ExecutionDate = DateTime.UtcNow;

                    if (executionSuccessful)
                    {
                        appDetails.RopApplication.ExecutionStatus = AppConnectionStatus.Success;
                    }
                    else
                    {
                        appDetails.RopApplication.ExecutionStatus = AppConnectionStatus.Fail;
                    }

                    //Depending on the number of parameters provided to ROP use the appropriate params.
                    if (ropParams.Length == 1)
                    {
                        // Example: "U1 App 2.0" gives three tokens, so UID U1, name App and
                        // version 2.0 are set. A single token sets only the UID; four or more
                        // tokens set none of these fields, but the record is still serialized.
                        appDetails.RopApplication.ROPUID = ropParams[0];
                    }
                    else if (ropParams.Length == 2)
                    {
                        appDetails.RopApplication.ROPUID = ropParams[0];
                        appDetails.CommonApplicationFields.AppName = ropParams[1];
                    }
                    else if (ropParams.Length == 3)
                    {
                        appDetails.RopApplication.ROPUID = ropParams[0];
                        appDetails.CommonApplicationFields.AppName = ropParams[1];
                        appDetails.CommonApplicationFields.AppVersion = ropParams[2];
                    }
                    // The serialized text is both logged and returned, so it appears in the log
                    // before CreateApplicationRecord writes it.
                    serializedApplicationRecord = appRecord.SerializeApplicationDetails(appDetails);
                    _log.Info("ROP Record : {0}", serializedApplicationRecord);
                }
            }
            catch (Exception e)
            {
                _log.Error("Exception in CreateROPRecordDetails {0}", e);
            }
            // Callers pass an empty string on to CreateApplicationRecord, which rejects it with 1
            // before the engine is called.
            return serializedApplicationRecord;
        }

        /// <summary>
        /// ConnectNetwork exported method instructs the iMobilityService to connect to a specific network using NetworkName,
        /// ConnectionMediaType, WirelessLANSSID
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="outputstr"></param>
        /// <returns>
        /// 0 ConnManager.ConnectNetwork : success
        /// 1 ConnManager.ConnectNetwork : failure
        /// </returns>
        public static int ConnectNetwork(string parameter, ref StringBuilder outputstr)
        {
            // Empty input is rejected with 1 before the shared connectivity manager is created.
            if (string.IsNullOrEmpty(parameter))
            {
                _log.Info("ConnManagerPlugin.ConnectNetwork Invalid param. Param null or empty");
                return 1;
            }
            _log.Info("ConnManagerPlugin.ConnectNetwork Params: {0}", parameter);

            try
            {

                if (_engineConnectivityManager == null)
                {
                    _engineConnectivityManager = new ConnectivityManager();
                }
                // The raw parameter goes to the engine unparsed. Returning 0 means the request was
                // issued without throwing, not that the network is connected.
                _engineConnectivityManager.ConnectToNetwork(parameter);
                return 0;
            }
            catch (Exception e)
            {
                _log.Error("Exception in ConnManagerPlugin.ConnectNetwork");
                _log.Info(e);
                return 1;
            }
        }

        /// <summary>
        /// GetAvailableNetworks exported method returns a list of available networks
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="outputstr"></param>
        /// <returns>
        /// 0 - success
        /// 1 - failure
        /// </returns>
        public static int GetAvailableNetworks(string parameter, ref StringBuilder outputstr)
        {
            // An exception, including one from appending to a null outputstr, is logged and turned
            // into 1.
            try
            {
                if (_engineConnectivityManager == null)
                {
                    _engineConnectivityManager = new ConnectivityManager();
                }
                // The engine builds the network list text and this method only appends it to the
                // caller's output.
                string result = _engineConnectivityManager.GetAllNetworksStr();
                outputstr.Append(result);
                return 0;
            }
            catch (Exception e)
            {
                _log.Error("Exception in ConnManagerPlugin.GetAvailableNetworks");
                _log.Info(e);
                return 1;
            }
        }

        /// <summary>
        /// GetAvailableProvisionedNetworks exported method returns a list of available and provisioned networks
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="outputstr"></param>
        /// <returns>
        /// 0 - success
        /// 1 - failure
        /// </returns>
        public static int GetAvailableProvisionedNetworks(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                if (_engineConnectivityManager == null)
                {
                    _engineConnectivityManager = new ConnectivityManager();
                }
                string result = _engineConnectivityManager.GetAvailableProvisionedNetworksStr();
                outputstr.Append(result);
                return 0;
            }
            catch (Exception e)
            {
                _log.Error("Exception in ConnManagerPlugin.GetAvailableNetworks");
                _log.Info(e);
                return 1;
            }
        }

        /// <summary>
        /// TestAmIOn exported method returns a string in the format amionStatus,amionMessage
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="outputstr"></param>
        /// <returns>
        /// 0 - success
        /// 1 - failure
        /// </returns>
        public static int TestAmIOn(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                // An empty parameter is replaced by the string "false" before it reaches the
                // engine; a non-empty value is passed as it is.
                string strLaunchAmion = "false";
                if (!string.IsNullOrEmpty(parameter))
                {
                    strLaunchAmion = parameter;
                }
                if (_engineConnectivityManager == null)
                {
                    _engineConnectivityManager = new ConnectivityManager();
                }
                // The engine result is appended without checking, so a failed test still returns 0
                // with the failure shown in the text.
                string result = _engineConnectivityManager.TestAmIOn(strLaunchAmion);
                outputstr.Append(result);
                return 0;
            }
            catch (Exception e)
            {
                _log.Error("Exception in ConnManagerPlugin.TestAmIOn");
                _log.Info(e);
                return 1;
            }
        }

        /// <summary>
        /// TestCND exported method returns a string in the format cndStatus,cndMessage
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="outputstr"></param>
        /// <returns>
        /// 0 - success
        /// 1 - failure
        /// </returns>
        public static int TestCND(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                // Same defaulting as TestAmIOn: an empty parameter becomes "false".
                string strLaunchCND = "false";
                if (!string.IsNullOrEmpty(parameter))
                {
                    strLaunchCND = parameter;
                }
                if (_engineConnectivityManager == null)
                {
                    _engineConnectivityManager = new ConnectivityManager();
                }
                string result = _engineConnectivityManager.TestCND(strLaunchCND);
                outputstr.Append(result);
                return 0;
            }
            catch (Exception e)
            {
                _log.Error("Exception in ConnManagerPlugin.TestCND");
                _log.Info(e);
                return 1;
            }
        }

        /// <summary>
        /// TestServer exported method tests if server is reachable and returns Successful or Unsuccessful
        /// </summary>
        /// <param name="parameter">The http/https url as parameter</param>
        /// <param name="outputstr"></param>
        /// <returns>
        /// 0 - success
        /// 1 - failure
        /// </returns>
        public static int TestServer(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                // An empty parameter yields 1 with a message; a null outputstr throws here and is
                // caught, also giving 1.
                if (string.IsNullOrEmpty(parameter))
                {
                    outputstr.Append("No parameters specified");
                    return 1;
                }
                if (_engineConnectivityManager == null)
                {
                    _engineConnectivityManager = new ConnectivityManager();
                }
                // The whole parameter goes to the engine as is, so any splitting of several
                // servers happens there.
                string result = _engineConnectivityManager.TestServers(parameter);
                outputstr.Append(result);
                return 0;
            }
            catch (Exception e)
            {
                _log.Error("Exception in ConnManagerPlugin.TestServer");
                _log.Info(e);
                return 1;
            }
        }

        /// <summary>
        /// CreateApplicationRecord exported method creates an application record.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="outputstr"></param>
        /// <returns>
        /// 0 ConnManager.CreateApplicationRecord : success
        /// 1 ConnManager.CreateApplicationRecord : failure
        /// </returns>
        public static int CreateApplicationRecord(string parameter, ref StringBuilder outputstr)
        {
            // The parameter is the serialized application record, as built by
            // CreateROPRecordDetails for the ROP handlers.
            if (string.IsNullOrEmpty(parameter))
            {
                _log.Info("ConnManagerPlugin.CreateApplicationRecord Invalid param. Param null or empty");
                return 1;
            }
            _log.Info("ConnManagerPlugin.CreateApplicationRecord Params: {0}", parameter);

            try
            {
                if (_engineConnectivityManager == null)
                {
                    _engineConnectivityManager = new ConnectivityManager();
                }

                // Returns 0 once the engine call returns without throwing; its outcome is not
                // reported otherwise.
                _engineConnectivityManager.CreateApplicationRecord(parameter);
                return 0;
            }
            catch (Exception e)
            {
                _log.Error("Exception in ConnManagerPlugin.CreateApplicationRecord");
                _log.Info(e);
                return 1;
            }
        }

        /// <summary>
        /// Gets the Current Logged in User
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="outputstr"></param>
        /// <returns></returns>
        public static int GetCurrentLoggedInUserName(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                outputstr.Append(WindowsIdentity.GetCurrent().Name);
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        /// <summary>
        /// This exported method creates a user acceptance record with EnumUserAcceptanceSource Server
        /// and either 0 for YES, 1 for NO, 2 for Postponed
        /// Invoked for ProfileUpdate and SoftwareUpdate
        /// Should only stored for SoftwareUpdate for now.
        /// </summary>
        /// <param name="parameter">String based on enum value inidicating Yes/No/Postponed</param>
        /// <param name="outputstr"></param>
        /// <returns></returns>
        public static int CreateSoftwareUpdateAcceptanceRecord(string parameter, ref StringBuilder outputstr)
        {
            // Empty input returns 1 before any conversion. The expected values are yes, no or
            // postponed, in any letter case.
            if (string.IsNullOrEmpty(parameter))
            {
                _log.Info("ConnManagerPlugin.CreateSoftwareUpdateAcceptanceRecord Invalid param. Param null or empty");
                return 1;
            }
            _log.Info("ConnManagerPlugin.CreateSoftwareUpdateAcceptanceRecord Params: {0}", parameter);

            try
            {
                EnumUserAccepted accepted = EnumUserAccepted.No;
                // accepted starts as No and changes only when the text matches, but the false
                // return blocks the unmatched case below anyway.
                bool validAcceptance = ConvertStrToUserAcceptedEnum(parameter, ref accepted);
                if (validAcceptance)
                {
                    if (_engineConnectivityManager == null)
                    {
                        _engineConnectivityManager = new ConnectivityManager();
                    }
                    // The source is always SoftwareUpdate here, whatever message caused the call.
                    bool retVal = _engineConnectivityManager.CreateUserAcceptanceRecord(EnumUserAcceptanceSource.SoftwareUpdate, accepted);
                    if (retVal)
                    {
                        _log.Info("ConnManagerPlugin.CreateSoftwareUpdateAcceptanceRecord : Record created");
                        return 0;
                    }
                    else    //Just write to the variable cache
                    {
                        _log.Info("ConnManagerPlugin.CreateSoftwareUpdateAcceptanceRecord : Failed to create user acceptance record. Storing in variable cache");
                        // When the engine cannot store the record, the answer is kept in the host
                        // variable SoftwareUpdateAccepted as the enum name, e.g. Yes, No or
                        // Postponed.
                        string cmd = string.Format("{0} {1} {2}", "var /set ", "SoftwareUpdateAccepted", accepted.ToString());                        
                        string output;
                        EPCmdProxy.Instance.ExecuteEPCmd(cmd, out output);
                        // Returns 1 even though the answer was saved in the variable, so callers
                        // see the record as not created.
                        return 1;
                    }
                }
                else
                {
                    _log.Info("ConnManagerPlugin.CreateSoftwareUpdateAcceptanceRecord Invalid param. {0}", parameter);
                    return 1;
                }
            }
            catch (Exception e)
            {
                _log.Error("Exception in ConnManagerPlugin.CreateSoftwareUpdateAcceptanceRecord");
                _log.Info(e);
                return 1;
            }
        }

        /// <summary>
        /// Exported method that is invoked when the Windows OS user session is logged in. It makes sure
        /// the mobility service is installed and started.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="outputstr"></param>
        /// <returns></returns>
        public static int OnSessionLogon(string parameter, ref StringBuilder outputstr)
        {
            // Returns 0 at once; install and start run on the background thread so the logon
            // message is not held up by the service start.
            _log.Info("ConnManagerPlugin.OnOSSessionLogon Params: {0}", parameter);
            Thread startService = ManagedThread.CreateThread("SessionLogonHandler", CheckMobilityService);
            startService.IsBackground = true;
            startService.Start();
            return 0;
        }

        /// <summary>
        /// SetNextAdapter - Sets the input Media Type  as the next preferred adapter
        /// </summary>
        /// <param name="parameter">MediaType to be moved as the next in preference order</param>
        /// <param name="outputstr">0 is success, 1 is failure</param>
        /// <returns></returns>
        public static int SetNextAdapter(string parameter, ref StringBuilder outputstr)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                _log.Info("ConnManagerPlugin.SetNextAdapter Invalid param. Param null or empty");
                return 1;
            }
            _log.Info("ConnManagerPlugin.SetNextAdapter Params: {0}", parameter);

            try
            {
                // Enum.Parse matches member names with case and also accepts numeric text. Unknown
                // text throws, and the catch turns that into 1.
                EnumMediaType medType = (EnumMediaType)Enum.Parse(typeof(EnumMediaType), parameter);
                // A new device manager is created on each call instead of a shared static one.
                IDeviceManager deviceMgr = new DeviceManager();
                if (deviceMgr.SetNextAdapter(medType))
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception e)
            {
                _log.Error("Exception in ConnManagerPlugin.CreateApplicationRecord");
                _log.Info(e);
                return 1;
            }
        }
     
        /// <summary>
        /// Method to perform activation. Used by Web Client Activation.
        /// </summary>
        /// <param name="url">activation url</param>
        /// <returns>1</returns>
        public static int Activate(string url, ref StringBuilder outputstr)
        {
            // An empty URL returns 1 before the utility manager is created.
            if (string.IsNullOrEmpty(url))
            {
                _log.Info("ConnManagerPlugin.Activate Invalid param. Param null or empty");
                return 1;
            }
            if (_engineClientUtilityManager == null)
            {
                _engineClientUtilityManager = new ClientUtilityMgr();
            }
            _engineClientUtilityManager.HandleActivationUrl(url);

            // Every path of this method returns 1, including after the URL has been handed to
            // HandleActivationUrl.
            return 1;
        }



        /// <summary>
        /// Parses the failure reason from the second space-separated token and passes an activation
        /// progress value to the utility manager; every path returns 1.
        /// </summary>
        public static int OnActivationFailed(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("ConnManagerPlugin.OnActivationFailed Params: {0}", parameter);
            if (_engineClientUtilityManager == null)
            {
                _engineClientUtilityManager = new ClientUtilityMgr();
            }

            // A null parameter throws here, as nothing catches it in this method. Example: "Failed
            // ActivationFailure_ActivationDataCorrupt" yields Failure_ActivationDataInvalid.
            string[] args = parameter.Split(' ');
            // The general failure value is kept when there is no second token or the reason is not
            // recognised.
            EnumACAProgress param = EnumACAProgress.Failure_General;
            if (args.Length > 1)
            {
                string reason = args[1];
                switch(reason)
                {
                    case "ActivationFailure_ActivationDataCorrupt":
                        param = EnumACAProgress.Failure_ActivationDataInvalid;
                        break;
                }
            }
            _engineClientUtilityManager.HandleActivationEvent(param);
            return 1;
        }

        /// <summary>
        /// Maps the second token to either an activation or a provisioning progress value, so the
        /// argument is typed as object; every path returns 1.
        /// </summary>
        public static int OnActivationEvent(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("ConnManagerPlugin.OnActivationEvent Params: {0}", parameter);
            if (_engineClientUtilityManager == null)
            {
                _engineClientUtilityManager = new ClientUtilityMgr();
            }

            string[] args = parameter.Split(' ');
            // With no recognised reason, a plain object is passed to HandleActivationEvent, and
            // that method decides how to treat it.
            object param = new object();
            if (args.Length > 1)
            {
                string reason = args[1];
                switch (reason)
                {
                    case "SWUpdate_DuringActivation":
                        param = EnumACAProgress.SWUpdateDuringActivation;
                        break;

                    case "Provision_InProgress":
                        param = EnumProvisionProgress.ActivationInProgress;
                        break;
                }
            }
            // The value is boxed as object, so the receiver must check its runtime type to tell
            // the two enum types apart.
            _engineClientUtilityManager.HandleActivationEvent(param);
            return 1;

        }
        #endregion


        #region Utilities
        /// <summary>
        /// This method checks to see if a connection has been established (using the sydeTix system variable)
        /// and returns 0 once it is; if the connection is not up, then sleep for
        /// one second, and check again. max 120 times.
        /// </summary>
        /// <param name="connectAction">if true, then check if the internet is connect; if False be opposite</param>
        /// <returns></returns>
        private static int WaitActionCompletion(bool connectAction)
        {
            // Counts the checks that have failed so far; a check that succeeds breaks out of the
            // loop before the sleep.
            int timeLoop = 0;
            // At most SERVICE_INIT_WAIT_TIME checks with one-second sleeps between them, so the
            // longest wait is about 120 seconds.
            while (timeLoop < SERVICE_INIT_WAIT_TIME)
            {
                // One condition serves both directions: a connect waits for Connected and a
                // disconnect waits for anything else.
                if ((connectAction == true && IsInternetConnected()) ||
                    (connectAction == false && !IsInternetConnected()))
                    break;

                timeLoop++;
                Thread.Sleep(1000);
            }

            //if the action did not complete in time, report failure
            if (timeLoop == SERVICE_INIT_WAIT_TIME)
            {
                // timeLoop reaches the limit only when every check failed. Example: a match on the
                // last check leaves it at 119, so 0 is returned.
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// This method checks to see if a connection has been established (using the sydeTix system variable).
        /// </summary>
        private static bool IsInternetConnected()
        {
            // Reads the host variable rather than asking the engine, so the answer reflects
            // whatever last set internetConnStatus.
            string strValue;

            /*check if the connection is up*/
            string strVariable = "var /get internetConnStatus";
            // Needs both a successful get (code 0) and a case-insensitive match with "Connected";
            // any other value, or a failed get, counts as not connected.
            if (EPCmdProxy.Instance.ExecuteEPCmd(strVariable, out strValue) == 0 &&
                string.Compare(strValue, "Connected", true) == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Maps yes, no or postponed, in any letter case, to the matching enum value and returns
        /// true; any other text returns false and leaves acceptType unchanged.
        /// </summary>
        private static bool ConvertStrToUserAcceptedEnum(string acceptance, ref EnumUserAccepted acceptType)
        {
            bool result = false;
            // ToLower uses the current culture, and a null acceptance would throw; the only caller
            // shown rejects empty input first.
            switch (acceptance.ToLower())
            {
                case "yes":
                    acceptType = EnumUserAccepted.Yes;
                    result = true;
                    break;
                case "no":
                    acceptType = EnumUserAccepted.No;
                    result = true;
                    break;
                case "postponed":
                    acceptType = EnumUserAccepted.Postponed;
                    result = true;
                    break;
            }
            return result;
        }

        /// <summary>
        /// When using delayed start, there is an issue when OM Service is started, the
        /// pipe commnicaion isnt ready, so start, wait until the service starts and return.
        /// </summary>
        /// <param name="actionType">1 for start, 2 for stop</param>
        private static void EnsureServiceActionCompletion(uint actionType)
        {
            // Any value other than ServiceActionStart is treated as a stop wait.
            try
            {
                ServiceController sc = new ServiceController(OMServiceName);
                //Wait up to 60 secs for the service to reach the requested state
                if (actionType == ServiceActionStart)
                {
                    // WaitForStatus throws a timeout exception after 60 seconds; the catch below
                    // logs it and returns normally, so callers cannot tell a timeout from success.
                    sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0,0,60));
                    _log.Info("iMobilityService started");
                }
                else
                {
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0,0,60));
                    _log.Info("iMobilityService stopped");
                }
            }
            catch (Exception e)
            {
                // Failures are only logged, so StartMSEx and StopMSEx keep the code from their
                // first step.
                _log.Error(e);
            }
        }

        /// <summary>
        /// Runs on the session logon thread: installs the service if missing, then asks
        /// MobilityServiceConfig to start it, passing the same 120 constant used for connection
        /// polling.
        /// </summary>
        private static void CheckMobilityService()
        {
            InstallMobilityService();
            MobilityServiceConfig.StartMobilityService(SERVICE_INIT_WAIT_TIME);
        }

        /// <summary>
        /// Installs the service only if it is not already present. The result is logged but not
        /// returned, so callers go on either way.
        /// </summary>
        private static void InstallMobilityService()
        {
            // The check and the install happen under one lock, so the start-up retry thread and
            // the session logon thread cannot both see the service missing and both install it.
            lock (_installLock)
            {
                if (!MobilityServiceConfig.IsMobilityServiceExists())
                {
                    _log.Info("Installing iMobilityService");
                    bool result = MobilityServiceConfig.Install();
                    _log.Info("MobilityService install {0}", result ? "Success" : "Failed");
                }
            }
        }

        /// <summary>
        /// Returns true only when the DelayedStart registry value equals "True" in any letter case.
        /// A missing value, any other text or a failed read gives false.
        /// </summary>
        private static bool IsDelayedStart()
        {
            bool delayedStart = false;
            try
            {
                // Read from the registry on every call rather than cached, so a change to the
                // value affects later UI messages.
                string delayedStartValue = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "DelayedStart");
                if (string.Equals(delayedStartValue, Boolean.TrueString, StringComparison.OrdinalIgnoreCase))
                {
                    delayedStart = true;
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            // Handlers call this on each message, so a registry read failure is logged every time.
            return delayedStart;
        }
        #endregion

        #region Constants
        /// <summary>
        /// Service name used by every ServiceController in this class; start, stop, status checks
        /// and waits all refer to it.
        /// </summary>
        private const string OMServiceName = "iMobilityService";
        /// <summary>
        /// Used as a count of one-second polls in WaitActionCompletion, giving about 120 seconds,
        /// and also passed to MobilityServiceConfig.StartMobilityService.
        /// </summary>
        private const int SERVICE_INIT_WAIT_TIME = 120;
        /// <summary>
        /// Action codes for EnsureServiceActionCompletion; only Start is tested, so any other value
        /// means a stop.
        /// </summary>
        private const uint ServiceActionStart = 1;
        private const uint ServiceActionStop = 2;
        #endregion

        #region Members
        /// <summary>
        /// Created on first use by whichever handler runs first, then shared by all of them for the
        /// life of the process.
        /// </summary>
        private static IConnectivityManager _engineConnectivityManager;
        /// <summary>
        /// Shared by InitVariables, the upload handler and the activation handlers; OnUpdateReload
        /// uses its own new instance instead.
        /// </summary>
        private static IClientUtilityMgr _engineClientUtilityManager;
        /// <summary>
        /// Created on first APN import or export and reused after that.
        /// </summary>
        private static IMobileDataManager _engineMobileDataManager;
        private static AppLog _log;
        /// <summary>
        /// Guards only InstallMobilityService.
        /// </summary>
        private static readonly object _installLock = new object();
        /// <summary>
        /// Set only in InitMessages, when delayed start is on and OMLiteSupport is true; the UI
        /// handlers read it to decide which pair of them acts.
        /// </summary>
        private static bool _isOmLite;
        #endregion
    }
}
