using iMobility.ViewModel;
using iMobility.WPFExtensions;

namespace iMobility.View
{
	///<summary>
	///Manages usage meter configuration options.
	///</summary>
    internal partial class OptionsUsageMeter
    {
        public OptionsUsageMeter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Valid only once DataContext holds a UsageMeterVM; any other context makes the cast
        /// throw.
        /// </summary>
        public UsageMeterVM VM
        {
        	get { return (UsageMeterVM) DataContext; }
        }
    }
}
