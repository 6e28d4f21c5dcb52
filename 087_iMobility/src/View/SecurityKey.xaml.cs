/*
 * Code-behind for the network key window: it focuses the key box once the window is loaded, passes
 * itself to UIHelpers.SetForegroundWindow, and gives any combo box with items but no selection its
 * first item.
 */
using System.Windows;
using System.Windows.Controls;
using iMobility.Util;
using iMobility.ViewModel;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for SecurityKey.xaml
    /// </summary>
    internal partial class SecurityKey : GlassWindow
    {
        public SecurityKey()
        {
            // The focus call waits for Loaded because the key box cannot take keyboard focus
            // before the window is shown.
            Loaded += (sender, e) =>
            {
                nkbNetworkKey.Focus();
            };
            this.InitializeComponent();
            UIHelpers.SetForegroundWindow(this);
        }

        WiFiSecurityKeyViewModel VM { get { return (WiFiSecurityKeyViewModel) this.DataContext; } }

        void OnComboBoxLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ComboBox combobox = (ComboBox)sender;
            if ((combobox.SelectedIndex == -1) && (combobox.Items.Count > 0))
            {
                combobox.SelectedIndex = 0;
            }
        }
    }
}
