/*
 * Wraps the AnyConnect VPN COM API so a caller can connect, disconnect and list hosts without
 * blocking, and relays the API's exit, state and notice events to callbacks the caller registers.
 * OnDLLInitialize attaches the API in diminished mode and OnDLLExit detaches it. ConnectVPN either
 * launches the vpnui program for the user, or switches the API to full mode and starts a worker
 * thread that runs PerformAsyncAction. Prompt and notice handlers share the credential properties
 * and the _authByCert, _authFailure and _cblMode flags with the connect path. The shared tunnel
 * status string decides between connecting and disconnecting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using VpnApiLib;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;
using sydeTix.galroLor;
using sydeTix.Constants;
/// <summary> Vpn API Wrapper impl class                                        
/// </summary>
namespace sydeTix.AnyConnectAPIWrapper
{

	#region Types
	/// <summary>
	/// Raised with no arguments when the API reports that the client exited.
	/// </summary>
	public delegate void ExitNotificationDelegate();
	/// <summary>
	/// Carries the API's state value and its text form to the caller.
	/// </summary>
	public delegate void StateNotificationDelegate( VpnApiLib.VPNState eState, string stateString );
	/// <summary>
	/// isAuthFailure is true only when the prompt handler saw an authentication error; notices and
	/// the failed switch to full mode pass false.
	/// </summary>
	public delegate void NoticeNotificationDelegate(string noticeString, VpnApiLib.MessageType eMessageType, bool isAuthFailure);
    #endregion


    public partial class CiscoApiWrapperImpl
    {
        #region Constants.
        private const string VPNWindowClientName = "Cisco AnyConnect VPN Client";
        /// <summary>
        /// Prefix of the command line handed to EPCmdProxy; ConnectVPN appends the action name, the
        /// service name and a timeout in milliseconds to it.
        /// </summary>
        private const string SysContextHandlerName = " sydeTix.VPNAssistant.HandleSysContextOperations";
        #endregion

        #region Private Data Members.
        /// <summary>
        /// COM instance in use. UnregisterAndDetachApi sets it to null, so every public method that
        /// uses it after a detach depends on a later attach.
        /// </summary>
        private VpnApiLib.VpnApiClass VpnApi;
        /// <summary>
        /// Set at init when vpnui.exe reports version 2.0 to 2.3; it is rechecked on each
        /// ConnectVPN, and while it holds, SwitchApiUsageMode reports success without switching.
        /// </summary>
        private bool needVpnProductUpgrade;
        private IAppLog _log;
        /// <summary>
        /// Set by SetUserPreference when automatic server selection is changed to "false"; the
        /// state handler then turns it back to "true" on the next DISCONNECTED state.
        /// </summary>
        private bool _enableAutomaticSrvSelectionOnDisconnect;
        private bool _tunnelConnectedBeforeInit;
        /// <summary>
        /// Holds the most recently started connect or disconnect thread; each call replaces it
        /// without waiting for the previous one.
        /// </summary>
        private Thread _workerThread;

        /// <summary>
        /// Each Register method assigns the callback, replacing any earlier one rather than adding
        /// to it.
        /// </summary>
        private event ExitNotificationDelegate _vpnExitCallback;
        private event StateNotificationDelegate _vpnStateCallback;
        private event NoticeNotificationDelegate _vpnConnStatusCallback;
        #endregion

        #region Public Properties.
        public string DefaultHostName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string CurrentPasscode { get; set; }
        public string NextPasscode { get; set; }
        public string AuthGroupName { get; set; }
        #endregion

        #region Constructor and Destructor.
        /// <summary>
        /// Only stores the logger; the COM API is not created until OnDLLInitialize runs.
        /// </summary>
        public CiscoApiWrapperImpl(IAppLog logger)
        {
            this._log = logger;
        }
        #endregion

        #region Public Methods.

        public void RegisterExitCallback(ExitNotificationDelegate callback)
        {
            this._vpnExitCallback = callback;
        }

        public void RegisterStateCallback(StateNotificationDelegate callback)
        {
            this._vpnStateCallback = callback;
        }
        public void RegisterConnStatusCallback(NoticeNotificationDelegate callback)
        {
            this._vpnConnStatusCallback = callback;
        }

        /// <summary>
        /// Must run before ConnectVPN, DisconnectVPN or GetHostEntries, since they use VpnApi.
        /// Returns false when attaching or reading the API throws, and the exception is logged
        /// rather than rethrown.
        /// </summary>
        public bool OnDLLInitialize()
        {
            try
            {
                //Obtain an instance of the VPN API Class.
                RegisterApiAndAttachDiminished();
                this.DefaultHostName = this.VpnApi.DefaultHostName;
                // The status is captured once here; later status changes do not update
                // _tunnelConnectedBeforeInit.
                if (AnyConnectAPIWrapper.m_VpnTunnelStatus == "Connected")
                {
                    this._tunnelConnectedBeforeInit = true;
                }
                else
                {
                    this._tunnelConnectedBeforeInit = false;
                }
                _log.Info("Default hostname from API - {0}", string.IsNullOrEmpty(this.DefaultHostName) ? "" : DefaultHostName);

                if (IsCiscoVersionNeedUpgrade())
                {
                    needVpnProductUpgrade = true;
                    _log.Info("Detected AnyConnect 2.3 version, need to upgrade.");
                }
                return true;
            }
            catch (COMException ce)
            {
                string errMsg = ce.Message;
                _log.Info("COM exception - {0}", errMsg);
                return false;
            }
            catch (Exception exc)
            {
                string message = exc.Message;
                _log.Info("Exception - {0}", message);
                return false;
            }
        }

        /// <summary>
        /// Detach failures are caught and logged inside UnregisterAndDetachApi, so this logs the
        /// release message even when the detach failed.
        /// </summary>
        public void OnDLLExit()
        {
            UnregisterAndDetachApi();
            _log.Info("OnDLLExit():: Detached and released COM");
        }



        #endregion

        #region Public API Members

        /// <summary>
        /// Determines if VPN tunnel was established outside of CBL before
        /// wrapper.dll was initialized.   Used to determine
        /// VPN state in CBL for CBL initiated connection pop-ups.
        /// </summary>
        /// <returns>true if VPN connection established outside of CBL before init</returns>
        public bool IsTunnelConnectedBeforeInit()
        {
            return this._tunnelConnectedBeforeInit;
        }

        /// <summary>
        /// _authByCert makes the prompt and notice handlers stay silent on errors; _authFailure,
        /// set on a prompt authentication error, makes the next ConnectVPN restart the vpnagent
        /// service once.
        /// </summary>
        private bool _authByCert = false;
        private bool _cblMode = false;
        private bool _nativeUIVisible = false;
        private bool _authFailure = false;

        /// <summary>
        /// Wrapper function for VpnApi.ConnectVpn with username, password and group.
        /// </summary>
        public bool ConnectVPN(string host, bool bIsVisible, bool authByCert)
        {
            this._log.Info("ConnectVPN():: **** start *****.");

            if (this.VpnApi == null)
            {
                _log.Info("VpnApi is null");
                return false;
            }

            try
            {
                bool needToEnableUI = false;
                // Stored so the prompt and notice handlers, which run later, know the attempt uses
                // a certificate.
                this._authByCert = authByCert;

                string fullBinaryName = GetCiscoBinaryPath();
                // If vpnui.exe is not found, the running-process shutdown and the service restart
                // are both skipped.
                if (File.Exists(fullBinaryName))
                {
                        // The running vpnui processes are killed before connecting; ShutdownCiscoApp
                        // waits, up to ten seconds, until no process of that name remains.
                        ShutdownCiscoApp();
                   
                    if (_authFailure)
                    {
                        _authFailure = false;
                        //cisco service service needs to be restarted if an Connection failed due to Authentication error
                        // start Service VPNAssistant

                        const int timeMS = 10000;
                        int retCode = -1;
                        string cmdLineArgs = SysContextHandlerName + " VPNAssistant.RestartService,vpnagent," + timeMS;
                        string output = string.Empty;

                        // The command runs synchronously; a nonzero return is only logged, and the
                        // connect carries on either way.
                        retCode = EPCmdProxy.Instance.ExecuteEPCmd(cmdLineArgs, out output);

                        if (retCode != 0)
                            _log.Error("Failed to restart the Cisco Service, please restart it manually before proceeding with the connection.");
                        else
                            _log.Info("Successfully restarted the Cisco Service");
                    }
                }


                // Rechecked so that an AnyConnect upgrade done after init stops forcing the UI
                // path.
                if (needVpnProductUpgrade)
                {
                    this.needVpnProductUpgrade = this.IsCiscoVersionNeedUpgrade();

                }

                _log.Info("AnyConnect 2.3 detected = {0}", this.needVpnProductUpgrade.ToString());

                if (this.needVpnProductUpgrade)
                {
                    needToEnableUI = true;
                }

                if (authByCert)
                {
                    _log.Info("Authentication by Certificate, hence launching the VPN UI");
                    needToEnableUI = true;
                }
                else if ((string.IsNullOrEmpty(this.Username)) || (string.IsNullOrEmpty(this.Password) && string.IsNullOrEmpty(this.CurrentPasscode)))                    
                {
                    _log.Info("Username/Password is empty, hence launching the VPN UI.");
                    needToEnableUI = true;
                }

                // Background connect path: tunnel check, switch to full mode, then a worker
                // thread; the else branch only launches vpnui.exe.
                if (!needToEnableUI)
                {
                    //Execute the 1-Click version of connect
                    //Lets check the state of the connection.
                    if(AnyConnectAPIWrapper.m_VpnTunnelStatus == "Connected")
                    {
                        _log.Info("VPN is already in Connected state, do nothing ");
                        return true;
                    }
                    _log.Info("Executing 1.0-click connect.");

                   
                    bool switchedToFull = VpnApi.HasFullCapabilities;
                    //get into full mode to support Jade based authentication
                    if (!VpnApi.HasFullCapabilities)
                    {
                        _log.Info("Switching to full mode");
                        switchedToFull = SwitchApiUsageMode(true);
                    }

                    // switchedToFull starts true when the API already has full capabilities,
                    // so that case goes on to connect without a switch.
                    if (!switchedToFull)
                    {
                        _log.Info("Failed to switch to full mode");
                        try
                        {
                            //Notifiy sydeTix that connection failed due to an Auth exception so that it does not happen over and over again
                            _vpnConnStatusCallback.Invoke("", MessageType.MsgType_Error, false);
                        }
                        catch (Exception e)
                        {
                            _log.Error("Exception while invoking connection status callback, Exception: {0}, {1}", e.Message, e.InnerException);
                        }
                        // When the switch fails in CBL mode, nothing is launched and the method
                        // still returns true.
                        if (!_cblMode)
                        {
                            //Fallback to diminshed mode since unable to switch to full.                            
                            _log.Info("Not CBL mode, just launching Cisco UI app");
                            LaunchCiscoApp(fullBinaryName);
                        }
                    }

                    // Double-check Cisco status to catch cases where a VPN connection is in progress.
                    // If connected, switch back to diminished mode and exit.
                    else
                    {
                        if (AnyConnectAPIWrapper.m_VpnTunnelStatus == "Connected")
                        {
                            _log.Info("Detected that AnyConnect Client has already established the tunnel, switching back to diminished mode");
                            SwitchApiUsageMode(false);
                            return true;
                        }

                        else
                             {


                            _log.Info("WrapperImpl:: launching thread to connect asynchronously");
                            //Send the vpn conenct request in a separate thread to avoid blocking the CBL
                            bool needToDisableOGS = true;
                            // Automatic server selection is left alone when no host was given,
                            // because the default host is used, or when the registry asks for
                            // optimal gateway selection; otherwise it is turned off before
                            // connecting to the given host.
                            if (string.IsNullOrEmpty(host))
                            {
                                _log.Info("Using DefaultHostName for connect ");
                                needToDisableOGS = false;
                            }
                            else if (IsOGSRegistryKeySet())
                            {
                                _log.Info("Optimal Gateway selection is preferred thru registry, hence not disabling OGS");
                                needToDisableOGS = false;
                            }

                            Dictionary<string, string> connParams = new Dictionary<string, string>();
                            // An empty host falls back to the API's default host name read at
                            // init.
                            connParams.Add("Host", string.IsNullOrEmpty(host) ? this.DefaultHostName : host);
                            connParams.Add("GuiVisible", bIsVisible.ToString());
                            connParams.Add("AuthByCert", authByCert.ToString());

                            // A current passcode alone marks hard-token login; a current and a
                            // next passcode together mark soft-token login. No passcode adds
                            // neither key, and PerformAsyncAction only checks whether these keys
                            // are present.
                            if (!string.IsNullOrEmpty(CurrentPasscode) && string.IsNullOrEmpty(this.NextPasscode))
                            {
                                connParams.Add("AuthByHardToken", bool.TrueString);
                            }
                            else if (!string.IsNullOrEmpty(CurrentPasscode) && !string.IsNullOrEmpty(this.NextPasscode))
                            {
                                connParams.Add("AuthBySoftToken", bool.TrueString);
                            }

                            this._nativeUIVisible = bIsVisible;

                            // Turning the preference off also arms
                            // _enableAutomaticSrvSelectionOnDisconnect, so it is turned back on
                            // when the tunnel later disconnects.
                            if (needToDisableOGS)
                            {
                                SetUserPreference(VpnApiLib.PreferenceId.AUTOMATIC_SERVER_SELECTION, "false");
                            }

                            //It is critical to pass a copy of the VpnApi object to the thread. Once the wrapper itself 
                            //is released we need not expect to have a reference to the object.
                            _workerThread = ManagedThread.CreateThread("Cisco.ConnectVPN", new ParameterizedThreadStart(param =>
                            {
                                object[] threadArgs = (object[])param;
                                PerformAsyncAction(threadArgs[0] as Dictionary<string, string>, threadArgs[1] as VpnApiClass);
                            }));
                            // The argument order, dictionary first and API second, must match the
                            // casts in the thread body.
                            _workerThread.Start(new object[] { connParams, this.VpnApi });
                        }
                    }

                    this._log.Info("ConnectVPN():: **** end *****.");
                    return true;
                }
                else
                {
                    //Execute the 1.5-Click version of connect                         
                    _log.Info("Executing 1.5-click connect.");
                    LaunchCiscoApp(fullBinaryName);
                    this._log.Info("ConnectVPN():: **** end *****.");
                    return true;
                }
            }
            catch(Exception e)
            {
                // Any failure, even one before the switch to full mode, ends with an attempt to
                // return to diminished mode.
                string message = e.Message;
                _log.Info("Exception - {0}", message);
                _log.Info("Switching to diminished mode");
                SwitchApiUsageMode(false);
                return false;
            }
        }



        /// <summary>
        /// Wrapper function for VpnApi.DisconnectVpn.
        /// </summary>
        public bool DisconnectVPN()
        {
            if (this.VpnApi == null)
            {
                _log.Info("VpnApi is null");
                return false;
            }

            _log.Info("WrapperImpl:: launching thread to disconnect asynchronously");
            //Send the vpn disconnect request in a separate thread to avoid blocking the CBL
            _workerThread = ManagedThread.CreateThread("DisconnectVPN", new ParameterizedThreadStart(param =>
            {
                object[] threadArgs = (object[])param;
                PerformAsyncAction(threadArgs[0] as Dictionary<string, string>, threadArgs[1] as VpnApiClass);
            }));
            // Null parameters make PerformAsyncAction take the disconnect branch when the tunnel
            // is connected; if it is not connected, the null host makes that method log and return
            // without doing anything.
            _workerThread.Start(new object[] { null, this.VpnApi });
            _log.Info("WrapperImpl:: launched thread, returning.");
            return true;
        }

        /// <summary>
        /// Runs on a worker thread. The shared tunnel status picks the action: when it is
        /// "Connected" it disconnects, whatever parameters were passed; otherwise it connects to
        /// the Host entry, waits, and then decides whether to show the vpnui window or just return
        /// to diminished mode.
        /// </summary>
        private void PerformAsyncAction(Dictionary<string, string> connParams, VpnApiClass vpnApiRef)
        {
            if (vpnApiRef == null)
            {
                return;
            }

            string strHost = null;
            string strGuiVisible = null;
            string strAuthByCert = null;
            string strAuthBySoftToken = null;
            string strAuthByHardToken = null;

            // Keys missing from the dictionary leave their strings null, which each check below
            // treats as not requested.
            if (connParams != null && connParams.Count > 0)
            {
                connParams.TryGetValue("Host", out strHost);
                connParams.TryGetValue("GuiVisible", out strGuiVisible);
                connParams.TryGetValue("AuthByCert", out strAuthByCert);
                connParams.TryGetValue("AuthBySoftToken", out strAuthBySoftToken);
                connParams.TryGetValue("AuthByHardToken", out strAuthByHardToken);
            }

            try
            {
                if (AnyConnectAPIWrapper.m_VpnTunnelStatus == "Connected")
                {
                    _log.Info("Calling VpnApi.DisconnectVpn()");
                    // The disconnect uses the API reference passed to the thread, while the mode
                    // switch below works on the current VpnApi field.
                    vpnApiRef.DisconnectVpn();
                    if (vpnApiRef.HasFullCapabilities)
                    {
                        _log.Info("Switching to diminished mode");
                        SwitchApiUsageMode(false);
                    }

                    string fullBinaryName = GetCiscoBinaryPath();
                    if (File.Exists(fullBinaryName))
                    {
                        ShutdownCiscoApp();
                        _log.Info("Terminated Cisco application");
                    }
                }

                else if (AnyConnectAPIWrapper.m_VpnTunnelStatus != "Connected")
                {
                    if (string.IsNullOrEmpty(strHost))
                    {
                        _log.Info("Host name is null or empty");
                        return;
                    }

                    _log.Info("Calling VpnApi.ConnectVpn({0})", strHost);
                    vpnApiRef.ConnectVpn(strHost);
                    // Blocks for up to 60 one-second waits, or less if connCancelledEvent is set;
                    // the result is not used, and the tunnel status read next decides the outcome.
                    WaitForConnectionCompletion(60000); //60 secs
                    bool isUserConnected = false;
                    if (AnyConnectAPIWrapper.m_VpnTunnelStatus == "Connected")
                    {
                        isUserConnected = true;
                    }

                    //Check connection status, if connecting with certificates failed, the UI needs to be re-launched to allow user to supply credentials
                    if (!string.IsNullOrEmpty(strAuthByCert) && strAuthByCert.Trim().Equals("true", StringComparison.CurrentCultureIgnoreCase) 
                        && !isUserConnected && !_cblMode)
                    {
                        _log.Info("Connect attempt with authentication by certificate failed, switching to diminished mode and launching Cisco UI");
                        this.LaunchCiscoAppDiminishedMode();
                    }                                    
                    else if (!string.IsNullOrEmpty(strGuiVisible) && strGuiVisible.Equals("true", StringComparison.CurrentCultureIgnoreCase) && 
                        isUserConnected == true && !_cblMode)
                    {
                        _log.Info("GUI is configured to be visible, switching to diminished mode and launching Cisco UI.");
                        this._nativeUIVisible = false;
                        this.LaunchCiscoAppDiminishedMode();
                    }
                    else
                    {
                        //If Authentication by Tokens fails, then the UI needs to be brought up.  Allow another login retry via the Cisco UI.
                        if (!string.IsNullOrEmpty(strAuthBySoftToken) || !string.IsNullOrEmpty(strAuthByHardToken))
                        {
                            if (!isUserConnected && !this._cblMode)
                            {
                                _log.Info("Launching the Cisco AnyConnect UI since authentication with Tokens might have failed");

                                this.LaunchCiscoAppDiminishedMode();
                            }
                            else
                                this.SwitchApiUsageMode(false);
                        }

                        else
                            this.SwitchApiUsageMode(false);
                    }

                    // CBL mode lasts for a single connect attempt and is cleared once the result
                    // has been handled.
                    if (this._cblMode)
                        this._cblMode = false;
                }
            }
            catch (COMException ce)
            {
                string errMsg = ce.Message;
                _log.Info("COM exception - {0}", errMsg);
                _log.Info("Switching to diminished mode");

                //Bring the Cisco AnyConnect UI if the Tunnel Status is NOT connected and throw error.
                if (AnyConnectAPIWrapper.m_VpnTunnelStatus != "Connected" && !this._cblMode ) {
                    this.LaunchCiscoAppDiminishedMode();
                }

                else
                    this.SwitchApiUsageMode(false);
            }
            catch (Exception exc)
            {
                string message = exc.Message;
                _log.Info("Exception - {0}", message);
                _log.Info("Switching to diminished mode");

                //Bring the Cisco AnyConnect UI if the Tunnel Status is NOT connected and throw error.
                if (AnyConnectAPIWrapper.m_VpnTunnelStatus != "Connected" && !this._cblMode)
                {
                    this.LaunchCiscoAppDiminishedMode();
                }

                else
                    this.SwitchApiUsageMode(false);
            }
        }


        /// <summary>
        /// Wrapper function for VpnApi.HostNames.
        /// </summary>
        public void GetHostEntries(System.Text.StringBuilder szBuffer)
        {
            IStringCollection hostNames = VpnApi.HostNames;
            // The COM collection is indexed from 1, so the loop runs from 1 through Count.
            for (int i = 1; i <= hostNames.Count; i++)
            {
                szBuffer.Append(hostNames[i]);
                szBuffer.Append('\n');
            }
            if(hostNames.Count <=0 && !string.IsNullOrEmpty(DefaultHostName))
            {
                szBuffer.Append(DefaultHostName);
            }
        }
        #endregion

        #region EventHandler.

        /// <summary>
        /// Event Handler VpnApi.VpnUserPromptEvent.
        /// Event to be raised when message has to be sent to Client. See ConnectPromptInfo.
        /// </summary>
        private void VpnUserPromptNotificationEventHandler(VpnApiLib.IConnectPromptInfo connectPromptInfo)
        {
            _log.Info("Got info prompt: HasAuthenticationError - {0}, ConnectPromptType - {1}, CountPromptEntry - {2}, HasEnrollmentCA - {3}, Message - {4}",
                                connectPromptInfo.HasAuthenticationError,
                                connectPromptInfo.ConnectPromptType,
                                connectPromptInfo.CountPromptEntry,
                                connectPromptInfo.HasEnrollmentCA,
                                connectPromptInfo.Message);

            if ((connectPromptInfo.ConnectPromptType == VpnApiLib.ConnectPromptType.CONNECT_PROMPT_TYPE_PROXY)  ||
                (connectPromptInfo.ConnectPromptType == VpnApiLib.ConnectPromptType.CONNECT_PROMPT_TYPE_STATUS))
            {
                _log.Info("PromptInfo type is for status or proxy, event is ignored");
                return;
            }

            if (_authByCert)
            {
                _log.Info(" Got unknown error while authenticating by certificate");
                return;
            }

            if (connectPromptInfo.HasAuthenticationError)
            {
                // Makes the next ConnectVPN restart the vpnagent service before it connects.
                _authFailure = true;
                this._log.Info("VpnUserPromptNotificationEventHandler:: Authentication ERROR!");

                try
                {
                    this._vpnConnStatusCallback.Invoke( connectPromptInfo.Message, VpnApiLib.MessageType.MsgType_Error, true );
                }
                catch (Exception e)
                {
                    _log.Error("Exception while invoking connection status callback, Exception: {0}, {1}", e.Message, e.InnerException);
                }
                return;
            }

            if (!string.IsNullOrEmpty(this.AuthGroupName))
            {
                // The configured group overrides the tunnel group the prompt offers; with no
                // group, the prompt's own value is left in place.
                connectPromptInfo.TunnelGroup = this.AuthGroupName;
                _log.Info("Configured AuthGroupName is - {0}", this.AuthGroupName);
            }
            else
            {
                _log.Info("No configured AuthGroupName");
            }

            //Authentication happened before the CBL sent the credentials
            //Handle the prompt cases automatically.
            bool authWithCS = false;
            // Prompt entries are indexed from 1; only input and password entries are filled, and
            // the others are only logged.
            for (int i = 1; i <= connectPromptInfo.CountPromptEntry; i++)
            {
                VpnApiLib.IPromptEntry promptEntry = (VpnApiLib.IPromptEntry)connectPromptInfo.PromptEntries[i];
                switch (promptEntry.PromptType)
                {
                    case VpnApiLib.PromptType.Prompt_Banner:
                        this._log.Info("Got PromptType.Prompt_Banner event");
                        break;

                    case VpnApiLib.PromptType.Prompt_Hidden:
                        this._log.Info("Got PromptType.Prompt_Hidden event");
                        break;

                    case VpnApiLib.PromptType.Prompt_Header:
                        this._log.Info("Got PromptType.Prompt_Header event");
                        break;

                    case VpnApiLib.PromptType.Prompt_CheckBox:
                        this._log.Info("Got PromptType.Prompt_CheckBox event");
                        break;

                    case VpnApiLib.PromptType.Prompt_Combo:
                        this._log.Info("Got PromptType.Prompt_Combo event");
                        break;

                    case VpnApiLib.PromptType.Prompt_Input:
                        this._log.Info("Got PromptType.Prompt_Input event");
                        // An empty but non-null username is still written into the field.
                        if (this.Username != null)
                        {
                            promptEntry.Value = this.Username;
                        }
                        break;

                    case VpnApiLib.PromptType.Prompt_Password:
                        this._log.Info("Got PromptType.Prompt_Password event");

                        // A non-empty password takes priority over passcodes. Each
                        // passcode is cleared once it is used, and authWithCS stops a second
                        // password field in the same prompt from receiving the next passcode. The
                        // next passcode is sent only after the current one has been used up in an
                        // earlier prompt.
                        if (!string.IsNullOrEmpty(Password))
                        {
                            promptEntry.Value = Password;
                        }
                        else if (!string.IsNullOrEmpty(this.CurrentPasscode) && !authWithCS)
                        {
                            promptEntry.Value = this.CurrentPasscode;
                            this._log.Info("Set the CurrentPasscode value successfully");
                            this.CurrentPasscode = string.Empty;
                            authWithCS = true;
                        }
                        else if (!string.IsNullOrEmpty(this.NextPasscode) && string.IsNullOrEmpty(this.CurrentPasscode) && !authWithCS)
                        {
                            promptEntry.Value = this.NextPasscode;
                            this._log.Info("Set the NextPasscode value successfully");
                            this.NextPasscode = string.Empty;
                        }
                        break;
                }

            }

            this._log.Info("VpnUserPromptNotificationEventHandler:: submitted user credentials");
            // Submitted after every entry has been visited, even when no field received a value.
            VpnApi.UserSubmit();
        }

        /// <summary>
        /// Event Handler VpnApi.ExitNotificationEvent.
        /// Notifies of exit of a client. See ExitCode.
        /// </summary>
        private void VpnExitNotificationEventHandler(string strExitMessage, int exitCode)
        {
            try
            {
                this._vpnExitCallback.Invoke();
            }
            catch (Exception e)
            {
                _log.Error("Exception while invoking exit callback, Exception: {0}, {1}", e.Message, e.InnerException);
            }
        }

        /// <summary>
        /// Event Handler VpnApi.StateNotificationEvent.
        /// Notification out when state changes. See VPNSTATE.
        /// </summary>
        private void VpnStateNotificationEventHandler(
            [In] VpnApiLib.VPNState eState,
            [In, MarshalAs(UnmanagedType.BStr)] string stateString)
        {
            // This restore runs only when SetUserPreference turned automatic server selection off
            // earlier; setting it back to "true" clears the flag, so the restore happens once per
            // disable.
            if (eState == VpnApiLib.VPNState.DISCONNECTED
                && this._enableAutomaticSrvSelectionOnDisconnect)
            {
                this.SetUserPreference(VpnApiLib.PreferenceId.AUTOMATIC_SERVER_SELECTION, "true");
            }
            try
            {
                this._vpnStateCallback.Invoke( eState, stateString );
            }
            catch (Exception e)
            {
                _log.Error("Exception while invoking State callback, Exception: {0}, {1}", e.Message, e.InnerException);
            }
        }

        /// <summary>
        /// Event Handler VpnApi.NoticeNotificationEvent.
        /// A notice has arrived for the client. See messageType.
        /// </summary>
        private void VpnNoticeNotificationEventHandler(
            [In, MarshalAs(UnmanagedType.BStr)] string noticeString,
            [In] VpnApiLib.MessageType eMessageType)
        {
            if((eMessageType == VpnApiLib.MessageType.MsgType_Error) &&
                (this.VpnApi.HasFullCapabilities == true) )
                
            {
                _log.Info("Got MsgType_Error while attached in full mode, noticeString - {0}", noticeString);
            }

            if (_authByCert && (eMessageType == VpnApiLib.MessageType.MsgType_Error))
            {
                _log.Info("MsgType_Error for connection with certificate auth");
                return;
            }

            this._log.Info("Invoking connection status callback...");
            try
            {
                this._vpnConnStatusCallback.Invoke(noticeString, eMessageType, false );
            }
            catch (Exception e)
            {
                _log.Error("Exception while invoking connection status callback, Exception: {0}, {1}", e.Message, e.InnerException);
            }
        }

        /// <summary>
        /// Event Handler VpnApi.BannerNotificationEvent.
        ///  Notifies of a change in VPN VPNState requiring user banner acceptance.
        /// </summary>
        private void VpnBannerNotificationEventHandler(
            [In, MarshalAs(UnmanagedType.BStr)] string strBannerMessage)
        {
            // Every banner is accepted without showing it to the user.
            VpnApi.BannerResponse = true; // Notify VPN that banner was accepted.
            _log.Info("Got banner notification, accepted banner");
        }

        #endregion


        #region AvailableEvent Handler for .NET > 3.5
        /// <summary>
        /// Runs the API's queued-event processing when the API signals that events are ready; COM
        /// and other exceptions are logged and not rethrown.
        /// </summary>
        private void VpnAvailableEventNotificationHandler()
        {
            try
            {
                VpnApi.ProcessEvents();
            }
            catch (COMException ce)
            {
                this._log.Error("Com Exception: Failure to process events queued in VPN API Engine, error = {0} Inner Exception: {1}",
                    ce.Message, ce.InnerException);
            }
            catch (Exception e)
            {
                this._log.Error("Exception: Failure to process events queued in VPN API Engine, error = {0} Inner Exception: {1}",
                    e.Message, e.InnerException);
            }
        }


        #endregion


        #region Helpers
        /// <summary>
        /// Note: the supporting methods here are written specific to Cisco 3.1 release only.
        /// </summary>

        private bool SwitchApiUsageMode(bool switchToFull)
        {
            try
            {
                if (this.needVpnProductUpgrade)
                {
                    _log.Info("AnyConnect 2.3 version - not switching");
                    return true;
                }

                // The check is the current mode compared with the requested one: full requested
                // with full present, or diminished requested with full absent.
                if ((switchToFull && VpnApi.HasFullCapabilities) || (switchToFull != true && VpnApi.HasFullCapabilities != true))
                {
                    _log.Info("The required mode and the current mode are the same - not switching");
                    return true;
                }

                // After this, VpnApi is null, so the attach call below decides whether the wrapper
                // has a usable API again.
                if(!UnregisterAndDetachApi())
                {
                    _log.Info("Failed to unregister and detach from the current mode - not switching");
                    return false;
                }

                if (switchToFull)
                {
                    return RegisterApiAndAttachFull();
                }
                else
                {
                    return RegisterApiAndAttachDiminished();
                }
            }
            catch (COMException ce)
            {
                this._log.Error("SwitchApiUsageMode COM exception: {0}", ce.Message);
            }
            catch (Exception e)
            {
                this._log.Error("SwitchApiUsageMode exception: {0}", e.Message);
            }

            return false;
        }

        private bool UnregisterAndDetachApi()
        {
            try
            {
                if (VpnApi != null)
                {
                    // Every detach, and so every mode switch and OnDLLExit, waits two seconds
                    // first.
                    Thread.Sleep(2000);
                    VpnApi.Detach();
                    // The COM reference is released and the field is cleared, so a second call
                    // sees null and returns true without detaching again.
                    Marshal.ReleaseComObject(VpnApi);
                    VpnApi = null;
                    _log.Info("Detached COM");
                }
                return true;
            }
            catch (COMException ce)
            {
                string errMsg = ce.Message;
                _log.Info("COM exception - {0}", errMsg);
                return false;
            }
            catch (Exception exc)
            {
                string message = exc.Message;
                _log.Info("Exception - {0}", message);
                return false;
            }
        }

        /// <summary>
        /// Switches to diminished mode first, ignoring the result, and then starts vpnui.exe if it
        /// is found.
        /// </summary>
        public void LaunchCiscoAppDiminishedMode()
        {
            this.SwitchApiUsageMode(false);
            string fullBinaryName = GetCiscoBinaryPath();
            LaunchCiscoApp(fullBinaryName);
        }

        /// <summary>
        /// Looks under the pre-3.0 registry key first and falls back to the 3.x key; an empty
        /// string means neither key gave an install path.
        /// </summary>
        private string GetCiscoBinaryPath()
        {
            string fullBinaryName = this.GetBinaryPathBeforeVer3();
            if (fullBinaryName == string.Empty)
            {
                fullBinaryName = this.GetBinaryPathForVer3();
            }

            return fullBinaryName;
        }

        private string GetBinaryPathBeforeVer3()
        {
            string fullBinaryName = string.Empty;
            try
            {
                RegistryKey localMachineRoot = Registry.LocalMachine;
                RegistryKey hasOpened = localMachineRoot.OpenSubKey(@"SOFTWARE\\Cisco\\Cisco AnyConnect VPN Client");

                if (hasOpened != null)
                {
                    // The install path is expected to end with a separator, since vpnui.exe is
                    // appended without adding one.
                    object regValue = hasOpened.GetValue("InstallPathWithSlash");
                    hasOpened.Close();

                    if (regValue != null)
                    {
                        fullBinaryName = (string)regValue;
                        fullBinaryName += "vpnui.exe";
                        _log.Info("GetCiscoBinaryPath():: path - {0}", fullBinaryName);
                    }
                }
                else
                {
                    //Log - Registry key is not found.
                    _log.Info("GetCiscoBinaryPath():: Cisco registry key for versions older than 3.0 is not found.");
                }

                // Any registry error, including a value that is not a string, gives an empty
                // string so the caller tries the next key.
                return fullBinaryName;
            }
            catch (Exception e)
            {
                _log.Info("Exception - {0}", e.Message);
                return string.Empty;
            }
        }

        private string GetBinaryPathForVer3()
        {
            string fullBinaryName = string.Empty;
            try
            {
                RegistryKey localMachineRoot = Registry.LocalMachine;
                // Same lookup as GetBinaryPathBeforeVer3, but under the Secure Mobility Client
                // key.
                RegistryKey hasOpened = localMachineRoot.OpenSubKey(@"SOFTWARE\\Cisco\\Cisco AnyConnect Secure Mobility Client");

                if (hasOpened != null)
                {
                    object regValue = hasOpened.GetValue("InstallPathWithSlash");
                    hasOpened.Close();

                    if (regValue != null)
                    {
                        fullBinaryName = (string)regValue;
                        fullBinaryName += "vpnui.exe";
                        _log.Info("GetCiscoBinaryPath():: path - {0}", fullBinaryName);
                    }
                }
                else
                {
                    //Log - Registry key is not found.
                    _log.Info("GetCiscoBinaryPath():: Cisco registry key for version 3.0 is not found.");
                }

                return fullBinaryName;
            }
            catch (Exception e)
            {
                _log.Info("Exception - {0}", e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns true when no vpnui process was running or all had exited within the wait; an
        /// exception from Kill is not caught here and reaches the caller's handler.
        /// </summary>
        private bool ShutdownCiscoApp()
        {

            bool processEnded = false;

            // Every matching process is killed. The wait loop gives up after 40 rounds of 250 ms
            // and returns false if a vpnui process is still there.
            Process[] arrProc = Process.GetProcessesByName("vpnui");

            if (arrProc.Length > 0)
            {
                this._log.Info("Need to shutdown Cisco UI app");
                foreach (Process proc in arrProc)
                    proc.Kill();

                int waits = 0;
                // The post-increment tests the count before adding to it, giving at most 40 sleeps
                // of 250 ms, which is 10 seconds.
                while (!processEnded && waits++ < 40)
                {
                    Thread.Sleep(250);
                    arrProc = Process.GetProcessesByName("vpnui");

                    if (arrProc.Length == 0)
                    {
                        processEnded = true;
                    }
                }
            }
            else
            {
                processEnded = true;
            }

            return processEnded;
        }

        /// <summary>
        /// An empty or missing path does nothing. After starting the program it looks for the
        /// window and brings it to the front; if no window is found, it only logs that.
        /// </summary>
        private void LaunchCiscoApp(string fullBinaryName)
        {
            if (File.Exists(fullBinaryName))
            {
                IntPtr ciscoWindowHandle = IntPtr.Zero;

                Process proc = Process.Start(fullBinaryName);
                if (proc != null)
                {


                    EnableWindowTop ewt = new EnableWindowTop();
                    ciscoWindowHandle = ewt.FindWindowHandle(proc);

                    if (ciscoWindowHandle != IntPtr.Zero)
                    {
                        ewt.BringWindowTop(ciscoWindowHandle);
                        return;
                    }
                    else
                    {
                        _log.Info("CiscoAnyConnect Handle is null");
                    }
                }
            }
        }

        /// <summary>
        /// Reads the file version of vpnui.exe. Example: 2.3 gives true, while 2.4 and any 3.x give
        /// false. No install path found also gives false.
        /// </summary>
        private bool IsCiscoVersionNeedUpgrade()
        {
            string fullBinaryName = this.GetCiscoBinaryPath();            

            if (fullBinaryName == string.Empty)
            {
                return false;
            }

            FileVersionInfo info = FileVersionInfo.GetVersionInfo(fullBinaryName);
            if (info.FileMajorPart == 2 && info.FileMinorPart < 4)
            {
                //Cisco version 2.3 or lower which needs to be upgraded.
                return true;
            }

            return false;
        }


        /// <summary>
        /// True only when vpnui.exe has major version 3; no install path found gives false.
        /// </summary>
        private bool IsCiscoVersion3x()
        {
            bool isVersion3x = false;
            string fullBinaryName = GetCiscoBinaryPath();
            if (fullBinaryName == string.Empty)
            {
                return false;
            }

            FileVersionInfo info = FileVersionInfo.GetVersionInfo(fullBinaryName);
            if (info.FileMajorPart == 3)
            {
                //version 3.x                
                isVersion3x = true;
            }

            return isVersion3x;
        }

        /// <summary>
        /// Looks for the preference with the given id and, if its value differs, sets it, saves the
        /// preferences and stops. A matching value, or no such preference, changes nothing.
        /// </summary>
        private void SetUserPreference(VpnApiLib.PreferenceId id, string value)
        {
            VpnApiLib.IPreferenceInfo iPreferenceInfo = this.VpnApi.Preferences;
            if (iPreferenceInfo != null)
            {
                // if found, set them to the value we want
                uint countPreferences = iPreferenceInfo.CountPreferences;
                if (countPreferences > 0)
                {
                    IEnumerator iEnum = iPreferenceInfo.Preferences.GetEnumerator();
                    VpnApiLib.IPreference pref = null;
                    while (iEnum.MoveNext())
                    {
                        pref = iEnum.Current as VpnApiLib.IPreference;
                        if (pref != null)
                        {
                            // The else branch below also logs for every preference whose id does
                            // not match, so the same "not needed" line can appear many times.
                            if (pref.PreferenceId == id && !pref.PreferenceValue.Equals(value))
                            {
                                //If this a disconnect preference id is being set to true(enabled), we need to restore it to the disabled state
                                //when the Cisco gets to Idle state.

                                if (id == VpnApiLib.PreferenceId.AUTOMATIC_SERVER_SELECTION)
                                {
                                    // Disabling arms the restore on disconnect, and enabling
                                    // disarms it. Example: current "true" set to "false" sets the
                                    // flag; the later DISCONNECTED state sets "true" and clears
                                    // it.
                                    if (value.Trim().Equals("false", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        this._enableAutomaticSrvSelectionOnDisconnect = true;
                                    }
                                    else
                                    {
                                        this._enableAutomaticSrvSelectionOnDisconnect = false;
                                    }
                                }

                                pref.PreferenceValue = value;
                                this.VpnApi.SavePreferences();
                                this._log.Info("Preference {0} is set to value {1}", ((VpnApiLib.PreferenceId)id).ToString(), value);
                                return;
                            }
                            else
                            {
                                this._log.Info("Not needed to change preference {0} value", ((VpnApiLib.PreferenceId)id).ToString());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One-element array for WaitHandle.WaitAny; the event is public, so other code can set it
        /// to cut WaitForConnectionCompletion short.
        /// </summary>
        private WaitHandle[] connCancelledHandles = new WaitHandle[1];
        public AutoResetEvent connCancelledEvent = new AutoResetEvent(false);

        /// <summary>
        /// Counts one-second waits until the total reaches waitTimeout. Example: 60000 allows 60
        /// waits. Returns false on timeout and true when the cancel event ends the wait early.
        /// </summary>
        private bool WaitForConnectionCompletion(int waitTimeout)
        {
            int waitInterval = 1000;
            int totalWaitTime = 0;
            this.connCancelledHandles[0] = this.connCancelledEvent;
            // Clears any earlier signal so a cancel from a previous attempt does not end this wait
            // at once.
            this.connCancelledEvent.Reset();

            while (totalWaitTime * waitInterval < waitTimeout)
            {
                //Wait for 1 sec at a time.
                int retIndex = WaitHandle.WaitAny(this.connCancelledHandles, waitInterval);

                //Exit if kill-connection request is received.
                if (retIndex == 0)
                {
                    _log.Info("WaitForConnectionCompletion exiting - Connection Cancel event set");
                    break;
                }

                totalWaitTime++;
            }

            if (totalWaitTime * waitInterval >= waitTimeout)
            {
                _log.Info("WaitForConnectionCompletion: Timed out");
                return false;
            }

            return true;
        }
        #endregion
        /// <summary>
        /// Reads AnyConnectOptimalGatewaySeln under the mobility client key. Only a
        /// case-insensitive "true" gives true; a missing key, a missing value or any exception,
        /// including a non-string value, gives false.
        /// </summary>
        private bool IsOGSRegistryKeySet()
        {
            bool retVal = false;

            try
            {
                RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath, false);
                
                if (localMachineKey != null)
                {
                    string keyValue = (string)localMachineKey.GetValue("AnyConnectOptimalGatewaySeln", string.Empty);
                    if (!string.IsNullOrEmpty(keyValue) && keyValue.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                    {
                        retVal = true;
                        _log.Info("The registry entry for Optimal Gateway Selection is set to TRUE");
                    }
                    else
                    {
                        _log.Info("The registry entry for Optimal Gateway Selection is not found or its value is FALSE");
                    }
                }
                
            }
            catch
            {
                _log.Info("Exception while looking for registry entry to Optimal Gateway Selection");
            }

            return retVal;
        }
    }
}
