/*
 * Gets a platform notifier from WLANNotifierFactory at construction and relays its events to a
 * single client callback. Attach stores the callback and registers OnWLANEvent with the notifier;
 * Detach unregisters it and clears the callback, after which OnWLANEvent delivers nothing.
 * SuppressEvents, UnsuppressEvents, Allow8021xNotifications and RaiseWifiEvent forward straight to
 * the notifier. An event raised this way therefore reaches the client only if the notifier passes
 * it back into OnWLANEvent, as XPWLANNotifier does through its thread-pool dispatch.
 */
using System;
using sydeTix.Logger;
using sydeTix.BasicStructs;
using sydeTix.Constants;


namespace sydeTix.WiFi
{
    /// <summary>
    /// Bridges a platform notifier to the client callback, mapping each ENUM_WLAN_EVENT to an
    /// EnumNetworkEventType code passed as a long.
    /// </summary>
    public class WLANEventTranslator
    {
        /// <summary>
        /// Signature the notifier calls with each event it produces; it is internal, so only
        /// notifiers in this assembly can receive OnWLANEvent through it.
        /// </summary>
        internal delegate void WLANEventDelegate(WLANEventArg eventArg);

        /// <summary>
        /// Null when the factory has no notifier for the running OS major version; Attach and
        /// Detach then skip the notifier calls.
        /// </summary>
        private IWLANNotifier wlanNotfier;
        private WLANNotifierFactory wlanNotifierFactory;
        private IAppLog log_;


        /// <summary>
        /// Holds a single client target, so a second Attach replaces the first callback instead of
        /// adding to it; Detach sets it back to null.
        /// </summary>
        private WLANEventTranslatorDelegate wlanEventTransCallback;

        public WLANEventTranslator()
        {
            log_ = new sydeTix.Logger.AppLog("", true);
            wlanNotifierFactory = new WLANNotifierFactory();
            // The notifier is chosen once, here, from the OS version seen at construction.
            wlanNotfier = wlanNotifierFactory.GetWLANNotifier();
        }

        /// <summary>
        /// If either argument is null, nothing is stored and ERROR_FAIL is returned. Otherwise
        /// ERROR_SUCCESS is returned even when no notifier exists, and in that case no events ever
        /// arrive. deviceInfo is passed on untouched; XPWLANNotifier expects a
        /// NativeWifi.IWlanInterface.
        /// </summary>
        public EnumErrorCode Attach(WLANEventTranslatorDelegate callback, object deviceInfo)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
            if (callback != null && deviceInfo != null)
            {
                wlanEventTransCallback = callback;
                if (wlanNotfier != null)
                {
                    wlanNotfier.RegisterForNotification(OnWLANEvent, deviceInfo);
                }
                retVal = EnumErrorCode.ERROR_SUCCESS;
            }
            return retVal;
        }

        /// <summary>
        /// deviceInfo is not used, and the result is always ERROR_SUCCESS. Clearing the callback
        /// after unregistering means an event already queued on another thread finds it null in
        /// OnWLANEvent and is dropped.
        /// </summary>
        public EnumErrorCode Detach(Object deviceInfo)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_SUCCESS;
            if (wlanNotfier != null)
            {
                wlanNotfier.UnRegisterForNotification();
            }
            wlanEventTransCallback = null;
            return retVal;
        }

        public void SuppressEvents(string ssid)
        {
            wlanNotfier.SuppressEvents(ssid);
        }

        public void UnsuppressEvents()
        {
            wlanNotfier.UnsuppressEvents();
        }

        public void Allow8021xNotifications(bool allow8021xNotifications)
        {
            wlanNotfier.Allow8021xNotifications(allow8021xNotifications);
        }

        public void RaiseWifiEvent(ENUM_WLAN_EVENT eNumEvent, string strProfile, string strNetwork, 
                                    AdapterId adapterId, Object info)
        {
            wlanNotfier.RaiseWifiEvent(eNumEvent, strProfile, strNetwork, adapterId, info);
        }

        /// <summary>
        /// Runs on whatever thread the notifier uses, which is thread-pool threads for
        /// XPWLANNotifier. A null argument is ignored, and an event type with no case, such as
        /// WLAN_EVENT_CONNECTION_TIMEOUT, is dropped silently. Each case rechecks the callback
        /// because Detach may have cleared it by the time the event arrives.
        /// </summary>
        private void OnWLANEvent(WLANEventArg eventArg)
        {
            if (eventArg == null)
                return;
            switch (eventArg.eEventType)
            {
                case ENUM_WLAN_EVENT.WLAN_EVENT_CONNECTED:
                    if (wlanEventTransCallback != null)
                    {
                        // The payload is cast with as, so a payload of another type reaches the
                        // client as null instead of throwing; for example, a
                        // WLANRadioStateChangeData sent with WLAN_EVENT_CONNECTED arrives as null.
                        wlanEventTransCallback((long)EnumNetworkEventType.sydeTix_Media_Connected, eventArg.EventPayload as WLANConnectEventData);
                    }
                    break;
                case ENUM_WLAN_EVENT.WLAN_EVENT_CONNECTING:
                    if (wlanEventTransCallback != null)
                    {
                        wlanEventTransCallback((long)EnumNetworkEventType.sydeTix_Media_Connecting, eventArg.EventPayload as WLANConnectEventData);
                    }
                    break;
                case ENUM_WLAN_EVENT.WLAN_EVENT_DISCONNECTED:
                    if (wlanEventTransCallback != null)
                    {
                        wlanEventTransCallback((long)EnumNetworkEventType.sydeTix_Media_Disconnected, eventArg.EventPayload as WLANConnectEventData);
                    }
                    break;
                case ENUM_WLAN_EVENT.WLAN_EVENT_DISCONNECTING:
                    if (wlanEventTransCallback != null)
                    {
                        wlanEventTransCallback((long)EnumNetworkEventType.sydeTix_Media_Disconnecting, eventArg.EventPayload as WLANConnectEventData);
                    }
                    break;
                case ENUM_WLAN_EVENT.WLAN_EVENT_NETWORKS_AVAILABLE:
                    if (wlanEventTransCallback != null)
                    {
                        wlanEventTransCallback((long)EnumNetworkEventType.sydeTix_Media_NetworkAvailable, eventArg.EventPayload as WLANConnectEventData);
                    }
                    break;
                case ENUM_WLAN_EVENT.WLAN_EVENT_NETWORKS_NOT_AVAILABLE:
                    if (wlanEventTransCallback != null)
                    {
                        wlanEventTransCallback((long)EnumNetworkEventType.sydeTix_Media_NetworkNotAvailable, eventArg.EventPayload as WLANConnectEventData);
                    }
                    break;
                case ENUM_WLAN_EVENT.WLAN_EVENT_CONNECTION_ATTEMPT_FAILED:
                    if (wlanEventTransCallback != null)
                    {
                        wlanEventTransCallback((long)EnumNetworkEventType.sydeTix_Media_ConnectionFail, eventArg.EventPayload as WLANConnectEventData);
                    }
                    break;
                case ENUM_WLAN_EVENT.WLAN_EVENT_RADIO_STATE_CHANGE:
                    if (wlanEventTransCallback != null)
                    {
                        // This is the only case cast to WLANRadioStateChangeData and the only one
                        // mapped to a Device code rather than a Media code.
                        wlanEventTransCallback((long)EnumNetworkEventType.sydeTix_Device_RadioStateChange, eventArg.EventPayload as WLANRadioStateChangeData);
                    }
                    break;
                case ENUM_WLAN_EVENT.WLAN_EVENT_SCAN_COMPLETE:
                    if (wlanEventTransCallback != null)
                    {
                        // XPWLANNotifier also raises this event when it receives a Disconnected
                        // notification that it declines to report as a disconnect.
                        wlanEventTransCallback((long)EnumNetworkEventType.sydeTix_Media_ScanComplete, eventArg.EventPayload as WLANConnectEventData);
                    }
                    break;
                case ENUM_WLAN_EVENT.WLAN_EVENT_ONEX_WRONG_CREDENTIALS:
                    if (wlanEventTransCallback != null)
                    {
                        // The three 802.1X cases and the profile change pass the payload uncast,
                        // so the client receives whatever object the notifier attached, null
                        // included.
                        wlanEventTransCallback((long)EnumNetworkEventType.sydeTix_Media_CampusNetwork_WrongCredential_Event, eventArg.EventPayload);
                    }
                    break;
                case ENUM_WLAN_EVENT.WLAN_EVENT_ONEX_CONNECTION_FAILURE:
                    if (wlanEventTransCallback != null)
                    {
                        wlanEventTransCallback((long)EnumNetworkEventType.sydeTix_Media_CampusNetwork_ConnectionFailure_Event, eventArg.EventPayload);
                    }
                    break;
                case ENUM_WLAN_EVENT.WLAN_EVENT_ONEX_INPUT_REQUIRED:
                    if (wlanEventTransCallback != null)
                    {
                        wlanEventTransCallback((long)EnumNetworkEventType.sydeTix_Media_CampusNetwork_Input_Req_Event, eventArg.EventPayload);
                    }
                    break;
                case ENUM_WLAN_EVENT.WLAN_EVENT_PROFILE_CHANGE:
                    if (wlanEventTransCallback != null)
                    {
                        wlanEventTransCallback((long)EnumNetworkEventType.sydeTix_Media_WiFi_ProfileChange_Event, eventArg.EventPayload);
                    }
                    break;
                case ENUM_WLAN_EVENT.WLAN_EVENT_ADHOC_NETWORK_FORMED:
                    if (wlanEventTransCallback != null)
                    {
                        // Ad hoc formation and roaming end reuse WLANConnectEventData, so they
                        // follow the same as-cast rule as the connection events.
                        wlanEventTransCallback((long)EnumNetworkEventType.sydeTix_Media_WiFi_AdhocNetworkFormed_Event, eventArg.EventPayload as WLANConnectEventData);
                    }
                    break;
                case ENUM_WLAN_EVENT.WLAN_EVENT_ROAMING_END:
                    if (wlanEventTransCallback != null)
                    {
                        wlanEventTransCallback((long)EnumNetworkEventType.sydeTix_Media_WiFi_RoamingEnd_Event, eventArg.EventPayload as WLANConnectEventData);
                    }
                    break;
            }
        }
    }
}
