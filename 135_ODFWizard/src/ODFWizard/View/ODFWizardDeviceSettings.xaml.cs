/*
 * Drives the device-settings step of the wizard. The user moves flag names between an available
 * list and a selected list, types digits-only values, picks target operating systems and an
 * optional RAT mode family, then goes on to the save-files page. The view model is static, so
 * every instance of the page shares one set of entered settings, and it is reset only when the
 * chosen device type or port changes. Next checks the RAT family, then the OS choice, then the XML
 * validation before navigating, and each later page's Return is forwarded through
 * wizardPage_Return.
 */
namespace ODFWizard.View
{
    #region Using Directives
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Navigation;
    using ODFWizard.ViewModel;

    #endregion

    /// <summary>
    /// Interaction logic for ODFWizardDeviceSettings.xaml
    /// </summary>
    public partial class ODFWizardDeviceSettings : PageFunction<WizardResult>
    {
        #region Class Members
        /// <summary>
        /// To Make a single instance of class
        /// </summary>
        static ODFWizardDeviceSettingsVM _deviceSettingsVM;

        /// <summary>
        /// Built anew on each successful Next and handed to the save-files page it navigates to.
        /// </summary>
        ODFWizardSaveFilesVM _saveFileVM;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ODFWizardDeviceSettings()
        {
            InitializeComponent();
            // The static view model outlives each page instance, so it is created only for the
            // first settings page built in the process.
            if (_deviceSettingsVM == null)
            {
                _deviceSettingsVM = new ODFWizardDeviceSettingsVM();
            }
            // Entered settings are kept when the page is rebuilt for the same device; a different
            // device type or port description means they belong to another device, so the view
            // model records the new pair and is reset. Example: going back and choosing the same
            // modem keeps its flags, while choosing a second modem clears them.
            if ((_deviceSettingsVM.SelectedDeviceType != SelectedDeviceInfo.Instance.DeviceType.ToString()) || (_deviceSettingsVM.SelectedPort != SelectedDeviceInfo.Instance.modemport.deviceDesc))
            {
                _deviceSettingsVM.SelectedDeviceType = SelectedDeviceInfo.Instance.DeviceType.ToString();
                _deviceSettingsVM.SelectedPort = SelectedDeviceInfo.Instance.modemport.deviceDesc;
                _deviceSettingsVM.ResetAll();
            }
            DataContext = _deviceSettingsVM;
            // Tells the previous page that this page now sits ahead in the journal, so its Next
            // calls GoForward instead of building a new page; Back clears the flag again.
            ODFWizardHelper.Instance.DeviceSettingPage = true;
        }
        #endregion

        #region ODFWizardDeviceSettings Events

        /// <summary>
        /// Method to handle event when Add Flag button on ODFWizardDeviceSettings is clicked.
        /// </summary>
        private void AddFlags(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless an item is selected in the available list.
            if (FlagAvailable.SelectedItem != null)
            {
                string strFlagsSelected = FlagAvailable.SelectedValue.ToString();
                // The index is read before ItemsSource is cleared, and is then used to remove the
                // same entry from AvailableFlags, which relies on the list box showing
                // AvailableFlags in the collection's own order.
                int intFlagsSelected = FlagAvailable.SelectedIndex;
                _deviceSettingsVM.SelectedFlags.Add(strFlagsSelected);
                // Setting ItemsSource to null and back makes the list box re-read the collection,
                // so the added flag is shown.
                FlagSelected.ItemsSource = null;
                FlagSelected.ItemsSource = _deviceSettingsVM.SelectedFlags;
                if (_deviceSettingsVM.AvailableFlags != null)
                    _deviceSettingsVM.AvailableFlags.RemoveAt(intFlagsSelected);
                FlagAvailable.ItemsSource = null;
                FlagAvailable.ItemsSource = _deviceSettingsVM.AvailableFlags;
            }
        }

        /// <summary>
        /// Method to handle event when Delete Flag button on ODFWizardDeviceSettings is clicked.
        /// </summary>
        private void DeleteFlags(object sender, RoutedEventArgs e)
        {
            // Mirror of AddFlags: moves the chosen flag from the selected list back to the end of
            // the available list, using the selected index to remove it.
            if (FlagSelected.SelectedItem != null)
            {
                string strFlagsSelected = FlagSelected.SelectedValue.ToString();
                int intFlagsSelected = FlagSelected.SelectedIndex;
                _deviceSettingsVM.AvailableFlags.Add(strFlagsSelected);
                FlagAvailable.ItemsSource = null;
                FlagAvailable.ItemsSource = _deviceSettingsVM.AvailableFlags;
                if (_deviceSettingsVM.SelectedFlags != null)
                    _deviceSettingsVM.SelectedFlags.RemoveAt(intFlagsSelected);
                FlagSelected.ItemsSource = null;
                FlagSelected.ItemsSource = _deviceSettingsVM.SelectedFlags;
            }
        }

        /// <summary>
        /// Validates Input for numbers only on key press event
        /// </summary>
        void OnPreviewKeydown(object sender, KeyEventArgs e)
        {
            // Only top-row digits, keypad digits, Delete and Backspace reach the text box; every
            // other key, including Tab and the arrows, is marked handled and dropped.
            if (e.Key == Key.D0 || e.Key == Key.D1 || e.Key == Key.D2 || e.Key == Key.D3 || e.Key == Key.D4 || e.Key == Key.D5 || e.Key == Key.D6 || e.Key == Key.D7 || e.Key == Key.D8 || e.Key == Key.D9 || e.Key == Key.Delete || e.Key == Key.Back
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Validates Input for numbers only on input event
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Blocking clipboard commands keeps pasted text out of the box, since a paste never
            // passes through the key filter above.
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Method to handle event when reset on ODFWizardDeviceSettings is clicked.
        /// </summary>
        private void btnResetAll_Click(object sender, RoutedEventArgs e)
        {
            // After the view model's own reset, the page also clears the NDIS and OS check boxes
            // and the selected flags, and returns the resume delay to Consts.DefaultResumeDelay.
            _deviceSettingsVM.ResetAll();
            _deviceSettingsVM.SelectedFlags.Clear();
            _deviceSettingsVM.IsNdisChecked = false;
            _deviceSettingsVM.IsVistaOSChecked = false;
            _deviceSettingsVM.IsWin7OSChecked = false;
            _deviceSettingsVM.IsXPOSChecked = false;
            _deviceSettingsVM.SelectedFlags.Clear();
            _deviceSettingsVM.ResumeDelay = Consts.DefaultResumeDelay;
            FlagSelected.ItemsSource = null;
            FlagSelected.ItemsSource = _deviceSettingsVM.SelectedFlags;
            _deviceSettingsVM.AvailableFlags.Clear();
            // The available list is rebuilt from the configured device flags, in config order, so
            // every flag description is offered again and none is left selected.
            for (int cntr = 0; cntr <= ODFWizardHelper.Instance.Configstore.Config.deviceFlags.Count - 1; cntr++)
            {
                _deviceSettingsVM.AvailableFlags.Add(ODFWizardHelper.Instance.Configstore.Config.deviceFlags[cntr].Description);
            }
            FlagAvailable.ItemsSource = null;
            FlagAvailable.ItemsSource = _deviceSettingsVM.AvailableFlags;
            Cbx_NetworkType.ItemsSource = null;
            Cbx_NetworkType.ItemsSource = _deviceSettingsVM.DefaultNetworkType;
            // The network type box is rebound to the default list and its first entry is selected.
            Cbx_NetworkType.SelectedIndex = 0;
        }

        /// <summary>
        /// Method to handle event when Back button on ODFWizardDeviceSettings is clicked.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Clearing DeviceSettingPage before going back makes the previous page's Next build a
            // fresh settings page.
            if (this.NavigationService.CanGoBack == true)
            {
                ODFWizardHelper.Instance.DeviceSettingPage = false;
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Method to handle event when Next button on ODFWizardDeviceSettings is clicked.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // When RAT mode is enabled a family must be chosen; otherwise the message asks for one
            // and the page stays.
            if (true == System.Convert.ToBoolean(_deviceSettingsVM.SelectedRatModeEnabled) && string.IsNullOrEmpty(_deviceSettingsVM.selectedRatModeFamily))
            {
                _deviceSettingsVM.DetailsMsg = ODFWizardDetailMSG.selDeviceFamily;
                return;
            }
            // Runs before the OS check, which reads the XP, Vista and Win7 flags from
            // SelectedDeviceInfo rather than from the view model.
            _deviceSettingsVM.UpdateDeviceSettigInfo();
            if (SelectedDeviceInfo.Instance.XP || SelectedDeviceInfo.Instance.Vista || SelectedDeviceInfo.Instance.Win7)
            {
                // IsDataValidating is true only while ValidateXML runs, which happens
                // synchronously on the UI thread.
                _deviceSettingsVM.IsDataValidating = true;
                _deviceSettingsVM.ValidateXML();
                _deviceSettingsVM.IsDataValidating = false;
                // If validation fails the page stays where it is; no message is set here, so any
                // feedback has to come from the view model.
                if (_deviceSettingsVM.IsValidXMlData)
                {
                    _saveFileVM = new ODFWizardSaveFilesVM();
                    // Each successful Next creates a new save-files page, and its Return is
                    // forwarded so the wizard result travels back through this page.
                    ODFWizardSaveFiles obj = new ODFWizardSaveFiles(_saveFileVM);
                    obj.Return += new ReturnEventHandler<WizardResult>(wizardPage_Return);
                    this.NavigationService.Navigate(obj);
                }
            }
            else
            {
                // With no target OS chosen, the page asks for one and skips validation.
                _deviceSettingsVM.DetailsMsg = ODFWizardDetailMSG.selectOS;
            }
        }

        /// <summary>
        /// Method to handle event when Cancel button on ODFWizardDeviceSettings is clicked.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Starts the service again before the wizard returns Canceled.
            ODFWizardHelper.Instance.StartService("iMobilityService");
            OnReturn(new ReturnEventArgs<WizardResult>(WizardResult.Canceled));
        }

        /// <summary>
        /// Method to handle pagr on return event.
        /// </summary>
        public void wizardPage_Return(object sender, ReturnEventArgs<WizardResult> e)
        {
            // Passes a later page's result on to whoever listens on this page's Return.
            OnReturn(e);
        }

        void OnRatModeSelChanged(object sender, SelectionChangedEventArgs e)
        {
            // Turning RAT mode off also clears the family selection with index -1, so no family
            // stays chosen while the mode is off.
            _deviceSettingsVM.IsRatModeSelected = System.Convert.ToBoolean(_deviceSettingsVM.SelectedRatModeEnabled);
            if (false == _deviceSettingsVM.IsRatModeSelected)
            {
                Cbx_RMFamily.SelectedIndex = -1;
            }
        }
        #endregion
    }
}
