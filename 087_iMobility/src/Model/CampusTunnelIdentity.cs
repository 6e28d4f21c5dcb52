using sydeTix.Presentation.ComponentModel;
using System;

namespace iMobility.Model
{
    /// <summary>
    /// This class encapsulates information corresponding to campus tunnel identities.
    /// </summary>
    /// <remarks>Proposed. Does not currently have a proper interface.</remarks>
    public class CampusTunnelIdentity : BaseModel
    {
        /// <summary>
        /// Grouping the fields in a struct lets CopyFrom copy every string with one assignment; a
        /// new field added here is copied with no extra code.
        /// </summary>
        private struct SimpleFields
        {
            public string IdentityType;
            public string IdentityFormat;
            public string IdentityFormatValue;
            public string UnsupportedChars;
            public string UnsupportedIndependentChars;
            public string CredentialSource;
            public string AuthMode;
        }
        private SimpleFields _fields;

        #region Profile Attributes

        /// <summary>Gets or sets the profile name.  Overrides the base <see cref="CampusTunnelIdentity.Name"/>, internally bound to <see cref="IdentityFormat"/>.</summary>
        public override string Name
        {
            // Name has no storage of its own; it reads and writes IdentityFormat, so the two
            // always hold the same value.
            get { return IdentityFormat; }
            set { IdentityFormat = value; }
        }

        /// <summary>Gets or sets the Identity Type.</summary>
        public string IdentityType
        {
            get { return _fields.IdentityType; }
            set { SetValue(ref _fields.IdentityType, value, "IdentityType"); }
        }

        /// <summary>Gets or sets the format of identity to use.</summary>
        public string IdentityFormat
        {
            get { return _fields.IdentityFormat; }
            // Also raises a change for "Name", because Name is derived from IdentityFormat and
            // bindings to Name would otherwise go stale.
            set { SetValue(ref _fields.IdentityFormat, value, "IdentityFormat", "Name"); }
        }

        /// <summary>Gets or sets the format constraint for this identity.</summary>
        public string IdentityFormatValue
        {
            get { return _fields.IdentityFormatValue; }
            set { SetValue(ref _fields.IdentityFormatValue, value, "IdentityFormatValue"); }
        }

        /// <summary>Gets or sets the characters which are not supported in this identity</summary>
        public string UnsupportedChars
        {
            get { return _fields.UnsupportedChars; }
            set { SetValue(ref _fields.UnsupportedChars, value, "UnsupportedChars"); }
        }

        /// <summary>Gets or sets the characters which are not supported in this identity</summary>
        public string UnsupportedIndependentChars
        {
            get { return _fields.UnsupportedIndependentChars; }
            set { SetValue(ref _fields.UnsupportedIndependentChars, value, "UnsupportedIndependentChars"); }
        }

        /// <summary>Gets or sets the identify source: user, subscription or client.</summary>
        public string CredentialSource
        {
            get { return _fields.CredentialSource; }
            set { SetValue(ref _fields.CredentialSource, value, "CredentialSource"); }
        }

        /// <summary>
        /// Authentication Mode
        /// </summary>
        public string AuthMode
        {
            get { return _fields.AuthMode; }
            set { SetValue(ref _fields.AuthMode, value, "AuthMode"); }
        }

        #endregion Profile Attributes

        #region ICloneable
        /// <summary>Clone, Clean, and flag as not-dirty all child property objects.</summary>
        /// <remarks>The values may (should) be later overridden by means of other construct/import logic.</remarks>
        public override object Clone()
        {
            var other = new CampusTunnelIdentity();
            other.CopyFrom(this);
            return other;
        }

        /// <summary>Copy all values and tracking ("dirty") settings from another CampusTunnelIdentity object.</summary>
        /// <remarks>Copies all local member variables by value or by using <see cref="Mark-Clean methods"/>, where appropriate.</remarks>
        /// <param name="other">The object to clone.</param>
        public void CopyFrom(CampusTunnelIdentity other)
        {
            // Struct assignment copies all fields at once; the strings are shared references,
            // which is harmless because strings are immutable.
            _fields = other._fields;
            base.CopyFrom(other);
        }
        #endregion ICloneable

    }
}
