/*
 * Backs a settings page for automatic connection to Wi-Fi and mobile broadband networks. The
 * constructor builds the commands and then reads the stored settings through the network SDK on
 * the SDK dispatcher, so the values arrive after construction. FinishInit is queued once they are
 * copied into fields. While the page is open, toggling the Wi-Fi or mobile checkbox recomputes
 * which mobile-data radio options are enabled and selected. Save writes back only editable,
 * changed values and then closes the page, while Default rereads the stored settings.
 */
namespace iMobility.ViewModel
{
    using iMobility.Resources;
    using sydeTix.ClientDefinitions;
    using sydeTix.Logger;
    using sydeTix.NetworkSDK;
    using sydeTix.Presentation.Threading;
    using System;
    using System.Windows.Threading;
    using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

    internal class AutoConnectSettingsPageVM : BaseWindowViewModel
    {
        #region Fields
        private readonly IAppLog _log = new AppLog(string.Empty, true);
        private readonly INetworkProvider _networkSDK = new NetworkProvider();

        /// <summary>
        /// Settings object read from the SDK; Save edits this same instance and passes it back to
        /// the SDK.
        /// </summary>
        private CAutoConnectSettings _acSettings;
        /// <summary>
        /// Starts as true, so the Wi-Fi and mobile checkboxes report editable until InitSettings
        /// replaces the value with the SDK's.
        /// </summary>
        private bool _allowEditAutoConnectWiFi = true;
        private bool _allowEditAutoConnectMB = true;
        /// <summary>
        /// The reconnect flag and its edit permission are set to false by both the success and the
        /// failure path of InitSettings.
        /// </summary>
        private bool _allowEditAutoReConnect;
        private bool _isAutoConnectWiFi;
        private bool _isAutoConnectMB;
        private bool _isAutoConnectMBOnlyNoWiFi;
        private bool _isAutoConnectMBAlways;
        private bool _isAutoConnectMBNoWiFi;
        private bool _isAutoReConnect;
        private bool _isAutoConnectMBAlwaysEnabled;
        #endregion // Fields

        #region Constructor/Destructor
        public AutoConnectSettingsPageVM()
        {
            this.FormStatus = EnumFormStatus.INITIALIZING;

            this.InitCommands();

            // Runs asynchronously, so until InitSettings completes the properties return the field
            // defaults.
            App.SdkDispatcher.BeginInvoke(this.InitSettings);
        }
        #endregion // Constructor/Destructor

        #region Private methods
        /// <summary>
        /// Copies the SDK settings straight into the backing fields rather than through the
        /// property setters. It then queues FinishInit whether the read succeeded or failed.
        /// </summary>
        private void InitSettings()
        {
            try
            {
                this._acSettings = this._networkSDK.GetAutoConnectSettings();
                this._allowEditAutoConnectWiFi = this._acSettings.AllowEditWiFiSetting;
                this._isAutoConnectWiFi = this._acSettings.AutoConnectToWiFiNetworksEnabled;
                this._allowEditAutoConnectMB = this._acSettings.AllowEditMBSetting;
                this._isAutoConnectMB = this._acSettings.AutoConnectToMBNetworksEnabled;

                var isWifiPreferedOverMB = this._acSettings.IsWiFiPreferredOverMB;
                // With Wi-Fi auto-connect off, the stored Wi-Fi preference is ignored, so the
                // "always" option is selected. Example: Wi-Fi off, mobile on and stored preference
                // true give OnlyNoWiFi false, Always true, MBNoWiFi false (true && false) and
                // AlwaysEnabled true.
                if (!this._isAutoConnectWiFi && isWifiPreferedOverMB)
                {
                    isWifiPreferedOverMB = false;
                }

                // The two radio fields are always set as opposites here.
                this._isAutoConnectMBOnlyNoWiFi = isWifiPreferedOverMB;
                this._isAutoConnectMBAlways = !isWifiPreferedOverMB;
                this._allowEditAutoReConnect = false;
                this._isAutoReConnect = false;
                // The "only when no Wi-Fi" option is enabled only when both auto-connects are on,
                // and the "always" option is enabled whenever mobile auto-connect is on.
                this._isAutoConnectMBNoWiFi = this._isAutoConnectMB && this._isAutoConnectWiFi;
                this._isAutoConnectMBAlwaysEnabled = this._isAutoConnectMB;
            }
            catch (Exception x)
            {
                this._log.Error(x);
                // On failure every flag is cleared, so nothing is shown as editable or selected.
                this._allowEditAutoConnectWiFi = false;
                this._allowEditAutoConnectMB = false;
                this._isAutoConnectWiFi = false;
                this._isAutoConnectMB = false;
                this._isAutoConnectMBOnlyNoWiFi = false;
                this._isAutoConnectMBAlways = false;
                this._allowEditAutoReConnect = false;
                this._isAutoReConnect = false;

                this._isAutoConnectMBNoWiFi = false;
                this._isAutoConnectMBAlwaysEnabled = false;
            }

            // Reached after both the success and the failure path.
            Dispatcher.BeginInvoke(new Action(FinishInit));
        }

        #endregion // Private methods

        #region Presentation logic

        public bool AllowEditAutoConnectWiFi
        {
            get
            {
                return this._allowEditAutoConnectWiFi;
            }
        }

        public bool AllowEditAutoConnectMB
        {
            get
            {
                return this._allowEditAutoConnectMB;
            }
        }

        public bool AllowEditAutoReConnect
        {
            get
            {
                return this._allowEditAutoReConnect;
            }
        }

        /// <summary>
        /// Recomputes enablement of the two mobile-data radio options through the public setters.
        /// When the two enablement values differ, as with mobile on and Wi-Fi off, the selection
        /// moves to the "always" option. When they match (both on or both off), the current
        /// selection is kept.
        /// </summary>
        private void UpdateMobileDataAutoconnectButtons()
        {
            this.IsAutoConnectMBNoWiFi = this._isAutoConnectWiFi && this._isAutoConnectMB;
            this.IsAutoConnectMBAlwaysEnabled = this._isAutoConnectMB;

            if (this.IsAutoConnectMBNoWiFi != this.IsAutoConnectMBAlwaysEnabled)
            {
                if (this.IsAutoConnectMBNoWiFi)
                {
                    // select first radio button
                    this.IsAutoConnectMBOnlyNoWiFi = true;
                    this.IsAutoConnectMBAlways = false;
                }
                else
                {
                    // select second radio button
                    this.IsAutoConnectMBOnlyNoWiFi = false;
                    this.IsAutoConnectMBAlways = true;
                }
            }
        }

        public bool IsAutoConnectWiFi
        {
            get { return this._isAutoConnectWiFi; }
            set
            {
                // Only a real change, signalled by SetValue returning true, triggers the
                // radio-button update.
                if (this.SetValue(ref this._isAutoConnectWiFi, value, "IsAutoConnectWiFi"))
                {
                    this.UpdateMobileDataAutoconnectButtons();
                }
            }
        }

        public bool IsAutoConnectMB
        {
            get { return this._isAutoConnectMB; }
            set
            {
                // Same rule as the Wi-Fi checkbox: the radio options are recomputed only on a real
                // change.
                if (this.SetValue(ref this._isAutoConnectMB, value, "IsAutoConnectMB"))
                {
                    this.UpdateMobileDataAutoconnectButtons();
                }
            }
        }

        /// <summary>
        /// Within this class, set only by InitSettings and UpdateMobileDataAutoconnectButtons.
        /// </summary>
        public bool IsAutoConnectMBAlwaysEnabled
        {
            get { return this._isAutoConnectMBAlwaysEnabled; }
            set { this.SetValue(ref this._isAutoConnectMBAlwaysEnabled, value, "IsAutoConnectMBAlwaysEnabled"); }
        }

        public bool IsAutoConnectMBNoWiFi
        {
            get { return this._isAutoConnectMBNoWiFi; }
            set { this.SetValue(ref this._isAutoConnectMBNoWiFi, value, "IsAutoConnectMBNoWiFi"); }
        }

        /// <summary>
        /// The two radio setters do not enforce exclusivity themselves. The option commands and
        /// UpdateMobileDataAutoconnectButtons set them as a pair.
        /// </summary>
        public bool IsAutoConnectMBOnlyNoWiFi
        {
            get { return this._isAutoConnectMBOnlyNoWiFi; }
            set { this.SetValue(ref this._isAutoConnectMBOnlyNoWiFi, value, "IsAutoConnectMBOnlyNoWiFi"); }
        }

        public bool IsAutoConnectMBAlways
        {
            get { return this._isAutoConnectMBAlways; }
            set { this.SetValue(ref this._isAutoConnectMBAlways, value, "IsAutoConnectMBAlways"); }
        }

        public bool IsAutoReConnect
        {
            get { return this._isAutoReConnect; }
            set { this.SetValue(ref this._isAutoReConnect, value, "IsAutoReConnect"); }
        }
        #endregion // Presentation logic

        #region Commands

        /// <summary>
        /// Commands are created before the settings load, so bindings find them at once. Each
        /// command ignores its parameter.
        /// </summary>
        private void InitCommands()
        {
            this.DefaultCommand = new RelayCommand(param => { this.OnDefaultCommand(); });

            this.SaveCommand = new RelayCommand(param => { this.OnSaveCommand(); });

            this.AutoConnectMBOnlyNoWiFi = new RelayCommand(param => { this.OnAutoConnectMBOnlyNoWiFi(); });
            this.AutoConnectMBAlways = new RelayCommand(param => { this.OnAutoConnectMBAlways(); });
        }

        public RelayCommand DefaultCommand { get; private set; }
        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand AutoConnectMBOnlyNoWiFi { get; private set; }
        public RelayCommand AutoConnectMBAlways { get; private set; }

        /// <summary>
        /// Rereads the stored settings and discards unsaved edits. It runs InitSettings on the
        /// calling thread, not on the SDK dispatcher.
        /// </summary>
        private void OnDefaultCommand()
        {
            this.InitSettings();
        }

        private void OnSaveCommand()
        {
            try 
            {
               // Before initialization nothing is written, but the page still closes below.
               if (IsInitialized)
                {
                    bool changeStatus = false;
                    // Each checkbox value is written only if the SDK allows editing it and it
                    // differs from the stored value.
                    if (this._acSettings.AllowEditWiFiSetting &&
                        this._acSettings.AutoConnectToWiFiNetworksEnabled != this._isAutoConnectWiFi)
                    {
                        this._acSettings.AutoConnectToWiFiNetworksEnabled = this._isAutoConnectWiFi;
                        changeStatus = true;
                    }
                    if (this._acSettings.AllowEditMBSetting &&
                        this._acSettings.AutoConnectToMBNetworksEnabled != this._isAutoConnectMB)
                    {
                        this._acSettings.AutoConnectToMBNetworksEnabled = this._isAutoConnectMB;
                        changeStatus = true;
                    }

                    // The preference is written when either setting is editable. Selecting "only
                    // when no Wi-Fi" maps to Wi-Fi being preferred over mobile.
                    if (this._acSettings.AllowEditMBSetting ||
                        this._acSettings.AllowEditWiFiSetting)
                    {
                        if (this._acSettings.IsWiFiPreferredOverMB !=
                            this._isAutoConnectMBOnlyNoWiFi)
                        {
                            this._acSettings.IsWiFiPreferredOverMB =
                                this._isAutoConnectMBOnlyNoWiFi;
                            changeStatus = true;
                        }
                    }

                    if (changeStatus)
                    {
                        this._log.Info("Saving Auto-connect settings...");
                        // Sent on the SDK dispatcher at Send priority without waiting for it. The
                        // Boolean result is not checked here.
                        App.SdkDispatcher.BeginInvoke(
                            DispatcherPriority.Send,
                            new Func<CAutoConnectSettings, bool>(o => this._networkSDK.SetAutoConnectToNetworks(o)),
                            this._acSettings);
                    }
                }
            }
            catch (Exception x)
            {
                this._log.Error(x);
            }

            // Closes after the save attempt, including after an exception.
            this.CloseCommand.Execute(null);
        }

        /// <summary>
        /// The two option handlers set the radio pair so that exactly one is selected.
        /// </summary>
        private void OnAutoConnectMBOnlyNoWiFi()
        {
            IsAutoConnectMBOnlyNoWiFi = true;
            IsAutoConnectMBAlways = false;
        }

        private void OnAutoConnectMBAlways()
        {
            IsAutoConnectMBOnlyNoWiFi = false;
            IsAutoConnectMBAlways = true;
        }
        #endregion // Commands

        #region Cleanup

        protected override void CleanUp()
        { }

        #endregion // Cleanup
    }
}
