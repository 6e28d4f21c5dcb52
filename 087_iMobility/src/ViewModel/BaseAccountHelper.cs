/*
 * Loads one saved account, shows it in a MyAccountViewModel bound to a page, and writes the user's
 * edits back when the page closes. GetAccountData and SaveAccountData can be called from the UI
 * thread: they hand the work to App.SdkDispatcher and pump a nested dispatcher frame until it
 * finishes. Loading fetches the account, turns stored secrets back into local values, may hide
 * prompt fields, and logs only non-secret attributes. Saving copies the edited values onto a
 * freshly fetched copy, encrypts secrets with the service public key, stores the account and may
 * store the VPN gateway. AccountHelper ties this together: it loads in its constructor and saves
 * from the page's PageClosing handler.
 */
using iMobility.Util;
using iMobility.View;
using sydeTix.CDRLib;
using sydeTix.ClientDefinitions;
using sydeTix.ClientUtilitySDK;
using sydeTix.ConnectivitySDK;
using sydeTix.Logger;
using sydeTix.PluginConstants;
using System;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace iMobility.ViewModel
{
    /// <summary>
    /// BaseAccountHelper : Base class for <see cref="AccountHelper"/>
    /// </summary>
    internal abstract class BaseAccountHelper
    {
        #region Private Members

        /// <summary>
        /// Account Name
        /// </summary>
        protected readonly string _acctName;
        /// <summary>
        /// Relevant only when getting account data from EP
        /// </summary>
        protected readonly AccountCredentials _accountCredentials;
        /// <summary>
        /// <see cref="ConnectivityManager"/>
        /// </summary>
        protected readonly IConnectivityManager _connectivitySDK = new ConnectivityManager();
        /// <summary>
        /// <see cref="IAppLog"/>
        /// </summary>
        protected readonly IAppLog _log = new AppLog( "", true );
        /// <summary>
        /// <see cref="CDRManager"/>
        /// </summary>
        protected readonly CDRManager _cdrMgr = CDRManager.CDRManagerInstance;
        /// <summary>
        /// <see cref="ClientUtilityMgr"/>
        /// </summary>
        protected readonly IClientUtilityMgr _utilityMgr = new ClientUtilityMgr();

        /// <summary>
        /// <see cref="MyAccountViewModel"/>
        /// </summary>
        protected MyAccountViewModel _vm;

        #endregion Private Members

        #region Public Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="acctName"></param>
        public BaseAccountHelper( string acctName, AccountCredentials ac = null )
        {
            // When credentials are given, their AccountName is used and the acctName argument is
            // ignored. _accountCredentials stays null otherwise, which turns off the prompt
            // overrides and custom prompt in GetAccountData.
            _acctName = ac != null ? ac.AccountName : acctName;
            _accountCredentials = ac;
        }

        #endregion Public Constructor

        #region Public Properties

        /// <summary>
        /// Account Name getter
        /// </summary>
        public string AccountName
        {
            get
            {
                return _acctName;
            }
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// Gets the saved account from EP
        /// </summary>
        /// <returns><see cref="CAccountData"/></returns>
        protected CAccountData GetAccountData()
        {
            // Stays null on every failure path (no name, or account not found), so callers must
            // handle a null result.
            CAccountData acctData = null;
            if ( App.UiDispatcher.CheckAccess() )
            {
                // On the UI thread, the method reschedules itself on the SDK dispatcher. It then
                // pumps a nested DispatcherFrame so the UI keeps processing messages while it
                // waits, and reads the result from the operation.
                var operation = App.SdkDispatcher.BeginInvoke( new Func<CAccountData>( this.GetAccountData ) );
                var frame = new DispatcherFrame();
                operation.Completed += ( sender, e ) =>
                {
                    frame.Continue = false;
                };
                // Covers an operation that finished before the Completed handler was attached;
                // without this check PushFrame could wait for an event that has already fired.
                if ( operation.Status == DispatcherOperationStatus.Completed )
                {
                    frame.Continue = false;
                }
                Dispatcher.PushFrame( frame );
                acctData = (CAccountData)operation.Result;
            }
            else if ( _acctName != null )
            {
                // Runs off the UI thread. The account is looked up by _acctName with the
                // application cookie.
                acctData = _connectivitySDK.GetAccount( _acctName, App.Cookie );
                if ( acctData != null )
                {
                    //UnLock Password
                    if ( acctData.Password != null && !string.IsNullOrEmpty( acctData.Password.Value ) )
                    {
                        // Each non-empty stored secret (Password, Pin, TokenPin, Token) is
                        // replaced with the value returned by GetLocalData. Null or empty values
                        // are left untouched.
                        acctData.Password.Value = _cdrMgr.GetLocalData( acctData.Password.Value );
                    }
                    //UnLock Pin
                    if ( acctData.Pin != null && !string.IsNullOrEmpty( acctData.Pin.Value ) )
                    {
                        acctData.Pin.Value = _cdrMgr.GetLocalData( acctData.Pin.Value );
                    }
                    //UnLock Token Pin
                    if ( acctData.TokenPin != null && !string.IsNullOrEmpty( acctData.TokenPin.Value ) )
                    {
                        acctData.TokenPin.Value = _cdrMgr.GetLocalData( acctData.TokenPin.Value );
                    }
                    //UnLock Token
                    if ( acctData.Token != null && !string.IsNullOrEmpty( acctData.Token.Value ) )
                    {
                        // After Token is converted, an existing but empty TokenPin gets the Token
                        // value. SaveAccountData mirrors this by writing TokenPin back into Token.
                        acctData.Token.Value = _cdrMgr.GetLocalData( acctData.Token.Value );

                        //Response for Passcode is Token.value or else the EP return empty value for Passcode
                        if ( acctData.TokenPin != null && string.IsNullOrEmpty( acctData.TokenPin.Value ) )
                        {
                            //Copy Response Token value to Tolen Pin value if token pin is empty
                            acctData.TokenPin.Value = acctData.Token.Value;
                        }
                    }

                    //Override the Prompt properties based on the Connection Plugin
                    if ( _accountCredentials != null && _accountCredentials.PromptItems != EnumCredentialPromptType.NoneDefined )
                    {
                        // Overrides only ever turn Show from true to false, never the other way. A
                        // field is hidden when its flag is missing from PromptItems. SavePassword
                        // follows the Password flag, SavePin follows Pin, and TokenPin,
                        // SaveTokenPin and Passcode all follow Passcode. Example: PromptItems =
                        // Username|Password keeps Username, Password and SavePassword visible but
                        // hides Pin and Domain.
                        if ( acctData.AuthFormat != null && acctData.AuthFormat.Show )
                            acctData.AuthFormat.Show = EnumCredentialPropertyBitSet( _accountCredentials.PromptItems, EnumCredentialPromptType.AuthFormat );
                        if ( acctData.Domain != null && acctData.Domain.Show )
                            acctData.Domain.Show = EnumCredentialPropertyBitSet( _accountCredentials.PromptItems, EnumCredentialPromptType.Domain );
                        if ( acctData.Password != null && acctData.Password.Show )
                            acctData.Password.Show = EnumCredentialPropertyBitSet( _accountCredentials.PromptItems, EnumCredentialPromptType.Password );
                        if ( acctData.SavePassword != null && acctData.SavePassword.Show )
                            acctData.SavePassword.Show = EnumCredentialPropertyBitSet( _accountCredentials.PromptItems, EnumCredentialPromptType.Password );
                        if ( acctData.Pin != null && acctData.Pin.Show )
                            acctData.Pin.Show = EnumCredentialPropertyBitSet( _accountCredentials.PromptItems, EnumCredentialPromptType.Pin );
                        if ( acctData.SavePin != null && acctData.SavePin.Show )
                            acctData.SavePin.Show = EnumCredentialPropertyBitSet( _accountCredentials.PromptItems, EnumCredentialPromptType.Pin );
                        if ( acctData.Prefix != null && acctData.Prefix.Show )
                            acctData.Prefix.Show = EnumCredentialPropertyBitSet( _accountCredentials.PromptItems, EnumCredentialPromptType.Prefix );
                        if ( acctData.TokenPin != null && acctData.TokenPin.Show )
                            acctData.TokenPin.Show = EnumCredentialPropertyBitSet( _accountCredentials.PromptItems, EnumCredentialPromptType.Passcode );
                        if ( acctData.SaveTokenPin != null && acctData.SaveTokenPin.Show )
                            acctData.SaveTokenPin.Show = EnumCredentialPropertyBitSet( _accountCredentials.PromptItems, EnumCredentialPromptType.Passcode );
                        if ( acctData.Passcode != null && acctData.Passcode.Show )
                            acctData.Passcode.Show = EnumCredentialPropertyBitSet( _accountCredentials.PromptItems, EnumCredentialPromptType.Passcode );
                        if ( acctData.Username != null && acctData.Username.Show )
                            acctData.Username.Show = EnumCredentialPropertyBitSet( _accountCredentials.PromptItems, EnumCredentialPromptType.Username );
                    }

                    //If the connection plugin is in custom dialog mode
                    if ( _accountCredentials != null && _accountCredentials.PromptType == EnumCredentialDialogType.CustomCredentials && !string.IsNullOrEmpty( _accountCredentials.CustomPrompt ) )
                    {
                        // Replaced only in CustomCredentials mode with a non-empty CustomPrompt;
                        // otherwise the account's own DisplayText is kept.
                        acctData.DisplayText = _accountCredentials.CustomPrompt;//Get only RTF string, not original <Account DisplayText>
                    }
                    //Log the attributes of an account in Non Sensitive format
                    StringBuilder loginBuilder = new StringBuilder();
                    // The log lists names, types and display text, plus Show, AllowModify and
                    // DisplayText per attribute. Attribute values are never written, so secrets
                    // stay out of the log.
                    loginBuilder.AppendFormat( "\n  Name={0}", acctData.Name ?? "<null>" );
                    loginBuilder.AppendFormat( "\n  Type={0}", acctData.Type ?? "<null>" );
                    loginBuilder.AppendFormat( "\n  Description={0}", acctData.Description ?? "<null>" );
                    loginBuilder.AppendFormat( "\n  DisplayText={0}", acctData.DisplayText ?? "<null>" );
                    AppendAttributeString( loginBuilder, "Username", acctData.Username );
                    AppendAttributeString( loginBuilder, "Domain", acctData.Domain );
                    AppendAttributeString( loginBuilder, "Prefix", acctData.Prefix );
                    AppendAttributeString( loginBuilder, "AuthFormat", acctData.AuthFormat );
                    AppendAttributeString( loginBuilder, "Password", acctData.Password );
                    AppendAttributeString( loginBuilder, "SavePassword", acctData.SavePassword );
                    AppendAttributeString( loginBuilder, "Pin", acctData.Pin );
                    AppendAttributeString( loginBuilder, "SavePin", acctData.SavePin );
                    AppendAttributeString( loginBuilder, "TokenPin", acctData.TokenPin );
                    AppendAttributeString( loginBuilder, "SaveTokenPin", acctData.SaveTokenPin );
                    AppendAttributeString( loginBuilder, "Passcode", acctData.Passcode );
                    // The log entry is keyed by _acctName, not by the Name returned in the account
                    // data.
                    _log.Info( "Account details for {0} are : {1}", _acctName, loginBuilder );
                }
                else
                {
                    // Logged when the lookup returns null; the method then returns null.
                    _log.Error( "Account details not found for : {0}", _acctName );
                }
            }
            else
            {
                // Reached off the UI thread with no account name, so no lookup is attempted.
                _log.Error( "Account details not found for : {0}", "<null>" );
            }
            return acctData;
        }

        /// <summary>
        /// Helper function to log Account Attribute, NO SENSITIVE DATA logging !
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="attributeName"></param>
        /// <param name="attribute"></param>
        private void AppendAttributeString( StringBuilder sb, string attributeName, CAttributeBase attribute )
        {
            // Absent attributes are logged as <null>, so every attribute name still appears in the
            // entry.
            if ( attribute == null )
            {
                sb.AppendFormat( "\n  {0}={1}", attributeName, "<null>" );
                return;
            }

            // Only metadata is written here; the attribute's Value is deliberately never
            // formatted.
            sb.AppendFormat( "\n  {0}=[Show={1},AllowModify={2},DisplayText='{3}']", attributeName, attribute.Show, attribute.AllowModify, attribute.DisplayText ?? "<null>" );
        }

        /// <summary>
        /// Save the modified <see cref="CAccountData"/> to EP
        /// </summary>
        protected void SaveAccountData()
        {
            //Transfer from DAO to DTO
            if ( App.UiDispatcher.CheckAccess() )
            {
                // Same hand-off as in GetAccountData, but at DispatcherPriority.Send so it runs
                // ahead of other queued SDK work. The UI-thread call returns once the marshalled
                // save has finished.
                var operation = App.SdkDispatcher.BeginInvoke( DispatcherPriority.Send, new Action( SaveAccountData ) );
                var frame = new DispatcherFrame();
                operation.Completed += ( sender, e ) =>
                {
                    frame.Continue = false;
                };
                if ( operation.Status == DispatcherOperationStatus.Completed )
                {
                    frame.Continue = false;
                }
                Dispatcher.PushFrame( frame );
                // The UI-thread call must stop here; the real save runs in the marshalled call.
                return;
            }
            try
            {
                // _vm must already be set. AccountHelper sets it in its constructor before the
                // save can be triggered. A null _vm ends up in the catch block.
                var dao = _vm.AccountData;
                // A fresh copy is fetched so fields the view model does not hold are kept when the
                // account is saved.
                var dto = _connectivitySDK.GetAccount( _acctName, App.Cookie );
                if ( dao != null && dto != null )
                {
                    //Update DTO fields based on EditableFields
                    if ( dao.AuthFormat != null ) dto.AuthFormat.Value = dao.AuthFormat.Value;
                    // Only attributes present in the view model's data are copied; values it does
                    // not carry keep their stored values from the fresh copy.
                    if ( dao.Domain != null ) dto.Domain.Value = dao.Domain.Value;
                    if ( dao.Password != null ) dto.Password.Value = dao.Password.Value;
                    if ( dao.Pin != null ) dto.Pin.Value = dao.Pin.Value;
                    if ( dao.Prefix != null ) dto.Prefix.Value = dao.Prefix.Value;
                    if ( dao.TokenPin != null ) dto.TokenPin.Value = dao.TokenPin.Value;
                    if ( dao.Passcode != null ) dto.Passcode.Value = dao.Passcode.Value;
                    if ( dao.Username != null ) dto.Username.Value = dao.Username.Value;
                    if ( dao.SavePassword != null ) dto.SavePassword.Value = dao.SavePassword.Value;
                    if ( dao.SavePin != null ) dto.SavePin.Value = dao.SavePin.Value;
                    if ( dao.SaveTokenPin != null ) dto.SaveTokenPin.Value = dao.SaveTokenPin.Value;

                    // If either object is null, dao stays the view model's own object, and that
                    // object is encrypted and saved instead.
                    dao = dto;//Replace the dao with the updated dto
                }
                // The key is fetched once and reused for every secret encrypted below.
                byte[] servicePublicKey = _utilityMgr.GetServicePublicKey();
                //Lock Password
                if ( dao != null && dao.Password != null && !string.IsNullOrEmpty( dao.Password.Value ) )
                {
                    // Only non-empty secrets are encrypted; null or empty values are saved as they
                    // are.
                    dao.Password.Value = GetEncryptedValue( servicePublicKey, dao.Password.Value );
                }
                //Lock Pin
                if ( dao != null && dao.Pin != null && !string.IsNullOrEmpty( dao.Pin.Value ) )
                {
                    dao.Pin.Value = GetEncryptedValue( servicePublicKey, dao.Pin.Value );
                }
                //Lock TokenPin
                if ( dao != null && dao.TokenPin != null && !string.IsNullOrEmpty( dao.TokenPin.Value ) )
                {
                    dao.TokenPin.Value = GetEncryptedValue( servicePublicKey, dao.TokenPin.Value );
                }
                //Lock Token
                if ( dao != null && dao.TokenPin != null && dao.Token != null )
                {
                    // Token takes TokenPin's already-encrypted value, or its null/empty value if
                    // TokenPin was empty. This is the reverse of the copy done when loading.
                    dao.Token.Value = dao.TokenPin.Value;
                }
                //Lock Passcode
                if ( dao != null && dao.Passcode != null && !string.IsNullOrEmpty( dao.Passcode.Value ) )
                {
                    dao.Passcode.Value = GetEncryptedValue( servicePublicKey, dao.Passcode.Value );
                }
                // Saving happens before the gateway step, so a gateway failure does not undo the
                // saved account.
                _connectivitySDK.SaveAccount( dao, App.Cookie );

                //Save Selected Gateway if changed
                if ( _vm.ShowVpnGateway == System.Windows.Visibility.Visible && _vm.HasVpnGatewayChanged )
                {
                    SaveSelectedGateway( _vm.SelectedGateway );
                    _log.Info( "VPN Gateway set to {0}", _vm.SelectedGateway );
                }
            }
            catch ( Exception aex )
            {
                // Any failure in fetching, copying, encrypting or saving is logged. It is then
                // reported through Logic.Fail with the exception message and is not rethrown.
                _log.Error( aex );
                Logic.Fail( aex.Message );
            }
        }

        /// <summary>
        /// Save the Selected Gateway to Registry and Bus
        /// </summary>
        /// <param name="selectedGateway"></param>
        private void SaveSelectedGateway( string selectedGateway )
        {
            // VerifyAccess throws if the current thread is not the EP dispatcher's thread. Within
            // SaveAccountData, that exception is caught, logged and reported like any other save
            // failure.
            App.EpDispatcher.VerifyAccess();

            // An empty or null selection changes neither store.
            if ( string.IsNullOrEmpty( selectedGateway ) )
            {
                _log.Info( "SelectedGateway is empty" );
                return;
            }

            // The selection is written to the registry first and then published on the bus.
            VPNGatewayViewModel.SetSelectedGatewayToReg( selectedGateway );
            VPNGatewayViewModel.SetSelectedGatewayToBus( selectedGateway );
        }

        /// <summary>
        /// Encrypts the string via Cdr SDK
        /// </summary>
        /// <param name="strToEncrypt"></param>
        /// <returns>Encrypted value</returns>
        private string GetEncryptedValue( byte[] servicePublicKey, string strToEncrypt )
        {
            // Encrypts with the service public key through GetRemoteData; this is the outgoing
            // counterpart of GetLocalData used when loading.
            return _cdrMgr.GetRemoteData( servicePublicKey, strToEncrypt );
        }

        /// <summary>
        /// Determines whether bit is set to true
        /// </summary>
        /// <param name="val"></param>
        /// <param name="bit"></param>
        /// <returns>returns true if set else false.</returns>
        protected bool EnumCredentialPropertyBitSet( EnumCredentialPromptType val, EnumCredentialPromptType bit )
        {
            // Every bit in bit must be set in val, so a combined mask passes only when all its
            // flags are present. Example: val = Password|Pin and bit = Pin gives true; bit =
            // Domain gives false.
            return ( val & bit ) == ( bit );
        }

        #endregion Protected Methods
    }

    /// <summary>
    /// AccountHelper - Helper which contains procedures to retrieve and save an Account
    /// </summary>
    internal class AccountHelper : BaseAccountHelper
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="page"></param>
        /// <param name="acctName"></param>
        public AccountHelper( OptionsMyAccount page, string acctName )
            : base( acctName )
        {
            //Step 1 Get Account
            var dao = GetAccountData();

            //Step 2 Initialize ViewModel
            _vm = new MyAccountViewModel( EnumAccountFormType.MYACCOUNT, dao, false );
            //Step 4 Update Event action and
            // Step 5 Bind
            page.PageClosing += ( sender, e ) =>
            {
                // The save runs only if the view model's AuthenticationAction is ProceedToSave
                // when the page closes; any other action discards the edits.
                if ( _vm.AuthenticationAction == EnumAuthAction.ProceedToSave )
                {
                    SaveAccountData();
                }
            };
            // The data context is set after the close handler is attached. This helper passes no
            // credentials, so the loaded data has no prompt overrides or custom prompt applied.
            page.DataContext = _vm;
        }
    }
}
