/*
 * Holds one text message with its sender number, body, new-message flag and index; the timestamp
 * is kept as an unparsed string.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CSMSContent
    {
        [DataMember]
        public bool IsNewMessage { get; set; }

        [DataMember]
        public string PhoneNumber { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string TimeStamp { get; set; }

        /// <summary>
        /// A UInt16, so indexes range from 0 to 65535.
        /// </summary>
        [DataMember]
        public UInt16 MessageIndex { get; set; }
    }
}
