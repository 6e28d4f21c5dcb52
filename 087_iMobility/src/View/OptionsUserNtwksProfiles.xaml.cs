using iMobility.ViewModel;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Options page of the network setting profiles (proxy, printer per network).
    /// </summary>
    internal partial class OptionsUserNtwksProfiles : OptionsPage
    {
        internal OptionsUserNtwksProfiles(UserNtwkProfilesViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}
