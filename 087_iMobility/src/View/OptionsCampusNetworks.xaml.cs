/*
 * Options page for campus network profiles and connection methods. It binds to the given view
 * model and places that model's commands in the resources of the profile list and the connection
 * method list under item command keys. When the page closes without being canceled, it commits the
 * view model's changes.
 */
using System.Windows;
using iMobility.ViewModel;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    partial class OptionsCampusNetworks : OptionsPage
    {
        internal OptionsCampusNetworks(CampusNetworksVM vm)
        {
            // Any exception during setup is swallowed, so a failure partway leaves the page with
            // only the steps done before it, possibly lacking the item commands.
            try
            {
                this.DataContext = vm;
                this.PageClosing += new RoutedEventHandler(this.OptionsPage_PageClosing);
                this.InitializeComponent();
                // This runs after InitializeComponent because the named lists exist only once it
                // has run.
                this.ProfileListBox.Resources["ModifyItemCommand"] = vm.ModifyProfileCommand;
                this.ProfileListBox.Resources["ConvertItemCommand"] = vm.ConvertProfileCommand;
                this.ProfileListBox.Resources["DeleteItemCommand"] = vm.DeleteProfileCommand;
                this.ConnectionMethods.Resources["ModifyItemCommand"] = vm.ModifyConnectionMethodCommand;
                this.ConnectionMethods.Resources["DeleteItemCommand"] = vm.DeleteConnectionMethodCommand;
            }
            catch { }
        }

        private CampusNetworksVM VM
        {
            get { return (CampusNetworksVM)this.DataContext; }
        }

        /// <summary>
        /// Raises the template element named "Header" above its siblings so it draws over the rest
        /// of the group box; templates without that element are left alone.
        /// </summary>
        private void GroupBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.GroupBox gb = (System.Windows.Controls.GroupBox)sender;
            System.Windows.Controls.ControlTemplate t = gb.Template;
            System.Windows.UIElement header = t.FindName("Header", gb) as System.Windows.UIElement;
            if (null != header)
            {
                System.Windows.Controls.Panel.SetZIndex(header, 1);
            }
        }

        void OptionsPage_PageClosing(object sender, RoutedEventArgs e)
        {
            // The null check keeps closing from throwing when no view model was set.
            if (!this.Canceled && null != this.VM)
            {
                this.VM.CommitChanges();
            }
        }
    }
}
