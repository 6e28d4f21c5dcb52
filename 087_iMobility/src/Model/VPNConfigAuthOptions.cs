/*
 * Stores a profile's authentication settings: permission flags, an authentication method, what the
 * user must enter and the credential strings themselves. All values sit in one private struct, so
 * a copy is a single struct assignment and equality is a single struct comparison covering every
 * field. Each setter routes through BaseModel.SetValue with a PN name. Clone builds a new instance
 * and fills it through CopyFrom.
 */
using System;
using sydeTix.Constants;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    internal class VPNConfigAuthOptions : BaseModel, IEquatable<VPNConfigAuthOptions>
    {
        /// <summary>
        /// Every property reads and writes this one struct; a new property needs a struct field
        /// here for CopyFrom and Equals to include it.
        /// </summary>
        private SimpleFields _fields;

        #region Properties.

        public bool AllowAuthByCertificate
        {
            get { return _fields.AllowAuthByCertificate; }
            // Setters pass the struct field by ref, so SetValue writes straight into _fields
            // without copying the struct out and back.
            set { SetValue(ref _fields.AllowAuthByCertificate, value, PN.AllowAuthByCertificate); }
        }

        public bool AllowMasterAccount
        {
            get { return _fields.AllowMasterAccount; }
            set { SetValue(ref _fields.AllowMasterAccount, value, PN.AllowMasterAccount); }
        }

        public bool AllowAuthByUserOptions
        {
            get { return _fields.AllowAuthByUserOptions; }
            set { SetValue(ref _fields.AllowAuthByUserOptions, value, PN.AllowAuthByUserOptions); }
        }

        /// <summary>
        /// The auth method is stored on its own, with no link to the Require flags below; setting
        /// one never changes another.
        /// </summary>
        public EnumVPNAuthType AuthMethod
        {
            get { return _fields.AuthMethod; }
            set { SetValue(ref _fields.AuthMethod, value, PN.AuthMethod);}
        }

        public String AccountName
        {
            get { return _fields.AccountName; }
            set { SetValue(ref _fields.AccountName, value, PN.AccountName); }
        }

        public bool RequireUserName
        {
            get { return _fields.RequireUserName; }
            set { SetValue(ref _fields.RequireUserName, value, PN.RequireUserName); }
        }
        
        public bool RequireDomain
        {
            get { return _fields.RequireDomain; }
            set { SetValue(ref _fields.RequireDomain, value, PN.RequireDomain); }
        }

        public bool RequirePassword
        {
            get { return _fields.RequirePassword; }
            set { SetValue(ref _fields.RequirePassword, value, PN.RequirePassword);}
        }

        public bool RequirePin
        {
            get { return _fields.RequirePin; }
            set { SetValue(ref _fields.RequirePin, value, PN.RequirePin); }
        }

        public bool RequirePasscode
        {
            get { return _fields.RequirePasscode; }
            set { SetValue(ref _fields.RequirePasscode, value, PN.RequirePasscode); }
        }

        public String UserStringFormat
        {
            get { return _fields.UserStringFormat; }
            set { SetValue(ref _fields.UserStringFormat, value, PN.UserStringFormat);}
        }

        public string UserName
        {
            get { return _fields.UserName; }
            set { SetValue(ref _fields.UserName, value, PN.UserName); }
        }

        /// <summary>
        /// Password, Pin and TokenPin are kept as plain strings in the struct and are copied and
        /// compared like every other field.
        /// </summary>
        public String Password
        {
            get { return _fields.Password; }
            set { SetValue(ref _fields.Password, value, PN.Password);}
        }

        public string Domain
        {
            get { return _fields.Domain; }
            set { SetValue(ref _fields.Domain, value, PN.Domain); }
        }

        public String Pin
        {
            get { return _fields.Pin; }
            set { SetValue(ref _fields.Pin, value, PN.Pin);}
        }

        public String TokenPin
        {
            get { return _fields.TokenPin; }
            set { SetValue(ref _fields.TokenPin, value, PN.TokenPin);}
        }

        public bool AllowRealm
        {
            get { return _fields.AllowRealm; }
            set { SetValue(ref _fields.AllowRealm, value, PN.AllowRealm); }
        }
        
        public String Realm
        {
            get { return _fields.Realm; }
            set { SetValue(ref _fields.Realm, value, PN.Realm);}
        }

        #endregion Fields.

        public void CopyFrom(VPNConfigAuthOptions other)
        {
            // Assigning the struct copies the value fields and shares the string references; a
            // later setter call replaces the reference on one object only.
            _fields = other._fields;
            // BaseModel state is copied after the struct.
            base.CopyFrom(other);
        }

        public override object Clone()
        {
            // Clone adds no state of its own, so CopyFrom alone decides what a clone contains.
            var clone = new VPNConfigAuthOptions();
            clone.CopyFrom(this);
            return clone;
        }

        /// <summary>
        /// String and string are the same type, so the mixed spelling in this struct makes no
        /// difference.
        /// </summary>
        private struct SimpleFields
        {
            public bool AllowAuthByCertificate;
            public bool AllowMasterAccount;
            public bool AllowAuthByUserOptions;
            public EnumVPNAuthType AuthMethod;
            public String AccountName;
            public bool RequireUserName;
            public bool RequireDomain;
            public bool RequirePassword;
            public bool RequirePin;
            public bool RequirePasscode;
            public String UserStringFormat;
            public string UserName;
            public String Password;
            public string Domain;
            public String Pin;
            public String TokenPin;
            public bool AllowRealm;
            public String Realm;
        }
        
        // Need to overide the following methods becasue of this implementation using struct which is value type.
        #region Equals, GetHashCode
        public bool Equals(VPNConfigAuthOptions other)
        {
            // The struct comparison checks each field in turn, strings by content, so two
            // instances that differ only in Realm compare unequal; a null other gives false.
            return other != null && _fields.Equals(other._fields);
        }

        public override bool Equals(object obj)
        {
            // Anything that is not a VPNConfigAuthOptions becomes null and compares unequal.
            return Equals(obj as VPNConfigAuthOptions);
        }

        public override int GetHashCode()
        {
            // The same hash for every instance keeps it consistent with Equals as fields change,
            // at the cost of one shared bucket in hash tables.
            return 1;
        }
        #endregion
    }
}
