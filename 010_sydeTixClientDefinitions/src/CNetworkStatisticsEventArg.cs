/*
 * Defines network traffic statistics as event arguments. An abstract base holds byte counts and
 * their totals, a speed, and maximum and current upload and download rates. An adapter subclass
 * adds the device the figures belong to.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    [KnownType(typeof(CAdapterNetworkStatisticsEventArg))]
    public abstract class CNetworkStatisticsEventArg : CBaseEventArgs
    {
        [DataMember]
        public Int64 BytesSent { get; set; }
        [DataMember]
        public Int64 BytesReceived { get; set; }
        [DataMember]
        public Int64 Speed { get; set; }
        [DataMember]
        public Int64 TotalBytesSent { get; set; }
        [DataMember]
        public Int64 TotalBytesReceived { get; set; }
        [DataMember]
        public int MaxUploadDataRate { get; set; }
        [DataMember]
        public int MaxDownloadDataRate { get; set; }
        [DataMember]
        public int UploadDataRate { get; set; }
        [DataMember]
        public int DownloadDataRate { get; set; }
    }

    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    [KnownType(typeof(CNetwork))]
    public class CAdapterNetworkStatisticsEventArg : CNetworkStatisticsEventArg
    {
        [DataMember]
        public CDeviceInfo DeviceInfo { get; set; }
    }
}
