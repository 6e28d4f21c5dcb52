/*
 * Drives a mobile broadband adapter through connect, reachability check, venue detection and
 * disconnect on top of AbstractAuthenticatedStateMachine. A connect request enters LinkConnecting,
 * which starts a background thread that finds the configured network in the adapter's available
 * list, looks up user-defined APN info and calls Connect. That thread posts only failure events.
 * The move to CheckingAmIOn comes from an MBConnectedEvent, or from a _LinkedUpEvent when the
 * adapter is already connected on entering Disconnected. A disconnect request from any state
 * enters Disconnecting, which cancels a connect still in progress or else disconnects. An
 * MBDisconnectedEvent from any state returns to Disconnected.
 */
#region Using Directives

using sydeTix.galroLor;
using sydeTix.Constants;
using System.Net.NetworkInformation;
using System;
using System.Collections.Generic;
using sydeTix.StateMachine;
using sydeTix.AmIOn;
using System.Threading;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;

using sydeTix.TroubleshootLogger;
using sydeTix.MB;
using sydeTix.MB.Events;
using sydeTix.ManagedTWWA;
using sydeTix.NetworkStructs;
using sydeTix.ConfigMgr;
using sydeTix.BasicStructs;
using sydeTix.EngineDefinitions;

#endregion

namespace sydeTix.ConnectionsManager
{
	public class MobileDataConnectionStateMachine : AbstractAuthenticatedStateMachine, IMobileDataConnectionStatemachine
	{
		private ITroubleShootLog _troubleShootLog;
		Thread _asyncMBConnectThread;

		#region public:

		public MobileDataConnectionStateMachine(MBAdapter adapter, IConnectionStateReporting connectionManager)
			: base("MDConnSM", adapter, connectionManager)
		{
			_troubleShootLog = new TroubleshootLog();
			// Both values are set here for the base class's AmIOn checking instead of its own.
			_amIOnDuration = 120000;
			_amIOnFrequency = 10000;

			States[ConnectionStates.Disconnected].OnEnter += new StateDelegate(OnEnterDisconnected);

			States[ConnectionStates.LinkConnecting].OnEnter += new StateDelegate(OnEnterLinkConnecting);
			States[ConnectionStates.CheckingAmIOn].OnEnter += new StateDelegate(OnEnterCheckingAmIOn);
			States[ConnectionStates.CheckingAmIOn].OnExit += new StateDelegate(OnExitCheckingAmIOn);
			States[ConnectionStates.Connected].OnEnter += new StateDelegate(OnEnterConnected);
			States[ConnectionStates.Disconnecting].OnEnter += new StateDelegate(OnEnterDisconnecting);
			States[ConnectionStates.LinkDisconnecting].OnEnter += new StateDelegate(OnEnterLinkDisconnecting);
			States[ConnectionStates.DetectingVenue].OnEnter += new StateDelegate(OnEnterDetectingVenue);
			States[ConnectionStates.DetectingVenue].OnExit += new StateDelegate(OnExitDetectingVenue);

			AddTransition<_ConnectRequestEvent>(ConnectionStates.Disconnected, ConnectionStates.LinkConnecting, new TransitionDelegate<_ConnectRequestEvent>(OnConnectRequest));
			// Disconnected has two ways into CheckingAmIOn: OnEnterDisconnected finding the
			// adapter already connected, or an MBConnectedEvent.
			AddTransition<_LinkedUpEvent>(ConnectionStates.Disconnected, ConnectionStates.CheckingAmIOn, new TransitionDelegate<_LinkedUpEvent>(OnLinkedUp));

			AddTransition<MBConnectedEvent>(ConnectionStates.Disconnected, ConnectionStates.CheckingAmIOn, new TransitionDelegate<MBConnectedEvent>(OnLinkConnected));
			AddTransition<MBConnectedEvent>(ConnectionStates.LinkConnecting, ConnectionStates.CheckingAmIOn, new TransitionDelegate<MBConnectedEvent>(OnLinkConnected));

			AddTransition<_LinkFailedEvent>(ConnectionStates.LinkConnecting, ConnectionStates.Disconnected, new TransitionDelegate<_LinkFailedEvent>(OnLinkFailed));
			// Authentication failures take this path so they can be reported with their reason,
			// while other connect errors come in as _LinkFailedEvent.
			AddTransition<_MBConnectionFailedEvent>(ConnectionStates.LinkConnecting, ConnectionStates.Disconnected, new TransitionDelegate<_MBConnectionFailedEvent>(OnMBConnectionFailedEvent));

			AddTransition<_QualifiedLinkedUpEvent>(ConnectionStates.CheckingAmIOn, ConnectionStates.Disconnecting, new TransitionDelegate<_QualifiedLinkedUpEvent>(OnQualifiedLinkedUp));
			AddTransition<_IAmOnEvent>(ConnectionStates.CheckingAmIOn, ConnectionStates.DetectingVenue, new TransitionDelegate<_IAmOnEvent>(OnIAmOn));
			AddTransition<_VenueDetectedEvent>(ConnectionStates.DetectingVenue, ConnectionStates.Connected, new TransitionDelegate<_VenueDetectedEvent>(OnVenueDetected));
			// These three AnyState rules let disconnect, adapter disconnection and logoff-and-exit
			// take effect whatever the current state is.
			AddTransition<_DisconnectRequestEvent>(AnyState, ConnectionStates.Disconnecting, new TransitionDelegate<_DisconnectRequestEvent>(OnDisconnectRequest));
			AddTransition<MBDisconnectedEvent>(AnyState, ConnectionStates.Disconnected, new TransitionDelegate<MBDisconnectedEvent>(OnLinkDisconnected));
			AddTransition<_LogoffAndExitRequestEvent>(AnyState, ConnectionStates.Exit, new TransitionDelegate<_LogoffAndExitRequestEvent>(EmptyTransitionRule));
		}

		#endregion

		#region private:

		/// <summary>
		/// The link counts as up only when the adapter itself reports a connection.
		/// </summary>
		protected override bool AmILinked()
		{
			return AmIConnected();
		}

		/// <summary>
		/// An adapter that is already connected skips LinkConnecting altogether; otherwise the
		/// connection manager is told the state is Disconnected.
		/// </summary>
		protected override void OnEnterDisconnected()
		{
			// Check if NIC is already in Mobile Broadband state.  If so, link is up.
			if (AmIConnected())
			{
				PostEvent(new _LinkedUpEvent());
			}
			else
			{
				NotifyConnectionManagerState(ConnectionState.Disconnected, true);
			}
		}

		bool OnMBConnectionFailedEvent(_MBConnectionFailedEvent evt)
		{
			ReportConnectionFailure(evt.FailureReason, null);
			return true;
		}

		protected class _MBConnectionFailedEvent : AbstractMobilityEngineEvent
		{
			public ConnectionFailure FailureReason { get; set; }
		}

		protected override void OnEnterLinkConnecting()
		{
			base.OnEnterLinkConnecting();

			// Stays TWWAERR_FAIL unless Connect returns or throws, so an empty list or no matching
			// name ends as a link failure.
			TwwaReasonCodeEnum errorCode = TwwaReasonCodeEnum.TWWAERR_FAIL;
			MBNetwork networkToConnect = null;

			MBHelper mBHelper = MBHelper.Instance;
			mBHelper.GetMBDeviceList();

			MBAdapter mbAdapter = _adapter as MBAdapter;
			Logic.Assert(mbAdapter != null);
			List<MBNetwork> netlist = mbAdapter.AvailableNetworkList;

			// Set a flag to show there is no cancel connect request yet.
			mbAdapter.SetCancelConnect(false);

			// The delegate writes errorCode and networkToConnect, which are captured locals, and
			// posts its result as events rather than changing state directly.
			_asyncMBConnectThread = ManagedThread.CreateThread("AsyncMBConnect",
				delegate()
				{
					// With an empty list or no matching name, errorCode stays TWWAERR_FAIL and a
					// link failure is posted below.
					if (netlist.Count > 0)
					{
						//match against configured networks in order to determine if it is the network the user selected.

						foreach (MBNetwork net in netlist)
						{
							// An exact, case-sensitive name match is needed; the first match in
							// list order is used.
							if (net.NetworkName.Equals(NetworkName))
							{
								networkToConnect = net;
								_log.Info("Network to connect is found.");
								break;
							}
						}

						if (networkToConnect != null)
						{
							try
							{
								_troubleShootLog.TroubleshootInfo("MB_CONNECTIONSTATE_START", mbAdapter.DeviceInfo.FriendlyName);

								// Connect the mobile broadband card based on the obtained network information.
								string hrssd = mbAdapter.GetHomeNetworkNumber();
								ApnInfo apnInfo = new ApnInfo();
								//Are we cdma or gsm?
								if (!mbAdapter.IsCDMAFamily)
								{ //we are not cdma, something that is GSM
									if (!String.IsNullOrEmpty(hrssd))
										ConfigManager.ConfigManagerInstance.GetUserDefinedAPNInfo(hrssd, ref apnInfo);
								}
								else
								{ //this is an CDMA, something that is not GSM
									string mdn = mbAdapter.QueryHwSerialNumber();
									if (!String.IsNullOrEmpty(mdn))
										ConfigManager.ConfigManagerInstance.GetUserDefinedAPNInfo(mdn, ref apnInfo);
								}

								/*Prepare to connect to the specific netork with the right authentication*/
								AuthenticationInfo authInfo = MatchingNetworks[0].AuthenticationInfo;


								// The username and password come from the first entry in
								// MatchingNetworks, not from the network found in the list.
								_log.Info("`-> Calling Connect()");

								mbAdapter.Connect(networkToConnect, authInfo.FormattedUsername, authInfo.FormattedPassword, apnInfo);


								_log.Info("`-> Returned from Connect()");

								// Success is recorded only if Connect returned without throwing.
								errorCode = TwwaReasonCodeEnum.TWWA_SUCCESS;

								_log.Info("Mobile Broadband connect - SUCCESS.");
							}
							catch (MBConnectionException exc)
							{
								// some connection failure
								errorCode = exc.TwwaReason;
								_troubleShootLog.TroubleshootInfo("MB_CONNECTION_ERROR", exc.FailureReason.ToString());
								_log.Info("Mobile Broadband connect - FAILED, error - {0}.", exc.FailureReason);
							}
							catch (MBException exc)
							{
								// anything went wrong
								errorCode = exc.TwwaReason;
								_troubleShootLog.TroubleshootInfo("MB_CONNECTION_ERROR", errorCode.ToString());
								_log.Info("Mobile Broadband connect - FAILED, error - {0}.", errorCode);
							}
						}
					}

					// For example, TWWAERR_DEVICE_BUSY maps to Transient, while
					// NOTREGISTEREDTOPACKET maps to Permanent and is posted as a _LinkFailedEvent
					// with that cause.
					LinkFailureCategory cause = Categorize(errorCode);
					switch (errorCode)
					{
						// An authentication failure is posted with its reason instead of a
						// category, so it goes through ReportConnectionFailure.
						case TwwaReasonCodeEnum.AUTHENTICATIONFAILURE:
							{
								//Authentication issue
								_MBConnectionFailedEvent evt = new _MBConnectionFailedEvent();
								evt.FailureReason = ConnectionFailure.AuthenticationFailure;
								PostEvent(evt);
							}
							break;

						case TwwaReasonCodeEnum.NOTREGISTEREDTOPACKET:
							{
								PostEvent(new _LinkFailedEvent(cause));
							}
							break;

						// Success posts nothing here, because the connected transition comes from
						// MBConnectedEvent.
						case TwwaReasonCodeEnum.TWWA_SUCCESS:

						case TwwaReasonCodeEnum.CANCELLED:
							// Not a real error condition. Must be user-initiated disconnect. Ignore it.
							break;

						default:
							{
								PostEvent(new _LinkFailedEvent(cause));
							}
							break;
					}
				});

			// If no thread is created, neither a connect attempt nor a failure event follows.
			if (_asyncMBConnectThread != null)
			{
				_asyncMBConnectThread.Start();
			}
		}

		protected override void OnEnterDisconnecting()
		{
			MBAdapter mbAdapter = _adapter as MBAdapter;

			// Any MBException from these calls is caught and ignored, so entering Disconnecting
			// does not throw.
			try
			{
				NotifyConnectionManagerState(ConnectionState.Disconnecting, false);

				// A live connect thread means Connect has not returned yet, so it is cancelled
				// instead of disconnected; its CANCELLED result then posts no event.
				if (_asyncMBConnectThread != null && _asyncMBConnectThread.IsAlive)
				{
					_log.Info("`-> Calling CancelConnect()");
					mbAdapter.SetCancelConnect(true);
					mbAdapter.CancelConnect();
				}
				else
				{
					_log.Info("`-> Calling Disconnect()");
					mbAdapter.Disconnect();
				}
			}
			catch (MBException)
			{
			}
		}

		/// <summary>
		/// Only NOTREGISTEREDTOPACKET and TWWA_WWANDEVICE_NOT_FOUND are treated as permanent; every
		/// other code, including TWWAERR_FAIL, is transient.
		/// </summary>
		LinkFailureCategory Categorize(TwwaReasonCodeEnum errorCode)
		{
			switch (errorCode)
			{
				case TwwaReasonCodeEnum.TWWAERR_DEVICE_BUSY:
					return LinkFailureCategory.Transient;

				case TwwaReasonCodeEnum.NOTREGISTEREDTOPACKET:
				case TwwaReasonCodeEnum.TWWA_WWANDEVICE_NOT_FOUND:
					return LinkFailureCategory.Permanent;

				default:
					return LinkFailureCategory.Transient;
			}
		}

		/*override network name to match the network to which  we connected to instead of available network*/
		bool AmIConnected()
		{
			bool amIConnected = false;
			MBAdapter mbAdapter = _adapter as MBAdapter;
			amIConnected = mbAdapter.IsConnected();
			_log.Info("AmIONMobileBroadbandActivity returns {0}", amIConnected);
			// While connected, NetworkName follows the adapter's current network name, so later
			// steps use the network actually joined.
			if (amIConnected && !String.IsNullOrEmpty(mbAdapter.NetworkName))
				NetworkName = mbAdapter.NetworkName;

			return amIConnected;
		}

		protected override string UnknownNetworkName
		{
			get
			{
				// Name used when no network name is known for this machine.
				return "MobileData";
			}
		}

		/// <summary>
		/// Left empty, so this machine does no periodic link check on start-up.
		/// </summary>
		protected override void SettleOnStartUp()
		{
			// no need to peridically check since we have a state lock call back
		}

		#endregion
	}
}
