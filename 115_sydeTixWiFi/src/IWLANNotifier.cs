/*
 * Contract each platform notifier meets for WLANEventTranslator: register one callback against an
 * adapter object, unregister it, filter events by SSID or 802.1X setting, and inject events
 * through RaiseWifiEvent.
 */
using System;
using sydeTix.BasicStructs;
using sydeTix.Constants;

namespace sydeTix.WiFi
{
    interface IWLANNotifier
    {
        EnumErrorCode RegisterForNotification(WLANEventTranslator.WLANEventDelegate callback, Object deviceInfo);
        EnumErrorCode UnRegisterForNotification();
        void Allow8021xNotifications(bool allow8021xNotifications);

        void SuppressEvents(string ssid);
        void UnsuppressEvents();
        void RaiseWifiEvent(ENUM_WLAN_EVENT eNumEvent, string strProfile, string strNetwork, AdapterId adapterId, Object info);
    }
}
