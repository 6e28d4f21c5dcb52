using System;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    /// <summary>
    /// Encapsulates information associated with a certificate, for display and identification purposes.
    /// </summary>
    /// <remarks>Properties are observed and notify listeners when bound to a presentation layer element (i.e., <see cref="System.Windows.DependencyObject"/>).</remarks>
    public class CertInfo : BaseModel
    {
		#region Simple Fields
		/// <summary>
		/// A struct, so CopyFrom copies all three strings in one assignment.
		/// </summary>
		private struct SimpleFields
        {
            #region Observed Dependency Properties
            public string IssuedTo;
            public string SubjectAlternativeName;
            public string IssuedBy;
            #endregion
        }
        private SimpleFields _fields;
        #endregion
		
        #region Observed Dependency Properties

        /// <summary>Gets or sets the name certificate has been issued to.</summary>
        public string IssuedTo
        {
            get { return _fields.IssuedTo; }
            set { SetValue(ref _fields.IssuedTo, value, "IssuedTo"); }
        }

        /// <summary>Gets or sets the certificate Subject Alternative Name.</summary>
        public string SubjectAlternativeName
        {
            get { return _fields.SubjectAlternativeName; }
            set { SetValue(ref _fields.SubjectAlternativeName, value, "SubjectAlternativeName"); }
        }

        /// <summary>Gets or sets the Certificate Authority (CA) that issued the certificate.</summary>
        public string IssuedBy
        {
            get { return _fields.IssuedBy; }
            set { SetValue(ref _fields.IssuedBy, value, "IssuedBy"); }
        }
        #endregion

        #region ICloneable Members

        /// <summary>Clone, Clean, and flag as not-dirty all child property objects.</summary>
        /// <remarks>The values may (should) be later overridden by means of other construct/import logic.</remarks>
        public override object Clone()
        {
            CertInfo ret = new CertInfo();
            ret.CopyFrom(this);
            return ret;
        }

        /// <summary>Copy all values and tracking ("dirty") settings from another CertInfo object.</summary>
        /// <remarks>Copies all local member variables by value or by using <see cref="Mark-Clean methods"/>, where appropriate.</remarks>
        /// <param name="other">The object to clone.</param>
        public void CopyFrom(CertInfo other)
        {
            _fields = other._fields;
            base.CopyFrom(other);
        }
        #endregion ICloneable Members

        /// <summary>Converts the value of this instance to its equivalent string representation.</summary>
        /// <returns>If IssuedTo is non-empty, the return value is IssuedTo; otherwise if SubjectAlternativeName is non-empty, the return value is SubjectAlternativeName.</returns>
        public override string ToString()
        {
            // When both IssuedTo and SubjectAlternativeName are null or empty, the result is an
            // empty string, never null.
            var output = string.Empty;
            // IssuedTo takes priority; SubjectAlternativeName is used only when IssuedTo is null
            // or empty.
            if (!string.IsNullOrEmpty(this.IssuedTo))
            {
              output = this.IssuedTo; 
            }
            else if (!String.IsNullOrEmpty(this.SubjectAlternativeName))
            {
              output = this.SubjectAlternativeName;
            }

            return output;
        }

    }
}
