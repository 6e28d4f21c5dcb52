using System;
using System.Collections.Generic;
using System.Windows;
using iMobility.Resources;
using iMobility.Util;
using iMobility.View;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.Logger;

namespace iMobility.ViewModel
{
    /// <summary>
    /// Which panel of the SIM PIN dialog a view model shows.
    /// </summary>
    public enum SimPinPanel
    {
        UnlockSIM,
        EnableSIM,
        DisableSIM,
        ChangeSIM
    }

    public enum EnumUserWarningIcon
    {
        Info,
        Warning
    }

    /// <summary>
    /// Base of the SIM PIN dialogs (unlock, unblock, enable, disable, change PIN and MEP): the
    /// entered codes and their checks, the device's SIM calls and the dialog shown on the mobile
    /// broadband dispatcher. A code that already failed is not sent again.
    /// </summary>
    abstract class BaseSimPinViewModel : BaseWindowViewModel
    {
        static readonly IAppLog _log = new AppLog("SIM:", true);
        const int MinPinLength = 4;
        const int MaxPinLength = 8;

        readonly Window _parent;
        readonly SimPinPanel _panel;
        readonly EnumSIMState _simState;
        readonly List<string> _triedPins = new List<string>();
        SimPinView _view;
        bool? _dialogResult;

        string _windowTitleText, _enterPINLabelText, _savePINCheckBoxText, _userWarningText;
        string _pinString, _newPinString, _confirmPinString;
        bool _isChangePINChecked, _isSavePINChecked;
        Visibility _changePINPanelVisible;

        /// <summary>
        /// True when OK must also check the new PIN and its confirmation.
        /// </summary>
        protected bool _validateChangePin;

        protected BaseSimPinViewModel(Window parent, SimPinPanel panel, EnumSIMState simState)
            : this(parent, panel, panel == SimPinPanel.ChangeSIM)
        {
            _simState = simState;
        }

        protected BaseSimPinViewModel(Window parent, SimPinPanel panel, bool validateChangePin)
        {
            _parent = parent;
            _panel = panel;
            _validateChangePin = validateChangePin;
            ChangePINPanelVisible = panel == SimPinPanel.ChangeSIM ? Visibility.Visible : Visibility.Collapsed;
        }

        #region Properties

        public CMobileBroadbandDeviceInfo DeviceInfo { get; set; }

        public string WindowTitleText
        {
            get { return _windowTitleText; }
            set { SetValue(ref _windowTitleText, value, "WindowTitleText"); }
        }

        public string EnterPINLabelText
        {
            get { return _enterPINLabelText; }
            set { SetValue(ref _enterPINLabelText, value, "EnterPINLabelText"); }
        }

        public string SavePINCheckBoxText
        {
            get { return _savePINCheckBoxText; }
            set { SetValue(ref _savePINCheckBoxText, value, "SavePINCheckBoxText"); }
        }

        public string UserWarningText
        {
            get { return _userWarningText; }
            private set { SetValue(ref _userWarningText, value, "UserWarningText"); }
        }

        public string PINString
        {
            get { return _pinString; }
            set { SetValue(ref _pinString, value, "PINString"); }
        }

        public string NewPINString
        {
            get { return _newPinString; }
            set { SetValue(ref _newPinString, value, "NewPINString"); }
        }

        public string ConfirmPINString
        {
            get { return _confirmPinString; }
            set { SetValue(ref _confirmPinString, value, "ConfirmPINString"); }
        }

        public bool IsChangePINChecked
        {
            get { return _isChangePINChecked; }
            set
            {
                if (SetValue(ref _isChangePINChecked, value, "IsChangePINChecked"))
                {
                    OnChangePINChanged();
                }
            }
        }

        public bool IsSavePINChecked
        {
            get { return _isSavePINChecked; }
            set { SetValue(ref _isSavePINChecked, value, "IsSavePINChecked"); }
        }

        public Visibility ChangePINPanelVisible
        {
            get { return _changePINPanelVisible; }
            set { SetValue(ref _changePINPanelVisible, value, "ChangePINPanelVisible"); }
        }

        #endregion

        #region Dialog

        /// <summary>
        /// Shows the dialog modally; true when the SIM operation succeeded.
        /// </summary>
        public bool ShowDialog()
        {
            _view = new SimPinView { DataContext = this, Title = WindowTitleText };
            if (_parent != null && _parent.Dispatcher == _view.Dispatcher)
            {
                _view.Owner = _parent;
            }
            _view.EnterPINLabel.Content = EnterPINLabelText;
            _view.SavePINCheckBox.Content = SavePINCheckBoxText;
            _view.NewPINLabel.Content = StringTable.Get(SRID.SIMPIN_Msg_NewPINLabel, "New PIN");
            _view.ConfirmPINLabel.Content = StringTable.Get(SRID.SIMPIN_Msg_ConfirmPINLabel, "Confirm PIN");
            _view.ChangePINCheckBox.Content = StringTable.Get(SRID.SIMPIN_Msg_ChangePINLabel, "Change PIN");
            _view.ChangePINDropdownPanel.Visibility = _panel == SimPinPanel.EnableSIM ? Visibility.Visible : Visibility.Collapsed;
            _view.SavePINPanel.Visibility = string.IsNullOrEmpty(SavePINCheckBoxText) ? Visibility.Collapsed : Visibility.Visible;
            _view.ChangePINPanel.Visibility = ChangePINPanelVisible;
            _view.UserMessageTextBlock.Text = WindowTitleText;
            _view.ChangePINCheckBox.Click += (s, e) =>
            {
                IsChangePINChecked = _view.ChangePINCheckBox.IsChecked == true;
                _view.ChangePINPanel.Visibility = ChangePINPanelVisible;
            };
            _view.OKButton.Click += (s, e) =>
            {
                PINString = _view.EnterPINBox.Password;
                NewPINString = _view.NewPINBox.Password;
                ConfirmPINString = _view.ConfirmPINBox.Password;
                IsSavePINChecked = _view.SavePINCheckBox.IsChecked == true;
                OnOK();
            };
            _view.CancelButton.Click += (s, e) => OnCancel();
            AddWindowToClose(_view);

            _view.ShowDialog();
            _view = null;
            return _dialogResult == true;
        }

        /// <summary>
        /// The operation succeeded: the dialog closes with OK. Derived classes check and call the
        /// SIM first.
        /// </summary>
        protected virtual void OnOK()
        {
            CloseDialog(true);
        }

        protected void OnCancel()
        {
            CloseDialog(false);
        }

        void CloseDialog(bool result)
        {
            _dialogResult = result;
            FormStatus = result ? EnumFormStatus.OPERATION_SUCCESS : EnumFormStatus.CLEAR_MESSAGE;
            if (_view != null)
            {
                _view.Close();
            }
        }

        protected override void CleanUp()
        {
        }

        protected virtual void OnChangePINChanged()
        {
        }

        #endregion

        #region Checks

        /// <summary>
        /// The code entered first must be there and 4 to 8 digits long.
        /// </summary>
        protected virtual string ValidateSIMPINString()
        {
            if (string.IsNullOrEmpty(PINString))
            {
                return StringTable.Get(SRID.SIMPIN_Msg_PINRequired, "PIN is required.");
            }
            if (!IsValidPin(PINString))
            {
                return StringTable.Get(SRID.SIMPIN_Msg_PINValidLength, "A PIN should be 4 to 8 digits long.");
            }
            return null;
        }

        protected virtual void SetPinAlreadyUsedMessage()
        {
            SetUserWarningText(EnumUserWarningIcon.Info, StringTable.Get(SRID.SIMPIN_Msg_PINAlreadyTried, "The PIN you entered has already been tried and is invalid."), string.Empty);
        }

        /// <summary>
        /// Checks the entered code (and the new PIN when asked to); a code that already failed is
        /// refused without calling the SIM, which would use up a try.
        /// </summary>
        protected bool IsOKToPerformPINAction(bool validateNewPin)
        {
            string warning = ValidateSIMPINString();
            if (warning == null && (validateNewPin || _validateChangePin))
            {
                ValidateNewPin(out warning);
            }
            if (warning != null)
            {
                FormStatus = EnumFormStatus.INVALID_INPUT;
                SetUserWarningText(EnumUserWarningIcon.Warning, warning, string.Empty);
                return false;
            }
            if (_triedPins.Contains(PINString))
            {
                SetPinAlreadyUsedMessage();
                return false;
            }
            SetUserWarningText(EnumUserWarningIcon.Info, string.Empty, string.Empty);
            return true;
        }

        protected bool ValidateNewPin(out string userWarningMsg)
        {
            userWarningMsg = null;
            if (string.IsNullOrEmpty(NewPINString))
            {
                userWarningMsg = StringTable.Get(SRID.SIMPIN_Msg_NewPINCannotBeBlank, "New PIN cannot be blank.");
            }
            else if (!IsValidPin(NewPINString))
            {
                userWarningMsg = StringTable.Get(SRID.SIMPIN_Msg_InvalidNewPINLength, "The new PIN should be 4 to 8 digits long.");
            }
            else if (string.IsNullOrEmpty(ConfirmPINString))
            {
                userWarningMsg = StringTable.Get(SRID.SIMPIN_Msg_ConfirmPINRequired, "Please confirm the new PIN.");
            }
            else if (NewPINString != ConfirmPINString)
            {
                userWarningMsg = StringTable.Get(SRID.SIMPIN_Msg_PINConfirmationMismatch, "The new PIN and its confirmation do not match.");
            }
            return userWarningMsg == null;
        }

        static bool IsValidPin(string pin)
        {
            if (pin.Length < MinPinLength || pin.Length > MaxPinLength)
            {
                return false;
            }
            foreach (char c in pin)
            {
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Messages

        protected void SetUserWarningText(EnumUserWarningIcon icon, string message, string details)
        {
            UserWarningText = string.IsNullOrEmpty(details) ? message : message + Environment.NewLine + details;
            if (_view != null)
            {
                _view.UserWarningTextBlock.Text = UserWarningText;
                _view.UserWarningTextBlock.FontWeight = icon == EnumUserWarningIcon.Warning ? FontWeights.Bold : FontWeights.Normal;
            }
        }

        /// <summary>
        /// A wrong code: it is remembered so it is not sent again, and the user is told to retry.
        /// </summary>
        protected void UpdateBadPinEnteredInfo()
        {
            if (!string.IsNullOrEmpty(PINString) && !_triedPins.Contains(PINString))
            {
                _triedPins.Add(PINString);
            }
            FormStatus = EnumFormStatus.OPERATION_FAILURE;
            SetUserWarningText(EnumUserWarningIcon.Warning,
                StringTable.Get(SRID.SIMPIN_Msg_PINPUKIncorrect, "The code you entered is incorrect."),
                StringTable.Get(SRID.SIMPIN_Msg_TryAgain, "Please try again."));
        }

        protected void ShowPinBlockedMessage(string message = null)
        {
            MessageBoxToast.Show(message ?? StringTable.Get(SRID.SIMPIN_Msg_Puked, "Your PIN is blocked. Enter the PUK code to unblock it."),
                StringTable.Get(SRID.SIMPIN_Msg_Warning, "Warning"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        protected void HidePinBlockedMessage()
        {
            SetUserWarningText(EnumUserWarningIcon.Info, string.Empty, string.Empty);
        }

        #endregion

        #region SIM calls

        protected void SavePINIfChecked(string pin)
        {
            if (IsSavePINChecked)
            {
                Call("SaveSIMPIN", () => SdkCache.SIM.SaveSIMPIN(App.Cookie, DeviceInfo, true, pin));
            }
        }

        protected bool UnlockSIM(string pin, out EnumSIMState simState)
        {
            return Call("UnlockSIM", (out EnumSIMState state) => SdkCache.SIM.UnlockSIM(App.Cookie, DeviceInfo, pin, out state), out simState);
        }

        protected bool UnPUKSIM(string puk, string newPin, out EnumSIMState simState)
        {
            return Call("UnPUKSIM", (out EnumSIMState state) => SdkCache.SIM.UnPUKSIM(App.Cookie, DeviceInfo, puk, newPin, out state), out simState);
        }

        protected bool EnableSIMLock(string pin, out EnumSIMState simState)
        {
            return Call("EnableSIMLock", (out EnumSIMState state) => SdkCache.SIM.EnableSIMLock(App.Cookie, DeviceInfo, pin, out state), out simState);
        }

        protected bool DisableSIMLock(string pin, out EnumSIMState simState)
        {
            return Call("DisableSIMLock", (out EnumSIMState state) => SdkCache.SIM.DisableSIMLock(App.Cookie, DeviceInfo, pin, out state), out simState);
        }

        protected bool ChangeSIMPin(string pin, string newPin, out EnumSIMState simState)
        {
            return Call("ChangeSIMPin", (out EnumSIMState state) => SdkCache.SIM.ChangeSIMPin(App.Cookie, DeviceInfo, pin, newPin, out state), out simState);
        }

        protected bool UnlockMEP(string mep, out EnumSIMState simState)
        {
            return Call("UnlockMEP", (out EnumSIMState state) => SdkCache.SIM.UnlockMEP(App.Cookie, DeviceInfo, mep, out state), out simState);
        }

        protected bool UnPUKMEP(string puk, out EnumSIMState simState)
        {
            return Call("UnPUKMEP", (out EnumSIMState state) => SdkCache.SIM.UnPUKMEP(App.Cookie, DeviceInfo, puk, out state), out simState);
        }

        delegate bool SimCall(out EnumSIMState simState);

        /// <summary>
        /// A SIM call with its resulting state; a failure leaves the state the dialog expects.
        /// </summary>
        bool Call(string name, SimCall call, out EnumSIMState simState)
        {
            EnumSIMState state = _simState;
            bool ok = Call(name, () => call(out state));
            simState = state;
            return ok;
        }

        /// <summary>
        /// SIM calls run on the mobile broadband dispatcher; a failure is logged and counts as
        /// false, leaving the state as it was.
        /// </summary>
        bool Call(string name, Func<bool> call)
        {
            App.MbDispatcher.VerifyAccess();
            try
            {
                bool ok = call();
                _log.Info("{0}: Device='{1}', Success={2}", name, DeviceInfo != null ? DeviceInfo.DeviceName : null, ok);
                return ok;
            }
            catch (Exception e)
            {
                _log.Error(e);
                return false;
            }
        }

        #endregion
    }
}
