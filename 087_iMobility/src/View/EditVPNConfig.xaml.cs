using System.Windows;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Window that edits the custom VPN configuration (VPNConfigVM); OK ends it with true.
    /// </summary>
    internal partial class EditVPNConfig : GlassWindow
    {
        public EditVPNConfig()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
