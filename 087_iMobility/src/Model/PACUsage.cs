using System;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    /// <summary>
    /// This class encapsulates information corresponding to campus PAC use.
    /// </summary>
    /// <remarks>Proposed. Does not currently have a proper interface.</remarks>
    public class PACUsage : BaseModel
    {
        private struct SimpleFields
        {
            public bool Enabled;
        }
        private SimpleFields _fields;

        /// <summary>
        /// The default is written out here even though the getter already falls back to the same
        /// value when the field is null.
        /// </summary>
        private PACProvisioning _provisioning = new PACProvisioning {ServerAuthentication = "ServerAuthenticated"};

        #region Profile Attributes

        /// <summary>Gets or sets whether PAC has been enabled for for the network profile in which it resides.</summary>
        public bool Enabled
        {
            get { return _fields.Enabled; }
            set { SetValue(ref _fields.Enabled, value, "Enabled"); }
        }

        /// <summary>Gets or sets the PAC provisioning settings for the network profile in which it resides.</summary>
        public PACProvisioning Provisioning
        {
            get { return _provisioning; }
            set { SetValue(ref _provisioning, value, "Provisioning"); }
        }
        #endregion Profile Attributes

        /// <summary>Clone, Clean, and flag as not-dirty all child property objects.</summary>
        /// <remarks>The values may (should) be later overridden by means of other construct/import logic.</remarks>
        public override object Clone()
        {
            var other = new PACUsage();
            other.CopyFrom(this);
            return other;
        }

        /// <summary>Copy all values and tracking ("dirty") settings from another PACUsage object.</summary>
        /// <remarks>Copies all local member variables by value or by using <see cref="Mark-Clean methods"/>, where appropriate.</remarks>
        /// <param name="other">The object to clone.</param>
        public void CopyFrom(PACUsage other)
        {
            _fields = other._fields;
            // A deep clone, so the copy and the source do not share provisioning settings.
            _provisioning = (null == other._provisioning) ? null : (PACProvisioning)other._provisioning.Clone();

            base.CopyFrom(other);
        }

    }

    /// <summary>
    /// Holds the PAC provisioning mode and server authentication. A null field reads back as its
    /// default, so consumers never see null.
    /// </summary>
    public class PACProvisioning : BaseModel
    {
        private struct SimpleFields
        {
            public string Mode;
            public string ServerAuthentication;
        }
        private SimpleFields _fields;

        public string Mode
        {
            // Returns "Auto" while the field is null; setting null brings the default back.
            get { return _fields.Mode ?? "Auto"; }
            set { SetValue(ref _fields.Mode, value, "Mode"); }
        }

        public string ServerAuthentication
        {
            // Returns "ServerAuthenticated" while the field is null.
            get { return _fields.ServerAuthentication ?? "ServerAuthenticated"; }
            set { SetValue(ref _fields.ServerAuthentication, value, "ServerAuthentication"); }
        }

        #region ICloneable Members

        /// <summary>Clone, Clean, and flag as not-dirty all child property objects.</summary>
        /// <remarks>The values may (should) be later overridden by means of other construct/import logic.</remarks>
        public override object Clone()
        {
            var other = new PACProvisioning();
            other.CopyFrom(this);
            return other;
        }

        /// <summary>Copy all values and tracking ("dirty") settings from another PACProvisioning object.</summary>
        /// <remarks>Copies all local member variables by value or by using <see cref="Mark-Clean methods"/>, where appropriate.</remarks>
        /// <param name="other">The object to clone.</param>
        public void CopyFrom(PACProvisioning other)
        {
            // Copies the raw fields, including nulls, so a clone also reads back the same
            // defaults.
            _fields = other._fields;

            base.CopyFrom(other);
        }
        #endregion ICloneable Members
    }
}
