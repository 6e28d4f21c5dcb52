using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;

using sydeTix;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.StateMachine;
using sydeTix.galroLor;
using sydeTix.MobilityServiceMediaManager;
using sydeTix.WiFi;
using sydeTix.WiFi.Events;
using sydeTix.OCRConfigMgr;
using sydeTix.NetworkStructs;

namespace sydeTix.ConnectionsManager {
	/// <summary>
	/// The finite state machine for WiFi connection.
	/// </summary>
	public class WifiConnectionStateMachine : AbstractAuthenticatedStateMachine, IWiFiConnectionStatemachine {
		public string SecurityKey { get; set; }

		/// <summary>
		/// Milliseconds: 150 * 1000 = 150000, which is passed to DateTime.AddMilliseconds in
		/// WiFiCheckBrowserProcess.
		/// </summary>
		private const double BROWSER_CHECK_MAX_TIME = 150 * 1000; //150 seconds
		private int _keyIndex;

		public int KeyIndex {
			get {
				return _keyIndex;
			}
			set {
				// Values below 1 are raised to 1, so 0 or a negative directory index becomes 1;
				// for example, 0 becomes 1 and 3 stays 3.
				_keyIndex = Math.Max(value, 1);
			}
		}

		private System.Threading.ManualResetEvent _exitWebBrowserCheckEvent;
		private readonly WifiAdapter _wifiAdapter;
		/// <summary>
		/// Set while LinkConnecting waits for campus user credentials. OnTimeoutLinkConnecting
		/// returns false while it is set, so the one-minute timeout does not drop the link during
		/// that wait.
		/// </summary>
		private bool _isWaitingForCampusInfo;

		public WifiConnectionStateMachine( WifiAdapter adapter, IConnectionStateReporting connectionManager ) : base( "WifiConnSM", adapter, connectionManager ) {
			_keyIndex = 1;			
			_wifiAdapter = adapter;

			// Registered on the machine as a whole, not on a single state, so the browser thread
			// is stopped however the machine ends.
			this.OnExit += new StateMachine.StateDelegate(OnExitWifiConnectionStateMachine);
			//															   
			/*****************************************************************************/
			// Attach Event handler routines to states.                                  
			//																			   
			base.States[ConnectionStates.Disconnected].OnEnter += new StateDelegate( OnEnterDisconnected );
			base.States[ConnectionStates.LinkConnecting].OnEnter += new StateDelegate( OnEnterLinkConnecting );
			base.States[ConnectionStates.LinkSensed].OnEnter += new StateDelegate( OnEnterLinkSensed );
			base.States[ConnectionStates.WaitingForNetworkKey].OnEnter += new StateDelegate( OnEnterWaitingForNetworkKey );
			base.States[ConnectionStates.AcquiringIP].OnEnter += new StateDelegate( OnEnterAcquiringIP );
			base.States[ConnectionStates.LinkLocal].OnEnter += new StateDelegate( OnEnterLinkLocal );

			base.States[ConnectionStates.Authenticating].OnEnter += new StateDelegate( OnEnterAuthenticating );
			base.States[ConnectionStates.Authenticating].OnExit += new StateDelegate( OnExitAuthenticating );
			base.States[ConnectionStates.WaitingForCredentials].OnEnter += new StateDelegate( OnEnterWaitingForCredentials );

			base.States[ConnectionStates.PreAmIOn].OnEnter += new StateDelegate( OnEnterPreAmIOn );

			base.States[ConnectionStates.CheckingAmIOn].OnEnter += new StateDelegate( OnEnterCheckingAmIOn );
			base.States[ConnectionStates.CheckingAmIOn].OnExit += new StateDelegate( OnExitCheckingAmIOn );

			base.States[ConnectionStates.LinkConnected].OnEnter += new StateDelegate( OnEnterLinkConnected );
			base.States[ConnectionStates.LinkConnected].OnExit += new StateDelegate( OnExitLinkConnected );

			base.States[ConnectionStates.DetectingVenue].OnEnter += new StateDelegate( OnEnterDetectingVenue );
			base.States[ConnectionStates.DetectingVenue].OnExit += new StateDelegate( OnExitDetectingVenue );

			base.States[ConnectionStates.Connected].OnEnter += new StateDelegate( OnEnterConnected );

			base.States[ConnectionStates.Disconnecting].OnEnter += new StateDelegate( OnEnterDisconnecting );
			base.States[ConnectionStates.LinkDisconnecting].OnEnter += new StateDelegate( OnEnterLinkDisconnecting );
			base.States[ConnectionStates.CampusWaitingForCredentials].OnEnter += new StateDelegate(OnEnterCampusWaitingForCredentials);
			base.States[ConnectionStates.AdhocNetworkFormed].OnEnter += new StateDelegate(OnEnterAdhocNetworkFormed);

			//
			/*****************************************************************************/
			// Add transitions. 										                       
			//
			// First handle connection from disconnected.
			// LinkSense event indicates that there's something going on (like user
			// just inserted an ethernet cable). We catch it regardless and try to associate
			// somewhere if necessary.
			//
			base.AddTransition<WiFiLinkConnectingEvent>( ConnectionStates.Disconnected, ConnectionStates.LinkSensed, OnLinkSensed );
			// An inherited connection arrives here without a preceding WiFiLinkConnectingEvent, so
			// the machine goes straight to PreAmIOn.
			base.AddTransition<WiFiLinkConnectedEvent>( ConnectionStates.Disconnected, ConnectionStates.PreAmIOn, new TransitionDelegate<WiFiLinkConnectedEvent>(OnLinkConnected) );
			base.AddTransition<_ConnectRequestEvent>( ConnectionStates.Disconnected, ConnectionStates.LinkConnecting, new TransitionDelegate<_ConnectRequestEvent>(OnConnectRequest) );
			// for inheritting connection example Unity Touch
			// When we inherit a connection 'WiFiLinkConnectingEvent' is not posted but we do get 'WiFiLinkConnectedEvent'
			// next call OnLinkedUp to fire _LinkConnectedEvent and proceed with pre AmIOn calls
			base.AddTransition<_LinkedUpEvent>( ConnectionStates.Disconnected, ConnectionStates.PreAmIOn, new TransitionDelegate<_LinkedUpEvent>(OnLinkedUp) );
			// over wireless network, we can get WiFiLinkLocalEvent instead of WiFiLinkConnectedEvent while
			// the user key away
			base.AddTransition<WiFiLinkLocalEvent>(ConnectionStates.Disconnected, ConnectionStates.LinkLocal, new TransitionDelegate<WiFiLinkLocalEvent>(OnLinkLocal));

			base.AddTransition<WiFiAcquireIPEvent>( ConnectionStates.Disconnected, ConnectionStates.AcquiringIP, new TransitionDelegate<WiFiAcquireIPEvent>(OnAcquiringIP) );

			/*****************************************************************************/
			// Handle connection from "LinkConnecting" state.
			// give credentials
			base.AddTransition<_WiFiNetworkKeyRequiredEvent>( ConnectionStates.LinkConnecting, ConnectionStates.WaitingForNetworkKey, OnWiFiKeyRequired );
			// Life goes on...
			base.AddTransition<WiFiLinkConnectingEvent>( ConnectionStates.LinkConnecting, ConnectionStates.LinkSensed, new TransitionDelegate<WiFiLinkConnectingEvent>(OnLinkSensed) );
			base.AddTransition<WiFiLinkConnectedEvent>( ConnectionStates.LinkConnecting, ConnectionStates.PreAmIOn, new TransitionDelegate<WiFiLinkConnectedEvent>(OnLinkConnected) );
			base.AddTransition<WiFiAcquireIPEvent>( ConnectionStates.LinkSensed, ConnectionStates.AcquiringIP, new TransitionDelegate<WiFiAcquireIPEvent>(OnAcquiringIP) );
			// for inheritting connection example Unity Touch
			base.AddTransition<WiFiLinkLocalEvent>(ConnectionStates.AcquiringIP, ConnectionStates.LinkLocal, new TransitionDelegate<WiFiLinkLocalEvent>(OnLinkLocal));
			// after this, we expect WiFiLinkConnectedEvent if we get an IP or WiFiAcquireIPEvent if we don't
			base.AddTransition<WiFiLinkConnectedEvent>(ConnectionStates.AcquiringIP, ConnectionStates.PreAmIOn, new TransitionDelegate<WiFiLinkConnectedEvent>(OnLinkConnected));
			base.AddTransition<WiFiLinkConnectedEvent>(ConnectionStates.LinkLocal, ConnectionStates.PreAmIOn, new TransitionDelegate<WiFiLinkConnectedEvent>(OnLinkConnected));
			// AdapterState == LinkConnectionFailed or
			// GetConnectedNetworkSSID() failed
			base.AddTransition<WiFiLinkConnectionFailedEvent>( ConnectionStates.LinkConnecting, ConnectionStates.Disconnected, OnWiFiLinkFailed );
			// this is a legacy (GNA days) event.
			base.AddTransition<_LinkFailedEvent>( ConnectionStates.LinkConnecting, ConnectionStates.Disconnected, new TransitionDelegate<_LinkFailedEvent>(OnLinkFailed) );
			// They may change their mind while we are doing all this stuff
			base.AddTransition<_DisconnectRequestEvent>( ConnectionStates.LinkConnecting, ConnectionStates.Disconnected, new TransitionDelegate<_DisconnectRequestEvent>(OnNotLinkedDisconnectRequest) );
			// Registered after the transition to Disconnected for the same event and state. When
			// OnNotLinkedDisconnectRequest returns false because the adapter is still linking or
			// linked, this rule takes over and drops the link first.
			base.AddTransition<_DisconnectRequestEvent>( ConnectionStates.LinkConnecting, ConnectionStates.LinkDisconnecting, new TransitionDelegate<_DisconnectRequestEvent>(OnDisconnectRequest) );

			/*****************************************************************************/
			// Handle _WiFiNetworkKeyProvidedEvent
			base.AddTransition<_WiFiNetworkKeyProvidedEvent>( ConnectionStates.WaitingForNetworkKey, ConnectionStates.LinkConnecting, new TransitionDelegate<_WiFiNetworkKeyProvidedEvent>(OnWiFiKeyProvided) );
			// Life goes on...
			base.AddTransition<WiFiLinkConnectingEvent>( ConnectionStates.WaitingForNetworkKey, ConnectionStates.LinkSensed, new TransitionDelegate<WiFiLinkConnectingEvent>(OnLinkSensed) );
			// hmmmm, whoe cares about the expired key...
			base.AddTransition<WiFiLinkConnectedEvent>( ConnectionStates.WaitingForNetworkKey, ConnectionStates.PreAmIOn, new TransitionDelegate<WiFiLinkConnectedEvent>(OnLinkConnected) );
			// They may change their mind while we are doing all this stuff
			base.AddTransition<_DisconnectRequestEvent>( ConnectionStates.WaitingForNetworkKey, ConnectionStates.Disconnected, new TransitionDelegate<_DisconnectRequestEvent>(OnNotLinkedDisconnectRequest) );
			// Same pairing as in LinkConnecting: a direct move to Disconnected is tried first, and
			// this one applies when the adapter still holds or is building a link.
			base.AddTransition<_DisconnectRequestEvent>( ConnectionStates.WaitingForNetworkKey, ConnectionStates.LinkDisconnecting, new TransitionDelegate<_DisconnectRequestEvent>(OnDisconnectRequest) );

			/*****************************************************************************/
			// Handle connection from "LinkSensed" state.
			// Because we didn't initiate the connection in the first place, we don't post
			// _LinkConnectingEvent. It means the Udelogic that were in "Connecting" state
			// will not get a 'DidYouConnect'. Should be fine as the state machine can
			// deal with it. We'd perform the steps we need to.
			// Something interesting has happened. Either a wifi network just showed up, or
			// someone plugged in an ethernet cable or disconnected it. Regardless something
			// is going on and we'd try to get connected.

			base.AddTransition<_ConnectRequestEvent>(ConnectionStates.LinkSensed, FiniteStateMachine.NoStateTransition, OnIgnoreConnectRequest);
			// When the user pull ethernet cable (or disabled the adapter), we are stopping
			// what we are doing and wait for it to be re-enabled and plugged in (and after DHCP
			// completes).
			base.AddTransition<_DisconnectRequestEvent>( ConnectionStates.LinkSensed, ConnectionStates.LinkDisconnecting, OnDisconnectRequest );

			// OnWiFiLinkFailed accepts only this adapter's "LinkConnectionFailed" events; any
			// other name leaves the state unchanged.
			base.AddTransition<WiFiLinkConnectionFailedEvent>( ConnectionStates.LinkSensed, ConnectionStates.Disconnected, OnWiFiLinkFailed );

			base.AddTransition<WiFiLinkConnectedEvent>( ConnectionStates.LinkSensed, ConnectionStates.PreAmIOn, new TransitionDelegate<WiFiLinkConnectedEvent>(OnLinkConnected) );

			//Campus networks related
			base.AddTransition<CampusNetworkAuthFailureEvent>(ConnectionStates.LinkSensed, ConnectionStates.LinkDisconnecting, OnCampusNetworkAuthFailureEvent);
			// Both campus failure rules bring the link down from LinkSensed rather than staying in
			// it until the one-minute timeout.
			base.AddTransition<CampusNetworkConnectionFailureEvent>(ConnectionStates.LinkSensed, ConnectionStates.LinkDisconnecting, OnCampusNetworkConnectionFailureEvent); // Windows bug scenario
			base.AddTransition<CampusNetworkWrongCredentialEvent>(ConnectionStates.LinkSensed, ConnectionStates.CampusWaitingForCredentials, OnCampusWaitingForCredentialEvent); // Windows bug scenario

			/*****************************************************************************/
			// adhoc Network formed
			base.AddTransition<_WlanWifiAdhocNetworkFormedEvent>(FiniteStateMachine.AnyState, ConnectionStates.AdhocNetworkFormed, OnAdhocNetworkFormed);

			/*****************************************************************************/
			// AdhocNetworkFormed -> AcquiringIP seems odd but the pre logon connection
			// with an adhoc Network will end up here after client logic's DHCP implementation
			// this transition is to perform all the DHCP changes / networkd refresh etc
			base.AddTransition<WiFiAcquireIPEvent>(ConnectionStates.AdhocNetworkFormed, ConnectionStates.AcquiringIP, new TransitionDelegate<WiFiAcquireIPEvent>(OnAcquiringIP));
			/*****************************************************************************/
			// Decide whether to check Internet connectivity before going further.
			base.AddTransition<_ProceedAmIOnEvent>(ConnectionStates.PreAmIOn, ConnectionStates.CheckingAmIOn, new TransitionDelegate<_ProceedAmIOnEvent>(OnProceedAmIOnEvent));
			// Skips the connectivity check and goes straight to venue detection.
			base.AddTransition<_IgnoreAmIOnEvent>(ConnectionStates.PreAmIOn, ConnectionStates.DetectingVenue, new TransitionDelegate<_IgnoreAmIOnEvent>(OnIgnoreAmIOn));
			/*****************************************************************************/
			// If pre-logon is set TRUE and a connect request happens once the link is established,
			// proceed to check if client machine already has Internet connectivity
			// Get here when the sim->LinkConnect is false and Computer TCP/IP stack sees a network and a
			// response from the DHCP SERVER (will be posted as WiFiLinkConnectedEvent from client adapter)
			// if auto authenticate is true then 
			//     proceed checking the AmIOn
			// else 
			//     inform the Connection Manager that LinkConnected
			base.AddTransition<_QualifiedLinkedUpEvent>(ConnectionStates.CheckingAmIOn, ConnectionStates.LinkConnected, OnQualifiedLinkedUp);
			// This also goes along the same lines and in.
			// This is expected to be common when servers are in an internal network already in the client machine's subnet
			base.AddTransition<_IAmOnEvent>(ConnectionStates.CheckingAmIOn, ConnectionStates.DetectingVenue, OnIAmOn);
			// wireless network disappears.
			base.AddTransition<_DisconnectRequestEvent>(ConnectionStates.CheckingAmIOn, ConnectionStates.LinkDisconnecting, OnDisconnectRequest);
			// Internet was not reachable on the link, so authentication is started directly from
			// the check.
			base.AddTransition<_AutoAuthenticateEvent>(ConnectionStates.CheckingAmIOn, ConnectionStates.Authenticating, OnAutoAuthenticate);

			/*****************************************************************************/
			//handling campus network user credential request event
			base.AddTransition<WiFiLinkDisconnectedEvent>(ConnectionStates.CampusWaitingForCredentials, FiniteStateMachine.NoStateTransition, EmptyTransitionRule);
			// New credentials restart the link attempt from LinkConnecting, which runs
			// StartLinkConnecting again with the updated MatchingNetworks.
			base.AddTransition<_UserCredentialsProvidedEvent>(ConnectionStates.CampusWaitingForCredentials, ConnectionStates.LinkConnecting, OnCampusUserCredentialsProvided);
			base.AddTransition<_DisconnectRequestEvent>(ConnectionStates.CampusWaitingForCredentials, ConnectionStates.Disconnected, OnDisconnectRequest);

			/*****************************************************************************/
			// Possible transitions from "LinkConnected" state.
			// Proceed searching venue as we know that Internet is available locally.
			base.AddTransition<_IAmOnEvent>(ConnectionStates.LinkConnected, ConnectionStates.DetectingVenue, OnIAmOn);
			// Proceeed with the autho.
			base.AddTransition<_AutoAuthenticateEvent>(ConnectionStates.LinkConnected, ConnectionStates.Authenticating, OnAutoAuthenticate);
			// checking the state machine for a connect request event.
			base.AddTransition<_ConnectRequestEvent>(ConnectionStates.LinkConnected, ConnectionStates.CheckingAmIOn, OnConnectRequest);
			// accounting for the acquiring ip via pre-login sub system events
			base.AddTransition<_ConnectRequestEvent>(ConnectionStates.LinkLocal, ConnectionStates.AcquiringIP, OnConnectOnLinkLocal);
			// periodic check connectivity
			base.AddTransition<_RefreshStatusEvent>( ConnectionStates.LinkConnected, ConnectionStates.CheckingAmIOn, OnRefreshStatus );
			/*****************************************************************************/
			// Handle connection from "Authenticating" state
			//
			// Refreshing as we recieved a connect request while actively running the wifi authentication logic
			base.AddTransition<_ConnectRequestEvent>( ConnectionStates.Authenticating, FiniteStateMachine.NoStateTransition, OnConnectRequest );
			// Wrong credentials will send us back to wait for new credentials to come in.
			base.AddTransition<_WrongCredentialsEvent>( ConnectionStates.Authenticating, ConnectionStates.WaitingForCredentials, OnWrongCredentials );
			// if authentication is a success
			base.AddTransition<_AuthenticationSuccessEvent>( ConnectionStates.Authenticating, ConnectionStates.DetectingVenue, OnAuthenticationSuccess );
			// if authentication is a success, but a new authentication should be done
			base.AddTransition<_NewAuthenticationRequiredEvent>( ConnectionStates.Authenticating, ConnectionStates.LinkConnected, OnNewAuthenticationRequired );
			// if authentication is a failover
			base.AddTransition<_AuthenticationFailoverEvent>( ConnectionStates.Authenticating, ConnectionStates.Authenticating, OnAuthenticationFailover );
			// There may be authentications that fail. (without wrong credentials.)
			base.AddTransition<_AuthenticationFailureEvent>( ConnectionStates.Authenticating, ConnectionStates.LinkConnected, OnAuthenticationFailure );

			/*****************************************************************************/
			// Handle Waiting for Credentials state
			// Here we can get the credentials and go and menace...
			base.AddTransition<_UserCredentialsProvidedEvent>( ConnectionStates.WaitingForCredentials, ConnectionStates.Authenticating, OnReAuthenticate );

			/*****************************************************************************/
			// Handle Waiting for User Input state
			base.AddTransition<sydeTix.WiFi.Events._WlanUserInputRequiredEvent>( ConnectionStates.LinkSensed, ConnectionStates.WaitingForUserInput, OnUserInputRequiredEvent );
			base.AddTransition<_UserInputProvidedEvent>( ConnectionStates.WaitingForUserInput, ConnectionStates.LinkSensed, OnWlanInputProvided );
			// The Sim can disconnect while waiting for the user to provide input which can happen after terms of acceptance
			// are provided and credentials are explicitly canceled. As a result we need to go back in and drop the link.
			base.AddTransition<_DisconnectRequestEvent>( ConnectionStates.WaitingForUserInput, ConnectionStates.LinkDisconnecting, OnDisconnectRequest );
			// Under adhoc network connections the udel falls back to getting a WifiConnectionFailed event when nothing is returned back
			// Address case to be treated as a connection failure
			base.AddTransition<CampusNetworkConnectionFailureEvent>(ConnectionStates.WaitingForUserInput, ConnectionStates.LinkDisconnecting, OnCampusNetworkConnectionFailureEvent);

			// This is VenueDiscovery's reply to our query to see if we are at the venue.
			base.AddTransition<_VenueDetectedEvent>( ConnectionStates.DetectingVenue, ConnectionStates.Connected, OnVenueDetected );

			/*****************************************************************************/
			// Handle Graceful Disconnect State
			// Wait for Logoff to come in 
			// if it is not applicable .. proceed to disconnect .. otherwise let the Authenticator close and proceed with Disconnect
			base.AddTransition<_LogoffNotApplicableEvent>(ConnectionStates.Disconnecting, ConnectionStates.LinkDisconnecting, OnAuthenticationLogoffNotApplicable);
			// Now that logging off is complete we get to disconnect
			base.AddTransition<_AuthenticatorClosedEvent>(ConnectionStates.Disconnecting, ConnectionStates.LinkDisconnecting, OnAuthenticatorClosed);
			// 'Disconnecting' includes 'LinkDisconnecting'. No unnecessary requests are acknowledged in 'Disconnecting'.
			base.AddTransition<_DisconnectRequestEvent>(ConnectionStates.Disconnecting, FiniteStateMachine.NoStateTransition, EmptyTransitionRule);
			// This state is the only state in 'Disconnecting'
			base.AddTransition<_DisconnectRequestEvent>(ConnectionStates.LinkDisconnecting, FiniteStateMachine.NoStateTransition, EmptyTransitionRule);

			/*****************************************************************************/
			// Handle Exiting State
			// After logoff comes in - proceed to exit .. outside of sae state machine.
			base.AddTransition<_LogoffNotApplicableEvent>(ConnectionStates.Exiting, ConnectionStates.Exit, EmptyTransitionRule);
			// Wait for authenticator to close then exit.
			base.AddTransition<_AuthenticatorClosedEvent>(ConnectionStates.Exiting, ConnectionStates.Exit, EmptyTransitionRule);

			/*****************************************************************************/
			// Network disappeared or link disconnected in any state
			base.AddTransition<WiFiNetworkDiscoveryEvent>(FiniteStateMachine.AnyState, ConnectionStates.Disconnected, new TransitionDelegate<WiFiNetworkDiscoveryEvent>(OnNetworkDisappeared));
			// These two any-state rules are checked only after the state-specific ones above.
			// OnNetworkDisappeared passes only in WaitingForNetworkKey, and OnLinkDisconnected
			// ignores events naming another network.
			base.AddTransition<WiFiLinkDisconnectedEvent>(FiniteStateMachine.AnyState, ConnectionStates.Disconnected, new TransitionDelegate<WiFiLinkDisconnectedEvent>(OnLinkDisconnected));
			
			// ERROR_NOTDEFINED from Link posts _CampusConnectionFailedEvent rather than this
			// event, so this rule only applies when _NetworkProfileRequiredEvent is posted from
			// elsewhere.
			base.AddTransition<_NetworkProfileRequiredEvent>(ConnectionStates.LinkConnecting, ConnectionStates.Disconnected, OnCampusNetworkProfileRequired);
			base.AddTransition<_NetworkProfileProvidedEvent>(ConnectionStates.LinkConnecting, ConnectionStates.LinkConnecting, OnCampusNetworkProfileProvided);
			// The state does not change, but the flag set by the handler suspends the
			// LinkConnecting timeout until credentials or a profile arrive.
			base.AddTransition<_UserCredentialsRequiredEvent>(ConnectionStates.LinkConnecting,FiniteStateMachine.NoStateTransition, OnCampusUserCredentialsRequired);
			// A self-transition re-enters LinkConnecting, which starts a new browser check thread
			// and a new Link call using the updated MatchingNetworks.
			base.AddTransition<_UserCredentialsProvidedEvent>(ConnectionStates.LinkConnecting, ConnectionStates.LinkConnecting, OnCampusUserCredentialsProvided);
			base.AddTransition<_CampusConnectionFailedEvent>(ConnectionStates.LinkConnecting, ConnectionStates.Disconnected, OnCampusConnectionFailedEvent);

			// AbortConnecting will be handled in the OnExit*() event handlers, as the sydeTixAuthenticators 
			// need proper clean up as well if authentication is in progress.
			// The state machine needs to wait for that.
			base.AddTransition<_DisconnectRequestEvent>(FiniteStateMachine.AnyState, ConnectionStates.Disconnecting, OnDisconnectRequest);
			/*****************************************************************************/
			// Handle logoff and exit state.
			//
			// Ask Authenticator to logoff. When it's done, we'll close the Authenticator.
			base.AddTransition<_LogoffAndExitRequestEvent>(FiniteStateMachine.AnyState, ConnectionStates.Exiting, OnLogoffAndExitRequest);
			// Thanks, but we don't need it.
			base.AddTransition<_LogoffAndExitRequestEvent>(FiniteStateMachine.AnyState, ConnectionStates.Exit, EmptyTransitionRule);

			// We do periodic checks LoggedOff to exit the application in case of an unexpected logged off situation
			base.AddTransition<_PeriodicCheckLoggedOffEvent>( ConnectionStates.Connected, ConnectionStates.LinkConnected, OnPeriodicCheckLoggedOff );

			// We do periodic checks LoggedOn in case of the Captive Portal use case
			base.AddTransition< _PeriodicCheckLoggedOnEvent >( ConnectionStates.LinkConnected, ConnectionStates.Connected, OnPeriodicCheckLoggedOn );

			// GIST: We do periodic checks for QuickCheck in case of connected states.
			base.AddTransition<_PeriodicCheckAmIOnEvent>(ConnectionStates.LinkConnected, ConnectionStates.CheckingAmIOn, OnPeriodicCheckAmIOn);

			/*****************************************************************************/
			// Handle Timeouts
			// Timeout this state if waiting a minute
			base.SetTimeout( new TimeSpan( 0, 1, 0 ), ConnectionStates.LinkConnecting, ConnectionStates.LinkDisconnecting, new TimeoutDelegate(OnTimeoutLinkConnecting) );
			// Timeout this state if waiting a minute
			base.SetTimeout( new TimeSpan( 0, 1, 0 ), ConnectionStates.LinkSensed, ConnectionStates.LinkDisconnecting, new TimeoutDelegate(OnTimeoutLinkSensed) );
			// Timeout this state if waiting 30 seconds (time it takes for syscomm to respond)
			base.SetTimeout( new TimeSpan( 0, 0, 30 ), ConnectionStates.LinkDisconnecting, ConnectionStates.Disconnected, new TimeoutDelegate(OnTimeoutLinkDisconnecting) );
			// Timeout this state if waiting a minute
			base.SetTimeout( new TimeSpan( 0, 1, 0 ), ConnectionStates.WaitingForUserInput, ConnectionStates.LinkDisconnecting, new TimeoutDelegate(OnTimeoutWaitingForGenericToken) );
		}

		/// <summary>
		/// Runs when the whole state machine exits and signals the browser check thread so it does
		/// not keep running for up to 150 seconds after shutdown.
		/// </summary>
		protected void OnExitWifiConnectionStateMachine()
		{
			// The exit event only exists when OnEnterLinkConnecting ran on Windows 8 or later, and
			// it stays null if LinkConnecting was never entered, hence both checks before Set.
			if (WinVersion.Win8OrAbove)
			{
				if (_exitWebBrowserCheckEvent != null)
				{
					_exitWebBrowserCheckEvent.Set();
				}
			}
		}

		/// <summary>
		/// The base handler runs first, then the browser check thread is started, and only then is
		/// the link requested. This way probing is already disabled before the adapter starts
		/// associating.
		/// </summary>
		protected override void OnEnterLinkConnecting() {
			base.OnEnterLinkConnecting();
			_isWaitingForCampusInfo = false;
			if (WinVersion.Win8OrAbove)
			{
				ParameterizedThreadStart paramThreadStart = (obj) =>
				{
					WiFiCheckBrowserProcess();
				};

				// The event is created fresh on every entry to LinkConnecting, so a thread started
				// on an earlier entry keeps a reference to its own older event in eventArray.
				// Setting the field later only signals the newest thread; older ones stop on the
				// state check or on the 150 s limit.
				_exitWebBrowserCheckEvent = new ManualResetEvent(false);
				Thread checkBrowserThread = sydeTix.Logger.ManagedThread.CreateThread("WiFiCheckBrowserProcess", paramThreadStart);
				checkBrowserThread.IsBackground = true;
				// The argument is ignored by the lambda; ParameterizedThreadStart merely requires
				// one.
				checkBrowserThread.Start(new object());
			}
			// SecurityKey and KeyIndex were set earlier by OnConnectRequest or OnWiFiKeyProvided;
			// KeyIndex is never below 1 because of its setter.
			this.StartLinkConnecting( this.SecurityKey, this.KeyIndex );
		}

		private void OnEnterWaitingForNetworkKey() {
			NotifyConnectionManagerState( BasicStructs.ConnectionState.WaitingForNetworkKey );
		}

		private void OnEnterCampusWaitingForCredentials() {
			NotifyConnectionManagerState( BasicStructs.ConnectionState.WaitingForCredentials );
		}

		protected override void OnEnterLinkDisconnecting() {
			this.StartLinkDisconnecting();
			base.OnEnterLinkDisconnecting();
		}

		private void OnEnterAdhocNetworkFormed() {
			NotifyConnectionManagerState( BasicStructs.ConnectionState.AdhocNetworkFormed, true );
		}

		protected override void OnEnterLinkConnected() {
			base.OnEnterLinkConnected();
			// this is a local check on whether the user is still using the network
			Thread thread = sydeTix.Logger.ManagedThread.CreateThread("WiFiPeriodicCheckLoggedOn", WiFiPeriodicCheckLoggedOn);
			thread.IsBackground = true;
			thread.Start();
		}

		protected override void OnEnterConnected()
		{
			base.OnEnterConnected();
			if (WinVersion.Win8OrAbove)
			{
				BrowserProcKill.RevertOSActiveProbing();
			}
			// watch for an unusual disconnect
			Thread thread = sydeTix.Logger.ManagedThread.CreateThread("WiFiPeriodicCheckLoggedOff", WiFiPeriodicCheckLoggedOff);
			thread.IsBackground = true;
			thread.Start();
		}

		protected override void OnEnterDisconnected()
		{
			base.OnEnterDisconnected();
			if (WinVersion.Win8OrAbove)
			{
				BrowserProcKill.RevertOSActiveProbing();
			}
		}

		#region Timeout Handlers
		private bool OnTimeoutLinkDisconnecting() {
			return true;
		}

		private bool OnTimeoutLinkSensed() {
			// A link that was not started by this machine is left alone on timeout; returning
			// false keeps the state instead of moving to LinkDisconnecting.
			if ( !_isHotConnect ) {
				return false;
			}
			// handle it as LinkFailureCategory.Transient and reset the connection
			this.ReportLinkFailure( LinkFailureCategory.Transient );
			ResetConnection();
			return true;
		}

		private bool OnTimeoutWaitingForGenericToken() {
			ReportConnectionFailure( BasicStructs.ConnectionFailure.AuthenticationFailure );
			return true;
		}

		// Expecing WiFiLinkConnectingEvent and then WiFiLinkConnectedEvent.  Otherwise, something went wrong.
		private bool OnTimeoutLinkConnecting() {
			// The guard returns false while campus info is awaited, so no failure is reported and
			// the state does not time out. Otherwise the failure is reported as transient and the
			// link is dropped.
			Logic.Assert(_isHotConnect, "Inheritted connection cannot be in LinkConnecting state");
			// May be busy waiting for CampusInformation
			if (_isWaitingForCampusInfo) {
				return false;
			}
			// handle it as LinkFailureCategory.Transient and reset the connection
			this.ReportLinkFailure( LinkFailureCategory.Transient );
			ResetConnection();
			return true;
		}
		#endregion

		#region Dispatched Event Handlers
		private bool OnAdhocNetworkFormed( _WlanWifiAdhocNetworkFormedEvent evt ) {
			NetworkName = evt.NetworkName;
			return true;
		}
		/// <summary>
		/// Only this adapter's "LinkConnectionFailed" events count as a failure; other event names
		/// return false, so this rule does not apply to them.
		/// </summary>
		private bool OnWiFiLinkFailed( AbstractLinkEvent evt ) {
			if ( !IsMyEvent( evt.AdapterGUID ) )
				return false;

			if ( evt.Name == "LinkConnectionFailed" ) {
				this.ReportLinkFailure( LinkFailureCategory.Transient );
				return true;
			}

			return false;
		}

		private bool OnConnectOnLinkLocal( _ConnectRequestEvent evt ) {
			MobilityEngineEventDispatcher.DispatchEvent( new _WifiAdapterAcquireIPEvent( AdapterID, null ) );
			return true;
		}
		/// <summary>
		/// Connect to a network to authenticate later
		/// Not logged on to network when connected
		/// </summary>
		/// <param name="evt">Trigger for connecting</param>
		/// <returns>True if successfully starting authentication</returns>
		protected override bool OnConnectRequest( _ConnectRequestEvent evt ) {
			// This assumes at least one matching network whose Network is a WiFiNetwork; an empty
			// list throws here.
			List<AuthenticatedNetwork> scanResults = evt.MatchingNetworks;
			AuthenticatedNetwork network = scanResults[0];
			OpenMobileNetwork openMobileNetwork = network.OpenMobileNetwork;
			Network iNetwork = openMobileNetwork.Network;
			WiFiNetwork wiFiNetwork = iNetwork as WiFiNetwork;
			Logic.Assert( wiFiNetwork != null );
			//
			// This event may be received more than once
			// because the same connection may be requested but the 
			// same UI event more than once.
			// Setting the security key.
			this.SecurityKey = openMobileNetwork.DirKeyValue;
			// The key index goes through the KeyIndex setter, so a directory index below 1 is
			// stored as 1. Repeated requests for the same network simply overwrite the same
			// values.
			this.KeyIndex = openMobileNetwork.DirKeyIndex;
			return base.OnConnectRequest( evt );
		}

		protected override bool OnAuthenticationSuccess( _AuthenticationSuccessEvent evt ) {
			// The portal redirection is launched before the base handler moves on to venue
			// detection.
			if ( !string.IsNullOrEmpty( evt.RedirectionUrl ) ) {
				NotifyConnectionManagerLaunchUrl( evt.RedirectionUrl );
			}
			return base.OnAuthenticationSuccess( evt );
		}
		#endregion

		#region Event Handlers
		private bool OnWiFiKeyRequired( _WiFiNetworkKeyRequiredEvent evt ) {
			return true;
		}
		protected virtual bool OnWiFiKeyProvided( _WiFiNetworkKeyProvidedEvent evt ) {
			this.SecurityKey = evt.NetworkKey;
			this.KeyIndex = evt.KeyIndex;
			return true;
		}

		protected bool OnNetworkDisappeared( WiFiNetworkDiscoveryEvent evt ) {
			if ( !IsMyEvent( evt.AdapterGUID ) )
				return false;
			//
			// The wifi network disappeared while waiting for password.
			if ( evt.Name != "NetworkDisappeared" )
				return false;
			// A disappearing network matters only while the machine waits for a key; in every
			// other state the event is ignored here.
			if ( (ConnectionStates)this.CurrentState != ConnectionStates.WaitingForNetworkKey )
				return false;
			return true;
		}

		// We eat link disconnected event if the network doesn't match.
		// 
		protected override bool OnLinkDisconnected( AbstractLinkDisconnectedEvent evt ) {
			if ( !IsMyEvent( evt.AdapterGUID ) ) {
				return false;
			}
			if ( !base.OnLinkDisconnected( evt ) ) {
				return false;
			}
			string thisNetwork = NetworkName;
			string alienNetwork = evt.NetworkName;
			Logic.Warning( !string.IsNullOrEmpty(thisNetwork), "Empty Network" );
			Logic.Warning( !string.IsNullOrEmpty(alienNetwork), "Empty evt.Network" );
			// If either name is missing the disconnect is accepted, because it cannot be shown to
			// belong to a different network. A named mismatch is ignored, so a drop from a
			// previous network does not abort the current attempt.
			if ( string.IsNullOrEmpty(thisNetwork) || string.IsNullOrEmpty(alienNetwork) ||
				 alienNetwork == thisNetwork ) {
				return true;
			}
			_log.Info("Ignoring WiFiLinkDisconnectEvent#{0} from {1} while processing {2}", evt.ID, alienNetwork, thisNetwork );
			return false;
		}

		private bool OnNotLinkedDisconnectRequest( _DisconnectRequestEvent evt ) {
			// Returning true lets the machine go straight to Disconnected when no link exists or
			// is being torn down. Returning false for a live or in-progress link sends the request
			// on to the LinkDisconnecting rule.
			switch ( _wifiAdapter.LinkState ) {
			case EnumAdapterLinkState.LinkingDown:
			case EnumAdapterLinkState.LinkDown:
			case EnumAdapterLinkState.Undefined:
				return true;
			case EnumAdapterLinkState.LinkingUp:
			case EnumAdapterLinkState.LinkUp:
				break;
			default:
				Logic.Assert( false, "Unknown LinkState={0}", _wifiAdapter.LinkState );
				break;
			}
			return false;
		}

		private bool OnCampusNetworkProfileRequired( _NetworkProfileRequiredEvent evt ) 
		{
			ReportConnectionFailure(BasicStructs.ConnectionFailure.CampusNetworkNotDefined);
			_log.Info("Connect failed as the 8021x network  {0} does not have a definition created. Dispatched _NetworkProfileRequiredEvent to client", NetworkName);
			return true;
		}

		private bool OnCampusConnectionFailedEvent( _CampusConnectionFailedEvent evt )
		{
			ReportConnectionFailure( evt.FailureReason );
			return true;
		}

		private bool OnCampusNetworkProfileProvided( _NetworkProfileProvidedEvent evt )
		{
			//Waiting for campus credentials could be the result of required 'Network Profile' or 'User Credentials'
			_isWaitingForCampusInfo = false;
			return true;
		}

		private bool OnCampusUserCredentialsRequired( _UserCredentialsRequiredEvent evt )
		{
			_isWaitingForCampusInfo = true;
			return true;
		}
		
		private bool OnCampusUserCredentialsProvided( _UserCredentialsProvidedEvent evt )
		{
			this.MatchingNetworks = evt.MatchingNetworks;
			_isWaitingForCampusInfo = false;
			return true;
		}

		private bool OnCampusNetworkAuthFailureEvent( CampusNetworkAuthFailureEvent evt)
		{
			ReportConnectionFailure(BasicStructs.ConnectionFailure.AuthenticationFailure);
			_log.Info("Campus network auth failure event recieved");
			return true; 
		}

		private bool OnCampusNetworkConnectionFailureEvent( CampusNetworkConnectionFailureEvent evt)
		{
			// Without a failure reason the event is declined, and the state stays where it is.
			if (evt.ConnectionFailure != null)
			{
				ReportConnectionFailure(evt.ConnectionFailure.Value);
				return true;
			}
			else { return false; }
		}

		private bool OnCampusWaitingForCredentialEvent(sydeTix.WiFi.Events.CampusNetworkWrongCredentialEvent evt)
		{
			// The false argument is passed to DropLink as its RememberToRestore value, unlike
			// StartLinkDisconnecting, which passes the RememberToRestore property.
			_wifiAdapter.DropLink(false);
			return true;
		}

		private bool OnUserInputRequiredEvent(sydeTix.WiFi.Events._WlanUserInputRequiredEvent evt)
		{
			UserInputRequestInfo info = new UserInputRequestInfo( evt.RequestType, evt.ServerMessage );
			NotifyConnectionManagerState( BasicStructs.ConnectionState.WaitingForUserInput, info );
			return true;
		}
		protected virtual bool OnWlanInputProvided( _UserInputProvidedEvent evt ) {
			_wifiAdapter.SetWlanInputResponse( evt.Response ); 
			return true;
		}
		#endregion

		// In this method we drop the wifi link so that the connection can be re-established.
		private void ResetConnection() {
			ConnectionsManagerUtil.ConsoleWrite("WiFiConnectionStatemachine: Start ResetConnection\n");
			// The SAE should catch this disconnect and reconnect us.
			this.StartLinkDisconnecting();
			ConnectionsManagerUtil.ConsoleWrite("WiFiConnectionStatemachine: Finish ResetConnection\n");
		}

		private WifiAdapter GetWifiAdapter( AdapterId adapterGuid ) {
			var mediaManager = MSMediaManager.GetInstance;
			GenericAdapter adapter = null;
			mediaManager.GetAdapterByID(adapterGuid, out adapter);
			return adapter == null ? null : (adapter as WifiAdapter);
		}

		private void StartLinkConnecting( string wifiKey, int keyIndex ) {
			// The simulated failure follows the same path as a real Link failure, so the rest of
			// the machine cannot tell the two apart.
			if ( _sim.SimulateWiFiLinkFailure ) {
				PostEvent( new _LinkFailedEvent( LinkFailureCategory.Transient ) );
				return;
			}
			WiFiNetwork wifiNetwork = new WiFiNetwork();
			UserInfo user = new UserInfo();

			wifiNetwork.NetworkName = this.NetworkName;
			user.KeyInfo.Key = wifiKey;
			user.KeyInfo.KeyIndex = keyIndex;

			Logic.Assert( OpenMobileNetwork.Network is WiFiNetwork );
			//
			// Set the OMN values only if network is a WifiNetwork type.
			if ( OpenMobileNetwork.Network is WiFiNetwork ) {
				WiFiNetwork network = OpenMobileNetwork.Network as WiFiNetwork;
				wifiNetwork.AuthProcedureName = OpenMobileNetwork.DirAuthMethod;
				wifiNetwork.DirectorySource = network.DirectorySource;
				wifiNetwork.NetworkMode = network.NetworkMode;
				string directoryId = OpenMobileNetwork.DirID;
				string DirAuthMethod = OpenMobileNetwork.DirAuthMethod;
				_log.Info("Directory ID : {0} DirAuthMethod : {1}", directoryId, DirAuthMethod);
				
				// A network from the directory takes its security from the directory, except for
				// the GC, GI, CG and FH auth methods, which keep the scanned network's own values.
				// A network not in the directory uses a locally stored campus profile when one
				// exists.
				if (!string.IsNullOrEmpty(directoryId))
				{
					bool Is8021XAuthMethod;
					Is8021XAuthMethod = true;
					if (DirAuthMethod != null)
					{
						if (DirAuthMethod.StartsWith("GC") ||
						DirAuthMethod.StartsWith("GI") ||
						DirAuthMethod.StartsWith("CG") ||
						DirAuthMethod.StartsWith("FH"))
						{
							Is8021XAuthMethod = false;
						}
					}
					if (Is8021XAuthMethod)
					{
						bool bIs8021x = WifiUtils.is8021x((long)OpenMobileNetwork.DirSecurity);
						wifiNetwork.Is8021x = bIs8021x;
						wifiNetwork.SecurityType = (long)OpenMobileNetwork.DirSecurity;
					}
					else
					{
						wifiNetwork.Is8021x = network.Is8021x;
						wifiNetwork.SecurityType = network.SecurityType;
					}
				}
				else
				{
					CampusNetworkProfile campusProfile = new CampusNetworkProfile();
					bool isLocalCampusNetworkExist = WifiUtils.GetCampusWiFiData(OpenMobileNetwork.NetworkName, ref campusProfile);
					_log.Info("Local Campus profile found : {0}", isLocalCampusNetworkExist);
					if (isLocalCampusNetworkExist)
					{
						AuthTypeConvertor authTypeConvertor = new AuthTypeConvertor();
						long directorySecurityCode = authTypeConvertor.ConvertToDirectorySecurityCode(campusProfile.SecurityType, campusProfile.EncryptionType);
						bool bIs8021x = WifiUtils.is8021x(directorySecurityCode);
						wifiNetwork.Is8021x = bIs8021x;
						wifiNetwork.SecurityType = directorySecurityCode;
					}
					else
					{						
						wifiNetwork.Is8021x = network.Is8021x;
						wifiNetwork.SecurityType = network.SecurityType;
					}
				}
				wifiNetwork.BroadCast = network.BroadCast;
			}

			_log.Info("Is8021x : {0} SecurityType : {1}", wifiNetwork.Is8021x, wifiNetwork.SecurityType);
			//
			// For an 802.1X network, pass along the credentials of the matching network.
			if (wifiNetwork.Is8021x) {
				AuthenticatedNetwork curr = this.MatchingNetworks[0];
				AuthenticationInfo userInfo = curr.AuthenticationInfo;
				user.AccountName = userInfo.AuthAccountName;
				user.UserName = userInfo.Username;
				user.Password = userInfo.Password;
				user.DomainName = userInfo.Domain;
			}
			EnumErrorCode connectionRc = _wifiAdapter.Link(wifiNetwork, user);
			// Each non-success code is turned into a posted event so that the state change happens
			// through the machine's transitions rather than inside this entry handler.
			switch ( connectionRc ) {
			case EnumErrorCode.ERROR_SUCCESS:
				break;
			case EnumErrorCode.ERROR_WIFI_PROFILE_NOT_AVAILABLE:
				// The connection needs a network key.
				PostEvent(new _WiFiNetworkKeyRequiredEvent());
				break;
			case EnumErrorCode.ERROR_CAMPUS_PROFILE_NOT_AVAILABLE:
				// This is a campus network but we don't have a matching network profile.
				PostEvent(new _CampusConnectionFailedEvent(BasicStructs.ConnectionFailure.CampusNetworkNotDefined));
				_log.Info("Connect failed as the 8021x network  {0} does not have a definition created. Dispatched _CampusConnectionFailedEvent to client", NetworkName);
				break;
			// We don't have login credentials to make the connection.
			case EnumErrorCode.ERROR_CAMPUS_WRONG_OR_MISSING_CREDENTIALS:
				PostEvent(new _UserCredentialsRequiredEvent());
				// The ERROR_CREDENTIALS_MISSING case reports
				// CampusNetworkConnectionUserActionsPending at once, while the posted event only
				// sets the flag that suspends the timeout.
				NotifyConnectionManagerState(BasicStructs.ConnectionState.WaitingForCredentials, false);
				_log.Info("Connect failed to {0} 8021x network, credentials missing / wrong. Dispatched _UserCredentialsRequiredEvent to client", NetworkName);
				break;
			case EnumErrorCode.ERROR_CAMPUS_USER_CERT_NOT_FOUND:
				PostEvent(new _CampusConnectionFailedEvent(BasicStructs.ConnectionFailure.CertificateFailure));
				_log.Info("Connect failed to {0}, no applicable user certificate found. Dispatched _CampusConnectionFailedEvent to client", NetworkName);
				break;
			case EnumErrorCode.ERROR_CAMPUS_MACHINE_CERT_NOT_FOUND:
				PostEvent(new _CampusConnectionFailedEvent(BasicStructs.ConnectionFailure.CertificateFailure));
				_log.Info("Connect failed to {0}, no applicable machine certificate found. Dispatched _CampusConnectionFailedEvent to client", NetworkName);
				break;
			case EnumErrorCode.ERROR_UNSUPPORTED_CAMPUS_IDENTITY:
				PostEvent(new _CampusConnectionFailedEvent(BasicStructs.ConnectionFailure.UnsupportedCampusNetworkCfg));
				_log.Info("Unsupported identity error while connecting to {0}. Dispatched _CampusConnectionFailedEvent to client", NetworkName);
				break;
			case EnumErrorCode.ERROR_CAMPUS_NO_TRUSTED_CA_FOUND:
				PostEvent(new _CampusConnectionFailedEvent(BasicStructs.ConnectionFailure.CampusNetworkRootCANotFound));
				_log.Info("Trusted root CA certifcate not found");
				break;
			case EnumErrorCode.ERROR_CAMPUS_HOTFIX_KB958071_NOT_FOUND:
				PostEvent(new _CampusConnectionFailedEvent(BasicStructs.ConnectionFailure.CampusHotFixKB958071NotFound));
				break;
			case EnumErrorCode.ERROR_CAMPUS_CONNECTION_NOT_SUPPORTED_IN_CBL:
				PostEvent(new _CampusConnectionFailedEvent(BasicStructs.ConnectionFailure.CampusConnectionNotSupportedInCBL));
				_log.Info("Campus connection not supported in pre-logon mode");
				break;
			// We can't connect to the network.
			// We need to go back to the disconnect state to handle any subsequent "weirdness"
			case EnumErrorCode.ERROR_ADAPTER_NOT_LINKEDUP:
			// A timeout, an unset code and any other unlisted code are all treated as a transient
			// link failure, which moves LinkConnecting to Disconnected.
			case EnumErrorCode.ERROR_FAIL:
			default:
				PostEvent(new _LinkFailedEvent(LinkFailureCategory.Transient));
				break;
			}
		}

		private void StartLinkDisconnecting() {
			EnumErrorCode rc = _wifiAdapter.DropLink(RememberToRestore);
			_log.Info("WifiUnlink.DropLink() returned " + rc);
		}

		void IWiFiConnectionStatemachine.WiFiNetworkKeyProvided( string key, int keyIndex ) {
			this.PostEvent( new _WiFiNetworkKeyProvidedEvent() { NetworkKey = key, KeyIndex = keyIndex } );
		}

		void IWiFiConnectionStatemachine.NetworkProfileProvided() 
		{
			this.PostEvent( new _NetworkProfileProvidedEvent());			
		}

		void IWiFiConnectionStatemachine.UserInputProvided( string response, EnumWlanInputRequestType inputRequestType ) {
			this.PostEvent( new _UserInputProvidedEvent() { Response = response, InputRequestType = inputRequestType } );
		}

		/// <summary>
		/// Starting up replays the adapter's current state as the matching adapter event, so the
		/// machine catches up with a connection that already exists. States with no match produce
		/// no event and an error log.
		/// </summary>
		protected override void SettleOnStartUp() {
			AbstractAdapterEvent evt = null;
			AdapterState wifiAdapterSavedState = _adapter.CurrentState;
			WifiAdapter adapter = _adapter as WifiAdapter;
			String ssid = ConnectionStateMachineHelpers.GetNetworkName( adapter.DeviceInfo.Id );
			switch ( wifiAdapterSavedState ) {
			case AdapterState.LinkSensed:
				evt = new WiFiLinkConnectingEvent( "LinkSensed", AdapterID, adapter.DeviceInfo.FriendlyName, ssid );
				break;
			case AdapterState.LinkConnecting:
				evt = new WiFiAcquireIPEvent( "AcquiringIP", AdapterID, adapter.DeviceInfo.FriendlyName, ssid );
				break;
			case AdapterState.LinkLocal:
				evt = new WiFiLinkLocalEvent( "LinkLocal", AdapterID, adapter.DeviceInfo.FriendlyName, ssid );
				break;
			case AdapterState.LinkConnected:
				evt = new WiFiLinkConnectedEvent( "LinkConnected", AdapterID, adapter.DeviceInfo.FriendlyName, ssid );
				break;
			case AdapterState.AdhocNetworkFormed:
				string adhocSsid;
				adapter.GetHostedAdhocNetworkSSID( out adhocSsid );
				evt = new _WlanWifiAdhocNetworkFormedEvent( "AdhocNetworkFormed", AdapterID, adapter.DeviceInfo.FriendlyName, adhocSsid );
				break;
			default:
				// Should never get here!
				_log.Info( "Unexpected state during start up or maybe a race condition..." );
				break;
			}
			if ( evt != null ) {
				_log.Info( "WiFiConnectionStateMachine Startup: WiFi adapter state {0} : Sending event {1}", wifiAdapterSavedState, evt.Name );
				// DispatchEvent from inside the engine acts as queueing, so the event is handled
				// after startup finishes.
				MobilityEngineEventDispatcher.DispatchEvent( evt ); // We are already in the 'Engine'. So DispatchEvent() is the same as Queueing in the event queue.
			} else {
				_log.Error( "WiFiConnectionStateMachine Startup: WiFi adapter state {0}", wifiAdapterSavedState );
			}
		}

		/**
		 * Thread that performs browser check to disable os active probing to avoid browser timeouts 
		 * "Need to have Internet" message states for mobility network WiFi connections.
		 * */
		private void WiFiCheckBrowserProcess() 
		{
			try 
			{
				BrowserProcKill.DisableOSActiveProbing();
				BrowserProcKill.Init();
				ManualResetEvent[] eventArray = new ManualResetEvent[] { _exitWebBrowserCheckEvent };

				//After browser processes are closed we must exit thread..
				DateTime idleTime = DateTime.UtcNow.AddMilliseconds(BROWSER_CHECK_MAX_TIME);
				while (true)
				{
					//Exit if max time process has been reached
					if (DateTime.UtcNow > idleTime)
					{
						_log.Info("timeout WiFiCheckBrowserProcess - exiting browser check process");
						break;
					}

					// Waiting 100 ms on the exit event paces the loop to roughly ten Monitor calls
					// a second and lets OnExitWifiConnectionStateMachine stop the thread within
					// one tick. WaitAny returns 0 only when that single handle is signalled and
					// WaitTimeout otherwise.
					int eventReceivedIndex = WaitHandle.WaitAny(eventArray, 100);
					if (eventReceivedIndex == 0) 
					{
						_log.Info("exit event signalled for WiFiCheckBrowserProcess - will exit browser check process");
						break;
					}

					if (ConnectionStates.CheckingAmIOn == (ConnectionStates)CurrentState ||
						(ConnectionStates)CurrentState == ConnectionStates.Disconnected ||
						ConnectionStates.DetectingVenue == (ConnectionStates)CurrentState ||
						ConnectionStates.Connected == (ConnectionStates)CurrentState)
					{
						_log.Info("Exiting WiFiCheckBrowserProcess as ConnectionState={0}", CurrentState);
						break;
					}

					//Monitor for browser related windows processes
					BrowserProcKill.Monitor();
				}
			} 
			catch (Exception ex) 
			{
				_log.Error(ex);
			}
		}

		/**
			 * Thread that performs PeriodicCheckLoggedOff() to detect logged off network connection.
			 * */
		private void WiFiPeriodicCheckLoggedOff() {
			DateTime lastPeriodicCheckLoggedOffTime = DateTime.UtcNow;
			// The one-second sleep keeps the state and flag checks responsive, while the real
			// logged-off check runs only after at least 10 seconds. The thread ends after the
			// first positive result, when the state leaves Connected, or when periodic checks are
			// switched off.
			while (true) {
				// delay 1 sec
				Thread.Sleep(1 * 1000);
				// Check if the state has changed - dont do anything if it is not in the Connected state.
				if (ConnectionStates.Connected != (ConnectionStates)CurrentState) {
					_log.Info("Exiting WiFiPeriodicCheckLoggedOff ConnectionState as ConnectionState={0}", CurrentState);
					return;
				}

				// Check if periodic checks are still wanted.
				if (!_performPeriodicCheck) {
					_log.Info("Exiting WiFiPeriodicCheckLoggedOff as PerformPeriodicCheck = {0}", _performPeriodicCheck);
					return;
				}

				// check for log off status every 10 secs
				if ((DateTime.UtcNow - lastPeriodicCheckLoggedOffTime) < TimeSpan.FromSeconds(10)) {
					continue;
				}

				// perform the periodic check
				if (PeriodicCheckLoggedOff()) {
					_PeriodicCheckLoggedOffEvent evt = new _PeriodicCheckLoggedOffEvent();
					evt.AdapterGUID = this.AdapterID;
					MobilityEngineEventDispatcher.DispatchEvent(evt);
					break;
				}

				// update the timestamp
				lastPeriodicCheckLoggedOffTime = DateTime.UtcNow;
			}
		}

		private void WiFiPeriodicCheckLoggedOn() {
			bool isLoggedOn = true;
			DateTime lastPeriodicCheckLoggedOnTime = DateTime.UtcNow;

			// The loop polls every second and runs PeriodicCheckLoggedOn at most every 10 seconds.
			// It ends when the state leaves LinkConnected, on LoggedOn, on NotLinkedUp, or when a
			// GC, GI, CG or FH network reports an Internet status change.
			while ( isLoggedOn ) {
				// delay 1 sec
				Thread.Sleep(1 * 1000);

				// Check if the state has changed - dont do anything if it is not in the LinkConnected state.
				if ( ConnectionStates.LinkConnected != (ConnectionStates)CurrentState ) {
					_log.Info( "Exiting WiFiPeriodicCheckLoggedOn as ConnectionState={0}", CurrentState );
					return;
				}

				// check for log on status every 10 secs
				if ( DateTime.UtcNow >= lastPeriodicCheckLoggedOnTime.Add( new TimeSpan( /*hr*/0, /*min*/0, /*sec*/10 ) ) ) {

					PeriodicCheckLogonStatus NetworkStatus = PeriodicCheckLoggedOn( );
					// perform the periodic check      
					switch ( NetworkStatus ) {
					case PeriodicCheckLogonStatus.LoggedOn:
						_PeriodicCheckLoggedOnEvent evt_loggedon = new _PeriodicCheckLoggedOnEvent();
						evt_loggedon.AdapterGUID = this.AdapterID;
						MobilityEngineEventDispatcher.DispatchEvent(evt_loggedon);
						isLoggedOn = false; // Exit this loop
						break;
					case PeriodicCheckLogonStatus.InternetStatusChanged:
						// For these directory auth methods, go back to checking Internet connectivity.
						String DirAuthMethod = OpenMobileNetwork.DirAuthMethod;

						if (DirAuthMethod != null)
						{
							if (DirAuthMethod.StartsWith("GC") ||
								DirAuthMethod.StartsWith("GI") ||
								DirAuthMethod.StartsWith("CG") ||
								DirAuthMethod.StartsWith("FH"))
							{
								// The state is checked again because it may have changed while
								// PeriodicCheckLoggedOn ran, and _PeriodicCheckAmIOnEvent has a
								// transition only from LinkConnected.
								if (ConnectionStates.LinkConnected == (ConnectionStates)CurrentState)
								{
									_PeriodicCheckAmIOnEvent periodicCheckAmIOnEvent = new _PeriodicCheckAmIOnEvent();
									periodicCheckAmIOnEvent.AdapterGUID = this.AdapterID;
									MobilityEngineEventDispatcher.DispatchEvent(periodicCheckAmIOnEvent);
									isLoggedOn = false; // Exit this loop
									break;
								}
							}
						}
						// For other auth methods, or if the state has already changed, the
						// Internet change is ignored and polling continues.
						isLoggedOn = true;
						break;
					case PeriodicCheckLogonStatus.NotLinkedUp:
						// The link is down. Exit this thread.
						isLoggedOn = false; // Exit this loop
						break;
					default:
						isLoggedOn = true;
						break;
					} // End of switch
					  // update the timestamp
					lastPeriodicCheckLoggedOnTime = DateTime.UtcNow;
				} // end of if the period of 10 secs has elapsed
			} // End of while 
		}// End of function

		protected override string UnknownNetworkName { get { return "WiFi"; } }

		/// <summary>
		/// This returns null when the SSID or scan list cannot be read, or when the connected SSID
		/// is not among the scanned networks. The match uses an ordinal-insensitive-free CompareTo,
		/// which is culture-sensitive and case-sensitive.
		/// </summary>
		protected override Network GetConnectingNetwork() {
			NetworkList networkList = new NetworkList();
			Network connectingNetwork = null;
			string connectingNetworkName = string.Empty;
			EnumErrorCode ec = _wifiAdapter.GetConnectionSSID( out connectingNetworkName );
			if ( EnumErrorCode.ERROR_SUCCESS == ec && (this._wifiAdapter.GetScanList(ref networkList)) == EnumErrorCode.ERROR_SUCCESS) {
				// A null connectingNetworkName cannot reach here, because the lambda runs only
				// after GetConnectionSSID succeeds.
				connectingNetwork = networkList.Find( o => connectingNetworkName.CompareTo( o.NetworkName ) == 0 );
			}

			return connectingNetwork;
		}

		#region Event Classes
		protected class _WiFiNetworkKeyRequiredEvent : AbstractMobilityEngineEvent {
			public _WiFiNetworkKeyRequiredEvent( ) : base() { }
		}

		protected class _WiFiNetworkKeyProvidedEvent : AbstractMobilityEngineEvent {
			public _WiFiNetworkKeyProvidedEvent( ) : base() { }

			public string NetworkKey { get; set; }
			public int KeyIndex { get; set; }
		}

		protected class _NetworkProfileRequiredEvent : AbstractMobilityEngineEvent {
			public _NetworkProfileRequiredEvent() : base() { }
		}

		protected class _CampusConnectionFailedEvent : AbstractMobilityEngineEvent
		{
			public _CampusConnectionFailedEvent(BasicStructs.ConnectionFailure reason) : base() { FailureReason = reason; }
			public BasicStructs.ConnectionFailure FailureReason { get; set; }
		}

		protected class _NetworkProfileProvidedEvent : AbstractMobilityEngineEvent
		{
			public _NetworkProfileProvidedEvent() : base() { }
		}

		protected class _UserCredentialsRequiredEvent : AbstractMobilityEngineEvent
		{
			public _UserCredentialsRequiredEvent() : base() { }
		}

		protected class _UserInputProvidedEvent : AbstractMobilityEngineEvent {
			public _UserInputProvidedEvent( ) : base() { }
			public string Response { get; set; }
			public EnumWlanInputRequestType InputRequestType { get; set; }
		}
		#endregion
	}
	// END
}
