/*
 * Disconnect reasons without a data contract; NONE is -1, so the default value is UNKNOWN (0), not
 * NONE. The numbers skip 7, 8, 11 to 13 and 16, and DISCONNECT_ON_NETWORK_DISAPPEARANCE is -1500.
 */
namespace sydeTix.Constants
{
    public enum EnumDisconnectReason
    {
        NONE = -1,
        UNKNOWN = 0,
        USER_DISCONNECTED = 1,
        FIREWALL_DOWN = 2,
        VPN_NOT_RUNNING = 3,
        IDLE_TIMEOUT = 4,
        CONNECTION_LIMIT = 5,
        WINDOWS_LOGOFF = 6,
        ANTIVIRUS_NOTRUNNING = 9,
        THIRDPARTY_APPLICATION_FAILURE = 10,
        DISCONNECT_ON_SUSPEND = 14,
        DISCONNECT_ON_RESUME = 15,
        DISCONNECT_ON_ETHERNET_ENFORCEMENT = 17,
        DISCONNECT_ON_USAGE_ENFORCEMENT = 18,
        DISCONNECT_ON_NETWORK_SWITCH = 19,
        DISCONNECT_ON_NETWORK_DISAPPEARANCE = - 1500,
        DEFAULT_DISCONNECT_REASON = 100,
        DISCONNECT_ON_SERVICE_SHUTDOWN = 101
    }
}
