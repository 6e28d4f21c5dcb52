/*
 * Manages credential prompts for network connections, repeat authentication and UI plugin requests
 * through one shared instance. Work is split across two dispatchers. Public entry points run on
 * the UI dispatcher and post to a dedicated credentials dispatcher. That dispatcher checks stored
 * account data, shows dialogs by invoking synchronously back onto the UI dispatcher, and then asks
 * the connectivity manager to connect or set credentials. The open dialog is held in
 * _credentialsDialog so CloseCredentialsDialog can close it, and VerifyAccess calls pin each
 * method to its dispatcher.
 */
using System;
using iMobility.Brokers;
using iMobility.Model;
using iMobility.Resources;
using iMobility.Util;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using sydeTix.ConnectivitySDK;
using sydeTix.Constants;
using sydeTix.CDRLib;
using sydeTix.Logger;
using sydeTix.Presentation.Threading;
using sydeTix.PluginConstants;
using System.Windows.Threading;
using System.Windows;

namespace iMobility.ViewModel
{
    //
    // C# interface for managing and displaying credentials.
    //
    internal class CredentialsVM : BaseViewModel
    {
        private static readonly IAppLog _log = new AppLog("`Credentials:", true);
        private static readonly IConnectivityManager _connectivityMgr = new ConnectivityManager();
        /// <summary>
        /// Captured during static initialization, so MainWindowViewModel.Instance must already be
        /// set when this class is first used.
        /// </summary>
        private static readonly MainWindowViewModel _mainVM = MainWindowViewModel.Instance;
        private static readonly NetworkBroker _networkBroker = new NetworkBroker();

        /// <summary>
        /// The dialog currently shown, or null. It is set and cleared inside the UI-dispatcher
        /// delegate of InternalShowCredentialsDialog.
        /// </summary>
        private BaseCredentialDialogHelper _credentialsDialog;

        /// <summary>
        /// Static field initializers run first; then the singleton and the named dispatcher that
        /// receives all credential work are created.
        /// </summary>
        static CredentialsVM()
        {
            Instance = new CredentialsVM();
            CredentialsDispatcher = DispatcherEx.Create("Credentials Dispatcher");
        }
        private CredentialsVM()
        { }

        public static CredentialsVM Instance { get; private set; }
        public static DispatcherEx CredentialsDispatcher { get; private set; }

        #region Configure Account UI

        /// <summary>
        /// Blocks until the account dialog finishes on the credentials dispatcher, but pushes a
        /// nested frame so the calling thread keeps pumping messages. The dialog is invoked back
        /// onto the UI dispatcher, and a plain blocking wait on the UI thread would leave that
        /// invoke unable to run.
        /// </summary>
        public EnumAuthAction ShowConfigAccount(String accountName, bool forceRequestCredentials, Window parentWindow)
        {
            DispatcherFrame frame = new DispatcherFrame();

            DispatcherOperation operation = CredentialsDispatcher.BeginInvoke<String, EnumCredentialType, bool, Window, EnumAuthAction>(InternalShowConfigAccount, accountName, EnumCredentialType.Account, forceRequestCredentials, parentWindow);
            operation.Completed += (sender, e) => { frame.Continue = false; };
            // Covers an operation that completed before the Completed handler was attached, which
            // would otherwise never end the frame.
            if (operation.Status == DispatcherOperationStatus.Completed) { frame.Continue = false; }

            Dispatcher.PushFrame(frame);
            
            // Once the frame exits, Result holds the value returned by InternalShowConfigAccount.
            return (EnumAuthAction)operation.Result;
        }

        private EnumAuthAction InternalShowConfigAccount(String accountName, EnumCredentialType accountType, bool forceRequestCredentials, Window parentWindow)
        {
            var window = parentWindow;

            return InternalShowCredentialsDialog(accountName, accountType, false, null, window);
        }

        #endregion

        #region Network Connect



        /// <summary>
        /// Must be called on the UI dispatcher. The Network is converted here because this class
        /// reads Network properties only on the UI dispatcher; the method then returns without
        /// waiting for the connection attempt.
        /// </summary>
        public void Connect2Network(Network network, bool forceRequestCredentials, AuthenticationMethod authMethod)
        {
            Dispatcher.VerifyAccess();
            CredentialsDispatcher.BeginInvoke<CNetwork, Network, bool, AuthenticationMethod>(Connect2Network, _networkBroker.Convert(network), network, forceRequestCredentials, authMethod);
        }

        /// <summary>
        /// Runs on the credentials dispatcher. It pauses auto-connect and picks the account and the
        /// username-and-domain flag. It prompts when stored data fails validation or a prompt is
        /// forced, and checks the master account. Finally it shows a connecting state and sends the
        /// connect request.
        /// </summary>
        private void Connect2Network(CNetwork cNetwork, Network network, bool forceRequestCredentials, AuthenticationMethod authMethod)
        {
            CredentialsDispatcher.VerifyAccess();

            //pause autoconnect:
            _connectivityMgr.PauseAutoConnect(cNetwork);

            //get accounts
            String acctName;
            bool onlyUsernameDomain;
            String masterAcct = _connectivityMgr.GetMasterAccountName(!App.PrelogonMode, App.Cookie);
            string networkName = cNetwork.NetworkName;


            bool connectionWasCancelled = false;

            // First match wins. An 802.1x network uses its campus account and the manager's flag.
            // A network with its own account and an auth method other than Any uses that account,
            // with the flag worked out on the UI thread. Anything else uses the master account,
            // needing only username and domain; for example, a network with an account but
            // authMethod Any falls to the master account.
            if (cNetwork.Is8021x) //802.1x network
            {
                acctName = _connectivityMgr.GetCampusNetworkAccount(cNetwork.UniqueNetworkId, out onlyUsernameDomain);
                _log.Info("Using account '{0}' for campus network '{1}' - 8021x (onlyUsernameDomain={2}, isMasterAccount={3})", acctName, cNetwork, onlyUsernameDomain, acctName == masterAcct);
            }
            else if ((!String.IsNullOrEmpty(cNetwork.Account)) && (authMethod != AuthenticationMethod.Any))
            {
                acctName = cNetwork.Account;
                // GetShowUsernameDomainOnlyFromNetwork reads the UI-owned Network and verifies UI
                // access, so it is invoked synchronously on that dispatcher.
                onlyUsernameDomain = BaseViewModel.Dispatcher.Invoke(o => GetShowUsernameDomainOnlyFromNetwork(o), network);
                _log.Info("Using account '{0}' for network '{1}' - from network (onlyUsernameDomain={2}, isMasterAccount={3})", acctName, cNetwork, onlyUsernameDomain, acctName == masterAcct);
            }
            else //master account
            {
                acctName = masterAcct;
                onlyUsernameDomain = true;
                _log.Info("Using master account '{0}' to get username and domain, for network '{1}' - account was null or empty (onlyUsernameDomain={2}, isMasterAccount={3})", acctName, cNetwork, onlyUsernameDomain, acctName == masterAcct);
            }

            //Validate account credentials:
            CAccountData acctData = null;
            // acctData stays null when the account is "NONE" or not found, and is then
            // treated as not auto-assigned.
            if (!ValidateCredentials(acctName, onlyUsernameDomain, out acctData) || forceRequestCredentials)
            {
                // Auto-assigned credentials are never prompted for; if they fail validation the
                // attempt stops here without setting cancelled status or requesting a refresh.
                if (acctData == null || acctData.AutoAssignedCredentials == false)
                {
                    _log.Info("Prompting for credentials for network: {0}", networkName);
                    connectionWasCancelled =
                        (ShowCredentialsDialog(acctName, false, onlyUsernameDomain) == EnumAuthAction.Cancel);
                }
                else
                {
                    _log.Error("Auto assigned credentials found invalid...");
                    return;
                }
            }
            else
            {
                _log.Info("Credentials for network '{0}' were valid, skipping prompt for credentials", networkName);
            }

            //validate SEM-8 account:
            if ((acctData == null || !acctData.AutoAssignedCredentials) && !connectionWasCancelled && acctName != masterAcct)
            {
                CAccountData masterAcctData = null;
                if (!ValidateCredentials(masterAcct, true, out masterAcctData))
                {
                    _log.Info("Prompting for sqm identity for master account : {0}", masterAcct);
                    connectionWasCancelled = (ShowCredentialsDialog(masterAcct, false, true) == EnumAuthAction.Cancel);
                }
            }
            // A cancel in either prompt ends here: status is set to cancelled and a refresh is
            // requested. In prelogon mode an endpoint message also reports the cancel.
            if (connectionWasCancelled)
            {
                _log.Info("Connection to network : {0} canceled", networkName);
                _mainVM.SetStatusConnectionCancelled();
                _mainVM.PostRefreshRequest();

                if (App.PrelogonMode == true)
                {
                    _log.Info("Sending message MsgUIOnCancel to CBL plugin");
                    Utils.SendEPMessage("UI.MsgUIOnCancel");
                }
                return;
            }
            
            // Shows LinkConnecting on the UI before any real state update for the attempt arrives.
            BaseViewModel.Dispatcher.Invoke(_mainVM.SetDummyConnectionState, network, ConnectionState.LinkConnecting);

            // Only the account name is filled in on the user info passed to Connect.
            CUserInfo cUserInfo = new CUserInfo();
            cUserInfo.AccountName = acctName;

            if (_connectivityMgr.Connect(cNetwork, cUserInfo, App.Cookie, authMethod))
            {
                _log.Info("** Connect request sent to network : {0} by user : {1}", networkName, _mainVM.GetConnectUser(acctData));
            }
            else
            {
                _log.Info("## Failed to Connect to : {0} by user : {1}", networkName, _mainVM.GetConnectUser(acctData));
                // A rejected request is rolled back with CancelConnection(…, false); the cancel
                // path in ShowRepeatAuthentication passes true instead.
                _mainVM.CancelConnection(cNetwork, false);
            }
        }

        /// <summary>
        /// Decides for a non-802.1x network whether the prompt needs only username and domain.
        /// Mobile data yields false. Otherwise any of these rules sets true: secured POP iPass
        /// without auth method, secured POP non-iPass, iPass whose auth method starts with FH, or
        /// neither kind with no auth method. A restricted WiFi network is then forced back to
        /// false, so a restricted, secured POP, non-iPass WiFi network ends false.
        /// </summary>
        private bool GetShowUsernameDomainOnlyFromNetwork(Network network)
        {
            Dispatcher.VerifyAccess();

            Logic.Assert(!network.Is8021x, "For 802.1x (OCR) network, onlyUsernameDomain's value is obtained from GetCampusNetworkAccount. Don't override subsequently.");

            bool showUsernameDomainOnly = false;

            // 'not cellular'
            if (!(network.MediaType == EnumMediaType.MobileData))
            {
                if (network.IsSecuredPop && network.IsiPassNetwork && !network.HasAuthMethod)
                {
                    // ONLY discovered by POP Router Discovery >>and no Auth Method list...<<
                    showUsernameDomainOnly = true;
                }
                else if (network.IsSecuredPop && !network.IsiPassNetwork)
                {
                    // corporate has no Auth Method
                    showUsernameDomainOnly = true;
                }
                else if (network.IsiPassNetwork && network.HasAuthMethod && network.AuthMethod.StartsWith("FH"))
                {
                    // DOFH network to show >>username<< only
                    showUsernameDomainOnly = true;
                }
                else if (!network.IsSecuredPop && !network.IsiPassNetwork && !network.HasAuthMethod)
                {
                    // PUBLIC network without an Auth Method
                    showUsernameDomainOnly = true;
                }

                // we've overridden DOFH WiFi mode above (possibly), now lets check if we're really still a DOFH network, but in native wifi mode
                if (network.MediaType == EnumMediaType.WiFi && network.IsRestrictedNetwork)
                {
                    showUsernameDomainOnly = false;
                }
            }

            _log.Info("showUsernameDomainOnly={0} for network '{1}': IsSecuredPop={2}, IsiPassNetwork={3}, AuthMethod={4}", showUsernameDomainOnly, network, network.IsSecuredPop, network.IsiPassNetwork, network.HasAuthMethod ? network.AuthMethod : "<null>");

            return showUsernameDomainOnly;
        }




        #endregion

        #region Plugin iMobilityADUI iMobilityAdvancedADUI communication 

        /// <summary>
        /// Runs on the credentials dispatcher and returns the account's stored username, domain and
        /// password, prompting first when needed. An empty account name means the master account.
        /// The account is validated with all shown fields required. When connecting with a
        /// non-master account, the master account must also have a username and domain. Returns
        /// false only when a prompt is cancelled; outputs stay null for values the account lacks.
        /// </summary>
        public bool ShowUICredentialsDialog(String accName, bool connecting, out String username, out String domain, out String password, bool forceDisplayCredentialsPrompt = false)
        {
            CredentialsDispatcher.VerifyAccess();

            String acctName;
            String masterAccount;
            CAccountData acctData;
            CAccountData masterAccountData;
            String storedPassword = String.Empty;

            username = domain = null;
            password = null;

            // Called with false here, whereas Connect2Network passes !App.PrelogonMode.
            masterAccount = _connectivityMgr.GetMasterAccountName(false, App.Cookie);
            if (String.IsNullOrEmpty(accName))
            {
                _log.Info("UI Plugin: AccName is invalid, defaulting to Master Account.");
                accName = masterAccount;
            }
            acctName = accName;

            if (!ValidateCredentials(acctName, false, out acctData) || forceDisplayCredentialsPrompt == true)
            {
                if (ShowCredentialsDialog(acctName, false, false) == EnumAuthAction.Cancel)
                {
                    _log.Info("UI Credentials dialog cancelled");
                    return false;
                }
            }
            if (acctName != masterAccount)
            {
                if (connecting && !ValidateCredentials(masterAccount, true, out masterAccountData) && ShowCredentialsDialog(masterAccount, false, true) == EnumAuthAction.Cancel)
                {
                    _log.Info("UI Credentials dialog cancelled during master credentials prompt.");
                    return false;
                }
            }

            // Fetched fresh after any prompting rather than reusing acctData from the validation
            // step.
            CAccountData acctDataOut = _connectivityMgr.GetAccount(acctName, App.Cookie);
            if (acctDataOut != null && acctDataOut.Username != null && acctDataOut.Username.Value != null)
            {
                username = acctDataOut.Username.Value;
            }
            if (acctDataOut != null && acctDataOut.Domain.Value != null)
            {
                domain = acctDataOut.Domain.Value;
            }
            if (acctDataOut != null && acctDataOut.Password.Value != null)
            {
                storedPassword = acctDataOut.Password.Value;
                if (!String.IsNullOrEmpty(storedPassword))
                {
                    // The stored password goes through CDRManager.GetLocalData before it is
                    // returned; an empty stored value leaves password null.
                    password = CDRManager.CDRManagerInstance.GetLocalData(storedPassword);
                }
            }

            return true;
        }
        /// <summary>
        /// Maps isVPN to the VPN or Standard dialog type; like the method it wraps, it must run on
        /// the credentials dispatcher.
        /// </summary>
        public EnumAuthAction ShowCredentialsDialog(string acctName, bool isVPN, bool onlyUsernameDomain, AccountCredentials acctcred = null)
        {
            EnumCredentialType type = isVPN ? EnumCredentialType.VPN : EnumCredentialType.Standard;
            return InternalShowCredentialsDialog(acctName, type, onlyUsernameDomain, acctcred);
        }
        /// <summary>
        /// Blocks the credentials thread while the dialog runs on the UI dispatcher at Background
        /// priority, then returns the dialog's result. The helper follows credentialType, with
        /// Standard or any unlisted value using CredentialsDialogHelper. Without a parent window,
        /// the application's main window is used.
        /// </summary>
        private EnumAuthAction InternalShowCredentialsDialog(string acctName, EnumCredentialType credentialType, bool onlyUsernameDomain = false, AccountCredentials acctcred = null, Window parentWindow = null)
        {
            CredentialsDispatcher.VerifyAccess();
            // Only one dialog may be tracked, because CloseCredentialsDialog acts on this single
            // field.
            Logic.Assert((_credentialsDialog == null), "Credentials Dialog is already open");

            return Dispatcher.Invoke(DispatcherPriority.Background, (Func<EnumAuthAction>)delegate
                {
                    // Read on the UI thread inside the delegate and passed to the helpers as their
                    // save-password prompt flag.
                    var savePwdPrompt = ConnectionStatusViewModel.Instance.DisplayToast;
                    parentWindow = parentWindow ?? App.Current.MainWindow;

                    try
                    {
                        switch (credentialType)
                        {
                            case EnumCredentialType.RepeatAuthentication:
                                _credentialsDialog = new RepeatCredentialsDialogHelper(acctName, parentWindow, savePwdPrompt, onlyUsernameDomain);
                                break;
                            case EnumCredentialType.VPN:
                                _credentialsDialog = new VPNCredentialsDialogHelper(acctName, parentWindow, savePwdPrompt, acctcred);
                                break;
                            case EnumCredentialType.Account:
                                _credentialsDialog = new AccountCredentialsDialogHelper(acctName, parentWindow);
                                break;
                            default:
                                _credentialsDialog = new CredentialsDialogHelper(acctName, parentWindow, savePwdPrompt, onlyUsernameDomain);
                                break;
                        }

                        return _credentialsDialog.ShowDialog();
                    }
                    finally
                    {
                        // Cleared in finally, so a dialog that throws still frees the field for
                        // the next prompt and the assertion above.
                        _credentialsDialog = null;
                    }
                });
        }

        /// <summary>
        /// Fills prefix and auth format from the named account, or from the master account when the
        /// name is empty. A missing account or attribute leaves the output null, and the method
        /// returns true in every case.
        /// </summary>
        public bool GetAccountDetails(String acctName, out String custPrefix, out String authFormat)
        {
            custPrefix = authFormat = null;

            if (String.IsNullOrEmpty(acctName))
            {
                _log.Info("UI Plugin: AccName is invalid, defaulting to Master Account.");
                String masterAccount = _connectivityMgr.GetMasterAccountName(false, App.Cookie);
                acctName = masterAccount;
            }

            CAccountData acctData = _connectivityMgr.GetAccount(acctName, App.Cookie);

            if (acctData != null)
            {
                if ((acctData.Prefix != null) && (acctData.Prefix.Value != null))
                {
                    custPrefix = acctData.Prefix.Value;
                }

                if ((acctData.AuthFormat != null) && (acctData.AuthFormat.Value != null))
                {
                    authFormat = acctData.AuthFormat.Value;
                }
            }
            return true;
        }

        /// <summary>
        /// Must be called on the UI dispatcher; it posts the prompt to the credentials dispatcher
        /// and returns. The dialog is closed when the network's connection state differs from the
        /// state captured in cNetwork at conversion.
        /// </summary>
        public void ShowRepeatAuthentication(Network network)
        {
            Dispatcher.VerifyAccess();

            _log.Info("ShowRepeatAuthentication: Entering");

            //argument check
            if (network == null)
            {
                _log.Info("ShowRepeatAuthentication: Exiting: network = null");
                return;
            }

            _mainVM.StatusCode = MainWindowViewModel.EnumStatusCode.CredentialsRequired;

            CNetwork cNetwork = _networkBroker.Convert(network);

            CredentialsDispatcher.BeginInvoke((Action)delegate
            {
                // Get account details
                String acctName = cNetwork.Account;
                bool onlyUsernameDomain = false;

                // 802.1x networks take the campus account; NONE or empty from either source falls
                // back to the master account.
                if (cNetwork.Is8021x)  //802.1x network
                {
                    acctName = _connectivityMgr.GetCampusNetworkAccount(cNetwork.UniqueNetworkId, out onlyUsernameDomain);
                }

                if ((acctName == "NONE") || (String.IsNullOrEmpty(acctName)))
                {
                    acctName = _connectivityMgr.GetMasterAccountName(false, App.Cookie);
                }

                bool hasStateChanged = false;

                // Declared before assignment so the lambda can unsubscribe itself. On the first
                // update where the live state differs from cNetwork's, it detaches, records the
                // change and closes the open dialog.
                EventHandler onUpdateProcessed = null;
                onUpdateProcessed = (sender, e) =>
                {
                    //we will close the credential dialog if the state changed.
                    if (network.ConnectionState != cNetwork.ConnectionState)
                    {
                        _mainVM.UpdateProcessed -= onUpdateProcessed;
                        hasStateChanged = true;

                        CloseCredentialsDialog();
                    }
                };

                // Subscribed before the dialog opens so a change during the prompt is seen, and
                // removed afterwards for the case where no change arrived.
                _mainVM.UpdateProcessed += onUpdateProcessed;
                EnumAuthAction result = InternalShowCredentialsDialog(acctName, EnumCredentialType.RepeatAuthentication, onlyUsernameDomain);
                _mainVM.UpdateProcessed -= onUpdateProcessed;

                // When a state change closed the dialog, its result is ignored and the state
                // change is only logged.
                if (!hasStateChanged)
                {
                    switch (result)
                    {
                        case EnumAuthAction.Cancel:
                            _log.Info("Repeat credentials window cancelled");
                            _mainVM.SetStatusConnectionCancelled();

                            // The connection is cancelled only while it is neither disconnected
                            // nor connected, checked on the UI thread.
                            if (App.UiDispatcher.Invoke(o => (!o.IsDisconnected) && (!o.IsConnected), network))
                                _mainVM.CancelConnection(cNetwork, true);

                            return;
                        case EnumAuthAction.Ignore:
                            _log.Info("ShowRepeatAuthentication: Exiting: CredentialsDialog is already opened");
                            return;
                        default:
                            break;
                    }

                    // Any other result hands the account to the existing connection through
                    // SetCredential rather than sending a new connect request.
                    _mainVM.StatusCode = MainWindowViewModel.EnumStatusCode.RepeatAuthentication;

                    CUserInfo cUserInfo = new CUserInfo();
                    cUserInfo.AccountName = acctName;

                    if (_connectivityMgr.SetCredential(cNetwork, cUserInfo))
                    {
                        _log.Info("** Repeat authentication Successfully to : {0} by user : {1}@{2}", cNetwork.NetworkName, cUserInfo.UserName, cUserInfo.DomainName);
                    }
                    else
                    {
                        _log.Info("## Failed to Connect to : {0} by user : {1}@{2}", cNetwork.NetworkName, cUserInfo.UserName, cUserInfo.DomainName);
                        _mainVM.CancelConnection(cNetwork, false);
                    }
                }
                else
                {
                    ConnectionState refreshedState = App.UiDispatcher.Invoke(o => o.ConnectionState, network);
                    _log.Info("Repeat credentials window closed because of ConnectionState update: {0} -> {1}", cNetwork.ConnectionState, refreshedState);
                }
            });
        }


        /// <param name="formType">null indicates no restriction, i.e. force</param>
        internal void CloseCredentialsDialog(EnumAccountFormType? formType = null)
        {
            // A null formType closes whatever dialog is open; otherwise only a dialog of that form
            // type is closed.
            if (_credentialsDialog != null && 
                (formType == null || formType == _credentialsDialog.FormType))
                _credentialsDialog.Close();
        }
        #endregion
        #region Utility functions
        /// <summary>
        /// Looks up the account and reports whether every shown attribute has a value. NONE, or an
        /// account the manager does not return, counts as valid with acctData null. With
        /// onlyUsernameDomain, the Show flags of Password, Pin, Prefix, SavePassword and Token are
        /// cleared first, so only Username and Domain can fail. Callers receive the object with
        /// those flags changed.
        /// </summary>
        private static bool ValidateCredentials(String acctName, bool onlyUsernameDomain, out CAccountData acctData)
        {
            CredentialsDispatcher.VerifyAccess();

            bool ret = true;
            acctData = null;

            if (acctName != "NONE")
            {
                acctData = _connectivityMgr.GetAccount(acctName, App.Cookie);
                if (acctData != null)
                {
                    if (onlyUsernameDomain == true)
                    {
                        acctData.Password.Show = false;
                        acctData.Pin.Show = false;
                        acctData.Prefix.Show = false;
                        acctData.SavePassword.Show = false;
                        acctData.Token.Show = false;
                    }
                    // For example, Username "jo" shown and Domain shown but empty gives invalid,
                    // so the caller prompts.
                    if (!ValidateCredentials(acctData, onlyUsernameDomain))
                    {
                        ret = false;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Valid unless a non-null attribute among the six listed is shown yet empty; SavePassword
        /// is logged but not checked. Null acctData counts as valid.
        /// </summary>
        private static bool ValidateCredentials(CAccountData acctData, bool onlyUsernameDomain)
        {
            bool bValid = true;

            if (acctData != null)
            {
                CAttributeBase[] attributes = {
                    acctData.Prefix,
                    acctData.Username,
                    acctData.Domain,
                    acctData.Password,
                    acctData.Pin,
                    acctData.Token
                    };

                foreach (CAttributeBase attribute in attributes)
                {
                    if (attribute != null && attribute.Show == true &&
                        String.IsNullOrEmpty(attribute.Value) == true)
                    {
                        bValid = false;
                        break;
                    }
                }

                // The log line records flags and a per-attribute status, not the attribute values.
                System.Text.StringBuilder sb = new System.Text.StringBuilder("ValidateCredentials");

                sb.AppendFormat(": Valid={0}", bValid);
                sb.AppendFormat(", Name={0}", acctData.Name);
                sb.AppendFormat(", OnlyUsernameDomain={0}", onlyUsernameDomain);
                sb.AppendFormat(", Description={0}", acctData.Description);
                sb.AppendFormat(", DisplayText={0}", acctData.DisplayText);
                sb.AppendFormat(", Type={0}", acctData.Type);

                AppendAttribute(sb, "SavePassword", acctData.SavePassword);
                AppendAttribute(sb, "Prefix", acctData.Prefix);
                AppendAttribute(sb, "Username", acctData.Username);
                AppendAttribute(sb, "Domain", acctData.Domain);
                AppendAttribute(sb, "Password", acctData.Password);
                AppendAttribute(sb, "Pin", acctData.Pin);
                AppendAttribute(sb, "Token", acctData.Token);

                _log.Info(sb.ToString());
            }
            return bValid;
        }

        /// <summary>
        /// Writes null, hide, empty or valid, tested in that order, so a hidden attribute with no
        /// value logs hide.
        /// </summary>
        private static void AppendAttribute(System.Text.StringBuilder sb, String name, CAttributeBase attribute)
        {
            sb.AppendFormat(", {0}=", name);
            if (attribute == null)
            {
                sb.Append("null");
            }
            else if (!attribute.Show)
            {
                sb.Append("hide");
            }
            else if (String.IsNullOrEmpty(attribute.Value))
            {
                sb.Append("empty");
            }
            else
            {
                sb.Append("valid");
            }
        }
        #endregion

    }
}
