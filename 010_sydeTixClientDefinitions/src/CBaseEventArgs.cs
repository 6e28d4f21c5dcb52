/*
 * Declares the abstract base for event argument classes built on
 * sydeTix.EventDispatchAndSink.AbstractTransactionEvent, together with the ACA progress event
 * argument.
 */
using System;
using sydeTix.Constants;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    /// <summary>
    /// The KnownType list names the derived event types the data contract serializer may meet where
    /// a CBaseEventArgs is declared. A new subclass sent that way must be added to this list as
    /// well.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    [KnownType(typeof(CAcaProgressEventArg))]
    [KnownType(typeof(CPluginPipeArg))]
    [KnownType(typeof(CMBSSProfileCallBackArg))]
    [KnownType(typeof(CScannedNetworkArg))]
    [KnownType(typeof(CProvisionProgressEventArg))]
    [KnownType(typeof(CConnectivityEventArg))]
    [KnownType(typeof(CSIMEventArg))]
    [KnownType(typeof(CConnectionQualityEventArg))]
    [KnownType(typeof(CNTServiceEvent))]
    [KnownType(typeof(CSMSEventArg))]
    [KnownType(typeof(CUsageMeterRegEventArg))]
    [KnownType(typeof(CDeviceEventArg))]
    [KnownType(typeof(CClientUpdateEventArg))]
    [KnownType(typeof(CNetworkStatisticsEventArg))]
    [KnownType(typeof(CConfigFileUpdatedEvent))]
    [KnownType(typeof(CUsageMeterEventArg))]
    [KnownType(typeof(CMBRadioEventArg))]
    [KnownType(typeof(CMBSSCallbackEventArg))]
    [KnownType(typeof(CDialConnectionStatusEventArg))]
    [KnownType(typeof(CDialSearchEventArg))]
    public abstract class CBaseEventArgs : sydeTix.EventDispatchAndSink.AbstractTransactionEvent
    {
        /// <summary>
        /// Both constructors only forward to AbstractTransactionEvent, and the second passes its id
        /// on unchanged.
        /// </summary>
        protected CBaseEventArgs() : base() { }
        protected CBaseEventArgs(int id) : base(id) { }
    }
    
    /// <summary>
    /// Reports ACA progress as an EnumACAProgress value, along with the email, domain list,
    /// activation code and token that go with it.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    [KnownType(typeof(EnumACAProgress))]
    public class CAcaProgressEventArg : CBaseEventArgs
    {
        [DataMember]
        public EnumACAProgress ACAProgress { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string[] DomainList { get; set; }

        [DataMember]
        public string ActivationCode { get; set; }

        [DataMember]
        public string Token { get; set; }
    }
}
