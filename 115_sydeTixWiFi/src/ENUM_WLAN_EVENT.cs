/*
 * Lists the Wi-Fi events that notifiers hand to WLANEventTranslator, numbered consecutively from
 * 0. WLANEventTranslator maps every value except WLAN_EVENT_CONNECTION_TIMEOUT to a network event
 * code, and XPWLANNotifier produces only four of them.
 */
namespace sydeTix.WiFi
{
    public enum ENUM_WLAN_EVENT
    {
        WLAN_EVENT_DISCONNECTED = 0,
        WLAN_EVENT_CONNECTING,
        WLAN_EVENT_CONNECTED,
        WLAN_EVENT_DISCONNECTING,
        WLAN_EVENT_NETWORKS_AVAILABLE,
        WLAN_EVENT_NETWORKS_NOT_AVAILABLE,
        WLAN_EVENT_CONNECTION_ATTEMPT_FAILED,
        WLAN_EVENT_CONNECTION_TIMEOUT,
        WLAN_EVENT_RADIO_STATE_CHANGE,
        WLAN_EVENT_SCAN_COMPLETE,
        WLAN_EVENT_ONEX_WRONG_CREDENTIALS,
        WLAN_EVENT_ONEX_CONNECTION_FAILURE,
        WLAN_EVENT_ONEX_INPUT_REQUIRED,
        WLAN_EVENT_PROFILE_CHANGE,
        WLAN_EVENT_ADHOC_NETWORK_FORMED,
        WLAN_EVENT_ROAMING_END,
    };
}
