/*
 * Holds a soft token's id and user id as a data contract. A parameterless constructor creates an
 * empty instance, and a two-value constructor fills both.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    public class CSoftTokenInfo
    {
        public CSoftTokenInfo(string tokenId, string tokenUserId)
        {
            TokenId = tokenId;
            TokenUserId = tokenUserId;
        }

        public CSoftTokenInfo()
        {
        }

        [DataMember]
        public string TokenId { get; set; }
        [DataMember]
        public string TokenUserId { get; set; }

        public override string ToString()
        {
            // Falls back to Object.ToString, which gives the full type name, when TokenId is null.
            return TokenId ?? base.ToString();
        }
    }
}
