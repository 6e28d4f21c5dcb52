using sydeTix.PluginConstants;

namespace sydeTix.ManagedCiscoVPN
{
    /// <summary>
    /// The wrapper's connection states, which GetConnectionStatus hands to the VPN assistant as
    /// its return codes.
    /// </summary>
    public enum VpnConnectionStatus
    {
        Vpn_Disconnected = PluginDefs.ReturnCodes.Vpn_Unknown,
        Vpn_Connected = PluginDefs.ReturnCodes.Vpn_Connect_Success,
        Vpn_Connecting = PluginDefs.ReturnCodes.Vpn_Start_Connecting,
        Vpn_ConnectFailed = PluginDefs.ReturnCodes.Vpn_ConnectFailed,
    }

    /// <summary>
    /// Results of OnDLLInitialize, OnDLLExit, ConnectVPN and DisconnectVPN.
    /// </summary>
    public enum VpnAPIOutput
    {
        Vpn_Success = 0,
        Vpn_Not_Installed = 1,
    }

    /// <summary>
    /// Results of GetVPNTunnelStatus and the pre/post functions.
    /// </summary>
    public enum VpnMethodReturn
    {
        Vpn_Success = 0,
        Vpn_Failed = 1,
    }
}
