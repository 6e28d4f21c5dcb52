/*
 * Adds captive-portal authentication on top of the connection state machine. Once the link is up
 * it runs an AmIOn probe task and decides from the captured redirect response whether a portal is
 * present. It then picks an authentication method from the requested method or from the current
 * MatchingNetworks entry's DirAuthMethod, and starts an authenticator paired with a plugin.
 * Authenticators call back through the IAuthenticationProgress methods. Each start increments a
 * session id, so reports carrying an older id are logged and dropped. A failure advances
 * _matchingNetworkIndex and posts a failover event while entries remain; after that it requests a
 * new method or reports failure. Successful logon states go to LogonStateStore and are restored on
 * entering Connected if under 24 hours old.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

using sydeTix.AdapterCommon;
using sydeTix.AmIOn;
using sydeTix.BasicStructs;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.FHIS;
using sydeTix.GISTasks;
using sydeTix.Logger;
using sydeTix.Authentication;
using sydeTix.NetworkStructs;
using sydeTix.SensitiveDataStore;
using sydeTix.galroLor;
using Microsoft.Win32;

namespace sydeTix.ConnectionsManager {
    public abstract class AbstractAuthenticatedStateMachine : AbstractConnectionStateMachine, IAbstractAuthenticatedStateMachine, sydeTix.Authentication.IAuthenticationProgress {
        /// <summary>
        /// Millisecond timeouts passed to the authenticator's Close: 2000 ms when a logoff-and-exit
        /// request arrives (OnLogoffAndExitRequest) and 20000 ms on a normal disconnect
        /// (OnEnterDisconnecting).
        /// </summary>
        private const int SleepLogoffTimeout   = 2 * 1000;
        private const int NormalLogoffTimeout  = 20 * 1000;

        /// <summary>
        /// Selects what OnEnterAuthenticating runs; None there ends in Logic.Fail. It is set by
        /// OnEnterCheckingAmIOn, OnEnterLinkConnected, OnAutoAuthenticate and OnReAuthenticate.
        /// </summary>
        private enum AuthenticationAction {
            None,
            Authenticate,
            Reauthenticate
        }

        /// <summary>
        /// Candidate networks in the order they are tried. A connect request or a credentials event
        /// replaces the list, AddExternalAuthenticator appends to it, PrioritizeFHNetwork reorders
        /// it, and entering Disconnected sets it to null.
        /// </summary>
        protected List<AuthenticatedNetwork> MatchingNetworks;
        /// <summary>
        /// Position in MatchingNetworks of the entry being authenticated against.
        /// GetAuthenticatedNetwork returns null when this is out of range, which is how an
        /// exhausted list is detected; FindIndex in FailoverToBrowserLogin can set it to -1.
        /// </summary>
        private int _matchingNetworkIndex;
        /// <summary>
        /// Counts failures reported while a GIS or FH authenticator was active since the last
        /// connect request. A nonzero count at the end of the list leads to a new-method request
        /// instead of a failure report.
        /// </summary>
        private int _nonExternalAuthAttemptCount;
        /// <summary>
        /// Set by _NewAuthenticationRequiredEvent, cleared on each connect request, and carried
        /// into the LinkConnectedInfo that OnEnterLinkConnected reports.
        /// </summary>
        private bool _isNewAuthenticationRequired;

        protected sydeTix.Constants.AuthenticationMethod RequestedAuthMethod;

        public int ExternalAuthenticationTimeoutSec {
            get; set;
        }

        private IAuthenticatorPlugin                    _authenticatorPlugin;
        private sydeTix.Authentication.IAuthenticator   _authenticator;
        /// <summary>
        /// Incremented by StartAuthenticator before each authenticator is created. IsValidSession
        /// compares every plugin callback against it, so reports from a replaced authenticator are
        /// ignored.
        /// </summary>
        private uint                                    _authenticationSessionId;
        /// <summary>
        /// Points at this instance, set in the constructor, and handed to every authenticator as
        /// the target of its progress reports.
        /// </summary>
        private sydeTix.Authentication.IAuthenticationProgress _authenticationProgress; 

        /// <summary>
        /// True after a reported success or a restored logon state. OnEnterDisconnecting reads it
        /// to decide whether a logoff through CloseAuthenticator is needed.
        /// </summary>
        private volatile bool                           _authenticationSuccess;
        /// <summary>
        /// Set by CloseAuthenticator and cleared by Authenticate and KillAuthenticator.
        /// ReportClosed posts _AuthenticatorClosedEvent only while it is true.
        /// </summary>
        private volatile bool                           _isLoggingOff;

        protected sydeTix.Constants.AuthenticationMethod CurrentAuthMethod;
        /// <summary>
        /// ResponseHeader and ResponseData come from _QualifiedLinkedUpEvent. Any non-empty value
        /// makes IsRedirectionDetected true for non-walled-garden networks, and both are passed to
        /// authenticators as the initial redirect.
        /// </summary>
        protected string ResponseHeader;
        protected string ResponseData;
        protected string UserAgent = string.Empty;

        private AuthenticationAction                    _authenticationAction;
        private AmIOnTask                               _amIOnTask;
        /// <summary>
        /// Number of consecutive failed AmIOn probes in PeriodicCheckLoggedOff; reaching 2 reports
        /// the session as lost and resets it.
        /// </summary>
        private int                                     _consecutiveLoggedOffCount;
        private LogonStateStore                         _logonStateStore;

        /// <summary>
        /// _amIOnDuration and _amIOnFrequency go to the AmIOnTask. _performPeriodicCheck is cleared
        /// by IgnoreAmIOn and set again each time CheckingAmIOn is entered.
        /// </summary>
        protected int _amIOnDuration;
        protected int _amIOnFrequency;
        protected bool _performPeriodicCheck = true;

        /// <summary>
        /// Guards PeriodicCheckLoggedOff. That method uses TryEnter, so a call that overlaps a
        /// running one is skipped instead of waiting.
        /// </summary>
        private readonly object PERIODIC_LOGGED_OF_CHECK_SYNC = new object();

        public AbstractAuthenticatedStateMachine(string name, GenericAdapter adapter, IConnectionStateReporting connectionManager)
            : base(name, adapter, connectionManager) {

            // Default external-authentication timeout of 300 seconds, later passed to
            // ExternalAuthenticator.
            ExternalAuthenticationTimeoutSec = 300;
            _authenticationProgress = this;
            _logonStateStore = LogonStateStore.Instance;
        }

        #region State Machine Event Handlers

        /// <summary>
        /// Announces through the event dispatcher that an AmIOn check is about to start for this
        /// adapter, network name and media.
        /// </summary>
        protected virtual void OnEnterPreAmIOn() {
            var uniqueNetworkId = new UniqueNetworkId(_adapter.DeviceInfo.Id, _adapter.NetworkName, _adapter.DeviceInfo.Media);
            MobilityEngineEventDispatcher.DispatchEvent(new TriggerPreAmIOnEvent(uniqueNetworkId));
        }

        protected virtual void OnEnterCheckingAmIOn() {
            _performPeriodicCheck = true;
            // Walled-garden networks from the SYDETIX provider skip the AmIOn probe: the action is
            // set to Authenticate and an auto-authenticate event is posted without creating a
            // task.
            if (OpenMobileNetwork != null && OpenMobileNetwork.IsWalledGardenNetwork && OpenMobileNetwork.NetworkProvider == EnumProviderType.SYDETIX) {
                _authenticationAction = AuthenticationAction.Authenticate;
                PostEvent(new _AutoAuthenticateEvent());
                return;
            }

            NotifyConnectionManagerState(ConnectionState.CheckingAmIOn);

            ResetNetworkInterface(GetType().Name + ".OnEnterCheckingAmIOn");

            // Asserts that no probe task is left over; OnExitCheckingAmIOn stops it and sets it to
            // null.
            Logic.Assert(_amIOnTask == null, "Unexpected AmIOn Activity");

            AuthenticatedNetwork auth = GetAuthenticatedNetwork();
            OpenMobileNetwork network = (auth == null ? null : auth.OpenMobileNetwork);

            // The task probes the current matching network, or null when the index is out of
            // range, and reports its results back through PostEvent using the configured duration
            // and frequency.
            _amIOnTask = new AmIOnTask(
                network,
                _adapter.DeviceInfo.Media,
                NetworkInterface,
                _sim,
                this.PostEvent,
                _amIOnDuration,
                _amIOnFrequency);

            _amIOnTask.Start();
        }

        /// <summary>
        /// Stops and releases the probe task before AddExternalAuthenticator, so a new task can
        /// start the next time CheckingAmIOn is entered.
        /// </summary>
        protected virtual void OnExitCheckingAmIOn() {
            if (_amIOnTask != null) {
                _amIOnTask.Stop();
                _amIOnTask = null;
            }
            AddExternalAuthenticator();
        }
  
        /// <summary>
        /// Appends a browser-login fallback when redirection is detected and no entry has an empty
        /// DirAuthMethod. The fallback is a clone of the first entry with DirAuthMethod set to null
        /// and an empty credential dictionary, which makes Authenticate choose BrowserLogin.
        /// Example: [GI entry] becomes [GI entry, clone with null DirAuthMethod].
        /// </summary>
        private void AddExternalAuthenticator() {
            // GettingredirectionURI redirectionType is not in AmIOnResult.
            // So we'd like to confirm its existance here.
            if (MatchingNetworks != null && MatchingNetworks.Count > 0 && IsRedirectionDetected() && !ExternalAuthenticatorFound()) {
                _log.Info("Redirection detected and ExternalAuthenticator (BrowserLogin) not found.");
                var match = MatchingNetworks[0];
                var openMobNetwork = (OpenMobileNetwork)match.OpenMobileNetwork.Clone();
                openMobNetwork.DirAuthMethod = null;

                var emptyAuthInfo = new Dictionary<string, AuthenticationInfo>();
                var newAuthNw = new AuthenticatedNetwork(openMobNetwork, emptyAuthInfo);
                _log.Info("Adding BrowserLogin to existing MatchingNetworks");
                MatchingNetworks.Add(newAuthNw);
            }
        }

        private bool ExternalAuthenticatorFound() {
            // True when any entry has a null or empty DirAuthMethod; this is the same test
            // FailoverToBrowserLogin uses to find its target.
            return MatchingNetworks.Select(o => o.OpenMobileNetwork).Any(o => o != null && string.IsNullOrEmpty(o.DirAuthMethod));
        }


        protected override void OnEnterLinkConnected() {
            base.OnEnterLinkConnected();

            // The action is reset first, so only the hot-connect-with-redirection path below
            // leaves it at Authenticate.
            _authenticationAction = AuthenticationAction.None;
            var isRedirectionDetected = IsRedirectionDetected();
            var isHotConnect = _isHotConnect;

            var state = new LinkConnectedInfo(isRedirectionDetected, _isNewAuthenticationRequired);

            // Hot connect with redirection notifies LinkConnected and starts authentication
            // automatically. Hot connect without redirection reports an AmIOnFailure before
            // notifying. A connection that is not hot only notifies.
            if (isHotConnect) {
                if (isRedirectionDetected) {
                    // OK - We'll want to open App only when credentials are accepted
                    NotifyConnectionManagerState(ConnectionState.LinkConnected, state);
                    _authenticationAction = AuthenticationAction.Authenticate;
                    PostEvent(new _AutoAuthenticateEvent());

                } else {
                    var uniqueNetworkId = new UniqueNetworkId(AdapterID, NetworkName, MediaType);
                    _connectionStateReporting.ReportConnectionFailure(uniqueNetworkId, ConnectionFailure.AmIOnFailure, null);
                    NotifyConnectionManagerState(ConnectionState.LinkConnected, state, true);
                }
            } else {
                NotifyConnectionManagerState(ConnectionState.LinkConnected, state, true);
            }
        }

        protected void OnExitLinkConnected() {
        }

        /// <summary>
        /// Runs either a fresh authentication or a reauthentication with the current authenticator,
        /// depending on the action chosen before this state was entered.
        /// </summary>
        protected virtual void OnEnterAuthenticating() {
            NotifyConnectionManagerState(ConnectionState.Authenticating);

            switch (_authenticationAction) {
                case AuthenticationAction.Authenticate:
                    Authenticate();
                    break;
                case AuthenticationAction.Reauthenticate:
                    Reauthenticate();
                    break;
                default:
#pragma warning disable 162
#pragma warning disable 429
                    Logic.Fail("Unexpected AuthenticationAction={0}", _authenticationAction);
                    break;
#pragma warning restore 429
#pragma warning restore 162
            }
        }

        protected virtual void OnExitAuthenticating() {
        }

        /// <summary>
        /// Returns before the base handler when the network name is empty. Otherwise, if no
        /// authenticator is running, it restores a stored logon state for this network name that is
        /// under 24 hours old. Example: an entry 23.5 hours old is restored; one 25 hours old is
        /// left in the store and not used.
        /// </summary>
        override protected void OnEnterConnected() {
            if(string.IsNullOrEmpty(NetworkName)) {
                _log.Error("Network name is null or empty, ignoring...");
                return;
            }

            base.OnEnterConnected();

            if (_authenticator == null) {
                var logonStateDict = _logonStateStore.Retrieve();
                var networkName = NetworkName;

                LogonStateEntry logonState = null;
                if (logonStateDict.ContainsKey(networkName)) {
                    logonState = logonStateDict[networkName];
                    var ageInHours = (DateTime.Now - logonState.TimeStamp).TotalHours;
                    if (ageInHours < 24) {
                        RestoreAuthenticator(logonState);
                    }
                }
            }
        }

        /// <summary>
        /// Reports WaitingForCredentials only when CurrentState is Authenticating or
        /// WaitingForCredentials.
        /// </summary>
        protected virtual void OnEnterWaitingForCredentials() {
            if (IsAuthenticating()) {
                NotifyConnectionManagerState(ConnectionState.WaitingForCredentials);
            }
        }

        /// <summary>
        /// A logoff through the authenticator happens only when one exists and has succeeded. Every
        /// other case posts _LogoffNotApplicableEvent. The base handler runs after either path.
        /// </summary>
        override protected void OnEnterDisconnecting() {
            if (_authenticator == null) {
                PostEvent(new _LogoffNotApplicableEvent());
            } else if (_authenticationSuccess) {
                NotifyConnectionManagerState(ConnectionState.LoggingOff);
                CloseAuthenticator(NormalLogoffTimeout);
            } else {
                PostEvent(new _LogoffNotApplicableEvent());
            }
            base.OnEnterDisconnecting();
        }

        /// <summary>
        /// Kills any remaining authenticator and clears MatchingNetworks, so the next
        /// SetConnectingNetworkParams call, which fills the list only when it is null, installs a
        /// new one.
        /// </summary>
        override protected void OnEnterDisconnected() {
            if(_authenticator != null) {
                KillAuthenticator();
            }

            base.OnEnterDisconnected();

            MatchingNetworks = null;
        }

        /// <summary>
        /// Reports the network as an inherited connection through ReportIAmOn.
        /// </summary>
        protected bool OnIAmOn(_IAmOnEvent evt) {
            ReportIAmOn();
            return true;
        }
        
        protected bool OnProceedAmIOnEvent(_ProceedAmIOnEvent evt) {
            return true;
        }

        protected bool OnIgnoreAmIOn(_IgnoreAmIOnEvent evt) {
            return true;
        }

        /// <summary>
        /// Stores the redirect header, body and user agent that later feed IsRedirectionDetected
        /// and CreateAuthenticateArgs.
        /// </summary>
        protected bool OnQualifiedLinkedUp(_QualifiedLinkedUpEvent evt) {
            ResponseHeader = evt.ResponseHeader;
            ResponseData = evt.ResponseData;
            UserAgent = evt.UserAgent;
            return true;
        }

        /// <summary>
        /// Each periodic-check handler returns false for events addressed to another adapter,
        /// checked through IsMyEvent.
        /// </summary>
        protected virtual bool OnPeriodicCheckLoggedOff(_PeriodicCheckLoggedOffEvent evt) {
            if (!IsMyEvent(evt.AdapterGUID)) {
                return false;
            }
            return true;
        }

        protected virtual bool OnPeriodicCheckLoggedOn(_PeriodicCheckLoggedOnEvent evt) {
            if (!IsMyEvent(evt.AdapterGUID)) {
                return false;
            }
            return true;
        }

        protected virtual bool OnPeriodicCheckAmIOn(_PeriodicCheckAmIOnEvent evt) {
            if (!IsMyEvent(evt.AdapterGUID)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Marks success so a later disconnect logs off through the authenticator.
        /// </summary>
        protected virtual bool OnAuthenticationSuccess(_AuthenticationSuccessEvent evt) {
            _authenticationSuccess = true;
            return true;
        }

        protected virtual bool OnWrongCredentials(_WrongCredentialsEvent evt) {
            return true;
        }

        /// <summary>
        /// Reports failover with the entry at the already advanced index; nothing is reported when
        /// the list has run out.
        /// </summary>
        protected virtual bool OnAuthenticationFailover(_AuthenticationFailoverEvent evt) {
            var authNetwork = GetAuthenticatedNetwork();
            if(authNetwork != null) {
                _connectionStateReporting.ReportAuthenticationFailover(authNetwork, _authenticatorPlugin, evt.AuthFailureObject);
            }
            return true;
        }

        /// <summary>
        /// Clears the authenticator, then maps the failure code. AuthenticationFailure becomes
        /// WrongCredentials, ExternalAuthenticatorTimeout becomes ExternalAuthenticationTimeout,
        /// and any other code, including the default of an event posted without one, stays
        /// AuthenticationFailure.
        /// </summary>
        protected virtual bool OnAuthenticationFailure(_AuthenticationFailureEvent evt) {
            ResetAuthenticationState("OnAuthenticationFailure");

            ConnectionFailure connectionFailure = ConnectionFailure.AuthenticationFailure;
            switch(evt.FailureCode) {
                case ConnectionErrors.AuthenticationFailure:
                    connectionFailure = ConnectionFailure.WrongCredentials;
                    break;

                case ConnectionErrors.ExternalAuthenticatorTimeout:
                    connectionFailure = ConnectionFailure.ExternalAuthenticationTimeout;
                    break;

                default:
                break;
            }

            NotifyConnectionManagerFailure(connectionFailure, new SqmErrorInfo(evt.SqmErrorCode));
            return true;
        }

        protected virtual bool OnNewAuthenticationRequired(_NewAuthenticationRequiredEvent evt) {
            _isNewAuthenticationRequired = true;
            return true;
        }

        protected virtual bool OnAutoAuthenticate(_AutoAuthenticateEvent evt) {
            _authenticationAction = AuthenticationAction.Authenticate;
            return true;
        }

        protected virtual bool OnAuthenticationLogoffNotApplicable(_LogoffNotApplicableEvent evt) {
            return true;
        }

        protected virtual bool OnAuthenticatorClosed(_AuthenticatorClosedEvent evt) {
            return true;
        }

        /// <summary>
        /// Each connect request installs its own network list and restarts from the first entry
        /// with cleared failure counters before the base handler runs.
        /// </summary>
        protected override bool OnConnectRequest(_ConnectRequestEvent evt) {
            RequestedAuthMethod = evt.RequestedAuthMethod;
            MatchingNetworks = evt.MatchingNetworks;
            _matchingNetworkIndex = 0;
            _nonExternalAuthAttemptCount = 0;
            _isNewAuthenticationRequired = false;


            return base.OnConnectRequest(evt);
        }

        /// <summary>
        /// Moves every entry whose DirAuthMethod is exactly "FH" to the front. It acts only when
        /// some but not all entries match. Example: [A(GI), B(FH), C(GC)] becomes [B, A, C].
        /// Because the matches are collected into a HashSet, an entry listed twice is removed twice
        /// but inserted once.
        /// </summary>
        protected void PrioritizeFHNetwork()
        {
            if (MatchingNetworks != null && MatchingNetworks.Count > 0)
            {
                var iseleMatched =
                    new HashSet<AuthenticatedNetwork>(
                        MatchingNetworks.Where(o => o.OpenMobileNetwork != null && o.OpenMobileNetwork.DirAuthMethod == "FH"));

                if (iseleMatched.Count > 0 && iseleMatched.Count < MatchingNetworks.Count)
                {
                    MatchingNetworks.RemoveAll(iseleMatched.Contains);
                    MatchingNetworks.InsertRange(0, iseleMatched);
                }
            }
        }

        /// <summary>
        /// Takes the new network list but keeps the current index, then marks the next
        /// Authenticating entry as a reauthentication with the existing authenticator.
        /// </summary>
        protected virtual bool OnReAuthenticate(_UserCredentialsProvidedEvent evt) {
            MatchingNetworks = evt.MatchingNetworks;
            _authenticationAction = AuthenticationAction.Reauthenticate;
            return true;
        }

        /// <summary>
        /// Starts a short-timeout logoff when an authenticator exists; returns false when there is
        /// none.
        /// </summary>
        protected virtual bool OnLogoffAndExitRequest(_LogoffAndExitRequestEvent evt) {
            if(_authenticator != null) {
                CloseAuthenticator(SleepLogoffTimeout);
                return true;
            } else { 
                return false;
            }
        }

        protected virtual bool OnRefreshStatus(_RefreshStatusEvent evt) {
            return true;
        }

        /// <summary>
        /// Returns true only after two consecutive failed AmIOn probes. A probe runs only when the
        /// interface is linked and either the internet status changed or an earlier probe already
        /// failed. Example: status changes and the probe fails, so the count is 1 and false is
        /// returned; on the next call the count forces a probe, it fails again, the count reaches
        /// 2, is reset to 0, and true is returned.
        /// </summary>
        protected bool PeriodicCheckLoggedOff() {
            var periodicCheckLost = false;

            if (Monitor.TryEnter(PERIODIC_LOGGED_OF_CHECK_SYNC)) {
                try {
                    var amilinkedup = new AmILinkedUp();
                    if (amilinkedup.AmILinked(NetworkInterface)) {
                        if (InternetStatusMonitor.InternetStatusChanged() || _consecutiveLoggedOffCount > 0) {
                            _log.Info("PeriodicCheckLoggedOff: Internet status changed. Performing AmIOn");
                            var amiOnHelper = BuildAmIOnHelper(true);
                            if (amiOnHelper.TestAmIOn(false)) {
                                _log.Info("AmIOn true");
                                _consecutiveLoggedOffCount = 0;
                            } else {
                                _consecutiveLoggedOffCount++;
                                _log.Info("AmIOn false _consecutiveLoggedOffCount={0}", _consecutiveLoggedOffCount);
                                if (_consecutiveLoggedOffCount >= 2) {
                                    _log.Info("returning true");
                                    _consecutiveLoggedOffCount = 0;
                                    periodicCheckLost = true;
                                }
                            }
                        }
                    }
                } catch (Exception ex) {
                    _log.Error(ex);
                } finally {
                    Monitor.Exit(PERIODIC_LOGGED_OF_CHECK_SYNC);
                }
            } else {
                _log.Info("TryEnter skipped, another thread using object");
            }

            _log.Verbose("returning {0}", periodicCheckLost);
            return periodicCheckLost;
        }

        /// <summary>
        /// Returns NotLinkedUp when the interface is down, and LoggedOn when the internet status
        /// changed and a probe succeeds. It returns InternetStatusChanged when the status changed
        /// but the probe failed, and NotLoggedOn when nothing changed.
        /// </summary>
        protected virtual PeriodicCheckLogonStatus PeriodicCheckLoggedOn() {
            var status = PeriodicCheckLogonStatus.NotLoggedOn;

            var amilinkedup = new AmILinkedUp();
            if (!amilinkedup.AmILinked(NetworkInterface)) {
                status = PeriodicCheckLogonStatus.NotLinkedUp;
                return status;
            }
            if (InternetStatusMonitor.InternetStatusChanged()) {
                status = PeriodicCheckLogonStatus.InternetStatusChanged;
                _log.Info("PeriodicCheckLoggedOn: Internet status changed. Performing AmIOn");
                var amiOnHelper = BuildAmIOnHelper(false);
                if (amiOnHelper.TestAmIOn(false)) {
                    _log.Info("PeriodicCheckLoggedOn: AmIOn true");
                    status = PeriodicCheckLogonStatus.LoggedOn;
                    return status;
                }
            }
            return status;
        }

        /// <summary>
        /// Builds probe parameters from the current matching network, with empty values when there
        /// is none. The ignore flag passed first is always true here. A private APN is read only
        /// for mobile-data networks that have a Network object, which is cast to MBNetwork.
        /// </summary>
        private AmIOnHelper BuildAmIOnHelper(bool isConected = false)
        {
            var networkName = string.Empty;
            var dirAuthMethod = string.Empty;
            var ignoreAmIOn = true;
            var isPrivateAPN = false;
            var networkIgnoreAmIOn = false;

            var authData = GetAuthenticatedNetwork();
            var network = (authData == null) ? null : authData.OpenMobileNetwork;

            if (network != null)
            {
                networkName = network.NetworkName;
                dirAuthMethod = network.DirAuthMethod;
                networkIgnoreAmIOn = network.IgnoreAmIOn;

                isPrivateAPN = network.MediaType == EnumMediaType.MobileData &&
                               network.Network != null &&
                               ((MBNetwork)network.Network).IsPrivateAPN;
            }

            var inputParams = new AmIOnInputParams(ignoreAmIOn, _adapter.DeviceInfo.Media, NetworkInterface,
                networkName,
                dirAuthMethod, isPrivateAPN, networkIgnoreAmIOn, isConected);
            return new AmIOnHelper(inputParams);
        }
        #endregion

        #region IAuthenticationProgress

        // Called by Plugins
        public void ReportAuthenticationSuccess(uint sessionId, string logonState, string redirectionUrl, int statusCode) {
             if (!IsValidSession(sessionId, "AuthenticationSuccess")) {
                return;
            }

            if (IsAuthenticating()) {
                var uniqueNetworkId = new UniqueNetworkId(AdapterID, NetworkName, MediaType);
                _connectionStateReporting.ReportAuthenticationSuccess(uniqueNetworkId, statusCode);

                var logonStateEntry = new LogonStateEntry(CurrentAuthMethod, NetworkName, logonState);
                var logonStateStore = LogonStateStore.Instance;
                var networkName = NetworkName;
                logonStateStore.Update(networkName, logonStateEntry);

                PostEvent(new _AuthenticationSuccessEvent {RedirectionUrl = redirectionUrl});
            }
        }

        // Kiosk Callback
        public void ReportIAmOn() {
            // Reports this network as an inherited connection with the InheritedConnection SQM
            // code.
            var uniqueNetworkId = new UniqueNetworkId(AdapterID, NetworkName, MediaType);
            _connectionStateReporting.ReportIAmOn(uniqueNetworkId, (int)SqmCode.InheritedConnection);
        }

        // Called from Plugins
        public void ReportBadCredentials(uint sessionId) {
            // The network is read before the session check. When its credentials were
            // auto-assigned, control jumps to the browser-login entry whatever the current state
            // is; otherwise a wrong-credentials event is posted only while authenticating.
            var authNetwork = GetAuthenticatedNetwork();
            if (!IsValidSession(sessionId, "BadCredentials")) {
                return;
            }

            if (authNetwork.AuthenticationInfo.AutoAssignedCredentials)
            {
                FailoverToBrowserLogin();
                return;
            }

            if (IsAuthenticating()) {
                PostEvent(new _WrongCredentialsEvent());
            }
        }

        private void FailoverToBrowserLogin()
        {
            // Moves the index to the first entry with an empty DirAuthMethod. With none, FindIndex
            // gives -1, GetAuthenticatedNetwork returns null and no failover event is posted.
            _matchingNetworkIndex = this.MatchingNetworks.FindIndex(o => o.OpenMobileNetwork != null && string.IsNullOrEmpty(o.OpenMobileNetwork.DirAuthMethod));
            var nw = GetAuthenticatedNetwork();
            var forceFailover = (nw != null && nw.OpenMobileNetwork != null);
            if (forceFailover)
            {
                PostEvent(new _AuthenticationFailoverEvent());
            }
        }

        // Called by Plugins
        public void ReportWaitingForCaptcha(uint sessionId, string captchaUrl) {
            // Forwards the captcha URL with status Open, but only for the current session while
            // authenticating.
            if (!IsValidSession(sessionId, "WaitingForCaptcha")) {
                return;
            }

            if (IsAuthenticating()) {
                var uniqueNetworkId = new UniqueNetworkId(AdapterID, NetworkName, MediaType);
                _connectionStateReporting.RequestForCaptchaStatus(uniqueNetworkId, captchaUrl, ExternalAuthenticationStatus.Open);
            }
        }

        // Called by Plugins
        public void ReportCaptchaStatus(uint sessionId, ExternalAuthenticationStatus status) {
            // Unlike the other reports, this forwards the captcha status for a matching session
            // whatever the current state is.
            if (!IsValidSession(sessionId, "ReportCaptchaStatus")) {
                return;
            }
            var uniqueNetworkId = new UniqueNetworkId(AdapterID, NetworkName, MediaType);
            _connectionStateReporting.RequestForCaptchaStatus(uniqueNetworkId, string.Empty, status);
        }

        // Called by Plugins
        public void ReportAuthenticationFailure(uint sessionId, IAuthenticationFailureObject failure) {
            // Ignored unless the session matches, the state is authenticating and an authenticator
            // exists. GIS and FH failures raise the attempt count and map native codes; an
            // external-authenticator failure is treated as its timeout.
            string reason = string.Format("Failure {0}", failure.GetMessage());
            if (!IsValidSession(sessionId, reason)) {
                return;
            }

            if (!IsAuthenticating()) {
                return;
            }
            if (_authenticator == null) {
                Logic.Warning(false, "_authenticator=null");
                return;
            }
            var connectionError = ConnectionErrors.UnknownError;
            if (_authenticator is GisStateMachine || _authenticator is FHStateMachine) {
                _nonExternalAuthAttemptCount++;
                connectionError = GetConnectionError(failure);
            } else if (_authenticator is ExternalAuthenticator) {
                connectionError = ConnectionErrors.ExternalAuthenticatorTimeout;
            } else {
                Logic.Fail("Unknown Authenticator={0}", _authenticator);
            }

            // Advances to the next entry. Example with three entries: a GIS failure at index 0
            // gives index 1 and a failover event; a failure at index 2 gives index 3, out of
            // range, so the end-of-list branch runs.
            _matchingNetworkIndex++;
            var authNetwork = GetAuthenticatedNetwork();
            var issuccess = (authNetwork != null && authNetwork.OpenMobileNetwork != null);

            if (issuccess) {
                PostEvent(new _AuthenticationFailoverEvent {FailureCode = connectionError, AuthFailureObject = failure});
            } else {
                // At the end of the list, any earlier GIS or FH failure leads to a request for a
                // new authentication method. If only external authenticators failed, the failure
                // is reported and a failure event with the plugin's SQM code is posted. Both paths
                // clear hot connect.
                if (_nonExternalAuthAttemptCount > 0) {
                    _isHotConnect = false; // Just a best effort to get a new Authentication
                    RequestNewAuthenticationMethod();
                } else {
                    _isHotConnect = false;
                    var uniqueNetworkId = new UniqueNetworkId(AdapterID, NetworkName, MediaType);
                    _connectionStateReporting.ReportAuthenticationFailure(uniqueNetworkId, _authenticatorPlugin, failure);
                   
                    PostEvent(new _AuthenticationFailureEvent
                                  {
                                      FailureCode = connectionError,
                                      SqmErrorCode = _authenticatorPlugin.GetSqmAuthenticationFailureCode(failure)
                                  });
                }
            }
        }

        // Called by Plugins
        public void ReportClosed(uint sessionId, IAuthenticationCloseResultObject closeResult) {
            // A matching close always clears the authenticator and success flag, but posts
            // _AuthenticatorClosedEvent only when the close came from CloseAuthenticator.
            string reason = string.Format("AuthenticatorClosed {0}", closeResult.GetMessage());
            if (!IsValidSession(sessionId, reason)) {
                return;
            }

            ResetAuthenticationState("AuthenticatorClosed");
            if (_isLoggingOff) {
                PostEvent(new _AuthenticatorClosedEvent());
            }
        }

        // Called by GIS Plugin
        public void ReportGISParameters(uint sessionId, string accessLocation, string locationName, string loginURL) {
            // Forwards GIS access location, location name and login URL for the current session
            // only.
            if (!IsValidSession(sessionId, "GISParameters")) {
                return;
            }

            var uniqueNetworkId = new UniqueNetworkId(AdapterID, NetworkName, MediaType);
            _connectionStateReporting.ReportGISParameters(uniqueNetworkId, accessLocation, locationName, loginURL);
        }

        public void ReportDiagnosticRecord(uint sessionId, AuthenticationMethod authMethod, Dictionary<string, object> diagRecord)
        {
            // Forwards diagnostics for the current session regardless of state.
            if (!IsValidSession(sessionId, "ReportDiagnosticRecord"))
            {
                return;
            }

            _connectionStateReporting.ReportDiagnosticRecord(authMethod, diagRecord);
        }

        #endregion

        /// <summary>
        /// Authentication callbacks count as active only in the Authenticating and
        /// WaitingForCredentials states.
        /// </summary>
        private bool IsAuthenticating() {
            var s = (ConnectionStates)CurrentState;
            return s == ConnectionStates.Authenticating || s == ConnectionStates.WaitingForCredentials;
        }

        /// <summary>
        /// Logs every callback with a "-Skipped" marker when the id differs from the current
        /// session, together with the authenticator, state and logoff flag.
        /// </summary>
        private bool IsValidSession(uint sessionId, string msg) {
            bool valid  = sessionId == _authenticationSessionId;
            string pre  = valid ? "" : "-Skipped";
            _log.Info("AuthenticationProgress{0}: {1} [{2} {3} {4} {5}]", pre, msg, _authenticator, CurrentState, IsAuthenticating(), _isLoggingOff);
            return valid;
        }

        /// <summary>
        /// Carries a saved logon state; when one is passed, StartGenericAuthenticator restores that
        /// state instead of authenticating.
        /// </summary>
        private class LogonStateInfo {
            public readonly bool   StartFromLogonState;
            public readonly string LogonState;

            public LogonStateInfo(bool startFromLogonState, string logonState) {
                StartFromLogonState = startFromLogonState;
                LogonState          = logonState;
            }
        }

        /// <summary>
        /// Marks success before restarting, so a later disconnect logs off the restored session.
        /// </summary>
        private void RestoreAuthenticator(LogonStateEntry state) {
            var authMethod = state.AuthMethod;
            var logonState = new LogonStateInfo(true, state.LogonState);
            _authenticationSuccess = true;
            StartAuthenticator(authMethod, logonState);
        }

        /// <summary>
        /// Increments the session id before the authenticator exists, so callbacks from any earlier
        /// authenticator are ignored from here on.
        /// </summary>
        private void StartAuthenticator(AuthenticationMethod authMethod, LogonStateInfo logonState) {
            ++_authenticationSessionId;
            var sessionId = _authenticationSessionId;

            switch (authMethod) {
                case AuthenticationMethod.GIS:      StartGisAuthenticator(sessionId, authMethod, logonState);         break;
                case AuthenticationMethod.GC:       StartGISCaptchaAuthenticator(sessionId, authMethod, logonState);  break;
                case AuthenticationMethod.CG:       StartCaptchaGISAuthenticator(sessionId, authMethod, logonState);  break;
                case AuthenticationMethod.FH: StartFHAuthenticator(sessionId, authMethod, logonState);   break;

                // BrowserLogin marks the current network as walled garden. For SYDETIX-provided
                // networks this makes IsRedirectionDetected true and lets OnEnterCheckingAmIOn
                // skip the probe.
                case AuthenticationMethod.BrowserLogin: {
                    if (OpenMobileNetwork != null) {
                        OpenMobileNetwork.IsWalledGardenNetwork = true;
                    }
                    StartExternalAuthenticator(sessionId, authMethod, logonState);                                                break;
                }
                default:
                    Logic.Fail("Unknown authMethod: {0}", authMethod);
                    break;
            }
        }

        /// <summary>
        /// GIS, GC and CG authenticators honour the simulator's GIS-failure switch; CG and FH also
        /// receive the AmIOn configuration.
        /// </summary>
        private void StartGisAuthenticator(uint sessionId, AuthenticationMethod authMethod, LogonStateInfo logonState) {
            var gisAuthenticator = new GisStateMachine(sessionId, _authenticationProgress);
            var gisAuthenticatorPlugin = new AuthPluginGis();
             if (_sim.SimulateGisFailure) {
                 gisAuthenticator.SimulateGisFailure = true;
             }
            StartGenericAuthenticator(gisAuthenticator, gisAuthenticatorPlugin, authMethod, logonState);
        }

        private void StartGISCaptchaAuthenticator(uint sessionId, AuthenticationMethod authMethod, LogonStateInfo logonState) {
            var gisCaptchaAuthenticator = new GISCaptchaStateMachine(sessionId, _authenticationProgress);
            var gisAuthenticatorPlugin = new AuthPluginCaptcha();
            if (_sim.SimulateGisFailure) {
                gisCaptchaAuthenticator.SimulateGisFailure = true;
            }
            StartGenericAuthenticator(gisCaptchaAuthenticator, gisAuthenticatorPlugin, authMethod, logonState);
        }

        private void StartCaptchaGISAuthenticator(uint sessionId, AuthenticationMethod authMethod, LogonStateInfo logonState) {
            var amIOnConfig = ConfigManager.ConfigManagerInstance.GetAmIOnConfig();
            var captchaGISAuthenticator = new CaptchaGISStateMachine(sessionId, _authenticationProgress, amIOnConfig);
            var gisAuthenticatorPlugin = new AuthPluginGis();
            if (_sim.SimulateGisFailure) {
                captchaGISAuthenticator.SimulateGisFailure = true;
            }
            StartGenericAuthenticator(captchaGISAuthenticator, gisAuthenticatorPlugin, authMethod, logonState);
        }

        private void StartFHAuthenticator(uint sessionId, AuthenticationMethod authMethod, LogonStateInfo logonState) {
            var amIOnConfig = ConfigManager.ConfigManagerInstance.GetAmIOnConfig();
            var fedHotSpotAuthenticator = new FHStateMachine(sessionId, _authenticationProgress, amIOnConfig);
            var fedHotSpotAuthenticatorPlugin = new FHAuthPlugin();
            StartGenericAuthenticator(fedHotSpotAuthenticator, fedHotSpotAuthenticatorPlugin, authMethod, logonState);
        }

        /// <summary>
        /// The external authenticator receives the adapter, the timeout in seconds and the
        /// connection reporter besides the progress callback.
        /// </summary>
        private void StartExternalAuthenticator(uint sessionId, AuthenticationMethod authMethod, LogonStateInfo      logonState) {
            var externalAuthenticatorPlugin = new AuthPluginExternalAuthenticator();
            var externalAuthenticator = new ExternalAuthenticator(sessionId, _adapter, ExternalAuthenticationTimeoutSec, _connectionStateReporting, _authenticationProgress);
            StartGenericAuthenticator(externalAuthenticator, externalAuthenticatorPlugin, authMethod, logonState);
        }

        /// <summary>
        /// Stores the authenticator, plugin and method before calling it, so callbacks raised
        /// during the call pass the checks that need _authenticator. A saved logon state is
        /// restored on the interface; otherwise fresh arguments are built for the keys the
        /// authenticator asks for.
        /// </summary>
        private void StartGenericAuthenticator(sydeTix.Authentication.IAuthenticator authenticator, IAuthenticatorPlugin authPlugin, AuthenticationMethod authMethod, 
            LogonStateInfo logonState) {
            _authenticator       = authenticator;
            _authenticatorPlugin = authPlugin;
            CurrentAuthMethod    = authMethod;

            if (logonState != null) {
                authenticator.RestoreLogonState(logonState.LogonState, NetworkInterface);
            } else {
                var keys = _authenticator.GetAuthenticationKeys();
                var args = CreateAuthenticateArgs(keys);
                authenticator.Authenticate(args);
            }
        }

        /// <summary>
        /// Reads the entry at the current index, so the index must be in range here.
        /// </summary>
        private void Authenticate() {
            var matchingNetwork = MatchingNetworks[_matchingNetworkIndex];
            var network = matchingNetwork.OpenMobileNetwork;
            var dirAuthMethod = network.DirAuthMethod;
            if (matchingNetwork != null && matchingNetwork.AuthenticationInfo != null)
            {
                _log.Info("Authentication - Using account {0}", matchingNetwork.AuthenticationInfo.AuthAccountName);
            }
            Logic.Assert(IsRedirectionDetected());
            // Clears the previous authenticator and success flag and ends any logoff before a new
            // attempt.
            ResetAuthenticationState("Authenticate");
  

            _isLoggingOff = false;

            AuthenticationMethod authMethod = RequestedAuthMethod;
            // With Any requested, WiMax always uses GIS; otherwise the DirAuthMethod prefix
            // decides. Example: "GCxyz" gives GC and "FH" gives FH. A null or unmatched value
            // falls back to BrowserLogin unless the DisableBL registry value equals "True"
            // ignoring case, in which case a failure event is posted and nothing starts.
            if (authMethod == AuthenticationMethod.Any) { // Decide
                _log.Info("om.DirAuthMethod={0}", dirAuthMethod);
                if (_adapter.DeviceInfo.Media == EnumMediaType.WiMax) {
                    authMethod = AuthenticationMethod.GIS;
                } else if (dirAuthMethod != null && dirAuthMethod.StartsWith("GI")) {
                    authMethod = AuthenticationMethod.GIS;
                } else if (dirAuthMethod != null && dirAuthMethod.StartsWith("GC")){
                    authMethod = AuthenticationMethod.GC;
                } else if (dirAuthMethod != null && dirAuthMethod.StartsWith("CG")){
                    authMethod = AuthenticationMethod.CG;
                } else if (dirAuthMethod != null && dirAuthMethod.StartsWith("FH")){
                    authMethod = AuthenticationMethod.FH;
                } else {
                    string regkey = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "DisableBL");
                    bool isDisabled = !string.IsNullOrEmpty(regkey) && regkey.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase);
                    if (isDisabled)
                    {
                        _log.Info("Browser Login is disabled in Registry. not adding external authenticator");
                        PostEvent(new _AuthenticationFailureEvent());
                        return;
                    }
                    authMethod = AuthenticationMethod.BrowserLogin;
                }
            }
            StartAuthenticator(authMethod, null);
        }
        
        /// <summary>
        /// Reuses the running authenticator with its reauthentication keys and the network list
        /// supplied by OnReAuthenticate.
        /// </summary>
        private void Reauthenticate() {
            var keys = _authenticator.GetReauthenticationKeys();
            var args = CreateAuthenticateArgs(keys);
            _authenticator.Reauthenticate(args);
        }
        
        /// <summary>
        /// Fills a value only for each key the authenticator requested, taken from the current
        /// entry's credentials and network and from the stored redirect data. BSSID becomes an
        /// empty string when no MAC address is known.
        /// </summary>
        private IDictionary<sydeTix.Authentication.AuthenticationKey, object> CreateAuthenticateArgs(sydeTix.Authentication.AuthenticationKey[] keys) {

            var network = GetAuthenticatedNetwork();
            var omn = network.OpenMobileNetwork;
            var authInfo = network.AuthenticationInfo;

            var args = new Dictionary<sydeTix.Authentication.AuthenticationKey, object>();

            foreach (var key in keys) {
                switch (key) {
                    case sydeTix.Authentication.AuthenticationKey.UserName:                                                       args[key] =  authInfo.FormattedUsername;                                       break;
                    case sydeTix.Authentication.AuthenticationKey.Password:                                                       args[key] =  authInfo.FormattedPassword;                                       break;
                    case sydeTix.Authentication.AuthenticationKey.DomainName:                                                         args[key] =  authInfo.Domain;                                                  break;
                    case sydeTix.Authentication.AuthenticationKey.NetworkName:                                                    args[key] =  NetworkName;                                                      break;
                    case sydeTix.Authentication.AuthenticationKey.iSEELEnabled:                                                args[key] =  omn.DiriSEELEnabled;                                              break;
                    case sydeTix.Authentication.AuthenticationKey.NetworkInterface:                                               args[key] =  NetworkInterface;                                                 break;
                    case sydeTix.Authentication.AuthenticationKey.InitialRedirectResponse:                                                   args[key] =  ResponseData;                                                     break;
                    case sydeTix.Authentication.AuthenticationKey.InitialRedirectHeader:                                                 args[key] =  ResponseHeader;                                                   break;
                    case sydeTix.Authentication.AuthenticationKey.DialerId:                                   args[key] =  USID.Instance.GetDialerId();                                      break;
                    case sydeTix.Authentication.AuthenticationKey.UserAgent:                                                      args[key] =  UserAgent;                                                        break;
                    case sydeTix.Authentication.AuthenticationKey.HttpTimeoutMap:                                      args[key] =  CreateHttpTimeoutMap(omn);                                        break;
                    case sydeTix.Authentication.AuthenticationKey.BSSID:                                                 args[key] =  (omn.Network != null && !string.IsNullOrEmpty(omn.Network.MacAddress)) ? omn.Network.MacAddress : string.Empty; break;
                    default: Logic.Fail("Unhandled AuthenticationKey : {0}",  key);                                                                                                                                      break;
                }
            }
            return args;
        }

        /// <summary>
        /// Returns null when there is no network or no AuthPostCredTimeout setting; otherwise
        /// returns a map holding only that timeout.
        /// </summary>
        private HttpTimeoutMap CreateHttpTimeoutMap(OpenMobileNetwork omn) {
            if (omn == null) {
                return null;
            }

            HttpTimeoutMap  timeoutMap = null;

            int timeout;
            if (omn.GetTimeout("AuthPostCredTimeout", out timeout)) {
                timeoutMap = new HttpTimeoutMap();
                timeoutMap.Add("AuthPostCredTimeout", timeout);
            }

            return timeoutMap;
        }

        /// <summary>
        /// Sets _isLoggingOff before Close so that the resulting ReportClosed posts
        /// _AuthenticatorClosedEvent.
        /// </summary>
        private void CloseAuthenticator(int msTimeout) {
            _log.Info("Closing Authenticator");
            Logic.Assert(_authenticator != null);
            if (_authenticator != null) {
                _isLoggingOff = true;
                _authenticator.Close(msTimeout);
            }
        }

        /// <summary>
        /// Clears _isLoggingOff first, so a close reported after the kill posts no event, then
        /// resets the authentication state.
        /// </summary>
        private void KillAuthenticator() {
            _log.Info("Killing Authenticator");
            Logic.Assert(_authenticator != null);
            if(_authenticator != null) {
                _isLoggingOff = false;
                _authenticator.Kill();
            }
            ResetAuthenticationState("KillAuthenticator");
        }
        
        private void RequestNewAuthenticationMethod() {
            new UniqueNetworkId(AdapterID, NetworkName, MediaType);
           

            // The posted event sets _isNewAuthenticationRequired, which the next LinkConnected
            // report carries.
            PostEvent(new _NewAuthenticationRequiredEvent());
        }

        /// <summary>
        /// Takes the native code from GIS or FH failure objects and returns it as a
        /// ConnectionErrors value only when it is positive and defined in that enum. Example: 0 or
        /// an undefined number gives UnknownError.
        /// </summary>
        private ConnectionErrors GetConnectionError(IAuthenticationFailureObject failure) {
            int nativeError = 0;

            if(_authenticator is GisStateMachine) {
                var gisFailureObject = (GisFailureObject)failure;
                nativeError = (int)gisFailureObject.NativeError;

            } else if (_authenticator is FHStateMachine) {
                var hsFailureObject = (FHFailureObject)failure;
                nativeError = (int)hsFailureObject.StatusCode;
            }

            if (nativeError > 0 && Enum.IsDefined(typeof(ConnectionErrors), nativeError)) {
                return (ConnectionErrors)nativeError;
            } else {
                return ConnectionErrors.UnknownError;
            }
        }

        /// <summary>
        /// Walled-garden SYDETIX networks count as redirected without logging; any other network
        /// counts as redirected when a redirect header or body was captured.
        /// </summary>
        protected bool IsRedirectionDetected() {
            var ret = false;
            var network = OpenMobileNetwork;
            if (network != null && network.IsWalledGardenNetwork && network.NetworkProvider == EnumProviderType.SYDETIX)
            {
                ret = true;
            }
            else
            {
                ret = (!string.IsNullOrEmpty(ResponseHeader) || !string.IsNullOrEmpty(ResponseData));
                _log.Info("IsRedirectionDetected: {0}", ret);
            }
            return ret;
        }

        /// <summary>
        /// Returns null for a missing list or an index below 0 or past the end, which callers treat
        /// as having no current network.
        /// </summary>
        private AuthenticatedNetwork GetAuthenticatedNetwork() {
            var networks = MatchingNetworks;
            var index = _matchingNetworkIndex;
            return (networks == null || index < 0 || index >= networks.Count) ? null : networks[index];
        }

        /// <summary>
        /// Stops the probe task and kills any running authenticator before the base cancellation.
        /// </summary>
        public override void Cancel() {
            _log.Info("Exiting AbstractAuthenticatedStateMachine");
            if (_amIOnTask != null)
            {
                _log.Info("Stopping AmIOnTask ...");
                _amIOnTask.Stop();
            }
            if (_authenticator != null) {
                KillAuthenticator();
            }

            base.Cancel();
        }

        /// <summary>
        /// Posts a request so the logoff runs in event order through OnLogoffAndExitRequest.
        /// </summary>
        override public void LogoffAndExit() {
            PostEvent(new _LogoffAndExitRequestEvent());
        }

        /// <summary>
        /// Leaves the session id unchanged, so callbacks carrying the current id still pass
        /// IsValidSession until the next StartAuthenticator.
        /// </summary>
        private void ResetAuthenticationState(string msg) {
            _log.Info("ResetAuthenticationState: {0}", msg);
            _authenticator = null;
            _authenticationSuccess = false;
        }

        /// <summary>
        /// Posts the new credentials as an event; OnReAuthenticate then takes the list and selects
        /// reauthentication.
        /// </summary>
        public void NewCredentialsProvided(UniqueNetworkId uniqueNetworkId, List<AuthenticatedNetwork> matchingNetworks) {
            PostEvent(new _UserCredentialsProvidedEvent {UniqueNetworkId = uniqueNetworkId, MatchingNetworks = matchingNetworks});
        }

        //Called from Kiosk
        public int GetCurrentAuthNetworkIndex() {
           // May return -1 or a value past the end after failovers.
           return _matchingNetworkIndex;
        }

        //Called from Kiosk and Sleep Controller
        public string GetAccountNameOfHotNetwork() {
            // Returns an empty string when there is no current network or it has no account name.
            var network = GetAuthenticatedNetwork();
            if (network != null)
            {
                return (network.AuthenticationInfo.AuthAccountName == null)
                    ? string.Empty
                    : network.AuthenticationInfo.AuthAccountName;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// ProceedAmIOn only posts its event; IgnoreAmIOn also stops periodic checks until
        /// CheckingAmIOn is entered again.
        /// </summary>
        public void ProceedAmIOn(){
            PostEvent(new _ProceedAmIOnEvent());
        }

        public void IgnoreAmIOn(){
            _performPeriodicCheck = false;
            PostEvent(new _IgnoreAmIOnEvent());
        }

        /// <summary>
        /// Internal events posted to this state machine through PostEvent.
        /// </summary>
        protected class _AutoAuthenticateEvent : AbstractMobilityEngineEvent { }

        protected class _AuthenticationSuccessEvent : AbstractMobilityEngineEvent {
            public string RedirectionUrl {
                get; set;
            }
        }

        protected class _WrongCredentialsEvent : AbstractMobilityEngineEvent { }

        protected class _AuthenticationFailoverEvent : AbstractMobilityEngineEvent {
            public ConnectionErrors FailureCode {
                get; set;
            }
            public IAuthenticationFailureObject AuthFailureObject {
                get; set;
            }
        }

        protected class _AuthenticationFailureEvent : AbstractMobilityEngineEvent {
            public ConnectionErrors FailureCode {
                get; set;
            }
            public int SqmErrorCode {
                get; set;
            }
        }

        protected class _UserCredentialsProvidedEvent : AbstractMobilityEngineEvent {
            public UniqueNetworkId UniqueNetworkId {
                get; set;
            }
            public List<AuthenticatedNetwork> MatchingNetworks {
                get; set;
            }
        }

        protected class _NewAuthenticationRequiredEvent : AbstractMobilityEngineEvent { }

        protected class _LogoffNotApplicableEvent : AbstractMobilityEngineEvent { }

        protected class _AuthenticatorClosedEvent : AbstractMobilityEngineEvent { }

        protected class _LogoffAndExitRequestEvent: AbstractMobilityEngineEvent { }

        /// <summary>
        /// Periodic-check events carry the adapter id so that handlers can ignore events meant for
        /// other adapters.
        /// </summary>
        protected class _PeriodicCheckLoggedOffEvent : AbstractMobilityEngineEvent {
            public AdapterId AdapterGUID {
                get; set;
            }
        }

        protected class _PeriodicCheckLoggedOnEvent : AbstractMobilityEngineEvent {
            public AdapterId AdapterGUID {
                get; set;
            }
        }

        protected class _PeriodicCheckAmIOnEvent : AbstractMobilityEngineEvent {
            public AdapterId AdapterGUID {
                get; set;
            }
        }

        protected class _ProceedAmIOnEvent : AbstractMobilityEngineEvent { }
        protected class _IgnoreAmIOnEvent : AbstractMobilityEngineEvent { }

        /// <summary>
        /// Always records the connecting network, but installs the given list and resets the index
        /// only when no list is present, so an active list is kept.
        /// </summary>
        internal override void SetConnectingNetworkParams(OpenMobileNetwork connectingNetwork, List<AuthenticatedNetwork> networks)
        {
            ConnectingNetwork = connectingNetwork;
            if(MatchingNetworks == null) {
                MatchingNetworks = networks;
                _matchingNetworkIndex = 0;
            }
        }
    }
}
