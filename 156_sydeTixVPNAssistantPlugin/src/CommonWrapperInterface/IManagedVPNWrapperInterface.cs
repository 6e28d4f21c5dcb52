using System.Collections.Generic;
using System.Text;

namespace sydeTix.CommonWrapperInterface
{
    /// <summary>
    /// What the VPN assistant calls on the wrapper of the configured VPN client. Each wrapper is a
    /// singleton that maps its client's states, prompts and errors to these calls: the uint
    /// results are 0 on success, and GetConnectionStatus answers in the assistant's
    /// PluginDefs.ReturnCodes (Vpn_Unknown, Vpn_Connect_Success, Vpn_Start_Connecting,
    /// Vpn_ConnectFailed...).
    /// </summary>
    public interface IManagedVPNWrapperInterface
    {
        /// <summary>
        /// Keeps the dictionary (VpnClientConfiguration, VPNClientName...) and adds the values it
        /// parses from the client configuration XML.
        /// </summary>
        bool ParseInitialParameters(Dictionary<string, string> InitParams);

        uint OnDLLInitialize();

        uint OnDLLExit();

        /// <summary>
        /// Starts a connection; UserName, UserPassword, UserDomain, CurrentPasscode, NextPasscode
        /// and SelectedDestination are read from connParams.
        /// </summary>
        uint ConnectVPN(Dictionary<string, string> connParams);

        uint DisconnectVPN();

        /// <summary>
        /// 0 while the tunnel is up.
        /// </summary>
        uint GetVPNTunnelStatus();

        uint GetConnectionStatus();

        /// <summary>
        /// Appends the client's gateways to szBuffer, one a line.
        /// </summary>
        uint GetVPNGatewayList(StringBuilder szBuffer, uint nBuffer, ref uint nBytesWritten);

        uint PreVPNFunction();

        uint PostVPNFunction();
    }
}
