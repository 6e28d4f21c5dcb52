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

        /// <summary>
        /// The meters are fed from the SDK only while the page is shown.
        /// </summary>
        private void OptionsPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            VM.Subscribe();
        }

        private void OptionsPage_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            VM.Unsubscribe();
        }
    }
}
