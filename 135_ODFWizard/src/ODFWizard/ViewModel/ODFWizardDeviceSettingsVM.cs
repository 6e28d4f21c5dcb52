/*
 * Collects the choices made on the device settings page and pushes them into the shared
 * SelectedDeviceInfo record. The constructor loads the option lists from ODFWizardHelper's
 * configuration, builds the flag description-to-value map and filters network types by the
 * selected device type. It then applies defaults, which index into those lists, so that order
 * matters. UpdateDeviceSettigInfo copies the current selections into SelectedDeviceInfo.
 * ValidateXML then checks schema files using the values stored there, not this view model's
 * properties. ResetAll restores the defaults.
 */
using sydeTix;
using System;
using System.Collections.Generic;
using sydeTix.Presentation.ComponentModel;



namespace ODFWizard.ViewModel
{
    public class ODFWizardDeviceSettingsVM : BaseNotifyPropertyChanged
    {
        #region Default ctor

        /// <summary>
        /// The lists must be assigned before DefaultValuesSettings runs, because it reads entries
        /// from them. SelectedDeviceType holds the enum name of the device type as text.
        /// </summary>
        public ODFWizardDeviceSettingsVM()
        {
            //Set the aavailble baudrate
            BaudRate = ODFWizardHelper.Instance.Configstore.Config.deviceBaudRates;
            RATModeFamily = ODFWizardHelper.Instance.Configstore.Config.deviceFamily;
            PnpIDShared = ODFWizardHelper.Instance.Configstore.Config.devicePnPID;
            RatModeEnabled = ODFWizardHelper.Instance.Configstore.Config.deviceRatMode;
            RadioEnabled = ODFWizardHelper.Instance.Configstore.Config.deviceRadio;
            SelectedDeviceType = SelectedDeviceInfo.Instance.DeviceType.ToString();
            // Runs once per instance. A second run would call Dictionary.Add with keys already
            // present and throw.
            GetDeviceFlags();
            GetNetworkTypes();
            //Set the default Baudrate.
            DefaultValuesSettings();
            //Initialize the details message.
            DetailsMsg = ODFWizardDetailMSG.selDeviceSettings;
        }

        #endregion

        #region private variables
        private string _selectedPort;
        private bool _deviceType; 
        private string _detailsMsg;
        private string _selectedBaudrate;
        private string _selectedPnPShareID;
        private string _selectedRatModeEnabled;
        private string _selectedRadioEnabled;
        private string _selectedDefaultNetworkType;
        private string _selectedRatModeFamily;
        private string _selectedDeviceType;
        private bool _IsXPOSChecked;
        private bool _IsVistaOSChecked;
        private bool _IsWin7OSChecked;
        private bool _IsNdisChecked;
        private bool _IsValidXMlData;
        private bool _IsDataValidating;
        private bool _IsRatModeSelected;
        private List<string> _baudRate = new List<string>();
        private List<string> _ratTModeFamily = new List<string>();
        private List<string> _pnpIDShared = new List<string>();
        private List<string> _ratModeEnabled = new List<string>();
        private List<string> _radioEnabled = new List<string>();
        private string _resumeDelay = Consts.DefaultResumeDelay;
        private List<string> _defaultNetworkType = new List<string>();
        private Dictionary<string, string> _flags = new Dictionary<string, string>();
        private List<string> _availableFlags = new List<string>();
        private List<string> _selectedFlags = new List<string>();
        private List<string> _flagValues = new List<string>();
        #endregion

        #region private methods

        /// <summary>
        /// Restores the form to its starting state: the first baud rate, the second shared PnP ID,
        /// the second radio and RAT mode entries, and a resume delay of 30. It also clears all four
        /// checkboxes, deselects every flag, makes every flag description available again and picks
        /// the first network type for the current device type.
        /// </summary>
        private void DefaultValuesSettings()
        {
            //Set the flag values.
            if (BaudRate.Count > 0)
            {
                SelectedBaudrate = BaudRate[0].ToString();
            }
            if (PnpIDShared.Count > 0)
            {
                //Set the SelectedPnPShareID
                SelectedPnPShareID = PnpIDShared[1].ToString();
            }
            if (RadioEnabled.Count > 0)
            {
                
                SelectedRadioEnabled = RadioEnabled[1].ToString();
            }
            // The delay is entered in seconds. 30 is also the lowest value UpdateDeviceSettigInfo
            // accepts without falling back to the default.
            ResumeDelay = string.Format("{0}", 30);
            IsXPOSChecked = false;
            IsNdisChecked = false;
            IsVistaOSChecked = false;
            IsWin7OSChecked = false;
            // Both lists are cleared and refilled in place, so the list objects stay the same and
            // no setter runs.
            SelectedFlags.Clear();
            AvailableFlags.Clear();
            AvailableFlags.AddRange(Flags.Keys);
            // GetNetworkTypes reads SelectedDeviceInfo's device type at call time, so a reset
            // picks up the current type. If the filtered list comes back empty, the selected
            // network type keeps its earlier value.
            GetNetworkTypes();
            if (DefaultNetworkType.Count > 0)
            {
                selectedDefaultNetworkType = DefaultNetworkType[0].ToString();
            }
            SelectedRatModeEnabled = RatModeEnabled[1].ToString();
        }


        #endregion

        #region Public methods

        /// <summary>
        /// Public entry to DefaultValuesSettings. It does not reload the option lists or the flag
        /// map from configuration.
        /// </summary>
        public void ResetAll()
        {
            DefaultValuesSettings();
        }

        /// <summary>
        /// Builds the description-to-value map and the list of selectable descriptions from the
        /// configured device flags, in configuration order. Two flags with the same description
        /// make Dictionary.Add throw ArgumentException.
        /// </summary>
        private void GetDeviceFlags()
        {
            for (int i = 0; i <= ODFWizardHelper.Instance.Configstore.Config.deviceFlags.Count - 1; i++)
            {
                _flags.Add(ODFWizardHelper.Instance.Configstore.Config.deviceFlags[i].Description, ODFWizardHelper.Instance.Configstore.Config.deviceFlags[i].Value);
                _availableFlags.Add(ODFWizardHelper.Instance.Configstore.Config.deviceFlags[i].Description);
            }
        }

        /// <summary>
        /// Fills DefaultNetworkType with the values of configured network types whose description
        /// is exactly "GSM" for GSM devices, and "CDMA" for every other device type. DeviceType is
        /// set true only for GSM. The string comparison is case-sensitive, so "gsm" would match
        /// nothing.
        /// </summary>
        private void GetNetworkTypes()
        {
            if(SelectedDeviceInfo.Instance.DeviceType == DeviceTypeEnum.GSM)
            {
                this.DeviceType = true;
                this.DefaultNetworkType.Clear();
                for (int i = 0; i < ODFWizardHelper.Instance.Configstore.Config.deviceNetworkType.Count; i++)
                {
                    if (ODFWizardHelper.Instance.Configstore.Config.deviceNetworkType[i].Description == "GSM")
                    {
                        DefaultNetworkType.Add(ODFWizardHelper.Instance.Configstore.Config.deviceNetworkType[i].Value);
                    }
                }
            }
            else
            {
                this.DeviceType = false;
                this.DefaultNetworkType.Clear();
                for (int i = 0; i < ODFWizardHelper.Instance.Configstore.Config.deviceNetworkType.Count; i++)
                {
                    if (ODFWizardHelper.Instance.Configstore.Config.deviceNetworkType[i].Description == "CDMA")
                    {
                        DefaultNetworkType.Add(ODFWizardHelper.Instance.Configstore.Config.deviceNetworkType[i].Value);
                    }
                }
            }
            
        }

        /// <summary>
        /// Copies the page's selections into SelectedDeviceInfo. ValidateXML and the save page read
        /// from there, so this must run before them.
        /// </summary>
        public void UpdateDeviceSettigInfo()
        {
            SelectedDeviceInfo.Instance.baudrate = SelectedBaudrate;
            SelectedDeviceInfo.Instance.PnPShareID = SelectedPnPShareID;
            SelectedDeviceInfo.Instance.RatModeEnabled = SelectedRatModeEnabled;
            SelectedDeviceInfo.Instance.RadioEnabled = SelectedRadioEnabled;
            SelectedDeviceInfo.Instance.DefaultNetworkType = selectedDefaultNetworkType;
            SelectedDeviceInfo.Instance.DeviceFamily = selectedRatModeFamily;
            // A null or empty ResumeDelay leaves the stored delay as it was.
            if (!string.IsNullOrEmpty(ResumeDelay))
            {
                // Text that is not a whole number and values below 30 are
                // replaced by the default. The stored value is in milliseconds: "45" becomes
                // "45000".
                int resumeDelay;
                if (!int.TryParse(ResumeDelay.Trim(), out resumeDelay) || resumeDelay < 30)
                {
                    SelectedDeviceInfo.Instance.ResumeDelay = Consts.DefaultResumeDelay + "000";
                }
                else
                {
                    // The trimmed text is used, so " 45 " is stored as "45000".
                    SelectedDeviceInfo.Instance.ResumeDelay = ResumeDelay.Trim() + "000";
                }
               
            }
            SelectedDeviceInfo.Instance.XP = IsXPOSChecked;
            SelectedDeviceInfo.Instance.Vista = IsVistaOSChecked;
            SelectedDeviceInfo.Instance.Win7 = IsWin7OSChecked;
            SelectedDeviceInfo.Instance.IsNdisConfigure = IsNdisChecked;
            // GetFlagValues returns this view model's FlagValues list itself. SelectedDeviceInfo
            // therefore holds the same list object, and a later call clears and refills what it
            // sees.
            SelectedDeviceInfo.Instance.selectedFlags = GetFlagValues();
        }
        /// <summary>
        /// Validates the data held in SelectedDeviceInfo against schema files in the application's
        /// directory. It checks the device file for GSM or CDMA, then runs the admin devices check
        /// once for each of XP, Vista and Win7 that is set. IsValidXMlData ends false if any check
        /// fails, and DetailsMsg carries the text of the last failing check, prefixed with its
        /// label.
        /// </summary>
        public void ValidateXML()
        {
            string appCodePath = ODFWizardHelper.Instance.GetCurrentPath();
            // Passed by reference to each validator, so whatever text one check leaves in it is
            // what the next check starts with.
            string details = "ODF Wizard Validating...";
            IsValidXMlData = true;
            if (SelectedDeviceInfo.Instance.DeviceType == DeviceTypeEnum.GSM)
            {
                if (!ODFWizardValidate.Instance.ValidateGprsData(appCodePath + "\\RulesMBLiteGprs.xsd", ref details))
                {
                    IsValidXMlData = false;
                    DetailsMsg = "GSM:" + details;
                }
            }
            else
            {
                // A device type that is neither GSM nor CDMA gets no device schema check.
                if (SelectedDeviceInfo.Instance.DeviceType == DeviceTypeEnum.CDMA)
                {
                    if (!ODFWizardValidate.Instance.ValidateCdmaData(appCodePath + "\\RulesMBLiteCdma.xsd", ref details))
                    {
                        IsValidXMlData = false;
                        DetailsMsg = "CDMA:" + details;
                    }
                }
            }
            // The same admin devices schema is used for all three systems. Each set flag runs the
            // check again under its own label.
            if (SelectedDeviceInfo.Instance.XP)
            {
                if (!ODFWizardValidate.Instance.ValidateAdminDevices(appCodePath + "\\RulesAdminDevicesFile.xsd", ref details))
                {
                    IsValidXMlData = false;
                    DetailsMsg = "XP:" + details;
                }
            }
            if (SelectedDeviceInfo.Instance.Vista)
            {
                if (!ODFWizardValidate.Instance.ValidateAdminDevices(appCodePath + "\\RulesAdminDevicesFile.xsd", ref details))
                {
                    IsValidXMlData = false;
                    DetailsMsg = "Vista:" + details;
                }
            }
            if (SelectedDeviceInfo.Instance.Win7)
            {
                if (!ODFWizardValidate.Instance.ValidateAdminDevices(appCodePath + "\\RulesAdminDevicesFile.xsd", ref details))
                {
                    IsValidXMlData = false;
                    DetailsMsg = "Win7:" + details;
                }
            }
        }

        /// <summary>
        /// Turns the selected flag descriptions into their configured values, in selection order. A
        /// description not found in Flags, or mapped to an empty value, is skipped. For example,
        /// with A mapped to "0x1" and B unknown, selecting A and B yields just "0x1".
        /// </summary>
        private List<string> GetFlagValues()
        {
            FlagValues.Clear();
            string flagValue;
            for (int i = 0; i < SelectedFlags.Count; i++)
            {
                flagValue = string.Empty;
                // TryGetValue sets flagValue to null when the key is missing, and the empty check
                // below catches that too.
                Flags.TryGetValue(SelectedFlags[i].ToString(), out flagValue);
                if (!string.IsNullOrEmpty(flagValue))
                {
                    FlagValues.Add(flagValue);
                }
            }
            return FlagValues;
        }


        #endregion

        #region Public attributes
        public bool IsDataValidating
        {
            get
            {
                return _IsDataValidating;
            }
            set
            {
                SetValue(ref _IsDataValidating, value, "IsDataValidating"); 
            }
        }

        public bool IsRatModeSelected
        {
            get
            {
                return _IsRatModeSelected;
            }
            set
            {
                SetValue(ref _IsRatModeSelected, value, "IsRatModeSelected");
            }
        }

        //Detals Message
        public string DetailsMsg
        {
            get
            {
                return _detailsMsg;
            }
            set
            {
                SetValue(ref _detailsMsg, value, "DetailsMsg");
            }

        }

        /// <summary>
        /// True when the selected device is GSM, false otherwise. It is set by GetNetworkTypes.
        /// </summary>
        public bool DeviceType
        {
            get
            {
                return this._deviceType;
            }
            set
            {
                SetValue(ref _deviceType, value, "DeviceType");
            }
        }

        //Enable the XP OS checkbox.
        public bool IsXPOSChecked
        {
            get
            {
                return _IsXPOSChecked;
            }
            set
            {
                SetValue(ref _IsXPOSChecked, value, "IsXPOSChecked");
            }
        }

        //Enable Vista OS checkbox.
        public bool IsVistaOSChecked
        {
            get
            {
                return _IsVistaOSChecked;
            }
            set
            {
                SetValue(ref _IsVistaOSChecked, value, "IsVistaOSChecked");
            }
        }

        //Enable the Win7 OS checkbox
        public bool IsWin7OSChecked
        {
            get
            {
                return _IsWin7OSChecked;
            }
            set
            {
                SetValue(ref _IsWin7OSChecked, value, "IsWin7OSChecked");
            }
        }

        //Ndis Checkbox attribute
        public bool IsNdisChecked
        {
            get
            {
                return _IsNdisChecked;
            }
            set
            {
                SetValue(ref _IsNdisChecked, value, "IsNdisChecked");
            }
        }

        //Validation 
        public bool IsValidXMlData
        {
            get
            {
                // Set by ValidateXML, and false until ValidateXML first runs.
                return _IsValidXMlData;
            }
            set
            {
                SetValue(ref _IsValidXMlData, value, "IsValidXMlData");
            }
        }

        //Device Settings Set baud rate.
        public string SelectedBaudrate
        {
            get { return _selectedBaudrate; }
            set { SetValue(ref _selectedBaudrate, value, "SelectedBaudrate"); }
        }

        //Device Settings Shared PnP ID
        public string SelectedPnPShareID
        {
            get { return _selectedPnPShareID; }
            set { SetValue(ref _selectedPnPShareID, value, "SelectedPnPShareID"); }
        }

        //Device Settings Enable the rat mode.
        public string SelectedRatModeEnabled
        {
            get { return _selectedRatModeEnabled; }
            set { SetValue(ref _selectedRatModeEnabled, value, "SelectedRatModeEnabled"); }
        }

        //Enable or Disable Radio
        public string SelectedRadioEnabled
        {
            get { return _selectedRadioEnabled; }
            set { SetValue(ref _selectedRadioEnabled, value, "SelectedRadioEnabled"); }
        }
       

        //Select Network type.
        public string SelectedDeviceType
        {
            get { return _selectedDeviceType; }
            set { SetValue(ref _selectedDeviceType, value, "SelectedDeviceType"); }
        }

        /// <summary>
        /// DefaultValuesSettings sets this to the first entry of DefaultNetworkType.
        /// UpdateDeviceSettigInfo stores it as the default network type.
        /// </summary>
        public string selectedDefaultNetworkType
        {
            get { return _selectedDefaultNetworkType; }
            set { SetValue(ref _selectedDefaultNetworkType, value, "selectedDefaultNetworkType"); }
        }

        /// <summary>
        /// Given no default in this class, so DeviceFamily is stored as null unless something sets
        /// this property.
        /// </summary>
        public string selectedRatModeFamily
        {
            get { return _selectedRatModeFamily; }
            set { SetValue(ref _selectedRatModeFamily, value, "selectedRatModeFamily"); }
        }

        /// <summary>
        /// Refilled with every flag description by DefaultValuesSettings.
        /// </summary>
        public List<string> AvailableFlags
        {
            get { return _availableFlags; }
            set { SetValue(ref _availableFlags, value, "AvailableFlags"); }
        }

        /// <summary>
        /// Descriptions chosen on the page. GetFlagValues maps them to values through Flags, so
        /// each entry must match a key exactly.
        /// </summary>
        public List<string> SelectedFlags
        {
            get { return _selectedFlags; }
            set { SetValue(ref _selectedFlags, value, "SelectedFlags"); }
        }

        //Device Settings Baud rate.
        public List<string> BaudRate
        {
            // Taken from configuration. The first entry is the default selection.
            get { return this._baudRate; }
            set { SetValue(ref _baudRate, value, "BaudRate"); }

        }

        //Device Settings Rat Mode Family
        public List<string> RATModeFamily
        {
            get { return this._ratTModeFamily; }
            set { SetValue(ref _ratTModeFamily, value, "RATModeFamily"); }

        }

        //Device Settings PnPID shared.
        public List<string> PnpIDShared
        {
            get { return this._pnpIDShared; }
            set { SetValue(ref _pnpIDShared, value, "PnpIDShared"); }

        }

        //Device Settings Rat Mode ENabled
        public List<string> RatModeEnabled
        {
            get { return this._ratModeEnabled; }
            set { SetValue(ref _ratModeEnabled, value, "RatModeEnabled"); }

        }

        //Device Settings Enable Radio
        public List<string> RadioEnabled
        {
            get
            { return this._radioEnabled; }
            set
            { 
                SetValue(ref _radioEnabled, value, "RadioEnabled"); 
            }

        }

        //Resume Delay 
        public string ResumeDelay
        {
            get
            {
                // Seconds as text. It starts as Consts.DefaultResumeDelay and is only checked when
                // UpdateDeviceSettigInfo copies it.
                return _resumeDelay;
            }
            set
            {
                SetValue(ref _resumeDelay, value, "ResumeDelay");
            }

            
        }
      

        //Default Network Type.
        public List<string> DefaultNetworkType
        {
            get
            {
                return _defaultNetworkType;
            }
            set
            {
                SetValue(ref _defaultNetworkType, value, "DefaultNetworkType");
            }

        }

        //Device flags
        public Dictionary<string, string> Flags
        {
            get
            {
                return _flags;
            }
            set
            {
                SetValue(ref _flags, value, "Flags");
            }
        }

        public string SelectedPort
        {
            get
            {
                return _selectedPort;
            }
            set
            {
                SetValue(ref _selectedPort, value, "SelectedPort");
            }
        }

        /// <summary>
        /// Reused by every GetFlagValues call, which clears it first.
        /// </summary>
        public List<string> FlagValues
        {
            get
            {
                return _flagValues;
            }
            set
            {
                SetValue(ref _flagValues, value, "FlagValues");
            }
        }
        
        #endregion
    }
}
