using sydeTix.PluginConstants;

namespace sydeTix.JunosPulseVPN
{
    /// <summary>
    /// The wrapper's connection states, which GetConnectionStatus hands to the VPN assistant as
    /// its return codes.
    /// </summary>
    public abstract class BaseVPN
    {
        public enum VpnConnectStateMachine
        {
            IDLE = PluginDefs.ReturnCodes.Vpn_Unknown,
            VPN_CONNECTED = PluginDefs.ReturnCodes.Vpn_Connect_Success,
            VPN_DISCONNECTED = PluginDefs.ReturnCodes.Vpn_Disconnect_Success,
            CONNECTING = PluginDefs.ReturnCodes.Vpn_Start_Connecting,
            VPN_CONNECTION_FAILED = PluginDefs.ReturnCodes.Vpn_ConnectFailed,
            VPN_CONNECTION_CANCELLED = PluginDefs.ReturnCodes.Vpn_ConnectUserCanceled,
        }
    }

    /// <summary>
    /// Results of the wrapper's calls.
    /// </summary>
    public enum IPC_ERRORS
    {
        ERR_SUCCESS = 0,
        ERR_BASE = 1,
        ERR_GENERAL_ERROR = 2,
    }
}
