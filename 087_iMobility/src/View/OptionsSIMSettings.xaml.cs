using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Options page of the mobile broadband SIM: unlock, PIN on or off, change PIN, unblock
    /// (DevicesViewModel).
    /// </summary>
    internal partial class OptionsSIMSettings : OptionsPage
    {
        public OptionsSIMSettings()
        {
            InitializeComponent();
        }
    }
}
