/*
 * Collects and checks an email address for ACA verification, through one shared instance created
 * when the type is first used. Init must run first: it sets the domain list and clears the inputs.
 * While that list has entries, the address is Username plus "@" plus SelectedDomain; otherwise it
 * is the free-text FullEmailId. Each input setter rechecks validity, so VerifyCommand is enabled
 * only for a well-formed address. OnAcaProgressEvent takes the outcome of verification, shows a
 * message where one applies, closes the window, and can open the activation window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows;

using iMobility.Resources;
using iMobility.Util;

using sydeTix.ClientUtilitySDK;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.Presentation.ComponentModel;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    /// <summary>
    /// The View Model object of ACA Email Input
    /// </summary>
    partial class AcaEmailInputVM : BaseWindowViewModel
    {
        #region fields
        /// <summary>
        /// Error key that ValidateEmail returns and stores in Error when a non-empty address fails
        /// EmailValidator.
        /// </summary>
        public const string INVALID_EMAIL = "INVALID_EMAIL";

        static readonly IClientUtilityMgr _utilityMgr = new ClientUtilityMgr();
        static readonly IAppLog _log = new AppLog("");

        string _selectedDomain;
        string _username;
        string _fullEmailId;
        bool _isEmailValid;
        #endregion

        #region properties
        /// <summary>
        /// Set once by the static constructor; the constructor is private, so this is the only
        /// instance and its state carries over between uses unless Init is called again.
        /// </summary>
        public static AcaEmailInputVM Instance { get; private set; }

        public IList<string> Domains { get; private set; }

        public string SelectedDomain
        {
            get { return _selectedDomain; }
            // UpdateIsEmailValid runs only when SetValue returns true, so assigning the value
            // already held does not trigger a command requery.
            set { if(SetValue(ref _selectedDomain, value, "SelectedDomain")) UpdateIsEmailValid(); }
        }

        public string FullEmailId
        {
            get { return _fullEmailId; }
            set { if(SetValue(ref _fullEmailId, value, "FullEmailId")) UpdateIsEmailValid(); }
        }

        public string Username
        {
            get { return _username; }
            set { if(SetValue(ref _username, value, "Username")) UpdateIsEmailValid(); }
        }

        public RelayCommand VerifyCommand { get; private set; }
        #endregion

        static AcaEmailInputVM()
        {
            Instance = new AcaEmailInputVM();
        }

        private AcaEmailInputVM()
        {
            VerifyCommand = new RelayCommand(VerifyEmail_Executed, VerifyEmail_CanExecute);
        }

        #region methods
        protected override void CleanUp()
        {
        }

        bool VerifyEmail_CanExecute(object unused)
        {
            var email = ComputedEmail;
            // Blocked while an operation is in progress, and for a null, empty or malformed
            // address.
            return !IsOperationInProgress && !string.IsNullOrEmpty(email) && EmailValidator.IsEmailValid(email);
        }

        private string ComputedEmail
        {
            get
            {
                return (Domains != null && Domains.Count > 0)
                     ? (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(SelectedDomain)) ? null : Username + '@' + SelectedDomain
                     : FullEmailId;
            }
        }

        private void UpdateIsEmailValid()
        {
            var email = ComputedEmail;
            // Despite its name, hasChanged holds the validity from before this call; comparing it
            // with the new value requeries commands only when validity actually flips.
            bool hasChanged = _isEmailValid;
            _isEmailValid = !string.IsNullOrEmpty(email) && EmailValidator.IsEmailValid(email);
            if (hasChanged != _isEmailValid) CommandManager.InvalidateRequerySuggested();
        }

        public void OnAcaProgressEvent(EnumACAProgress progress)
        {
            // Every progress value ends with the window closed; the activation window is shown
            // only when enableACA is set by a case below.
            var enableACA = false;

            switch(progress)
            {
                case EnumACAProgress.ServiceNotEnabled:
                        MessageBoxToast.Show(SRID.ACA_ServiceNotEnabled_Msg.TryGet(), Utils.ProductTitle);
                    break;

                case EnumACAProgress.FavouriteProfileNotFound:
                        MessageBoxToast.Show(SRID.ACA_FavouriteProfileNotFound_Msg.TryGet(), Utils.ProductTitle);
                    break;

                case EnumACAProgress.ProfileReloaded:
                        if (MainWindowViewModel.Instance.SystemMode == EnumMobilityServiceMode.AcaClientDeactivated)
                        {
                            enableACA = true;
                        }
                    break;

                case EnumACAProgress.ServerError:
                        MessageBoxToast.Show(SRID.ACAEmailVerificationFailed.TryGet(), Utils.ProductTitle);
                    break;

                default:
                    break;
            }

            // These steps run for every progress value, including the default case, and before the
            // activation window is shown, so that window opens after this one has closed.
            FormStatus = EnumFormStatus.OPERATION_SUCCESS;
            CommandManager.InvalidateRequerySuggested();
            CloseCommand.Execute(null);

            if(enableACA)
            {
                MainWindowViewModel.Instance.ShowActivationWindow();
            }            
        }

        public void Init(IList<string> domainList)
        {
            // A null list becomes empty, so afterwards ComputedEmail always reads FullEmailId
            // rather than hitting a null Domains.
            Domains = domainList ?? new string[0];

            // Backing fields are written directly so that neither SetValue nor UpdateIsEmailValid
            // runs during reset; the first domain, or null if there are none, is preselected.
            _selectedDomain = Domains.FirstOrDefault();
            _username = String.Empty;
            _fullEmailId = String.Empty;
            _isEmailValid = false;

            ValidationMode = EnumPropertyValidationMode.None;

            base.SetPropertyValidator(ValidateEmail, "FullEmailId");
            base.SetPropertyValidator(ValidateEmail, "Username");

            FinishInit();
        }

        private string ValidateEmail(string propertyName)
        {
            var email = ComputedEmail;
            // Blank input yields no error, so an empty form is not flagged; the result is also
            // stored in Error, and the same check serves both FullEmailId and Username.
            return Error = !string.IsNullOrEmpty(email) && !EmailValidator.IsEmailValid(email) ? INVALID_EMAIL : null;
        }
        #endregion
    }
}
