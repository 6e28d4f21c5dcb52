using sydeTix.PluginConstants;

namespace sydeTix.AnyConnectAPIWrapper
{
    /// <summary>
    /// The wrapper's connection states, which GetConnectionStatus hands to the VPN assistant as
    /// its return codes, and the results of the wrapper's calls.
    /// </summary>
    public abstract class VpnStates
    {
        public enum eAPIWrapper_States
        {
            Vpn_ConnectIdle = PluginDefs.ReturnCodes.Vpn_Unknown,
            Vpn_Connected = PluginDefs.ReturnCodes.Vpn_Connect_Success,
            Vpn_ConnectInProgress = PluginDefs.ReturnCodes.Vpn_Start_Connecting,
            Vpn_ConnectFailed = PluginDefs.ReturnCodes.Vpn_ConnectFailed,
            Vpn_ServerCertificateCheck = PluginDefs.ReturnCodes.Vpn_ConnectionRejected,
            Vpn_AuthenticationFailed = PluginDefs.ReturnCodes.Vpn_AuthenticationFailed,
        }

        public enum eAPIWrapper_Error
        {
            EC_SUCCESS = 0,
            EC_CONNECTION_FAILURE = 1,
        }
    }
}
