/*
 * Keeps one process-wide record of the network currently being acted on (the hot network) and
 * turns each network list it receives into an Engine_StateEvent for the UI. Polling reports and
 * connection-event reports both run under one lock. Connection events create, update or clear the
 * hot record, and both paths end in DispatchEngineStateEvent. That method sorts the list, builds a
 * text summary with UIAdapterHelper.Format, and drops or briefly delays reports that arrive less
 * than 100 ms apart. The last built event is kept so GetReportableNetworks can hand it out on
 * request.
 */
using System;
using System.Linq;
using System.Threading;
using sydeTix.MobilityService.Events;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.galroLor;
using sydeTix.Logger;
using System.Collections.Generic;
using sydeTix.NetworkStructs;

namespace sydeTix.NetworkServices
{
    /// <summary>
    /// The class manages the list of known networks in the engine to determine what to report to UI through
    /// <see cref="Engine_StateEvent"/>
    /// </summary>
    public static class UIAdapter
    {
        #region [readonly fields]

        private static readonly IAppLog _log = new AppLog("UIA: ",true);
        /// <summary>
        /// Minimum spacing between reports; a report inside this window is dropped if its summary
        /// is unchanged and otherwise delayed by up to 20 ms.
        /// </summary>
        private static readonly TimeSpan _eventInterval = TimeSpan.FromSeconds(0.1);
        /// <summary>
        /// Serializes both ReportNetworks overloads, so the hot record and the throttle fields
        /// change together.
        /// </summary>
        private static readonly object _lock = new object();

        #endregion // [readonly fields]

        #region [static fields]

        /// <summary>
        /// Network targeted by the current connect, disconnect or cancel action, with its action,
        /// state and notifications; null when no action is being tracked.
        /// </summary>
        private static HotNetwork _hot;
        /// <summary>
        /// Incremented by every report of either kind before it waits on _lock; a polling report
        /// compares against it to learn whether a newer report arrived meanwhile.
        /// </summary>
        private static int _lastTicket;
        /// <summary>
        /// UTC time of the last report that got past the throttle, whether or not it was actually
        /// dispatched.
        /// </summary>
        private static DateTime _lastTimeStamp;
        /// <summary>
        /// Summary text of that same report; an identical summary inside the 100 ms window is
        /// skipped.
        /// </summary>
        private static string _lastEngineState;
        /// <summary>
        /// Last event built, kept for GetReportableNetworks even when refresh mode held back its
        /// dispatch.
        /// </summary>
        private static Engine_StateEvent _uiReportNetworks;
        /// <summary>
        /// Value 1 holds back reports that have nothing hot and come from polling or a
        /// NetworkConnectionStateEvent.
        /// </summary>
        private static int _refreshMode = 0;

        #endregion // [static fields]

        #region [Ctor]

        /// <summary>
        /// Type initialization runs once, so the refresh mode from SharedRegkeyHelper is not
        /// re-read while the process runs.
        /// </summary>
        static UIAdapter()
        {
            _refreshMode = SharedRegkeyHelper.GetRefreshMode();
            _log.Info($"RefreshMode={_refreshMode}");
        }
        #endregion

        #region [static methods]

        /// <summary>
        /// Reports the networks, used for polling
        /// </summary>
        /// <param name="networks">The networks.</param>
        /// <param name="scanList">The scan list.</param>
        public static void ReportNetworks(List<OpenMobileNetwork> networks, NetworkScanList scanList)
        {
            // The ticket is taken before waiting on the lock. Example: polling takes ticket 7, a
            // connection event takes 8 and gets the lock first; when polling enters, 7 != 8, so it
            // returns without dispatching.
            int ticket = Interlocked.Increment(ref _lastTicket);
            lock (_lock)
            {
                if (ticket != _lastTicket)
                {
                    _log.Info("Skip dispatching Engine_StateEvent because a more current report is being dispatched.");
                }
                else
                {
                    // Clears the hot record when no listed network is active (anything other than
                    // Disconnected, WaitingForCredentials or Blocked), so a finished action stops
                    // being shown as hot.
                    if (GetHotNetwork(networks) == null)
                    {
                        _hot = null;
                    }

                    DispatchEngineStateEvent(networks, scanList, null);
                }
            }
        }

        /// <summary>
        /// Reports the networks, used for connection events.
        /// </summary>
        /// <param name="networks">The networks.</param>
        /// <param name="scanList">The scan list.</param>
        /// <param name="connEvt">The conn evt.</param>
        public static void ReportNetworks(List<OpenMobileNetwork> networks, NetworkScanList scanList, ConnectionEvent connEvt)
        {
            // Bumps the ticket so any polling report already waiting on the lock is skipped; this
            // overload itself is never skipped.
            Interlocked.Increment(ref _lastTicket);
            lock (_lock)
            {
                bool isCancellable = true;
                // Events that start an action, plus connecting or authenticating progress and
                // new-auth-method requests, replace the hot record with a fresh one for the
                // event's network, discarding earlier state and notifications.
                if (connEvt is PreConnectEvent || connEvt is PreAutoConnectEvent || connEvt is PreDisconnectEvent ||
                    connEvt is AutoConnectEmptyCredsEvent || IsProgressEventHot(connEvt))
                {
                    _hot = new HotNetwork();
                    _hot.UniqueNetworkId = connEvt.NetworkId;
                    _hot.HotAction = GetHotAction(connEvt);
                }
                else if (connEvt is ConnProgressEvent)
                {
                    // Other progress events end the hot record only when marked final; otherwise
                    // it is kept.
                    if (connEvt.FinalState.Value)
                    {
                        _hot = null;
                    }
                }
                else if (connEvt is IgnoreConnectionEvent)
                {
                    _hot = null;
                }
                else if (_hot != null && !(connEvt is ConnFailureEvent))
                {
                    // For remaining events, the record is dropped once no network is active,
                    // except for a UserConsentProvidedEvent about the hot network itself.
                    // ConnFailureEvent skips this check, so its failure can still be attached
                    // below.
                    if (GetHotNetwork(networks) == null)
                    {
                        if (!(connEvt is UserConsentProvidedEvent) || connEvt.NetworkId != _hot.UniqueNetworkId)
                        {
                            _hot = null;
                        }
                    }
                }



                // These events mean the action is already stopping, so the UI must not offer
                // cancel.
                if (connEvt is DisconnectingEvent || connEvt is CancelConnectionEvent || connEvt is IgnoreConnectionEvent)
                {
                    isCancellable = false;
                }

                // Events about another network leave the hot record untouched but still lead to a
                // dispatch.
                bool connEvtIsHot = _hot != null && _hot.UniqueNetworkId.Equals(connEvt.NetworkId);
                if (connEvtIsHot)
                {
                    // Copies state from the event first, so the switch below sees the state this
                    // event carried.
                    SetHotNetworkProperties(connEvt);
                    switch (_hot.ConnectionState)
                    {
                        case ConnectionState.Disconnecting:
                        case ConnectionState.Cancelled:
                            isCancellable = false;
                            // A hot network that reached Disconnecting or Cancelled is relabelled
                            // Canceling if this event is the cancel request, otherwise
                            // Disconnecting.
                            _hot.HotAction = connEvt is CancelConnectionEvent ? HotAction.Canceling : HotAction.Disconnecting;
                            break;
                    }

                    _hot.AllowCancel = isCancellable;
                }

                DispatchEngineStateEvent(networks, scanList, connEvt);
            }
        }

        /// <summary>
        /// Determines whether the event is ConnProgressEvent and its ConnectionState is Connecting or Authenticating.
        /// </summary>
        /// <param name="evt">The event.</param>
        /// <returns>True if it's a ConnProgressEvent and the connection state is Connecting or Authenticating.</returns>
        private static bool IsProgressEventHot(ConnectionEvent evt)
        {
            bool isProgressEventHot = false;
            if (evt is ConnProgressEvent)
            {
                // Only LinkConnecting and Authenticating count; other progress states are treated
                // as not hot.
                switch (evt.ConnectionState.Value)
                {
                    case ConnectionState.LinkConnecting:
                    case ConnectionState.Authenticating:
                        isProgressEventHot = true;
                        break;
                }
            }
            else if (evt is NewAuthMethodRequestEvent)
            {
                isProgressEventHot = true;
            }

            return isProgressEventHot;
        }

        /// <summary>
        /// Needs _hot to be non-null; ReportNetworks calls it only for the hot network's own
        /// events. The if/else chain stops at the first matching type. HotNotifications is
        /// overwritten on every call, so an event without a notification clears one left by an
        /// earlier event. Link, connection and auth failure and failover events attach a reason and
        /// error code but leave ConnectionState unchanged.
        /// </summary>
        private static void SetHotNetworkProperties(ConnectionEvent evt)
        {
            HotNetwork.Notifications hotNotifications = null;
            if (evt is ConnProgressEvent || evt is PreConnectEvent || evt is PreAutoConnectEvent || evt is ConnectedEvent ||
                evt is DisconnectedEvent || evt is NetworkKeyRequiredEvent || evt is LinkSensedEvent || evt is AcquireIPEvent ||
                evt is CheckingAmIOnEvent || evt is LinkConnectedEvent || evt is PreDisconnectEvent || evt is AutoConnectEmptyCredsEvent || 
                evt is NetworkConnectionStateEvent)
            {
                _hot.ConnectionState = evt.ConnectionState.Value;
            }
            else if (evt is UserMessageEvent)
            {
                _hot.ConnectionState = evt.ConnectionState.Value;
                _hot.Message = ((UserMessageEvent)evt).UserMessage;

                // Input request type is recorded only for events that also matched
                // UserMessageEvent above.
                if (evt is UserInputRequiredEvent)
                {
                    _hot.WlanInputRequestType = ((UserInputRequiredEvent)evt).InputRequestType;
                }
            }
            else if (evt is LinkLocalEvent)
            {
                _hot.ConnectionState = evt.ConnectionState.Value;
                // A LinkLocalEvent is reported as an AmIOnFailure notification with the matching
                // SqmCode.
                hotNotifications = new HotNetwork.Notifications(ConnectionFailure.AmIOnFailure, (int)SqmCode.AmIOnFailure);
            }
            else if (evt is CredentialsRequiredEvent)
            {
                CredentialsRequiredEvent e = (CredentialsRequiredEvent)evt;
                _hot.ConnectionState = evt.ConnectionState.Value;
                // Missing credentials are reported as WrongCredentials with the event's own error
                // code.
                hotNotifications = new HotNetwork.Notifications(ConnectionFailure.WrongCredentials, e.SqmErrorCode);
            }
            else if (evt is LinkFailureEvent)
            {
                LinkFailureEvent e = (LinkFailureEvent)evt;
                hotNotifications = new HotNetwork.Notifications(e.FailureReason, e.SqmErrorCode);
            }
            else if (evt is ConnFailureEvent)
            {
                ConnFailureEvent e = (ConnFailureEvent)evt;
                hotNotifications = new HotNetwork.Notifications(e.FailureReason, e.SqmErrorCode);
            }
            else if (evt is AuthFailoverEvent)
            {
                AuthFailoverEvent e = (AuthFailoverEvent)evt;
                hotNotifications = new HotNetwork.Notifications(ConnectionFailure.AuthenticationFailover, e.SqmErrorCode);
            }
            else if (evt is AuthFailureEvent)
            {
                AuthFailureEvent e = (AuthFailureEvent)evt;
                hotNotifications = new HotNetwork.Notifications(ConnectionFailure.AuthenticationFailure, e.SqmErrorCode);
            }
            else if (evt is ExternalConnAuthEvent)
            {
                ExternalConnAuthEvent externalauthEvent = (ExternalConnAuthEvent)evt;
                // External-auth and captcha events carry only their status (and captcha URL) and
                // leave ConnectionState unchanged.
                hotNotifications = new HotNetwork.Notifications
                {
                    ExternalAuthenticationStatus = externalauthEvent.Status
                };
            }
            else if (evt is CaptchaConnEvent)
            {
                CaptchaConnEvent captchaEvent = (CaptchaConnEvent)evt;
                hotNotifications = new HotNetwork.Notifications()
                {
                    CaptchaInfo = new HotNetwork.CaptchaInfo()
                    {
                        CaptchaUrl = captchaEvent.CaptchaUrl,
                        Status = captchaEvent.Status,
                    },
                };
            }
            else if (evt is NewAuthMethodRequestEvent)
            {
                NewAuthMethodRequestEvent newAuthMethodRequest = (NewAuthMethodRequestEvent)evt;
                _hot.ConnectionState = evt.ConnectionState.Value;
                hotNotifications = new HotNetwork.Notifications()
                {
                    NewAuthenticationMethodRequest = true
                };
            }

            _hot.HotNotifications = hotNotifications;
        }

        /// <summary>
        /// Builds and, unless throttled or held back, dispatches one Engine_StateEvent; with a null
        /// list it does nothing, not even update the throttle fields.
        /// </summary>
        private static void DispatchEngineStateEvent(List<OpenMobileNetwork> networks, NetworkScanList scanList, ConnectionEvent connEvt)
        {
            HotNetwork hot = null;
            DateTime network_engine_state_event_timestamp = DateTime.UtcNow;
            // The hot snapshot goes into the event only when the hot network is in the list;
            // otherwise ActiveNetworks has no hot network, while _hot itself is kept.
            if (_hot != null)
            {
                OpenMobileNetwork hotNetwork = networks?.Find(o => _hot.UniqueNetworkId.Equals(o.GetUniqueNetworkId()));
                if (hotNetwork != null)
                {
                    switch (_hot.HotAction)
                    {
                        case HotAction.Connecting:
                        case HotAction.Autoconnecting:
                            if (_hot.ConnectionState == ConnectionState.Disconnected)
                            {
                                //This should rarely happen, but when preconnect gets the very first NetworkUpdated event, the network state hasn't updated yet
                                _hot.ConnectionState = ConnectionState.LinkConnecting;
                            }
                            break;
                        case HotAction.Disconnecting:
                            if (_hot.ConnectionState == ConnectionState.Blocked)
                            {
                                //This should rarely happen, but when predisconnect gets the very first NetworkUpdated event, the network state hasn't updated yet
                                _hot.ConnectionState = ConnectionState.Disconnecting;
                            }
                            break;
                    }

                    hot = (HotNetwork)_hot.Clone();
                    // Writes the hot state back into the list entry, so the sort, the summary and
                    // the event agree, and the state assertion in UIAdapterHelper.Format holds.
                    hotNetwork.Network.ConnectionState = _hot.ConnectionState;
                }
            }

            if (networks != null)
            {
                //Set Networks State
                EnumNetworkState networkState;

                // Any non-MobileData network means NetworksFound; otherwise the scan list decides.
                // Example: one MobileData network, with two media in the scan list and one
                // scanned, gives ScanInProgress; once both are scanned, NetworksNotFound.
                if (networks.Count(o => o.MediaType != EnumMediaType.MobileData) > 0)
                    networkState = EnumNetworkState.NetworksFound;
                else if (scanList.IsScanningDone())
                    networkState = EnumNetworkState.NetworksNotFound;
                else
                    networkState = EnumNetworkState.ScanInProgress;

                ActiveNetworks activeNetworks = new ActiveNetworks()
                {
                    HotNetwork = hot,
                    WarmNetworksNotifications = new WarmNetworkNotifications[0],
                    NetworkState = networkState
                };

                //do not log twice in case of dispatch skipped
                if (networkState != EnumNetworkState.NetworksFound)
                {
                    _log.Verbose("Networks State : {0}", networkState);
                }
            
                // Sorts the caller's list in place; this order is used by the summary, the event
                // and later readers of the same list.
                networks.Sort(CompareAvailableNetworks);
                string formatedNetworkState = UIAdapterHelper.Format(_hot, networks);

                // Within 100 ms of the last report, an unchanged summary is dropped and a changed
                // one sleeps min(20, elapsed ms). Example: 40 ms elapsed sleeps 20 ms; 8 ms
                // elapsed sleeps 8 ms. The event keeps the timestamp taken before the sleep.
                bool evtIntervalElapsed = network_engine_state_event_timestamp - _lastTimeStamp >= _eventInterval;
                if (!evtIntervalElapsed && formatedNetworkState == _lastEngineState)
                {
                    _log.Verbose("Skip dispatching Engine_StateEvent because no change has occurred.");
                    return;
                }
                else if (!evtIntervalElapsed)
                {
                    Thread.Sleep(Math.Min(20, (int)(network_engine_state_event_timestamp - _lastTimeStamp).TotalMilliseconds));
                }

                var evt = new Engine_StateEvent(activeNetworks, networks, network_engine_state_event_timestamp);
                string evtlog = string.Format("Networks={0} And {1}:{2}", networks.Count, evt.ShortCaption, formatedNetworkState);
                if (connEvt != null && evtlog != null)
                { 
                    evtlog = $"ConnectionEvent={connEvt.Name} " + evtlog;
                }
                _log.Info(evtlog);

                bool shouldDispatch = true;
                // Connection events other than NetworkConnectionStateEvent, and any report with a
                // hot network, always dispatch.
                if (connEvt == null || connEvt is NetworkConnectionStateEvent)
                {
                    if (hot == null && _refreshMode == 1)
                    {
                        shouldDispatch = false;
                        _log.Verbose("Refresh mode is set to polling not dispatching event");
                    }
                }

                if (shouldDispatch)
                {
                    MobilityEngineEventDispatcher.DispatchEvent(evt);
                }

                // Updated even when dispatch was held back, so throttling and
                // GetReportableNetworks reflect the last built report.
                _lastTimeStamp = network_engine_state_event_timestamp;
                _lastEngineState = formatedNetworkState;
                _uiReportNetworks = evt;
            }
        }

        /// <summary>
        /// Gets the networks that were last reported to the UI.
        /// </summary>
        /// <param name="evt"></param>
        public static void GetReportableNetworks(out ConnectivityEventArg evt)
        {
            // Null until the first report is built; each call wraps the stored event's active
            // networks, list, timestamp and ID in a new ConnectivityEventArg.
            evt = null;
            if (_uiReportNetworks != null)
            {
                evt = new ConnectivityEventArg(_uiReportNetworks.ActiveNetworks,
                                               _uiReportNetworks.AvailableNetworks,
                                               _uiReportNetworks.TimeStamp, _uiReportNetworks.ID);
            }
        }

        /// <summary>
        /// Events and progress states not listed here give Ignore.
        /// </summary>
        private static HotAction GetHotAction(ConnectionEvent evt)
        {
            HotAction hotAction = HotAction.Ignore;
            if (evt is PreConnectEvent)
            {
                hotAction = HotAction.Connecting;
            }
            else if (evt is PreAutoConnectEvent)
            {
                hotAction = HotAction.Autoconnecting;
            }
            else if (evt is PreDisconnectEvent)
            {
                hotAction = HotAction.Disconnecting;
            }
            else if (evt is CancelConnectionEvent)
            {
                hotAction = HotAction.Canceling;
            }
            else if (evt is AutoConnectEmptyCredsEvent)
            {
                hotAction = HotAction.Autoconnecting;
            }
            else if (evt is NewAuthMethodRequestEvent)
            {
                hotAction = HotAction.Connecting;
            }
            else if (evt is ConnProgressEvent)
            {
                switch (evt.ConnectionState)
                {
                    case ConnectionState.LinkConnecting:
                    case ConnectionState.Authenticating:
                        hotAction = HotAction.Connecting;
                        break;
                }
            }

            return hotAction;
        }

        /// <summary>
        /// Returns the first active network, or null for a null list or when every network is
        /// Disconnected, WaitingForCredentials or Blocked; callers only test for null.
        /// </summary>
        private static OpenMobileNetwork GetHotNetwork(List<OpenMobileNetwork> networks)
        {
            OpenMobileNetwork hotNetwork = null;
            if (networks != null)
            {
                hotNetwork = networks.Find(o => {
                    switch (o.Network.ConnectionState)
                    {
                        case ConnectionState.Disconnected:
                        case ConnectionState.WaitingForCredentials:
                        case ConnectionState.Blocked:
                            return false;
                    }

                    return true;
                });
            }

            return hotNetwork;
        }

        #region CompareAvailableNetworks

        /// <summary>
        /// Order: MobileData first, then the hot network, then connection-state priority, then
        /// higher GrandTotalScore. Two MobileData networks compare equal, and List.Sort is not
        /// stable, so their relative order may change. A missing Network object counts as
        /// Disconnected.
        /// </summary>
        private static int CompareAvailableNetworks(OpenMobileNetwork x, OpenMobileNetwork y)
        {
            int result = 0;
            bool hot_x = _hot != null && _hot.UniqueNetworkId == x.GetUniqueNetworkId();
            bool hot_y = _hot != null && _hot.UniqueNetworkId == y.GetUniqueNetworkId();

            ConnectionState state_x = x.Network != null ? x.Network.ConnectionState : ConnectionState.Disconnected;
            ConnectionState state_y = y.Network != null ? y.Network.ConnectionState : ConnectionState.Disconnected;

            if (x.MediaType == EnumMediaType.MobileData || y.MediaType == EnumMediaType.MobileData)
            {
                int display_x = GetMediaTypeDisplayOrder(x.MediaType);
                result = display_x.CompareTo(GetMediaTypeDisplayOrder(y.MediaType));
            }
            else if (hot_x != hot_y)
            {
                result = hot_x ? -1 : 1; // hot is the most interesting
            }
            else if (state_x != state_y)
            {
                // Example: x Blocked and y Disconnected give -100 and 100, so x sorts first.
                int priority_x = GetConnectionStatePriority(state_x);
                result = priority_x.CompareTo(GetConnectionStatePriority(state_y));
            }
            else
            {
                // Same hotness and state: the higher score sorts first, e.g. 80 before 55.
                int total_x = x.GrandTotalScore;
                int total_y = y.GrandTotalScore;

                if (total_x > total_y)
                    result = -1;
                else if (total_x < total_y)
                    result = 1;
                else
                    result = 0;
            }

            return result;
        }

        /// <summary>
        /// Lower sorts earlier: Blocked -100, active states their negated enum value, Disconnected
        /// 100, others 0.
        /// </summary>
        private static int GetConnectionStatePriority(ConnectionState connectionState)
        {
            int result = 0;
            switch (connectionState)
            {
                case ConnectionState.Disconnected:
                    result = 100; // least interesting
                    break;
                case ConnectionState.LinkConnecting:
                case ConnectionState.Authenticating:
                case ConnectionState.Connected:
                case ConnectionState.Disconnecting:
                case ConnectionState.WaitingForCredentials:
                case ConnectionState.LinkConnected:
                case ConnectionState.Failed:
                    result = -(int)connectionState;
                    break;
                case ConnectionState.Blocked:
                    result = -100; // most interesting
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Every non-MobileData type shares 100, so this decides order only when one side is
        /// MobileData.
        /// </summary>
        private static int GetMediaTypeDisplayOrder(EnumMediaType media)
        {
            switch (media)
            {
                case EnumMediaType.MobileData:
                    return -100;
                default:
                    return 100;
            }
        }

        #endregion // CompareAvailableNetworks

        #endregion // static_methods
    }
}
