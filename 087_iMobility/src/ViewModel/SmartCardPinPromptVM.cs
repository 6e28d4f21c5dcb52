/*
 * Backs a prompt that collects a smart card user name and PIN before connecting. The Pin property
 * gets its validator at construction. OnOK checks the whole form and, only when it is valid,
 * records ProceedToConnect in AuthenticationAction and closes the window. Within this class,
 * AuthenticationAction is set nowhere else, so any other way of closing leaves it at its prior
 * value.
 */
using iMobility.Util;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.NetworkSDK;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Util;
using iMobility.Resources;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    class SmartCardPinPromptVM : BaseWindowViewModel
    {
        #region Member Variables

        /// <summary>
        /// Errors that ValidateSmartCardPin gives for an empty and a whitespace-only PIN.
        /// </summary>
        private const string PIN_EMPTY   = "PIN_EMPTY";
        private const string PIN_INVALID = "PIN_INVALID";

        private readonly IAppLog      _log          = new AppLog("", true);
        private readonly INetworkProvider _networkSDK = new NetworkProvider();

        private string _userName;
        /// <summary>
        /// Starts null, so until a value is bound the validator reports PIN_EMPTY.
        /// </summary>
        private string _pin;
        #endregion

        #region Methods
        public SmartCardPinPromptVM()
        {
            InitCommands();
            InitValidation();
        }

        private void InitCommands()
        {
            OKCommand = new RelayCommand(param => OnOK());
        }
        #endregion

        #region Commands

        public RelayCommand OKCommand
        {
            get;
            private set;
        }

        #endregion

        #region Command Handlers

        private void OnOK()
        {
            _log.Info("Connection to network started.");

            // An invalid form only changes FormStatus; the window stays open and
            // AuthenticationAction is left alone.
            if (!IsValidForm)
            {
                FormStatus = EnumFormStatus.INVALID_INPUT;                        
                return;
            }

            // Set before CloseCommand runs, so the value is already in place when the close
            // happens.
            AuthenticationAction = EnumAuthAction.ProceedToConnect;
            CloseCommand.Execute(null);
        }

        #endregion

        #region Validation

        /// <summary>
        /// Initialize Validation.
        /// </summary>
        private void InitValidation()
        {
            // Registered under the same "Pin" name that the Pin setter passes to SetValue; the two
            // strings have to stay alike.
            SetPropertyValidator( ValidateSmartCardPin, "Pin");
        }

        /// <summary>
        /// Validates Smart Card Pin.
        /// </summary>
        private string ValidateSmartCardPin(string propertyName)
        {
            // Checks the PIN itself: an empty or whitespace-only PIN is rejected.
            if (string.IsNullOrEmpty(Pin))
            {
                return PIN_EMPTY;
            }
            // Example: "   " passes the empty check but trims to length 0, while " 12 " passes and
            // is kept untrimmed.
            if (Pin.Trim().Length == 0)
            {
                return PIN_INVALID;
            }
            return null;
        }

        #endregion

        #region Properties

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                SetValue( ref _userName, value, "UserName" );
            }
        }

        public string Pin
        {
            get
            {
                return _pin;
            }
            set
            {
                SetValue( ref _pin, value, "Pin" );
            }
        }

        public string UpdateMessage { get; set; }

        public EnumAuthAction AuthenticationAction {get; set;}

        internal iMobility.Model.Network Network
        {
            get; 
            set;
        }

        #endregion
        
        protected override void CleanUp()
        {
        }

    }
}
