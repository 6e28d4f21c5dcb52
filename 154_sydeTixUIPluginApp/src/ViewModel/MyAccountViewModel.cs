/*
 * Backs a login form for one account's credentials. It wraps a CAccountData and exposes each of
 * its attributes (prefix, username, domain, password, PIN, token PIN, passcode) as bindable
 * visibility, label, read-only flag and value properties. The constructor wires commands, reads
 * the stored save flags, registers per-field validators and can load a VPN gateway list. Field
 * setters route through SetValue, which writes into the attribute only when editing is allowed.
 * The Save, Connect and RepeatConnect commands record the chosen outcome in AuthenticationAction
 * and then run CloseCommand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

using sydeTix.Logger;
using sydeTix.ClientDefinitions;
using sydeTix.Presentation.ComponentModel;
namespace sydeTix.UIPluginApp.ViewModel
{
    /// <summary>
    /// View Model for MyAccount
    /// </summary>
    internal class MyAccountViewModel : BaseWindowViewModel
    {
        #region Constants
        /* CMyAccountError */
        private const string USERNAME_EMPTY = "USERNAME_EMPTY";
        /// <summary>
        /// Error codes are returned as plain code strings, not user text. This code marks a
        /// username containing '@' while a separate domain is in effect.
        /// </summary>
        private const string USERNAME_INVALID = "USERNAME_INVALID";

        private const string PASSWORD_EMPTY = "PASSWORD_EMPTY";
        /// <summary>
        /// Returned by the indexer when a password longer than 15 characters has passed the base
        /// validation.
        /// </summary>
        private const string PASSWORD_LONG = "PASSWORD_LONG";

        private const string DOMAIN_EMPTY = "DOMAIN_EMPTY";
        private const string PIN_EMPTY = "PIN_EMPTY";
        private const string TOKENPIN_EMPTY = "TOKENPIN_EMPTY";
        private const string PASSCODE_EMPTY = "PASSCODE_EMPTY";
        #endregion Constants

        #region Variables
        /// <summary>
        /// Logger used for the connection commands and for reporting which VPN gateway was picked.
        /// </summary>
        readonly IAppLog _log = new AppLog("", true);

        /// <summary>
        /// Cached booleans for the "yes"/"no" save flags; InitValues fills them once and the
        /// SaveXxxValue setters keep the attribute strings in step.
        /// </summary>
        private bool _savePassword;
        private bool _savePin;
        private bool _saveTokenPin;

        /// <summary>
        /// Backing field for SelectedGateway. InitVpnGateways assigns it directly, so the initial
        /// pick raises no notification and does not set HasVpnGatewayChanged.
        /// </summary>
        private string _selGateway;
        #endregion Variables

        #region Constructors
        /// <summary>
        /// The form title and field layout come from formType and acctData. The gateway combo stays
        /// hidden unless showVpnGateway is true and gateways are found.
        /// </summary>
        public MyAccountViewModel(EnumAccountFormType formType, CAccountData acctData, bool showVpnGateway = false)
        {
            string formTitleVpnlogin = "VPN Login Information";
            string formTitleSimplifiedLogin = "Login Information";

            FormType = formType;
            // A null acctData becomes an empty CAccountData, so later AccountData.X reads never
            // dereference null. Individual attributes may still be null; the Get helpers handle
            // that.
            AccountData = acctData ?? new CAccountData();

            // The title from the account data wins when it is non-empty. Otherwise
            // VPNCONNECT_CREDENTIALS gives "VPN Login Information" and every other form type gives
            // "Login Information".
            FormTitle = !string.IsNullOrEmpty(AccountData.DisplayText) ? AccountData.DisplayText :
                        (FormType == EnumAccountFormType.VPNCONNECT_CREDENTIALS ? formTitleVpnlogin : formTitleSimplifiedLogin);

            ValidationMode = EnumPropertyValidationMode.PropertyChanged;
            // Starts collapsed; only InitVpnGateways turns it visible, and only after a non-empty
            // list has been retrieved.
            ShowVpnGateway = Visibility.Collapsed;

            InitCommands();
            InitValues();
            InitValidation();  
            if(showVpnGateway)
            {
                InitVpnGateways();
            }
        }

        /// <summary>
        /// One validator is registered per bound property name. Each lambda ignores its argument
        /// and reads AccountData when it is evaluated, so it always checks the attribute's current
        /// value.
        /// </summary>
        private void InitValidation()
        {
            SetPropertyValidator((o) => ValidateAccountData(AccountData.Username, USERNAME_EMPTY), "Username");
            SetPropertyValidator((o) => ValidateAccountData(AccountData.Domain, DOMAIN_EMPTY), "Domain");
            SetPropertyValidator((o) => ValidateAccountData(AccountData.Password, PASSWORD_EMPTY), "Password");
            SetPropertyValidator((o) => ValidateAccountData(AccountData.Pin, PIN_EMPTY), "Pin");
            SetPropertyValidator((o) => ValidateAccountData(AccountData.TokenPin, TOKENPIN_EMPTY), "TokenPin");
            SetPropertyValidator((o) => ValidateAccountData(AccountData.Passcode, PASSCODE_EMPTY), "Passcode");   
        }

        /// <summary>
        /// Hidden attributes (null or Show false) never produce an error. For a visible one, an
        /// empty value gives emptyErrorCode. A username is also rejected when a domain with
        /// HasDomain set exists and the name has '@': "bob@corp" with a domain gives
        /// USERNAME_INVALID.
        /// </summary>
        private string ValidateAccountData(CAttributeBase attribute, string emptyErrorCode)
        {
            string error = null;

            if (GetVisibility(attribute) == Visibility.Visible)
            {
                string val = GetValue(attribute);
                if (string.IsNullOrEmpty(val))
                {
                    error = emptyErrorCode;
                }
                else if (attribute is CUsernameData && AccountData.Domain != null && AccountData.Domain.HasDomain
                        && val.IndexOf('@') >= 0)
                {
                    error = MyAccountViewModel.USERNAME_INVALID;
                }
            }

            // The result is also stored in Error, so Error holds the outcome of whichever
            // validator ran last.
            return (Error = error);
        }
        #endregion Constructors

        #region Methods

        private void InitCommands()
        {
            // Save is bound without any validity check, unlike Connect and RepeatConnection.
            SaveCommand = new RelayCommand((param) => Save());
            ConnectCommand = new RelayCommand((param) => Connect());
            RepeatConnectCommand = new RelayCommand((param) => RepeatConnection());
        }

        private void InitValues()
        {
            if (AccountData != null)
            {
                 // Only "yes" in any letter case sets the flag. A missing attribute, an empty
                 // value or any other text leaves it false.
                 if (AccountData.SavePassword != null && !string.IsNullOrEmpty(AccountData.SavePassword.Value))
                {
                    _savePassword = AccountData.SavePassword.Value.Equals("yes", StringComparison.OrdinalIgnoreCase);
                }

                if (AccountData.SavePin != null && !string.IsNullOrEmpty(AccountData.SavePin.Value))
                {
                    _savePin = AccountData.SavePin.Value.Equals("yes", StringComparison.OrdinalIgnoreCase);
                }

                if (AccountData.SaveTokenPin != null && !string.IsNullOrEmpty(AccountData.SaveTokenPin.Value))
                {
                    _saveTokenPin = AccountData.SaveTokenPin.Value.Equals("yes", StringComparison.OrdinalIgnoreCase);
                }                 
            }
        }

        private void InitVpnGateways()
        {
            // Gateways are only shown when the list is non-null and non-empty. A null or empty
            // list leaves ShowVpnGateway collapsed and _selGateway null.
            GatewayList = VPNGatewayViewModel.GetVpnGateways();
            if(GatewayList != null && GatewayList.Count > 0)
            {
                ShowVpnGateway = Visibility.Visible;

                string selectedGateway = VPNGatewayViewModel.RetrieveSelectedGatewayFromBus();
                string defaultGateway = VPNGatewayViewModel.RetrieveDefaultGatewayFromBus();
            
                // The assignment inside the condition keeps the list's own spelling of the match.
                // Matching ignores case, so a stored "GW1" picks list entry "gw1". The selected
                // gateway is preferred, then the default; if neither matches, _selGateway ends up
                // null.
                if((_selGateway = GatewayList.Find((o)=>o.Equals(selectedGateway, StringComparison.OrdinalIgnoreCase))) != null)
                {
                    _log.Info("Selected gateway found, using '{0}'", _selGateway);
                }
                else if ((_selGateway = GatewayList.Find((o) => o.Equals(defaultGateway, StringComparison.OrdinalIgnoreCase))) != null)
                {
                    _log.Info("Selected gateway not found, using default '{0}'", _selGateway);
                }
                else
                {
                    _log.Error("Neither selected gateway nor default gateway found");
                }
            }
      
        }

        /// <summary>
        /// Save user input
        /// </summary>
        private void Save()
        {
            // The outcome is recorded before closing so it is already set when the close runs. No
            // form validation happens here.
            AuthenticationAction = EnumAuthAction.ProceedToSave;
            CloseCommand.Execute(null);
        }

        /// <summary>
        /// Connect
        /// </summary>
        private void Connect()
        {
            _log.Info("Connection to network started.");

            // An invalid form sets FormStatus and returns without closing, so the user stays on
            // the form and AuthenticationAction is not updated.
            if (!IsValidForm)
            {
                FormStatus = EnumFormStatus.INVALID_INPUT;
                return;
            }

            AuthenticationAction = EnumAuthAction.ProceedToConnect;
            CloseCommand.Execute(null);
        }

        /// <summary>
        /// Repeat connection
        /// </summary>
        private void RepeatConnection()
        {
            _log.Info("Repeat connection to network started.");
            // Uses the same validity gate as Connect; only the recorded action differs.
            if (!IsValidForm)
            {
                FormStatus = EnumFormStatus.INVALID_INPUT;
                return;
            }

            AuthenticationAction = EnumAuthAction.RepeatAuthentication;

            CloseCommand.Execute(null);
        }

        /// <summary>
        /// Get the error message for the property with the given name. 
        /// Required by the IDataErrorInfo interface.
        /// </summary>
        /// <param name="propertyName">Property name</param>
        /// <returns>Error message if error is detected otherwise NULL or empty</returns>
        public override string this[string propertyName]
        {
            // The base validation result comes first. The password length check runs only when the
            // base reports no error. For example, a 16-character Password passes the empty check
            // (null error), then gets PASSWORD_LONG; 15 characters gets null.
            get
            {
                Error = base[propertyName];
                if (Error == null)
                {
                    switch (propertyName)
                    {
                        case "Password":
                            if (Password != null && Password.Length > 15)
                            {
                                Error = MyAccountViewModel.PASSWORD_LONG;
                            }
                            break;
                        default:
                            break;
                    }
                }
                return Error;
            }
        }
        #endregion Methods

        #region Bindable Properties
        /// <summary>
        /// Save Command
        /// </summary>
        public RelayCommand SaveCommand { get; private set; }
        /// <summary>
        /// Runs Connect, which closes the form only when IsValidForm is true.
        /// </summary>
        public RelayCommand ConnectCommand { get; private set; }
        /// <summary>
        /// RepeatConnectCommand
        /// </summary>
        public RelayCommand RepeatConnectCommand { get; private set; }
        /// <summary>
        /// Form Title
        /// </summary>
        public string FormTitle { get; private set; }
        /// <summary>
        /// The form type chosen at construction. Besides the title, nothing here reads it.
        /// </summary>
        public EnumAccountFormType FormType { get; private set; }
        public CAccountData AccountData { get; private set; }
        /// <summary>
        /// Left at its default until one of the three commands records an outcome.
        /// </summary>
        public EnumAuthAction AuthenticationAction { get; private set; }

        /// <summary>
        /// Read straight from AccountData, which the constructor guarantees is non-null.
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

        #region MyAccount Input Attributes
        /// <summary>
        /// Null-tolerant accessors: a null attribute counts as hidden, unlabeled, not modifiable
        /// and valueless. This is why every field property can bind safely to an absent attribute.
        /// </summary>
        private Visibility GetVisibility(CAttributeBase attribute)
        {
            return (attribute != null && attribute.Show ? Visibility.Visible : Visibility.Collapsed);
        }

        private string GetDisplayText(CAttributeBase attribute)
        {
            return (attribute != null ? attribute.DisplayText : null);
        }

        private bool GetAllowModify(CAttributeBase attribute)
        {
            return (attribute != null ? attribute.AllowModify : false);
        }

        private string GetValue(CAttributeBase attribute)
        {
            return (attribute != null ? attribute.Value : null);
        }

        /// <summary>
        /// A write goes through only when the attribute allows modification or the optional
        /// canSetAttributeValue predicate accepts the value. Otherwise it is silently dropped with
        /// no notification. IsValidForm is read before and after the write, so its change event
        /// fires only when validity actually flips.
        /// </summary>
        private void SetValue<T>(T attribute, string value, string propertyName, Func<T, string, bool> canSetAttributeValue=null) where T : CAttributeBase
        {
            if (GetAllowModify(attribute) || (canSetAttributeValue != null && canSetAttributeValue(attribute, value)))
            {
                bool formValidity = IsValidForm;

                attribute.Value = value;

                if (formValidity != IsValidForm)
                {
                    OnPropertyChanged("IsValidForm");
                }

                OnPropertyChanged(propertyName); 
            }
        }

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
            // Read-only is the inverse of the attribute's AllowModify, so a missing prefix
            // attribute is read-only.
            get { return !AllowEditPrefix; }
        }

        public bool AllowEditPrefix
        {
            get { return GetAllowModify(AccountData.Prefix); }
        }

        public string Prefix
        {
            get { return GetValue(AccountData.Prefix); }
            // No predicate is passed, so a value is stored only if the prefix allows modification.
            set { SetValue(AccountData.Prefix, value, "Prefix"); }
        }




        public Visibility ShowUsername
        {
            get { return GetVisibility(AccountData.Username); }
        }

        public string UsernameDisplayText
        {
            get {  return GetDisplayText(AccountData.Username); }
        }
        
        public bool IsUsernameReadOnly
        {
            get { return !AllowEditUsername; }
        }
        
        public bool AllowEditUsername
        {
            get{return GetAllowModify(AccountData.Username);}
        }

        public string Username
        {          
            get { return GetValue(AccountData.Username); }
            // Changing the username re-runs its validator through the property-changed validation
            // mode.
            set { SetValue(AccountData.Username, value, "Username"); }
        }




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
            get {return GetAllowModify(AccountData.Domain);}
        }

        public string Domain
        {
            get { return GetValue(AccountData.Domain); }
            // The predicate lets a non-modifiable domain still accept any value listed in
            // DomainValues. A null attribute or a null list rejects every value.
            set { SetValue(AccountData.Domain, value, "Domain", (attribute,domain)=>attribute != null && attribute.DomainValues != null && attribute.DomainValues.Contains(domain));}
        }

        /// <summary>
        /// A new collection is built on each read from DomainValues. The current Domain is appended
        /// when it is missing, so the combo can show a value outside the list. The result is null
        /// when there are no domain values.
        /// </summary>
        public ObservableCollection<string> DomainList
        {
            get
            {
                ObservableCollection<string> list = null;
                if (AccountData.Domain != null && AccountData.Domain.DomainValues != null)
                {
                    list = new ObservableCollection<string>(AccountData.Domain.DomainValues);
                    if (!string.IsNullOrEmpty(Domain) && !list.Contains(Domain))
                    {
                        list.Add(Domain);
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// The domain combo box should be enabled if either of the conditions are met:
        /// 1. Domain.AllowModify==TRUE
        /// 2. DomainList != NULL and DomainList.Count > 0
        /// </summary>
        public bool IsDomainEnabled
        {
            get
            {
                // Example: with AllowModify false and DomainValues {"A","B"}, the list has 2
                // items, so the combo is enabled. With no values and no modify right, it is
                // disabled.
                bool enable = AllowEditDomain;                
                if (!enable)
                {
                    var list = DomainList;
                    enable = (list != null && list.Count > 0);
                }

                return enable;
            }
        }

        /// <summary>
        /// The domain combo box should be editable only if:
        /// 1. DomainList is NULL or DomainList.Count==0
        /// 2. DomainList.Count>0 and Domain.AllowModify==TRUE
        /// </summary>
        public bool IsDomainEditable
        {
            get
            {
                // Editable (free text) unless a non-empty list exists and modification is not
                // allowed. In that case the user can only pick from DomainList.
                bool isEditable = true;
                var list = DomainList;
                if (list != null && list.Count > 0 && !AllowEditDomain)
                {
                    isEditable = false;
                }
                return isEditable;
            }
        }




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
            get{return GetAllowModify(AccountData.Password);}
        }

        public string Password
        {
            get { return GetValue(AccountData.Password); }
            // The value is limited to 15 characters by the indexer check, not here.
            set { SetValue(AccountData.Password, value, "Password"); }
        }


        public Visibility ShowSavePassword
        {
            get 
            {
                // The save-password checkbox is collapsed whenever the password field itself is
                // hidden, whatever the SavePassword attribute's Show flag says.
                return (ShowPassword != Visibility.Visible ? Visibility.Collapsed : GetVisibility(AccountData.SavePassword)); 
            }
        }
        public bool AllowEditSavePassword
        {
            // Uses the SavePassword attribute's own modify flag, whereas the PIN and token PIN
            // save flags follow their field's flag.
            get{return GetAllowModify(AccountData.SavePassword);}
        }

        public bool SavePasswordValue
        {
            get
            {
                return _savePassword;
            }
            set 
            {
                // The cache is updated even when the attribute is absent. The write-back turns
                // true into "yes" and false into "no". No property-changed event is raised.
                _savePassword = value;
                if (AccountData != null && AccountData.SavePassword != null)
                {
                    AccountData.SavePassword.Value = (_savePassword ? "yes" : "no");
                }
            }
        }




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


        public Visibility ShowSavePin
        {
            get 
            {
                return (ShowPin != Visibility.Visible ? Visibility.Collapsed : GetVisibility(AccountData.SavePin)); 
            }
        }
        public bool AllowEditSavePin
        {
            // Editing the save-PIN choice follows the PIN field's AllowModify rather than the
            // SavePin attribute.
            get{return AllowEditPin;}
        }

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
                    // Writes "yes" or "no" only when the SavePin attribute exists; otherwise the
                    // choice lives only in _savePin.
                    AccountData.SavePin.Value = (_savePin ? "yes" : "no");
                }
            }
        }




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
            get {return GetAllowModify(AccountData.TokenPin);}
        }

        public string TokenPin
        {
            get { return GetValue(AccountData.TokenPin); }
            set { SetValue(AccountData.TokenPin, value, "TokenPin"); }
        }
 



        public Visibility ShowSaveTokenPin
        {
            get 
            {
                // Collapsed whenever the token PIN field is hidden, mirroring ShowSavePassword and
                // ShowSavePin.
                return (ShowTokenPin != Visibility.Visible ? Visibility.Collapsed : GetVisibility(AccountData.SaveTokenPin)); 
            }          
        }
        public bool AllowEditSaveTokenPin
        {
            // Follows the token PIN field's modify flag, like AllowEditSavePin.
            get{return AllowEditTokenPin;}
        }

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
                    // Same "yes"/"no" write-back as the other save flags; a missing attribute
                    // leaves only the cached value.
                    AccountData.SaveTokenPin.Value = (_saveTokenPin ? "yes" : "no");
                }
            }
        }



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
            // The value is stored only when the passcode attribute allows modification; emptiness
            // is checked by its validator.
            set { SetValue(AccountData.Passcode, value, "Passcode"); }
        }
        #endregion

        /// <summary>
        /// Determine if VPN gateway combo box is to be shown
        /// </summary>
        public Visibility ShowVpnGateway { get; private set; }
        /// <summary>
        /// Set only through the SelectedGateway setter and never reset here, so it stays true after
        /// any user change, even one that restores the initial gateway.
        /// </summary>
        public bool HasVpnGatewayChanged { get; private set; }

        /// <summary>
        /// Null unless InitVpnGateways ran; then it is the list returned by VPNGatewayViewModel.
        /// </summary>
        public List<string> GatewayList { get; private set; }
        /// <summary>
        /// Selected VPN gateway
        /// </summary>
        public string SelectedGateway
        {
            get
            {
                return _selGateway;
            }
            set
            {
                // The flag is raised only when the base SetValue overload returns true, which it
                // does for an actual change of the field.
                if(SetValue(ref _selGateway, value, "SelectedGateway"))
                {
                    HasVpnGatewayChanged = true;
                }
            }
        }
        #endregion Bindable Properties

        /// <summary>
        /// Has nothing to release; the logger and account data are not disposed here.
        /// </summary>
        protected override void CleanUp()
        {
        }       
    }
}
