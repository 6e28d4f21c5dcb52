/*
 * Describes one network as seen by the client, for transfer as a data contract: identity,
 * permissions, sharing state, quality and signal measurements, venue and display details. Identity
 * is fixed at construction through the readonly UniqueNetworkId, and NetworkName and MediaType are
 * read from it rather than stored, so they are not data members yet still survive serialization
 * through the id. Every other member is a settable property that holds its type's default until a
 * producer fills it in.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using sydeTix.BasicStructs;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CNetwork
    {
        /// <summary>
        /// Readonly, so it is assigned only in the constructor and a network's identity cannot
        /// change afterwards; its Key is what ToString returns.
        /// </summary>
        [DataMember]
        public readonly UniqueNetworkId UniqueNetworkId;

        public CNetwork(UniqueNetworkId uniqueNetworkId)
        {
            this.UniqueNetworkId = uniqueNetworkId;
        }

        /// <summary>
        /// Read from UniqueNetworkId on each access and not marked as a data member, so it adds
        /// nothing to the serialized form.
        /// </summary>
        public string NetworkName
        {
            get { return UniqueNetworkId.NetworkName; }
        }

        [DataMember]
        public EnumNetworkMode NetworkMode
        {
            get;
            set;
        }

        /// <summary>
        /// Like NetworkName, read through the id rather than stored separately.
        /// </summary>
        public EnumMediaType MediaType
        {
            get { return UniqueNetworkId.MediaType; }
        }

        /// <summary>
        /// MDN
        /// </summary>
        [DataMember]
        public string NetworkNumber
        {
            get;
            set;
        }

        [DataMember]
        public string BearerType
        {
            get;
            set;
        }

        [DataMember]
        public string FriendlyNetworkType
        {
            get;
            set;
        }

        [DataMember]
        public EnumMBNetworkRoamingType RoamingStatus
        {
            get;
            set;
        }

        [DataMember]
        public ConnectionState ConnectionState
        {
            get;
            set;
        }

        /// <summary>
        /// Is the user Allowed to Connect to this network? False if policy setting blocks.
        /// </summary>
        [DataMember]
        public bool Allowed2Connect
        {
            get;
            set;
        }

        /// <summary>
        /// The Allowed2 flags are independent booleans; none is derived from another or from policy
        /// inside this class.
        /// </summary>
        [DataMember]
        public bool Allowed2ConnectWithoutLogin
        {
            get;
            set;
        }

        [DataMember]
        public bool Allowed2Disconnect
        {
            get;
            set;
        }

        [DataMember]
        public bool Allowed2SwitchConnection
        {
            get;
            set;
        }

        [DataMember]
        public EnumConnectionSharingState ShareConnectionState
        {
            get;
            set;
        }

        [DataMember]
        public bool EnableConnectionSharing
        {
            get;
            set;
        }

        [DataMember]
        public bool EnableConnectionSharingOnCND
        {
            get;
            set;
        }

        [DataMember]
        public bool EnableNetwork
        {
            get;
            set;
        }

        [DataMember]
        public bool IsHidden
        {
            get;
            set;
        }

        /// <summary>
        /// Starts null; nothing in this class creates the list, so readers must allow for it being
        /// absent.
        /// </summary>
        [DataMember]
        public List<CAnnotationItem> AnnotationItemList
        {
            get;
            set;
        }

        [DataMember]
        public EnumProviderType NetworkProvider
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so null stays distinct from a measured zero; the same holds for UploadDataRate
        /// and Latency.
        /// </summary>
        [DataMember]
        public long? DownloadDataRate
        {
            get;
            set;
        }

        [DataMember]
        public long? UploadDataRate
        {
            get;
            set;
        }

        [DataMember]
        public long? Latency
        {
            get;
            set;
        }

        [DataMember]
        public EnumConnectionQuality ConnectionQuality
        {
            get;
            set;
        }

        [DataMember]
        public bool Is8021x
        {
            get;
            set;
        }

        [DataMember]
        public bool IsNonBroadcast
        {
            get;
            set;
        }

        [DataMember]
        public bool IsRestrictedNetwork
        {
            get;
            set;
        }

        [DataMember]
        public string VenueId
        {
            get;
            set;
        }

        [DataMember]
        public string VenueDescription
        {
            get;
            set;
        }

        [DataMember]
        public string VenueType
        {
            get;
            set;
        }

        [DataMember]
        public string Account
        {
            get;
            set;
        }

        /// <summary>
        /// SignalStrength and SignalStrengthBars are separate ints; nothing here derives the bar
        /// count from the strength.
        /// </summary>
        [DataMember]
        public int SignalStrength
        {
            get;
            set;
        }

        [DataMember]
        public int SignalStrengthBars
        {
            get;
            set;
        }

        [DataMember]
        public int OCN
        {
            get;
            set;
        }

        /// <summary>
        /// A long rather than an enum, so any value passes through unchecked.
        /// </summary>
        [DataMember]
        public long SecurityType
        {
            get;
            set;
        }

        [DataMember]
        public string AuthMethod
        {
            get;
            set;
        }

        [DataMember]
        public string NetworkIcon
        {
            get;
            set;
        }

        [DataMember]
        public string UserMessage
        {
            get;
            set;
        }

        [DataMember]
        public bool AllowAutoConnect
        {
            get;
            set;
        }

        [DataMember]
        public string DisplayName
        {
            get;
            set;
        }

        /// <summary>
        /// RSCP, RSSI, EcIO, RSRP and RSRQ are plain ints with no range checks, left at 0 until
        /// set.
        /// </summary>
        [DataMember]
        public int RSCP
        {
            get;
            set;
        }
        [DataMember]
        public int RSSI
        {
            get;
            set;
        }
        [DataMember]
        public int EcIO
        {
            get;
            set;
        }

        [DataMember]
        public int RSRP
        {
            get;
            set;
        }

        [DataMember]
        public int RSRQ
        {
            get;
            set;
        }

        [DataMember]
        public bool HomeNetwork { get; set; }
        [DataMember]
        public bool AllowVPNAutoConnect { get; set; }

        [DataMember]
        public bool PhoneOrMifiNetwork { get; set; }

        /// <summary>
        /// Return the UniqueNetworkId in a string
        /// </summary>
        public override string ToString()
        {
            // Uses only the id's Key, so two CNetwork objects with the same id print the same even
            // when their other fields differ.
            return UniqueNetworkId.Key;
        }

        /// <summary>
        /// Returns a complete CNetwork object in a string
        /// </summary>
        /// <returns></returns>
        public string FullToString()
        {
            // Reports only five fields, enums by name and the bool as True or False, e.g.
            // networkName: Office ... enableNetwork: True; the rest of the object is left out.
            return string.Format("networkName: {0} mediaType: {1} " +
            "networkProvider: {2} connectStatus: {3} enableNetwork: {4}",
            this.NetworkName, this.MediaType, this.NetworkProvider, this.ConnectionState, this.EnableNetwork);
        }
    }
}
