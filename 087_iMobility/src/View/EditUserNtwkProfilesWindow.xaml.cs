using iMobility.ViewModel;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Window that edits one network setting profile.
    /// </summary>
    internal partial class EditUserNtwkProfilesWindow : GlassWindow
    {
        internal EditUserNtwkProfilesWindow(UserNtwkProfilesViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
