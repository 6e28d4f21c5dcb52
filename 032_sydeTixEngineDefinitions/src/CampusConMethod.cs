/*
 * Describes one campus connection method: its auth protocol, inner and outer tunnel identities,
 * trusted CAs, certificate choices and PAC usage. The constructor builds the nested collections
 * and objects up front, except the two certificate slots, so callers can fill lists and
 * sub-objects directly. CertInfo compares certificates by issuer and subject name.
 */
using System.Collections.Generic;

namespace sydeTix.EngineDefinitions
{
    public class CampusConMethod
    {
        public CampusConMethod()
        {
            this.AuthProtocol = new CampusAuthProtocol();

            TrustedCAList = new List<string>();
            CertSelectionCriteria = new Dictionary<string, string>();
            OuterTunnelIdentity = new CampusTunnelIdentity();
            InnerTunnelIdentity = new CampusTunnelIdentity();
            this.PACUsage = new PACUsage();
        }

        public string Name { get; set; }
        public string CredentialSource { get; set; }
        public CampusTunnelIdentity InnerTunnelIdentity { get; set; }
        public CampusTunnelIdentity OuterTunnelIdentity { get; set; }

        public CampusAuthProtocol AuthProtocol { get; set; }

        public List<string> TrustedCAList { get; set; }
        public bool ValidateServerCertificate { get; set; }
        public bool FastReconnect { get; set; }
        public bool TrustAnyCA { get; set; }
        public string ServerNames { get; set; }

        /// <summary>
        /// Not created by the constructor, so this and MachineCertificate are null until assigned
        /// and readers must check them.
        /// </summary>
        public CertInfo UserCertificate { get; set; }

        public CertInfo MachineCertificate { get; set; }

        public string AuthenticationMode { get; set; }
        public Dictionary<string, string> CertSelectionCriteria { get; set; }
        public string AccountName { get; set; }
        public bool ValidateServerNames { get; set; }
        public string CertPhysicalLocation { get; set; }
        public string EncryptionLabelVersion { get; set; }
        public PACUsage PACUsage { get; set; }
    }

    public class PACUsage
    {
        /// <summary>
        /// Creates Provisioning so it is non-null on a new instance; Enabled starts false, and
        /// Provisioning's Mode and ServerAuthentication start null.
        /// </summary>
        public PACUsage()
        {
            Provisioning = new PACProvisioning();
        }
        public bool Enabled { get; set; }
        public PACProvisioning Provisioning { get; set; }
    }

    public class PACProvisioning
    {
        public string Mode { get; set; }
        public string ServerAuthentication { get; set; }
    }

    public class CertInfo : System.IEquatable<CertInfo>
    {
        // SAN AND ThumbPrint ARE NOT PART OF EQUALS.
        public string IssuedTo { get; set; }
        public string SubjectAlternativeName { get; set; }
        public string IssuedBy { get; set; }
        public string ThumbPrint { get; set; }
        /// <summary>
        /// Uses ordinal, case-sensitive string equality, so two null IssuedBy values match while
        /// "CA" and "ca" do not; other is read without a null check, so it must not be null.
        /// </summary>
        public bool Equals(CertInfo other)
        {

            if (this.IssuedBy == other.IssuedBy && this.IssuedTo == other.IssuedTo)
            {
                return true;
            }
            return false;
        }
    }
}
