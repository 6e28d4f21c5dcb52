using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.MobilityService.Events;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.NetworkStructs;
using sydeTix.EPcmdHelper;
using sydeTix.Ethernet;
using sydeTix.RTNProtocolAgent;
using sydeTix.ConfigMgr;

namespace sydeTix.ConnectionsManager
{
	public sealed partial class ConnectionsManager : MobilityEngineTask, IConnectionsManager, IConnectionStateReporting
	{
		/// <summary>
		/// Handles the acquire-IP progress step. The secondary event is dispatched before the
		/// asserts, so listeners hear about it even when the adapter lookup below fails.
		/// </summary>
		private void HandleAcquireIPEvent(ConnectionStateEvent evt)
		{
			// Pass along the secondary event:
			MobilityEngineEventDispatcher.DispatchEvent(new AcquireIPEvent(evt.UniqueNetworkId,
				evt.ConnectionState, evt.IsFinalState));
			
			// Both adapter id and network name must be present. The name is copied onto the helper
			// and used as the key for the disconnect-on-logoff settings.
			AdapterId adapterId = evt.UniqueNetworkId.AdapterId;
			Logic.Assert(adapterId != null, "HandleLinkLocalEvent: Empty adapterId");
			Logic.Assert(!string.IsNullOrEmpty(evt.UniqueNetworkId.NetworkName),
				"HandleLinkLocalEvent: Empty NetworkName", adapterId);
			
            AdapterConnectionHelper adapterHelper = GetAdapterConnectionHelper(adapterId);
            Logic.Assert(adapterHelper != null,
                "HandleLinkLocalEvent: Adapter with id {0} is not found", adapterId);
			
            adapterHelper.NetworkName = evt.UniqueNetworkId.NetworkName;
			
            //Setting disconnect on logoff for adapters using NDIS connect at adapter level and
            //no profile is pushed for the network
            //Implement Option --";Disconnect when logging out of this machine" irrespective of 
            // what is configured at the network level

			SetDisconnectOnLogOffValues(adapterId, adapterHelper.NetworkName, !_connectingPerRequest);


            // The helper receives the event only after its network name is set, so its own
            // processing sees the current name.
            adapterHelper.AcquiringIP(evt);
		}

		/// <summary>
		/// Handles the connectivity check step: updates logoff settings and bus variables, resumes
		/// pending connects after Secure Ethernet, reports progress and sends any remaining RTN
		/// details.
		/// </summary>
		private void HandleCheckingAmIOnEvent(ConnectionStateEvent evt)
		{
			AdapterId adapterId = evt.UniqueNetworkId.AdapterId;
			Logic.Assert(adapterId != null, "HandleCheckingAmIOnEvent: Empty adapterId");
			Logic.Assert(!string.IsNullOrEmpty(evt.UniqueNetworkId.NetworkName),
				"HandleCheckingAmIOnEvent: Empty NetworkName", adapterId);

			AdapterConnectionHelper adapterHelper = GetAdapterConnectionHelper(adapterId);
			Logic.Assert(adapterHelper != null,
				"HandleCheckingAmIOnEvent: Adapter with id {0} is not found",
				adapterId);

			//Setting disconnect on logoff for adapters using NDIS connect at adapter level and
			//no profile is pushed for the network
			//Implement Option --";Disconnect when logging out of this machine" irrespective of 
			// what is configured at the network level

			SetDisconnectOnLogOffValues(adapterId, adapterHelper.NetworkName, !_connectingPerRequest);

			//We have to set inheritedConnectionBuy variable soon after connect-AmIOn [Start]
			EPCmdProxy.Instance.SetBusVariable( new BusVariable("inheritedConnection",
				(!_connectingPerRequest).ToString(), EnumVarMode.System),true);
			//We have to set inheritedConnectionBuy variable soon after connect-AmIOn [End]

			adapterHelper.NetworkName = evt.UniqueNetworkId.NetworkName;

			// The helper processes the event before the pending adapter is connected and before
			// progress is reported.
			adapterHelper.CheckingAmIOn(evt);

			// On Secure Ethernet, a pending connection is started only once this adapter has
			// reached the check step.
			if (adapterHelper.IsSecureEthernet)
			{
				//Establish new connections after Secure Ethernet image is displayed

				AdapterConnectionHelper pendingAdapterConnHelper = GetPendingAdapterConnHelper();
				if (pendingAdapterConnHelper != null)
				{
					pendingAdapterConnHelper.ConnectPending();
				}

				MobilityEngineEventDispatcher.DispatchEvent( new SecureEthernetEvent(evt.UniqueNetworkId) );
			}

			MobilityEngineEventDispatcher.DispatchEvent( new CheckingAmIOnEvent(
				evt.UniqueNetworkId, evt.ConnectionState, evt.IsFinalState) );

			string strHandler;
			// A zero count means no adapter has yet reached connected, including this one. The
			// progress message therefore goes out only when nothing else is already connected.
			if (GetConnectedAdapterCount() == 0)
			{
				//Send AmIOn progress off to EPCMD only when this adapter is the only
				//connected adapter. Ignore progress events received on other adapters.
				SendEPCmd("HandleCheckingAmIOnEvent", "ConnManager.MsgCheckingAmIOn", out strHandler);
			}

			EnforceEthernetRestrictions(adapterId, evt.UniqueNetworkId);


			//If there any remaining RTN details APUI was not aware of, those should be sent here
			try
			{
				// The extra-info dictionary is empty, so the authentication info comes only from
				// the network itself.
				OpenMobileNetwork ntwrk = GetOpenMobileNetwork(evt.UniqueNetworkId);
				Dictionary<string, AuthenticationInfo> extraInfoDict = new Dictionary<string, AuthenticationInfo>();
				var authenticatedNetwork =  new AuthenticatedNetwork(ntwrk, extraInfoDict);

				AuthenticationInfo authInfo = authenticatedNetwork.AuthenticationInfo;

				RTNProtocol.RTNProtocolInstance.SendAsyncRTNRequest(ntwrk, adapterHelper.Adapter, evt.ConnectionState, authInfo);
			}
			catch (Exception ex)
			{
				// Any failure here is logged and swallowed, so the RTN report can never abort the
				// check step.
				_log.Info("Exception in sending RTN message on successful association {0}", ex);
			}
		}

		/// <summary>
		/// Handles the LinkConnected event from an adapter.
		/// </summary>
		/// <param name="evt"></param>
		/// <param name="isConnectingNetwork"></param>
		void HandleLinkConnectedEvent(ConnectionStateEvent evt, bool isConnectingNetwork)
		{
			// Handles link-up. When the connect request asks for a new authentication method, the
			// connecting network stays set so the sequence can continue.
			AdapterId adapId = evt.UniqueNetworkId.AdapterId;
            AdapterConnectionHelper adapterHelper = GetAdapterConnectionHelper(adapId);
            // A missing helper for a known adapter id ends handling quietly instead of asserting.
            if (adapId != null && adapterHelper == null)
            {
                _log.Info("Adapter with id {0} is not found", adapId);
                return;
            }

			adapterHelper.NetworkName = evt.UniqueNetworkId.NetworkName;
			bool isRequestNewAuth = false;

			if (isConnectingNetwork)
			{
				// While a network is connecting, the state info is expected to be
				// LinkConnectedInfo. A different type makes this cast throw.
				LinkConnectedInfo linkConnectedInfo = (LinkConnectedInfo) evt.ConnectionStateInfo;
				if (linkConnectedInfo.IsRequestNewAuthenticationMethod)
				{
					isRequestNewAuth = true;
					MobilityEngineEventDispatcher.DispatchEvent(new NewAuthMethodRequestEvent(
						evt.UniqueNetworkId, ConnectionState.LinkConnected, false));
				}
			}

			//Let the AdapterConnectionHelper also do its own processing on the event
			adapterHelper.LinkUpDone(evt);

			if (adapterHelper.IsSecureEthernet)
			{
				//Establish new connections after Secure Ethernet image is displayed

				AdapterConnectionHelper pendingAdapterConnHelper = GetPendingAdapterConnHelper();
				if (pendingAdapterConnHelper != null)
				{
					pendingAdapterConnHelper.ConnectPending();
				}

				MobilityEngineEventDispatcher.DispatchEvent( new SecureEthernetEvent(evt.UniqueNetworkId) );
			}
			

			//Pass along the event to to whoever is interested:
            OpenMobileNetwork ntwrk = GetOpenMobileNetwork(evt.UniqueNetworkId);
			MobilityEngineEventDispatcher.DispatchEvent(new LinkConnectedEvent(
				evt.UniqueNetworkId, evt.ConnectionState, evt.IsFinalState));

			// Update connecting network status and notify callers if connection sequence
			// is done
			if (IsConnectingNetwork(evt.UniqueNetworkId) &&
				!isRequestNewAuth && evt.IsFinalState)
			{
				// The connecting network is cleared only on a final state without a new-auth
				// request. A new-auth request means the connection sequence is still running.
				ConnectingNetwork = null;
			}

			//this is the begining of the new connection so should reset the _disconnectReason
			_log.Info("Set _disconnectReason = NONE");
			// Link-up starts a new connection, so any earlier disconnect reason must not carry
			// over to the next disconnect report.
			_disconnectReason = EnumDisconnectReason.NONE;
			EnforceEthernetRestrictions(adapId, evt.UniqueNetworkId);
			// Auto-connect is offered only for inherited connections on this provider type, not
			// for connections the user requested.
			if(!_connectingPerRequest && ntwrk != null && ntwrk.NetworkProvider == EnumProviderType.SYDETIX)
			{
				_log.Info("Inherited SYDETIX network {0}, calling AutoConnect", adapterHelper.NetworkName);
				MobilityEngineEventDispatcher.DispatchEvent(new AutoConnectOnInheritedNetworkEvent(GetAllNetworks(),ntwrk ));
			}

            //Setting disconnect on logoff for adapters using NDIS connect at adapter level and
            //no profile is pushed for the network
            //Implement Option --";Disconnect when logging out of this machine" irrespective of 
            // what is configured at the network level

			SetDisconnectOnLogOffValues(adapId, adapterHelper.NetworkName, !_connectingPerRequest);

		}

		/// <summary>
		/// Handles the connected state: updates helper state, connection sharing, bus variables and
		/// status, and reports the connection.
		/// </summary>
		void HandleConnectedEvent(ConnectionStateEvent evt)
		{


			UniqueNetworkId uniqueNetworkId = evt.UniqueNetworkId;
			AdapterId adapId = uniqueNetworkId.AdapterId;
            AdapterConnectionHelper adapterHelper = GetAdapterConnectionHelper(adapId);
            if (adapId != null && adapterHelper == null)
            {
                _log.Info("Adapter with id {0} is not found", adapId);
                return;
            }

            // While a hotspot is connected the WWAN state machine is paused. It is resumed when
            // the hotspot disconnects.
            if (adapterHelper.Adapter.DeviceInfo.Media == EnumMediaType.WiFi)
            {
                AbstractConnectionStateMachine wwanConnecStateMachine = GetConnectionStateMachine(EnumMediaType.MobileData);
                if (wwanConnecStateMachine != null)
                {
                    wwanConnecStateMachine.Pause();
                }
            }

			OpenMobileNetwork ntwrk = GetOpenMobileNetwork(uniqueNetworkId);
			adapterHelper.NetworkName = uniqueNetworkId.NetworkName;

			// The request flag is copied before it is reset below. Every later use in this method
			// must read the copy, so this connection is still reported as user-requested.
			bool connectingPerRequest = _connectingPerRequest;

			adapterHelper.ConnectDone(ntwrk, connectingPerRequest);
			if (_connectingPerRequest)
				_connectingPerRequest = false;

			string venueId = null;
			string venueDesc = null;
			string venueType = null;
			VenueDetectInfo vdInfo = evt.ConnectionStateInfo as VenueDetectInfo;
			if (vdInfo != null)
			{
				venueId = vdInfo.Id;
				venueDesc = vdInfo.Description;
				venueType = vdInfo.Type;
			}

			//If there any remaining RTN details APUI was not aware of, those should be sent here
			try
			{
				// No authentication info is passed on the connected step.
				RTNProtocol.RTNProtocolInstance.SendAsyncRTNRequest(ntwrk, adapterHelper.Adapter, ConnectionState.Connected, null);
			}
			catch (Exception ex)
			{
				_log.Info("Exception in sending RTN message on connection failure {0}", ex);
			}
			
			// check and stop connection sharing if Venu detected and sharing is not allowed
			if (_sharedConnectionDetails.IsConnectionShared)
			{
				bool sharingEnabledFromConsole;
				bool sharingEnabledOnCND;
				//get shared connection settings
				ConfigManager.ConfigManagerInstance.GetConnectionSharingSettings(out sharingEnabledFromConsole, out sharingEnabledOnCND);

				Boolean stopSharedConn = false;
				// A Wi-Fi connect stops sharing by default. The only exception is a connect on the
				// shared profile's own SSID, compared case-insensitively, which is ignored.
				if (ntwrk != null && ntwrk.MediaType==EnumMediaType.WiFi)
				{
					//Incase we receive notification for shared connection, which could be net management adapter, we should ignore it 
					//if the connection is shared on ad-doc network
					stopSharedConn = true;
					SharedConnectionNetworkProfile sharedNetworkProfile = new SharedConnectionNetworkProfile();
					if (ConfigManager.ConfigManagerInstance.GetSharedConnectionProfile(out sharedNetworkProfile))
					{
						if (!string.IsNullOrEmpty(sharedNetworkProfile.SSID) &&
							ntwrk.Network.NetworkName.ToLower().Equals(sharedNetworkProfile.SSID.ToLower()))
						{
							_log.Info("Received connect on shared ad-hoc network {0}. Ignoring..", sharedNetworkProfile.SSID);
							stopSharedConn = false;
						}
					}
					else
					{
						_log.Info("Stopping connection sharing as connected media is Wifi");
					}
				}
				else if (!sharingEnabledOnCND && !string.IsNullOrEmpty(venueId))
				{
					_log.Info("Stopping connection sharing as Venue {0} detected and Sharing is disabled on CND", venueId);
					stopSharedConn = true;
				}
				if (stopSharedConn)
				{
					StopSharedConnection();
				}
			}
			
			//Pass along the event to to whoever is interested:
			MobilityEngineEventDispatcher.DispatchEvent(new ConnectedEvent(ntwrk,
				adapterHelper.Adapter,
				connectingPerRequest, evt.ConnectionState,
				evt.IsFinalState, venueId, venueDesc, venueType));

			// A separate event instance with the same values is recorded for profiling.
			NetworkConnectionsProfiler.ConnectionsProfilerManager.Instance.AddConnectedEvent(new ConnectedEvent(ntwrk,
				adapterHelper.Adapter,
				connectingPerRequest, evt.ConnectionState,
				evt.IsFinalState, venueId, venueDesc, venueType));

			// Update connecting network status and notify callers if connection 
			// request has completed
			if (IsConnectingNetwork(uniqueNetworkId) && evt.IsFinalState )
			{
				ConnectingNetwork = null;
			}

			//this is the begining of the new connection so should reset the _disconnectReason
			_log.Info("Connection established. Set _disconnectReason = NONE");
			// Cleared so that a later disconnect reports only its own reason.
			_disconnectReason = EnumDisconnectReason.NONE;

			//Setting disconnect on logoff for adapters using NDIS connect at adapter level and
			//no profile is pushed for the network
			//Implement Option --";Disconnect when logging out of this machine" irrespective of 
			// what is configured at the network level
			SetDisconnectOnLogOffValues(adapId, adapterHelper.NetworkName, !connectingPerRequest);

			//Set Wi-Fi Granularity block attributes if it has associated granularity profile.
			if (!connectingPerRequest && ntwrk != null && ntwrk.MediaType == EnumMediaType.WiFi)
			{
				SetWiFiGranularityBusVariables(ntwrk); 
			}
			
			//Specific process for Mobile Broadband WAN adapter
			if(ntwrk != null && ntwrk.MediaType == EnumMediaType.MobileData)
			{
				MBNetwork mbNtwrk = ntwrk.Network as MBNetwork;
				if (mbNtwrk != null)
				{
					// Both ROAMING and ROAMING_AUTO count as roaming.
					EPCmdProxy.Instance.SetBusVariable(new BusVariable("mbRoaming",
						(mbNtwrk.RoamingStatus == EnumMBNetworkRoamingType.Roaming || mbNtwrk.RoamingStatus == EnumMBNetworkRoamingType.PreferredRoaming).ToString()
					), true);
				}
			}

			EnumMediaType media = adapterHelper.Adapter.DeviceInfo.Media;
			String netName = adapterHelper.Adapter.NetworkName;
			// With no network object, VPN auto-connect is treated as allowed.
			bool autoConnectUserEnabledValue = ntwrk == null || ntwrk.AllowVPNAutoConnect;
			if (!autoConnectUserEnabledValue)
			{
				_log.Info("NtwkProf: Disabling VPN for network {0}", ntwrk);
			}

			// save venue type
			EPCmdProxy.Instance.SetBusVariables(new BusVariable[]
			    {
			        new BusVariable("mediaType", media.ToString(), EnumVarMode.System),
			        new BusVariable("networkName", netName, EnumVarMode.System),
			        new BusVariable("authPrefix", ntwrk != null ? ntwrk.DirPrefix : string.Empty, EnumVarMode.System),
			        new BusVariable("authSuffix", ntwrk != null ? ntwrk.DirSuffix : string.Empty, EnumVarMode.System),
			        new BusVariable("authMethod", ntwrk != null ? ntwrk.DirAuthMethod : string.Empty, EnumVarMode.System),
			        new BusVariable("inheritedConnection", (!connectingPerRequest).ToString(), EnumVarMode.System),
			        new BusVariable("venueType", venueType, EnumVarMode.System),
			        new BusVariable("autoconnectUserEnabled", autoConnectUserEnabledValue.ToString(), EnumVarMode.System)
			    }
				);

			int connCount = GetConnectedAdapterCount();
			// A count of one means this adapter is the first connection, so the overall status
			// becomes Connected only then.
			if (connCount == 1)
			{
				EPCmdProxy.Instance.SetBusVariable(new BusVariable("internetConnStatus", "Connected",
					EnumVarMode.System), true);
			}

			EPCmdConnStatusHelper.Instance.UpdateConnection(EnumVarMode.System, media, adapId.NativeId, netName, "Connected",
				(!connectingPerRequest).ToString());

			_log.Info("Set media {0} and connection status Connected into the BUS", media.ToString());
			
			// The connected message is sent only for the first connection, matching the status
			// update above.
			if (connCount == 1)
			{
				string strHandler;
				SendEPCmd("HandleConnectedEvent", "ConnManager.MsgConnected", out strHandler);
			}

			EnforceEthernetRestrictions(adapId, evt.UniqueNetworkId);

			//Retrieve dialer id.
			sydeTix.SensitiveDataStore.USID.Instance.ObtainDialerId();
		}

        /// <summary>
        /// Only the first adapter that detects a venue re-detects. Venue status for all networks is
        /// pushed afterwards either way.
        /// </summary>
        void MNAATReDetectVenue()
        {
            try
            {
                //find adapter that successfully detected a venue and re-detect
                foreach (AdapterConnectionHelper helper in _adapters)
                {
                    if (helper != null)
                    {
                        if (helper.DetectVenue()) break;
                    }
                }

                UpdateNetworkStatusWithCND();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

		void UpdateNetworkStatusWithCND()
        {
			// These values are read from the bus. They are only as current as the last writes to
			// the bus.
			string cndEnabledAdapterId = EPCmdProxy.Instance.GetBusVariableValue("venueAdapterID", false);
			string venueID = EPCmdProxy.Instance.GetBusVariableValue("venueID", false);
			string venueType = EPCmdProxy.Instance.GetBusVariableValue("venueType", false);
			string venueDescription = EPCmdProxy.Instance.GetBusVariableValue("venueDescription", false);
			_log.Info("CND BusVariable AdapterID found : {0}", cndEnabledAdapterId);

            List<OpenMobileNetwork> oNetworks = GetAllNetworks();
            if (oNetworks != null && oNetworks.Count > 0)
            {
                foreach (OpenMobileNetwork network in oNetworks)
                {
					UniqueNetworkId uniqueNetworkId = network.GetUniqueNetworkId();

					if (network.Network.ConnectionState == ConnectionState.Connected)
                    {

						// Only the connected network on the adapter named in venueAdapterID,
						// compared case-insensitively, gets venue details. Every other connected
						// network receives nulls, which clears its venue display.
						if (uniqueNetworkId != null && uniqueNetworkId.AdapterId != null && uniqueNetworkId.AdapterId.NativeId.Equals(cndEnabledAdapterId, StringComparison.OrdinalIgnoreCase))
						{
							_log.Info("Sending CNDUpdateEvent for {0} | {1} | {2} | {3}", network.NetworkName, venueID, venueDescription, venueType);
							MobilityEngineEventDispatcher.DispatchEvent(new CNDInfoUpdatedEvent(network, venueID, venueDescription, venueType));
						}
						else
						{
							_log.Info("Sending NULL CNDUpdateEvent for {0}", network.NetworkName);
							MobilityEngineEventDispatcher.DispatchEvent(new CNDInfoUpdatedEvent(network, null, null, null));
						}
                    }
                }
            }
        }

		/// <summary>
		/// Forwards intermediate progress only. No adapter state changes here apart from the
		/// network name.
		/// </summary>
		void HandleIntermediateConnProgressEvent(ConnectionStateEvent evt)
		{
			AdapterId adapId = evt.UniqueNetworkId.AdapterId;
			Logic.Assert(adapId != null, "HandleIntermediateConnProgressEvent: Empty adapterId");
			Logic.Assert(!string.IsNullOrEmpty(evt.UniqueNetworkId.NetworkName),
				"HandleIntermediateConnProgressEvent: Empty NetworkName", adapId);

			AdapterConnectionHelper adapterHelper = GetAdapterConnectionHelper(adapId);
			Logic.Assert(adapterHelper != null,
				"HandleIntermediateConnProgressEvent: Adapter with id {0} is not found", adapId);

			adapterHelper.NetworkName = evt.UniqueNetworkId.NetworkName;
			
			//Pass along the event to to whoever is interested:
			MobilityEngineEventDispatcher.DispatchEvent( new ConnProgressEvent(
				evt.UniqueNetworkId,
				evt.ConnectionState,
				evt.IsFinalState) );


			_log.Info("Dispatched event : {0}", evt.ConnectionState);
		}

		void HandleDisconnectingEvent(ConnectionStateEvent evt)
		{
			AdapterId adapId = evt.UniqueNetworkId.AdapterId;
            AdapterConnectionHelper adapterHelper = GetAdapterConnectionHelper(adapId);
            if (adapId != null && adapterHelper == null)
            {
                _log.Info("Adapter with id {0} is not found", adapId);
                return;
            }

			adapterHelper.Disconnecting();
		}

		/// <summary>
		/// Handles a disconnect. It updates status and the bus, then resumes at most one adapter in
		/// this order: pending, then blocked, then waiting for credentials.
		/// </summary>
		void HandleDisconnectedEvent(ConnectionStateEvent evt)
		{
		    UniqueNetworkId uniqueNetworkId = evt.UniqueNetworkId;
            AdapterId adapId = uniqueNetworkId.AdapterId;
			AdapterConnectionHelper adapterHelper = GetAdapterConnectionHelper(adapId);

			NetworkConnectionsProfiler.ConnectionsProfilerManager.Instance.RemoveConnectedEvent(adapId);

			// A disconnect on the shared ad-hoc network only marks the adapter disconnected. It
			// leaves the request flag, sharing, the bus and any pending adapters untouched.
			if (IsICSAdhocNetwork(uniqueNetworkId))
			{
				_log.Info("Received disconnected on Adoc netwrok, hence ignoring...");
				if (adapterHelper != null)
					adapterHelper.CurrentConnStatus = AdapterConnectionHelper.AdapterCurrentStatus.DISCONNECTED;
				return;
			}

			// Any later connect is treated as inherited unless a pending connect below sets the
			// flag again.
			_connectingPerRequest = false;

			//update the disconnect on login value.
			SetDisconnectOnLogOffValues(adapId, adapterHelper?.NetworkName, false);
            // Sharing stops only when the network being shared is the one that dropped.
            if (_sharedConnectionDetails.IsConnectionShared && _sharedConnectionDetails.SharedNetwork.Key.Equals(uniqueNetworkId.Key))
            {
                _log.Info("Stopping connection sharing");
                StopSharedConnection();
            }

            if (adapId != null && adapterHelper == null)
            {
                _log.Info("Adapter with id {0} is not found", adapId);
                return;
            }

			adapterHelper.NetworkName = uniqueNetworkId.NetworkName;

			// The guard stops a repeated disconnect for the same adapter from dispatching events
			// or clearing the bus twice.
			if (!adapterHelper.IsDisconnected())
			{
				//Pass along the event to whoever is interested:
				MobilityEngineEventDispatcher.DispatchEvent( new DisconnectedEvent(
					uniqueNetworkId, evt.ConnectionState,
					_disconnectReason, evt.IsFinalState) );

				if (IsConnectingNetwork(uniqueNetworkId) && evt.IsFinalState)
				{
					ConnectingNetwork = null;

				}
				adapterHelper.DisconnectDone(_disconnectReason);
				_log.Info("Disconnected. _disconnectReason = {0}", _disconnectReason);
				
				RestoreNativeConnections();

				// When WWAN drops while a hotspot is connected, the bus keeps its current
				// connection entry.
				bool updateBus = true;
				//in case if WWAN adapter prior to adapter disconnect,
				//HOTSPOT already connected before WWAN connection established
				//we should not clear all the variables in BUS, should keep it the way it is
				if (adapterHelper.Adapter.DeviceInfo.Media == EnumMediaType.MobileData)
				{
					foreach (AdapterConnectionHelper tempAdHelper in _adapters)
					{
						if (tempAdHelper.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.CONNECTED 
							&& tempAdHelper.Adapter.DeviceInfo.Media == EnumMediaType.WiFi)
						{
							updateBus = false;
							break;
						}
					}
				}

				int connCount = GetConnectedAdapterCount();

				// Once no adapter is connected, all network, auth and venue variables are cleared.
				if (connCount == 0)
				{
					EPCmdProxy.Instance.SetBusVariables(new BusVariable[]
					    {
					        new BusVariable("networkName", string.Empty, EnumVarMode.System),
					        new BusVariable("authPrefix", string.Empty, EnumVarMode.System),
					        new BusVariable("authSuffix", string.Empty, EnumVarMode.System),
					        new BusVariable("authMethod", string.Empty, EnumVarMode.System),
					        new BusVariable("internetConnStatus", "Disconnected", EnumVarMode.System),
					        new BusVariable("venueID", string.Empty, EnumVarMode.System),
					        new BusVariable("venueDescription", string.Empty, EnumVarMode.System),
					        new BusVariable("venueAdapterID", string.Empty, EnumVarMode.System)
					    });

					var venueType = EPCmdProxy.Instance.GetBusVariableValue("venueType", false);
					// venueType is written only when it differs from the value already stored.
					if(venueType != "no venue detected")
					{
						EPCmdProxy.Instance.SetBusVariable(new BusVariable("venueType", "no venue detected", EnumVarMode.System), true);
					}

					EPCmdProxy.Instance.SetBusVariable(new BusVariable("waitCndDetection", "false", EnumVarMode.System), true);

					// The cancelled flag suppresses exactly one disconnect message and is then
					// reset.
					if (adapterHelper.ConnectionCancelled)
					{
						//If the user already cancelled, just reset the flag and do nothing
						adapterHelper.ConnectionCancelled = false;
					}
					else
					{
						string strHandler;
						SendEPCmd("HandleDisconnectedEvent", "ConnManager.MsgDisconnected", out strHandler);
					}
					

				}
				//in case if WWAN adapter, HOTSPOT already connected before WWAN connection established
				//we should not clear all the variables in BUS, should keep it the way it is

				if (updateBus)
					EPCmdConnStatusHelper.Instance.UpdateConnection(EnumVarMode.System, uniqueNetworkId.MediaType,
						uniqueNetworkId.AdapterId.NativeId, uniqueNetworkId.NetworkName,
						"Disconnected", string.Empty);

			}

			// Pairs with the pause done when the hotspot connected.
			if (adapterHelper.Adapter.DeviceInfo.Media == EnumMediaType.WiFi)
			{
				//This code segment should restore the paused WWAN state machine, in cases where HOTSPOT is connected and disconnected. 
				ResumeStateMachine(EnumMediaType.MobileData);
			}

			// Adapters left linked up or waiting for credentials refresh their state, since the
			// set of connections has changed.
			foreach (AdapterConnectionHelper helper in _adapters.Where(o => o.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.LINKEDUP || o.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.EXTERNAL_LINKEDUP_WAITING_CREDS))
			{
				helper.ConnectionSM.RefreshStatus();
			}

			EPCmdProxy.Instance.SetBusVariable(new BusVariable("inheritedConnection", string.Empty,
				EnumVarMode.System), true);

			AdapterConnectionHelper pendingAdapterConnHelper = GetPendingAdapterConnHelper();
			AdapterConnectionHelper blockedAdapterConnHelper = GetBlockedAdapterConnHelper();
			// The 802.1x and provisioning flags are cleared after any Wi-Fi disconnect, or once
			// nothing remains connected.
			if (GetConnectedAdapterCount() == 0 || uniqueNetworkId.MediaType == EnumMediaType.WiFi)
			{
				EPCmdProxy.Instance.SetBusVariable(new BusVariable("is802.1x", string.Empty,
					EnumVarMode.System), true);
				EPCmdProxy.Instance.SetBusVariable(new BusVariable("isProvisioned", string.Empty,
				                                                   EnumVarMode.System), true);
			}

			// Only one of the three resume paths runs per disconnect.
			if (pendingAdapterConnHelper != null)
			{
				//If its disconnection from negotiate 802.1x, it will disconnect to connect other adapter which
				//disconnect an connect adapter which require to be connect after that is successful.

				//Get the Ntwrk which disconnected, and get the type of AdapterConnHelper which it is associated with. 
				//Do this only if the current adapter is for Media type WiFi
				OpenMobileNetwork network = GetOpenMobileNetwork(pendingAdapterConnHelper._pendingUiqueNetworkId);
				if (network.MediaType == EnumMediaType.WiFi)
				{
					//Set the Current Connectiong Network WiFi Granularity Block Status, if network is associated 
					//with WiFi Granulariy profile.
					SetWiFiGranularityBusVariables(network); 
				}

				if (IsAllowedToConnect(pendingAdapterConnHelper._pendingUiqueNetworkId, null))
				{ 
					pendingAdapterConnHelper.ConnectPending();
					// Set after the pending connect, so the next connected event counts as
					// user-requested.
					_connectingPerRequest = true;
				}
			}
			else if (blockedAdapterConnHelper != null)
			{
				//If there is blocked adapter after the current disconnect, unblock it.
				ENetAdapter adapter = blockedAdapterConnHelper.Adapter as ENetAdapter;
				EnumErrorCode unblockSuccess = adapter.Unblock();

				LANDeviceInfo info = adapter.DeviceInfo as LANDeviceInfo;

				// The adapter is marked connected only if unblocking succeeded and its link is
				// actually established.
				if (unblockSuccess == EnumErrorCode.ERROR_SUCCESS && IsConnectionEstablished(info))
				{
					_log.Info("Unblocked Ethernet adapter");
					blockedAdapterConnHelper.CurrentConnStatus = AdapterConnectionHelper.AdapterCurrentStatus.CONNECTED;

					var uid = GetUniqueNetworkId(blockedAdapterConnHelper.Adapter.DeviceInfo.Id);
					MobilityEngineEventDispatcher.DispatchEvent(new ConnProgressEvent(uid, ConnectionState.Connected, evt.IsFinalState));
                    if (IsConnectingNetwork(uid) && evt.IsFinalState)
					{
						ConnectingNetwork = null;
					}
				}
			}
			else
			{
				AdapterId waitingAdapterId;
				if (FindWaitingAdapter(out waitingAdapterId))
				{
					AdapterConnectionHelper adapterConnHlpr = GetAdapterConnectionHelper(waitingAdapterId);
					if (adapterConnHlpr.CurrentConnStatus ==
						AdapterConnectionHelper.AdapterCurrentStatus.EXTERNAL_LINKEDUP_WAITING_CREDS)
					{
						var uid = GetUniqueNetworkId(waitingAdapterId);
                        MobilityEngineEventDispatcher.DispatchEvent(new ConnProgressEvent(uid, ConnectionState.LinkConnected, evt.IsFinalState));
                        if (IsConnectingNetwork(uid) && evt.IsFinalState)
							ConnectingNetwork = null;
                    }
                }

			}
		}

		/// <summary>
		/// Returns true only for an ad-hoc Wi-Fi network whose SSID matches the shared profile. Any
		/// exception yields false.
		/// </summary>
		private bool IsICSAdhocNetwork(UniqueNetworkId uniqueNetworkId)
		{
			bool isAdhoc = false;
			try
			{
				if (uniqueNetworkId == null)
				{
					_log.Info("uniqueNetworkId is null");
					return isAdhoc;
				}

				if (uniqueNetworkId.MediaType == EnumMediaType.WiFi)
				{
					string networkName = uniqueNetworkId.NetworkName.ToLower();
					bool isAdhocMode = false;
					_log.Info("Checking if adhoc network,  media WIFI, network:{0}", networkName);

					OpenMobileNetwork ntwrk = GetOpenMobileNetwork(uniqueNetworkId);
					if (ntwrk != null)
					{
						_log.Info("GetOpenMobileNetwork(uniqueNetworkId) succeded,network name:{0}", ntwrk.Network.NetworkName);
						if (ntwrk.Network != null)
						{
							isAdhocMode = ((WiFiNetwork)ntwrk.Network).NetworkMode == EnumNetworkMode.Independent;
						}
						else
						{
							_log.Info(" OpenMobileNetwork.Network is null");
						}
					}
					else
					{
						// An unknown network is treated as ad-hoc, but it still has to match the
						// shared profile's SSID.
						isAdhocMode = true;
					}

					SharedConnectionNetworkProfile sharedNetworkProfile;
					if (isAdhocMode &&
						ConfigManager.ConfigManagerInstance.GetSharedConnectionProfile(out sharedNetworkProfile) &&
						string.Equals(sharedNetworkProfile.SSID, uniqueNetworkId.NetworkName, StringComparison.OrdinalIgnoreCase))
					{
						_log.Info("The network is adhoc, profile SSID:{0}", sharedNetworkProfile.SSID);
						isAdhoc = true;
					}
				}
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}
			return isAdhoc;
		}

		private UniqueNetworkId GetUniqueNetworkId(AdapterId adapterId)
		{
			AdapterConnectionHelper adapterHelper = GetAdapterConnectionHelper(adapterId);
			EnumMediaType media = adapterHelper.Adapter.DeviceInfo.Media;
			// For WWAN the adapter's friendly name is used as the network name, not the stored
			// network name.
			string networkName = media == EnumMediaType.MobileData
				? adapterHelper.Adapter.DeviceInfo.FriendlyName
				: adapterHelper.NetworkName;
			UniqueNetworkId uniqueNetworkId = new UniqueNetworkId(adapterId, networkName, media);
			return uniqueNetworkId;
		}
	}
}
