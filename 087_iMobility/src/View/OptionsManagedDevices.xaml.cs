/*
 * Options page listing managed devices through a DevicesViewModel data context. Double-clicking an
 * item, or pressing Space or Enter on it, selects that device and makes it preferred. A selection
 * change updates the selected device, clears the form message and, for mobile data, refreshes
 * mobile data info. Closing always commits changes, canceled or not.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using iMobility.ViewModel;
using iMobility.Model;
using sydeTix.Constants;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for OptionsManagedDevices.xaml
    /// </summary>
    partial class OptionsManagedDevices : OptionsPage	
    {
        public OptionsManagedDevices()
        {
            this.InitializeComponent();
        }

        protected DevicesViewModel VM
        {
            get { return (DevicesViewModel)this.DataContext; }
        }

        private void LB_Devices_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The sender is the list item itself, so this handler is attached per item and its
            // content must be a Device.
            ListBoxItem lbi = (ListBoxItem)sender;
            Device device = (Device)lbi.Content;
            VM.SelectedDevice = device;
            VM.SetPreferred();
            e.Handled = true;
        }

        private void LB_Devices_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Other keys pass through unhandled, leaving normal list navigation intact.
            if (e.Key == Key.Space || e.Key == Key.Return)
            {
                ListBoxItem lbi = (ListBoxItem)sender;
                Device device = (Device)lbi.Content;
                VM.SelectedDevice = device;
                VM.SetPreferred();
                e.Handled = true;
            }
        }  

        private void LB_Devices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Device selectedDevice = null;

            // Nothing is updated while no DataContext is set.
            if (VM != null)
            {
                if (e.AddedItems.Count > 0)
                {
                    // Only the first added item is used; a pure deselection has no added items and
                    // leaves the selected device null.
                    selectedDevice = (Device) e.AddedItems[0];
                }
                VM.SelectedDevice = selectedDevice;
                VM.FormStatus = EnumFormStatus.CLEAR_MESSAGE;

                if (VM.MediaType == EnumMediaType.MobileData)
                {
                    VM.UpdateMDInfo();
                }
            }
            // Marked handled even when there is no view model.
            e.Handled = true;
        }

        private void DeviceButton_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void OptionsPage_PageClosing(object sender, RoutedEventArgs e)
        {
            // Commits without checking Canceled, unlike the other option pages' closing handlers.
            VM.CommitChanges();
        }

        void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock textBlock = (TextBlock)sender;
            // Measures a sample string in Arial at the block's font size to estimate its line
            // height.
            FormattedText formattedText = new FormattedText("Dummy Text", System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Arial"), textBlock.FontSize, Brushes.Black);

            if (formattedText.Height < 16)
            {
                // For example, a measured height of 12 gives a top margin of (16 - 12) / 2 = 2;
                // heights of 16 or more leave the margin unchanged.
                textBlock.Margin = new Thickness(0, ((16 - formattedText.Height) / 2), 0, 0);
            }
        }
    }
}
