using System;
using System.Collections.Generic;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;
using sydeTix.galroLor;


namespace sydeTix.TokenAuthProvider
{
    /// <summary>
    /// Builds and runs the token provider commands. Arguments are held in static fields between
    /// GetValue and building the command line, so concurrent calls can mix up each other's values.
    /// </summary>
    internal class EPCMDCom
    {
        #region Constants, Variables & Properties
        /// <summary>
        /// Command name for calling Token API - Fetch Pass Code
        /// </summary>
        public const string PassCodeCommand = "sydeTix.TokenProvider.GetPassCode";

        /// <summary>
        /// Command name for calling Token API - Fetch Next Pass Code
        /// </summary>
        public const string NextPassCodeCommand = "sydeTix.TokenProvider.GetNextPassCode";

        /// <summary>
        /// Command name for calling Token API - Fetch Token Code
        /// </summary>
        public const string TokenCodeCommand = "sydeTix.TokenProvider.GetTokenCode";

        /// <summary>
        /// Command name for calling Token API - Fetch Next Token Code
        /// </summary>
        public const string NextTokenCodeCommand = "sydeTix.TokenProvider.GetNextTokenCode";
        
        /// <summary>
        /// Command name for calling Token API - Fetch Token Id List
        /// </summary>
        public const string TokenIdListCommand = "sydeTix.TokenProvider.GetTokenIdList";
        
        /// <summary>
        /// Logger
        /// </summary>
        private static IAppLog _log = null;

        /// <summary>
        /// Token provider name
        /// </summary>
        private static string _tokenProvider = "";

        /// <summary>
        /// Token PIN
        /// </summary>
        private static string _tokenPin = "";

        /// <summary>
        /// Stores the token Id of the user
        /// </summary>
        private static string _tokenId = "";
        #endregion

        #region Constructors
        static EPCMDCom()
        {
            _log = new AppLog("", true);
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Method to call EP command
        /// </summary>
        /// <param name="commandName">Command name</param>
        /// <param name="tokenProvider">Token provider name</param>
        /// <param name="tokenPin">Token PIN</param>
        /// <param name="tokenId">Token ID</param>
        /// <param name="retVal">Decrypted command output</param>
        /// <returns>true if the command was executed successfully</returns>
        public static bool GetValue(string commandName, string tokenProvider, string tokenPin, string tokenId, out string retVal)
        {
            retVal = "";
            bool isSuccess = true;
            _tokenProvider = tokenProvider;
            _tokenPin = tokenPin;
            _tokenId = tokenId;
            
            string cmdLine = "";
            GetCreateCommandLine(commandName, out cmdLine);
            string cmdRArgs = "";

            // The command string is the command name followed by its arguments, separated by one
            // space.
            if (EPCmdProxy.Instance.ExecuteEPCmd(commandName + " " + cmdLine, out cmdRArgs) != 0)
            {
                // retVal is still empty at this point, so the logged status is always blank.
                _log.Error("Could not execute command {0}, status {1}", commandName, retVal);
                isSuccess = false;
            }
            // Output is decrypted even when the command failed, so retVal can hold data alongside
            // a false result.
            retVal = KeyCrypto.Decrypt(cmdRArgs, false);

            return isSuccess;
        }

        /// <summary>
        /// Create EP command
        /// </summary>
        /// <param name="commandName">Command name</param>
        /// <param name="commandLine">Created command line arguments</param>
        /// <returns>true if the command line was created</returns>
        private static bool GetCreateCommandLine(string commandName, out string commandLine)
        {
            commandLine = "";

            bool isSuccess = true;
            switch (commandName)
            {
                // Listing tokens needs only the provider name; every other command also sends the
                // encrypted PIN, the encrypted token ID and the /e switch.
                case TokenIdListCommand:
                    commandLine = "/n:\"" + StripQuotes(_tokenProvider) +  "\"";
                    isSuccess = true;
                    break;
                default:
                    commandLine = "/n:\"" + StripQuotes(_tokenProvider) + "\"";
                    commandLine += " /p:\"" + KeyCrypto.Encrypt(_tokenPin, false) + "\"";
                    commandLine += " /i:\"" + KeyCrypto.Encrypt(_tokenId, false) + "\"";
                    commandLine += " /e";
                    isSuccess = true;
                    break;
            }
            return isSuccess;
        }

        /// <summary>
        /// Removes double quotes so a value cannot break out of its quoted argument
        /// </summary>
        /// <param name="value">Argument value</param>
        /// <returns>Value without double quotes</returns>
        private static string StripQuotes(string value)
        {
            // Null is returned unchanged, which yields an empty value between the quotes.
            return value == null ? value : value.Replace("\"", "");
        }

        #endregion
       
    }
}
