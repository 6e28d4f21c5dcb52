using System;
using System.Linq;
using System.Xml.Serialization;
using iMobility.Resources;

namespace iMobility.Model
{
    /// <summary>
    /// This class encapsulates information unique to a campus network profile.
    /// </summary>
    /// <remarks>Proposed. Does not currently have a proper interface.</remarks>
    public class CampusNetworkProfile : NetworkProfile
    {
        /// <summary>Expected validation error if <see cref="ConnectionMethod"/> is empty. Usually benign; depends on usage.</summary>
        public const string CONMETHOD_EMPTY = "CONMETHOD_EMPTY";
        
        /// <summary>
        /// Backing fields are assigned directly in CopyFrom, so copying raises no change
        /// notifications for them; only the property setters do.
        /// </summary>
        private CampusConMethod _connectionMethod;
        private bool _isExternalProfile;
        private bool _isConvertibleProfile;
        /// <summary>
        /// Defaults to true, so a new or unconfigured profile can be deleted unless something
        /// clears this.
        /// </summary>
        private bool _isDeletableProfile = true;

        /// <summary>Default constructor.</summary>
        public CampusNetworkProfile()
            : base()
        {
            // Hook into/override validation logic
            InitValidation();
        }

        #region Profile Attributes
        /// <summary>
        /// Excluded from XML serialization, so the connection method does not round-trip through
        /// the serialized profile and has to be restored another way.
        /// </summary>
        [XmlIgnore]
        public CampusConMethod ConnectionMethod
        {
            get { return _connectionMethod; }
            set { SetValue(ref _connectionMethod, value, "ConnectionMethod"); }
        }

        public bool IsExternalProfile 
        {
            get { return _isExternalProfile; }
            set { SetValue(ref _isExternalProfile, value, "IsExternalProfile"); }
        }

        public bool IsConvertibleProfile 
        {
            get { return _isConvertibleProfile; }
            set { SetValue(ref _isConvertibleProfile, value, "IsConvertibleProfile"); }
        }

        public bool IsDeletableProfile
        {
            get { return _isDeletableProfile; }
            set { SetValue(ref _isDeletableProfile, value, "IsDeletableProfile"); }
        }
        #endregion

        #region ICloneable
        /// <summary>Clone, Clean, and flag as not-dirty all child property objects.</summary>
        /// <remarks>The values may (should) be later overridden by means of other construct/import logic.</remarks>
        public override object Clone()
        {
            var other = new CampusNetworkProfile();
            other.CopyFrom(this);
            return other;
        }
        
        /// <summary>Copy all values and tracking ("dirty") settings from another CampusNetworkProfile object.</summary>
        /// <param name="other">The object to copy from.</param>
        public void CopyFrom(CampusNetworkProfile other)
        {
			// The four campus fields are set before base.CopyFrom, so any base logic that runs
			// during the copy already sees the copied campus state.
			_connectionMethod = other._connectionMethod;
			_isExternalProfile = other._isExternalProfile;
			_isConvertibleProfile = other._isConvertibleProfile;
			_isDeletableProfile = other._isDeletableProfile;
			
			base.CopyFrom(other);
        }
		#endregion ICloneable

        #region Validation methods
        private void InitValidation()
        {
            // The validator is keyed by property name, so renaming ConnectionMethod means updating
            // this string and the one passed to SetValue together.
            SetPropertyValidator(ValidateConnectionMethod, "ConnectionMethod");

            // Don't allow network key to be auto-remediated or result in errors
            RemovePropertyValidator("NetworkKey");
        }

        /// <summary>Validate <see cref="ConnectionMethod"/> and update the current validation state.</summary>
        private string ValidateConnectionMethod(string propertyName)
        {
            // ConnectionMethod must not be null or empty
            if (ConnectionMethod == null || string.IsNullOrEmpty(ConnectionMethod.Name))
            {
                // Only sets Error and never clears it here, so a valid connection method returns
                // whatever Error already held.
                Error = CONMETHOD_EMPTY;
            }

            return Error;
        }
        #endregion Validation methods
    }
}
