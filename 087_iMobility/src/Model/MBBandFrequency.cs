using System;
using sydeTix.Constants;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    /// <summary>
    /// This class abstracts information corresponding to specific wireless frequency bands within a standard or bearer.
    /// </summary>
    /// <remarks>Proposed. Does not currently have a proper interface.</remarks>
    public class MBBandFrequency : BaseModel, IEquatable<MBBandFrequency>
    {
        #region Simple Fields
        /// <summary>
        /// Both fields are enums, so comparing and hashing the struct compares the two values.
        /// </summary>
        struct SimpleFields
        {
            public EnumBandType BandType;
            public EnumBearerType BearerType;
        }
        SimpleFields _fields;
        #endregion Simple Fields
        
        #region Properties
        /// <summary>Gets or sets the desired/acceptable frequency band for the given bearer type..</summary>
        public EnumBandType BandType
        {
            get { return _fields.BandType; }
            set { SetValue(ref _fields.BandType, value, "BandType"); }
        }

        /// <summary>Gets or sets the type of technology for which the given frequency band applies.</summary>
        public EnumBearerType BearerType
        {
            get { return _fields.BearerType; }
            set { SetValue(ref _fields.BearerType, value, "BearerType"); }
        }
        #endregion Properties
        
        #region ICloneable Members
        /// <summary>Clone, Clean, and flag as not-dirty all child property objects.</summary>
        /// <remarks>The values may (should) be later overridden by means of other construct/import logic.</remarks>
        public override object Clone()
        {
            var other = new MBBandFrequency();
            other.CopyFrom(this);
            return other;
        }

        /// <summary>Copy all values and tracking ("dirty") settings from another MBBandFrequency object.</summary>
        /// <remarks>Copies all local member variables by value or by using <see cref="Mark-Clean methods"/>, where appropriate.</remarks>
        /// <param name="other">The object to clone.</param>
        public void CopyFrom(MBBandFrequency other)
        {
            _fields = other._fields;
            base.CopyFrom(other);
        }
        #endregion ICloneable
        
        #region IEquatable Members
        /// <summary>Determine whether this is equal to Other.</summary>
        /// <param name="other">The other frequency band to which this instance is being compared.</param>
        /// <returns>A value indicating the status of the operator <c>this == Other;</c>.</returns>
        public bool Equals(MBBandFrequency other)
        {
            // Value equality on bearer and band type only; base state such as Name is ignored.
            // Null is never equal.
            return (null != other) && _fields.Equals(other._fields);
        }
        #endregion IEquatable Members

        /// <summary>Determines whether the specified System.Object is equal to the current <see cref="MBBandFrequency"/>.</summary>
        /// <param name="obj">The System.Object to compare with the current object.</param>
        /// <returns>True if obj is a <see cref="MBBandFrequency"/> and its values are the same as this instance. Returns false otherwise.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as MBBandFrequency);
        }

        /// <summary>Generates a hash code for the current <see cref="MBBandFrequency"/>.</summary>
        public override int GetHashCode()
        {
            // Matches Equals because it uses the same struct; a value-type hash falls back to
            // reflection, which is slow.
            return _fields.GetHashCode();
        }

        /// <summary>Represents a frequency as a string, for display and identification purposes.</summary>
        /// <remarks>For display and debugging purposes</remarks>
		/// <remarks>Example: "(BearerType: BandType)"</remarks>
		/// <returns>Displayable representation of the current instance.</returns>
		public override string ToString()
		{
            // For example bearer X with band Y gives "(X: Y)", using the enum names.
            return string.Format("({0}: {1})", BearerType, BandType);
		}
    }
}
