/*
 * Holds one campus network connection method as a data contract, covering its authentication
 * protocol, trusted CA list, server validation switches, tunnel identities, certificate choices
 * and PAC usage settings. The constructor creates the protocol, the CA list, both tunnel
 * identities and a PAC usage object, and that object's own constructor creates its provisioning
 * object, so a new instance can be filled in without null checks. The three certificate members
 * and all strings start null. DataContractSerializer does not run constructors, so any nested
 * member missing from incoming data stays null after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    [KnownType(typeof(CCampusAuthProtocol))]
    [KnownType(typeof(CCertInfo))]
    [KnownType(typeof(CCampusTunnelIdentity))]
    [KnownType(typeof(CPACConfig))]
    [KnownType(typeof(CPACProvisioning))]
    [KnownType(typeof(CPACAutoMode))]
    [KnownType(typeof(CPACManualMode))]
    [KnownType(typeof(CProvisionModes))]
    public class CCampusConMethod
    {
        public CCampusConMethod()
        {
            AuthProtocol = new CCampusAuthProtocol();
            TrustedCAList = new List<string>();
            OuterTunnelIdentity = new CCampusTunnelIdentity();
            InnerTunnelIdentity = new CCampusTunnelIdentity();
            PACUsage = new CPACUsage();
        }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public CCampusAuthProtocol AuthProtocol { get; set; }
        [DataMember]
        public List<string> TrustedCAList { get; set; }
        [DataMember]
        public bool ValidateServerCertificate { get; set; }
        [DataMember]
        public bool ValidateServerNames { get; set; }
        [DataMember]
        public string CredentialSource { get; set; }
        [DataMember]
        public CCampusTunnelIdentity InnerTunnelIdentity { get; set; }
        [DataMember]
        public CCampusTunnelIdentity OuterTunnelIdentity { get; set; }
        [DataMember]
        public bool FastReconnect { get; set; }
        [DataMember]
        public bool TrustAnyCA { get; set; }
        [DataMember]
        public string ServerNames { get; set; }
        [DataMember]
        public string AccountName { get; set; }
        [DataMember]
        public CCertInfo LocalUserCertificate { get; set; }
        [DataMember]
        public CCertInfo SmartCardUserCertificate { get; set; }
        [DataMember]
        public CCertInfo MachineCertificate { get; set; }
        [DataMember]
        public string AuthenticationMode { get; set; }
        [DataMember]
        public string CertPhysicalLocation { get; set; }
        /// <summary>
        /// Returns Name as it is, so a method without a Name yields null rather than the type name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
        
        /// <summary>
        /// The constructor creates this rather than leaving it null, and CPACUsage in turn creates
        /// its Provisioning, so PACUsage.Provisioning.Mode can be assigned directly on a new
        /// instance.
        /// </summary>
        [DataMember]
        public CPACUsage PACUsage { get; set; }
    }
    /// <summary>
    /// Default data-contract namespace; only the [DataMember] members are serialized.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CPACUsage
    {
        public CPACUsage()
        {
            Provisioning = new CPACProvisioning();
        }
        [DataMember]
        public bool Enabled { get; set; }
        [DataMember]
        public CPACProvisioning Provisioning { get; set; }

    }
    [Serializable]
    [DataContract]
    public class CPACProvisioning
    {
        /// <summary>
        /// Both values are free strings, and nothing here limits them to a fixed set of modes.
        /// </summary>
        [DataMember]
        public string Mode { get; set; }

        [DataMember]
        public string ServerAuthentication { get; set; }
    }
    /// <summary>
    /// Has no constructor, so all three strings start null.
    /// </summary>
    [Serializable]
    public class CCertInfo
    {
        [DataMember]
        public string IssuedTo { get; set; }

        [DataMember]
        public string SubjectAlternativeName { get; set; }

        [DataMember]
        public string IssuedBy { get; set; }
    }
}
