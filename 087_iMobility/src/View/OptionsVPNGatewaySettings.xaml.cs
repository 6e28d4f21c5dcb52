using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Options page of the VPN: the gateway to use and the VPN configuration (VPNGatewayViewModel).
    /// </summary>
    internal partial class OptionsVPNGatewaySettings : OptionsPage
    {
        public OptionsVPNGatewaySettings()
        {
            InitializeComponent();
        }
    }
}
