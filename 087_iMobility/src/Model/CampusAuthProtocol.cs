/*
 * Holds one campus authentication protocol's settings as a BaseModel, and every property setter
 * goes through SetValue with its property name. The plain value settings live in one private
 * struct so they can be copied in a single assignment, while the identity lists, string lists and
 * PAC configuration are separate reference fields. Clone creates a new instance and fills it
 * through CopyFrom. CopyFrom gives the copy its own lists and cloned tunnel identities before
 * handing over to the base class copy.
 */
using System.Collections.Generic;


using sydeTix.Constants;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    public class CampusAuthProtocol : BaseModel
    {
        #region Private Types

        /// <summary>
        /// Because the plain values sit in a struct, CopyFrom copies all three with one assignment.
        /// A new value-type field added here is copied automatically, whereas a new reference field
        /// needs its own line in CopyFrom.
        /// </summary>
        private struct SimpleFields
        {
            public EnumCampusAuthProtocolFields AuthFields;
            public bool TrustCAinUserStore;
            public bool IsTunnelProtocol;
        }

        #endregion

        #region Fields

        private SimpleFields _fields;
        private List<CampusTunnelIdentity> _innerTunnelIdentities;
        private List<CampusTunnelIdentity> _outerTunnelIdentities;
        private List<string> _authenticationModes;
        private List<string> _credentialSources;
        private PACConfig _pacConfig;
        private List<string> _certPhysicalLocations;

        #endregion

        #region Properties

        public EnumCampusAuthProtocolFields AuthFields
        {
            get { return _fields.AuthFields; }
            // SetValue receives a reference to the field inside _fields itself, so the value is
            // stored in the struct held by this object rather than in a copy.
            set { SetValue(ref _fields.AuthFields, value, "AuthFields"); }
        }

        public List<CampusTunnelIdentity> InnerTunnelIdentities
        {
            get { return _innerTunnelIdentities; }
            set { SetValue(ref _innerTunnelIdentities, value, "InnerTunnelIdentities"); }
        }

        public List<CampusTunnelIdentity> OuterTunnelIdentities
        {
            get { return _outerTunnelIdentities; }
            set { SetValue(ref _outerTunnelIdentities, value, "OuterTunnelIdentities"); }
        }

        public bool TrustCAinUserStore
        {
            get { return _fields.TrustCAinUserStore; }
            set { SetValue(ref _fields.TrustCAinUserStore, value, "TrustCAinUserStore"); }
        }

        public List<string> CredentialSources
        {
            get { return _credentialSources; }
            set { SetValue(ref _credentialSources, value, "CredentialSources"); }
        }

        public List<string> AuthenticationModes
        {
            get { return _authenticationModes; }
            set { SetValue(ref _authenticationModes, value, "AuthenticationModes"); }
        }

        public List<string> CertPhysicalLocations
        {
            get { return _certPhysicalLocations; }
            set { SetValue(ref _certPhysicalLocations, value, "CertPhysicalLocations"); }
        }

        /// <summary>
        /// Gets or sets whether or not this authentication protocol is a tunneling authentication protocol.
        /// </summary>
        public bool IsTunnelProtocol
        {
            get { return _fields.IsTunnelProtocol; }
            set { SetValue(ref _fields.IsTunnelProtocol, value, "IsTunnelProtocol"); }
        }

        public PACConfig PACConfig
        {
            get { return _pacConfig; }
            set { SetValue(ref _pacConfig, value, "PACConfig"); }
        }

        #endregion Properties

        #region BaseModel

        public override object Clone()
        {
            var instance = new CampusAuthProtocol();
            instance.CopyFrom(this);
            return instance;
        }

        public void CopyFrom(CampusAuthProtocol other)
        {
            _fields = other._fields;

            if (other._innerTunnelIdentities == null)
                _innerTunnelIdentities = null;
            else
            {
                _innerTunnelIdentities = new List<CampusTunnelIdentity>();
                // Each tunnel identity is cloned, so edits to identities in the copy do not reach
                // the original; a null list stays null rather than becoming empty.
                other._innerTunnelIdentities.ForEach(o => _innerTunnelIdentities.Add((CampusTunnelIdentity) o.Clone()));
            }

            if (other._outerTunnelIdentities == null)
                _outerTunnelIdentities = null;
            else
            {
                _outerTunnelIdentities = new List<CampusTunnelIdentity>();
                other._outerTunnelIdentities.ForEach(o => _outerTunnelIdentities.Add((CampusTunnelIdentity) o.Clone()));
            }

            // The string lists get new list objects holding the same strings, which is enough
            // because strings cannot be changed in place.
            _authenticationModes = (other._authenticationModes == null) ?
                null : new List<string>(other._authenticationModes);
            _credentialSources = (other._credentialSources == null) ?
                null : new List<string>(other._credentialSources);
            // Unlike the lists, the PAC configuration is not cloned: the copy and the original
            // refer to the same PACConfig instance, and a null stays null.
            _pacConfig = (other._pacConfig == null) ? null : other._pacConfig;
            _certPhysicalLocations = (other._certPhysicalLocations == null) ?
                null : new List<string>(other._certPhysicalLocations);
            
            base.CopyFrom(other);
        }

        #endregion BaseModel
    }
}
