/*
 * Lets the user pick a soft token provider, fills in the matching admin account's user name and
 * PIN, and asks the connectivity manager for a one-time passcode. The constructor sets up commands
 * and validators, then queues InitSettings on the SDK dispatcher; InitSettings picks the first
 * configured provider and runs InitSoftTokens. Changing SelectedTokenProvider runs InitSoftTokens
 * again. InitSoftTokens and DoSaveAccountData both use GetSoftTokenAccount to find the admin
 * account whose token has the selected provider and the soft-token auth type, and use its user
 * name and stored PIN to decide which inputs the form shows. SDK work runs on App.SdkDispatcher,
 * and each path ends with FinishInit posted through BaseViewModel.Dispatcher; saving ends by
 * generating a passcode.
 */
using sydeTix.CDRLib;
using sydeTix.ClientDefinitions;
using sydeTix.ClientUtilitySDK;
using sydeTix.ConnectivitySDK;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.Presentation;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Presentation.Threading;
using iMobility.Util;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using iMobility.Resources;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    /// <summary>
    ///     Token Authentication View Model. Contains all the properties and behaviors needed to generate Soft Tokens
    /// </summary>
    public class TokenAuthenticationVM : BaseViewModel
    {
        private static readonly IAppLog _log = new AppLog("");
        private static readonly IConnectivityManager _connectivityMgr = new ConnectivityManager();
        private static readonly IClientUtilityMgr _clientMgr = new ClientUtilityMgr();
        private static readonly CDRManager _cdrMgr = CDRManager.CDRManagerInstance;

        /// <summary>
        /// The validators put this value, or NO_PIN, in Error when the field is empty.
        /// </summary>
        public const string NO_USERNAME = "NO_USERNAME";
        public const string NO_PIN = "NO_PIN";
        /// <summary>
        /// When true, InitSoftTokens generates a passcode as soon as an installed token with an id
        /// is found.
        /// </summary>
        private bool _initPasscode;

        /// <summary>
        ///     Instantiates a new ViewModel
        /// </summary>
        public TokenAuthenticationVM( bool initPasscode = false )
        {
            this._initPasscode = initPasscode;
            FormStatus = EnumFormStatus.INITIALIZING;
            // Validators run on each property change, so the Username and Pin checks update as the
            // user types.
            ValidationMode = EnumPropertyValidationMode.PropertyChanged;

            InitCommands();
            InitValidation();
            // Loading happens on the SDK dispatcher. The form stays INITIALIZING until a
            // FinishInit is posted back.
            App.SdkDispatcher.BeginInvoke( InitSettings );
        }

        private List<CSoftTokenInfo> _softTokens;
        public List<CSoftTokenInfo> SoftTokens
        {
            get
            {
                return _softTokens;
            }

            private set
            {
                SetValue( ref _softTokens, null );
            }
        }

        private CSoftTokenInfo _selectedSoftToken;
        public CSoftTokenInfo SelectedSoftToken
        {
            get
            {
                return _selectedSoftToken;
            }

            set
            {
                // Changes to the selection are ignored while an operation runs, so the token
                // cannot change under a pending passcode request.
                if ( !IsOperationInProgress )
                    SetValue( ref _selectedSoftToken, value );
            }
        }

        private string _generatedPasscode;
        public string GeneratedPasscode
        {
            get
            {
                return _generatedPasscode;
            }

            set
            {
                SetValue( ref _generatedPasscode, value );
            }
        }

        private EnumTokenError _generatedPasscodeError = EnumTokenError.Success;
        public EnumTokenError GeneratedPasscodeError
        {
            get
            {
                return _generatedPasscodeError;
            }

            private set
            {
                // Every assignment of PinUnspecified also shows the PIN input. Other values leave
                // ShowPinInput as it is.
                SetValue( ref _generatedPasscodeError, value );
                // Automatically autoClick ON PIN because Pin data is empty
                if ( _generatedPasscodeError == EnumTokenError.PinUnspecified )
                    ShowPinInput = true;
            }
        }

        private string _userName = string.Empty;
        public string Username
        {
            get
            {
                return _userName;
            }

            set
            {
                SetValue( ref _userName, value );
            }
        }

        private bool _showUserName = false;
        public bool ShowUserName
        {
            get
            {
                return _showUserName;
            }
            set
            {
                SetValue( ref _showUserName, value );
            }
        }
        
        private string _pin = string.Empty;
        public string Pin
        {
            get
            {
                return _pin;
            }

            set
            {
                SetValue( ref _pin, value );
            }
        }

        private bool _showPin = false;
        public bool ShowPinInput
        {
            get
            {
                return _showPin;
            }
            set
            {
                SetValue( ref _showPin, value );
            }
        }

        private List<string> _tokenProviders;
        public List<string> TokenProviders
        {
            get
            {
                return _tokenProviders;
            }

            private set
            {
                SetValue( ref _tokenProviders, null );
            }
        }

        private string _selectedTokenProvider;
        public string SelectedTokenProvider
        {
            get
            {
                return _selectedTokenProvider;
            }

            set
            {
                // Reloading happens only when SetValue reports success and no operation is
                // running. InitSoftTokens then runs on the SDK dispatcher, and the form stays in
                // progress until its FinishInit.
                if ( !IsOperationInProgress && SetValue( ref _selectedTokenProvider, value ) )
                {
                    FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
                    App.SdkDispatcher.BeginInvoke( InitSoftTokens );
                }
            }
        }

        /// <summary>
        /// Command that fires when the user requests a new passcode.
        /// </summary>
        public RelayCommand GeneratePasscodeCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Command that fires when the user clicks "Copy" to clipboard button to copy the generated passcode.
        /// </summary>
        public RelayCommand CopyToClipboardCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Command that fires when the user clicks "Save PIN" button to save the Soft Token Account Data.
        /// </summary>
        public RelayCommand SavePINCommand
        {
            get;
            private set;
        }


        /// <summary>
        /// Commit changes made on the form
        /// </summary>
        public void CommitChanges()
        {
        }
     
        /// <summary>
        ///     Sets-up command handlers and properties.
        /// </summary>
        private void InitCommands()
        {
            GeneratePasscodeCommand = new RelayCommand( ( o ) => GeneratePasscode() );
            // Copying is enabled only when a passcode is present.
            CopyToClipboardCommand = new RelayCommand( ( o ) => CopyToClipboard(), ( o ) => !string.IsNullOrEmpty( GeneratedPasscode ) );
            SavePINCommand = new RelayCommand( ( o ) => SaveAccountData() );
        }
        /// <summary>
        /// Generate Passcode methods to call SoftToken SDK to create new passcode.
        /// </summary>
        private void GeneratePasscode()
        {
            // The form is put in progress on the calling side first. The SDK request then runs on
            // the SDK dispatcher.
            FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
            App.SdkDispatcher.BeginInvoke( DoGeneratePasscode );
        }

        private void DoGeneratePasscode()
        {
            _log.Info( "Generating passcode: TokenProvider='{0}')", SelectedTokenProvider );
            // The SDK writes the passcode straight into the field (out argument), so no change
            // notification is raised for GeneratedPasscode here; FinishInit on the UI dispatcher
            // follows the call.
            GeneratedPasscodeError = _connectivityMgr.GeneratePasscode( SelectedSoftToken == null ? null : SelectedSoftToken.TokenId, SelectedTokenProvider,
                out _generatedPasscode );
            _log.Info( "Generate Passcode: {0}", _generatedPasscodeError );
            // Posting FinishInit after the SDK call means the form leaves the in-progress state
            // only once the passcode or its error is set.
            BaseViewModel.Dispatcher.BeginInvoke( FinishInit );
        }
        private void SaveAccountData()
        {
            // If the form fails validation, the status becomes INVALID_INPUT and nothing is queued
            // or saved.
            if ( IsValidForm )
            {
                FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
                App.SdkDispatcher.BeginInvoke( DoSaveAccountData );
                return;
            }

            FormStatus = EnumFormStatus.INVALID_INPUT;
            return;
        }
        private void DoSaveAccountData()
        {
            _log.Info( "Saving account data" );
            if ( !string.IsNullOrEmpty( Username ) )
            {
                // The typed user name is used to look up the installed soft token. The field is
                // written directly, so the SelectedSoftToken setter and its in-progress guard are
                // skipped.
                _selectedSoftToken = _connectivityMgr.GetInstalledSoftToken( _selectedTokenProvider, Username );
            }
            CAccountData accountData = new CAccountData();
            // The account is fetched again for the selected provider. If none matches, the save is
            // skipped but a passcode is still generated below.
            accountData = GetSoftTokenAccount();
            if (accountData != null)
            {
                _log.Info( "Saving TokenAccount: {0}", accountData );
                // The service public key and the PIN, or an empty string when Pin is null, go to
                // GetRemoteData, and the result replaces the account's token value before saving.
                byte[]  servicePublicKey = _clientMgr.GetServicePublicKey();
                // if Pin code is empty, do not show PIN form when login
                if ( string.IsNullOrEmpty( accountData.Token.Value ) )
                {
                    ShowPinInput = false;
                }
                accountData.Token.Value = _cdrMgr.GetRemoteData( servicePublicKey, Pin ?? string.Empty );
                // An account with no stored user name takes the typed one, and the user name input
                // is hidden from then on.
                if ( string.IsNullOrEmpty( accountData.Username.Value ) )
                {
                    accountData.Username.Value = Username;
                    ShowUserName = false;
                }
                // The account is saved with App.Cookie, the same cookie GetAdminAccounts uses for
                // reading.
                _connectivityMgr.SaveAccount( accountData, App.Cookie );
            }
            // Runs on the same SDK dispatcher call right after the save, whether or not an account
            // was found. It also posts the FinishInit that ends this operation.
            DoGeneratePasscode();
        }
        /// <summary>
        /// Input validation methods and properties using the WPF toolkit framework.
        /// </summary>
        private void InitValidation()
        {
            SetPropertyValidator( ValidateUsername, "Username" );
            SetPropertyValidator( ValidatePin, "Pin" );
        }

        private string ValidateUsername( string propertyName )
        {
            // Both validators share the Error property and reset it first, so Error holds the
            // result of the last validator that ran.
            Error = null;
            if ( string.IsNullOrEmpty( Username ) )
                Error = NO_USERNAME;
            return Error;
        }
        private string ValidatePin( string propertyName )
        {
            Error = null;
            if ( string.IsNullOrEmpty( Pin ) )
                Error = NO_PIN;
            return Error;
        }
        
        /// <summary>
        /// Save generated passcode to clipboard.
        /// </summary>
        private void CopyToClipboard()
        {
            _log.Info( "Copying generated passcode to clipboard" );
            // Puts the passcode on the system clipboard as text.
            Clipboard.SetData( DataFormats.Text, GeneratedPasscode );
        }
        /// <summary>
        ///     Retrieves the Soft token supported account name
        /// </summary>
        private void InitSettings()
        {
            // Takes the first provider as the default. With a null or empty list,
            // _selectedTokenProvider keeps its value. The field is written directly, so the
            // setter's reload does not run a second time.
            _tokenProviders = _connectivityMgr.GetConfigTokenProviderList();
            if ( _tokenProviders != null && _tokenProviders.Count > 0 )
            {
                _selectedTokenProvider = _tokenProviders[ 0 ];
            }
            // Logs the provider list, the chosen provider and whether the list contains it.
            LogList( "TokenProviders", _tokenProviders, _selectedTokenProvider );
            InitSoftTokens();
            return;
        }
        /// <summary>
        ///     Retrieve Soft token (detect local token, token provider, detect local username, Pin from service config)
        /// </summary>
        private void InitSoftTokens()
        {
            // Looks up the account that goes with the current provider. The result decides whether
            // the user name and PIN inputs are shown.
            var accountData = GetSoftTokenAccount();
            // GetSoftTokenAccount may return null or an empty account when no matching account
            // exists; the form then asks for both the user name and the PIN.
            if ( accountData == null || accountData.Username == null || accountData.Token == null )
            {
                ShowUserName = true;
                ShowPinInput = true;
                BaseViewModel.Dispatcher.BeginInvoke( FinishInit );
                return;
            }
            // Goes through the property so the bound field and the Username validator see the
            // stored name.
            Username = accountData.Username.Value;
            if ( !string.IsNullOrEmpty( Username ) )
            {
                // will not show UserName to user
                _selectedSoftToken = _connectivityMgr.GetInstalledSoftToken( _selectedTokenProvider, accountData.Username.Value );
                ShowUserName = false;
            }
            else
            {
                // will show UserName to user
                ShowUserName = true;
            }
            if ( string.IsNullOrEmpty( accountData.Token.Value ) )
            {
                // will show PIN form so user can enter a new Pin
                ShowPinInput = true;    
                // With no stored PIN, the error becomes PinUnspecified. Its setter shows the PIN
                // input again.
                GeneratedPasscodeError = EnumTokenError.PinUnspecified;   
            }
            else
            {
                // The stored token value is turned back into the PIN through GetLocalData, and the
                // PIN input is hidden.
                Pin = _cdrMgr.GetLocalData( accountData.Token.Value );
                ShowPinInput = false;
            }
            // A passcode is generated automatically only when the view model was built with
            // initPasscode and an installed token with a non-empty id was found. GeneratePasscode
            // then supplies the FinishInit, so this path returns early.
            if ( _initPasscode && _selectedSoftToken != null && !string.IsNullOrEmpty( _selectedSoftToken.TokenId ) )
            {
                GeneratePasscode();
                return;
            }
            BaseViewModel.Dispatcher.BeginInvoke( FinishInit );
        }
        /// <summary>
        ///     Dumps the contents of a list (if not null) to the log file.
        /// </summary>
        private void LogList<T>( string name, IList<T> list, T selectedItem )
        {
            StringBuilder sb = new StringBuilder();

            // The Found flag shows whether the selected item is in the list. It is false when the
            // list is null.
            sb.AppendFormat( "{0} : Selection='{1}' Found='{2}' Items=( ", name, selectedItem, list != null && list.Contains( selectedItem ) );

            if ( list == null )
            {
                sb.Append( "null" );
            }
            else
            {
                int n = list.Count;
                for ( int i = 0; i < n; i++ )
                {
                    T item = list[ i ];
                    // Items are comma-separated, and the selected item carries an asterisk marker.
                    sb.AppendFormat( i < n - 1 ? "'{1}'{0}, " : "'{1}'{0}", item, item.Equals( selectedItem ) ? "*" : null );
                }
            }
            sb.Append( ')' );

            _log.Info( sb.ToString() );
        }
        /// <summary>
        ///     Gets Account name for Soft Tokens.
        /// </summary>
        private CAccountData GetSoftTokenAccount()
        {
            // When no accounts come back, this empty instance is returned after Logic.Fail, unless
            // Logic.Fail ends the call. When accounts exist but none match, Find returns null.
            var tokenAccount = new CAccountData();
            _log.Info( "Get the Soft token supported Account name" );
            List<CAccountData> accounts = _connectivityMgr.GetAdminAccounts( App.Cookie );
            
            if ( accounts == null || accounts.Count == 0 )
                Logic.Fail( "No accounts found" );
            else
            {
                // The provider match is case-sensitive. The auth type is compared without regard
                // to case against the name of EnumTokenType.SoftToken.
                tokenAccount = accounts.Find( o => o.Token != null
                    && string.Equals( o.Token.TokenProvider, SelectedTokenProvider, StringComparison.Ordinal )
                    && string.Equals( o.Token.TokenAuthType, EnumTokenType.SoftToken.ToString(), StringComparison.OrdinalIgnoreCase ) );

                if ( tokenAccount == null )
                    Logic.Fail( "Token account not found: TokenProvider='{0}'", SelectedTokenProvider );
                else
                    _log.Info( "Retrieved the Soft token supported Account name : {0}", tokenAccount );
            }
            return tokenAccount;
        }
    }
}
