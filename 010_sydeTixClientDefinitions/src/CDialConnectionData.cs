/*
 * Reports the state of a dial connection: an EnumDialConnectionState, an EnumDialActType, an error
 * number, and an info message id with its parameter strings.
 */
using System;
using System.Runtime.Serialization;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    public class CDialConnectionData
    {
        [DataMember]
        public EnumDialConnectionState State { get; set; }
        [DataMember]
        public EnumDialActType ActType { get; set; }
        [DataMember]
        public Int32 Error { get; set; }
        [DataMember]
        public String InfoMessageId { get; set; }
        [DataMember]
        public String[] Parameters { get; set; }
        /// <summary>
        /// Stored apart from Parameters.Length, and nothing here keeps the two equal, so a sender
        /// sets both.
        /// </summary>
        [DataMember]
        public Int32 NParameters { get; set; }
    }
}
