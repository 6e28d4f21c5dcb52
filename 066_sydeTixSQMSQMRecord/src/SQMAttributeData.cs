using System;

namespace sydeTix.SQM.SQMRecord
{
    /// <summary>
    /// Attribute Name Value Pair
    /// </summary>
    public class SQMAttributeData
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">value of the attribute</param>
        /// <param name="visibility">Data Visibility of the Attribute</param>
        /// <param name="isVendorAttribute">is the attribute a vendor extension</param>
        public SQMAttributeData(string value, DataVisibilityType visibility, bool isVendorAttribute)
        {
            // Nothing is validated, and a null value is accepted. Record methods treat null and
            // empty values as absent.
            Value = value;
            Visibility = visibility;
            IsVendorAttribute = isVendorAttribute;
        }

        /// <summary>
        /// Value of the Attribute
        /// </summary>
        public string Value
        {
            // With private setters an instance cannot change after construction, so copied
            // attribute lists that share it always see the same value.
            private set;
            get;
        }

        /// <summary>
        /// Data Visibility of the Attribute
        /// </summary>
        public DataVisibilityType Visibility
        {
            private set;
            get;
        }

        /// <summary>
        /// Flag indicating if this attribute is a Vendor Extension
        /// </summary>
        public bool IsVendorAttribute
        {
            private set;
            get;
        }
    }
}
