using sydeTix.PluginConstants;

namespace sydeTix.ManagedNortelVPN
{
    /// <summary>
    /// The wrapper's connection states, which GetConnectionStatus hands to the VPN assistant as
    /// its return codes; VpnConn_Success is the result of ConnectVPN and DisconnectVPN.
    /// </summary>
    public enum ERR_VPNCONNECTION
    {
        VpnConn_Success = 0,
        Vpn_Idle = PluginDefs.ReturnCodes.Vpn_Unknown,
        SYDETIX_CONNECTED = PluginDefs.ReturnCodes.Vpn_Connect_Success,
        Vpn_VPNTryingToConnect = PluginDefs.ReturnCodes.Vpn_Start_Connecting,
        Vpn_ConnectFailed = PluginDefs.ReturnCodes.Vpn_ConnectFailed,
        Vpn_ConnectionCancel = PluginDefs.ReturnCodes.Vpn_ConnectUserCanceled,
    }

    /// <summary>
    /// Results of the wrapper's other calls; VPN_DISCONNECTED is the tunnel found down.
    /// </summary>
    public enum ERR_VPN
    {
        VPNAPI_SUCCESS = 0,
        VPNAPI_NOT_INSTALLED = 1,
        VPNAPI_ERROR_NO_MEM = 2,
        VPNAPI_NO_PROFILE = 3,
        VPN_DISCONNECTED = 4,
    }

    /// <summary>
    /// The states the client handlers set on the wrapper, in the same codes as ERR_VPNCONNECTION.
    /// </summary>
    public abstract class CommonWrapper
    {
        public enum VPNConnectionStatus
        {
            VPN_CONNECTED = ERR_VPNCONNECTION.SYDETIX_CONNECTED,
            VPN_ERROR_CONNECTION_FAILED = ERR_VPNCONNECTION.Vpn_ConnectFailed,
            VPN_ERROR_INVALID_PARAMETERS = PluginDefs.ReturnCodes.Vpn_BadProfile,
        }
    }
}
