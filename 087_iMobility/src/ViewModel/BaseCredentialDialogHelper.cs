/*
 * Shows a credentials or account dialog and turns the user's input into a save, connect or
 * reconnect through MyAccountViewModel. The constructor picks one host: the shared connection
 * prompt when the main window has one and this is not an account prompt, or else a toast or a full
 * MyAccount window. It then loads the account data and builds the view model from it. ShowDialog
 * blocks until that host closes and returns the view model's AuthenticationAction. Pre-filled VPN
 * forms can carry an eight-second lifetime that the user's first input cancels, and Proceed runs
 * on expiry. _isClosing stops Close from closing a host that is already closing.
 */
using System;
using System.Windows;
using System.Windows.Data;

using iMobility.View;
using iMobility.Util;
using iMobility.WPFExtensions;
using iMobility.Resources;

using sydeTix.ClientDefinitions;
using sydeTix.PluginConstants;
using sydeTix.Logger;


namespace iMobility.ViewModel
{
    /// <summary>
    /// This class provides the helper methods which shows the credentials input dialog
    /// </summary>
    internal abstract class BaseCredentialDialogHelper : BaseAccountHelper
    {
        /// <summary>
        /// The constructor sets exactly one of these two; every later branch tests _prompt or _dlg
        /// to tell which host is in use.
        /// </summary>
        private readonly Window _dlg;
        private readonly ConnectionPrompt _prompt;

        private readonly EnumAuthAction _authenticationAction;
        private readonly CAccountData _acctData;
        private readonly bool _accountMustExist;
        private readonly bool _hasLifetime;

        /// <summary>
        /// Set by the prompt's Closed event or the window's Closing event, so Close() does nothing
        /// once the host is already going away.
        /// </summary>
        private bool _isClosing;

        public bool IsAccountPrompt { get; private set; }

        public EnumAccountFormType FormType { get; private set; }
        public bool IsOnlyUsernameDomain { get; private set; }

        protected BaseCredentialDialogHelper(EnumAccountFormType formType, string acctName, Window owner, EnumAuthAction authenticationAction
                                           , bool isToast, bool onlyUsernameDomain, AccountCredentials ac = null, bool accountPrompt = false)
            : base(acctName, ac)
        {
            // Passing credentials in means the account must already exist; ShowDialog then returns
            // Ignore without showing anything if the loaded data is missing or has another name.
            _accountMustExist = ac != null;

            _log.Info("new {0}(formType='{1}', acctName='{2}', owner='{3}', authenticationAction='{4}', isToast='{5}', onlyUsernameDomain='{6}')"
                     , GetType().Name, formType, _acctName, owner, authenticationAction, isToast, onlyUsernameDomain);

            IsAccountPrompt = accountPrompt;

            // An account prompt always uses a window, even when the main window offers a
            // connection prompt.
            if (MainWindowViewModel.Instance.HasConnectionPrompt && !accountPrompt)
            {
                _prompt = ConnectionPrompts.New(ConnectionPromptId.CredentialsRequired);
                _prompt.Closed += (sender, e) => _isClosing = true;
            }
            else if (isToast)
                _dlg = new MyAccountNotificationToast();
            else
                _dlg = new MyAccount();

            _acctData = GetAccountData();

            // Fields are hidden only when no credentials were supplied; with supplied credentials
            // every field keeps its own Show setting.
            if (_accountCredentials == null)
            { 
                // if ACA is prompting then show all login credentials
                // else only the basic username and domain input is shown
                if (onlyUsernameDomain)
                {
                    _acctData.Password.Show = false;
                    _acctData.Pin.Show = false;
                    _acctData.Prefix.Show = false;
                    _acctData.SavePassword.Show = false;
                    _acctData.Token.Show = false;
                    _acctData.Passcode.Show = false;
                    _acctData.TokenPin.Show = false;
                    _acctData.SavePin.Show = false;
                    _acctData.SaveToken.Show = false;
                    _acctData.SaveTokenPin.Show = false;
                }
            }

            // A VPN credentials request overrides the form type given by the subclass, which
            // changes what Proceed calls.
            if (_accountCredentials != null && _accountCredentials.PromptType == EnumCredentialDialogType.VPNCredentials)
                formType = EnumAccountFormType.VPNCONNECT_CREDENTIALS;

            // Gateway validation applies only to supplied credentials that request a VPN gateway
            // item.
            bool isVpnGatewayValidationEnabled = _accountCredentials != null && _accountCredentials.IsPromptItemSet(EnumCredentialPromptType.VpnGateway);
            _vm = new MyAccountViewModel(formType, _acctData, isVpnGatewayValidationEnabled);

            _authenticationAction = authenticationAction;

            FormType = formType;
            IsOnlyUsernameDomain = onlyUsernameDomain;

            // Prompt mode is wired later in ShowDialogConnectionPrompt; only a window gets the
            // data context and the closing hook here.
            if (_dlg != null)
            {
                _vm.AddWindowToClose(_dlg);
                _dlg.Closing += OnWindowClosing;
                _dlg.DataContext = _vm;

                _dlg.SetWindowOwner(owner);
            }

            // When the gateway is already chosen and the form is already valid, the host is given
            // an eight-second lifetime; on expiry, TimedOut or the HasLifetimeExpired check in
            // OnWindowClosing calls Proceed.
            if (isVpnGatewayValidationEnabled && !string.IsNullOrEmpty(_vm.SelectedGateway) && _vm.IsValidForm)
            {
                _hasLifetime = true;
                (_prompt as DependencyObject ?? _dlg).SetValue(NotificationWindow.LifetimeProperty, TimeSpan.FromSeconds(8));
            }
        }

        private Window GetWindow()
        {
            // In prompt mode the input hooks go on the application's main window, because the
            // prompt is not itself a Window.
            return _prompt == null ? (Window)_dlg : App.Current.MainWindow;
        }

        /// <summary>
        /// One-shot: the first mouse press or key press removes both handlers and sets the lifetime
        /// to zero, so a user who starts typing is not cut off by the timer.
        /// </summary>
        private void OnHasLifetimeFirstInput(object sender, EventArgs e)
        {
            var wnd = GetWindow();

            wnd.PreviewMouseDown -= OnHasLifetimeFirstInput;
            wnd.PreviewKeyDown -= OnHasLifetimeFirstInput;

            (_prompt as DependencyObject ?? _dlg).SetValue(NotificationWindow.LifetimeProperty, TimeSpan.Zero);
        }

        private void OnWindowClosing(object sender, EventArgs e)
        {
            _isClosing = true;

            // A matching action from the view model means the user confirmed, so the data is
            // saved. Failing that, an expired lifetime still proceeds as if confirmed.
            if (_vm.AuthenticationAction == _authenticationAction)
            {
                SaveAccountData();
            }
            else if ((_dlg.GetType() == typeof(MyAccount) ? ((MyAccount)_dlg).HasLifetimeExpired : ((MyAccountNotificationToast)_dlg).HasLifetimeExpired))
            {
                Proceed();
            }

            // The handler removes itself, so a second Closing event neither saves nor proceeds
            // again.
            _dlg.Closing -= OnWindowClosing;
        }

        public EnumAuthAction ShowDialog()
        {
            App.Current.MainWindow.VerifyLoaded();

            // This check happens before anything is shown, so a missing account never opens a
            // dialog.
            if(_accountMustExist)
            {
                if (_acctData == null || _acctData.Name != _acctName)
                {
                    _log.Error("Account '{0}' does not exist", _acctName);
                    return EnumAuthAction.Ignore;
                }
            }

            var window = GetWindow();
            // The input hooks exist only for the duration of the show call and are removed
            // afterwards whether or not any input arrived.
            if (_hasLifetime)
            {
                window.PreviewMouseDown += OnHasLifetimeFirstInput;
                window.PreviewKeyDown += OnHasLifetimeFirstInput;
            }

            if (_prompt != null)
                ShowDialogConnectionPrompt();
            else
                _dlg.ShowDialog();

            if (_hasLifetime)
            {
                window.PreviewMouseDown -= OnHasLifetimeFirstInput;
                window.PreviewKeyDown -= OnHasLifetimeFirstInput;
            }

            // Whatever the view model recorded is returned; in prompt mode Continuing saves and
            // proceeds, but the action itself is set by the view model.
            return _vm.AuthenticationAction;
        }

        public void Close()
        {
            // A host that has already begun closing is left alone, which avoids a second close.
            if (!_isClosing)
            {
                if (_prompt != null)
                    _prompt.Close();
                else if (_dlg != null)
                    _dlg.Close();
            }
        }

        private void ShowDialogConnectionPrompt()
        {
            // The nested dispatcher frame keeps this method from returning until the prompt's
            // Closed handler clears Continue, which makes the prompt behave like a modal dialog
            // while the UI keeps processing messages.
            var frame = new System.Windows.Threading.DispatcherFrame();

            var acctTypeName = _vm.FormType == EnumAccountFormType.VPNCONNECT_CREDENTIALS
                             ? SRID.Media_VPN.Get("VPN")
                             : _vm.AccountDisplayText;

            BindingOperations.SetBinding(_prompt, ConnectionPrompt.TitleProperty, new System.Windows.Data.Binding("FormTitle") { Source = _vm });

            if (!string.IsNullOrEmpty(_vm.AccountDesc))
            {
                var header = _prompt["Header"];
                header.Prefix = _vm.AccountDesc;
            }

            var prefix = _prompt["Prefix"];
            // The view model's own text wins; otherwise the prompt's description is used as a
            // format string. For example, "{0} prefix" with an account type text of "VPN" becomes
            // "VPN prefix".
            prefix.Description = _vm.PrefixDisplayText ?? string.Format(prefix.Description, acctTypeName);
            prefix.Value = _vm.Prefix;
            BindingOperations.SetBinding(prefix, ConnectionPromptOption.VisibilityProperty, new System.Windows.Data.Binding("ShowPrefix") { Source = _vm });
            BindingOperations.SetBinding(prefix, ConnectionPromptOption.IsEditableProperty, new System.Windows.Data.Binding("AllowEditPrefix") { Source = _vm });

            var username = _prompt["Username"];
            username.Description = _vm.UsernameDisplayText ?? string.Format(username.Description, acctTypeName);
            username.Value = _vm.Username;
            BindingOperations.SetBinding(username, ConnectionPromptOption.VisibilityProperty, new System.Windows.Data.Binding("ShowUsername") { Source = _vm });
            BindingOperations.SetBinding(username, ConnectionPromptOption.IsEditableProperty, new System.Windows.Data.Binding("AllowEditUsername") { Source = _vm });

            var domain = _prompt["Domain"];
            domain.Description = _vm.DomainDisplayText ?? string.Format(domain.Description, acctTypeName);
            domain.Value = _vm.Domain;
            BindingOperations.SetBinding(domain, ConnectionPromptComboBox.ValuesProperty, new System.Windows.Data.Binding("DomainList") { Source = _vm });
            BindingOperations.SetBinding(domain, ConnectionPromptOption.IsEditableProperty, new System.Windows.Data.Binding("IsDomainEditable") { Source = _vm });
            BindingOperations.SetBinding(domain, ConnectionPromptOption.VisibilityProperty, new System.Windows.Data.Binding("ShowDomain") { Source = _vm });

            var password = _prompt["Password"];
            password.Description = _vm.PasswordDisplayText ?? string.Format(password.Description, acctTypeName);
            password.Value = _vm.Password;
            BindingOperations.SetBinding(password, ConnectionPromptOption.VisibilityProperty, new System.Windows.Data.Binding("ShowPassword") { Source = _vm });
            BindingOperations.SetBinding(password, ConnectionPromptOption.IsEditableProperty, new System.Windows.Data.Binding("AllowEditPassword") { Source = _vm });

            var pin = _prompt["Pin"];
            pin.Description = _vm.PinDisplayText ?? string.Format(pin.Description, acctTypeName);
            pin.Value = _vm.Pin;
            BindingOperations.SetBinding(pin, ConnectionPromptOption.VisibilityProperty, new System.Windows.Data.Binding("ShowPin") { Source = _vm });
            BindingOperations.SetBinding(pin, ConnectionPromptOption.IsEditableProperty, new System.Windows.Data.Binding("AllowEditPin") { Source = _vm });

            var tokenPin = _prompt["TokenPin"];
            tokenPin.Description = _vm.TokenPinDisplayText ?? string.Format(tokenPin.Description, acctTypeName);
            tokenPin.Value = _vm.TokenPin;
            BindingOperations.SetBinding(tokenPin, ConnectionPromptOption.VisibilityProperty, new System.Windows.Data.Binding("ShowTokenPin") { Source = _vm });
            BindingOperations.SetBinding(tokenPin, ConnectionPromptOption.IsEditableProperty, new System.Windows.Data.Binding("AllowEditTokenPin") { Source = _vm });

            var passcode = _prompt["Passcode"];
            passcode.Description = _vm.PasscodeDisplayText ?? string.Format(passcode.Description, acctTypeName);
            passcode.Value = _vm.Passcode;
            BindingOperations.SetBinding(passcode, ConnectionPromptOption.VisibilityProperty, new System.Windows.Data.Binding("ShowPasscode") { Source = _vm });

            var savePassword = _prompt["SavePassword"];
            savePassword.Description = string.Format(savePassword.Description, acctTypeName);
            savePassword.Value = _vm.SavePasswordValue;
            BindingOperations.SetBinding(savePassword, ConnectionPromptOption.VisibilityProperty, new System.Windows.Data.Binding("ShowSavePassword") { Source = _vm });

            var savePin = _prompt["SavePin"];
            savePin.Description = string.Format(savePin.Description, acctTypeName);
            savePin.Value = _vm.SavePinValue;
            BindingOperations.SetBinding(savePin, ConnectionPromptOption.VisibilityProperty, new System.Windows.Data.Binding("ShowSavePin") { Source = _vm });

            var saveTokenPin = _prompt["SaveTokenPin"];
            saveTokenPin.Description = string.Format(saveTokenPin.Description, acctTypeName);
            saveTokenPin.Value = _vm.SaveTokenPinValue;
            BindingOperations.SetBinding(saveTokenPin, ConnectionPromptOption.VisibilityProperty, new System.Windows.Data.Binding("ShowSaveTokenPin") { Source = _vm });

            var gateway = _prompt["VPNGateway"];
            gateway.Description = string.Format(gateway.Description, acctTypeName);
            gateway.Value = _vm.SelectedGateway;
            BindingOperations.SetBinding(gateway, ConnectionPromptComboBox.ValuesProperty, new System.Windows.Data.Binding("GatewayList") { Source = _vm });
            BindingOperations.SetBinding(gateway, ConnectionPromptOption.VisibilityProperty, new System.Windows.Data.Binding("ShowVpnGateway") { Source = _vm });

            // Focus goes to the first field needing input, in this order: username, then domain,
            // then password.
            if (string.IsNullOrEmpty(_vm.Username) && _vm.AllowEditUsername)
                _prompt["Username"].ShouldFocus = true;
            else if (string.IsNullOrEmpty(_vm.Domain) && _vm.IsDomainEnabled)
                _prompt["Domain"].ShouldFocus = true;
            else if (_vm.AllowEditPassword)
                _prompt["Password"].ShouldFocus = true;

            _prompt.Closed += (sender, e) => { frame.Continue = false; };

            // On timeout the prompt proceeds without copying fields back or saving account data.
            _prompt.TimedOut += (sender, e) => { Proceed(); };

            // The user's values are copied back into the view model before validation. An invalid
            // form cancels continuing and shows the view model's error for each field on the
            // prompt; a valid one saves and proceeds.
            _prompt.Continuing += (sender, e) =>
            {
                _vm.Prefix = (string)_prompt["Prefix"].Value;
                _vm.Username = (string)_prompt["Username"].Value;
                _vm.Domain = (string)_prompt["Domain"].Value;
                _vm.Password = (string)_prompt["Password"].Value;
                _vm.Pin = (string)_prompt["Pin"].Value;
                _vm.TokenPin = (string)_prompt["TokenPin"].Value;
                _vm.Passcode = (string)_prompt["Passcode"].Value;
                // The save options are cast straight to bool, so these prompt values must hold
                // booleans.
                _vm.SavePasswordValue = (bool)_prompt["SavePassword"].Value;
                _vm.SavePinValue = (bool)_prompt["SavePin"].Value;
                _vm.SaveTokenPinValue = (bool)_prompt["SaveTokenPin"].Value;
                _vm.SelectedGateway = (string)_prompt["VPNGateway"].Value;

                e.Cancel = !_vm.IsValidForm;

                _prompt["Prefix"].Error = _vm["Prefix"];
                _prompt["Username"].Error = _vm["Username"];
                _prompt["Domain"].Error = _vm["Domain"];
                _prompt["Password"].Error = _vm["Password"];
                _prompt["Pin"].Error = _vm["Pin"];
                _prompt["TokenPin"].Error = _vm["TokenPin"];
                _prompt["Passcode"].Error = _vm["Passcode"];

                if (!e.Cancel)
                {
                    SaveAccountData();
                    Proceed();
                }
            };

            _prompt.Show();
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        private void Proceed()
        {
            // Only these four form types act; any other type leaves Proceed doing nothing.
            switch (_vm.FormType)
            {
                case EnumAccountFormType.MYACCOUNT:
                    _vm.Save();
                    break;

                case EnumAccountFormType.CONNECT_CREDENTIALS:
                case EnumAccountFormType.VPNCONNECT_CREDENTIALS:
                    _vm.Connect();
                    break;

                case EnumAccountFormType.RECONNECT_CREDENTIALS:
                    _vm.RepeatConnection();
                    break;
            }
        }
    }
}
