/*
 * Options page for DSL network settings, bound to the given view model. It commits the view
 * model's changes on closing unless the page was canceled, and it puts focus in the service name
 * box once loaded.
 */
using System.Windows;
using iMobility.ViewModel;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for OptionsDSLNetworks.xaml
    /// </summary>
    partial class OptionsDSLNetworks : OptionsPage
    {
        internal OptionsDSLNetworks(DSLNetworksVM vm)
        {
            this.DataContext = vm;
            this.InitializeComponent();
        }

        /// <summary>
        /// Cast on each access, so it reflects whatever DataContext is current.
        /// </summary>
        DSLNetworksVM VM
        {
            get { return (DSLNetworksVM)this.DataContext; }
        }

        void OptionsPage_PageClosing(object sender, RoutedEventArgs e)
        {
            if (!this.Canceled)
            {
                this.VM.CommitChanges();
            }
        }

        void OptionsPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtServiceName.Focus();
        }
    }
}
