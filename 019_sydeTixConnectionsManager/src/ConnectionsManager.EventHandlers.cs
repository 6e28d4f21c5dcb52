using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineConfigData;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.MobilityService.Events;
using Microsoft.Win32;
using sydeTix.Logger;

namespace sydeTix.ConnectionsManager
{
    public sealed partial class ConnectionsManager : MobilityEngineTask, IConnectionsManager, IConnectionStateReporting
    {
        #region Event Handling

        /// <summary>
        /// Picks the branch by testing the event's concrete type in order, so an event of none of
        /// the six listed types is dropped without any reply.
        /// </summary>
        private void OnConnectionPolicyEvent(ConnectionPolicyEvent evt)
        {
            if (evt is ProceedToConnectEvent)
            {
                ProceedToConnectEvent e = (ProceedToConnectEvent)evt;
                UniqueNetworkId uniqueNetworkId = e.OpenMobileNetwork.GetUniqueNetworkId();

                GetAdapterConnectionHelper(uniqueNetworkId.AdapterId);

                OpenMobileNetwork network = GetOpenMobileNetwork(uniqueNetworkId);
                // The candidate networks depend on the adapter/network pair, the requested auth
                // method and the open network found for that id. An empty list means nothing can
                // authenticate here, so IgnoreConnectionEvent is dispatched instead of starting a
                // connect.
                List<AuthenticatedNetwork> matchingNetworks = _matchNetworks.GetMatchingNetworks(uniqueNetworkId, e.AuthMethod, network);

                if (matchingNetworks.Count > 0)
                    HandleConnectRequest(uniqueNetworkId, e.AuthMethod, matchingNetworks);
                else
                    MobilityEngineEventDispatcher.DispatchEvent(new IgnoreConnectionEvent(uniqueNetworkId));
            }
            else if (evt is PolicyEnforcedConnectionNotAllowed)
            {
                PolicyEnforcedConnectionNotAllowed pEvt = (PolicyEnforcedConnectionNotAllowed)evt;
                UniqueNetworkId uniqueNetworkId = pEvt.OpenMobileNetwork.GetUniqueNetworkId();
                var helper = GetAdapterConnectionHelper(uniqueNetworkId.AdapterId);
                String message = pEvt.UserMessage;
                // The policy message is shown from the handling thread, whereas AlertToUserEvent
                // goes through DisplayAsyncMessageBox and its own thread.
                EPcmdHelper.EPCmdProxy.Instance.UIMessageBoxNoAutoReset(message, galroLor.WinProgram.GetProductTitle(),
                                    EPcmdHelper.EPCmdProxy.MsgBoxButton.OK.ToString(), EPcmdHelper.EPCmdProxy.ToastUIIcon.Question.ToString(), 0);
                // A disconnect happens only when the adapter is known and not already
                // DISCONNECTED; otherwise the event is answered with IgnoreConnectionEvent. The
                // early assignment matters when IsAllowedToDisconnect refuses, because the field
                // then keeps DISCONNECT_ON_USAGE_ENFORCEMENT. When it allows, the overload below
                // first resets the field to NONE and then sets it back to this reason through its
                // switch.
                if (helper != null && helper.CurrentConnStatus != AdapterConnectionHelper.AdapterCurrentStatus.DISCONNECTED)
                {
                    _disconnectReason = EnumDisconnectReason.DISCONNECT_ON_USAGE_ENFORCEMENT;
                    HandleDisconnectRequest(EnumDisconnectReason.DISCONNECT_ON_USAGE_ENFORCEMENT, uniqueNetworkId.AdapterId);
                }
                else
                    MobilityEngineEventDispatcher.DispatchEvent(new IgnoreConnectionEvent(uniqueNetworkId));
            }
            else if (evt is UserConsentRequiredEvent)
            {
                UserConsentRequiredEvent ucrEvt = (UserConsentRequiredEvent)evt;
                OpenMobileNetwork network = ucrEvt.OpenMobileNetwork;
                UniqueNetworkId uniqueNetworkId = network.GetUniqueNetworkId();
                AdapterId adapterId = uniqueNetworkId.AdapterId;
                AdapterConnectionHelper adapterConnHelper = GetAdapterConnectionHelper(adapterId);

                // Every step below dereferences the helper, so a missing adapter is reported here.
                Logic.Assert(adapterConnHelper != null, "UserConsentRequiredEvent: Adapter with id {0} is not found", adapterId);

                // The name is overwritten only while disconnected, so an adapter that is already
                // on a network keeps that name while consent for another one is pending.
                if (adapterConnHelper.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.DISCONNECTED)
                    adapterConnHelper.NetworkName = uniqueNetworkId.NetworkName;

                // These two values are exactly what HandleUserConsentProvidedEvent reads to
                // rebuild the connect request once the user answers.
                adapterConnHelper._pendingAuthenticationMethod = ucrEvt.AuthMethod;
                adapterConnHelper._pendingUiqueNetworkId = ucrEvt.OpenMobileNetwork.GetUniqueNetworkId();

                // The current status is saved before the switch to the waiting state so the
                // consent reply can put it back unchanged.
                adapterConnHelper.PreviousConnStatus = adapterConnHelper.CurrentConnStatus;
                adapterConnHelper.CurrentConnStatus = AdapterConnectionHelper.AdapterCurrentStatus.CONNECTING_WAITING_USER_CONSENT;

                MobilityEngineEventDispatcher.DispatchEvent(new UserConsentProgressEvent(uniqueNetworkId, ConnectionState.WaitingForUserConsent, false, ucrEvt.UserMessage));
            }
            else if (evt is AlertToUserEvent)
            {
                AlertToUserEvent alertEvt = (AlertToUserEvent)evt;

                // The alert goes to a background thread so this handler does not wait for the user
                // to close the box.
                DisplayAsyncMessageBox(alertEvt.UserMessage);
            }
            else if (evt is ProceedAmIOnEvent)
            {
                ProceedAmIOnEvent amEvt = (ProceedAmIOnEvent)evt;
                // The network must be present because its id selects which adapter's helper
                // proceeds.
                Logic.Assert(amEvt.OpenMobileNetwork != null, "Network cannot be null");

                UniqueNetworkId uniqueNetworkId = amEvt.OpenMobileNetwork.GetUniqueNetworkId();
                AdapterId adapterId = uniqueNetworkId.AdapterId;
                AdapterConnectionHelper adapterConnHelper = GetAdapterConnectionHelper(adapterId);
                // The result of the check is handed straight to the adapter's helper; nothing else
                // changes here.
                adapterConnHelper.ProceedAmIOn();
            }
            else if (evt is IgnoreAmIOnEvent)
            {
                IgnoreAmIOnEvent amEvt = (IgnoreAmIOnEvent)evt;
                Logic.Assert(amEvt.OpenMobileNetwork != null, "Network cannot be null");

                UniqueNetworkId uniqueNetworkId = amEvt.OpenMobileNetwork.GetUniqueNetworkId();
                AdapterId adapterId = uniqueNetworkId.AdapterId;
                AdapterConnectionHelper adapterConnHelper = GetAdapterConnectionHelper(adapterId);
                // Mirrors the proceed branch but tells the helper to ignore the check result.
                adapterConnHelper.IgnoreAmIOn();
            }
        }

        /// <summary>
        /// Shows a message box without blocking the caller. The text goes in as the thread start
        /// argument and is cast back to String inside the delegate.
        /// </summary>
        private void DisplayAsyncMessageBox(String message)
        {
            ParameterizedThreadStart start = (o) =>
            {
                EPcmdHelper.EPCmdProxy.Instance.UIMessageBoxNoAutoReset((String)o, galroLor.WinProgram.GetProductTitle(),
                                    EPcmdHelper.EPCmdProxy.MsgBoxButton.OK.ToString(), EPcmdHelper.EPCmdProxy.ToastUIIcon.Question.ToString(), 0);
            };
            Thread t = ManagedThread.CreateThread("Usage Alert MessageBox thread", start);
            // A background thread does not keep the process alive, so an unanswered alert cannot
            // hold up shutdown.
            t.IsBackground = true;
            t.Start(message);
        }

        /// <summary>
        /// Answers only when a helper matches both the adapter and the network name; for an unknown
        /// pair no event is sent back at all.
        /// </summary>
        private void OnConnectionStateRequest(ConnectionStateRequestEvent connReqEvt)
        {
            UniqueNetworkId networkId = connReqEvt.NetworkId;
            AdapterConnectionHelper helper = GetMatchingAdapterConnectionHelper(networkId);

            if (helper != null)
            {
                MobilityEngineEventDispatcher.DispatchEvent(new NetworkConnectionStateEvent(networkId, helper.ConnectionState));
                _log.Info("Connection State of Added network : {0}, {1}. Sending ConnectionState Event.", networkId, helper.ConnectionState);
            }
        }

        /// <summary>
        /// Disconnects only the helper that is currently tied to the vanished network on that
        /// adapter. The reason is stored before Disconnect so code reacting to the disconnect can
        /// tell it apart from a user request.
        /// </summary>
        private void OnNetworkRemovedEvent(NetworkRemovedEvent ntwkRemovedEvt)
        {
            UniqueNetworkId networkId = ntwkRemovedEvt.NetworkId;
            AdapterConnectionHelper helper = GetMatchingAdapterConnectionHelper(networkId);

            if (helper != null)
            {
                _log.Info("Network {0} disappeared. Disconnect request sent.", networkId);
                _disconnectReason = EnumDisconnectReason.DISCONNECT_ON_NETWORK_DISAPPEARANCE;
                helper.Disconnect(EnumDisconnectReason.DISCONNECT_ON_NETWORK_DISAPPEARANCE);
            }
        }

        /// <summary>
        /// Both the adapter id and the helper's current NetworkName must match. For example, a
        /// helper on adapter A tied to "Office" does not match a request for A/"Guest", and null is
        /// returned.
        /// </summary>
        private AdapterConnectionHelper GetMatchingAdapterConnectionHelper(UniqueNetworkId networkId)
        {
            return _adapters.FirstOrDefault(o => o.Adapter.DeviceInfo.Id.Equals(networkId.AdapterId) && o.NetworkName == networkId.NetworkName);
        }

        /// <summary>
        /// Only ConnQualityTestResult carries measurements; every other profiler event falls
        /// through untouched.
        /// </summary>
        private void OnConnectionProfilerEvent(NetworkConnectionsProfiler.ConnectionProfilerEvent e)
        {
            var qualityLogEvt = e as NetworkConnectionsProfiler.ConnQualityTestResult;
            
            // qualityLogEvt will be null for events other than ConnQualityTestResult

            if (qualityLogEvt != null)
            {
                // Test statuses ordered at or after Complete produce a manual-test
                // quality record; statuses before it are only forwarded to the UI below. This
                // relies on the enum's declared order.
                if (qualityLogEvt.TestStatus >= EnumConnectionQualityTestStatus.Complete)
                    new SqmBuilder().CreateManualTestSQMConnectionQualityRecord(qualityLogEvt);

                // The UI receives every manual result whatever its status, so progress statuses
                // that come before Complete are shown but not recorded.
                MobilityEngineEventDispatcher.DispatchEvent(new ConnectionQualityEventArg(qualityLogEvt.ID, qualityLogEvt.TimeStamp, 
                    qualityLogEvt.TestStatus, qualityLogEvt.DownloadDataRate, qualityLogEvt.UploadDataRate, qualityLogEvt.Latency, 
                    qualityLogEvt.PacketLoss, qualityLogEvt.ConnectionQuality, qualityLogEvt.Email, qualityLogEvt.WebBrowsing,
                    qualityLogEvt.Voice, qualityLogEvt.Video));
            }
        }

        /// <summary>
        /// Automatic tests are only recorded; unlike manual tests they are not forwarded to the UI
        /// from here.
        /// </summary>
        private void OnAutoConnectionProfilerEvent(ConnQualityEvent e)
        {
            // Same threshold as for manual tests: only statuses ordered at or after
            // Complete are recorded, and a null event is skipped.
            if (e != null && e.TestStatus >= EnumConnectionQualityTestStatus.Complete)
            {
                new SqmBuilder().CreateAutoTestSQMConnectionQualityRecord(e);
            }
        }

        private void HandleDeviceArrival(AdapterId deviceId)
        {
            // Only adapters already listed by GetAllAdapters get a connection state machine; an
            // unknown id is ignored without a log entry.
            GenericAdapter adapter = GetAllAdapters().FirstOrDefault(o => o.DeviceInfo.Id == deviceId);
            if (adapter != null)
            {
                _log.Info("HandleDeviceArrival: got DeviceArrived event for adapter {0}", deviceId);
                LaunchConnectionStateMachine(adapter);
            }
        }

        private void HandleDeviceRemoval(AdapterId deviceId)
        {
            try
            {
                _log.Info("HandleDeviceRemoval: got DeviceRemoved event for adapter {0}", deviceId);
                AdapterConnectionHelper ach;
                bool found;

                // The lookup and the removal are in separate lock sections, so the state machine's
                // Cancel runs without the collection lock held.
                lock (_adapterCollection)
                {
                    found = _adapterCollection.TryGetValue(deviceId, out ach);
                }

                if (found)
                {
                    // The state machine is cancelled before the entry is dropped so nothing keeps
                    // driving the removed adapter.
                    if (ach.ConnectionSM != null) ach.ConnectionSM.Cancel();

                    lock (_adapterCollection)
                    {
                        _adapterCollection.Remove(deviceId);
                        // The modification callback runs while the lock is still held, right after
                        // the removal.
                        OnAdapterCollectionModified();
                    }

                    // Native connections are restored only when the removed adapter was actually
                    // found.
                    RestoreNativeConnections();
                }
            }
            catch (Exception err)
            {
                // Any failure is logged and swallowed so one bad removal does not stop event
                // processing.
                _log.Error(err);
            }
        }

        /// <summary>
        /// Decides whether the requested adapter can connect now or must wait while another adapter
        /// is disconnected. With a connected adapter, the decision depends on whether it is the
        /// same adapter and on both media types. With a waiting adapter, the decision depends on
        /// whether it is the same adapter. With neither, the connect proceeds at once.
        /// </summary>
        private void HandleConnectRequest(UniqueNetworkId uniqueNetworkId, AuthenticationMethod requestedAuthMethod, List<AuthenticatedNetwork> matchingNetworks)
        {
            AdapterId adapterId = uniqueNetworkId.AdapterId;
            String networkName = uniqueNetworkId.NetworkName;
            AdapterConnectionHelper pRequestedAdapterHelper = GetAdapterConnectionHelper(adapterId);

            // A known id without a helper ends here with only a log line and no event dispatched.
            if (adapterId != null && pRequestedAdapterHelper == null)
            {
                _log.Info("Adapter with id {0} is not found", adapterId);
                return;
            }

            _log.Info("User requested connect on adapter {0} for network {1}", adapterId, networkName);

            // A refusal is reported with IgnoreConnectionEvent and clears ConnectingNetwork so no
            // connect attempt stays recorded.
            if (!AllowConnection(adapterId))
            {
                MobilityEngineEventDispatcher.DispatchEvent(new IgnoreConnectionEvent(uniqueNetworkId));
                ConnectingNetwork = null;
                return;
            }

            // Marks the connection as user-requested. Its negation is what gets written as the
            // disconnect-on-logoff flag below and in the link handlers.
            _connectingPerRequest = true;

            bool connectingOnRequestedAdapter = false;
            AdapterId pConnectedAdapterId;
            AdapterId pLinkedUpAdapterId;

            if (DoesConnectedAdapterExist(out pConnectedAdapterId))
            {
                _log.Info("Connected adapter exists {0}", pConnectedAdapterId);
                if (adapterId.Equals(pConnectedAdapterId))
                {
                    // On the same adapter, reconnecting to the same network name leaves the reason
                    // at NONE, while another name counts as a switch. For example, adapter A
                    // connected to "Office" with a request for A/"Guest" gives
                    // DISCONNECT_ON_NETWORK_SWITCH.
                    if (uniqueNetworkId.NetworkName.Equals(pRequestedAdapterHelper.Adapter.NetworkName))
                    {
                        _disconnectReason = EnumDisconnectReason.NONE;
                    }
                    else
                    {
                        _disconnectReason = EnumDisconnectReason.DISCONNECT_ON_NETWORK_SWITCH;
                    }
                    _log.Info("Connected and requested adapters are the same._disconnectReason={0}", _disconnectReason);
                    connectingOnRequestedAdapter = true;
                }
                else
                {
                    _log.Info("Connected and requested adapters are NOT the same.");
                    AdapterConnectionHelper pConnectedAdapterHelper = GetAdapterConnectionHelper(pConnectedAdapterId);
                    // Only Wi-Fi requested while Ethernet is connected, with MNAAT off on both
                    // helpers, leads to a disconnect first. Any other mix, such as Ethernet
                    // requested while Wi-Fi is connected, connects the requested adapter without
                    // touching the connected one.
                    bool switchConnection = pRequestedAdapterHelper.Adapter.DeviceInfo.Media == EnumMediaType.WiFi &&
                            pConnectedAdapterHelper.Adapter.DeviceInfo.Media == EnumMediaType.Ethernet &&
                            !pConnectedAdapterHelper.MNAATEnabled && !pRequestedAdapterHelper.MNAATEnabled;

                    _log.Info("SwitchConnection : {0}, ConnAdapter MNAAT : {1}, RequestedAdapter MNAAT : {2}", switchConnection,
                                pConnectedAdapterHelper.MNAATEnabled, pRequestedAdapterHelper.MNAATEnabled);

                    if (switchConnection)
                    {
                        _log.Info("Storing the request as pending and disconnecting the connected adapter");
                        // set bus var to report ETH -> WiFi on EPUI.
                        this.SetNetworkSwitchVariableIntoBus();

                        // The request is parked on the requested helper before the disconnect so
                        // it survives it. In this document it is resumed through
                        // GetPendingAdapterConnHelper and ConnectPending.
                        pRequestedAdapterHelper.SetPendingConnection(uniqueNetworkId, requestedAuthMethod, matchingNetworks);

                        // send the EPUI event.
                        var status = String.Empty;
                        SendEPCmd("HandleConnectRequest", "ConnManager.MsgPreDisconnect", out status);
                        _log.Info("_disconnectReason = DISCONNECT_ON_NETWORK_SWITCH ");
                        // The manager-wide reason records the switch, while the connected helper
                        // itself is told USER_DISCONNECTED.
                        _disconnectReason = EnumDisconnectReason.DISCONNECT_ON_NETWORK_SWITCH;
                        _log.Info("Calling Disconnect on connected adapter.");
                        pConnectedAdapterHelper.Disconnect(EnumDisconnectReason.USER_DISCONNECTED);
                    }
                    else
                    {
                        _log.Verbose("Connected and Requested Adapters are MNAAT Enabled.");
                        connectingOnRequestedAdapter = true;
                    }
                }
            }
            else if (FindWaitingAdapter(out pLinkedUpAdapterId))
            {
                _log.Info("Linkedup adapter exists {0}", pLinkedUpAdapterId);
                // A waiting adapter is one reported by FindWaitingAdapter; the same lookup serves
                // the key and consent handlers.
                if (pLinkedUpAdapterId.Equals(adapterId))
                {
                    _log.Info("Linkedup and requested adapters are the same.");
                    connectingOnRequestedAdapter = true;
                }
                else
                {
                    _log.Info("Linkedup and requested adapters are NOT the same, storing pending connect request.");
                    AdapterConnectionHelper pLinkedupAdapterHelper = GetAdapterConnectionHelper(pLinkedUpAdapterId);
                    // A different waiting adapter is disconnected and the new request parked, so
                    // nothing connects during this call.
                    pRequestedAdapterHelper.SetPendingConnection(uniqueNetworkId, requestedAuthMethod, matchingNetworks);
                    _log.Info("Calling Disconnect on linkedup adapter.");
                    _disconnectReason = EnumDisconnectReason.USER_DISCONNECTED;
                    pLinkedupAdapterHelper.Disconnect(EnumDisconnectReason.USER_DISCONNECTED);
                }
            }
            else
            {
                _log.Info("No connected adapter, calling Connect on requested adapter.");
                connectingOnRequestedAdapter = true;
            }

            if (connectingOnRequestedAdapter)
            {
                // The count is taken before connecting. When it is zero, this connect is the first
                // one, so the overall status and Wi-Fi bus variables are set; with another adapter
                // still connected they are left alone.
                var adapterCount = GetConnectedAdapterCount();

                if (adapterCount == 0)
                {
                    var network = GetOpenMobileNetwork(uniqueNetworkId);
                    if (network.MediaType == EnumMediaType.WiFi)
                    {
                        SetWiFiGranularityBusVariables(network);
                    }
                }

                // A refusal clears ConnectingNetwork, as the AllowConnection refusal does, but
                // dispatches no IgnoreConnectionEvent.
                if (IsAllowedToConnect(uniqueNetworkId, pConnectedAdapterId))
                {
                    if (adapterCount == 0)
                    {
                        // set "Connecting" status before performing any other operations.
                        EPcmdHelper.EPCmdProxy.Instance.SetBusVariable(new EPcmdHelper.BusVariable("internetConnStatus", "Connecting", EPcmdHelper.EnumVarMode.System), true);
                    }

                    // Because _connectingPerRequest was set true above, the flag passed here is
                    // false, and the view update below stores the text "False".
                    SetDisconnectOnLogOffValues(uniqueNetworkId.AdapterId, uniqueNetworkId.NetworkName, !this._connectingPerRequest);

                    // This sets varables memorized by View to track last successfuly connection.
                    sydeTix.EPcmdHelper.EPCmdConnStatusHelper.Instance.UpdateConnection(
                                 EPcmdHelper.EnumVarMode.System,
                                 uniqueNetworkId.MediaType,
                                 uniqueNetworkId.AdapterId.NativeId,
                                 uniqueNetworkId.NetworkName,
                                 "Connecting",
                                 (!this._connectingPerRequest).ToString()
                                );

                    // Connect comes last, after the bus variables and view values show the
                    // Connecting state.
                    pRequestedAdapterHelper.Connect(uniqueNetworkId, requestedAuthMethod, matchingNetworks);
                }
                else
                    ConnectingNetwork = null;
            }
        }

        /// <summary>
        /// Handles a user disconnect for one network. It does nothing when IsAllowedToDisconnect
        /// refuses, and it records USER_DISCONNECTED as the reason.
        /// </summary>
        private void HandleDisconnectRequest(UniqueNetworkId uniqueNetworkId)
        {
            if (IsAllowedToDisconnect())
            {
                AdapterId adapterId = uniqueNetworkId.AdapterId;
                AdapterConnectionHelper adapterConnHelper = GetAdapterConnectionHelper(adapterId);
                Logic.Assert(adapterConnHelper != null, "GetAdapterConnectionHelper returned null for adapter id {0}", adapterId);

                if (adapterConnHelper != null)
                {
                    _disconnectReason = EnumDisconnectReason.USER_DISCONNECTED;
                    _log.Info("_disconnectReason = USER_DISCONNECTED ");
                    var adapterCount = GetConnectedAdapterCount();
                    // "Disconnecting" is published only when exactly one adapter counts as
                    // connected; with two or more the overall status is not changed here.
                    if (adapterCount == 1)
                    {
                        EPcmdHelper.EPCmdProxy.Instance.SetBusVariable(new EPcmdHelper.BusVariable("internetConnStatus", "Disconnecting", EPcmdHelper.EnumVarMode.System), true);
                    }

                    // ICS ad hoc networks are left out of the view's last-connection tracking.
                    if (!IsICSAdhocNetwork(uniqueNetworkId))
                    {
                        sydeTix.EPcmdHelper.EPCmdConnStatusHelper.Instance.UpdateConnection(
                              sydeTix.EPcmdHelper.EnumVarMode.System,
                              uniqueNetworkId.MediaType,
                              uniqueNetworkId.AdapterId.NativeId,
                              uniqueNetworkId.NetworkName,
                              "Disconnecting",
                              String.Empty
                            );
                    }

                    SetDisconnectOnLogOffValues(uniqueNetworkId.AdapterId, uniqueNetworkId.NetworkName, false);//set DisconnectOnLogOff flag disabled.

                    adapterConnHelper.Disconnect(EnumDisconnectReason.USER_DISCONNECTED);
                }
            }
        }

        /// <summary>
        /// Disconnects an adapter for a given reason code. The shared reason is reset to NONE and
        /// then set to the code only for DISCONNECT_ON_SUSPEND and DISCONNECT_ON_USAGE_ENFORCEMENT.
        /// For example, USER_DISCONNECTED leaves NONE even though the helper still receives
        /// USER_DISCONNECTED.
        /// </summary>
        private void HandleDisconnectRequest(EnumDisconnectReason reasonCode, AdapterId adapterId)
        {
            if (IsAllowedToDisconnect())
            {
                AdapterConnectionHelper adapterConnHelper = GetAdapterConnectionHelper(adapterId);
                Logic.Assert(adapterConnHelper != null, "GetAdapterConnectionHelper returned null for adapter id {0}", adapterId);

                if (adapterConnHelper != null)
                {
                    _disconnectReason = EnumDisconnectReason.NONE;
                    _log.Info("_disconnectReason = NONE ");
                    var adapterCount = GetConnectedAdapterCount();
                    if (adapterCount == 1)
                    {
                        EPcmdHelper.EPCmdProxy.Instance.SetBusVariable(new EPcmdHelper.BusVariable("internetConnStatus", "Disconnecting", EPcmdHelper.EnumVarMode.System), true);
                    }

                    var mediaType = adapterConnHelper.Adapter.DeviceInfo.Media;

                    // This overload only has an adapter id, so the ICS test uses the network id
                    // parked on the helper, and the view update uses the helper's own NetworkName.
                    if (!IsICSAdhocNetwork(adapterConnHelper._pendingUiqueNetworkId))
                    {
                        sydeTix.EPcmdHelper.EPCmdConnStatusHelper.Instance.UpdateConnection(
                                 sydeTix.EPcmdHelper.EnumVarMode.System,
                                 mediaType,
                                 adapterId.NativeId,
                                 adapterConnHelper.NetworkName,
                                 "Disconnecting",
                                 String.Empty
                               );
                    }
                    EnumDisconnectReason reason = reasonCode;
                    switch (reason)
                    {
                        case EnumDisconnectReason.DISCONNECT_ON_SUSPEND:
                        case EnumDisconnectReason.DISCONNECT_ON_USAGE_ENFORCEMENT:
                            _disconnectReason = reasonCode;
                            _log.Info("_disconnectReason = {0}", _disconnectReason);
                            break;
                        default:
                            break;
                    }
                    AdapterId adapter = (AdapterId)adapterId.NativeId;
                    SetDisconnectOnLogOffValues(adapter, adapterConnHelper.NetworkName, false);
                    // The helper receives the original code whether or not the switch above copied
                    // it into _disconnectReason.
                    adapterConnHelper.Disconnect(reasonCode);
                }
            }
        }

        /// <summary>
        /// Looks up the account name shown in the credentials prompt, then notifies the helper and
        /// the UI. An exception anywhere in the try block, including a failed cast of ConnectionSM,
        /// ends the attempt in the catch below.
        /// </summary>
        private void HandleCredentialsRequiredEvent(UniqueNetworkId uniqueNetworkId, ConnectionState connState)
        {
            AdapterConnectionHelper pAdapterConnectionHelper = null;

            try
            {
                AdapterId adapterId = uniqueNetworkId.AdapterId;
                pAdapterConnectionHelper = GetAdapterConnectionHelper(adapterId);
                if (pAdapterConnectionHelper != null)
                {
                    OpenMobileNetwork network = GetOpenMobileNetwork(uniqueNetworkId);
                    // Stays null when no network matches, and the event is still dispatched with a
                    // null account name.
                    String authAccountName = null;
                    List<AuthenticatedNetwork> matchingNetworks = _matchNetworks.GetMatchingNetworks(uniqueNetworkId, AuthenticationMethod.Any, network);
                    if (matchingNetworks.Count > 0)
                    {
                        IAbstractAuthenticatedStateMachine pAbstarctAuthenticatedStateMachine = (IAbstractAuthenticatedStateMachine)pAdapterConnectionHelper.ConnectionSM;
                        int index = pAbstarctAuthenticatedStateMachine.GetCurrentAuthNetworkIndex();
                        // The state machine's index is used only when it is in range; otherwise
                        // the first match is used. For example, with 2 matches and index 2, entry
                        // 0 supplies the name.
                        if (matchingNetworks.Count <= index)
                        {
                            index = 0;
                        }
                        authAccountName = matchingNetworks[index].AuthenticationInfo.AuthAccountName;
                        _log.Info("CredentialsRequiredEvent : {0} : {1} : {2} : {3}", uniqueNetworkId, authAccountName, connState, index);
                    }

                    // The helper is told credentials are needed before the UI event goes out.
                    pAdapterConnectionHelper.NewCredentialsRequested();

                    MobilityEngineEventDispatcher.DispatchEvent(new CredentialsRequiredEvent(uniqueNetworkId, authAccountName, connState, pAdapterConnectionHelper.SqmErrorCode));
                }
                else
                {
                    _log.Info("No adapter waiting for credentials was found!");
                }
            }
            catch (Exception e)
            {
                // On failure, the adapter is disconnected with UNKNOWN, a permanent link failure
                // is reported to the manager, and the network is removed from the hot networks so
                // the attempt is not simply retried.
                if (pAdapterConnectionHelper != null)
                {
                    pAdapterConnectionHelper.Disconnect(EnumDisconnectReason.UNKNOWN);
                }
                DispatchEventToConnectionManager(new ConnectionFailureEvent(uniqueNetworkId, ConnectionFailure.LinkFailure, new LinkFailureInfo(LinkFailureCategory.Permanent)));
                DispatchClientToEngineEvent(new _RemoveHotNetworkEvent(uniqueNetworkId));
                _log.Error(e);
            }
        }

        /// <summary>
        /// Re-matches networks with AuthenticationMethod.Any and passes them to the helper only
        /// when the list is non-empty. The "Dispatched" log line is written even when no networks
        /// matched.
        /// </summary>
        private void HandleCredentialsProvidedEvent(UniqueNetworkId uniqueNetworkId)
        {
            AdapterId adapterId = uniqueNetworkId.AdapterId;
            AdapterConnectionHelper pAdapterConnectionHelper = GetAdapterConnectionHelper(adapterId);

            if (pAdapterConnectionHelper != null)
            {
                OpenMobileNetwork network = GetOpenMobileNetwork(uniqueNetworkId);
                List<AuthenticatedNetwork> matchingNetworks = _matchNetworks.GetMatchingNetworks(uniqueNetworkId, AuthenticationMethod.Any, network);

                if (matchingNetworks.Count > 0)
                {
                    pAdapterConnectionHelper.NewCredentialsProvided(matchingNetworks);
                }
                _log.Info("Dispatched UserCredentialsProvidedEvent to workflow");
            }
            else
            {
                _log.Info("No adapter waiting for credentials was found!");
            }
        }

        /// <summary>
        /// The key goes to whichever adapter FindWaitingAdapter returns; the event carries no
        /// network id to compare. It is accepted only when that helper is in
        /// CONNECTING_WAITING_KEY, the state set by HandleWaitingForNetworkKeyEvent.
        /// </summary>
        private void HandleWifiKeyProvidedEvent(_WiFiNetworkKeyProvidedEvent evt)
        {
            AdapterId pAdapterId;
            bool found = FindWaitingAdapter(out pAdapterId);
            if (found)
            {
                var helper = GetAdapterConnectionHelper(pAdapterId);
                if (helper.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.CONNECTING_WAITING_KEY)
                {
                    helper.WifiNetworkKeyProvided(evt.NetworkKey, evt.KeyIndex);
                    _log.Info("Dispatched WiFiNetworkKeyProvidedEvent to workflow");
                }
                else
                    _log.Info("Adapter waiting for wifi key is not found.");
            }
            else
            {
                _log.Info("No waiting adapter was found.");
            }
        }

        private void HandleUserConsentProvidedEvent(_UserConsentProvidedEvent evt)
        {
            AdapterId pAdapterId;            
            bool found = FindWaitingAdapter(out pAdapterId);

            if (found)
            {
                var helper = GetAdapterConnectionHelper(pAdapterId);
                // Only a helper put into this state by UserConsentRequiredEvent holds the parked
                // method and network id read below.
                if (helper.CurrentConnStatus == AdapterConnectionHelper.AdapterCurrentStatus.CONNECTING_WAITING_USER_CONSENT)
                {
                    // Puts back the status saved when consent was requested, before the request is
                    // replayed.
                    helper.CurrentConnStatus = helper.PreviousConnStatus;
                    UniqueNetworkId uniqueNetworkId = helper._pendingUiqueNetworkId;
                    AuthenticationMethod authMethod = helper._pendingAuthenticationMethod;

                    OpenMobileNetwork network = GetOpenMobileNetwork(uniqueNetworkId);
                    // The network is marked LinkConnecting before matching and before the UI is
                    // told, so both see the connecting state.
                    network.Network.ConnectionState = ConnectionState.LinkConnecting;
                    List<AuthenticatedNetwork> matchingNetworks = _matchNetworks.GetMatchingNetworks(uniqueNetworkId, authMethod, network);

                    // inform UI
                    MobilityEngineEventDispatcher.DispatchEvent(new UserConsentProvidedEvent(uniqueNetworkId, ConnectionState.LinkConnecting, false, String.Empty));

                    // The helper learns the answer in both cases. A yes replays the parked request
                    // through HandleConnectRequest, which runs all its checks again, including
                    // AllowConnection; a no dispatches IgnoreConnectionEvent.
                    helper.UserConsentProvided(evt.UserConsent);

                    if (evt.UserConsent)
                    {
                        // put back the remembered connection request.
                        HandleConnectRequest(uniqueNetworkId, authMethod, matchingNetworks);                        
                    }
                    else
                    {
                        MobilityEngineEventDispatcher.DispatchEvent(new IgnoreConnectionEvent(uniqueNetworkId));
                    }
                    _log.Info("HandleUserConsentProvidedEvent({0}): dispatched UserConsentProvidedEvent to workflow", evt.UserConsent);
                }
                else
                    _log.Info("Adapter waiting for user consent is not found.");
            }
            else
            {
                _log.Info("No waiting adapter was found.");
            }
        }

        /// <summary>
        /// Puts the helper into CONNECTING_WAITING_KEY, the state HandleWifiKeyProvidedEvent
        /// requires, and tells the UI that a key is needed.
        /// </summary>
        private void HandleWaitingForNetworkKeyEvent(ConnectionStateEvent evt)
        {
            AdapterId adapterId = evt.UniqueNetworkId.AdapterId;
            AdapterConnectionHelper pAdapterConnectionHelper = GetAdapterConnectionHelper(adapterId);
            Logic.Assert(pAdapterConnectionHelper != null, "HandleWaitingForNetworkKeyEvent: Adapter with id {0} is not found", adapterId);
            pAdapterConnectionHelper.NetworkName = evt.UniqueNetworkId.NetworkName;
            pAdapterConnectionHelper.CurrentConnStatus = AdapterConnectionHelper.AdapterCurrentStatus.CONNECTING_WAITING_KEY;

            MobilityEngineEventDispatcher.DispatchEvent(new NetworkKeyRequiredEvent(evt.UniqueNetworkId, evt.ConnectionState, evt.IsFinalState));
        }

        private void HandleLinkSensedEvent(ConnectionStateEvent evt)
        {
            // The UI event is dispatched before the adapter and network name are validated.
            MobilityEngineEventDispatcher.DispatchEvent(new LinkSensedEvent(evt.UniqueNetworkId, evt.ConnectionState, evt.IsFinalState));

            AdapterId adapterId = evt.UniqueNetworkId.AdapterId;
            Logic.Assert(adapterId != null, "HandleLinkSensedEvent: Empty adapterId");

            Logic.Assert(!String.IsNullOrEmpty(evt.UniqueNetworkId.NetworkName), "HandleLinkSensedEvent: Empty NetworkName", adapterId);

            AdapterConnectionHelper pAdapterConnectionHelper = GetAdapterConnectionHelper(adapterId);
            Logic.Assert(pAdapterConnectionHelper != null, "HandleLinkSensedEvent: Adapter with id {0} is not found", adapterId);

            pAdapterConnectionHelper.NetworkName = evt.UniqueNetworkId.NetworkName;
            // The disconnect-on-logoff flag is true only when _connectingPerRequest is false.
            SetDisconnectOnLogOffValues(adapterId, pAdapterConnectionHelper.NetworkName, !this._connectingPerRequest);

            pAdapterConnectionHelper.LinkSensed(evt);

            // could be a Wired Secure network
            if (pAdapterConnectionHelper.IsSecureEthernet)
            {
                // Once a secure Ethernet link is sensed, a request parked by HandleConnectRequest,
                // if any, is resumed before the UI is told.
                AdapterConnectionHelper pendingAdapterConnHelper = GetPendingAdapterConnHelper();
                if (pendingAdapterConnHelper != null)
                {
                    pendingAdapterConnHelper.ConnectPending();
                }
                MobilityEngineEventDispatcher.DispatchEvent(new SecureEthernetEvent(evt.UniqueNetworkId));
            }
        }

        private void HandleLinkLocalEvent(ConnectionStateEvent evt)
        {
            AdapterId adapterId = evt.UniqueNetworkId.AdapterId;
            Logic.Assert(adapterId != null, "HandleLinkLocalEvent: Empty adapterId");

            Logic.Assert(!String.IsNullOrEmpty(evt.UniqueNetworkId.NetworkName), "HandleLinkLocalEvent: Empty NetworkName", adapterId);

            AdapterConnectionHelper pAdapterConnectionHelper = GetAdapterConnectionHelper(adapterId);
            Logic.Assert(pAdapterConnectionHelper != null, "HandleLinkLocalEvent: Adapter with id {0} is not found", adapterId);

            pAdapterConnectionHelper.NetworkName = evt.UniqueNetworkId.NetworkName;
            SetDisconnectOnLogOffValues(adapterId, pAdapterConnectionHelper.NetworkName, !this._connectingPerRequest);

            // The helper is told about the link-local state first, and the IP acquire failure is
            // reported after it.
            pAdapterConnectionHelper.LinkLocal(evt);
            pAdapterConnectionHelper.ReportIPAcquireFailure();

            MobilityEngineEventDispatcher.DispatchEvent(new LinkLocalEvent(evt.UniqueNetworkId, evt.ConnectionState, evt.IsFinalState));
            _log.Info("Set _disconnectReason = NONE");
            // The reason is cleared because this link-local state did not come from a disconnect.
            _disconnectReason = EnumDisconnectReason.NONE;

            // Ethernet restrictions are applied last, after the helper and UI have seen the
            // link-local state.
            EnforceEthernetRestrictions(adapterId, evt.UniqueNetworkId);
        }

        #endregion
    }
}
