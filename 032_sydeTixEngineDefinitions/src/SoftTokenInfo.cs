/*
 * Pairs a token id with a token user id; the only constructor takes both, though neither is
 * checked for null and both stay settable.
 */
using System;

namespace sydeTix.EngineDefinitions
{
    public class SoftTokenInfo
    {
        public SoftTokenInfo(string tokenId,string tokenUserId)
        {
            TokenId = tokenId;
            TokenUserId = tokenUserId;
        }

        public String TokenId { get; set; }
        public String TokenUserId { get; set; }
        
    }
}
