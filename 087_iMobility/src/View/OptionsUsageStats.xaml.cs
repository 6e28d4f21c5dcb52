using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Options page of the data usage statistics per device (UsageStatsViewModel).
    /// </summary>
    internal partial class OptionsUsageStats : OptionsPage
    {
        public OptionsUsageStats()
        {
            InitializeComponent();
        }
    }
}
