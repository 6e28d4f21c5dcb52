using System;
using iMobility.Resources;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    /// <summary>
    /// Encapsulates knowledge about a certificate authority, for display and identification purposes.
    /// </summary>
    /// <remarks>Properties are observed and notify listeners when bound to a presentation layer element (i.e., <see cref="System.Windows.DependencyObject"/>).</remarks>
	public class CertificationAuthority : BaseModel, IEquatable<CertificationAuthority>, IComparable<CertificationAuthority>
	{
        #region Observed Dependency Properties

        /// <summary>
        /// Takes part in ordering, equality and the display string, so two CAs with the same name
        /// are told apart only by this count.
        /// </summary>
        int _duplicateCount;

        /// <summary>Gets or sets the number of duplicated identically-named CAs.</summary>
        public int DuplicateCount
        {
            get { return _duplicateCount; }
            set { SetValue(ref _duplicateCount, value, "DuplicateCount"); }
        }
        #endregion

        #region ICloneable Members

        /// <summary>Clone, Clean, and flag as not-dirty all child property objects.</summary>
        /// <remarks>The values may (should) be later overridden by means of other construct/import logic.</remarks>
        public override object Clone()
        {
            CertificationAuthority ret = new CertificationAuthority();
            ret.CopyFrom(this);
            return ret;
        }

        /// <summary>Copy all values and tracking ("dirty") settings from another CertificationAuthority object.</summary>
        /// <remarks>Copies all local member variables by value or by using <see cref="Mark-Clean methods"/>, where appropriate.</remarks>
        /// <param name="other">The object to clone.</param>
        public void CopyFrom(CertificationAuthority other)
        {
            _duplicateCount = other._duplicateCount;
            base.CopyFrom(other);
        }
        #endregion ICloneable Members

        #region IComparable Members

        /// <summary>Compares the current instance with another CertAuthority, corresponding to UI representation.</summary>
        /// <param name="other">The other certificate authority to which this instance is being compared.</param>
        /// <returns>The operator corresponding to (this &lt;gt; other)</returns>
        public int CompareTo(CertificationAuthority other)
        {
            // A null other gives -1, which orders this instance before null instead of throwing.
            int ret = -1; // Quasi *this* > null;
            if (null != other)
            {
                // string.Compare here is culture-sensitive and case-sensitive, and a null Name
                // sorts before any non-null name.
                ret = string.Compare(Name, other.Name);

                // At least (this == other); if dups, care about count, too..
                if (0 == ret)
                {
                    // Name decides the order first; the duplicate count only breaks ties. For
                    // example "Root" with count 0 sorts before "Root" with count 1.
                    ret = this.DuplicateCount.CompareTo(other.DuplicateCount);
                }
            }
            return ret;
        }
        #endregion IComparable Members

        #region IEquatable Members

        /// <summary>Determine whether this is equal to Other.</summary>
        /// <param name="other">The other certificate authority to which this instance is being compared.</param>
        /// <returns>A value indicating the status of the operator <c>this == Other;</c>.</returns>
        public bool Equals(CertificationAuthority other)
        {
            // Equality is defined through CompareTo: same Name and same DuplicateCount.
            // Equals(null) is false because CompareTo returns -1.
            return (0 == this.CompareTo(other));
        }
        #endregion IEquatable Members

        /// <summary>Determines whether the specified System.Object is equal to the current <see cref="CertificationAuthority"/>.</summary>
        /// <param name="obj">The System.Object to compare with the current object.</param>
        public override bool Equals(object obj)
        {
            return Equals(obj as CertificationAuthority);
        }

        /// <summary>Generates a hash code for the current <see cref="CertificationAuthority"/>.</summary>
        /// <returns>A hash code for the current <see cref="CertificationAuthority"/>.</returns>
        public override int GetHashCode()
        {
            // The hash comes from the display string, which holds Name and the count, so equal
            // instances share a hash, as long as the localized format stays stable.
            return this.ToString().GetHashCode();
        }

        /// <summary>Represents a CA as a string, for display and identification purposes.</summary>
		/// <remarks>Unnamed certificates are presently shown as "&lt;unnamed&gt;".</remarks>
        /// <returns>Displayable representation of the current CA.</returns>
		public override string ToString()
		{
            // A null Name is shown as "<unnamed>", but CompareTo still compares the null Name
            // itself.
            string ret = Name ?? "<unnamed>";

			// The suffix is added only when the count is positive. For example "Root" with count 2
			// gives "Root (2)" with the default format.
			if (this.DuplicateCount > 0)
			{
                ret = StringTable.Get(SRID.Display_NameDuplicateCount, "{0} ({1})", ret, this.DuplicateCount);
			}
			return ret;
		}
	}
}
