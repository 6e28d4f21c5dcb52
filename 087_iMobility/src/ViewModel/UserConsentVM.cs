/*
 * Backs a consent dialog that shows a message for a network and records whether the user chose to
 * connect. When the form is invalid, Connect keeps the dialog open with an invalid-input status.
 * Otherwise it sets AuthenticationAction to ProceedToConnect and runs CloseCommand, so callers
 * read AuthenticationAction after the dialog closes.
 */
using sydeTix.NetworkSDK;
using iMobility.Util;
using sydeTix.Logger;
using sydeTix.DeviceSDK;
using iMobility.Model;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    class UserConsentVM:BaseWindowViewModel
    {
        readonly IAppLog _log = new AppLog("`UserConsent:");
        public const string DefaultMessage = "Do you wish to proceed with connection?";
        /// <summary>
        /// The message starts as DefaultMessage until the caller replaces it.
        /// </summary>
        string _userConsentMessage = DefaultMessage;

        public UserConsentVM()
        {
            InitCommands();
        }

        public Network Network { get; set; }
        public EnumAuthAction AuthenticationAction { get; set; }
        public string UserConsentMessage
        {
            get { return _userConsentMessage; }
            set { SetValue(ref _userConsentMessage, value); }
        }

        #region Commands

        void InitCommands()
        {
            ConnectCommand = new RelayCommand(o => Connect());
        }

        public RelayCommand ConnectCommand { get; private set; }

        void Connect()
        {
            _log.Info("Connection to network started.");

            if (!IsValidForm)
            {
                FormStatus = EnumFormStatus.INVALID_INPUT;
                return;
            }
            
            AuthenticationAction = EnumAuthAction.ProceedToConnect;
            CloseCommand.Execute(null);
        }
        #endregion


        protected override void CleanUp()
        {
        }
    }
}
