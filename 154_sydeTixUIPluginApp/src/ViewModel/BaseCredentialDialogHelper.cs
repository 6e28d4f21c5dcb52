/*
 * Runs a modal account credential dialog on top of the account loading and saving in
 * BaseAccountHelper. The constructor loads the account data, builds the shared view model and
 * binds the window to it. It may give the window an eight-second lifetime when a gateway prompt is
 * requested. ShowDialog returns the action the view model recorded. Closing the window saves the
 * account only when that action matches the one the helper was built for.
 */
using sydeTix.ClientDefinitions;
using sydeTix.PluginConstants;
using System;
using System.Windows;

namespace sydeTix.UIPluginApp.ViewModel
{
    internal abstract class BaseCredentialDialogHelper : BaseAccountHelper
    {
        private readonly MyAccountWindow _dlg;
        private readonly EnumAuthAction _authenticationAction;
        private readonly CAccountData _acctData;
        private readonly bool _accountMustExist;
        private readonly bool _hasLifetime;
        private bool _isClosing;

        public BaseCredentialDialogHelper(EnumAccountFormType formType, string acctName, EnumAuthAction authenticationAction, bool onlyUsernameDomain, AccountCredentials ac)
            : base(acctName, ac)
        {
            // Any supplied credentials mean the account must exist, or ShowDialog returns Ignore.
            _accountMustExist = ac != null;

            _log.Info("new {0}(formType='{1}', acctName='{2}', authenticationAction='{3}', onlyUsernameDomain='{4}')", GetType().Name, formType, _acctName, authenticationAction, onlyUsernameDomain);

            _dlg = new MyAccountWindow();
           
            _acctData = GetAccountData();
            if (onlyUsernameDomain)
            {
                _acctData.Password.Show = false;
                _acctData.Pin.Show = false;
                _acctData.Prefix.Show = false;
                _acctData.SavePassword.Show = false;
                _acctData.Token.Show = false;
            }

            if (_accountCredentials != null && _accountCredentials.PromptType == EnumCredentialDialogType.VPNCredentials)
            {
                formType = EnumAccountFormType.VPNCONNECT_CREDENTIALS;
            }

            // This is a nonzero test on the VpnGateway bits, not EnumCredentialPropertyBitSet, so
            // any overlap counts.
            var hasLifetime = _accountCredentials != null && (_accountCredentials.PromptItems & EnumCredentialPromptType.VpnGateway) != 0;

            _vm = new MyAccountViewModel(formType, _acctData, hasLifetime);
            _vm.AddWindowToClose(_dlg, true);
            _authenticationAction = authenticationAction;

            _dlg.Closing += OnWindowClosing;
            _dlg.DataContext = _vm;
            
            // The lifetime is set only when a gateway is already selected and the form is valid.
            if (hasLifetime && !String.IsNullOrEmpty(_vm.SelectedGateway) && _vm.IsValidForm)
            {
                _hasLifetime = true;
                _dlg.Lifetime = TimeSpan.FromSeconds(8);
            }
        }

        /// <summary>
        /// The first mouse or key input sets the lifetime to zero and unsubscribes, so this runs
        /// once.
        /// </summary>
        private void OnHasLifetimeFirstInput(object sender, EventArgs e)
        {
            _dlg.PreviewMouseDown -= OnHasLifetimeFirstInput;
            _dlg.PreviewKeyDown -= OnHasLifetimeFirstInput;
            _dlg.Lifetime = TimeSpan.Zero;
        }

        private void OnWindowClosing(object sender, EventArgs e)
        {
            // _isClosing stops Close from closing the window again. Example: for
            // BusCredentialsDialogHelper, saving happens only on ProceedToConnect.
            _isClosing = true;
            if (_vm.AuthenticationAction == _authenticationAction)
            {
                SaveAccountData();
            }
            _dlg.Closing -= OnWindowClosing;
        }

        public EnumAuthAction ShowDialog()
        {
            if (_accountMustExist)
            {
                if (_acctData == null || _acctData.Name != _acctName)
                {
                    _log.Error("Account '{0}' does not exist", _acctName);
                    return EnumAuthAction.Ignore;
                }
            }
            // The input handlers are attached only for the span of the modal call.
            if (_hasLifetime)
            {
                _dlg.PreviewMouseDown += OnHasLifetimeFirstInput;
                _dlg.PreviewKeyDown += OnHasLifetimeFirstInput;
            }
            _dlg.ShowDialog();
            if (_hasLifetime)
            {
                _dlg.PreviewMouseDown -= OnHasLifetimeFirstInput;
                _dlg.PreviewKeyDown -= OnHasLifetimeFirstInput;
            }
            return _vm.AuthenticationAction;
        }

        public void Close()
        {
            if (!_isClosing)
            {
                _dlg.Close();
            }
        }
    }
}
