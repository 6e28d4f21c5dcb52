/*
 * Holds one VPN profile: a profile ID, a configured VPN type and five optional groups of settings
 * (launch, connectivity, gateway, auth, corporate network). The groups are separate BaseModel
 * objects held by reference, and any of them may be null. Validity, deep copy and equality all
 * walk the five groups and treat a null group consistently. CopyFrom is the single copy path:
 * Clone builds an empty instance and fills it through CopyFrom, which clones each non-null group
 * so the copy and the source never share a group object.
 */
using System;
using sydeTix.Constants;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    // Top VPN Config 
    internal class VPNConfig : BaseModel, IEquatable<VPNConfig>
    {
        /// <summary>
        /// The two scalar values live together in a struct, so one assignment copies both and one
        /// struct Equals call compares both.
        /// </summary>
        private SimpleFields _fields;
        private VPNConfigLaunchOptions _vpnConfigLaunchOptions;
        private VPNConfigConnectivityOptions _vpnConfigConnectivityOptions;
        private VPNConfigGatewayOptions _vpnConfigGatewayOptions;
        private VPNConfigAuthOptions _vpnConfigAuthOptions;
        private VPNConfigCorpNwOptions _vpnConfigCorpNwOptions;

        public int ProfileID
        {
            get { return _fields.ProfileID; }
            // Scalar setters hand the backing field by ref to BaseModel.SetValue with a PN
            // constant as the property name.
            set { SetValue(ref _fields.ProfileID, value, PN.ProfileID); }
        }
        
        public EnumVPNType ConfiguredType
        {
            get { return _fields.ConfiguredType; }
            set { SetValue(ref _fields.ConfiguredType, value, PN.ConfiguredType); }
        }
        
        public VPNConfigLaunchOptions VPNConfigLaunchOptions
        {
            get { return _vpnConfigLaunchOptions; }
            // The group setters pass literal property-name strings rather than PN constants, so a
            // renamed property must also be renamed in these strings.
            set { SetValue(ref _vpnConfigLaunchOptions, value, "VPNConfigLaunchOptions"); }
        }

        public VPNConfigConnectivityOptions VPNConfigConnectivityOptions
        {
            get { return _vpnConfigConnectivityOptions; }
            set { SetValue(ref _vpnConfigConnectivityOptions, value, "VPNConfigConnectivityOptions"); }
        }

        public VPNConfigGatewayOptions VPNConfigGatewayOptions
        {
            get { return _vpnConfigGatewayOptions; }
            set { SetValue(ref _vpnConfigGatewayOptions, value, "VPNConfigGatewayOptions"); }
        }

        public VPNConfigAuthOptions VPNConfigAuthOptions
        {
            get { return _vpnConfigAuthOptions; }
            set { SetValue(ref _vpnConfigAuthOptions, value, "VPNConfigAuthOptions"); }
        }

        public VPNConfigCorpNwOptions VPNConfigCorpNwOptions
        {
            get { return _vpnConfigCorpNwOptions; }
            set { SetValue(ref _vpnConfigCorpNwOptions, value, "VPNConfigCorpNwOptions"); }
        }

        public override bool IsValidForm
        {
            get
            {
                // A null group counts as valid, so a profile with only launch options set is
                // judged on the base check and those launch options alone.
                return base.IsValidForm
                       && (VPNConfigLaunchOptions == null || VPNConfigLaunchOptions.IsValidForm)
                       && (VPNConfigConnectivityOptions == null || VPNConfigConnectivityOptions.IsValidForm) 
                       && (VPNConfigGatewayOptions == null || VPNConfigGatewayOptions.IsValidForm)
                       && (VPNConfigAuthOptions == null || VPNConfigAuthOptions.IsValidForm)
                       && (VPNConfigCorpNwOptions == null || VPNConfigCorpNwOptions.IsValidForm);
            }
        }
        
        public void CopyFrom(VPNConfig other)
        {
            // A struct assignment copies ProfileID and ConfiguredType by value in one step; a null
            // other fails here with NullReferenceException.
            _fields = other._fields; 
            // Each group is cloned rather than shared, so later edits to the copy's groups never
            // reach the source; a null group stays null.
            _vpnConfigLaunchOptions = other._vpnConfigLaunchOptions == null ? null : (VPNConfigLaunchOptions)other._vpnConfigLaunchOptions.Clone();
            _vpnConfigConnectivityOptions = other._vpnConfigConnectivityOptions == null ? null : (VPNConfigConnectivityOptions)other._vpnConfigConnectivityOptions.Clone();
            _vpnConfigGatewayOptions = other._vpnConfigGatewayOptions == null ? null : (VPNConfigGatewayOptions)other._vpnConfigGatewayOptions.Clone();
            _vpnConfigAuthOptions = other._vpnConfigAuthOptions == null ? null : (VPNConfigAuthOptions)other._vpnConfigAuthOptions.Clone();
            _vpnConfigCorpNwOptions = other._vpnConfigCorpNwOptions == null ? null : (VPNConfigCorpNwOptions)other._vpnConfigCorpNwOptions.Clone();
            // BaseModel state is copied after this class's own fields.
            base.CopyFrom(other);
        }
        
        public override object Clone()
        {
            // Clone adds nothing of its own, so any field added later must be handled in CopyFrom
            // to appear in clones.
            var clone = new VPNConfig();
            clone.CopyFrom(this);
            return clone;
        }

        private struct SimpleFields
        {
            public int ProfileID; 
            public EnumVPNType ConfiguredType;
        }
        
        #region Equals, GetHashCode
        public bool Equals(VPNConfig other)
        {
            // Two groups match when both are null or the group's own Equals says so; the scalar
            // struct is compared only after all five groups match.
            if (other != null)
                if (VPNConfigLaunchOptions == null ? other.VPNConfigLaunchOptions == null : VPNConfigLaunchOptions.Equals(other.VPNConfigLaunchOptions))
                    if (VPNConfigConnectivityOptions == null ? other.VPNConfigConnectivityOptions == null : VPNConfigConnectivityOptions.Equals(other.VPNConfigConnectivityOptions))
                        if (VPNConfigGatewayOptions == null ? other.VPNConfigGatewayOptions == null : VPNConfigGatewayOptions.Equals(other.VPNConfigGatewayOptions))
                            if (VPNConfigAuthOptions == null ? other.VPNConfigAuthOptions == null : VPNConfigAuthOptions.Equals(other.VPNConfigAuthOptions))
                                if (VPNConfigCorpNwOptions == null ? other.VPNConfigCorpNwOptions == null : VPNConfigCorpNwOptions.Equals(other.VPNConfigCorpNwOptions))
                                    return _fields.Equals(other._fields);
            // Reached when other is null or any group differs; BaseModel state is not part of this
            // comparison.
            return false;
        }

        public override bool Equals(object obj)
        {
            // An object that is not a VPNConfig becomes null here and so compares unequal.
            return Equals(obj as VPNConfig);
        }

        public override int GetHashCode()
        {
            // A constant hash stays consistent with the field-based Equals even after properties
            // change, but every instance then lands in the same bucket of a hash-based collection.
            return 1;
        }
        #endregion
    } 
}
