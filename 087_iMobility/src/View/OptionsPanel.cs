/*
 * Code-behind for a panel of list boxes that choose which options page to show. Each list box's
 * template holds a frame named PART_PageFrame. When a list box loads or its selection changes,
 * NavigatePage builds the page named by the selected item's EnumOptionsPage tag, tells the old
 * page it is closing and navigates the frame. The accounts list box is synced with the view
 * model's account names on Loaded and on every AccountsChanged until Unloaded. Hiding a list box
 * parks its selection in its Tag, and showing it again restores that selection.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using sydeTix.Logger;
using iMobility.ViewModel;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.Presentation.Utils;
using iMobility.WPFExtensions;
using iMobility.Resources;
using System.Windows.Input;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for OptionsPanel.xaml
    /// </summary>
    internal partial class OptionsPanel : UserControl
    {
        public const String DialPluginName = "LegacyDialer";
    
        static readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// Helper for the most recently built account page; each new account page replaces it, and
        /// the field keeps it referenced until then.
        /// </summary>
        private AccountHelper _accountHelper;

        public OptionsPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Requires an OptionsPanelVM as DataContext; the Loaded and Unloaded handlers and the
        /// account lookups all cast through here.
        /// </summary>
        private OptionsPanelVM VM
        {
            get { return (OptionsPanelVM)this.DataContext; }
        }

        /// <summary>
        /// The window hosting this panel, or null when the panel is not inside one; it is handed to
        /// page view models that need an owner.
        /// </summary>
        private Window ParentWindow
        {
            get { return Window.GetWindow(this); }
        }

        /// <summary>
        /// Subscribes before the first reload, so account changes that arrive later also refresh
        /// the list.
        /// </summary>
        private void OptionsPanel_Loaded(object sender, RoutedEventArgs e)
        {
            VM.AccountsChanged += Accounts_Changed;
            ReloadAccountsListBox();
        }

        private void OptionsPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pairs with Loaded, so the view model stops refreshing a panel that has left the
            // visual tree.
            VM.AccountsChanged -= Accounts_Changed;
        }

        private void Accounts_Changed(object sender, EventArgs e)
        {
            this.ReloadAccountsListBox();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event, so selections inside controls of the hosted page
            // bubble up here too; only the list box's own change navigates. A cleared selection
            // passes a null item and shows the blank page.
            if (sender == e.OriginalSource)
            {
                var lbx = (ListBox)sender;
                NavigatePage(lbx, (ListBoxItem)lbx.SelectedItem);
            }
        }

        /// <summary>
        /// Shows the page for whatever is selected when the list box loads, or the blank page when
        /// nothing is selected.
        /// </summary>
        private void ListBox_Loaded(object sender, RoutedEventArgs e)
        {
            var lbx = (ListBox)sender;
            NavigatePage(lbx, (ListBoxItem)lbx.SelectedItem);
        }

        /// <summary>
        /// Hiding a list box stores its selected index in Tag and clears the selection; showing it
        /// again restores that index, or 0 the first time. Example: item 2 is selected and the list
        /// is hidden, so Tag becomes 2 and SelectedIndex becomes -1; shown again, SelectedIndex is
        /// 2. An empty list is left alone.
        /// </summary>
        private void ListBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var lbx = (ListBox)sender;
            var isVisible = (bool)e.NewValue;
            if (lbx.Items.Count > 0)
            {
                if (isVisible)
                    lbx.SelectedIndex = lbx.Tag == null ? 0 : (int)lbx.Tag;
                else
                {
                    if (lbx.SelectedIndex >= 0)
                    {
                        lbx.Tag = lbx.SelectedIndex;
                        lbx.SelectedIndex = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Takes over Tab and Shift+Tab on the radio button inside each list item. The button must
        /// be templated by a ListBoxItem that sits directly in the list box's Items. Other keys and
        /// other modifier combinations keep their default behaviour.
        /// </summary>
        private void RadioButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var radioButton = (RadioButton)sender;
            var listBoxItem = (ListBoxItem)radioButton.TemplatedParent;
            var listBox = (ListBox)listBoxItem.Parent;
            var index = listBox.Items.IndexOf(listBoxItem);

            if (e.Key == Key.Tab)
            {
                switch (Keyboard.Modifiers)
                {
                    case ModifierKeys.None:
                        {
                            e.Handled = true;
                            FocusNavigationDirection direction = FocusNavigationDirection.Down;

                            // Looks for any visible item after this one, not just the next one.
                            // Example: focus is on item 1 of four, item 2 is collapsed and item 3
                            // is visible, so focus moves Right; on the last item it moves Down.
                            for (var i = (index + 1); i < listBox.Items.Count; i++)
                            {
                                var item = (ListBoxItem)listBox.Items[i];
                                if (item.Visibility == Visibility.Visible)
                                {
                                    direction = FocusNavigationDirection.Right;
                                    break;
                                }
                            }

                            radioButton.MoveFocus(new TraversalRequest(direction));
                        }
                        break;

                    case ModifierKeys.Shift:
                        {
                            e.Handled = true;
                            FocusNavigationDirection direction = FocusNavigationDirection.Previous;

                            // The same check backwards: a visible item before this one moves focus
                            // Left, otherwise focus goes to the previous element.
                            for (var i = 0; i < index; i++)
                            {
                                var item = (ListBoxItem)listBox.Items[i];
                                if (item.Visibility == Visibility.Visible)
                                {
                                    direction = FocusNavigationDirection.Left;
                                    break;
                                }
                            }

                            radioButton.MoveFocus(new TraversalRequest(direction));
                        }
                        break;
                }
            }
        }

        #region Private and Abstract methods

        /// <summary>
        /// Syncs the accounts list with the view model's current names in place rather than
        /// clearing it, so existing items keep their identity and the selected one can be
        /// reselected. A null name list leaves the list box untouched, and any exception is logged
        /// with the list left as far as it got.
        /// </summary>
        private void ReloadAccountsListBox()
        {
            try
            {
                var listBox = this.lbxAccounts;

                // Get up-to-date account list
                var accountDisplayNames = VM.GetUniqueAccountDisplayNames();

                // Get currently selected item, since this may get removed
                var selectedItem = (ListBoxItem)listBox.SelectedItem;

                if (accountDisplayNames != null)
                {
                    // Clean up the displayed account list...
                    // First remove all items that no longer exist
                    for (var i = listBox.Items.Count - 1; i >= 0; i--)
                    {
                        var lbItem = (ListBoxItem)listBox.Items[i];
                        var existingDisplayName = accountDisplayNames.Find(accountName => string.Equals((string)lbItem.Content, accountName));

                        if (existingDisplayName == null)
                        {
                            listBox.Items.RemoveAt(i);
                            // A removed selection is forgotten, so the reselect below falls back
                            // to the first item.
                            if (selectedItem == lbItem)
                                selectedItem = null;
                        }
                    }

                    // Now add all new items
                    foreach (var displayName in accountDisplayNames)
                    {
                        // New names are appended after the kept items, which keep their old order.
                        // Example: with A, B, C shown and names B, D, items A and C are removed
                        // and D is added, giving B, D.
                        var exists = false;

                        // Search for existing item
                        for (var i = 0; i < listBox.Items.Count; i++)
                        {
                            var lbExisting = (ListBoxItem)listBox.Items[i];
                            if (string.Equals((string)lbExisting.Content, displayName))
                            {
                                exists = true;
                                break;
                            }
                        }

                        // If it's not there, add here at the end...
                        if (!exists)
                        {
                            // The Accounts_Account tag makes NavigatePage open an account page,
                            // and Content is the display name it later looks up.
                            var newLBItem = new ListBoxItem
                            {
                                Uid = string.Format("LBI_OP_Accounts_{0}", FormatHelper.ConvertToName(displayName)),
                                Content = displayName,
                                Tag = EnumOptionsPage.Accounts_Account
                            };
                            listBox.Items.Add(newLBItem);
                        }
                    }

                    // A hidden list box keeps its selection cleared (see IsVisibleChanged), so
                    // selection is restored only while it is visible. A kept item is reselected
                    // even if its position changed.
                    if (listBox.IsVisible)
                    {
                        // Re-select item, if possible (may have changed position), else select first item
                        if (selectedItem != null)
                            listBox.SelectedItem = selectedItem;
                        else
                            listBox.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Needs PART_PageFrame in the list box's template; without it nothing happens. A null item
        /// maps to the blank page, and any other item must carry an EnumOptionsPage in its Tag or
        /// the cast throws. Most cases build a fresh page and view model on each navigation, while
        /// the usage meter shares UsageMeterVM.Instance and the broadband networks page gets its
        /// view model from the panel's view model.
        /// </summary>
        private void NavigatePage(ListBox listBox, ListBoxItem lbItem)
        {
            var pageFrame = (Frame)listBox.Template.FindName("PART_PageFrame", listBox);
            if (pageFrame != null)
            {
                var page = (Page)null;
                var pageType = lbItem == null ? EnumOptionsPage.Blank : (EnumOptionsPage)lbItem.Tag;

                _log.Info("Navigating to options page: '{0}'", pageType);

                switch (pageType)
                {
                    case EnumOptionsPage.Blank:
                        page = GetBlankPage(listBox);
                        break;

                    /* Account options */
                    case EnumOptionsPage.Accounts_Account:
                        // The item's text is the unique display name used to find the account.
                        page = GetAccountPage((String)lbItem.Content);
                        break;

                    /* Preferences */
                    case EnumOptionsPage.Preferences_Display:
                        page = new OptionsGeneralSettings
                        {
                            DataContext = new GeneralSettingsPageVM()
                        };
                        break;
                    case EnumOptionsPage.Preferences_AutoConnect:
                        page = new OptionsAutoConnectSettings
                        {
                            DataContext = new AutoConnectSettingsPageVM()
                        };
                        break;
                    case EnumOptionsPage.Preferences_Token:
                        page = new OptionsTokenAuthentication
                        {
                            DataContext = new TokenAuthenticationVM(initPasscode: false)
                        };
                        break;

                    case EnumOptionsPage.Preferences_VPN:
                        page = new OptionsVPNGatewaySettings
                        {
                            DataContext = new VPNGatewayViewModel()
                            {
                                ParentWindow = this.ParentWindow
                            }
                        };
                        break;
                    case EnumOptionsPage.Preferences_QuickLaunch:
                        // These pages take their view model through the constructor instead of
                        // DataContext, with the owner window set first.
                        page = new OptionsQuickLaunchApps(new QuickLaunchAppsViewModel() { ParentWindow = this.ParentWindow });
                        break;

                    case EnumOptionsPage.Preferences_NetworkProfiles:
                        page = new OptionsUserNtwksProfiles(new UserNtwkProfilesViewModel() { ParentWindow = this.ParentWindow });
                        break;
                    /* Usage */
                    case EnumOptionsPage.Usage_Stats:
                        page = new OptionsUsageStats
                        {
                            DataContext = new UsageStatsViewModel()
                        };
                        break;
                    case EnumOptionsPage.Usage_ConnectionHistory:
                        page = new OptionsConnectionHistory
                        {
                            DataContext = new ConnectionHistoryPageVM()
                        };
                        break;
                    case EnumOptionsPage.Usage_Limits:
                        page = new OptionsUsageLimits
                        {
                            DataContext = new UsageLimitsVM()
                        };
                        break;
                    case EnumOptionsPage.Usage_Meter:
                        page = new OptionsUsageMeter
                        {
                            DataContext = UsageMeterVM.Instance
                        };
                        break;

                    /* Mobile broadband */
                    case EnumOptionsPage.MB_Devices:
                        // The same device page serves several media types; the EnumMediaType given
                        // to DevicesViewModel is the only difference between the mobile, WiFi,
                        // Ethernet and DSL cases, while dial devices use DialDevicesPageVM.
                        page = new OptionsManagedDevices
                        {
                            DataContext = new DevicesViewModel(EnumMediaType.MobileData) { ParentWindow = this.ParentWindow }
                        };
                        break;
                    case EnumOptionsPage.MB_SIM:
                        page = new OptionsSIMSettings
                        {
                            DataContext = new DevicesViewModel(EnumMediaType.MobileData) { ParentWindow = this.ParentWindow }
                        };
                        break;
                    case EnumOptionsPage.MB_Networks:
                        page = new OptionsMBInformation(VM.GetMBNetworksVM(this.ParentWindow));
                        break;

                    /* WiFi */
                    case EnumOptionsPage.Wifi_Devices:
                        page = new OptionsManagedDevices
                        {
                            DataContext = new DevicesViewModel(EnumMediaType.WiFi) { ParentWindow = this.ParentWindow }
                        };
                        break;
                    case EnumOptionsPage.Wifi_PersonalNetworks:
                        page = new OptionsPersonalNetworks(new PersonalNetworksVM() { ParentWindow = this.ParentWindow });
                        break;
                    case EnumOptionsPage.Wifi_CampusNetworks:
                        page = new OptionsCampusNetworks(new CampusNetworksVM() { ParentWindow = this.ParentWindow });
                        break;

                    /* Ethernet */
                    case EnumOptionsPage.Ethernet_Devices:
                        page = new OptionsManagedDevices
                        {
                            DataContext = new DevicesViewModel(EnumMediaType.Ethernet) { ParentWindow = this.ParentWindow }
                        };
                        break;
                    /* Dial */
                    case EnumOptionsPage.Dial_Devices:
                        page = new OptionsManagedDevices
                        {
                            DataContext = new DialDevicesPageVM()
                        };
                        break;
                    case EnumOptionsPage.Dial_Settings:
                        page = new OptionsDialProperties(new DialPropertiesPageVM());
                        break;

                    /* DSL */
                    case EnumOptionsPage.DSL_Devices:
                        page = new OptionsManagedDevices
                        {
                            DataContext = new DevicesViewModel(EnumMediaType.DSL) { ParentWindow = this.ParentWindow }
                        };
                        break;

                    case EnumOptionsPage.DSL_Settings:
                        page = new OptionsDSLNetworks(new DSLNetworksVM());
                        break;

                    default:
                        // An unknown page kind is passed to Logic.Fail with its value, and then an
                        // empty blank page is shown.
                        Logic.Fail("ListBox_SelectionChanged: Unhandled EnumOptionsPage={0}", pageType);
                        page = new BlankOptionsPage();
                        break;
                }

                // Only pages derived from OptionsPage are told they are closing, and this happens
                // before the frame replaces them.
                var oldPage = pageFrame.Content as OptionsPage;
                if (oldPage != null)
                    oldPage.FirePageClosing();

                pageFrame.Navigate(page);
            }
        }

        /// <summary>
        /// An empty selection in the accounts list shows the StringTable text for
        /// String_RetrievingAccounts; every other list gets a blank page without text.
        /// </summary>
        private Page GetBlankPage(ListBox listBox)
        {
            Page result;

            // Is this for the Account page?
            if (listBox == this.lbxAccounts)
            {
                _log.Info("Getting 'Retrieving accounts...' page");

                result = new BlankOptionsPage(
                    StringTable.Get(SRID.String_RetrievingAccounts, "Retrieving accounts..."));
            }
            else
            {
                _log.Info("Getting Blank page");

                result = new BlankOptionsPage();
            }

            return result;
        }

        /// <summary>
        /// Looks the account up by its unique display name. When found, it builds an
        /// OptionsMyAccount page and an AccountHelper tied to that page and the account's Name;
        /// otherwise it shows a message page with the missing-accounts text.
        /// </summary>
        private Page GetAccountPage(String uniqueDisplayName)
        {
            Page result;

            var account = VM.GetAccountFromUniqueDisplayName(uniqueDisplayName);

            if (account != null)
            {
                _log.Info("Getting Account options for account: '{0}'", uniqueDisplayName);

                result = new OptionsMyAccount();

                _accountHelper = new AccountHelper((OptionsMyAccount)result, account.Name);
            }
            else
            {
                _log.Info("Could not find account for: '{0}'", uniqueDisplayName);

                result = new BlankOptionsPage(StringTable.Get(SRID.String_MissingAccountsFile, @"No accounts configured. Please contact your administrator for assistance."));
            }

            return result;
        }

        #endregion
    }
}
