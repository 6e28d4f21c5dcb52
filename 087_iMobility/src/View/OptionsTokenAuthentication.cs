/*
 * Options page for token authentication that commits its view model's changes when the page
 * closes.
 */
using System.Windows;
using iMobility.ViewModel;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for OptionsTokenAuthentication.xaml
    /// </summary>
    internal partial class OptionsTokenAuthentication : OptionsPage
    {
        public OptionsTokenAuthentication()
        {
            InitializeComponent();
        }

        private TokenAuthenticationVM VM
        {
            get { return (TokenAuthenticationVM) this.DataContext; }
        }

        /// <summary>
        /// The handler detaches itself before committing, so one subscription leads to at most one
        /// CommitChanges call.
        /// </summary>
        private void OptionsPage_PageClosing(object sender, RoutedEventArgs e)
        {
            PageClosing -= OptionsPage_PageClosing;
            VM.CommitChanges();
        }
    }
}
