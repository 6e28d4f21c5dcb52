/*
 * Smart card PIN prompt window that is brought to the foreground when created and focuses the PIN
 * field once loaded. Any combo box that loads with this handler gets a default selection.
 */
using System.Windows;
using System.Windows.Controls;
using iMobility.Util;
using iMobility.ViewModel;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for SmartCardPinPrompt.xaml
    /// </summary>
    internal partial class SmartCardPinPromptView : GlassWindow
    {
        public SmartCardPinPromptView()
        {
            this.Loaded += (sender, e) =>
            {
                tpSmartCardPin.Focus();
            };

            InitializeComponent();
            UIHelpers.SetForegroundWindow(this);
        }

        private SmartCardPinPromptVM VM
        {
            get { return (SmartCardPinPromptVM)this.DataContext; }
        }

        private void OnComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            var comboBox = (ComboBox)sender;

            // An index of -1 means nothing is selected; only then is the first item picked, and an
            // empty list is left unselected.
            if (comboBox.SelectedIndex == -1 && comboBox.Items.Count > 0)
            {
                comboBox.SelectedIndex = 0;
            }
        }
    }
}
