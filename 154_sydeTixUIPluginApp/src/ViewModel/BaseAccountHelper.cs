/*
 * Loads one named account from the MultiAccountMgr singleton into a CAccountData object for the UI
 * and writes edited values back. GetAccountData fetches an AccountInfo and turns its attribute map
 * into one data object per credential field through FillInAccountData. It then narrows which
 * fields are shown using the optional AccountCredentials prompt bits. SaveAccountData works the
 * other way: it takes the CAccountData held by the shared _vm, re-reads the stored account, copies
 * values and save choices onto it, updates the manager, and may store a changed VPN gateway. A
 * derived class must assign _vm before saving.
 */
using System;
using System.Collections.Generic;
using sydeTix.ClientDefinitions;
using sydeTix.PluginConstants;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.Logger;

namespace sydeTix.UIPluginApp.ViewModel
{
    /// <summary>
    /// Base for helpers that load, edit and save one account. It holds the account name, the
    /// optional prompt settings and the view model shared with derived classes.
    /// </summary>
    internal abstract class BaseAccountHelper
    {
        /// <summary>
        /// Name used for the lookup and for the match check in GetAccountData. When credentials are
        /// supplied it comes from their AccountName, and the acctName argument is ignored.
        /// </summary>
        protected readonly string _acctName;
        /// <summary>
        /// Optional prompt settings. When null, fields keep the visibility stored with the account
        /// and no custom prompt text is applied.
        /// </summary>
        protected readonly AccountCredentials _accountCredentials;
        protected readonly IAppLog _log = new AppLog(String.Empty, true);
        /// <summary>
        /// Not assigned in this class. SaveAccountData reads it without a check, so a derived class
        /// must set it before any save.
        /// </summary>
        protected MyAccountViewModel _vm;

        public BaseAccountHelper(string acctName, AccountCredentials ac = null)
        {
            _acctName = ac == null ? acctName : ac.AccountName;
            _accountCredentials = ac;            
        }

        /// <summary>
        /// Returns null when _acctName is null, when the manager lookup fails, or when the returned
        /// account name does not match exactly (case-sensitive string equality). Otherwise it
        /// returns a fully populated CAccountData.
        /// </summary>
        protected CAccountData GetAccountData()
        {
            CAccountData acctData = null;

            if (_acctName != null)
            {
                var acctInfo = new AccountInfo();
                var multiUserAccountManager = MultiAccountMgr.Instance;

                // Get account details
                bool ret = multiUserAccountManager.GetAccount(_acctName, ref acctInfo);
                // The name is checked again so that a lookup returning a different account counts
                // as not found.
                if (ret && acctInfo != null && acctInfo.m_AccountName == _acctName)
                {
                    acctData = FillInAccountData(acctInfo);
                    // Prompt bits override the stored visibility only when at least one is
                    // defined. Example: PromptItems = Username | Password gives Show = true for
                    // Username, Password and SavePassword. Domain, Pin, SavePin and Prefix get
                    // Show = false.
                    if (_accountCredentials != null && _accountCredentials.PromptItems != EnumCredentialPromptType.NoneDefined)
                    {
                        if (acctData.AuthFormat != null)
                        {
                            acctData.AuthFormat.Show = EnumCredentialPropertyBitSet(_accountCredentials.PromptItems, EnumCredentialPromptType.AuthFormat);
                        }
                        if (acctData.Domain != null)
                        {
                            acctData.Domain.Show = EnumCredentialPropertyBitSet(_accountCredentials.PromptItems, EnumCredentialPromptType.Domain);
                        }
                        if (acctData.Password != null)
                        {
                            acctData.Password.Show = EnumCredentialPropertyBitSet(_accountCredentials.PromptItems, EnumCredentialPromptType.Password);
                        }
                        if (acctData.SavePassword != null)
                        {
                            // SavePassword follows the Password bit, so its save option is shown
                            // exactly when the password field is.
                            acctData.SavePassword.Show = EnumCredentialPropertyBitSet(_accountCredentials.PromptItems, EnumCredentialPromptType.Password);
                        }
                        if (acctData.Pin != null)
                        {
                            acctData.Pin.Show = EnumCredentialPropertyBitSet(_accountCredentials.PromptItems, EnumCredentialPromptType.Pin);
                        }
                        if (acctData.SavePin != null)
                        {
                            // SavePin follows the Pin bit in the same way.
                            acctData.SavePin.Show = EnumCredentialPropertyBitSet(_accountCredentials.PromptItems, EnumCredentialPromptType.Pin);
                        }
                        if (acctData.Prefix != null)
                        {
                            acctData.Prefix.Show = EnumCredentialPropertyBitSet(_accountCredentials.PromptItems, EnumCredentialPromptType.Prefix);
                        }
                        // Token PIN, its save option and the passcode are only ever narrowed, all
                        // by the Passcode bit. A field already hidden stays hidden even when that
                        // bit is set. A shown field is hidden when the bit is clear.
                        if (acctData.TokenPin != null && acctData.TokenPin.Show)
                        {
                            acctData.TokenPin.Show = EnumCredentialPropertyBitSet(_accountCredentials.PromptItems, EnumCredentialPromptType.Passcode);
                        }
                        if (acctData.SaveTokenPin != null && acctData.SaveTokenPin.Show)
                        {
                            acctData.SaveTokenPin.Show = EnumCredentialPropertyBitSet(_accountCredentials.PromptItems, EnumCredentialPromptType.Passcode);
                        }
                        if (acctData.Passcode != null && acctData.Passcode.Show)
                        {
                            acctData.Passcode.Show = EnumCredentialPropertyBitSet(_accountCredentials.PromptItems, EnumCredentialPromptType.Passcode);
                        }
                        if (acctData.Username != null)
                        {
                            acctData.Username.Show = EnumCredentialPropertyBitSet(_accountCredentials.PromptItems, EnumCredentialPromptType.Username);
                        }
                    }
                    // A non-empty custom prompt replaces the stored display text only for the
                    // CustomCredentials dialog type. It applies even when no prompt items are
                    // defined.
                    if (_accountCredentials != null && _accountCredentials.PromptType == EnumCredentialDialogType.CustomCredentials && !String.IsNullOrEmpty(_accountCredentials.CustomPrompt))
                    {
                        acctData.DisplayText = _accountCredentials.CustomPrompt;
                    }
                    
                }
                
                // The log line reports either the account description or a not-found message.
                if (acctData!=null)
                {
                    _log.Info("Account details for {0} are {1}", _acctName, acctData.Description);    
                }
                else
                {
                    _log.Info("Account details not found for : {0} ", _acctName);
                }

                

            }

            return acctData;
        }

        /// <summary>
        /// Turns the stored attribute map into per-field UI data. It returns null only for null
        /// input, and skips keys the switch does not handle.
        /// </summary>
        private CAccountData FillInAccountData(AccountInfo acctInfo)
        {
            CAccountData acctData = null;

            if (acctInfo != null)
            {
                acctData = new CAccountData();

                acctData.Name = acctInfo.m_AccountName;
                acctData.Description = acctInfo.m_Description;
                acctData.DisplayText = acctInfo.m_DisplayText;

                #region Populate Username attribute

                // All ten field objects are created before the loop and attached afterwards. A
                // field whose attribute is absent therefore still ends up as a non-null object
                // with default settings, and callers can set Show on it directly.
                var username = new CUsernameData();
                var domain = new CDomainData();
                var password = new CPasswordData();
                var savePassword = new CSavePasswordData();
                var prefix = new CPrefixData();
                var pin = new CPinData();
                var savePin = new CSavePinData();
                var tokenPin = new CTokenPinData();
                var saveTokenPin = new CSaveTokenPinData();
                var passcode = new CPasscodeData();

                foreach (var kvp in acctInfo.m_AccountAttributes)
                {
                    switch (kvp.Key)
                    {
                        #region Username attribute

                        case ENUMACCOUNTATTRIBUTE.ATTR_USERNAME:

                            // Each value is cast with 'as' to the attribute class that matches its
                            // key.
                            var attribUsername = kvp.Value as AttributeUsername;
                            username.Show = attribUsername.Display;
                            username.Value = attribUsername.Value;
                            username.AllowModify = attribUsername.AllowEdit;
                            username.DisplayText = attribUsername.DisplayText;

                            break;

                        #endregion Username attribute

                        #region Company Handling attribute

                        case ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN:

                            var attribDomain = kvp.Value as AttributeDomain;
                            domain.Show = attribDomain.Display;
                            domain.Value = attribDomain.Value;
                            domain.AllowModify = attribDomain.AllowEdit;
                            domain.DisplayText = attribDomain.DisplayText;
                            // The domain choices are copied item by item into a new list. When
                            // AttributeValues is null, DomainValues keeps the value it had at
                            // construction.
                            if (attribDomain.AttributeValues != null)
                            {
                                domain.DomainValues = new List<string>();
                                foreach (var item in attribDomain.AttributeValues)
                                {
                                    domain.DomainValues.Add(item);
                                }
                            }
                            break;

                        #endregion Company Handling attribute

                        #region Password attribute

                        case ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD:

                            var attribPassword = kvp.Value as AttributePassword;
                            password.AllowModify = attribPassword.AllowEdit;
                            password.DisplayText = attribPassword.DisplayText;
                            password.Show = attribPassword.Display;
                            password.EnableSave = attribPassword.EnableSave;

                            // The save choice is held as the text "yes" or "no", which
                            // GetUpdatedAdminAccount reads back. Example: EnableSave true gives
                            // "yes". When ShowSavePassword is false, only DisplayText is set, and
                            // Show, Value and AllowModify keep their initial values.
                            savePassword.DisplayText = String.Empty;
                            if (attribPassword.ShowSavePassword)
                            {
                                savePassword.Show = true;
                                savePassword.Value = attribPassword.EnableSave ? "yes" : "no";
                                savePassword.AllowModify = attribPassword.AllowEditCache;
                            }
                            password.Value = attribPassword.Value;

                            break;

                        #endregion Password attribute

                        #region Prefix attribute     
               
                        case ENUMACCOUNTATTRIBUTE.ATTR_PREFIX:

                            var attribPrefix = kvp.Value as AttributePrefix;
                            prefix.AllowModify = attribPrefix.AllowEdit;
                            prefix.DisplayText = attribPrefix.DisplayText;
                            prefix.Show = attribPrefix.Display;
                            prefix.Value = attribPrefix.Value;

                            break;

                        #endregion Prefix attribute

                        #region PIN attribute

                        case ENUMACCOUNTATTRIBUTE.ATTR_PIN:
                     
                            var attribPin = kvp.Value as AttributePIN;
                            pin.AllowModify = attribPin.AllowEdit;
                            pin.DisplayText = attribPin.DisplayText;
                            pin.Show = attribPin.Display;
                            pin.EnableSave = attribPin.EnableSave;

                            // The PIN save option follows the same rule as the password one,
                            // driven by ShowSavePin and AllowEditCache.
                            savePin.DisplayText = String.Empty;
                            if (attribPin.ShowSavePin)
                            {
                                savePin.Show = true;
                                savePin.Value = attribPin.EnableSave ? "yes" : "no";
                                savePin.AllowModify = attribPin.AllowEditCache;
                            }
                            pin.Value = attribPin.Value;

                            break;

                        #endregion PIN attribute

                        #region Passcode attribute

                        case ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE:

                            var attribPasscode = kvp.Value as AttributePasscode;
                            passcode.DisplayText = attribPasscode.DisplayText;
                            passcode.Show = attribPasscode.Display;
                            passcode.AllowModify = attribPasscode.AllowEdit;
                            // The passcode is never filled in from storage. It starts empty, so
                            // the user enters it each time.
                            passcode.Value = String.Empty;

                            break;

                        #endregion Passcode attribute

                        #region Token attribute

                        case ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN:

                            var attribToken = kvp.Value as AttributeTokenPin;
                            tokenPin.AllowModify = attribToken.AllowEdit;
                            tokenPin.DisplayText = attribToken.DisplayText;
                            tokenPin.Show = attribToken.Display;
                            tokenPin.EnableSave = attribToken.EnableSave;
                            tokenPin.Value = attribToken.Value;

                            saveTokenPin.DisplayText = String.Empty;
                            // On the token attribute, ShowSavePin controls the token PIN save
                            // option, with the same "yes"/"no" encoding.
                            if (attribToken.ShowSavePin)
                            {
                                saveTokenPin.Show = true;
                                saveTokenPin.Value = attribToken.EnableSave ? "yes" : "no";
                                saveTokenPin.AllowModify = attribToken.AllowEditCache;
                            }

                            break;

                        #endregion Token attribute
                    }
                }
                // The field objects are attached even when their attribute was missing from the
                // map.
                acctData.Username = username;
                acctData.Domain = domain;
                acctData.Password = password;
                acctData.SavePassword = savePassword;
                acctData.SavePin = savePin;
                acctData.Prefix = prefix;
                acctData.Pin = pin;
                acctData.Passcode = passcode;
                acctData.TokenPin = tokenPin;
                acctData.SaveTokenPin = saveTokenPin;

                #endregion Populate Username attribute
            }

            return acctData;
        }

        /// <summary>
        /// Saves the selected account data.
        /// </summary>
        /// <returns></returns>
        protected bool SaveAccountData()
        {
            // The result is the manager's UpdateAccount result. The gateway save below does not
            // change it.
            var accountUpdated = false;

            var acctData = _vm.AccountData;

            // The stored account is re-read and only values and save flags are overwritten, so
            // other stored settings pass through unchanged.
            var acctInfo = GetUpdatedAdminAccount(acctData);
            var multiUserAccountManager = MultiAccountMgr.Instance;

            accountUpdated = multiUserAccountManager.UpdateAccount(acctInfo);
            _log.Info("Account updated ? : {0}", accountUpdated);

            // The gateway is written only when its selector is visible and the view model reports
            // a change. This happens after the account update, whatever that update returned.
            if (_vm.ShowVpnGateway == System.Windows.Visibility.Visible && _vm.HasVpnGatewayChanged)
            {
                SaveSelectedGateway(_vm.SelectedGateway);
                _log.Info("VPN Gateway set to {0}", _vm.SelectedGateway);
            }
            return accountUpdated;
        }

        private void SaveSelectedGateway(string selectedGateway)
        {
            // A null or empty selection is only logged. Otherwise the same value goes to
            // SetSelectedGatewayToReg and then to SetSelectedGatewayToBus.
            if (string.IsNullOrEmpty(selectedGateway))
            {
                _log.Info("SelectedGateway is empty");
                return;
            }

            VPNGatewayViewModel.SetSelectedGatewayToReg(selectedGateway);
            VPNGatewayViewModel.SetSelectedGatewayToBus(selectedGateway);
        }

        /// <summary>
        /// Gets the updated admin account.
        /// This method takes the AccountInfo from MultiAccountMgr and updates with the latest values
        /// that are on the UI screen
        /// </summary>
        /// <param name="acctData">The acct data.</param>
        /// <returns></returns>
        private AccountInfo GetUpdatedAdminAccount(CAccountData acctData)
        {
            // When acctData is null, this new, empty AccountInfo is returned as it is. When
            // GetAccount returns false, whatever acctInfo then holds is returned without edits.
            var acctInfo = new AccountInfo();

            if (acctData != null)
            {
                var multiUserAccountManager = MultiAccountMgr.Instance;

                // Get account details
                bool ret = multiUserAccountManager.GetAccount(acctData.Name, ref acctInfo);
                if (ret)
                {
                    // Only Value and EnableSave are written back; display, edit and cache settings
                    // stay as stored. A null field object in acctData leaves that attribute
                    // untouched.
                    foreach (var kvp in acctInfo.m_AccountAttributes)
                    {
                        switch (kvp.Key)
                        {
                            #region Username attribute

                            case ENUMACCOUNTATTRIBUTE.ATTR_USERNAME:

                                if (acctData.Username != null)
                                {
                                    var attribUsername = kvp.Value as AttributeUsername;
                                    attribUsername.Value = acctData.Username.Value;
                                }
                                break;

                            #endregion Username attribute

                            #region Company Handling attribute

                            case ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN:

                                if (acctData.Domain != null)
                                {
                                    var attribDomain = kvp.Value as AttributeDomain;
                                    attribDomain.Value = acctData.Domain.Value;
                                }
                                break;

                            #endregion Company Handling attribute

                            #region Password attribute

                            case ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD:

                                if (acctData.Password != null)
                                {
                                    var attribPassword = kvp.Value as AttributePassword;
                                    attribPassword.Value = acctData.Password.Value;

                                    // A missing or empty save choice leaves EnableSave as stored.
                                    if (acctData.SavePassword != null && !String.IsNullOrEmpty(acctData.SavePassword.Value))
                                    {
                                        // "no" turns saving off only for the FOREVER cache type,
                                        // while "yes" always turns it on. Any other text leaves
                                        // EnableSave as stored. Case is ignored through ToLower.
                                        // Example: a non-FOREVER attribute with EnableSave true
                                        // keeps true even when the user chose "no".
                                        if (attribPassword.CacheType == ENUMCACHETYPE.FOREVER &&
                                            acctData.SavePassword.Value.ToLower() == "no")
                                        {
                                            attribPassword.EnableSave = false;
                                        }
                                        else if (acctData.SavePassword.Value.ToLower() == "yes")
                                        {
                                            attribPassword.EnableSave = true;
                                        }
                                    }
                                }

                                break;

                            #endregion Password attribute

                            #region Prefix attribute

                            case ENUMACCOUNTATTRIBUTE.ATTR_PREFIX:

                                if (acctData.Prefix != null)
                                {
                                    var attribPrefix = kvp.Value as AttributePrefix;
                                    attribPrefix.Value = acctData.Prefix.Value;
                                }
                                break;

                            #endregion Prefix attribute

                            #region PIN attribute

                            case ENUMACCOUNTATTRIBUTE.ATTR_PIN:

                                if (acctData.Pin != null)
                                {
                                    var attribPin = kvp.Value as AttributePIN;
                                    attribPin.Value = acctData.Pin.Value;

                                    // The PIN uses the same yes/no rule as the password.
                                    if (acctData.SavePin != null && !String.IsNullOrEmpty(acctData.SavePin.Value))
                                    {
                                        if (attribPin.CacheType == ENUMCACHETYPE.FOREVER &&
                                            acctData.SavePin.Value.ToLower() == "no")
                                        {
                                            attribPin.EnableSave = false;
                                        }
                                        else if (acctData.SavePin.Value.ToLower() == "yes")
                                        {
                                            attribPin.EnableSave = true;
                                        }
                                    }
                                }

                                break;

                            #endregion PIN attribute

                            #region Passcode attribute

                            // Note : Passcode is ALWAYS a user created credential. 
                            // It must be provided by the user each time vpn connects
                            case ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE:

                                if (acctData.Passcode != null)
                                {
                                    var attribPasscode = kvp.Value as AttributePasscode;
                                    // The typed passcode goes into this update, but
                                    // FillInAccountData shows it empty again on the next load.
                                    attribPasscode.Value = acctData.Passcode.Value;
                                }
                                break;

                            #endregion Passcode attribute

                            #region Token attribute

                            case ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN:

                                if (acctData.TokenPin != null)
                                {
                                    var attribTokenPin = kvp.Value as AttributeTokenPin;
                                    attribTokenPin.Value = acctData.TokenPin.Value;
                                        // The token PIN uses the same yes/no rule as the password.
                                        if (acctData.SaveTokenPin != null && !String.IsNullOrEmpty(acctData.SaveTokenPin.Value))
                                    {
                                        if (attribTokenPin.CacheType == ENUMCACHETYPE.FOREVER &&
                                            acctData.SaveTokenPin.Value.ToLower() == "no")
                                        {
                                            attribTokenPin.EnableSave = false;
                                        }
                                        else if (acctData.SaveTokenPin.Value.ToLower() == "yes")
                                        {
                                            attribTokenPin.EnableSave = true;
                                        }
                                    }
                                }
                                break;

                                #endregion Token attribute
                        }
                    }
                }
            }

            return acctInfo;
        }

        /// <summary>
        /// Returns true only when every bit of 'bit' is also set in val. Example: val = Username |
        /// Pin with bit = Pin gives true, and with bit = Password gives false. A zero bit always
        /// gives true.
        /// </summary>
        protected bool EnumCredentialPropertyBitSet(EnumCredentialPromptType val, EnumCredentialPromptType bit)
        {
            return (val & bit) == bit;
        }
    }
}
