namespace ODFWizard.View
{
    #region Using Directives
    using System.Windows;
    using System.ServiceProcess;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using sydeTix.Logger;
    using ODFWizard.ViewModel;

    #endregion


    /// <summary>
    /// Interaction logic for ODFWizardDeviceInfo.xaml
    /// </summary>
    public partial class ODFWizardDeviceInfo : PageFunction<WizardResult>
    {
        #region Class Members
        /// <summary>
        /// To Make a single instance of class
        /// </summary>
        static ODFWizardDeviceInfoVM _deviceInfoVM = new ODFWizardDeviceInfoVM();

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ODFWizardDeviceInfo()
        {
            // The view model is static, so it outlives this page and is shared by every new
            // instance; the null check only matters if the static field is cleared elsewhere.
            InitializeComponent();
            if (_deviceInfoVM == null)
            {
                _deviceInfoVM = new ODFWizardDeviceInfoVM();
            }
            // Refreshes the shown details from the current selection each time the page is built,
            // because the shared view model may still hold an earlier device's text.
            _deviceInfoVM.DisplayDeviceInfo();
            DataContext = _deviceInfoVM;
            // Marks this page as live in the back stack so the previous page's Next goes forward
            // to it instead of creating a second copy.
            ODFWizardHelper.Instance.DeviceInfoPage = true;
        }
        #endregion

        #region ODFWizardDeviceinfo Events

        /// <summary>
        /// Method to handle event when Back button on ODFWizardDeviceInfo is clicked.
        /// </summary>
        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (this.NavigationService.CanGoBack == true)
            {
                // Clears the flag before leaving so a later Next from the devices page builds a
                // fresh info page rather than going forward.
                ODFWizardHelper.Instance.DeviceInfoPage = false;
                this.NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Method to handle event when Next button on ODFWizardDeviceInfo is clicked.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Only build a settings page when none is in the journal; otherwise reuse the existing
            // one through GoForward so its entries are kept.
            if (!ODFWizardHelper.Instance.DeviceSettingPage)
            {
                ODFWizardDeviceSettings DeviceSettingsPage = new ODFWizardDeviceSettings();
                // Chains the settings page's result up through this page so the final result
                // reaches whoever opened the wizard.
                DeviceSettingsPage.Return += new ReturnEventHandler<WizardResult>(wizardPage_Return);
                this.NavigationService.Navigate(DeviceSettingsPage);
            }
            else
            {
                // If the flag is set but the journal has no forward entry, nothing happens and the
                // user stays here.
                if (this.NavigationService.CanGoForward == true)
                {
                    this.NavigationService.GoForward();
                }
            }
        }

        /// <summary>
        /// Method to handle event when Cancel button on ODFWizardDeviceInfo is clicked.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ODFWizardHelper.Instance.DeviceInfoPage = false;
            // The service was paused to detect modems, so cancelling must restart it before the
            // wizard returns.
            ODFWizardHelper.Instance.StartService("iMobilityService");
            OnReturn(new ReturnEventArgs<WizardResult>(WizardResult.Canceled));
        }

        /// <summary>
        /// Method to handle pagr on return event.
        /// </summary>
        public void wizardPage_Return(object sender, ReturnEventArgs<WizardResult> e)
        {
            // Passes the child's result straight on unchanged, so Canceled or a finished result
            // from a later page ends this page too.
            OnReturn(e);
        }
        #endregion
    }
}
