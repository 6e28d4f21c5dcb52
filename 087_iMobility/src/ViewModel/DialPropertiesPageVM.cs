/*
 * Backs a dial-properties window that edits outside-line access, call-waiting disabling, tone or
 * pulse dialing, country, area code and area-code rule, and shows a preview of the resulting dial
 * string. Loading, preview and saving run on the dial dispatcher. That work writes backing fields
 * directly and then posts OnAllPropertiesChanged or FinishInit to the window's Dispatcher so the
 * controls refresh. A global flag read at load time picks the mode: global edits only the stored
 * properties, while pop-specific takes country and area code from the selected pop and builds a
 * preview. Saving merges the form onto the stored properties and closes the window once the write
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using iMobility.Model;
using iMobility.Util;
using sydeTix.Logger;
using sydeTix.DialSDK;
using sydeTix.ClientDefinitions;
using sydeTix.Presentation.Threading;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    class DialPropertiesPageVM : BaseWindowViewModel
    {
        #region Data Members

        /// <summary>
        /// Hold the logger
        /// </summary>
        private readonly IAppLog _log = new AppLog("", true);

        /// <summary>
        /// Hold the access for outside line dial property string
        /// </summary>
        private string _accessOutsideLineDial;

        /// <summary>
        /// holds the disable call waiting list
        /// </summary>
        private IList<string> _disableCallWaiting;

        /// <summary>
        /// holds the selected disable call waiting value
        /// </summary>
        private String _selectedDisableCallWaiting;

        /// <summary>
        /// holds the selected dial tone option
        /// </summary>
        private EnumTonePulse _selectedDialTonePulse;

        /// <summary>
        /// holds the status of same location check box
        /// </summary>
        private bool _dialSameLocation;

        /// <summary>
        /// Holds the country list
        /// </summary>
        private IList<string> _countryList;

        /// <summary>
        /// holds the selected country value
        /// </summary>
        private String _selectedCountry;

        /// <summary>
        /// Holds the flag denoting the enabling and disabling of Country combo
        /// </summary>
        private bool _isCountryComboEnabled;

        /// <summary>
        /// holds the area Code string
        /// </summary>
        private string _areaCode;

        /// <summary>
        /// Holds the flag denoting the enabling and disabling of area code
        /// </summary>
        private bool _isAreaCodeEnabled;

        /// <summary>
        /// The list of area code rule
        /// </summary>
        private IList<string> _areaCodeRule;

        /// <summary>
        /// Holds the selected area code rule
        /// </summary>
        private EnumAreaCodeRule _selectedAreaCodeRule;

        /// <summary>
        /// Holds the flag denoting the enabling and disabling of area code rule
        /// </summary>
        private bool _isAreaCodeRuleEnabled;

        /// <summary>
        /// holds the dial number used
        /// </summary>
        private string _dialNumber;

        /// <summary>
        /// Holds the DialSDK instance
        /// </summary>
        private readonly IDialMgr _dialSDK = new DialMgr();

        /// <summary>
        ///  Holds the pop selected by the user for invocation
        /// </summary>
        private CDialPop _selectedPop;

        /// <summary>
        /// Holds the properties formed by this form
        /// </summary>
        private readonly CDialProperties _formedDialProps = new CDialProperties();

        /// <summary>
        /// Holds the flag denoting whether the activation of this window is global invocation or not
        /// </summary>
        private bool _isGlobalInvocation;

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public DialPropertiesPageVM()
        {
            // The status stays INITIALIZING while InitSettings runs. InitSettings ends by posting
            // FinishInit to this window's Dispatcher.
            FormStatus = EnumFormStatus.INITIALIZING;

            InitCommands();
            // Loading is queued, not run, so the constructor returns before any setting is read.
            // Until then the properties show null or default values.
            DialDispatcher.BeginInvoke((Action)InitSettings);
        }

        #endregion

        #region Properties

        public string AccessOutsideLineDial
        {
            get { return _accessOutsideLineDial; }
            set { SetValue<string>(ref _accessOutsideLineDial, value, () => this.AccessOutsideLineDial); }
        }

        public IList<string> DisableCallWaiting
        {
            get { return _disableCallWaiting; }
            set
            {
                SetValue<IList<string>>(ref _disableCallWaiting, value, () => this.DisableCallWaiting);
            }
        }

        public string SelectedDisableCallWaiting
        {
            get { return _selectedDisableCallWaiting; }
            set
            {
                // The preview is rebuilt only when the value actually changes. UpdateDialString
                // moves itself onto the dial dispatcher when it is called from the UI thread.
                if (SetValue<string>(ref _selectedDisableCallWaiting, value, () => this.SelectedDisableCallWaiting))
                {
                    UpdateDialString();
                }
            }
        }

        public EnumTonePulse SelectedDialTonePulse
        {
            get { return _selectedDialTonePulse; }
            set { SetValue<EnumTonePulse>(ref _selectedDialTonePulse, value, () => this.SelectedDialTonePulse); }
        }

        public bool DialSameLocation
        {
            get { return _dialSameLocation; }
            set
            {
                if (SetValue<bool>(ref _dialSameLocation, value, () => this.DialSameLocation))
                {
                    // Toggling this locks or unlocks the country and area-code fields. When same
                    // location is turned on, those fields are also refilled from the pop or
                    // cleared.
                    DialDispatcher.BeginInvoke((Action)UpdateIsAreaCodeRuleEnabled);
                }
            }
        }

        public IList<string> CountryList
        {
            get { return _countryList; }
            set { SetValue<IList<string>>(ref _countryList, value, () => this.CountryList); }
        }

        public String SelectedCountry
        {
            get { return _selectedCountry; }
            set
            {
                if (SetValue<string>(ref _selectedCountry, value, () => this.SelectedCountry))
                {
                    DialDispatcher.BeginInvoke(new Action(() =>                       
                     {
                         // The lookup uses the display name. An unmatched name is only logged, and
                         // the preview keeps its previous value.
                         DialCountry country = DialUtil.GetCountryByName(this._selectedCountry);
                         if (country == null)
                         {
                             _log.Info("Selected Country item is null");
                         }
                         else
                         {
                             // The field is set without a notification. The UI picks it up through
                             // the OnAllPropertiesChanged that UpdateDialString posts next.
                             _isAreaCodeRuleEnabled = _dialSDK.IsAreaCodeRuleSupported(country.TapiCode);
                             _log.Info("Selected Country: {0}", country.Name);
                             UpdateDialString();
                         }
                     }));
                }
            }
        }

        public string AreaCode
        {
            get { return _areaCode; }
            set { SetValue<string>(ref _areaCode, value, () => this.AreaCode); }
        }

        public IList<string> AreaCodeRule
        {
            get { return _areaCodeRule; }
            set { SetValue<IList<string>>(ref _areaCodeRule, value, () => this.AreaCodeRule); }
        }

        public EnumAreaCodeRule SelectedAreaCodeRule
        {
            get { return _selectedAreaCodeRule; }
            set
            {
                if (SetValue<EnumAreaCodeRule>(ref _selectedAreaCodeRule, value, () => this.SelectedAreaCodeRule))
                {
                    // Queued on the dial dispatcher because the preview calls the dial SDK.
                    DialDispatcher.BeginInvoke((Action)UpdateDialString);
                }
            }
        }

        public bool IsAreaCodeRuleEnabled
        {
            get { return _isAreaCodeRuleEnabled; }
            set { SetValue<bool>(ref _isAreaCodeRuleEnabled, value, () => this.IsAreaCodeRuleEnabled); }
        }

        public bool IsCountryComboEnabled
        {
            get { return _isCountryComboEnabled; }
            set
            {
                SetValue<bool>(ref _isCountryComboEnabled, value, () => this.IsCountryComboEnabled);
            }
        }

        public bool IsAreaCodeEnabled
        {
            get { return _isAreaCodeEnabled; }
            set
            {
                SetValue<bool>(ref _isAreaCodeEnabled, value, () => this.IsAreaCodeEnabled);
            }
        }

        public string DialNumber
        {
            get { return _dialNumber; }
            set { SetValue<string>(ref _dialNumber, value, () => this.DialNumber); }
        }

        public CDialPop SelectedPop
        {
            get { return _selectedPop; }
            // Raises no change notification, unlike the other properties.
            set { _selectedPop = value; }
        }

        public bool IsGlobalInvocation
        {
            get { return _isGlobalInvocation; }
            set { SetValue<bool>(ref _isGlobalInvocation, value, () => this.IsGlobalInvocation); }
        }

        /// <summary>
        /// The dispatcher used for dial operations
        /// </summary>
        private static DispatcherEx DialDispatcher
        {
            // Every dial SDK call in this class goes through this one shared application
            // dispatcher.
            get { return App.DialDispatcher; }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Creates the commands of this page
        /// </summary>
        private void InitCommands()
        {
            DefaultCommand = new RelayCommand(o => OnDefaultCommand());
            SaveCommand = new RelayCommand(o => OnSaveCommand());
        }

        public RelayCommand DefaultCommand { get; private set; }
        public RelayCommand SaveCommand { get; private set; }

        /// <summary>
        /// Default command's handler
        /// </summary>
        private void OnDefaultCommand()
        {
            FormStatus = EnumFormStatus.INITIALIZING;
            // Reloads the stored settings on the dial dispatcher. Any edit the user has not saved
            // is overwritten.
            DialDispatcher.BeginInvoke((Action)InitSettings);
        }

        /// <summary>
        /// Save command's handler
        /// </summary>
        private void OnSaveCommand()
        {
            DialDispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    // Starts from the stored properties, so values this form does not edit are
                    // kept unchanged.
                    CDialProperties formedDP = _dialSDK.GetDialProperties();
                    formedDP.Access = _accessOutsideLineDial;

                    // An empty selection, the first combo entry, turns call-waiting disabling off.
                    // In that case the stored CallWaiting prefix is left as it was.
                    if (String.IsNullOrEmpty(_selectedDisableCallWaiting))
                    {
                        formedDP.DisableCallWaiting = false;
                    }
                    else
                    {
                        formedDP.DisableCallWaiting = true;
                        formedDP.CallWaiting = _selectedDisableCallWaiting;
                    }

                    formedDP.DialTonePulse = (Int32)_selectedDialTonePulse;


                    // With same location, only the area-code rule is taken from the form. The
                    // stored country and area code are kept.
                    if (_dialSameLocation)
                    {
                        formedDP.SameLocation = true;
                        formedDP.AreaCodeRule = (Int32)_selectedAreaCodeRule;
                        _log.Info("Dial properties set as Dialing from same location");
                    }
                    else
                    {
                        formedDP.SameLocation = false;
                        // If the selected name does not resolve, the lookup falls back to the
                        // stored country code. For example, a null selection keeps the saved
                        // country.
                        DialCountry country = DialUtil.GetCountryByName(_selectedCountry) ?? DialUtil.GetCountryByCode(formedDP.Country);
                        if (country != null)
                        {
                            formedDP.Country = country.Code;
                            formedDP.TapiCode = country.TapiCode;
                        }
                        // An empty area code keeps the stored one. Text like "02a" or a number too
                        // large for Int32 makes Parse throw. The catch below then reports it, and
                        // nothing is saved.
                        if (!string.IsNullOrEmpty(_areaCode))
                        {
                            formedDP.AreaCode = Int32.Parse(_areaCode);
                            formedDP.strAreaCode = _areaCode;
                        }
                        formedDP.AreaCodeRule = (Int32)_selectedAreaCodeRule;


                        // Records the values about to be saved. This happens only when not dialing
                        // from the same location.
                        _log.Error("Selected Country={0}, DialTone={1}, DisableCallwaiting={2}, Access={3}, " +
                            "AreaCode={4}, AreaCodeRule={5}", (country == null ? "<none>" : country.Name),
                            _selectedDialTonePulse, formedDP.CallWaiting, formedDP.Access,
                            formedDP.AreaCode, formedDP.AreaCodeRule);
                    }

                    // Only after this write succeeds is the window closed. If it throws, control
                    // goes to the catch.
                    _dialSDK.SetDialProperties(formedDP);

                    // The window is closed only after the save has finished.
                    Dispatcher.BeginInvoke(new Action(() => CloseCommand.Execute(null)));
                }
                catch (Exception e)
                {
                    _log.Error(e);
                    // The page stays open, and the failed save is reported to the user.
                    Dispatcher.BeginInvoke(new Action(() => MessageBoxToast.Show(e.Message, Utils.ProductTitle, icon: MessageBoxImage.Error)));
                }
            }));

        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Initializes all the settings of the controls in this window as Stored or Default
        /// </summary>
        private void InitSettings()
        {
            try
            {
                // Fields are assigned directly on the dial dispatcher. Bound controls see them
                // only after the later OnAllPropertiesChanged or FinishInit.
                _countryList = _dialSDK.GetCountryList();
                _isGlobalInvocation = DialUtil.Instance.GlobalDialProperties;

                CDialProperties dialProperties = _dialSDK.GetDialProperties();

                // Fills the call-waiting list before either mode-specific setup, so both modes
                // share it.
                PopulateCallWaitingCombo(dialProperties);

                if (_isGlobalInvocation)
                {
                    InitializeAsGlobal(dialProperties);
                }
                else
                {
                    InitializeAsPopSpecific(dialProperties);
                }
                // Runs after the mode setup and overrides its enable flags. When same location is
                // on, it also replaces country and area code. It then refreshes the preview.
                UpdateIsAreaCodeRuleEnabled();
            }
            catch (Exception e) { _log.Error(e); }
            // This sits outside the try, so FinishInit is posted even when loading failed.
            Dispatcher.BeginInvoke(new Action(FinishInit));
        }

        /// <summary>
        /// Populates the call waiting combo
        /// </summary>
        /// <param name="dialProperties"></param>
        private void PopulateCallWaitingCombo(CDialProperties dialProperties)
        {
            // Must run on the dial dispatcher thread, like the other loaders.
            DialDispatcher.VerifyAccess();
            List<String> cwList = new List<String>();
            // The empty first entry stands for not disabling call waiting. OnSaveCommand and
            // UpdateDialString both treat an empty selection that way.
            cwList.Add(String.Empty);
            cwList.Add("*70,");
            cwList.Add("1170,");
            cwList.Add("70#,");

            if (dialProperties.DisableCallWaiting)
            {
                // The stored prefix becomes the selection even if it is none of the listed
                // entries.
                _selectedDisableCallWaiting = dialProperties.CallWaiting;
            }
            else
            {
                _selectedDisableCallWaiting = String.Empty;
            }
            // Exposed read-only, so bindings cannot change the option list.
            _disableCallWaiting = cwList.AsReadOnly();
        }

        /// <summary>
        /// Initializes the form for Pop-specific invocation 
        /// </summary>
        /// <param name="dialProperties"></param>
        private void InitializeAsPopSpecific(CDialProperties dialProperties)
        {
            // Every later step here uses this pop. If the pop or its country lookup is null, the
            // exception is caught by InitSettings, and the remaining fields stay unset.
            _selectedPop = DialUtil.Instance.SelectedPop;

            // When same location is on, the enable flags are not set here.
            // UpdateIsAreaCodeRuleEnabled clears them right after.
            if (dialProperties.SameLocation)
            {
                _dialSameLocation = true;
            }
            else
            {
                _isCountryComboEnabled = true;
                _isAreaCodeEnabled = true;
                _dialSameLocation = false;
            }

            // Country and area code come from the pop, not from the stored dial properties.
            _selectedCountry = _dialSDK.GetCountryByCode(_selectedPop.CountryCode).Name;
            _areaCode = _selectedPop.AreaCode;
            _selectedDialTonePulse = (EnumTonePulse)dialProperties.DialTonePulse;
            _accessOutsideLineDial = dialProperties.Access;
            _selectedAreaCodeRule = (EnumAreaCodeRule)dialProperties.AreaCodeRule;

            // Builds a first preview. InitSettings refreshes it again through
            // UpdateIsAreaCodeRuleEnabled.
            UpdateDialString();
        }

        /// <summary>
        /// Initializes the form for global invocation
        /// </summary>
        /// <param name="dialProperties"></param>
        private void InitializeAsGlobal(CDialProperties dialProperties)
        {
            // Global mode has no pop. Country and area code are taken only from the stored
            // properties.
            DialDispatcher.VerifyAccess();
            _accessOutsideLineDial = dialProperties.Access;

            _selectedDialTonePulse = (EnumTonePulse)dialProperties.DialTonePulse;
            _selectedAreaCodeRule = (EnumAreaCodeRule)dialProperties.AreaCodeRule;

            if (dialProperties.SameLocation == true)
            {
                _dialSameLocation = true;
            }
            else
            {
                string country = String.Empty;
                _dialSameLocation = false;
                // With no stored country, the area code is cleared and the rule is disabled.
                // _selectedCountry keeps its previous value.
                if (String.IsNullOrEmpty(dialProperties.Country))
                {
                    _areaCode = String.Empty;
                    _isAreaCodeRuleEnabled = false;
                }
                else
                {
                    country = dialProperties.Country;
                    _areaCode = dialProperties.strAreaCode;
                    
                    // A stored code that matches no known country leaves the country unselected.
                    DialCountry countryItem = DialUtil.GetCountryByCode(country);
                    if (countryItem != null)
                    {
                        _selectedCountry = countryItem.Name;
                        _isAreaCodeRuleEnabled = countryItem.IsAreaCodeRuleSupported;
                    }
                    else
                    {
                        _selectedCountry = null;
                        _isAreaCodeRuleEnabled = false;
                    }
                }
            }
            // These flags mirror SameLocation. When called from InitSettings,
            // UpdateIsAreaCodeRuleEnabled overwrites them right after: false with same location,
            // true without.
            _isCountryComboEnabled = dialProperties.SameLocation;
            _isAreaCodeEnabled = dialProperties.SameLocation;
        }

        /// <summary>
        /// With same location, it locks the country and area-code fields and refills them.
        /// Pop-specific mode uses the pop's country and area code. Global mode clears both, which
        /// leaves countryItem null, so the area-code rule is disabled. Without same location, it
        /// only unlocks the fields and leaves the rule flag as it was. In every case it then
        /// refreshes the preview.
        /// </summary>
        private void UpdateIsAreaCodeRuleEnabled()
        {
            DialDispatcher.VerifyAccess();
            if (_dialSameLocation)
            {
                _isCountryComboEnabled = false;
                _isAreaCodeEnabled = false;

                DialCountry countryItem = null;
                if (_isGlobalInvocation)
                {
                    _selectedCountry = string.Empty;
                    _areaCode = string.Empty;
                }
                else
                {
                    countryItem = DialUtil.GetCountryByCode(_selectedPop.CountryCode);
                    // The pop's country must resolve here, because Name is read without a null
                    // check.
                    _selectedCountry = countryItem.Name;
                    _areaCode = _selectedPop.AreaCode;
                }

                _isAreaCodeRuleEnabled = countryItem != null && countryItem.IsAreaCodeRuleSupported;
            }
            else
            {
                _isCountryComboEnabled = true;
                _isAreaCodeEnabled = true;
            }

            UpdateDialString();
        }

        /// <summary>
        /// Updates the dial string shown to the user
        /// </summary>
        internal void UpdateDialString()
        {
            // Global mode has no pop, so no dial string is built. Only a refresh is posted.
            if (_isGlobalInvocation)
            {
                Dispatcher.BeginInvoke(new Action(OnAllPropertiesChanged));
                return;
            }
            // Called from another thread, it requeues itself on the dial dispatcher and returns.
            // The work below then runs there.
            if (!DialDispatcher.CheckAccess())
            {
                DialDispatcher.BeginInvoke(new Action(UpdateDialString));
                return;
            }

            DialDispatcher.VerifyAccess();

            // A single CDialProperties instance is refilled on each call from the current fields.
            // Nothing from an earlier call survives except values this method does not set.
            _formedDialProps.SameLocation = _dialSameLocation;
            _formedDialProps.strAreaCode = _areaCode;
            _formedDialProps.DisableCallWaiting = !string.IsNullOrEmpty(_selectedDisableCallWaiting);
            _formedDialProps.CallWaiting = _selectedDisableCallWaiting;

            DialCountry countryItem = DialUtil.GetCountryByName(_selectedCountry);

            _formedDialProps.Access = _accessOutsideLineDial;
            _formedDialProps.DialTonePulse = (Int32)_selectedDialTonePulse;
            _formedDialProps.AreaCodeRule = (Int32)_selectedAreaCodeRule;

            // The TAPI code of the pop's country is the fallback used in both branches below.
            int tapiCode = _dialSDK.GetTapiCode(_selectedPop.CountryCode);
            // With same location, the TAPI code always comes from the pop. Country is the selected
            // name's code, or empty if the name does not resolve.
            if (_dialSameLocation)
            {
                _formedDialProps.TapiCode = tapiCode;
                _formedDialProps.Country = (countryItem == null ? string.Empty : countryItem.Code);
            }
            else
            {
                // Otherwise a resolved selection supplies both code and TAPI code. An unresolved
                // name sends an empty country with the pop's TAPI code.
                if (countryItem != null)
                {
                    _formedDialProps.Country = countryItem.Code;
                    _formedDialProps.TapiCode = countryItem.TapiCode;
                }
                else
                {
                    _formedDialProps.Country = string.Empty;
                    _formedDialProps.TapiCode = tapiCode;
                }
            }

            if (_selectedPop != null)
            {
                string dialString = _dialSDK.GetDialString(_formedDialProps, _selectedPop.PopID);
                // An empty result from the SDK keeps the previously shown dial number.
                if (!String.IsNullOrEmpty(dialString))
                {
                    _dialNumber = dialString;
                }
            }
            // Posts the refresh to the window's Dispatcher, so all the directly written fields
            // reach the bound controls together.
            Dispatcher.BeginInvoke(new Action(OnAllPropertiesChanged));
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Nothing is released here. The dial SDK instance and the dispatchers are left as they
        /// are.
        /// </summary>
        protected override void CleanUp()
        {
        }
        #endregion
    }
}
