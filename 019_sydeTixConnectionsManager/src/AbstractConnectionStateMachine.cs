/*
 * Abstract base for one adapter's connection state machine, built on FiniteStateMachine with the
 * ConnectionStates enum as its state set. The public Connect, Disconnect, Pause, Resume and
 * RefreshStatus calls only post private event objects through PostEvent; transition handlers then
 * update shared fields such as the network name, the open-mobile and connecting networks, the
 * hot-connect flag and the venue info. State-entry hooks report progress to
 * IConnectionStateReporting, keyed by a UniqueNetworkId built from adapter id, current network
 * name and media type. Initialize must run first: it raises a start-up flag so that the first
 * entry into Disconnected settles instead of reporting.
 */
using System;
using System.Collections.Generic;
using System.Text;

using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.NetworkStructs;
using sydeTix.StateMachine;
using sydeTix.XMLConfig.Simulation;
using NetworkInterface = System.Net.NetworkInformation.NetworkInterface;
using OperationalStatus = System.Net.NetworkInformation.OperationalStatus;
using IPInterfaceProperties = System.Net.NetworkInformation.IPInterfaceProperties;
using UnicastIPAddressInformation = System.Net.NetworkInformation.UnicastIPAddressInformation;
using sydeTix.EngineDefinitions;
using sydeTix.TroubleshootLogger;

namespace sydeTix.ConnectionsManager
{
    /// <summary>
    /// Subclasses must supply UnknownNetworkName, SettleOnStartUp and SetConnectingNetworkParams,
    /// and must override GetConnectingNetwork if anything reads ConnectingNetwork before it is set.
    /// </summary>
    public abstract class AbstractConnectionStateMachine : FiniteStateMachine, IAbstractConnectionStateMachine
    {
        /// <summary>
        /// Static, so one log with the "ConnSM: " prefix is shared by every connection state
        /// machine instance.
        /// </summary>
        protected static readonly IAppLog _log = new AppLog("ConnSM: ", true);

        public enum ConnectionStates
        {
            Disconnected,
            LinkConnecting,
            WaitingForUserConsent,	// OpenURL on campus
            WaitingForNetworkKey,
            LinkSensed,
            AcquiringIP,
            LinkLocal,
            PreAmIOn,	            // LINK up & IP Acquired
            CheckingAmIOn,	        // AmIOn running
            LinkConnected,	        // LINK up & IP Acquired & AmIOn complete
            Authenticating,	        // launch AC.EXE or iAUC
            WaitingForCredentials,  // AC.EXE asking for credentials
            WaitingForUserInput,    // iAUC asking for user to enter credentials
            CampusWaitingForCredentials, // Waiting for Credential for campus network
            AdhocNetworkFormed,     //LAN Connection Manager
            DetectingVenue,         // Venue Detection task started
            Connected,	            // PostConnectLaunchURL & provider session (if any) complete
            Disconnecting,          // Send disconnect event to AC.EXE 
            LinkDisconnecting,      // local LINK down 
            Paused,                 // Connection was paused
            Exiting,
            Exit
        }

        /// <summary>
        /// Nested event types act as transition triggers; being protected, only this class and its
        /// subclasses can create and post them.
        /// </summary>
        protected class _LinkedUpEvent : AbstractMobilityEngineEvent { }
        /// <summary>
        /// Carries the failure category through to OnLinkFailed, which passes it on to
        /// ReportLinkFailure.
        /// </summary>
        protected class _LinkFailedEvent : AbstractMobilityEngineEvent
        {
            public _LinkFailedEvent(LinkFailureCategory category)
            {
                Category = category;
            }

            public LinkFailureCategory Category { get; set; }
        }
        protected class _RefreshStatusEvent : AbstractMobilityEngineEvent { }
        /// <summary>
        /// MatchingNetworks must hold at least one entry, because OnConnectRequest reads index 0
        /// without checking.
        /// </summary>
        protected class _ConnectRequestEvent : AbstractMobilityEngineEvent
        {
            public UniqueNetworkId UniqueNetworkId { get; set; }
            public AuthenticationMethod RequestedAuthMethod { get; set; }
            public List<AuthenticatedNetwork> MatchingNetworks { get; set; }
        }
        /// <summary>
        /// OnDisconnectRequest copies this flag into the public RememberToRestore property.
        /// </summary>
        protected class _DisconnectRequestEvent : AbstractMobilityEngineEvent
        {
            public bool RememberToRestore { get; set; }
        }
        protected class _PauseEvent : AbstractMobilityEngineEvent { }
        protected class _ResumeEvent : AbstractMobilityEngineEvent { }


        protected IConnectionStateReporting _connectionStateReporting;
        protected readonly GenericAdapter _adapter;
        /// <summary>
        /// Set true by OnConnectRequest; cleared on entering Disconnected or Connected, on a
        /// disconnect request and on every failure notification.
        /// </summary>
        protected bool _isHotConnect = false;
        /// <summary>
        /// Raised by Initialize and lowered on the first entry into Disconnected, which then
        /// settles instead of reporting Disconnected.
        /// </summary>
        protected bool _stateMachineStartingUp = false;
        private ITroubleShootLog _troubleShootLog = null;

        /// <summary>
        /// Starts as UnknownNetworkName and must never become empty, because every notification
        /// asserts a non-empty name.
        /// </summary>
        private string _networkName;                // for the UI
        private OpenMobileNetwork _openMobileNetwork;
        /// <summary>
        /// Filled lazily by the ConnectingNetwork getter and cached until something sets it back to
        /// null.
        /// </summary>
        private OpenMobileNetwork _connectingNetwork;

        protected abstract string UnknownNetworkName { get; }

        /// <summary>
        /// Non-null only between entering and leaving DetectingVenue; entering again while it is
        /// set fails the assertion.
        /// </summary>
        private VenueDetectionTask _detectingVenueTask;

        internal abstract void SetConnectingNetworkParams(OpenMobileNetwork connectingNetwork, List<AuthenticatedNetwork> networks);

        /// <summary>
        /// UnknownNetworkName is abstract and read here, so a subclass override runs before that
        /// subclass's own constructor body and must not depend on its fields.
        /// </summary>
        public AbstractConnectionStateMachine(string name, GenericAdapter adapter, IConnectionStateReporting stateReporting)
            : base(name, typeof(ConnectionStates))
        {
            Logic.Assert(adapter != null, "null GenericAdapter");

            _connectionStateReporting = stateReporting;
            _adapter = adapter;
            _troubleShootLog = new TroubleshootLog();
            _networkName = UnknownNetworkName;
            // The media type is fixed at construction time and goes into every UniqueNetworkId
            // this machine reports.
            MediaType = _adapter.DeviceInfo.Media;

            OnEnter += new StateDelegate(OnEnterAbstractConnectionStateMachine);
            OnExit += new StateDelegate(OnExitAbstractConnectionStateMachine);

            OnEnterState += new StateDelegate(OnEnterAnyState);
            OnExitState += new StateDelegate(OnExitAnyState);

            // A disconnect request while already Disconnected keeps the state but still reports a
            // final Disconnected, so the caller gets a closing status.
            AddTransition<_DisconnectRequestEvent>(ConnectionStates.Disconnected, NoStateTransition, OnIgnoreDisconnectRequest);
        }


        /// <summary>
        /// Initiates a connection to the specified network using the specified authentication credentials.
        /// </summary>
        /// <param name="uniqueNetworkId">The target network id and adapter id.</param>
        /// <param name="requestedAuthMethod">The requested authentication method.</param>
        /// <param name="matchingNetworks">The matching networks with their authentication credentials.</param>
        public void Connect(UniqueNetworkId uniqueNetworkId, AuthenticationMethod requestedAuthMethod, List<AuthenticatedNetwork> matchingNetworks)
        {
            // Hands the request to the state machine through PostEvent rather than acting
            // directly; the transition registered for the current state decides what happens.
            PostEvent(new _ConnectRequestEvent
            {
                UniqueNetworkId = uniqueNetworkId,
                RequestedAuthMethod = requestedAuthMethod,
                MatchingNetworks = matchingNetworks
            });
        }

        /// <summary>
        /// Initiates disconnection from the current connected network.
        /// </summary>
        public void Disconnect(bool rememberToRestore)
        {
            PostEvent(new _DisconnectRequestEvent { RememberToRestore = rememberToRestore });
        }

        /// <summary>
        /// Pauses the current connection.
        /// </summary>
        public void Pause()
        {
            PostEvent(new _PauseEvent());
        }

        /// <summary>
        /// Resumes the current connection.
        /// </summary>
        public void Resume()
        {
            PostEvent(new _ResumeEvent());
        }

        public override void Initialize()
        {
            // The flag is raised and the name refreshed before base.Initialize, so the first entry
            // into Disconnected already sees both.
            _stateMachineStartingUp = true;
            TrySetNetworkName();
            base.Initialize();
        }

        public void RefreshStatus()
        {
            PostEvent(new _RefreshStatusEvent());
        }

        /// <summary>
        /// The default logoff is just Cancel; subclasses can override it to log off first.
        /// </summary>
        public virtual void LogoffAndExit()
        {
            Cancel();
        }

        /// <summary>
        /// Yields null when the adapter or its DeviceInfo is missing; IsMyEvent and every
        /// notification rely on this value.
        /// </summary>
        protected BasicStructs.AdapterId AdapterID
        {
            get 
            {
                BasicStructs.AdapterId id = null;
                if (_adapter != null && _adapter.DeviceInfo != null)
                {
                    id = _adapter.DeviceInfo.Id;
                }
                return id;
            }
        }

        /// <summary>
        /// Only LAN devices have a cached interface to reset; for any other device type the call
        /// does nothing.
        /// </summary>
        protected void ResetNetworkInterface(string caller)
        {
            LANDeviceInfo info = _adapter.DeviceInfo as LANDeviceInfo;
            if (info != null)
            {
                info.ResetNetworkInterface(caller);
            }
        }

        /// <summary>
        /// Returns null for non-LAN adapters, and asserts that only mobile-data or DSL machines
        /// reach that branch.
        /// </summary>
        protected System.Net.NetworkInformation.NetworkInterface NetworkInterface
        {
            get 
            {
                Logic.Assert(_adapter != null, "null GenericAdapter");

                NetworkInterface networkInterface = null;

                if (_adapter.DeviceInfo is LANDeviceInfo)
                {
                    LANDeviceInfo info = _adapter.DeviceInfo as LANDeviceInfo;
                    networkInterface = info.NetworkInterface;
                }
                else
                {
                    Logic.Assert(this is IMobileDataConnectionStatemachine || this is IDSLConnectionStatemachine);
                }

                return networkInterface;
            }
        }

        /// <summary>
        /// After the base cancel it waits with a bound of 1000 for exit; if the machine is still
        /// alive it only logs an error and returns without throwing.
        /// </summary>
        public override void Cancel()
        {
            string me = GetType().ToString();

            _log.Info("Cancel {0}: Start", me);
            base.Cancel();

            WaitForExit(1000);
            if (IsAlive)
            {
                _log.Error("Cannot terminate {0}", me);
            }

            _log.Info("Cancel {0}: Finish", me);
        }

        public string NetworkName
        {
            get { return _networkName; }

            set
            {
                // Handlers assign event network names here, so an event with an empty name trips
                // this assertion.
                Logic.Assert(!string.IsNullOrEmpty(value), "Setting empty NetworkName");

                _log.Info("AbstractConnectionStateMachine: `@@|Set NetworkName={0}|@@", value);
                _networkName = value;
            }
        }

        protected EnumMediaType MediaType { get; private set; }

        /// <summary>
        /// If connecting, call GetConnectingNetwork() to get the <OpenMobileNetwork> of the network that is being connected.
        /// If connected, return the <OpenMobileNetwork> of the connected network.
        /// </summary>
        public OpenMobileNetwork OpenMobileNetwork
        {
            get
            {
                // Falls back to ConnectingNetwork when no network is set, which may build one
                // through GetConnectingNetwork.
                return (_openMobileNetwork != null) ? _openMobileNetwork : ConnectingNetwork;
            }

            set
            {
                _openMobileNetwork = value;
            }
        }

        public OpenMobileNetwork ConnectingNetwork
        {
            get
            {
                // Built once from GetConnectingNetwork and cached; the base GetConnectingNetwork
                // calls Logic.Fail, so any subclass that reaches this getter needs an override.
                if (_connectingNetwork == null)
                {
                    Network network = GetConnectingNetwork();
                    _connectingNetwork = new OpenMobileNetwork(network);

                    Logic.Assert(network != null, "Connecting network is NULL...");
                }
                return _connectingNetwork;
            }
            set
            {
                _connectingNetwork = value;

                // A non-null value is mirrored into OpenMobileNetwork, but setting null leaves
                // OpenMobileNetwork untouched, which is why OnEnterDisconnected clears both.
                if (_connectingNetwork != null)
                {
                    OpenMobileNetwork = _connectingNetwork;
                }
            }
        }

        public VenueInfo VenueInfo { get; set; }

        public bool RememberToRestore { get; set; }

        protected SimulationParams _sim = new SimulationParams();

        /// <summary>
        /// Resets the LAN interface cache on entering the machine, so later NetworkInterface reads
        /// get a fresh interface.
        /// </summary>
        private void OnEnterAbstractConnectionStateMachine()
        {
            ResetNetworkInterface("OnEnterAbstractConnectionStateMachine");
        }

        private void OnExitAbstractConnectionStateMachine()
        {
        }

        protected virtual void OnEnterAnyState()
        {
        }

        protected virtual void OnExitAnyState()
        {
        }

        /// <summary>
        /// On the first entry after Initialize it refreshes the name, calls SettleOnStartUp and
        /// returns early, so no Disconnected report is sent and no networks are cleared; on every
        /// later entry it reports a final Disconnected and then clears both networks.
        /// </summary>
        protected virtual void OnEnterDisconnected()
        {
            _isHotConnect = false;

            if (_stateMachineStartingUp)
            {
                _stateMachineStartingUp = false;
                TrySetNetworkName();
                SettleOnStartUp();
                return;
            }

            // The report goes out before the networks are cleared, while NetworkName still names
            // the network that was left.
            NotifyConnectionManagerState(ConnectionState.Disconnected, true);

            // OpenMobileNetwork is cleared first, because clearing ConnectingNetwork does not
            // touch it.
            OpenMobileNetwork = null;
            ConnectingNetwork = null;
        }

        protected abstract void SettleOnStartUp();  // must be implemented by subclasses

        protected virtual void OnExitDisconnected()
        {
        }

        protected virtual void OnEnterLinkConnecting()
        {
            NotifyConnectionManagerState(ConnectionState.LinkConnecting, false);
        }

        protected virtual void OnEnterLinkSensed()
        {
            NotifyConnectionManagerState(ConnectionState.LinkSensed, false);
        }

        /// <summary>
        /// LinkLocal, unlike the other link phases, is reported as a final state.
        /// </summary>
        protected virtual void OnEnterLinkLocal()
        {
            NotifyConnectionManagerState(ConnectionState.LinkLocal, null, true);
        }

        protected virtual void OnEnterAcquiringIP()
        {
            NotifyConnectionManagerState(ConnectionState.AcquiringIP, false);
        }

        protected virtual void OnEnterLinkConnected()
        {
        }

        protected virtual void OnEnterDetectingVenue()
        {
            NotifyConnectionManagerState(ConnectionState.DetectingVenue, false);

            // Only one detection task may run at a time; OnExitDetectingVenue stops it and sets it
            // to null so the next entry passes this check.
            Logic.Assert(_detectingVenueTask == null, "Unexpected VenueDetection Activity");

            // The task receives PostEvent so it can feed events back into this machine, and it
            // uses the name current on entry.
            _detectingVenueTask = new VenueDetectionTask(_log, _adapter, _networkName, PostEvent);
            _detectingVenueTask.Start();
        }

        /// <summary>
        /// Assumes OnEnterDetectingVenue ran, since it calls Stop on the task without a null check.
        /// </summary>
        protected virtual void OnExitDetectingVenue()
        {
            _detectingVenueTask.Stop();
            _detectingVenueTask = null;
        }

        /// <summary>
        /// When VenueInfo is set, its description, id and type are copied into a VenueDetectInfo
        /// and sent with the final Connected report; otherwise the state info is null.
        /// </summary>
        protected virtual void OnEnterConnected()
        {
            _isHotConnect = false;

            VenueDetectInfo venueInfo = null;

            if (VenueInfo != null)
            {
                venueInfo = new VenueDetectInfo(VenueInfo.Description,
                                                VenueInfo.Id,
                                                VenueInfo.Type);
            }

            NotifyConnectionManagerState(ConnectionState.Connected, venueInfo, true);
        }

        protected virtual void OnEnterDisconnecting()
        {
            NotifyConnectionManagerState(ConnectionState.Disconnecting, false);
        }

        protected virtual void OnEnterLinkDisconnecting()
        {
            NotifyConnectionManagerState(ConnectionState.LinkDisconnecting, false);
        }

        /// <summary>
        /// Compares with the AdapterId equality operator, so events from other adapters are
        /// filtered out by the handlers below.
        /// </summary>
        protected bool IsMyEvent(AdapterId adapterGuid)
        {
            return adapterGuid == AdapterID;
        }

        /// <summary>
        /// Returns false for another adapter's event; otherwise adopts the event's network name and
        /// returns true.
        /// </summary>
        protected bool OnLinkSensed(AbstractLinkSensedEvent evt)
        {
            if (!IsMyEvent(evt.AdapterGUID)) return false;

            NetworkName = evt.NetworkName;

            return true;
        }

        protected bool OnLinkConnecting(AbstractLinkEvent evt)
        {
            if (!IsMyEvent(evt.AdapterGUID)) return false;

            NetworkName = evt.NetworkName;
            return true;
        }

        protected bool OnAcquiringIP(AbstractAcquiringIPEvent evt)
        {
            if (!IsMyEvent(evt.AdapterGUID)) return false;

            NetworkName = evt.NetworkName;
            return true;
        }

        /// <summary>
        /// Only checks ownership; the network name stays as it was.
        /// </summary>
        protected bool OnLinkLocal(AbstractLinkLocalEvent evt)
        {
            if (!IsMyEvent(evt.AdapterGUID)) return false;

            return true;
        }

        /// <summary>
        /// No adapter check is made, since this nested event type can only come from this machine
        /// or its subclasses.
        /// </summary>
        protected bool OnLinkedUp(_LinkedUpEvent evt)
        {
            return true;
        }

		/// <summary>
		/// Example: with networks [A, B], A becomes OpenMobileNetwork and NetworkName, while both A
		/// and B are logged with their iSEEL flag, provider and auth method. An empty list throws
		/// at index 0.
		/// </summary>
		protected virtual bool OnConnectRequest(_ConnectRequestEvent evt)
        {
            _isHotConnect = true;

            // Pass the highest priority network (first in the list) to the CM.
            var matchingNetworks = evt.MatchingNetworks;
            var target = matchingNetworks[0];
            OpenMobileNetwork openMobileNetwork = target.OpenMobileNetwork;
            AuthenticationInfo authInfo = target.AuthenticationInfo;

            OpenMobileNetwork = openMobileNetwork;
            NetworkName = openMobileNetwork.NetworkName;

            // Passwords are logged only as "<empty>" or "<not empty>", never as their values.
            string passwordState = string.IsNullOrEmpty(authInfo.Password) ? "<empty>" : "<not empty>";
            string formattedPasswordState = string.IsNullOrEmpty(authInfo.FormattedPassword) ? "<empty>" : "<not empty>";

            StringBuilder sb = new StringBuilder();

            foreach (AuthenticatedNetwork x in matchingNetworks)
            {
                OpenMobileNetwork net = x.OpenMobileNetwork;
                sb.AppendFormat("{{iSEELEnabled={0}, NetworkProvider={1}, AuthMethod={2}}} ",
                    net.DiriSEELEnabled, net.NetworkProvider, net.DirAuthMethod);
            }

            _log.Info("OnConnectRequest: UserName={0}, FormattedUsername={1}, Password={2}, FormattedPassword={3}, DomainName={4}, RequestedAuthMethod={5} Networks=[{6}]",
                                authInfo.Username, authInfo.FormattedUsername, passwordState, formattedPasswordState, authInfo.Domain, evt.RequestedAuthMethod, sb.ToString());

            return true;
        }

        /// <summary>
        /// Records a LINK_CONNECT troubleshoot entry with the network name after adopting that
        /// name.
        /// </summary>
        protected virtual bool OnLinkConnected(AbstractLinkConnectedEvent evt)
        {
            if (!IsMyEvent(evt.AdapterGUID)) return false;

            NetworkName = evt.NetworkName;

            _troubleShootLog.TroubleshootInfo("LINK_CONNECT", evt.NetworkName);
            
            return true;
        }

        /// <summary>
        /// Logs LINK_DISCONNECT for any event from this adapter, but returns true only when the
        /// event's Name is exactly "LinkDisconnected".
        /// </summary>
        protected virtual bool OnLinkDisconnected(AbstractLinkDisconnectedEvent evt)
        {
            if (!IsMyEvent(evt.AdapterGUID)) return false;

            _troubleShootLog.TroubleshootInfo("LINK_DISCONNECT");
            return evt.Name == "LinkDisconnected";
        }

        protected virtual bool OnVenueDetected(_VenueDetectedEvent evt)
        {
            VenueInfo = evt.VenueInfo;
            return true;
        }
        
        /// <summary>
        /// Reporting the failure also clears _isHotConnect through NotifyConnectionManagerFailure.
        /// </summary>
        protected  virtual bool OnLinkFailed(_LinkFailedEvent evt)
        {
            ReportLinkFailure(evt.Category);
            return true;
        }

        /// <summary>
        /// Records the restore flag for later use and ends any hot-connect attempt.
        /// </summary>
        protected virtual bool OnDisconnectRequest(_DisconnectRequestEvent evt)
        {
            RememberToRestore = evt.RememberToRestore;
            _isHotConnect = false;

            return true;
        }

        /// <summary>
        /// Used for the Disconnected-state transition registered in the constructor.
        /// </summary>
        protected virtual bool OnIgnoreDisconnectRequest(_DisconnectRequestEvent evt)
        {
            NotifyConnectionManagerState(ConnectionState.Disconnected, true);
            return true;
        }

        protected virtual bool OnIgnoreConnectRequest(_ConnectRequestEvent evt)
        {
            return true;
        }

        protected virtual bool OnPause(_PauseEvent evt)
        {
            return true;
        }

        protected virtual bool OnResume(_ResumeEvent evt)
        {
            return true;
        }

        /// <summary>
        /// Subclasses that read ConnectingNetwork must override this; the base version fails and
        /// returns null.
        /// </summary>
        protected virtual Network GetConnectingNetwork()
        {
            Logic.Fail("Not implemented by concerned state machine...");
            return null;
        }

        /// <summary>
        /// Relies on NetworkInterface, which is null for non-LAN adapters.
        /// </summary>
        protected virtual bool AmILinked()
        {
            AmILinkedUp amILinkedUp = new AmILinkedUp();
            return amILinkedUp.AmILinked(NetworkInterface);
        }

        #region Status Reporting

        /// <summary>
        /// Wraps the category in a LinkFailureInfo and reports it as ConnectionFailure.LinkFailure.
        /// </summary>
        protected void ReportLinkFailure(LinkFailureCategory category)
        {
            LinkFailureInfo info = new LinkFailureInfo(category);
            ReportConnectionFailure(ConnectionFailure.LinkFailure, info);
        }

        protected void ReportConnectionFailure(ConnectionFailure failureReason, AbstractConnectionFailureInfo failureInfo = null)
        {
            NotifyConnectionManagerFailure(failureReason, failureInfo);
        }

        #endregion

        #region ConnectionManager Notifications

        protected void NotifyConnectionManagerState(ConnectionState connectionState, bool isFinalState = false)
        {
            NotifyConnectionManagerState(connectionState, null, isFinalState);
        }

        /// <summary>
        /// The UniqueNetworkId is rebuilt on each call, so every report carries whatever
        /// NetworkName holds at that moment.
        /// </summary>
        protected void NotifyConnectionManagerState(ConnectionState connectionState, AbstractConnectionStateInfo stateInfo, bool isFinalState = false)
        {
            Logic.Assert(AdapterID != null, "Empty AdapterId");
            Logic.Assert(!string.IsNullOrEmpty(NetworkName), "Empty NetworkName");

            UniqueNetworkId uniqueNetworkId = new UniqueNetworkId(this.AdapterID, NetworkName, MediaType);

            _connectionStateReporting.ReportConnectionState(uniqueNetworkId, connectionState, stateInfo, isFinalState);
        }

        /// <summary>
        /// Every failure report also ends a hot-connect attempt.
        /// </summary>
        protected void NotifyConnectionManagerFailure(ConnectionFailure failure, AbstractConnectionFailureInfo failureInfo)
        {
            Logic.Assert(AdapterID != null, "Empty AdapterId");
            Logic.Assert(!string.IsNullOrEmpty(NetworkName), "Empty NetworkName");

            _isHotConnect = false;

            UniqueNetworkId uniqueNetworkId = new UniqueNetworkId(this.AdapterID, NetworkName, MediaType);

            _connectionStateReporting.ReportConnectionFailure(uniqueNetworkId, failure, failureInfo);
        }

        /// <summary>
        /// Hands the post-connect launch URL to the reporting interface under the same network id
        /// as the state reports.
        /// </summary>
        protected void NotifyConnectionManagerLaunchUrl(string launchUrl)
        {
            Logic.Assert(AdapterID != null, "Empty AdapterId");
            Logic.Assert(!string.IsNullOrEmpty(NetworkName), "Empty NetworkName");

            UniqueNetworkId uniqueNetworkId = new UniqueNetworkId(this.AdapterID, NetworkName, MediaType);

            _connectionStateReporting.SetPostConnectLaunchUrl(uniqueNetworkId, launchUrl);
        }

        #endregion

        /// <summary>
        /// Overwrites the name only when the helper returns a non-empty string; otherwise the
        /// current name, such as UnknownNetworkName, is kept, which also avoids the setter's
        /// assertion.
        /// </summary>
        private void TrySetNetworkName()
        {
            string networkName = ConnectionStateMachineHelpers.GetNetworkName(AdapterID);
            if (!string.IsNullOrEmpty(networkName))
            {
                NetworkName = networkName;
            }
        }
    }
}
