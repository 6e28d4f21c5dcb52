/*
 * Routes incoming events into the connection manager: client-to-engine requests, miscellaneous
 * service requests, connection-state reports from adapters, cost-control usage events, usage
 * statistics and auto-connect requests. Each handler narrows the event with type tests, looks up
 * the per-adapter AdapterConnectionHelper and the OpenMobileNetwork by UniqueNetworkId, and then
 * either calls a handler method or dispatches a new event through MobilityEngineEventDispatcher.
 * The shared ConnectingNetwork property marks the network being acted on. Connect and disconnect
 * requests set it, cancel and hot-network removal clear it, and status reports other than
 * ConnectionStateEvent are acted on only when they match it. Bus variables and EPCmd messages go
 * through the EPCmdProxy singleton.
 */
using sydeTix.BasicStructs;
using sydeTix.CMPolicyMgr;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EPcmdHelper;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.MobilityService.Events;
using sydeTix.NetworkConnectionsProfiler;
using sydeTix.NetworkStructs;
using sydeTix.RTNProtocolAgent;
using sydeTix.SensitiveDataStore;
using System;
using System.Collections.Generic;
using System.Threading;

namespace sydeTix.ConnectionsManager
{
    public sealed partial class ConnectionsManager : MobilityEngineTask, IConnectionsManager, IConnectionStateReporting
    {
        /// <summary>
        /// Prefixes the message with "message /send ", runs it through the EPCmd proxy and logs how
        /// long the call took together with the returned status and reason. For example,
        /// "UI.MsgUIOnCancel" is executed as "message /send UI.MsgUIOnCancel". The proxy's reason
        /// comes back through the out parameter.
        /// </summary>
        private EPCmdProxy.MsgReturnAction SendEPCmd(string caption, string message, out string proxyReason)
        {
            _log.Info("{0}: Sending EPCmd({1})", caption, message);
            // NOTE: "message !/send" with the wait-for-reply will cause problems if adapter is going down, undetected yet
            // by epcmd bus, and that epcmd can choke (blocked) because ConnectionsManager pipe is not created yet (during startup) 
            string sendCommand = "message /send " + message;
            // UtcNow is used for the elapsed-time measurement, so a daylight-saving change during
            // the call cannot skew the logged duration.
            DateTime start = DateTime.UtcNow;
            // The proxy's return value is cast to MsgReturnAction, and that cast value is what
            // callers receive.
            EPCmdProxy.MsgReturnAction action = (EPCmdProxy.MsgReturnAction)EPCmdProxy.Instance.ExecuteEPCmd(sendCommand, out proxyReason);
            // Casting to int truncates the fractional part, so a call that takes 12.7 ms is logged
            // as 12ms.
            int TimeTakenMs = (int)(DateTime.UtcNow - start).TotalMilliseconds;
            _log.Info("{0}: Finished EPCmd({1}) time={2}ms proxyStatus={3} proxyReason={4}",
                      caption, message, TimeTakenMs, action, proxyReason);
            return (action);
        }

        /// <summary>
        /// This method will set the networks switch variable into the BUS.
        /// </summary>
        private void SetNetworkSwitchVariableIntoBus()
        {
            // Publishes the literal string "true" in system mode and also records the change in
            // the bus log.
            EPCmdProxy.Instance.SetBusVariable(new BusVariable("networksSwitch",
                                    "true", EnumVarMode.System), logIntoBus: true);
            
            _log.Info("Set VarNetworksSwitch = true into the BUS");
        }

        /// <summary>
        /// Publishes two Wi-Fi descriptors for the given network. Both values come from
        /// bool.ToString, so they are written as "True" or "False".
        /// </summary>
        private void SetWiFiGranularityBusVariables(OpenMobileNetwork omNtwk)
        {
            // This is a direct cast, so a network that is not a WiFiNetwork throws
            // InvalidCastException here. Callers must pass a Wi-Fi network.
            WiFiNetwork network = (WiFiNetwork)omNtwk.Network;
            bool isProvisioned = false;

            // Only the three listed provider types count as provisioned. Any other provider value
            // leaves isProvisioned false.
            switch (omNtwk.NetworkProvider)
            {
                case EnumProviderType.SYDETIX:
                case EnumProviderType.PARTNER:
                case EnumProviderType.CUSTOMER:
                    {
                        // These captive portal networks are provisioned networks
                        isProvisioned = true;
                        break;
                    }
            }

            EPCmdProxy.Instance.SetBusVariable(new BusVariable("is802.1x",
                    network.Is8021x.ToString(), EnumVarMode.System), logIntoBus: true);

            EPCmdProxy.Instance.SetBusVariable(new BusVariable("isProvisioned",
                    isProvisioned.ToString(), EnumVarMode.System), logIntoBus: true);
        }

        /// <summary>
        /// Processes the usage events received from CM Policy Manager.
        /// </summary>
        /// <param name="evt">event to process</param>
        private void OnCostControlUsageEvent(CostControlEvent evt)
        {
            // Handles three cost-control event kinds. Any other CostControlEvent subtype falls
            // through all branches and is ignored without logging.
            if (evt is CostControlDisconnectEvent)
            {
                _log.Info("Received Disconnect Event from Cost control");
                CostControlDisconnectEvent disconnectEvent = evt as CostControlDisconnectEvent;

                // Passes the reason code and adapter carried by the event, so only that adapter's
                // connection is torn down.
                HandleDisconnectRequest(disconnectEvent.ReasonCode, disconnectEvent.AdapterID);
            }
            else if (evt is CostControlSQMUsageEvent)
            {
                // Usage records are created on the helper of the adapter named in the event, and
                // the whole event is passed through.
                AdapterConnectionHelper adapterConnHelper = GetAdapterConnectionHelper((evt as CostControlSQMUsageEvent).AdapterID);
                adapterConnHelper.CreateUsageRecord(evt);
            }
            else if (evt is CostControlUsageAlertEvent)
            {
                CostControlUsageAlertEvent alertEvent = evt as CostControlUsageAlertEvent;
                UserAlerts alertInfo = alertEvent.AlertInfo;
                OpenMobileNetwork request = alertEvent.OpenMobileNetwork;

                // Consent popups become a progress event that places the network in
                // WaitingForUserConsent with the final-state flag false. Every other alert type
                // becomes a plain AlertToUserEvent carrying the same message.
                if (alertInfo.AlertType == MethodType.ConsentPopup)
                {
                    MobilityEngineEventDispatcher.DispatchEvent(new UserConsentProgressEvent(request.GetUniqueNetworkId(),
                        ConnectionState.WaitingForUserConsent, false, alertInfo.AlertMessage));
                }
                else
                {
                    MobilityEngineEventDispatcher.DispatchEvent(new AlertToUserEvent(alertEvent.OpenMobileNetwork,
                        alertInfo.AlertMessage));
                }

            }
        }

        /// <summary>
        /// Only SessionUsageDataEvent is acted on. Other monitoring events, and reports for an
        /// adapter with no helper, are dropped silently. The original event object is passed to the
        /// helper.
        /// </summary>
        private void OnUsageStatisticsEvent(NetworkMonitoringEvent evt)
        {
            SessionUsageDataEvent sudEvent = evt as SessionUsageDataEvent;
            if (sudEvent != null)
            {
                AdapterConnectionHelper adapterConnHelper = GetAdapterConnectionHelper(sudEvent.AdapterGUID);
                if (adapterConnHelper != null)
                {
                    adapterConnHelper.UpdateUsageStatistics(evt);
                }
            }
        }

        /// <summary>
        /// Dispatches one client request through a chain of type tests in which the first match
        /// wins. Most branches translate the request into an engine event, and several also update
        /// ConnectingNetwork so that later status reports can be matched to the request. Unknown
        /// types reach Logic.Fail inside the try block.
        /// </summary>
        private void ProcessClientToEngineEvent(_AbstractClientToEngineEvent evt)
        {
            try
            {
                _log.Info("***** Received Client Event {0} *****", evt.ShortCaption);

                if (evt is _ConnectToMatchingNetworksEvent)
                {
                    // connectReason is set to "user" before PreConnectEvent is dispatched, so it
                    // is already on the bus when subscribers run. This call uses the two-argument
                    // BusVariable constructor, unlike the system-mode calls elsewhere.
                    EPCmdProxy.Instance.SetBusVariable(new BusVariable("connectReason", "user"), logIntoBus: true);
                    _ConnectToMatchingNetworksEvent connectEvent = evt as _ConnectToMatchingNetworksEvent;
                    UniqueNetworkId networkId = connectEvent.UniqueNetworkId;
                    OpenMobileNetwork omobilenetwork = GetOpenMobileNetwork(networkId);
                    // The network is recorded as the current connection before dispatching, so
                    // ProcessStatusReportEvents treats its failure reports as current.
                    ConnectingNetwork = networkId;
                    AdapterConnectionHelper adapterConnHelper = GetAdapterConnectionHelper(networkId.AdapterId);
                    ConnectionState adapterConnState = GetAdapterConnectionState(networkId.AdapterId);
                    // The adapter state passed along is a snapshot taken when the request arrives.
                    MobilityEngineEventDispatcher.DispatchEvent(new PreConnectEvent(omobilenetwork, adapterConnHelper.Adapter, connectEvent.AuthMethod, adapterConnState));
                }
                else if (evt is _EmptyCredentialsAutoconnectEvent)
                {
                    // No connection is attempted on this path. The network is only marked as
                    // current and reported with EmptyCredentialsFailure, together with the account
                    // name from the event.
                    _EmptyCredentialsAutoconnectEvent emptyCredentialsEvent =
                        (_EmptyCredentialsAutoconnectEvent)evt;

                    UniqueNetworkId networkId = emptyCredentialsEvent.UniqueNetworkId;
                    ConnectingNetwork = networkId;

                    MobilityEngineEventDispatcher.DispatchEvent(new AutoConnectEmptyCredsEvent(networkId,
                        emptyCredentialsEvent.AccountName, GetAdapterConnectionState(networkId.AdapterId),
                        ConnectionFailure.EmptyCredentialsFailure));
                }

                else if (evt is _ConnectToSpecificNetworkEvent)
                {
                    _ConnectToSpecificNetworkEvent connectEvent = evt as _ConnectToSpecificNetworkEvent;
                    UniqueNetworkId networkId = connectEvent.UniqueNetworkId;
                    // Specific-network requests must use AuthenticationMethod.Any. They go through
                    // PreAutoConnectEvent rather than PreConnectEvent, and unlike the
                    // matching-networks branch they do not set connectReason.
                    Logic.Assert(connectEvent.AuthMethod == AuthenticationMethod.Any);
                    ConnectingNetwork = networkId;
                    OpenMobileNetwork omobilenetwork = GetOpenMobileNetwork(networkId);
                    AdapterConnectionHelper adapterConnHelper = GetAdapterConnectionHelper(networkId.AdapterId);
                    MobilityEngineEventDispatcher.DispatchEvent(new PreAutoConnectEvent(omobilenetwork, adapterConnHelper.Adapter, connectEvent.AuthMethod,
                                                                            GetAdapterConnectionState(networkId.AdapterId)));
                }

                else if (evt is _PauseAutoConnectEvent)
                {
                    // Pausing only logs the manual network and forwards the request.
                    // ConnectingNetwork is left unchanged.
                    _PauseAutoConnectEvent pauseEvent = (_PauseAutoConnectEvent)evt;
                    _log.Info("Manual connection for network={0} in progress, Pause AutoConnect", pauseEvent.Network.NetworkName);
                    MobilityEngineEventDispatcher.DispatchEvent(new PauseAutoConnectEvent());
                }
                else if (evt is _ResumeAutoConnectEvent)
                {
                    _log.Info("Resume AutoConnect");
                    MobilityEngineEventDispatcher.DispatchEvent(new ResumeAutoConnectEvent());
                }

                else if (evt is _DisconnectEvent)
                {
                    // The network id is read through the base networked-event type, which
                    // _DisconnectEvent is cast to.
                    UniqueNetworkId networkId = (evt as _AbstractClientToEngineNetworkedEvent).UniqueNetworkId;
                    ConnectingNetwork = networkId;

                    // Target State is only required for Autoconnect and disconnect on user request. 
                    MobilityEngineEventDispatcher.DispatchEvent(new PreDisconnectEvent(networkId, GetAdapterConnectionState(networkId.AdapterId), false));

                    // PreDisconnectEvent is dispatched before HandleDisconnectRequest runs, so
                    // subscribers see the adapter state from before the teardown starts.
                    HandleDisconnectRequest(networkId);
                }

                else if (evt is _CancelConnectEvent || evt is _CancelNewAuthenticationMethodRequestEvent)
                {
                    string proxyReason;
                    // The cancel message goes to the EPCmd bus before ConnectingNetwork is
                    // checked, so it is sent even when there is nothing to cancel. The proxy
                    // status is not inspected.
                    SendEPCmd("HandleCancelRequest", "UI.MsgUIOnCancel", out proxyReason);

                    // A null ConnectingNetwork means no request is being tracked. In that case the
                    // cancel is only logged and no helper is touched.
                    if (ConnectingNetwork == null)
                    {
                        _log.Error("Nothing to Cancel");
                    }
                    else
                    {
                        // The adapter is taken from the event's own network id, not from
                        // ConnectingNetwork.
                        UniqueNetworkId networkId = (evt as _AbstractClientToEngineNetworkedEvent).UniqueNetworkId;
                        AdapterId adapterId = networkId.AdapterId;
                        AdapterConnectionHelper adapterConnHelper = GetAdapterConnectionHelper(adapterId);
                        // The Cancellation will only come from User. Thus the state will be waiting for user input. we can set the target state to
                        // Connected State(not logged in) .So Autoconnect will not occur when credentials are still bad
                        if (ConnectionState.WaitingForUserInput != adapterConnHelper.ConnectionState)
                        {
                            // Re-reports the helper's current state as non-final. This is skipped
                            // when the state is WaitingForUserInput, which the comment above
                            // describes as the usual state for a cancel.
                            MobilityEngineEventDispatcher.DispatchEvent(new ConnProgressEvent(networkId,
                                                    adapterConnHelper.ConnectionState, false));
                        }
                        // The helper is told in order: report the cancel, cancel pending work,
                        // then set ConnectionCancelled. All three happen before
                        // HandleDisconnectRequest runs, and ConnectingNetwork is cleared last.
                        adapterConnHelper.ReportCancel();
                        adapterConnHelper.CancelPending();
                        adapterConnHelper.ConnectionCancelled = true;
                        HandleDisconnectRequest(networkId);
                        ConnectingNetwork = null;
                    }

                }
                else if (evt is _RemoveHotNetworkEvent)
                {
                    // Clears ConnectingNetwork whichever network is being removed, then asks the
                    // engine to ignore that network.
                    this.ConnectingNetwork = null;
                    MobilityEngineEventDispatcher.DispatchEvent(new IgnoreConnectionEvent((evt as _RemoveHotNetworkEvent).UniqueNetworkId));
                }
                else if (evt is _AutoConnectEvent)
                {
                    // Auto-connect is evaluated across the full network list returned by
                    // GetAllNetworks.
                    MobilityEngineEventDispatcher.DispatchEvent(new ExecuteAutoConnectEvent(GetAllNetworks()));
                }
                else if (evt is _ForceAutoConnectEvent)
                {
                    HandleForceAutoConnectRequest();
                }
                else if (evt is _AutoDisconnectEvent)
                {
                    HandleAutoDisconnectRequest();
                }
                else if (evt is _NewCredentialsProvidedEvent)
                {
                    HandleCredentialsProvidedEvent((evt as _NewCredentialsProvidedEvent).UniqueNetworkId);
                }
                else if (evt is _WiFiNetworkKeyProvidedEvent)
                {
                    HandleWifiKeyProvidedEvent((evt as _WiFiNetworkKeyProvidedEvent));
                }
                else if (evt is _UserConsentProvidedEvent)
                {
                    HandleUserConsentProvidedEvent(evt as _UserConsentProvidedEvent);
                }
                else if (evt is _NetworkProfileProvidedEvent)
                {
                    HandleNetworkProfileProvidedEvent(evt as _NetworkProfileProvidedEvent);
                }
                else if (evt is _RequestEngineStateEvent)
                {
                    // When the returned flag shows that a refresh is already running,
                    // AvailableNetworksEvent is skipped. The profiler auto test is triggered in
                    // both cases.
                    bool refreshInProgress = this.RefreshNetworkStatus();

                    // Update client network list if a network list refresh isn't already in progress
                    if (!refreshInProgress)
                        MobilityEngineEventDispatcher.DispatchEvent(new AvailableNetworksEvent());

                    // Make sure everything gets calculated in case this was the first
                    // way the Mobility Client consumed the network data
                    ConnectionsProfilerManager.Instance.AsyncTriggerAutoTest();
                }
                else if (evt is _UserInputProvidedEvent)
                {
                    HandleGenericTokenProvidedEvent(evt as _UserInputProvidedEvent);
                }

                else if (evt is _TestConnectionQuality)
                {
                    HandleTestConnectionQualityEvent();
                }
                else if (evt is _CancelConnectionQualityTest)
                {
                    HandleCancelConnectionQualityTestEvent();
                }

                else
                {
                    // Logic.Fail runs inside the try block, so if it throws, the catch below logs
                    // the exception instead of ending the receiver loop.
                    Logic.Fail("Uhnandled Client Event {0}", evt.ShortCaption);
                }
            }
            catch (Exception e)
            {
                // Don't let any exceptions leak to isolated ClientToEngineEvent receiver thread loop
                // Catching general exception is not usually a good idea, but in this case, we assume
                // the task exception handling should be catching process-wide exceptions if possible anyway
                _log.Error(e);
            }
        }

        /// <summary>
        /// Handles the miscellaneous request events received from services (other than client).
        /// </summary>
        /// <param name="evt">The event.</param>
        private void ProcessMiscRequestEvents(AbstractMiscellaneousRequestEvent evt)
        {
            // Only two request kinds are handled. Any other subtype is logged here and otherwise
            // ignored.
            _log.Info("***** Received AbstractMiscellaneousRequestEvent={0} *****", evt.ShortCaption);
            if (evt is TriggerCNDRequestEvent)
            {
                // Venue redetection runs on its own named managed thread, which is started and
                // never joined, so this handler returns right away.
                Thread redetectThread = ManagedThread.CreateThread("ReDetectCND", MNAATReDetectVenue);
                redetectThread.Start();
            }
            else if (evt is TriggerPreAmIOnEvent)
            {
                TriggerPreAmIOnEvent triggerPreAmIOnEvent = evt as TriggerPreAmIOnEvent;
                // The network is looked up in the store first. If it is missing there, the adapter
                // state machine's connecting network is used instead.
                OpenMobileNetwork request = GetOpenMobileNetwork(triggerPreAmIOnEvent.NetworkId);
                // The helper is fetched before the null check because both the fallback lookup and
                // the ProceedAmIOn path need it.
                AdapterConnectionHelper pendingAdapterHelper = GetAdapterConnectionHelper(triggerPreAmIOnEvent.NetworkId.AdapterId);
                if (request == null)
                {
                    _log.Info("Could not find the network {0} in Network Store. Getting it by asking adapter.", triggerPreAmIOnEvent.NetworkId.NetworkName);
                    request = pendingAdapterHelper.ConnectionSM.ConnectingNetwork;
                }


                if (request != null)
                {
                    // The "Is inherited" value in the log is the negation of
                    // _connectingPerRequest.
                    _log.Info("Processing PreAmIOn for Network = {0}, Is inherited = {1}", request.NetworkName, !_connectingPerRequest);
                    // Matching networks are computed with AuthenticationMethod.Any and stored on
                    // the helper before PreAmIOnEvent is dispatched, so handlers of that event can
                    // find the connecting-network parameters.
                    List<AuthenticatedNetwork> matchingNetworks = this._matchNetworks.GetMatchingNetworks(request.GetUniqueNetworkId(), AuthenticationMethod.Any, request);
                    pendingAdapterHelper.SetConnectingNetworkParams(request, matchingNetworks);
                    MobilityEngineEventDispatcher.DispatchEvent(new PreAmIOnEvent(request));
                }
                else
                {
                    _log.Error("OpenMobileNetwork is NULL, proceed to AmIOn...");
                    // When neither the store nor the adapter has the network, the pre-AmIOn step
                    // is skipped and the helper goes straight to AmIOn.
                    pendingAdapterHelper.ProceedAmIOn();
                }
            }
        }

        /// <summary>
        /// Handles the status report events received from lower layers (link state adapter).
        /// </summary>
        /// <param name="evt">The event.</param>
        private void ProcessStatusReportEvents(AbstractConnectionStateProgressEvent evt)
        {
            _log.Info("***** Received AbstractConnectionStateProgressEvent={0} network={1} *****", evt.ShortCaption, evt.UniqueNetworkId.NetworkName);
            // This is true only when a request is being tracked and its id equals the reported
            // network id. For example, with ConnectingNetwork null, every non-state report below
            // is ignored.
            bool isCurrentConnection = ConnectingNetwork != null && ConnectingNetwork.Equals(evt.UniqueNetworkId);
            string proxyReason;
            // The helper may be null. The failure branches that need it check for that before use.
            AdapterConnectionHelper connHelper = GetAdapterConnectionHelper(evt.UniqueNetworkId.AdapterId);

            // State events are processed for any network, not only the current one. Every other
            // report type is acted on only when it belongs to ConnectingNetwork.
            if (evt is ConnectionStateEvent)
            {
                ConnectionStateEvent progressEvent = (ConnectionStateEvent)evt;
                // SetnPostConnectionProgressEvent sets NetworkSignalStrength
                // in bus variable. It must do so before BeginConnection is called.
                SetnPostConnectionProgressEvent(progressEvent.UniqueNetworkId, progressEvent.ConnectionState, progressEvent.IsFinalState);

                // Each listed state has its own handler, and any state not listed goes to
                // HandleIntermediateConnProgressEvent. LinkConnected is the only handler that
                // receives isCurrentConnection.
                switch (progressEvent.ConnectionState)
                {
                    case ConnectionState.Disconnected:
                        HandleDisconnectedEvent(progressEvent);
                        break;

                    case ConnectionState.Disconnecting:
                        HandleDisconnectingEvent(progressEvent);
                        break;

                    case ConnectionState.WaitingForNetworkKey:
                        HandleWaitingForNetworkKeyEvent(progressEvent);
                        break;

                    case ConnectionState.WaitingForUserInput:
                        HandleWaitingForUserInputEvent(progressEvent);
                        break;

                    case ConnectionState.LinkSensed:
                        HandleLinkSensedEvent(progressEvent);
                        break;

                    case ConnectionState.AcquiringIP:
                        HandleAcquireIPEvent(progressEvent);
                        break;

                    case ConnectionState.LinkLocal:
                        HandleLinkLocalEvent(progressEvent);
                        break;

                    case ConnectionState.CheckingAmIOn:
                        HandleCheckingAmIOnEvent(progressEvent);
                        break;

                    case ConnectionState.LinkConnected:
                        HandleLinkConnectedEvent(progressEvent, isCurrentConnection);
                        break;

                    case ConnectionState.WaitingForCredentials:
                        // The credentials handler takes the network id and state rather than the
                        // event.
                        HandleCredentialsRequiredEvent(progressEvent.UniqueNetworkId, progressEvent.ConnectionState);
                        break;

                    case ConnectionState.Connected:
                        HandleConnectedEvent(progressEvent);
                        break;

                    default:
                        HandleIntermediateConnProgressEvent(progressEvent);
                        break;
                }
            }
            else if (isCurrentConnection)
            {
                // Reports about networks other than ConnectingNetwork skip this whole block and
                // are dropped without logging.
                if (evt is ConnectionFailureEvent)
                {
                    ConnectionFailureEvent connFailureEvent = (ConnectionFailureEvent)evt;
                    _log.Info("ConnectionFailureEvent={0}", connFailureEvent.ConnectionFailure);

                    ConnectionFailure connectionFailureReason = connFailureEvent.ConnectionFailure;
                    // Link failures go to their own handler. For them, no ConnFailureEvent is
                    // dispatched and no failure EPCmd is sent.
                    if (connectionFailureReason == ConnectionFailure.LinkFailure)
                    {
                        HandleLinkFailureEvent(connFailureEvent);
                    }
                    else
                    {
                        // Zero is the error code reported when no SQM code can be found.
                        int sqmErrorCode = 0;

                        //In case of AmIOnFailure the failure event is not sending SQM error and its been recorded already by DS lower adapters. So we get 
                        // the last record stored in DS & use that.
                        if (connHelper != null && (connFailureEvent.ConnectionFailure == ConnectionFailure.AmIOnFailure))
                        {
                            // Set the failure & Update Error by that
                            connHelper.ReportAmIOnFailure();
                            sqmErrorCode = connHelper.SqmErrorCode;
                        }
                        else
                        {
                            // Only failure info of type SqmErrorInfo carries a code. Any other
                            // info type leaves the code at zero.
                            if (connFailureEvent.ConnectionFailureInfo is SqmErrorInfo)
                                sqmErrorCode = (connFailureEvent.ConnectionFailureInfo as SqmErrorInfo).SqmErrorCode;
                        }
                        MobilityEngineEventDispatcher.DispatchEvent(new ConnFailureEvent(connFailureEvent.UniqueNetworkId,
                            connFailureEvent.ConnectionFailure, sqmErrorCode));

                        // The EPCmd failure message is sent after the engine event has been
                        // dispatched, and only for failures other than LinkFailure.
                        SendEPCmd("ReportConnectionFailure", "ConnManager.MsgFailedToConnect", out proxyReason);
                    }

                    // RTN worker initiatives on Connection Failure. For diagnostics & Performance optimizations.
                    try
                    {
                        // RTN requests are sent for every failure kind, link failures included.
                        // Their exceptions are caught and logged at Info level so they cannot
                        // disturb failure handling that has already run.
                        AdapterId adpId = evt.UniqueNetworkId.AdapterId;
                        AdapterConnectionHelper adaperConHelper = GetAdapterConnectionHelper(adpId);
                        OpenMobileNetwork network = GetOpenMobileNetwork(evt.UniqueNetworkId);

                        RTNProtocol.RTNProtocolInstance.SendConnectionFailureRTNRequests
                                                            (network, adaperConHelper.Adapter, connFailureEvent.ConnectionFailure);

                    }
                    catch (Exception e)
                    {
                        _log.Info("Exception in sending RTN MESSAGE on connection failure: {0}", e);
                    }
                }
                else if (evt is AuthenticationFailoverEvent)
                {
                    // Failover and failure reports are forwarded with their SQM error code only
                    // when the adapter has a helper. Otherwise they are dropped.
                    if (connHelper != null)
                    {
                        AuthenticationFailoverEvent authFailureEvent = (AuthenticationFailoverEvent)evt;
                        MobilityEngineEventDispatcher.DispatchEvent(new AuthFailoverEvent(authFailureEvent.UniqueNetworkId,
                            authFailureEvent.SqmErrorCode));
                    }
                }
                else if (evt is AuthenticationFailureEvent)
                {
                    if (connHelper != null)
                    {
                        AuthenticationFailureEvent authFailureEvent = (AuthenticationFailureEvent)evt;
                        MobilityEngineEventDispatcher.DispatchEvent(new AuthFailureEvent(authFailureEvent.UniqueNetworkId,
                            authFailureEvent.SqmErrorCode));
                    }
                }
                else if (evt is ExternalAuthenticationEvent)
                {
                    ExternalAuthenticationEvent extAuthEvent = (ExternalAuthenticationEvent)evt;
                    // Forwards the external authentication status for the reported network.
                    MobilityEngineEventDispatcher.DispatchEvent(new ExternalConnAuthEvent(evt.UniqueNetworkId, extAuthEvent.Status));
                }
                else if (evt is CaptchaRequestEvent)
                {
                    CaptchaRequestEvent extAuthEvent = (CaptchaRequestEvent)evt;
                    // Forwards the captcha URL and status so the client can present the challenge.
                    MobilityEngineEventDispatcher.DispatchEvent(new CaptchaConnEvent(evt.UniqueNetworkId, extAuthEvent.CaptchaUrl, extAuthEvent.Status));
                }
                else if (evt is LaunchUrlRequestEvent)
                {
                    // Not used
                }
                else
                {
                    // Any other report type for the current connection is passed to Logic.Fail.
                    Logic.Fail("Unhandled AbstractConnectionStateProgressEvent: {0}", evt);
                }
            }
        }

        /// <summary>
        /// Validates the request first. It is valid only when the event is non-null, its network is
        /// in the store and no other adapter has a pending connection. Any failed check dispatches
        /// AutoConnectFailedEvent and returns. A valid event of neither handled subtype does
        /// nothing.
        /// </summary>
        private void OnAutoConnectRequestEvent(AutoConnectRequestEvent evt)
        {
            bool valid = false;
            OpenMobileNetwork connectingNetwork = null;

            if (evt != null)
            {
                connectingNetwork = this.GetOpenMobileNetwork(evt.NetworkId);
                if (connectingNetwork != null)
                {
                    // A non-null pending helper means another connection is in progress. Only one
                    // auto-connect may proceed at a time.
                    AdapterConnectionHelper pendingAdapterHelper = GetPendingAdapterConnHelper();
                    if (pendingAdapterHelper != null)
                    {
                        _log.Info("Auto connect for network: {0} cannot proceed as another network's connection is pending.",
                            connectingNetwork.NetworkName);
                    }
                    else
                    {
                        valid = true;
                    }
                }
                else
                {
                    _log.Info("Auto connect network is null");
                }
            }
            else
            {
                _log.Info("Auto connect Event is null");
            }

            if (!valid)
            {
                MobilityEngineEventDispatcher.DispatchEvent(new AutoConnectFailedEvent());
                return;
            }

            if (evt is ExecuteAutoConnectRequestEvent)
            {
                ExecuteAutoConnectRequestEvent executeAutoConnectEvent = evt as ExecuteAutoConnectRequestEvent;


                // The dialer counter is incremented before the credential checks, so it also
                // counts attempts that end in a credentials prompt.
                USID.Instance.IncrementDialerCounter();

                // Create empty AuthenticationInfo dictionary
                Dictionary<string, AuthenticationInfo> authInfo = new Dictionary<string, AuthenticationInfo>();

                // The authentication info is read back from the constructed AuthenticatedNetwork
                // and may be null, which the first check below handles.
                AuthenticatedNetwork authenticatedNetwork = new AuthenticatedNetwork(connectingNetwork, authInfo);
                AuthenticationInfo authenticationInfo = authenticatedNetwork.AuthenticationInfo;

                LogNetworkInfo(connectingNetwork, authenticationInfo);

                // Set the connectReason - autoconnect
                EPCmdProxy.Instance.SetBusVariable(new BusVariable("connectReason",
                    executeAutoConnectEvent.ConnectReason), logIntoBus: true);

                // If password is required, AuthenticationInfo and Username must be set
                ConnectionFailure? autoconnectFailureReason =
                    (default(ConnectionFailure?));

                // The checks are ordered and the first match wins: missing username, or a missing
                // domain that is required, then a required password that is empty, then an empty
                // SQM identity. For example, an empty username with an empty password yields
                // EmptyCredentialsFailure, not EmptyPasswordFailure.
                if ((authenticationInfo == null) || String.IsNullOrEmpty(authenticationInfo.Username) ||
                    (authenticationInfo.ContainsDomain && String.IsNullOrEmpty(authenticationInfo.Domain)))
                {
                    autoconnectFailureReason = ConnectionFailure.EmptyCredentialsFailure;
                }
                else if (authenticatedNetwork.IsPasswordRequired && String.IsNullOrEmpty(authenticationInfo.Password) && authenticationInfo.ContainsPassword)
                {
                    autoconnectFailureReason = ConnectionFailure.EmptyPasswordFailure;
                }
                else if (SqmIdentity.Instance.IsEmpty)
                {
                    autoconnectFailureReason = ConnectionFailure.EmptySqmIdentityFailure;
                }
                
                // A null reason means every check passed, so the connection is started with
                // AuthenticationMethod.Any. Otherwise the client is prompted with the first
                // failure found.
                if (autoconnectFailureReason == null)
                {
                    // Perform AutoConnect
                    this.Connect(connectingNetwork, AuthenticationMethod.Any);
                }
                else
                {
                    // Prompt for credentials
                    MobilityEngineEventDispatcher.DispatchEvent(new EmptyCredentialsAutoconnectRequestEvent(connectingNetwork,
                        authenticationInfo != null ? authenticationInfo.AuthAccountName : null,
                        AuthenticationMethod.Any,
                        (ConnectionFailure)autoconnectFailureReason));
                }
            }
            else if (evt is NotifyEmptyCredsAutoConnectRequestEvent)
            {
                NotifyEmptyCredsAutoConnectRequestEvent notifyAutoConnectEvent = (NotifyEmptyCredsAutoConnectRequestEvent)evt;


                // Runs the empty-credentials flow and then records the failure reason, with null
                // extra info, against the same network.
                EmptyCredentialsAutoconnect(connectingNetwork, notifyAutoConnectEvent.AccountName,
                   notifyAutoConnectEvent.AuthMethod,
                    notifyAutoConnectEvent.FailureReason);
                // connectingNetwork is non-null here because the validation above returns early
                // when it is null.
                ReportConnectionFailure(connectingNetwork.GetUniqueNetworkId(), notifyAutoConnectEvent.FailureReason, null);
            }
        }
    }
}
