/*
 * Drives an Ethernet adapter's connection through a table-driven state machine, from link
 * detection to an authenticated connection with a detected venue. The constructor attaches state
 * entry and exit handlers and event-typed transitions to the base machine. Adapter events and
 * internal events sent through MobilityEngineEventDispatcher then move it between states. Entering
 * LinkConnected or Connected starts a background thread that polls about every ten seconds and
 * dispatches the event that leaves that state, so the two pollers hand off to each other.
 * _amIOnRetryCount is shared by OnEnterAnyState and the LinkConnected poller to cap repeated AmIOn
 * rechecks.
 */
using System;
using System.Threading;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.Authentication;
using sydeTix.Ethernet;
using sydeTix.Ethernet.Events;
using sydeTix.Logger;
using sydeTix.NetworkStructs;
using sydeTix.StateMachine;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.ConnectionsManager
{
    public class EnetConnectionStateMachine : AbstractAuthenticatedStateMachine,
                                              IEthernetConnectionStatemachine
    {
        /// <summary>
        /// Counts AmIOn rechecks started by the LinkConnected poller; it is reset on entering any
        /// state except CheckingAmIOn and LinkConnected, so it survives the loop between those two
        /// states.
        /// </summary>
        private int _amIOnRetryCount;

        public EnetConnectionStateMachine(ENetAdapter adapter, IConnectionStateReporting connectionManager) : base("EnetConnSM", adapter, connectionManager)
        {
            // Entry and exit handlers are attached before any transition is added; the transitions
            // below decide which of these handlers run.
            base.States[ConnectionStates.Disconnected].OnEnter += OnEnterDisconnected;
            base.States[ConnectionStates.LinkSensed].OnEnter += OnEnterLinkSensed;
            base.States[ConnectionStates.AcquiringIP].OnEnter += OnEnterAcquiringIP;
            base.States[ConnectionStates.LinkLocal].OnEnter += OnEnterLinkLocal;
            base.States[ConnectionStates.Authenticating].OnEnter += OnEnterAuthenticating;
            base.States[ConnectionStates.Authenticating].OnExit += OnExitAuthenticating;
            base.States[ConnectionStates.WaitingForCredentials].OnEnter += OnEnterWaitingForCredentials;
            base.States[ConnectionStates.PreAmIOn].OnEnter += OnEnterPreAmIOn;
            base.States[ConnectionStates.CheckingAmIOn].OnEnter += OnEnterCheckingAmIOn;
            base.States[ConnectionStates.CheckingAmIOn].OnExit += OnExitCheckingAmIOn;
            base.States[ConnectionStates.DetectingVenue].OnEnter += OnEnterDetectingVenue;
            base.States[ConnectionStates.DetectingVenue].OnExit += OnExitDetectingVenue;
            base.States[ConnectionStates.LinkConnected].OnEnter += OnEnterLinkConnected;
            base.States[ConnectionStates.Connected].OnEnter += OnEnterConnected;
            base.States[ConnectionStates.Disconnecting].OnEnter += OnEnterDisconnecting;

            // Each entry maps an event type arriving in a given state to a target state and a rule
            // method run for the transition.
            base.AddTransition<EthernetLinkSensedEvent>(ConnectionStates.Disconnected, ConnectionStates.LinkSensed, OnLinkSensed);
            base.AddTransition<EthernetAcquiringIPEvent>(ConnectionStates.Disconnected, ConnectionStates.AcquiringIP, OnAcquiringIP);
            // From Disconnected, a LinkConnected event or _LinkedUpEvent goes straight to
            // CheckingAmIOn, while from AcquiringIP or LinkLocal the same event passes through
            // PreAmIOn first.
            base.AddTransition<EthernetLinkConnectedEvent>(ConnectionStates.Disconnected, ConnectionStates.CheckingAmIOn, OnLinkConnected);
            base.AddTransition<_LinkedUpEvent>(ConnectionStates.Disconnected, ConnectionStates.CheckingAmIOn, OnLinkedUp);
            base.AddTransition<EthernetLinkLocalEvent>(ConnectionStates.Disconnected, ConnectionStates.LinkLocal, OnLinkLocal);

            base.AddTransition<EthernetAcquiringIPEvent>(ConnectionStates.LinkSensed, ConnectionStates.AcquiringIP, OnAcquiringIP);

            base.AddTransition<EthernetLinkConnectedEvent>(ConnectionStates.AcquiringIP, ConnectionStates.PreAmIOn, OnLinkConnected);
            base.AddTransition<EthernetLinkLocalEvent>(ConnectionStates.AcquiringIP, ConnectionStates.LinkLocal, OnLinkLocal);

            base.AddTransition<EthernetLinkConnectedEvent>(ConnectionStates.LinkLocal, ConnectionStates.PreAmIOn, OnLinkConnected);

            // PreAmIOn branches two ways: _ProceedAmIOnEvent runs the AmIOn check, while
            // _IgnoreAmIOnEvent skips it and goes directly to venue detection.
            base.AddTransition<_ProceedAmIOnEvent>(ConnectionStates.PreAmIOn, ConnectionStates.CheckingAmIOn, OnProceedAmIOnEvent);
            base.AddTransition<_IgnoreAmIOnEvent>(ConnectionStates.PreAmIOn, ConnectionStates.DetectingVenue, OnIgnoreAmIOn);

            // CheckingAmIOn has three outcomes: a qualified link falls back to LinkConnected, an
            // AmIOn result moves on to venue detection, and auto-authentication starts the
            // authenticator.
            base.AddTransition<_QualifiedLinkedUpEvent>(ConnectionStates.CheckingAmIOn, ConnectionStates.LinkConnected, OnQualifiedLinkedUp);
            base.AddTransition<_IAmOnEvent>(ConnectionStates.CheckingAmIOn, ConnectionStates.DetectingVenue, OnIAmOn);
            base.AddTransition<_AutoAuthenticateEvent>(ConnectionStates.CheckingAmIOn, ConnectionStates.Authenticating, OnAutoAuthenticate);
            base.AddTransition<_AutoAuthenticateEvent>(ConnectionStates.LinkConnected, ConnectionStates.Authenticating, OnAutoAuthenticate);
            // A connect request from LinkConnected restarts the path at PreAmIOn, and a status
            // refresh re-runs the AmIOn check.
            base.AddTransition<_ConnectRequestEvent>(ConnectionStates.LinkConnected, ConnectionStates.PreAmIOn, OnConnectRequest);
            base.AddTransition<_RefreshStatusEvent>(ConnectionStates.LinkConnected, ConnectionStates.CheckingAmIOn, OnRefreshStatus);
            base.AddTransition<_PauseEvent>(ConnectionStates.CheckingAmIOn, ConnectionStates.Paused, OnPause);
            base.AddTransition<_PauseEvent>(ConnectionStates.LinkConnected, ConnectionStates.Paused, OnPause);
            base.AddTransition<_ResumeEvent>(ConnectionStates.Paused, ConnectionStates.LinkConnected, OnResume);

            // A connect request that arrives while authenticating runs OnConnectRequest without
            // leaving Authenticating.
            base.AddTransition<_ConnectRequestEvent>(ConnectionStates.Authenticating, NoStateTransition, OnConnectRequest);
            base.AddTransition<_WrongCredentialsEvent>(ConnectionStates.Authenticating, ConnectionStates.WaitingForCredentials, OnWrongCredentials);
            base.AddTransition<_AuthenticationSuccessEvent>(ConnectionStates.Authenticating, ConnectionStates.DetectingVenue, OnAuthenticationSuccess);
            base.AddTransition<_NewAuthenticationRequiredEvent>(ConnectionStates.Authenticating, ConnectionStates.LinkConnected, OnNewAuthenticationRequired);
            // Failover targets Authenticating itself, so the machine stays in the same state while
            // the rule method runs.
            base.AddTransition<_AuthenticationFailoverEvent>(ConnectionStates.Authenticating, ConnectionStates.Authenticating, OnAuthenticationFailover);
            base.AddTransition<_AuthenticationFailureEvent>(ConnectionStates.Authenticating, ConnectionStates.LinkConnected, OnAuthenticationFailure);

            base.AddTransition<_UserCredentialsProvidedEvent>(ConnectionStates.WaitingForCredentials, ConnectionStates.Authenticating, OnReAuthenticate);

            base.AddTransition<_VenueDetectedEvent>(ConnectionStates.DetectingVenue, ConnectionStates.Connected, OnVenueDetected);

            base.AddTransition<_LogoffNotApplicableEvent>(ConnectionStates.Disconnecting, ConnectionStates.LinkConnected, OnAuthenticationLogoffNotApplicable);
            base.AddTransition<_AuthenticatorClosedEvent>(ConnectionStates.Disconnecting, ConnectionStates.LinkConnected, OnAuthenticatorClosed);
            // A repeated disconnect request while already Disconnecting is mapped to no state
            // change and an empty rule.
            base.AddTransition<_DisconnectRequestEvent>(ConnectionStates.Disconnecting, NoStateTransition, EmptyTransitionRule);

            // Once in Exiting, either a logoff-not-applicable result or an authenticator-closed
            // result finishes at Exit.
            base.AddTransition<_LogoffNotApplicableEvent>(ConnectionStates.Exiting, ConnectionStates.Exit, EmptyTransitionRule);

            base.AddTransition<_AuthenticatorClosedEvent>(ConnectionStates.Exiting, ConnectionStates.Exit, EmptyTransitionRule);

            // AnyState entries apply the same event from every state: disconnect, link loss and
            // logoff-and-exit.
            base.AddTransition<_DisconnectRequestEvent>(AnyState, ConnectionStates.Disconnecting, OnDisconnectRequest);
            base.AddTransition<EthernetLinkDisconnectedEvent>(AnyState, ConnectionStates.Disconnected, OnLinkDisconnected); 
            base.AddTransition<_LogoffAndExitRequestEvent>(AnyState, ConnectionStates.Exiting, OnLogoffAndExitRequest);
            base.AddTransition<_LogoffAndExitRequestEvent>(AnyState, ConnectionStates.Exit, EmptyTransitionRule);

            // These three events come from the periodic poller threads below and move the machine
            // between LinkConnected, Connected and CheckingAmIOn.
            base.AddTransition<_PeriodicCheckLoggedOffEvent>(ConnectionStates.Connected, ConnectionStates.LinkConnected, OnPeriodicCheckLoggedOff);  
            base.AddTransition<_PeriodicCheckLoggedOnEvent>(ConnectionStates.LinkConnected, ConnectionStates.Connected, OnPeriodicCheckLoggedOn);
            base.AddTransition<_PeriodicCheckAmIOnEvent>(ConnectionStates.LinkConnected, ConnectionStates.CheckingAmIOn, OnPeriodicCheckAmIOn);

        }      

        protected override void OnEnterAnyState()
        {
            // Example: in the sequence LinkConnected, CheckingAmIOn, LinkConnected, the count
            // keeps its value, but entering Connected or Disconnected sets it back to 0.
            switch ((ConnectionStates) CurrentState)
            {
                case ConnectionStates.CheckingAmIOn:
                case ConnectionStates.LinkConnected:
                    break;

                default:
                    _amIOnRetryCount = 0;
                    break;
            }
            base.OnEnterAnyState();
        }


        protected override void OnEnterLinkConnected()
        {
            base.OnEnterLinkConnected();

            //
            // Create eventing thread to check periodically to see if user is logged on, and dispatch event
            //
            Thread newThr = ManagedThread.CreateThread("EnetPeriodicCheckLoggedOn", EnetPeriodicCheckLoggedOn);
            // A background thread does not keep the process alive; the poller also ends on its own
            // once the state is no longer LinkConnected.
            newThr.IsBackground = true;
            newThr.Start();
        }


        protected override void OnEnterConnected()
        {
            base.OnEnterConnected();
            //
            // Create eventing thread to check periodically to see if user is logged out, and dispatch event
            //
            Thread newThr = ManagedThread.CreateThread("EnetPeriodicCheckLoggedOff", EnetPeriodicCheckLoggedOff);
            newThr.IsBackground = true;
            newThr.Start();
        }

        /// <summary>
        /// Returns true when another AmIOn check should be dispatched; each call below the cap
        /// spends one retry.
        /// </summary>
        private bool PeriodicCheckRedirectionUnavailable()
        {
            // Caps retries at three. Calls made with the count at 0, 1 and 2 raise it to 1, 2 and
            // 3 and query redirection; the fourth call returns false without querying.
            if (_amIOnRetryCount >= 3)
                return false;

            _amIOnRetryCount++;
            _log.Info("_amIOnRetryCount={0}", _amIOnRetryCount);
            // An AmIOn recheck is requested only when no redirection is detected.
            return !IsRedirectionDetected();
        }

        protected override void SettleOnStartUp()
        {
            AbstractAdapterEvent mobilityEvent = null;
            
            AdapterState adapterState = _adapter.CurrentState;

            ENetAdapter ethAdapter = _adapter as ENetAdapter;

            // Builds the event for the adapter's state at startup so the machine catches up with a
            // link that already exists. LinkLocal sends a LinkLocal event named
            // "LinkLocal". NotFound and any unlisted state send nothing and only log an error.
            switch (adapterState)
            {
                case AdapterState.LinkSensed:
                    mobilityEvent = new EthernetLinkSensedEvent("LinkSensed", AdapterID,
                                                                ethAdapter.DeviceInfo.Description,
                                                                ethAdapter.DeviceInfo.FriendlyName);
                    break;
                case AdapterState.AcquiringIP:
                    mobilityEvent = new EthernetAcquiringIPEvent("AcquiringIP", AdapterID,
                                                                ethAdapter.DeviceInfo.Description,
                                                                ethAdapter.DeviceInfo.FriendlyName);
                    break;
                case AdapterState.LinkLocal:
                    mobilityEvent = new EthernetLinkLocalEvent("LinkLocal", AdapterID,
                                                                ethAdapter.DeviceInfo.Description,
                                                                ethAdapter.DeviceInfo.FriendlyName);
                    break;
                case AdapterState.LinkConnected:
                    mobilityEvent = new EthernetLinkConnectedEvent("LinkConnected", AdapterID,
                                                                ethAdapter.DeviceInfo.Description,
                                                                ethAdapter.DeviceInfo.FriendlyName);
                    break;

                // NotFound logs here and then also reaches the error log below, because no event
                // is built for it.
                case AdapterState.NotFound:
                    _log.Info("Unexpected state during start up or maybe a race condition...");
                    break;
            }
            // Only the adapter states with a matching case produce an event; the dispatched event
            // then drives the transitions registered in the constructor.
            if (mobilityEvent != null)
            {
                _log.Info("EnetConnectionStateMachine Startup: Ethernet adapter state {0} : Sending event {1}", adapterState, mobilityEvent.Name);
                MobilityEngineEventDispatcher.DispatchEvent(mobilityEvent);
            }
            else
            {
                _log.Error("EnetConnectionStateMachine Startup: Ethernet adapter state {0}", adapterState);
            }

        }

        //
        // EnetPeriodicCheckLoggedOff and EnetPeriodicCheckLoggedOn should never be called independently at 
        // the same time. Implicitly there state transition guarantees that. If LinkConnected state we know for sure 
        // we are not logged in so EnetPeriodicCheckLoggedOff() is not called. If in Connected state we know for sure
        // we have logged on.
        //
        private void EnetPeriodicCheckLoggedOff()
        {
            DateTime dt = DateTime.UtcNow;
            while(true)
            {
                // Waking every second lets the thread notice a state change within about a second,
                // while the real check runs far less often.
                Thread.Sleep(1 * 1000);
                if (ConnectionStates.Connected != (ConnectionStates) CurrentState)
                {
                    _log.Info("Exiting EnetPeriodicCheckLoggedOff ConnectionState is not Connected");
                    return;
                }
                // Skips the check until ten seconds have passed since dt. Example: a thread
                // started at t=0 skips the wakes at 1 to 9 s and first checks at about 10 s.
                if (DateTime.UtcNow < dt + new TimeSpan(0, 0, 10))
                    continue;
                // On a detected logoff, the event moves Connected to LinkConnected, and entering
                // LinkConnected starts the logon poller.
                if(PeriodicCheckLoggedOff())
                {
                    MobilityEngineEventDispatcher.DispatchEvent(
                        new _PeriodicCheckLoggedOffEvent() {AdapterGUID = AdapterID});
                    //
                    // exit thread as the state machine's logoff event transition is going to force 
                    // creating eventing thread to check for logon event once loggedoff.
                    //
                    return;
                }
                // Restarting the ten-second window after each negative check spaces the checks
                // about ten seconds apart.
                dt = DateTime.UtcNow;
            }
        }

        private void EnetPeriodicCheckLoggedOn()
        {
            DateTime dt = DateTime.UtcNow;
            while(true)
            {
                Thread.Sleep(1 * 1000);
                if (ConnectionStates.LinkConnected != (ConnectionStates)CurrentState)
                {
                    _log.Info("Exiting EnetPeriodicCheckLoggedOn ConnectionState is not LinkConnected");
                    return;
                }
                // Same one-second wake and ten-second spacing as the logoff poller.
                if (DateTime.UtcNow < dt + new TimeSpan(0, 0, 10))
                    continue;

                var status = PeriodicCheckLoggedOn();

                // A logon moves LinkConnected to Connected, and entering Connected starts the
                // logoff poller, so this thread ends.
                if (status == PeriodicCheckLogonStatus.LoggedOn)
                {
                    MobilityEngineEventDispatcher.DispatchEvent(
                        new _PeriodicCheckLoggedOnEvent() {AdapterGUID = AdapterID});
                    //
                    // exit thread as the state machine's logon event transition is going to force creating eventing 
                    // thread to check for logoff event once loggedon.
                    //
                    return;
                }
                // When the user is not logged on, the poller may instead request an AmIOn recheck
                // (LinkConnected to CheckingAmIOn), at most three times before the count is reset.
                if (PeriodicCheckRedirectionUnavailable())
                {
                    MobilityEngineEventDispatcher.DispatchEvent(
                        new _PeriodicCheckAmIOnEvent { AdapterGUID = AdapterID });
                    return;
                }
                // Neither event was sent, so the thread keeps polling with a fresh ten-second
                // window.
                dt = DateTime.UtcNow;
            }
        }

        protected override Network GetConnectingNetwork()
        {
            // The network stays null unless the scan-list call reports ERROR_SUCCESS and Find
            // yields a match.
            ENetAdapter enetAdapter = _adapter as ENetAdapter;
            NetworkList networkList = new NetworkList();
            Network network = null;
            string connectingNetworkName = enetAdapter.NetworkName;

            if (enetAdapter.GetScanList(ref networkList) == Constants.EnumErrorCode.ERROR_SUCCESS)
                network = networkList.Find(delegate(Network o)
                                                {
                                                    // The match is on the network name only, compared
                                                    // with string.CompareTo equal to zero, against the
                                                    // adapter's current NetworkName.
                                                    return (connectingNetworkName.CompareTo(o.NetworkName) == 0);
                                                });

            return network;
        }


        /// <summary>
        /// Fixed name that this machine supplies to the base class for this property.
        /// </summary>
        protected override string UnknownNetworkName
        {
            get { return "Ethernet"; }
        }
    }

    /// <summary>
    /// Wraps an ExternalAuthenticationFailure so it can be passed where an
    /// IAuthenticationFailureObject is expected; the message is the wrapped value's ToString.
    /// </summary>
    public class ExternalAuthenticationFailureObject : IAuthenticationFailureObject
    {
        public readonly ExternalAuthenticationFailure NativeError;

        public ExternalAuthenticationFailureObject(ExternalAuthenticationFailure failure)
        {
            NativeError = failure;
        }
 
        public string GetMessage()
        {
            return NativeError.ToString();
        }
    }

    public class ExternalAuthenticationCloseResultObject : IAuthenticationCloseResultObject
    {
        public readonly ExternalAuthenticationCloseResult NativeResult;
      
        public ExternalAuthenticationCloseResultObject(ExternalAuthenticationCloseResult result)
        {
            NativeResult = result;
        }
        /// <summary>
        /// Reports success whatever the wrapped close result is.
        /// </summary>
        public bool IsSuccessful()
        {
            return true;
        }
        public string GetMessage()
        {
            return NativeResult.ToString();
        }
    }
}
