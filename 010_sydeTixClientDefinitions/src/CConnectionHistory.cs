/*
 * Records one past connection: its media type, start and end time, and byte counts. Each subclass
 * adds media-specific details and sets Media in its constructor. The KnownType list lets these
 * subclasses serialize where the base type is declared.
 */
using System;
using System.Runtime.Serialization;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    [KnownType(typeof(CWifiConnectionHistory))]
    [KnownType(typeof(CMBConnectionHistory))]
    [KnownType(typeof(CEnetConnectionHistory))]
    [KnownType(typeof(CDSLConnectionHistory))]

    public class CConnectionHistory
    {
        public CConnectionHistory() { }

        [DataMember]
        public EnumMediaType Media { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Nullable, so a record can have a start time with no end time.
        /// </summary>
        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public long BytesSent { get; set; }

        [DataMember]
        public long BytesRecvd { get; set; }

        /// <summary>
        /// Stored separately from BytesSent and BytesRecvd; nothing here computes it or keeps it
        /// equal to their sum.
        /// </summary>
        [DataMember]
        public long TotalBytesSentRecvd { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CMBConnectionHistory : CConnectionHistory
    {
        /// <summary>
        /// Sets Media to MobileData. The base constructor runs first, so this value replaces its
        /// default.
        /// </summary>
        public CMBConnectionHistory()
        {
            this.Media = EnumMediaType.MobileData;
        }

        [DataMember]
        public string APN { get; set; }
                
        [DataMember]
        public string NetworkName { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CWifiConnectionHistory : CConnectionHistory
    {
        public CWifiConnectionHistory()
        {
            // Sets Media to WiFi for Wi-Fi records, in the same way as the mobile record.
            this.Media = EnumMediaType.WiFi;
        }

        [DataMember]
        public string SSID { get; set; }

        [DataMember]
        public string AccessPointMAC { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CEnetConnectionHistory : CConnectionHistory
    {
        public CEnetConnectionHistory()
        {
            this.Media = EnumMediaType.Ethernet;
        }

        [DataMember]
        public string Domain { get; set; }
        
        [DataMember]
        public string NetworkName { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CDSLConnectionHistory : CConnectionHistory
    {
        public CDSLConnectionHistory()
        {
            // The DSL record uses EnumMediaType.Dial as its media type.
            this.Media = EnumMediaType.Dial;
        }

        [DataMember]
        public string ServiceName { get; set; }
    }
}
