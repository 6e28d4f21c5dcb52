/*
 * Code-behind for a glass-styled window that edits a campus network. It puts focus in the SSID box
 * once the window initializes and makes combo boxes show their first item when nothing is
 * selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using iMobility.WPFExtensions;
using iMobility.ViewModel;

namespace iMobility.View
{
	/// <summary>
	/// Interaction logic for EditCampusNetworkWindow.xaml
	/// </summary>
	internal partial class EditCampusNetworkWindow : GlassWindow
    {
        public EditCampusNetworkWindow()
        {
            // Subscribed before InitializeComponent, because loading the XAML raises Initialized.
            this.Initialized += new EventHandler(GlassWindow_Initialized);
            this.InitializeComponent();
        }

        CampusNetworkVM VM
        {
            // Casting throws if DataContext holds another type, and gives null when DataContext is
            // null.
            get { return (CampusNetworkVM)this.DataContext; }
        }

        void GlassWindow_Initialized(object sender, EventArgs e)
        {
            if (txtSSID != null)
            {
                txtSSID.Focus();
            }
        }

        private void OnComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            // Force the ComboBox control to show the first item in the list
            ComboBox cbo = (ComboBox)sender;
            // SelectedIndex -1 means no selection. An empty list is left at -1.
            if (cbo.SelectedIndex == -1 && cbo.Items.Count > 0)
                cbo.SelectedIndex = 0;
        }
	}
}
