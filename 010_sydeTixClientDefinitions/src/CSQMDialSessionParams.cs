/*
 * Records the parameters of one dial-up session for session result reporting, as a data contract:
 * device, POP, addresses, timing, status codes and the credentials used. Apart from IsStartRecord
 * and ISEELEnabled, every member is a string, so times, lengths, rates and codes travel as text
 * and any parsing or formatting happens in the code that fills or reads the object.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    /// <summary>
    /// Dial Session Parameters needed for dial session Result Parameters
    /// </summary>
    [Serializable]
    [DataContractAttribute(Namespace = "http://MobilityService.example")]
    public class CSQMDialSessionParams
    {
        /// <summary>
        /// A bool that defaults to false; nothing in this class ties it to StartTime or StopTime.
        /// </summary>
        [DataMember]
        public bool IsStartRecord { get; set; }
        [DataMember]
        public string AccessType { get; set; }
        [DataMember]
        public string BaudRate { get; set; }
        [DataMember]
        public string ClientIPAddress { get; set; }
        [DataMember]
        public string ConnectionStatus { get; set; }
        /// <summary>
        /// ConnectionStatus and ConnectionStatusCode, like DisconnectReasonCode, are separate
        /// strings with no link enforced between text and code.
        /// </summary>
        [DataMember]
        public string ConnectionStatusCode { get; set; }
        [DataMember]
        public string DeviceName { get; set; }
        [DataMember]
        public string DeviceType { get; set; }
        [DataMember]
        public string DialString { get; set; }
        [DataMember]
        public string DisconnectReasonCode { get; set; }
        [DataMember]
        public string DomainName { get; set; }
        [DataMember]
        public bool ISEELEnabled { get; set; }

        [DataMember]
        public string LoginString { get; set; }
        [DataMember]
        public string ModemNegotiatedTime { get; set; }
        [DataMember]
        public string ModemPhoneNumber { get; set; }
        [DataMember]
        public string OSVersion { get; set; }
        /// <summary>
        /// A data member like the rest, so it is included whenever this object is serialized.
        /// </summary>
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public string POPCity { get; set; }
        [DataMember]
        public string POPCountryCode { get; set; }
        [DataMember]
        public string POPId { get; set; }
        [DataMember]
        public string POPStateCode { get; set; }
        [DataMember]
        public string POPType { get; set; }

        [DataMember]
        public string PPPExtensions { get; set; }
        [DataMember]
        public string ProfileId { get; set; }
        [DataMember]
        public string RasVersion { get; set; }
        [DataMember]
        public string ScriptFileName { get; set; }
        [DataMember]
        public string ServerIPAddress { get; set; }
        [DataMember]
        public string SessionID { get; set; }
        [DataMember]
        public string SessionLength { get; set; }
        [DataMember]
        public string SoftwareCompression { get; set; }
        [DataMember]
        public string SQMUsid { get; set; }
        /// <summary>
        /// StartTime, StopTime, SessionLength and TimeToConnect are independent strings; nothing
        /// here computes one from another or checks that they agree.
        /// </summary>
        [DataMember]
        public string StartTime { get; set; }
        [DataMember]
        public string StopTime { get; set; }
        [DataMember]
        public string TimeToConnect { get; set; }
        [DataMember]
        public string UserID { get; set; }
        [DataMember]
        public string UserName { get; set; }
    }
}
