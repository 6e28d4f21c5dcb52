/*
 * Options page bound to an MBNetworksVM that gives the profile list the view model's select and
 * modify commands as resources. On closing, it commits changes unless cancelled, then detaches the
 * view model.
 */
using iMobility.ViewModel;
using System.Windows;

namespace iMobility.View
{
    internal partial class OptionsMBInformation
    {
        internal OptionsMBInformation(MBNetworksVM vm)
        {
            this.DataContext = vm;
            PageClosing += this.OptionsPage_PageClosing;
            this.InitializeComponent();
            // Set after InitializeComponent, because ProfileListBox exists only once the markup is
            // loaded.
            this.ProfileListBox.Resources["SelectItemCommand"] = vm.SelectProfileCommand;
            this.ProfileListBox.Resources["ModifyItemCommand"] = vm.ModifyProfileCommand;
        }

        internal MBNetworksVM VM 
        {
            get { return (MBNetworksVM) this.DataContext; }
        }

        void OptionsPage_PageClosing(object sender, RoutedEventArgs e)
        {
            if (!this.Canceled)
            {
                this.VM.CommitChanges();
            }
            this.DataContext = null;
        }
    }
}
