using sydeTix.Constants;


namespace sydeTix.TokenAuthProvider
{
    /// <summary>
    /// This interface defines all the methods supported by the token provider.
    /// </summary>
    public interface ITokenAssistant : ITokenAuthProvider
    {
        /// <summary>
        /// Respond back to the server's challinge based on the server message
        /// </summary>
        /// <param name="pin"> User Pin</param>
        /// <param name="tokenId">Token ID</param>
        /// <param name="serverMsg">Message sent from the server</param>
        /// <param name="responseMsg">respond string</param>       
        /// <returns>Returns true if pass or false if fail</returns>
        EnumTokenError GetResponseForServerChallenge(string pin, string tokenId, string serverMsg, out string responseMsg);

        /// <summary>
        /// Respond back to the server's challinge based on the server message
        /// </summary>
        /// <param name="serverMsg">Message sent from the server</param>
        /// <param name="userResponseMsg">Message sent from the client</param>       
        /// <returns>Returns true if pass or false if fail</returns>
        EnumTokenError GetActionForUserResponse(string serverMsg, string userResponseMsg);

        /// <summary>
        /// Get Token Id From Username, used in IVR scenario.
        /// </summary>
        /// <param name="tokenUserId">Token user ID of the security token</param>
        /// <param name="tokenProvider">Token provider</param>
        /// <returns>Token Id of the security token</returns>
        string GetTokenIdFromUserName(string tokenUserId, string tokenProvider);
    }
}
