/*
 * This class is used when we call token provider to fetch the saved token.
 * There can be multiple tokens populated at once.
 */


namespace sydeTix.TokenAuthProvider
{
    /// <summary>
    /// One entry per saved token; several can come back from a single token-list call.
    /// </summary>
    public class TokenInfo
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public TokenInfo() { }

        /// <summary>
        /// Constructor, initialize the data with arguments passed 
        /// </summary>
        /// <param name="tokenId">Token ID</param>
        /// <param name="tokenUserId">Token Serial Number</param>
        public TokenInfo(string tokenId, string tokenUserId)
        {
            // Both values may be null; callers that match on TokenUserId call ToUpper on it.
            this.TokenId = tokenId;
            this.TokenUserId = tokenUserId;
        }

        /// <summary>
        /// TokenID for hard token, SecurID
        /// </summary>
        public string TokenId { get; set; }

        /// <summary>
        /// UserID for hard token ( serial number)
        /// </summary>
        public string TokenUserId { get; set; }
    }

}
