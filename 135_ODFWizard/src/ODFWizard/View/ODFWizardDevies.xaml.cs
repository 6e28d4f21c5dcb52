/*
 * First step of the wizard: it finds attached devices and lets the user pick one. If
 * iMobilityService is running, the user is asked after construction whether to stop it; Yes stops
 * it and starts detection, No ends the wizard as Canceled. Detection runs on a separate thread
 * that fills ODFWizardHelper.Instance.detectedDevice and then shows up to five device buttons
 * through the dispatcher. Picking a device or device type updates SelectedDeviceInfo and clears
 * the helper's page flags, so the next Next builds fresh pages instead of moving forward in the
 * journal.
 */
namespace ODFWizard.View
{
    #region Using Directives
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Navigation;
    using System.Windows.Threading;
    using sydeTix.Logger;
    using ODFWizard.ViewModel;


    #endregion

    /// <summary>
    /// Interaction logic for ODFWizardDevies.xaml
    /// </summary>
    public partial class ODFWizardDevies : PageFunction<WizardResult>
    {
        #region Class Members

        /// <summary>
        /// Declare a Thread
        /// </summary>
        Thread _detectDeviceThread;

        /// <summary>
        /// To Make a single instance of class
        /// </summary>
        static ODFWizardDeviesVM _deviceTypeVM;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ODFWizardDevies()
        {
            InitializeComponent();
            // The static view model is shared by every instance of this page and is built only
            // once.
            if (_deviceTypeVM == null)
            {
                _deviceTypeVM = new ODFWizardDeviesVM();
            }
            DataContext = _deviceTypeVM;

            // The service is checked here, so detection starts only once the service is known to
            // be stopped or the user has agreed to stop it.
            if (ODFWizardHelper.Instance.ServiceRunning("iMobilityService") == true)
            {
                MessageBoxResult msgResult = MessageBoxResult.None;
                // BeginInvoke at Background priority queues the prompt to run after the
                // constructor returns, once the dispatcher reaches Background-priority work;
                // msgResult is set only inside that callback.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    msgResult = MessageBox.Show(ODFWizardDetailMSG.StopServiceMessage, "ODFWizard", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    switch (msgResult)
                    {
                        case MessageBoxResult.Yes:
                            // The service is stopped before detection starts, and the cancel
                            // handlers start it again.
                            ODFWizardHelper.Instance.StopService("iMobilityService");
                            GetDetectDevices();
                            break;
                        case MessageBoxResult.No:
                            // Declining ends the wizard as Canceled without detecting anything.
                            OnReturn(new ReturnEventArgs<WizardResult>(WizardResult.Canceled));
                            break;
                    };
                }));
            }
            else
            {
                // With the service not running, detection starts at once.
                GetDetectDevices();
            }
        }
        #endregion

        #region ODFWizardDevicesEvents

        /// <summary>
        /// Method to handle event when GSM radio button on ODFWizardDevices is clicked.
        /// GSM Device is selected
        /// </summary>
        private void GSM_Click(object sender, RoutedEventArgs e)
        {
            // Copies the view model's current DeviceType into SelectedDeviceInfo. Clearing the
            // three page flags means the later pages no longer count as present, so Next rebuilds
            // them for the new type.
            SelectedDeviceInfo.Instance.DeviceType = _deviceTypeVM.DeviceType;
            ODFWizardHelper.Instance.DeviceInfoPage = false;
            ODFWizardHelper.Instance.DeviceSettingPage = false;
            ODFWizardHelper.Instance.FilesSavePage = false;
        }

        /// <summary>
        /// Method to handle event when CDMA radio button on ODFWizardDevices is clicked.
        /// CDMA Device is Selected.
        /// </summary>
        private void CDMA_Click(object sender, RoutedEventArgs e)
        {
            // Does the same as GSM_Click; the two handlers differ only in which button raises
            // them.
            SelectedDeviceInfo.Instance.DeviceType = _deviceTypeVM.DeviceType;
            ODFWizardHelper.Instance.DeviceInfoPage = false;
            ODFWizardHelper.Instance.DeviceSettingPage = false;
            ODFWizardHelper.Instance.FilesSavePage = false;
        }

        /// <summary>
        /// The device picked (its button's Tag is its index among those detected) is the one
        /// integrated; the later pages are built anew for it.
        /// </summary>
        private void DeviceSelected(object sender, RoutedEventArgs e)
        {
            // The Tag must be a numeric string that indexes detectedDevice; for example, Tag "2"
            // selects the third detected device. A missing or non-numeric Tag makes the parse
            // throw.
            int index = int.Parse((string)((FrameworkElement)sender).Tag);
            SelectedDeviceInfo.Instance.Select(ODFWizardHelper.Instance.detectedDevice[index]);
            // Clearing the page flags forces the info, settings and save pages to be rebuilt for
            // the new device; the settings page then sees the changed port and resets its static
            // view model.
            ODFWizardHelper.Instance.DeviceInfoPage = false;
            ODFWizardHelper.Instance.DeviceSettingPage = false;
            ODFWizardHelper.Instance.FilesSavePage = false;
        }

        /// <summary>
        /// Method to detect devices
        /// </summary>
        void GetDetectDevices()
        {
            // Detection runs off the UI thread, so the page stays responsive while GetDevices
            // works; the thread is created through ManagedThread with the name
            // DetectDevicesThread.
            _detectDeviceThread = ManagedThread.CreateThread("DetectDevicesThread", new ThreadStart(DetectDevices));
            _detectDeviceThread.Start();
        }

        /// <summary>
        /// List down the detected devices and displays it.
        /// </summary>
        private void DetectDevices()
        {
            // These view model updates happen on the detection thread, not through the dispatcher.
            _deviceTypeVM.DetailsMsg = ODFWizardDetailMSG.devDetecting;
            _deviceTypeVM.IsDevDetectProcess = true;
            // GetDevices fills detectedDevice, which DisplayDetectedDevice reads right after;
            // IsDevDetectProcess stays true only for the length of this call.
            ODFWizardHelper.Instance.GetDevices();
            _deviceTypeVM.IsDevDetectProcess = false;
            DisplayDetectedDevice();
        }

        /// <summary>
        /// Method to handle event when Next button on ODFWizardDevies is clicked.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // DeviceInfoPage is set by the info page's constructor and cleared by its Back and
            // Cancel and by any new device choice here; while it is set, the existing page is
            // reached with GoForward rather than built again.
            if (!ODFWizardHelper.Instance.DeviceInfoPage)
            {
                ODFWizardDeviceInfo DeviceInfoPage = new ODFWizardDeviceInfo();
                // Forwarding the new page's Return lets results from later pages reach this page's
                // own Return.
                DeviceInfoPage.Return += new ReturnEventHandler<WizardResult>(wizardPage_Return);
                this.NavigationService.Navigate(DeviceInfoPage);
            }
            else
            {
                if (this.NavigationService.CanGoForward == true)
                {
                    this.NavigationService.GoForward();
                }
            }
        }

        /// <summary>
        /// Method to handle event when Cancel button on ODFWizardDevies is clicked.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Restarts the service that may have been stopped before detection, then ends the
            // wizard as Canceled.
            ODFWizardHelper.Instance.StartService("iMobilityService");
            OnReturn(new ReturnEventArgs<WizardResult>(WizardResult.Canceled));
        }

        /// <summary>
        /// Method to handle pagr on return event.
        /// </summary>
        public void wizardPage_Return(object sender, ReturnEventArgs<WizardResult> e)
        {
            // Passes a later page's result on to this page's Return listeners.
            OnReturn(e);
        }


        /// <summary>
        /// Method to list out the available devices
        /// </summary>
        void DisplayDetectedDevice()
        {
            // An empty list leaves every device button as it was and shows the no-device message.
            if (ODFWizardHelper.Instance.detectedDevice.Count > 0)
            {
                switch (ODFWizardHelper.Instance.detectedDevice.Count)
                {
                    #region Count selection
                    case 1:
                        {
                            // This runs on the detection thread, so button changes go through
                            // Dispatcher.Invoke, which blocks until the UI thread has applied
                            // them; the details message is set afterwards from this thread.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)(() =>
                            {
                                // DeviceOne shows the port description of detectedDevice[0];
                                // DeviceSelected maps a click back to a device through the
                                // button's Tag.
                                DeviceOne.Content = ODFWizardHelper.Instance.detectedDevice[0].modemport.deviceDesc.ToString();
                                DeviceOne.Visibility = Visibility.Visible;
                            }));
                            _deviceTypeVM.DetailsMsg = ODFWizardDetailMSG.selectDevice;
                        }
                        break;
                    // Each further case fills one more button in order; for example, two devices
                    // show DeviceOne and DeviceTwo.
                    case 2:
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)(() =>
                            {
                                DeviceOne.Content = ODFWizardHelper.Instance.detectedDevice[0].modemport.deviceDesc.ToString();
                                DeviceOne.Visibility = Visibility.Visible;
                                DeviceTwo.Content = ODFWizardHelper.Instance.detectedDevice[1].modemport.deviceDesc.ToString();
                                DeviceTwo.Visibility = Visibility.Visible;
                            }));
                            _deviceTypeVM.DetailsMsg = ODFWizardDetailMSG.selectDevice;
                        }
                        break;
                    case 3:
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)(() =>
                            {
                                DeviceOne.Content = ODFWizardHelper.Instance.detectedDevice[0].modemport.deviceDesc.ToString();
                                DeviceOne.Visibility = Visibility.Visible;
                                DeviceTwo.Content = ODFWizardHelper.Instance.detectedDevice[1].modemport.deviceDesc.ToString();
                                DeviceTwo.Visibility = Visibility.Visible;
                                DeviceThree.Content = ODFWizardHelper.Instance.detectedDevice[2].modemport.deviceDesc.ToString();
                                DeviceThree.Visibility = Visibility.Visible;
                            }));
                            _deviceTypeVM.DetailsMsg = ODFWizardDetailMSG.selectDevice;
                        }
                        break;
                    case 4:
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)(() =>
                            {
                                DeviceOne.Content = ODFWizardHelper.Instance.detectedDevice[0].modemport.deviceDesc.ToString();
                                DeviceOne.Visibility = Visibility.Visible;
                                DeviceTwo.Content = ODFWizardHelper.Instance.detectedDevice[1].modemport.deviceDesc.ToString();
                                DeviceTwo.Visibility = Visibility.Visible;
                                DeviceThree.Content = ODFWizardHelper.Instance.detectedDevice[2].modemport.deviceDesc.ToString();
                                DeviceThree.Visibility = Visibility.Visible;
                                DeviceFour.Content = ODFWizardHelper.Instance.detectedDevice[3].modemport.deviceDesc.ToString();
                                DeviceFour.Visibility = Visibility.Visible;
                            }));
                            _deviceTypeVM.DetailsMsg = ODFWizardDetailMSG.selectDevice;
                        }
                        break;
                    // Counts from five to nine show only the first five devices, because there are
                    // five buttons; a count above nine matches no case, so the buttons and the
                    // message stay unchanged.
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)(() =>
                            {
                                DeviceOne.Content = ODFWizardHelper.Instance.detectedDevice[0].modemport.deviceDesc.ToString();
                                DeviceOne.Visibility = Visibility.Visible;
                                DeviceTwo.Content = ODFWizardHelper.Instance.detectedDevice[1].modemport.deviceDesc.ToString();
                                DeviceTwo.Visibility = Visibility.Visible;
                                DeviceThree.Content = ODFWizardHelper.Instance.detectedDevice[2].modemport.deviceDesc.ToString();
                                DeviceThree.Visibility = Visibility.Visible;
                                DeviceFour.Content = ODFWizardHelper.Instance.detectedDevice[3].modemport.deviceDesc.ToString();
                                DeviceFour.Visibility = Visibility.Visible;
                                DeviceFive.Content = ODFWizardHelper.Instance.detectedDevice[4].modemport.deviceDesc.ToString();
                                DeviceFive.Visibility = Visibility.Visible;
                            }));
                            _deviceTypeVM.DetailsMsg = ODFWizardDetailMSG.selectDevice;
                        }
                        break;

                    #endregion

                }
            }
            else
            {
                // Reached when detection found no device at all.
                _deviceTypeVM.DetailsMsg = ODFWizardDetailMSG.noDevice;
            }
        }
        #endregion
    }
}
