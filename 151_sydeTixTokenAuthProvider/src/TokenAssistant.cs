using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using sydeTix.Constants;
using sydeTix.EPcmdHelper;
using sydeTix.galroLor;
using sydeTix.Logger;


namespace sydeTix.TokenAuthProvider
{
    /// <summary>
    /// Provider message config and the first-entered new PIN are static, so they are shared by
    /// every instance in the process.
    /// </summary>
    public class TokenAssistant : ITokenAssistant
    {
        #region Variables or Properties

        //Passcode might have to be sent from IC to the GUI. So making the variable static
        static private ProviderConfigMessages _providerMessages = null;

        //this flag indicates whether the above variable has been initialized or not
        static private bool _provideMessagesLoaded = false;

        //store and compare the user pins
        static string _userRespone = "";

        IAppLog _log;
        private string _tokenProvider = "";
        private string _tokenPin = "";
        private string _tokenId = "";

        #endregion       

        #region Constructors

        protected TokenAssistant()
        {
        }

        /// <summary>
        /// Constructor to instantiate the object with token provider name.
        /// </summary>
        /// <param name="tokenProvider">Token provider name</param>
        public TokenAssistant(string tokenProvider)
        {
            _log = new AppLog("TA: ", true);
            _tokenProvider = tokenProvider;
        }

        /// <summary>
        /// Constructor to instantiate the object with token provider name, PIN and token id.
        /// </summary>
        /// <param name="tokenPin">Token PIN</param>
        /// <param name="tokenId">Token ID</param>
        /// <param name="tokenProvider">Token provider name</param>
        public TokenAssistant(string tokenPin, string tokenId, string tokenProvider)
        {
            _log = new AppLog("TA: ", true);
            _tokenPin = tokenPin;
            _tokenId = tokenId;
            _tokenProvider = tokenProvider;
        }
        #endregion

        #region ITokenAuthProvider Members

        /// <summary>
        /// Enumerate the tokens on the Client
        /// </summary>
        /// <param name="tokenList">List of tokens available for use<para/>
        /// null : in-case of error</param>
        /// <returns>Returns true if operation success</returns>
        public bool EnumToken(out List<TokenInfo> tokenList)
        {
            // Success reflects only the command status; tokenList stays null when the command
            // returns no output, even if it reported success.
            bool isSuccess = false;
            tokenList = null;
            try
            {
                if (string.IsNullOrEmpty(_tokenProvider))
                {
                    _log.Info("Token provider name is either null or empty.");
                    return isSuccess;
                }
                string retVal = "";
                // The PIN and token ID are passed here, but the token-list command line built by
                // EPCMDCom uses only the provider name.
                isSuccess = EPCMDCom.GetValue(EPCMDCom.TokenIdListCommand, _tokenProvider, _tokenPin, _tokenId, out retVal);
                if (!string.IsNullOrEmpty(retVal))
                {
                    tokenList = new List<TokenInfo>();
                    TokenInfoData tokenData = new TokenInfoData();
                    TokenInfoConfig tokenConfig = tokenData.Deserialize(retVal);
                    if (tokenConfig != null)
                    {
                        // A config with no TokenInfo elements leaves this array null, and the
                        // resulting exception is caught below after the list was already created
                        // empty.
                        foreach(TokenInfo info in tokenConfig.TokenInfo)
                        {
                            tokenList.Add(info);
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return isSuccess;
        }

        #region Helper
        /// <summary>
        /// Shared by all four code fetchers. Checks run in order: PIN, then token ID (looked up if
        /// unset and cached in the instance), then provider name.
        /// </summary>
        private EnumTokenError GetHelper(string epcmd, out string passCode)
        {
            EnumTokenError retVal = EnumTokenError.UnknownError;
            passCode = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(_tokenPin))
                {
                    retVal = EnumTokenError.PinUnspecified;
                    _log.Info("PIN is either null or empty.");
                }
                else
                {
                    if (string.IsNullOrEmpty(_tokenId))
                    {
                        _tokenId = this.GetTokenId();
                        if (string.IsNullOrEmpty(_tokenId))
                        {
                            retVal = EnumTokenError.InputParamInvalid;
                            _log.Info("Token ID is either null or empty.");
                            return retVal;
                        }
                    }
                    if (string.IsNullOrEmpty(_tokenProvider))
                    {
                        // A missing provider is reported as InputParamInvalid, the same code as a
                        // missing token ID.
                        retVal = EnumTokenError.InputParamInvalid;
                        _log.Info("Token provider name is either null or empty.");
                    }
                    else if (!EPCMDCom.GetValue(epcmd, _tokenProvider, _tokenPin, _tokenId, out passCode) || string.IsNullOrEmpty(passCode))
                    {
                        retVal = EnumTokenError.UnknownError;
                        _log.Info("{0} failed.", epcmd);
                    }
                    else
                    {
                        retVal = EnumTokenError.Success;
                        _log.Info("{0} succeeded.", epcmd);
                    }
                }                
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            // Guarantees an empty passcode on every non-success path, including exceptions thrown
            // after a partial output was set.
            if (retVal != EnumTokenError.Success)
            {
                passCode = string.Empty;
            }
            return retVal;
        }

        #endregion

        /// <summary>
        /// Get Passcode from token device
        /// </summary>
        /// <param name="passCode">Passcode string<para/>
        /// Empty string in-case error</param>
        /// <returns>Enum Token error</returns>
        public EnumTokenError GetPasscode(out string passCode)
        {
            return this.GetHelper(EPCMDCom.PassCodeCommand, out passCode);
        }

        /// <summary>
        /// Get next available passcode of token device
        /// </summary>
        /// <param name="passCode">Passcode string<para/>
        /// Empty string in-case error</param>
        /// <returns>Enum Token error</returns>
        public EnumTokenError GetNextPasscode(out string passCode)
        {
            return this.GetHelper(EPCMDCom.NextPassCodeCommand, out passCode);
        }


        /// <summary>
        /// Get Tokencode from token device
        /// </summary>
        /// <param name="tokenCode">Tokencode string<para/>
        /// Empty string in-case error</param>
        /// <returns>Enum Token error</returns>
        public EnumTokenError GetTokencode(out string tokenCode)
        {
            return this.GetHelper(EPCMDCom.TokenCodeCommand, out tokenCode);
        }

        /// <summary>
        /// Get next available tokencode of token device
        /// </summary>
        /// <param name="nextTokenCode">Tokencode string,<para/>
        /// Empty string in-case error</param>
        /// <returns>Enum Token error</returns>
        public EnumTokenError GetNextTokencode(out string nextTokenCode)
        {
            return this.GetHelper(EPCMDCom.NextTokenCodeCommand, out nextTokenCode);
        }



        #endregion

        #region ITokenAssistant Members


        /// <summary>
        /// Respond back to the server's challinge based on the server message
        /// </summary>
        /// <param name="pin"> User Pin</param>
        /// <param name="tokenId">Token ID</param>
        /// <param name="serverMsg">Message sent from the server</param>
        /// <param name="responseMsg">String of message returned back to IC</param>
        /// <returns>Returns true if pass or false if fail</returns>
        public EnumTokenError GetResponseForServerChallenge(string pin, string tokenId, string serverMsg, out string responseMsg)
        {
            // Loads the provider messages once per process; a failed load is not retried because
            // the object is no longer null.
            responseMsg = "";
            if (_providerMessages == null)
            {
                _providerMessages = new ProviderConfigMessages();
                _provideMessagesLoaded = _providerMessages.LoadProviderMessages();
            }

            // The pin argument is only checked for emptiness; code fetching uses the PIN given to
            // the constructor.
            if (string.IsNullOrEmpty(pin))
            {
                _log.Info("PIN is either null or empty.");
                return EnumTokenError.InputParamInvalid;
            }
            // The tokenId argument is not used; the instance token ID is used or looked up
            // instead.
            if (string.IsNullOrEmpty(_tokenId))
            {
                _tokenId = this.GetTokenId();
                if (string.IsNullOrEmpty(_tokenId))
                {
                    _log.Info("Token ID is either null or empty.");
                    return EnumTokenError.InputParamInvalid;
                }
            }
            if (string.IsNullOrEmpty(serverMsg))
            {
                _log.Info("Server Message is either null or empty.");
                return EnumTokenError.InputParamInvalid;
            }
            /* RSA - Security Token Dec 25 2012 - Passcode might have to be sent from IC to the GUI
             * to auto populate the challenge code, in-case the  next passcode request
             * fails during connection */
            switch (GetChallangeMessage(serverMsg))
            {
                case TranslatedCodes.GEN_PASSCODE:
                    // The fetch result is ignored, so a failed fetch still returns Success
                    // with an empty response.
                    this.GetPasscode(out responseMsg);
                    break;
                case TranslatedCodes.GEN_NEXT_PASSCODE:
                    this.GetNextPasscode(out responseMsg);
                    break;
                case TranslatedCodes.GET_CHANGE_PIN_RESPONSE:
                    // PIN-change prompts are answered by the user, so the caller echoes them
                    // locally.
                    return EnumTokenError.UserPromptNeeded;
                case TranslatedCodes.GET_ENTER_NEW_PIN_RESPONSE:
                    return EnumTokenError.UserPromptNeeded;
                case TranslatedCodes.GET_REENTER_PIN_RESPONSE:
                    return EnumTokenError.UserPromptNeeded;
                case TranslatedCodes.GET_SYSTEM_GENERATED_PIN_RESPONSE:
                    return EnumTokenError.UserPromptNeeded;
                case TranslatedCodes.SET_SYSTEM_GENERATED_PIN_RESPONSE:
                    if (string.IsNullOrEmpty(serverMsg))
                    {
                        return EnumTokenError.UserPromptNeeded;
                    }
                    // Takes the first run of 1 to 8 digits, e.g. "Your new PIN is 123456789" gives
                    // "12345678".
                    string pattern = @"\d{1,8}";
                    Match processMatch = Regex.Match(serverMsg, pattern);
                    string assignedPin = processMatch.Value;
                    if (!String.IsNullOrEmpty(assignedPin))
                    {
                        responseMsg = assignedPin;
                        return EnumTokenError.SavePin;
                    }
                    return EnumTokenError.UserPromptNeeded;
                case TranslatedCodes.GEN_TOKENCODE:
                    this.GetTokencode(out responseMsg);
                    break;
                case TranslatedCodes.GEN_NEXT_TOKENCODE:
                    this.GetNextTokencode(out responseMsg);
                    break;
                // Unmatched messages also return Success with an empty response.
                default:
                    _log.Info("No configured message found for server challenge:{0}",serverMsg);
                    break;
            }
            return EnumTokenError.Success;
        }

        /// <summary>
        /// Action to perform based on user response
        /// </summary>
        /// <param name="serverMsg">Message sent from the server</param>
        /// <param name="userResponseMsg">Message sent from the client</param>
        /// <returns>Returns true if pass or false if fail</returns>
        public EnumTokenError GetActionForUserResponse(string serverMsg, string userResponseMsg)
        {
            if (_providerMessages == null)
            {
                _providerMessages = new ProviderConfigMessages();
                _provideMessagesLoaded = _providerMessages.LoadProviderMessages();
            }
            if (string.IsNullOrEmpty(serverMsg))
            {
                _log.Info("Server Message is either null or empty.");
                return EnumTokenError.InputParamInvalid;
            }
            switch (GetChallangeMessage(serverMsg))
            {
                // Keeps the first entry so the re-entry prompt can compare against it; the
                // comparison is case-sensitive and exact.
                case TranslatedCodes.GET_ENTER_NEW_PIN_RESPONSE:
                    _userRespone = userResponseMsg;
                    break;
                case TranslatedCodes.GET_REENTER_PIN_RESPONSE:
                    if (_userRespone == userResponseMsg)
                    {
                        // Only a matching re-entry is forwarded; a mismatch falls through to
                        // Success.
                        return EnumTokenError.SavePin;
                    }
                    break;
            }
            return EnumTokenError.Success;
        }

        /// <summary>
        /// Get token Id From UserName, when authenticating from IVR
        /// </summary>
        /// <param name="tokenUserId">Token user Id</param>
        /// <param name="tokenProvider">Token provider</param>
        /// <returns>Token ID</returns>
        public string GetTokenIdFromUserName(string tokenUserId, string tokenProvider)
        {
            // A new instance is used so the lookup relies only on the given provider and not on
            // this instance's PIN or ID.
            ITokenAssistant tokenHelper = new TokenAssistant(tokenProvider);
            List<TokenInfo> tokenList = null;
            tokenHelper.EnumToken(out tokenList);
            
            if (tokenList != null)
            {
                // Matches when the given ID contains the stored one, ignoring case, so "corp\jsmith"
                // matches a stored "jsmith"; the longest match wins (the first in list order among
                // equals), so "ab123" takes "AB123" over "AB". Entries without a TokenUserId are skipped.
                TokenInfo tokenInfo = tokenList.Where(o => (o != null && o.TokenUserId != null && tokenUserId.ToUpper().Contains(o.TokenUserId.ToUpper())))
                    .OrderByDescending(o => o.TokenUserId.Length).FirstOrDefault();
                if (tokenInfo != null)
                {
                    return tokenInfo.TokenId;
                }
            }
            return string.Empty;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Get the message from the server and use the provider-written message to return the appropriate response
        /// </summary>
        /// <param name="serverMessage">Message returned from IC</param>
        /// <returns>Enum for the message type</returns>
        private TranslatedCodes GetChallangeMessage(string serverMessage)
        {
            TranslatedCodes code = TranslatedCodes.GEN_NONE;

            // Without a loaded config every message maps to GEN_NONE.
            if (_provideMessagesLoaded && _providerMessages != null)
            {
                // Entries are checked in file order and the first configured text found inside the
                // server message wins, so more specific messages must come before shorter ones
                // they contain.
                foreach (ProviderMessage item in _providerMessages.ProviderMessage.ProviderMessages)
                {
                    if (String.IsNullOrEmpty(item.Message) || String.IsNullOrEmpty(serverMessage))
                    {
                        continue;
                    }
                    string message = item.Message.ToLower().Trim();
                    string serverMsg = serverMessage.ToLower().Trim();
                    if (serverMsg.Contains(message))
                    {
                        code = item.Code;
                        break;
                    }
                }
            }            
            return code;
        }

        /// <summary>
        /// Get the Token id
        /// </summary>
        /// <returns>TokenId</returns>
        internal string GetTokenId()
        {
            string tokenId = "";
            List<TokenInfo> tokenList = null;
            bool isSuccess = this.EnumToken(out tokenList);
            // Walks the whole list, so the last non-null token's ID is returned when several
            // exist.
            if (isSuccess && tokenList != null && tokenList.Count >= 1)
            {
                tokenList.ForEach(delegate(TokenInfo info)
                {
                    if (info != null)
                    {
                        tokenId = info.TokenId;
                    }
                });
            }
            return tokenId;
        }

        /// <summary>
        /// Log
        /// </summary>
        /// <param name="format">log message</param>
        /// <param name="args">format arguments</param>
        private void Log(string format, params object[] args)
        {
        }
        #endregion

    }
}
