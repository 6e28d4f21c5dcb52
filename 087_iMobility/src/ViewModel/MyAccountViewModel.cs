/*
 * Backs a login dialog that shows one account's credential fields (prefix, username, domain,
 * password, pin, token pin, passcode) and writes the user's edits back into the CAccountData it
 * was given. The constructor sets the title, loads contact details from XML, wires the commands,
 * seeds the save flags, registers validators and, on request, loads VPN gateways on the app
 * dispatcher. Each field group gets its visibility, label, read-only state and value from shared
 * helpers that read the matching attribute. Setters go through SetValue, which checks the modify
 * rules and re-validates the form. The commands record an EnumAuthAction in AuthenticationAction
 * and then close the dialog through CloseCommand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Xml.Serialization;
using iMobility.Model;
using iMobility.Util;
using sydeTix.ClientDefinitions;
using sydeTix.Logger;
using sydeTix.galroLor;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Presentation.Threading;
using Utils = iMobility.Util.Utils;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    internal class MyAccountViewModel : BaseWindowViewModel
    {
        #region Property value

        /// <summary>
        /// Bool copies of the "yes"/"no" save-flag attributes. InitValues seeds them, and the
        /// Save*Value setters write them back to the attributes.
        /// </summary>
        private bool _savePassword;
        private bool _savePin;
        private bool _saveTokenPin;
        /// <summary>
        /// Gateway name picked in InitVpnGateways or through SelectedGateway. It stays null when
        /// neither the selected nor the default gateway is in GatewayList.
        /// </summary>
        private string _selGateway;

        private readonly IAppLog _log = new AppLog("", true);
        #endregion

        /// <summary>
        /// A null acctData is replaced by an empty CAccountData. Every getter below can then
        /// dereference AccountData without a null check, and it is never null after this point.
        /// </summary>
        public MyAccountViewModel(EnumAccountFormType formType, CAccountData acctData, bool showVpnGateway = false)
        {
            this.FormType = formType;
            this.AccountData = (acctData == null) ? new CAccountData() : acctData;

            // DisplayText wins when it is set. Otherwise the form type decides: an empty
            // DisplayText with VPNCONNECT_CREDENTIALS gives "VPN Login Information", and any other
            // type gives "Login Information".
            this.FormTitle = !String.IsNullOrEmpty(this.AccountData.DisplayText) ? this.AccountData.DisplayText :
                FormType == EnumAccountFormType.VPNCONNECT_CREDENTIALS ? "VPN Login Information" : "Login Information";

            this.ValidationMode = EnumPropertyValidationMode.All;

            // Stays collapsed unless InitVpnGateways finds at least one gateway.
            this.ShowVpnGateway = Visibility.Collapsed;

            InitContactInformation();

            InitCommands();
            InitValues();
            // Registers the validators only after AccountData is assigned, because each validator
            // lambda reads AccountData when it runs.
            InitValidation();

            if (showVpnGateway)
            {
                // Queued rather than run inline, because InitVpnGateways checks access on
                // App.EpDispatcher and throws when called from any other thread.
                AsyncPerformOperation(InitVpnGateways);
            }

            // The asserted condition is false only when both the TokenPin and the Passcode
            // attributes are shown. An account is expected to present at most one of them.
            Logic.Assert(ShowTokenPin != Visibility.Visible || ShowPasscode != Visibility.Visible, "TokenPin or Passcode should be visible");
        }


        #region Init

        /// <summary>
        /// Searches the custom directory first and the active profile directory second, stopping at
        /// the first that yields contact details. Any exception is logged and swallowed, so
        /// ContactInfo stays null and construction goes on. An exception in the custom stage skips
        /// the profile fallback entirely.
        /// </summary>
        private void InitContactInformation()
        {
            try
            {
                // The locale is built into the name; for example, a locale of "fr-FR" gives
                // "ContactInformation-fr-FR.xml".
                var filename = string.Format("ContactInformation-{0}.xml", sydeTix.galroLor.CurrentUserUtils.GetUserLocale());
                
                // Load contact details from custom dir
                InitContactInformation(filename, "custom", Utils.GetBusVariableValue("CustomDir", true));

                // Fall back on profile dir if custom dir not contain contact information
                if (ContactInfo == null)
                {
                    InitContactInformation(filename, "profile", Utils.GetActiveProfilePath());
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Does nothing when details were already loaded or when the directory is empty or missing.
        /// Inside the directory it tries the localized file first, then the en-US file.
        /// </summary>
        private void InitContactInformation(string filename, string directoryLabel, string directoryPath)
        {
            if (ContactInfo == null && !String.IsNullOrEmpty(directoryPath) && Directory.Exists(directoryPath))
            {
                var filePath = System.IO.Path.Combine(directoryPath, filename);
                bool fExists;
                if (!(fExists = File.Exists(filePath)))
                {
                    _log.Info("Contact information localized file not found. {0}, try looking for default file ContactInformation-en-US.xml.", new object [] { filename });
                    filePath = System.IO.Path.Combine(directoryPath,  "ContactInformation-en-US.xml");
                    fExists = File.Exists(filePath);

                }
                if (fExists)
                {
                    // A null deserialization result leaves ContactInfo null, so the caller still
                    // falls back to the profile directory. A parse exception propagates to the
                    // outer catch instead.
                    ContactInfo = (ContactInformation)new XmlSerializer(typeof(ContactInformation)).Deserialize(SecuredXML.ReadXMLWithReader(filePath));
                    if (ContactInfo != null)
                    {
                        _log.Info("Read contact information from {0} folder.", new object[] { directoryLabel });
                    }
                }
                else
                {
                    _log.Info("Contact Information file not configured in {0} folder." , new object[] {directoryLabel});
                }
            }
        }

        /// <summary>
        /// Only a value equal to "yes", ignoring case, gives true. For example, "YES" gives true
        /// and "1" gives false, while a null or empty value leaves the field at its default of
        /// false.
        /// </summary>
        private void InitValues()
        {
            if (AccountData != null)
            {
                if (AccountData.SavePassword != null && !String.IsNullOrEmpty(AccountData.SavePassword.Value))
                {
                    _savePassword = AccountData.SavePassword.Value.Equals("yes", StringComparison.OrdinalIgnoreCase);
                }

                if (AccountData.SavePin != null && !String.IsNullOrEmpty(AccountData.SavePin.Value))
                {
                    _savePin = AccountData.SavePin.Value.Equals("yes", StringComparison.OrdinalIgnoreCase);
                }

                if (AccountData.SaveTokenPin != null && !String.IsNullOrEmpty(AccountData.SaveTokenPin.Value))
                {
                    _saveTokenPin = AccountData.SaveTokenPin.Value.Equals("yes", StringComparison.OrdinalIgnoreCase);
                }
            }
        }

        /// <summary>
        /// The bus-selected gateway takes precedence over the bus default. Both are matched
        /// case-insensitively, and Find returns the list's own entry. For example, with the list
        /// ["GW-A","GW-B"] and "gw-b" selected, _selGateway becomes "GW-B".
        /// </summary>
        private void InitVpnGateways()
        {
            App.EpDispatcher.VerifyAccess();

            this.GatewayList = VPNGatewayViewModel.GetVpnGateways();
            if (this.GatewayList != null && this.GatewayList.Count > 0)
            {
                this.ShowVpnGateway = Visibility.Visible;

                var selectedGateway = VPNGatewayViewModel.RetrieveSelectedGatewayFromBus();
                var defaultGateway = VPNGatewayViewModel.RetrieveDefaultGatewayFromBus();
                // Assigns the backing field directly rather than going through SelectedGateway.
                // This keeps HasVpnGatewayChanged false, so the initial pick does not count as a
                // user change.
                if ((_selGateway = GatewayList.Find(o => o.Equals(selectedGateway, StringComparison.OrdinalIgnoreCase))) != null)
                {
                    _log.Info("Selected gateway found, using '{0}'", _selGateway);
                }
                else if ((_selGateway = GatewayList.Find(o => o.Equals(defaultGateway, StringComparison.OrdinalIgnoreCase))) != null)
                {
                    _log.Info("Selected gateway not found, using default '{0}'", _selGateway);
                }
                else
                {
                    _log.Error("Neither selected gateway nor default gateway found");
                }
            }
        }
        #endregion

        #region Properties

        public string FormTitle { get; private set; }

        /// <summary>
        /// Gets or sets the format type of the form/dialog.
        /// </summary>
        public EnumAccountFormType FormType { get; private set; }

        /// <summary>
        /// Gets or sets the struct that contains all the network properties. This struct is ultimately passed to CPM.
        /// </summary>
        public CAccountData AccountData { get; private set; }

        /// <summary>
        /// Gets or sets the authentication action to be taken upon closing the failure dialog box.
        /// </summary>
        public EnumAuthAction AuthenticationAction { get; private set; }

        /// <summary>
        /// Gets or sets the contact information to be displayed at the bottom right corner.
        /// </summary>
        public ContactInformation ContactInfo { get; private set; }

        protected override DispatcherEx AsyncDispatcher
        {
            // App.EpDispatcher is also the dispatcher that InitVpnGateways verifies access on.
            get { return App.EpDispatcher; }
        }
        #endregion

        #region AccountData

        /// <summary>
        /// These read straight through with no null guard, relying on the constructor's guarantee
        /// that AccountData is non-null.
        /// </summary>
        public string AccountName
        {
            get { return AccountData.Name; }
        }

        public string AccountDesc
        {
            get { return AccountData.Description; }
        }

        public string AccountDisplayText
        {
            get { return AccountData.DisplayText; }
        }

        #endregion

        #region Attributes Property

        #region helper methods

        /// <summary>
        /// The helpers treat a missing attribute as hidden, unlabeled, not modifiable and
        /// null-valued. Each field group therefore degrades gracefully when the account omits that
        /// attribute.
        /// </summary>
        private Visibility GetVisibility(CAttributeBase attribute)
        {
            if (attribute == null || !attribute.Show)
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        private string GetDisplayText(CAttributeBase attribute)
        {
            if (attribute == null)
            {
                return null;
            }
            return attribute.DisplayText;
        }

        private bool GetAllowModify(CAttributeBase attribute)
        {
            return attribute != null && attribute.AllowModify;
        }

        private string GetValue(CAttributeBase attribute)
        {
            if (attribute == null)
            {
                return null;
            }
            return attribute.Value;
        }

        /// <summary>
        /// The write happens only if the attribute allows modification or the optional predicate
        /// accepts the value. Otherwise it is silently dropped and no notification is raised.
        /// Validating before and after the write means IsValidForm is raised only when overall
        /// validity flips, for example from invalid to valid once the last empty required field is
        /// filled.
        /// </summary>
        private void SetValue<T>(T attribute, string value, string propertyName, Func<T, string, bool> canSetAttributeValue = null) where T : CAttributeBase
        {
            if (GetAllowModify(attribute) || canSetAttributeValue != null && canSetAttributeValue(attribute, value))
            {
                var oldStatus = ValidateProperties();
                attribute.Value = value;
                var newStatus = ValidateProperties();
                if (oldStatus != newStatus)
                {
                    this.OnPropertyChanged("IsValidForm");
                }
                OnPropertyChanged(propertyName);

                return;
            }
        }
        #endregion

        #region Realm

        public Visibility ShowPrefix
        {
            get { return GetVisibility(AccountData.Prefix); }
        }

        public string PrefixDisplayText
        {
            get { return GetDisplayText(AccountData.Prefix); }
        }

        public bool IsPrefixReadOnly
        {
            get { return !AllowEditPrefix; }
        }

        public bool AllowEditPrefix
        {
            get { return GetAllowModify(AccountData.Prefix); }
        }

        public string Prefix
        {
            get { return GetValue(AccountData.Prefix); }
            set { SetValue(AccountData.Prefix, value, "Prefix"); }
        }
        #endregion

        #region Username

        public Visibility ShowUsername
        {
            get { return GetVisibility(AccountData.Username); }
        }

        public string UsernameDisplayText
        {
            get { return GetDisplayText(AccountData.Username); }
        }

        public bool IsUsernameReadOnly
        {
            get { return !AllowEditUsername; }
        }

        public bool AllowEditUsername
        {
            get { return GetAllowModify(AccountData.Username); }
        }

        public string Username
        {
            get { return GetValue(AccountData.Username); }
            set { SetValue(AccountData.Username, value, "Username"); }
        }

        #endregion

        #region Domain

        public Visibility ShowDomain
        {
            get { return GetVisibility(AccountData.Domain); }
        }

        public string DomainDisplayText
        {
            get { return GetDisplayText(AccountData.Domain); }
        }

        public bool IsDomainReadOnly
        {
            get { return !AllowEditDomain; }
        }

        public bool AllowEditDomain
        {
            get { return GetAllowModify(AccountData.Domain); }
        }

        public string Domain
        {
            get { return GetValue(AccountData.Domain); }
            // CanSetDomain lets a domain that is not modifiable still be picked, but only from its
            // DomainValues. For example, with ["CORP","LAB"], "LAB" is stored and "OTHER" is
            // ignored.
            set { SetValue(AccountData.Domain, value, "Domain", CanSetDomain); }
        }

        /// <summary>
        /// Builds a new collection on every read and returns null when the attribute or its values
        /// are missing. When the domain is editable, the current value is appended if the list
        /// lacks it: DomainValues ["CORP"] with Domain "LAB" gives ["CORP","LAB"]. The Contains
        /// check is case-sensitive.
        /// </summary>
        public ObservableCollection<string> DomainList
        {
            get
            {
                ObservableCollection<string> domainList = null;
                if (AccountData.Domain != null && AccountData.Domain.DomainValues != null)
                {
                    domainList = new ObservableCollection<string>(AccountData.Domain.DomainValues);
                    if (AllowEditDomain)
                    {
                        var domain = Domain;
                        if (!String.IsNullOrEmpty(domain) && !domainList.Contains(domain))
                        {
                            domainList.Add(domain);
                        }
                    }
                }
                return domainList;
            }
        }

        /// <summary>
        /// Enabled when the domain may be modified, or when there is at least one predefined value
        /// to choose from.
        /// </summary>
        public bool IsDomainEnabled
        {
            get
            {
                var enabled = AllowEditDomain;
                if (!enabled)
                {
                    var domainList = DomainList;
                    enabled = domainList != null && domainList.Count > 0;
                }
                return enabled;
            }
        }

        /// <summary>
        /// False only when predefined values exist and modification is not allowed, which means the
        /// user must choose from the list. With no values it stays true, even when the attribute is
        /// not modifiable.
        /// </summary>
        public bool IsDomainEditable
        {
            get
            {
                var editable = true;
                var domainList = DomainList;
                if (domainList != null && domainList.Count > 0 && !AllowEditDomain)
                {
                    editable = false;
                }
                return editable;
            }
        }

        /// <summary>
        /// A null attribute or a null value list rejects every value. The match is an exact
        /// Contains on DomainValues.
        /// </summary>
        private static bool CanSetDomain(CDomainData attribute, string domain)
        {
            return attribute != null && attribute.DomainValues != null && attribute.DomainValues.Contains(domain);
        }

        #endregion

        #region Password

        public Visibility ShowPassword
        {
            get { return GetVisibility(AccountData.Password); }
        }

        public string PasswordDisplayText
        {
            get { return GetDisplayText(AccountData.Password); }
        }

        public bool IsPasswordReadOnly
        {
            get { return !AllowEditPassword; }
        }

        public bool AllowEditPassword
        {
            get { return GetAllowModify(AccountData.Password); }
        }

        public string Password
        {
            get { return GetValue(AccountData.Password); }
            set { SetValue(AccountData.Password, value, "Password"); }
        }

        /// <summary>
        /// The save option is visible only when the password field is visible and the SavePassword
        /// attribute is shown as well.
        /// </summary>
        public Visibility ShowSavePassword
        {
            get
            {
                if (ShowPassword != Visibility.Visible)
                {
                    // only show save pwd option when password is shown
                    return Visibility.Collapsed;
                }
                else
                {
                    return GetVisibility(AccountData.SavePassword);
                }
            }
        }

        /// <summary>
        /// Uses the SavePassword attribute's own AllowModify. The pin and token pin counterparts
        /// instead follow the permission of their pin fields.
        /// </summary>
        public bool AllowEditSavePassword
        {
            get { return GetAllowModify(AccountData.SavePassword); }
        }

        /// <summary>
        /// Raises no change notification. When the attribute is absent, the choice is kept only in
        /// the local field and never reaches AccountData.
        /// </summary>
        public bool SavePasswordValue
        {
            get
            {
                return _savePassword;
            }
            set
            {
                _savePassword = value;
                if (AccountData != null && AccountData.SavePassword != null)
                {
                    AccountData.SavePassword.Value = _savePassword ? "yes" : "no";
                }
            }
        }
        #endregion

        #region Pin

        public Visibility ShowPin
        {
            get { return GetVisibility(AccountData.Pin); }
        }

        public string PinDisplayText
        {
            get { return GetDisplayText(AccountData.Pin); }
        }

        public bool IsPinReadOnly
        {
            get { return !AllowEditPin; }
        }

        public bool AllowEditPin
        {
            get { return GetAllowModify(AccountData.Pin); }
        }

        public string Pin
        {
            get { return GetValue(AccountData.Pin); }
            set { SetValue(AccountData.Pin, value, "Pin"); }
        }

        /// <summary>
        /// Collapsed whenever the pin field is hidden, regardless of the SavePin attribute.
        /// </summary>
        public Visibility ShowSavePin
        {
            get
            {
                if (ShowPin != Visibility.Visible)
                {
                    // only show save pin option when pin is shown
                    return Visibility.Collapsed;
                }
                else
                {
                    return GetVisibility(AccountData.SavePin);
                }
            }
        }

        public bool AllowEditSavePin
        {
            get { return AllowEditPin; }
        }

        /// <summary>
        /// Mirrors the bool into SavePin as "yes" or "no", following the same rules as
        /// SavePasswordValue.
        /// </summary>
        public bool SavePinValue
        {
            get
            {
                return _savePin;
            }
            set
            {
                _savePin = value;
                if (AccountData != null && AccountData.SavePin != null)
                {
                    AccountData.SavePin.Value = _savePin ? "yes" : "no";
                }
            }
        }
        #endregion

        #region TokenPin

        public Visibility ShowTokenPin
        {
            get { return GetVisibility(AccountData.TokenPin); }
        }

        public string TokenPinDisplayText
        {
            get { return GetDisplayText(AccountData.TokenPin); }
        }

        public bool IsTokenPinReadOnly
        {
            get { return !AllowEditTokenPin; }
        }

        public bool AllowEditTokenPin
        {
            get { return GetAllowModify(AccountData.TokenPin); }
        }

        public string TokenPin
        {
            get { return GetValue(AccountData.TokenPin); }
            set { SetValue(AccountData.TokenPin, value, "TokenPin"); }
        }

        /// <summary>
        /// Collapsed whenever the token pin field is hidden, regardless of the SaveTokenPin
        /// attribute.
        /// </summary>
        public Visibility ShowSaveTokenPin
        {
            get
            {
                if (ShowTokenPin != Visibility.Visible)
                {
                    // only show save token pin option when token pin is shown
                    return Visibility.Collapsed;
                }
                else
                {
                    return GetVisibility(AccountData.SaveTokenPin);
                }
            }
        }

        public bool AllowEditSaveTokenPin
        {
            get { return AllowEditTokenPin; }
        }

        /// <summary>
        /// Mirrors the bool into SaveTokenPin as "yes" or "no" when that attribute exists.
        /// </summary>
        public bool SaveTokenPinValue
        {
            get
            {
                return _saveTokenPin;
            }
            set
            {
                _saveTokenPin = value;
                if (AccountData != null && AccountData.SaveTokenPin != null)
                {
                    AccountData.SaveTokenPin.Value = _saveTokenPin ? "yes" : "no";
                }
            }
        }
        #endregion

        #region Passcode

        /// <summary>
        /// The passcode has no save option, unlike the password, pin and token pin.
        /// </summary>
        public Visibility ShowPasscode
        {
            get { return GetVisibility(AccountData.Passcode); }
        }

        public string PasscodeDisplayText
        {
            get { return GetDisplayText(AccountData.Passcode); }
        }

        public bool IsPasscodeReadOnly
        {
            get { return !AllowEditPasscode; }
        }

        public bool AllowEditPasscode
        {
            get { return GetAllowModify(AccountData.Passcode); }
        }

        public string Passcode
        {
            get { return GetValue(AccountData.Passcode); }
            set { SetValue(AccountData.Passcode, value, "Passcode"); }
        }
        #endregion

        #endregion

        #region Vpn gateway Property

        public Visibility ShowVpnGateway { get; private set; }
        /// <summary>
        /// Set by the SelectedGateway setter and never reset to false within this class.
        /// </summary>
        public bool HasVpnGatewayChanged { get; private set; }
        /// <summary>
        /// Null until InitVpnGateways runs, and also when gateway loading was not requested.
        /// </summary>
        public List<string> GatewayList { get; private set; }

        public string SelectedGateway
        {
            get { return _selGateway; }
            set
            {
                // Marks the gateway as changed only when the base SetValue reports that the stored
                // value changed.
                if (SetValue(ref _selGateway, value, "SelectedGateway"))
                {
                    HasVpnGatewayChanged = true;
                }
            }
        }

        #endregion

        protected override void CleanUp()
        {
        }

        /// <summary>
        /// Each command ignores its parameter and calls the matching method below.
        /// </summary>
        private void InitCommands()
        {
            SaveCommand = new RelayCommand(param => Save());
            ConnectCommand = new RelayCommand(param => Connect());
            RepeatConnectCommand = new RelayCommand(param => RepeatConnection());
        }

        #region Command

        public RelayCommand SaveCommand { get; private set; }

        public RelayCommand ConnectCommand { get; private set; }

        public RelayCommand RepeatConnectCommand { get; private set; }

        /// <summary>
        /// Unlike Connect, this does not re-check IsValidForm before closing.
        /// </summary>
        public void Save()
        {
            AuthenticationAction = EnumAuthAction.ProceedToSave;
            CloseCommand.Execute(null);
        }

        /// <summary>
        /// On invalid input, FormStatus is set and the dialog stays open with AuthenticationAction
        /// unchanged. Only a valid form records ProceedToConnect and closes.
        /// </summary>
        public void Connect()
        {
            _log.Info("Connection to network started.");

            //Validate once again to check for password and token length
            if (!IsValidForm)
            {
                FormStatus = EnumFormStatus.INVALID_INPUT;
                return;
            }

            AuthenticationAction = EnumAuthAction.ProceedToConnect;
            CloseCommand.Execute(null);
        }

        /// <summary>
        /// Follows the same validation gate as Connect, but records RepeatAuthentication.
        /// </summary>
        public void RepeatConnection()
        {
            _log.Info("Repeat connection to network started.");

            //Validate once again to check for password and token length
            if (!IsValidForm)
            {
                FormStatus = EnumFormStatus.INVALID_INPUT;
                return;
            }

            AuthenticationAction = EnumAuthAction.RepeatAuthentication;
            CloseCommand.Execute(null);
        }

        #endregion

        #region Validation
        
        /// <summary>
        /// The base validators run first, and the length check applies only when they report no
        /// error. A 16-character password gives PASSWORD_LONG, while one of 15 characters passes.
        /// Error is updated as a side effect of every lookup.
        /// </summary>
        public override string this[string propertyName]
        {
            get
            {
                this.Error = base[propertyName];
                if (this.Error == null)
                {
                    switch (propertyName)
                    {
                        case "Password":
                            if (Password != null && Password.Length > 15)
                            {
                                this.Error = PASSWORD_LONG;
                            }
                            break;
                    }
                }
                return this.Error;
            }
        }

        #region attribute validation

        /// <summary>
        /// The error values are codes equal to their constant names, not display text.
        /// </summary>
        private const string USERNAME_EMPTY = "USERNAME_EMPTY";
        private const string USERNAME_INVALID = "USERNAME_INVALID";
        private const string PASSWORD_EMPTY = "PASSWORD_EMPTY";
        private const string PASSWORD_LONG = "PASSWORD_LONG";
        private const string DOMAIN_EMPTY = "DOMAIN_EMPTY";
        private const string PIN_EMPTY = "PIN_EMPTY";
        private const string TOKENPIN_EMPTY = "TOKENPIN_EMPTY";
        private const string PASSCODE_EMPTY = "PASSCODE_EMPTY";

        /// <summary>
        /// Each lambda ignores its argument and validates the current AccountData attribute. Prefix
        /// gets no validator.
        /// </summary>
        private void InitValidation()
        {
            SetPropertyValidator(o => ValidateAccountData(AccountData.Username, USERNAME_EMPTY), "Username");
            SetPropertyValidator(o => ValidateAccountData(AccountData.Domain, DOMAIN_EMPTY), "Domain");
            SetPropertyValidator(o => ValidateAccountData(AccountData.Password, PASSWORD_EMPTY), "Password");
            SetPropertyValidator(o => ValidateAccountData(AccountData.Pin, PIN_EMPTY), "Pin");
            SetPropertyValidator(o => ValidateAccountData(AccountData.TokenPin, TOKENPIN_EMPTY), "TokenPin");
            SetPropertyValidator(o => ValidateAccountData(AccountData.Passcode, PASSCODE_EMPTY), "Passcode");
        }

        /// <summary>
        /// A hidden or missing attribute never produces an error. A visible one fails when empty,
        /// and a username also fails when the domain HasDomain and the value contains '@'. For
        /// example, "user@corp" with a domain present gives USERNAME_INVALID.
        /// </summary>
        private string ValidateAccountData(CAttributeBase attribute, string emptyErrorCode)
        {
            string error = null;
            if (GetVisibility(attribute) == Visibility.Visible)
            {
                var val = GetValue(attribute);
                if (String.IsNullOrEmpty(val))
                {
                    error = emptyErrorCode;
                }
                else if (attribute is CUsernameData && AccountData.Domain != null && AccountData.Domain.HasDomain && val.IndexOf('@') >= 0)
                {
                    error = USERNAME_INVALID;
                }
            }
            // Stores the result in Error as well as returning it, so the last validated field's
            // error replaces any earlier one.
            return Error = error;
        }
        #endregion

        #endregion
    }
}
