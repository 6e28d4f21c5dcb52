/*
 * Describes one campus authentication protocol: its name, inner and outer tunnel identities,
 * authentication modes, credential sources, certificate locations and optional PAC settings.
 * AuthFields exposes a flags enum that is stored as a plain int.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using sydeTix.Constants;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    public class CCampusAuthProtocol
    {
        /// <summary>
        /// Bit mask for CampusAuthProtocolFields
        /// </summary>
        [DataMember]
        private int _authFields;

        /// <summary>
        /// Creates all five lists empty so callers can add to them directly. PACConfig is not
        /// created and stays null until assigned.
        /// </summary>
        public CCampusAuthProtocol()
        {
            InnerTunnelIdentities = new List<CCampusTunnelIdentity>();
            OuterTunnelIdentities = new List<CCampusTunnelIdentity>();
            AuthenticationModes = new List<string>();
            CredentialSourceList = new List<string>();
            CertPhysicalLocations = new List<string>();
        }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Excluded from XML and data contract serialization, since its value lives in _authFields.
        /// The setter casts the enum to int and the getter casts it back, so any flag combination
        /// set here reads back unchanged.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public EnumCampusAuthProtocolFields AuthFields
        {
            get
            {
                return (EnumCampusAuthProtocolFields) _authFields;
            }
            set
            {
                _authFields = (int) value;
            }
        }

        [DataMember]
        public List<CCampusTunnelIdentity> OuterTunnelIdentities { get; set; }

        [DataMember]
        public List<CCampusTunnelIdentity> InnerTunnelIdentities { get; set; }

        [DataMember]
        public List<string> AuthenticationModes { get; set; }

        [DataMember]
        public List<string> CredentialSourceList { get; set; }

        /// <summary>
        /// Configuration when a PAC file is used
        /// </summary>
        [DataMember]
        public CPACConfig PACConfig { get; set; }

        [DataMember]
        public bool TrustCAinUserStore { get; set; }

        [DataMember]
        public List<string> CertPhysicalLocations { get; set; }
    }
}
