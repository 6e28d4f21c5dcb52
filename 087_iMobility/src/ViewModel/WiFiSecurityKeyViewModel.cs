/*
 * Collects a Wi-Fi security key and WEP key index in a dialog. When the form validates, it marks
 * the outcome as proceed-to-connect and closes the window. The constructor loads the key index
 * list before it wires the Connect command and the SecurityKey validator.
 */
using System.Collections.ObjectModel;
using System.Windows;
using iMobility.Util;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;
using sydeTix.NetworkSDK;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    internal class WiFiSecurityKeyViewModel : BaseWindowViewModel
    {
        #region Error Constants

        private const string SECKEY_EMPTY   = "SECKEY_EMPTY";
        private const string SECKEY_INVALID = "SECKEY_INVALID";

        #endregion Error Constants

        #region Class Variables

        // Logger
        private readonly IAppLog _log = new AppLog("", true);

        // sydeTix components
        private readonly INetworkProvider _networkSDK = new NetworkProvider();

        private string _securityKey;
        private long _securityType = 0;
        private int _keyIndex = 0;

        #endregion Class Variables

        #region Constructor

        public WiFiSecurityKeyViewModel()
        {
            Init();

            InitCommands();
            InitValidation();
        }

        #endregion Constructor

        #region Private Methods

        private void Init()
        {
            KeyIndexList = _networkSDK.GetWEPKeyIndexList();
            // Defaults to the first index the SDK reports, or to 0 when the list is null or empty.
            KeyIndex     = KeyIndexList != null && KeyIndexList.Count > 0 ? KeyIndexList[0] : 0;
        }

        protected override void CleanUp()
        {
        }

        #endregion Private Methods

        #region Public Properties

        public string SecurityKey
        {
            get { return _securityKey; }
            set { SetValue(ref _securityKey, value, "SecurityKey"); }
        }
        
        public long SecurityType
        {
            get { return _securityType; }
            set { SetValue(ref _securityType, value, "SecurityType"); }
        }

        public int KeyIndex
        {
            get { return _keyIndex; }
            set { SetValue(ref _keyIndex, value, "KeyIndex"); }
        }

        /// <summary>
        /// Filled once in Init from the network SDK, and stays null if the SDK returns null.
        /// </summary>
        public ReadOnlyCollection<int> KeyIndexList { get; private set; }

        public string UpdateMessage { get; set; }

        public EnumAuthAction AuthenticationAction { get; set; }
        #endregion Public Properties

        #region RelayCommand Fields and Properties

        public RelayCommand ConnectCommand { get; private set; }

        #endregion RelayCommand Fields and Properties

        private void InitCommands()
        {
            ConnectCommand = new RelayCommand((param) => Connect());
        }

        #region Validation

        private void InitValidation()
        {
            SetPropertyValidator(ValidateSecurityKey, () => SecurityKey);
        }

        private string ValidateSecurityKey(string propertyName)
        {
            // A null or empty key sets Error to SECKEY_EMPTY; a non-empty key returns whatever
            // Error already holds.
            if (string.IsNullOrEmpty(SecurityKey))
            {
                Error = SECKEY_EMPTY;
            }
            return Error;
        }

        #endregion Validation

        #region RelayCommand Methods

        public void Connect()
        {
            _log.Info("Connection to network started.");

            // Validate the current page and move on if no validation errors found
            if (!IsValidForm)
            {
                // An invalid form keeps the window open and leaves AuthenticationAction as it was.
                FormStatus = EnumFormStatus.INVALID_INPUT;
                return;
            }

            // Set before closing, so code that reads AuthenticationAction after the window closes
            // sees ProceedToConnect.
            AuthenticationAction = EnumAuthAction.ProceedToConnect;
            CloseCommand.Execute(null);
        }

        #endregion RelayCommand Methods
    }
}
