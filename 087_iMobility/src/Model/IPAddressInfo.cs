using System.Net;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    /// <summary>
    /// This class encapsulates IP address information.
    /// </summary>
    public class IPAddressInfo : BaseModel
    {
        #region Constants
        /// <summary>Expected validation error if <see cref="StaticAddress"/> is malformed or otherwise is not an acceptable <see cref="IPAddress"/>. Usually benign; depends on usage.</summary>
        public const string BAD_IPADDRESS = "BAD_IPADDRESS";
        #endregion Constants

        #region Simple Fields
        struct SimpleFields
        {
            public EnumIPAddressType IPAddressType;
            public string StaticAddress;
        }
        /// <summary>
        /// StaticAddress starts as an empty string, not null; the address type starts as the enum's
        /// default value.
        /// </summary>
        SimpleFields _fields = new SimpleFields { StaticAddress = string.Empty }; 
        #endregion

        public IPAddressInfo()
        {
            InitValidation();
        }

        #region Profile Attributes

        /// <summary>
        /// Gets or sets the IP Address type: <see cref="EnumIPAddressType.Dynamic"/> (DHCP) or <see cref="EnumIPAddressType.Static"/>
        /// </summary>
        public EnumIPAddressType IPAddressType
        {
            get { return _fields.IPAddressType; }
            // Also notifies StaticAddress and the two derived flags, so the address is checked
            // again and bindings refresh when the type changes.
            set { SetValue(ref _fields.IPAddressType, value, 
                            "IPAddressType", "StaticAddress", "IsDynamic", "IsStatic"); }
        }

        public string StaticAddress
        {
            get { return _fields.StaticAddress; }
            set { SetValue(ref _fields.StaticAddress, value, "StaticAddress"); }
        }

        public bool IsDynamic
        {
            get { return IPAddressType == EnumIPAddressType.Dynamic; }
        }

        public bool IsStatic
        {
            get { return IPAddressType == EnumIPAddressType.Static; }
        }
        #endregion Profile Attributes

        #region ICloneable
        /// <summary>Clone, Clean, and flag as not-dirty all child property objects.</summary>
        /// <remarks>The values may (should) be later overridden by means of other construct/import logic.</remarks>
        public override object Clone()
        {
            var other = new IPAddressInfo();
            other.CopyFrom(this);
            return other;
        }

        /// <summary>Copy all values and tracking ("dirty") settings from another IPAddressInfo object.</summary>
        /// <remarks>Copies all local member variables by value or by using <see cref="Mark-Clean methods"/>, where appropriate.</remarks>
        /// <param name="other">The object to clone.</param>
        public void CopyFrom(IPAddressInfo other)
        {
            _fields = other._fields;
            base.CopyFrom(other);
        }
		#endregion ICloneable

        #region Validation methods
        private void InitValidation()
        {
            // Hook into/override validation logic
            SetPropertyValidator(ValidateStaticAddress, "StaticAddress");

        }

        /// <summary>Validates <see cref="StaticAddress"/> and update the current validation state.</summary>
        private string ValidateStaticAddress(string propertyName)
        {
            // A dynamic address skips parsing, so any StaticAddress text is accepted while the
            // type is dynamic.
            if (IPAddressType == EnumIPAddressType.Static)
            {
                string staticIP = StaticAddress;
                IPAddress address;

                // IPAddress.TryParse accepts both IPv4 and IPv6, and returns false for an empty
                // string.
                if (!IPAddress.TryParse(staticIP, out address))
                {
                    // Sets Error but never clears it here, so an earlier error can outlast a valid
                    // address.
                    Error = BAD_IPADDRESS;
                }
            }

            return Error;
        }
        #endregion Validation methods
    }
}
