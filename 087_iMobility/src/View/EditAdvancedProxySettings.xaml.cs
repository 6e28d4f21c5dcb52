using iMobility.ViewModel;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Window that edits the advanced proxy settings of a network setting profile.
    /// </summary>
    internal partial class EditAdvancedProxySettings : GlassWindow
    {
        internal EditAdvancedProxySettings(UserNtwkProfilesViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
