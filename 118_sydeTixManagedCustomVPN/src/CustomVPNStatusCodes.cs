using sydeTix.PluginConstants;

namespace sydeTix.ManagedCustomVPN
{
    /// <summary>
    /// The wrapper's connection states, which GetConnectionStatus hands to the VPN assistant as
    /// its return codes. The tunnel found up is the connect success.
    /// </summary>
    public enum _VPN_CONNECTION_STATUS
    {
        VPN_UNKNOWN = PluginDefs.ReturnCodes.Vpn_Unknown,
        VPN_CONNECT_SUCCESS = PluginDefs.ReturnCodes.Vpn_Connect_Success,
        VPN_CONNECTED = VPN_CONNECT_SUCCESS,
        VPN_CONNECTING = PluginDefs.ReturnCodes.Vpn_Start_Connecting,
        VPN_DISCONNECTING = PluginDefs.ReturnCodes.Vpn_Start_Disconnecting,
        VPN_CONNECT_FAILURE = PluginDefs.ReturnCodes.Vpn_ConnectFailed,
    }

    /// <summary>
    /// Results of the wrapper's calls.
    /// </summary>
    public enum OS_LAYER_RETURN_CODES
    {
        OS_OK = 0,
        OS_ERR = 1,
    }
}
