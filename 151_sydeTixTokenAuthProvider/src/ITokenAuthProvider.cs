using System.Collections.Generic;
using sydeTix.Constants;


namespace sydeTix.TokenAuthProvider
{
    /// <summary>
    /// Distinguishes hardware tokens from software tokens.
    /// </summary>
    public enum TokenTypes
    {
        HardToken,
        SoftToken
    }

    /// <summary>
    /// Basic token operations. Code fetchers return an empty string on error and report the cause
    /// through the returned EnumTokenError. EnumToken returns true when the token-list command
    /// succeeds.
    /// </summary>
    public interface ITokenAuthProvider
    {
        /// <summary>
        /// Enumerate the tokens on the Client
        /// </summary>
        /// <param name="tokenList">List of token available for use</param>
        /// <returns>Returns true when success, false otherwise</returns>
        bool EnumToken(out List<TokenInfo> tokenList);

        /// <summary>
        /// Get Passcode from token device
        /// </summary>
        /// <param name="passCode">Passcode string<para/>
        /// Empty string in-case error</param>
        /// <returns>Enum Token error</returns>
        EnumTokenError GetPasscode(out string passCode);

        /// <summary>
        /// Get next available passcode of token device
        /// </summary>
        /// <param name="nextPassCode">Passcode string<para/>
        /// Empty string in-case error</param>
        /// <returns>Enum Token error</returns>
        EnumTokenError GetNextPasscode(out string nextPassCode);

        /// <summary>
        /// Get Tokencode from token device
        /// </summary>
        /// <param name="tokenCode">Tokencode string<para/>
        /// Empty string in-case error</param>
        /// <returns>Enum Token error</returns>
        EnumTokenError GetTokencode(out string tokenCode);

        /// <summary>
        /// Get next available tokencode of token device
        /// </summary>
        /// <param name="nextTokenCode">Tokencode string,<para/>
        /// Empty string in-case error</param>
        /// <returns>Enum Token error</returns>
        EnumTokenError GetNextTokencode(out string nextTokenCode);
    }
}
