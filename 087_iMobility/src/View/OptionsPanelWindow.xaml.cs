/*
 * Builds the options window around the single OptionsPanelVM instance, which is initialised with
 * the window and set as DataContext of both the window and optionsPanel. A Ctrl+Shift+U binding to
 * MBUnlockMEPCommand is active only while the expMB expander is open. ExpandOption opens one
 * expander chosen by enum value and can select the list item whose Tag matches a page.
 * AddDebugOnlyInputBindings maps two Ctrl key chords to EnableSkinSelectionCommand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using iMobility.ViewModel;
using sydeTix.Logger;

namespace iMobility.View
{
    internal partial class OptionsPanelWindow
    {
        /// <summary>
        /// Created once and kept, so the Collapsed handler removes the same instance that the
        /// Expanded handler added.
        /// </summary>
        readonly KeyBinding _mbUnblockKeyBinding;

        public OptionsPanelWindow()
        {
            InitializeComponent();

            var vm = OptionsPanelVM.Instance;

            vm.Init(this);
            DataContext = vm;
            optionsPanel.DataContext = vm;

            _mbUnblockKeyBinding = new KeyBinding(
                vm.MBUnlockMEPCommand, Key.U, ModifierKeys.Shift | ModifierKeys.Control);

            optionsPanel.expMB.Expanded += (sender, e) => InputBindings.Add(_mbUnblockKeyBinding);
            optionsPanel.expMB.Collapsed += (sender, e) => InputBindings.Remove(_mbUnblockKeyBinding);
        }


        /// <summary>
        /// Default maps to Preferences. An unhandled value goes to Logic.Fail, and if that returns,
        /// expander stays null and nothing is expanded.
        /// </summary>
        public void ExpandOption(EnumOptionsExpander optionsExpander, EnumOptionsPage optionsPage = EnumOptionsPage.Blank)
        {
            Expander expander = null;
            switch (optionsExpander)
            {
                case EnumOptionsExpander.Default:
                case EnumOptionsExpander.Preferences: expander = optionsPanel.expPreferences; break;
                case EnumOptionsExpander.Accounts: expander = optionsPanel.expAccounts; break;
                case EnumOptionsExpander.Usage: expander = optionsPanel.expUsage; break;
                case EnumOptionsExpander.MB: expander = optionsPanel.expMB; break;
                case EnumOptionsExpander.Wifi: expander = optionsPanel.expWifi; break;
                case EnumOptionsExpander.Ethernet: expander = optionsPanel.expEthernet; break;
                case EnumOptionsExpander.Dial: expander = optionsPanel.expDial; break;
                case EnumOptionsExpander.DSL: expander = optionsPanel.expDSL; break;
                default: Logic.Fail("Unhandled EnumOptionsExpander: {0}", optionsExpander); break;
            }

            if (expander != null)
            {
                expander.IsExpanded = true;

                // Blank means expand only. Otherwise the expander's Content must be a ListBox of
                // ListBoxItems tagged with EnumOptionsPage values, or the casts throw.
                if (optionsPage != EnumOptionsPage.Blank)
                {
                    var listBox = (System.Windows.Controls.ListBox)expander.Content;

                    // Linear search for the first matching Tag: a match at index 2 selects that
                    // item and stores 2 in listBox.Tag; with no match the selection stays as it
                    // was.
                    for (int i = 0; i < listBox.Items.Count; ++i)
                    {
                        var listBoxItem = (System.Windows.Controls.ListBoxItem)listBox.Items[i];
                        if (optionsPage == (EnumOptionsPage)listBoxItem.Tag)
                        {
                            listBox.SelectedItem = listBoxItem;
                            listBox.Tag = i;
                            break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Because of the Conditional attribute, the compiler drops calls to this method unless
        /// DEBUG is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        void AddDebugOnlyInputBindings()
        {
            var vm = OptionsPanelVM.Instance;
            // Ctrl+Shift+S and Ctrl+Alt+S both run the same command.
            InputBindings.Add(new KeyBinding(vm.EnableSkinSelectionCommand, Key.S, ModifierKeys.Control | ModifierKeys.Shift));
            InputBindings.Add(new KeyBinding(vm.EnableSkinSelectionCommand, Key.S, ModifierKeys.Control | ModifierKeys.Alt));
        }
    } // end of class OptionsPanelWindow
} // end of namespace iMobility.View
