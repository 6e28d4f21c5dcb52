/*
 * Carries the result of one connection quality test as an immutable event argument: the test
 * status, measured rates, latency, packet loss, an overall quality rating and four flags for
 * application categories. The constructor passes the id to CBaseEventArgs and sets every other
 * property. The setters are private, so after construction only the constructor or a deserializer
 * writes them.
 */
using System;
using sydeTix.Constants;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    public class CConnectionQualityEventArg : CBaseEventArgs
    {
        /// <summary>
        /// Rates, latency and packet loss are nullable, so a caller can pass null for a figure that
        /// has no value, and the receiver sees null rather than zero.
        /// </summary>
        public CConnectionQualityEventArg(int id, DateTime timeStamp, EnumConnectionQualityTestStatus testStatus, long? downloadRate,
                                          long? uploadRate, long? latency, double? packetLoss, EnumConnectionQuality cq,
                                          bool email, bool webBrowsing, bool voice, bool video)
            : base(id)
        {
            TimeStamp = timeStamp;
            TestStatus = testStatus;
            DownloadDataRate = downloadRate;
            UploadDataRate = uploadRate;
            Latency = latency;
            PacketLoss = packetLoss;
            ConnectionQuality = cq;
            Email = email;
            WebBrowsing = webBrowsing;
            Voice = voice;
            Video = video;
        }

        [DataMember]
        public DateTime TimeStamp { get; private set; }
        [DataMember]
        public EnumConnectionQualityTestStatus TestStatus {get;private set;}
        [DataMember]
        public long? DownloadDataRate { get; private set; }
        [DataMember]
        public long? UploadDataRate { get; private set; }
        [DataMember]
        public long? Latency { get; private set; }
        [DataMember]
        public double? PacketLoss { get; private set; }
        [DataMember]
        public EnumConnectionQuality ConnectionQuality { get; private set; }
        [DataMember]
        public bool Email { get; private set; }
        [DataMember]
        public bool WebBrowsing { get; private set; }
        [DataMember]
        public bool Voice { get; private set; }
        [DataMember]
        public bool Video { get; private set; }
    }
}
