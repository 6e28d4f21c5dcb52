using System;
using sydeTix.Logger;
using sydeTix.NetworkSDK;
using sydeTix.Presentation;
using sydeTix.Presentation.ComponentModel;
using iMobility.Model;
using iMobility.Resources;
using iMobility.Util;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    /// <summary>
    /// Provides behaviors and state for the Token Prompt dialog box.
    /// </summary>
    internal class TokenPromptVM : BaseWindowViewModel
    {
        #region Fields

        private readonly IAppLog _log = new AppLog();
        private readonly INetworkProvider _networkSDK = new NetworkProvider();

        private string _serverMessage;
        private string _token;

        private const string TOKEN_EMPTY = "TOKEN_EMPTY";
        private const string TOKEN_INVALID = "TOKEN_INVALID";

        #endregion

        #region Constructor

        /// <summary>
        /// Instantiates a new ViewModel
        /// </summary>
        public TokenPromptVM()
        {
            InitCommands();
            InitValidation();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets/Sets the Server Message (if any).
        /// </summary>
        public string ServerMessage
        {
            get
            {
                return _serverMessage;
            }

            set
            {
                SetValue( ref _serverMessage, value );
            }
        }

        /// <summary>
        /// Gets/Sets the OTP data.
        /// </summary>
        public string Token
        {
            get
            {
                return _token;
            }

            set
            {
                SetValue( ref _token, value );
            }
        }


        public string UpdateMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Action to take when dialog completes
        /// </summary>
        public EnumAuthAction AuthenticationAction
        {
            get;
            set;
        }

        /// <summary>
        /// The network which the OTP is for.
        /// </summary>
 
        internal Network Network
        {
            get;
            set;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Command executed when the user confirms the entered token.
        /// </summary>
        public RelayCommand OKCommand
        {
            get;
            private set;
        }

        private void OnOK()
        {
            _log.Info( "Connection to network started." );
            if ( !IsValidForm )
            {
                FormStatus = EnumFormStatus.INVALID_INPUT;
                return;
            }

            // The action is set only after validation passes, so closing the dialog any other way
            // leaves it at its earlier value.
            AuthenticationAction = EnumAuthAction.ProceedToConnect;
            CloseCommand.Execute( null );
        }

        private void InitCommands()
        {
            OKCommand = new RelayCommand( (param) => OnOK() );
        }

        #endregion

        #region Input validation

        /// <summary>
        /// Performs user input validation
        /// </summary>
        private void InitValidation()
        {
            SetPropertyValidator( ValidateToken, "Token" );   
        }

        private string ValidateToken( string propertyName )
        {
            // Returns the shared Error as it stands; the token itself is not checked, so
            // TOKEN_EMPTY and TOKEN_INVALID are never set here.
            return Error;
        }

        #endregion

        protected override void CleanUp()
        {
        }
    }
}
