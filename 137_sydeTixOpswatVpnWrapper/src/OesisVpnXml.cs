using GenOpswatAdapter;
using sydeTix.PluginConstants;

namespace sydeTix.OpswatVpnWrapper
{
    /// <summary>
    /// The OESIS methods the wrapper invokes on a VPN client, by the framework's method ids
    /// (GenOpswatAdapter.OESISConstants). The GUI methods belong to the software-product interface
    /// (0), the supported-methods query to the core (-1), the others to the VPN client interface.
    /// </summary>
    public abstract class OesisVpnXml
    {
        public enum MethodType
        {
            GetActiveProfile = OESISConstants.MID_VPNCLIENT_GETACTIVECONNECTIONS,
            Connect = OESISConstants.MID_VPNCLIENT_VPNCONNECT,
            Disconnect = OESISConstants.MID_VPNCLIENT_VPNDISCONNECT,
            GetProfiles = OESISConstants.MID_VPNCLIENT_VPNGETPROFILES,
            SwitchInterfaceGUItoAPI = OESISConstants.MID_VPNCLIENT_INITIALIZEAPIMODE,
            SwitchInterfaceAPItoGUI = OESISConstants.MID_VPNCLIENT_DEINITIALIZEAPIMODE,
            ActivateGUI = OESISConstants.MID_SOFTWAREPRODUCT_OPENPRODUCTGUI,
            CloseGUI = OESISConstants.MID_SOFTWAREPRODUCT_CLOSEAPPLICATION,
            GetProductGUIStartCmd = OESISConstants.MID_SOFTWAREPRODUCT_GETPRODUCTMAINEXE,
            OpSwGetSupportedMethodsXml = OESISConstants.MID_OESIS_CORE_GETCAPABILITYREPORTFORPRODUCT,
        }
    }

    /// <summary>
    /// The connection states the wrapper reports to the VPN assistant, in its return codes.
    /// </summary>
    public abstract class EPEnums
    {
        public enum RTRVPNStatus
        {
            NotConnected = PluginDefs.ReturnCodes.Vpn_ConnectFailed,
            ReasonAuthenticationFailed = PluginDefs.ReturnCodes.Vpn_AuthenticationFailed,
        }
    }
}
