/*
 * Turns NativeWifi ACM notifications from one adapter, together with events raised by callers,
 * into WLANEventArg values for the translator's callback. RegisterForNotification hooks two
 * adapter events: the plain path only logs some ACM codes, while the connection path dispatches
 * CONNECTED, DISCONNECTED or SCAN_COMPLETE. LastSentCode and _connectedEventCount form a small
 * state machine: storing any other code resets the count, only the first ConnectionComplete after
 * a reset is reported, and Disconnected is reported only after a reported connection. Dispatch
 * runs on thread-pool threads, and events for the SSID given to SuppressEvents are dropped until
 * UnsuppressEvents.
 */
using System;
using System.Threading;
using NativeWifi;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.BasicStructs;
using sydeTix.galroLor;
using Microsoft.Win32;


namespace sydeTix.WiFi
{
    class XPWLANNotifier : IWLANNotifier
    {
        private readonly IAppLog _log = new sydeTix.Logger.AppLog("`telleNix: ", true);
        private NativeWifi.IWlanInterface _adapter;
        /// <summary>
        /// Each queued work item reads this again; null means unregistered, and every dispatch is
        /// then skipped.
        /// </summary>
        private volatile WLANEventTranslator.WLANEventDelegate _callback = null;

        /// <summary>
        /// Only SuppressEvents sets this, copying _suppressNonBroadcastMessages, so turning that
        /// setting off in the registry means suppression never becomes active.
        /// </summary>
        private bool _suppressEvents = false;
        private string _suppressEventsSsid = string.Empty;
        private bool _suppressNonBroadcastMessages = true;
        private volatile Wlan.WlanNotificationCodeAcm _lastSentCode;
        /// <summary>
        /// Setting any code other than ConnectionComplete resets _connectedEventCount to 0. For
        /// example, a raised CONNECTING stores ConnectionStart, the count drops to 0, and the next
        /// ConnectionComplete is treated as new.
        /// </summary>
        private Wlan.WlanNotificationCodeAcm LastSentCode
        {
            get { return _lastSentCode; }
            set
            {
                _lastSentCode = value;
                if (_lastSentCode != Wlan.WlanNotificationCodeAcm.ConnectionComplete)
                    _connectedEventCount = 0;
            }
        }

        /// <summary>
        /// Counts the ConnectionComplete notifications since the last other code was stored. At 0
        /// the next one is reported and above 0 it is a duplicate; a Disconnected is reported only
        /// when the count is above 0.
        /// </summary>
        private volatile int _connectedEventCount = 0;

        public XPWLANNotifier()
        {
            try
            {
                // The key is opened read-only. A missing key or any exception keeps
                // the default of true.
                using (var key = Registry.LocalMachine.OpenSubKey(Constants.Consts.LocalMachine_MobilityClientRegistryPath, false))
                {
                    if (key != null)
                    {
                        var suppressMessages = (string)key.GetValue("SuppressNonBroadcastMessages");
                        // false.ToString() is "False", and the comparison is ordinal and
                        // case-sensitive, so only the exact value "False" turns suppression off.
                        // Values such as "false" or "0", a missing value (null) or any other text
                        // keep it on.
                        _suppressNonBroadcastMessages = suppressMessages != false.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #region IWLANNotifier Members

        #region IWLANNotifier Members

        /// <summary>
        /// Both adapter handlers are attached before the callback is stored. The connected check
        /// below runs whether or not registration succeeded.
        /// </summary>
        public EnumErrorCode RegisterForNotification(WLANEventTranslator.WLANEventDelegate callback, Object deviceInfo)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
            if ((callback != null) && (deviceInfo != null))
            {
                _adapter = deviceInfo as NativeWifi.IWlanInterface;
                _adapter.WlanNotification += NotifyCallbackEvents;
                _adapter.WlanConnectionNotification += NotifyConnectionCallbackEvents;
                _callback = callback;
                retVal = EnumErrorCode.ERROR_SUCCESS;
            }

            if (IsInterfaceConnected())
            {
                // When the adapter is already connected on attach, treat it as connected so a later disconnect is reported (in XP)
                LastSentCode = Wlan.WlanNotificationCodeAcm.ConnectionComplete;
                // For example, attaching while connected leaves the count at 1. A following
                // ConnectionComplete for the same connection is then a duplicate and is not
                // reported, but a Disconnected is reported.
                _connectedEventCount++;
            }
            return retVal;
        }

        /// <summary>
        /// Returns ERROR_FAIL when no adapter was registered, but clears the callback in every
        /// case; _adapter itself is kept.
        /// </summary>
        public EnumErrorCode UnRegisterForNotification()
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
            if (_adapter != null)
            {
                _adapter.WlanNotification -= NotifyCallbackEvents;
                _adapter.WlanConnectionNotification -= NotifyConnectionCallbackEvents;
                retVal = EnumErrorCode.ERROR_SUCCESS;
            }
            _callback = null;
            return retVal;
        }

        /// <summary>
        /// Only ACM-sourced notifications are passed on, and this path only logs; it never
        /// dispatches.
        /// </summary>
        private void NotifyCallbackEvents(Wlan.WlanNotificationData notifyData)
        {
            if (notifyData.notificationSource == Wlan.WlanNotificationSource.ACM)
            {
                ProcessCallbackEvents_acm(notifyData);
            }
        }

        /// <summary>
        /// Only one SSID is suppressed at a time, and a new call replaces the previous one. While
        /// suppression is active, matching events are dropped in both RaiseWifiEvent and the
        /// connection handler, and every Disconnected notification is ignored whatever its SSID.
        /// </summary>
        public void SuppressEvents(string ssid)
        {
            _suppressEvents = _suppressNonBroadcastMessages;
            _suppressEventsSsid = ssid;
        }

        public void UnsuppressEvents()
        {
            _suppressEvents = false;
            _suppressEventsSsid = string.Empty;
        }

        /// <summary>
        /// Handles only CONNECTING and DISCONNECTED and ignores other values. Suppression is
        /// checked first, so a suppressed CONNECTING leaves LastSentCode unchanged.
        /// </summary>
        public void RaiseWifiEvent(ENUM_WLAN_EVENT eNumEvent, string strProfile, string strNetwork, AdapterId adapterId, Object info)
        {
            if (_suppressEvents && strNetwork == _suppressEventsSsid)
            {
                _log.Info("`NBF## suppressing event {0} from {1}", eNumEvent, strNetwork);
                return;
            }

            switch (eNumEvent)
            {
                case ENUM_WLAN_EVENT.WLAN_EVENT_CONNECTING:
                    LastSentCode = Wlan.WlanNotificationCodeAcm.ConnectionStart;    // Even if callback is null, update this
                    DispatchEvent(new WLANEventArg
                    {
                        eEventType = eNumEvent,
                        EventPayload = TranslationUtility.ComposeWlanNotificationData(strProfile, strNetwork, adapterId)
                    });
                    break;
                // For example, CONNECTING stores ConnectionStart; if no connection completes, a
                // raised DISCONNECTED is dispatched and stores Disconnected, so a second raised
                // DISCONNECTED is dropped. After a ConnectionComplete notification the stored code
                // is no longer ConnectionStart, so a raised DISCONNECTED is dropped.
                case ENUM_WLAN_EVENT.WLAN_EVENT_DISCONNECTED:
                    //  Dispatch this event only if Connecting was already sent
                    if (LastSentCode == Wlan.WlanNotificationCodeAcm.ConnectionStart)
                    {
                        // Unlike the CONNECTING case, LastSentCode is updated only when a callback
                        // is registered.
                        if (_callback != null)
                        {
                            DispatchEvent(new WLANEventArg { eEventType = eNumEvent });
                            LastSentCode = Wlan.WlanNotificationCodeAcm.Disconnected;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Delivery is queued on the thread pool, so callers, including the adapter notification
        /// handlers, return without waiting on client code; as a result, events can reach the
        /// client out of order.
        /// </summary>
        private void DispatchEvent(WLANEventArg wlanArg)
        {
            if (_callback != null)
            {
                ThreadPool.QueueUserWorkItem(
                    o =>
                    {
                        // If UnRegisterForNotification ran after the item was queued, this read
                        // sees null and the event is dropped.
                        var callback = _callback;
                        if (callback != null)
                            callback((WLANEventArg)o);
                    },
                    wlanArg);
            }
        }

        private void NotifyConnectionCallbackEvents(
            Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData)
        {
            if (notifyData.notificationSource == Wlan.WlanNotificationSource.ACM)
            {
                var eNoteCode = (Wlan.WlanNotificationCodeAcm)notifyData.notificationCode;

                // The "B" format writes the GUID inside braces, and that string builds the
                // AdapterId below.
                var sstrDevice = notifyData.interfaceGuid.ToString("B");
                var sstrNetwork = TranslationUtility.GetSSIDString(connNotifyData.dot11Ssid);

                // Only notifications for the suppressed SSID are dropped here; disconnects for
                // other SSIDs are suppressed in the Disconnected case.
                if (_suppressEvents && sstrNetwork == _suppressEventsSsid)
                {
                    _log.Info("`NBF## suppressing event {0} from {1}", eNoteCode.ToString(), sstrNetwork);
                    return;
                }

                switch (eNoteCode)
                {
                    case Wlan.WlanNotificationCodeAcm.ConnectionComplete:

                        // For example, after CONNECTING the count is 0, so the first
                        // ConnectionComplete is dispatched and the count becomes 1; a repeat for
                        // the same connection raises it to 2 and is not dispatched.
                        if (IsDuplicateConnectionNotification(
                            (Wlan.WlanNotificationCodeAcm)notifyData.notificationCode) == false)
                        {
                            var wlanArg = new WLANEventArg();
                            wlanArg.eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_CONNECTED;

                            var adapterId = new AdapterId(sstrDevice);
                            // The payload is composed from the SSID text, the profile name and the
                            // adapter id.
                            wlanArg.EventPayload = TranslationUtility.ComposeWlanNotificationData(
                            TranslationUtility.GetSSIDString(connNotifyData.dot11Ssid), connNotifyData.profileName, adapterId);
                            DispatchEvent(wlanArg);
                        }
                        break;

                    case Wlan.WlanNotificationCodeAcm.Disconnected:
                        {
                            // While suppression is on, every Disconnected is swallowed, not only
                            // one for the suppressed SSID, and LastSentCode stays unchanged.
                            if (_suppressEvents)
                                break;

                            // A Disconnected that does not follow a reported connection is passed
                            // on as SCAN_COMPLETE instead; for example, one arriving while
                            // LastSentCode is ConnectionStart.
                            if (CanDispatchDisconnectedEvent(eNoteCode))
                            {
                                var wlanDiconnectedArg = new WLANEventArg();
                                wlanDiconnectedArg.eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_DISCONNECTED;
                                if (_callback != null)
                                {
                                    // The adapter is told to disconnect before the event is
                                    // queued, and only when a callback is registered;
                                    // CanDispatchDisconnectedEvent has already stored Disconnected
                                    // in either case.
                                    _adapter.Disconnect();
                                    DispatchEvent(wlanDiconnectedArg);
                                }
                            }
                            else
                            {
                                var wlanScanArg = new WLANEventArg();
                                wlanScanArg.eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_SCAN_COMPLETE;
                                if (_callback != null)
                                {
                                    DispatchEvent(wlanScanArg);
                                    _log.Info("Dispatched : Wlan.WlanNotificationCodeAcm.ScanComplete");
                                }
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Succeeds only once per reported connection, because storing Disconnected resets the
        /// count to 0; a second Disconnected then falls through to SCAN_COMPLETE.
        /// </summary>
        private bool CanDispatchDisconnectedEvent(Wlan.WlanNotificationCodeAcm currentACMCode)
        {
            bool canDispatchDisconnectEvent = false;
            if (currentACMCode == Wlan.WlanNotificationCodeAcm.Disconnected &&
               LastSentCode == Wlan.WlanNotificationCodeAcm.ConnectionComplete &&
               _connectedEventCount > 0)
            {
                canDispatchDisconnectEvent = true;
                LastSentCode = Wlan.WlanNotificationCodeAcm.Disconnected;
                _log.Info("WlanNotificationCodeAcm.Disconnected can be dispatched");
            }
            return canDispatchDisconnectEvent;
        }
        /// <summary>
        /// EnumUtil.IsDefined guards the cast so unknown codes are skipped. Only five codes are
        /// logged, nothing here changes state or dispatches, and the format prints the member name
        /// followed by its numeric value.
        /// </summary>
        private void ProcessCallbackEvents_acm(Wlan.WlanNotificationData notifyData)
        {
            if (EnumUtil.IsDefined<Wlan.WlanNotificationCodeAcm>(notifyData.notificationCode))
            {
                var wlanNotificationAcmCode = (Wlan.WlanNotificationCodeAcm)notifyData.notificationCode;
                switch (wlanNotificationAcmCode)
                {
                    case Wlan.WlanNotificationCodeAcm.ConnectionStart:
                        _log.Info("Wlan.WlanNotificationCodeAcm.{0} {0:D}", wlanNotificationAcmCode);
                        break;

                    case Wlan.WlanNotificationCodeAcm.ConnectionComplete:
                        _log.Info("Wlan.WlanNotificationCodeAcm.{0} {0:D}", wlanNotificationAcmCode);
                        break;

                    case Wlan.WlanNotificationCodeAcm.ConnectionAttemptFail:
                        _log.Info("Wlan.WlanNotificationCodeAcm.{0} {0:D}", wlanNotificationAcmCode);
                        break;

                    case Wlan.WlanNotificationCodeAcm.NetworkNotAvailable:
                        _log.Info("Wlan.WlanNotificationCodeAcm.{0} {0:D}", wlanNotificationAcmCode);
                        break;

                    case Wlan.WlanNotificationCodeAcm.Disconnecting:
                        _log.Info("Wlan.WlanNotificationCodeAcm.{0} {0:D}", wlanNotificationAcmCode);
                        break;
                }
            }
        }

        /// <summary>
        /// Always stores ConnectionComplete and increments the count, so the setter never resets
        /// the count here; the result is false only when the count was 0 beforehand.
        /// </summary>
        private bool IsDuplicateConnectionNotification(Wlan.WlanNotificationCodeAcm notificationCode)
        {
            bool isDuplicateEvent = true;
            // Sanity check
            Logic.Assert(notificationCode == Wlan.WlanNotificationCodeAcm.ConnectionComplete, "Must only be called for ConnectionComplete");

            if (_connectedEventCount == 0)
            {
                isDuplicateEvent = false;
            }
            LastSentCode = Wlan.WlanNotificationCodeAcm.ConnectionComplete;
            ++_connectedEventCount;
            return isDuplicateEvent;
        }
        #endregion

        /// <summary>
        /// All four conditions must hold: the adapter is set, its NetworkInterface exists, the WLAN
        /// state is Connected and the operational status is Up. Any exception is logged and
        /// reported as not connected.
        /// </summary>
        private bool IsInterfaceConnected()
        {
            bool retVal = false;
            try
            {
                retVal = (_adapter != null) && (_adapter.NetworkInterface != null) &&
                         (_adapter.InterfaceState == Wlan.WlanInterfaceState.Connected) &&
                         (_adapter.NetworkInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up);
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            return retVal;
        }

        /// <summary>
        /// The flag is accepted and ignored, so 802.1X filtering set through WLANEventTranslator
        /// has no effect with this notifier.
        /// </summary>
        public void Allow8021xNotifications(bool allow8021xNotifications)
        {
            // No op
        }
        #endregion
    }
}
