using sydeTix.Constants;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    /// <summary>
    /// This class encapsulates information corresponding to the campus's mobile broadband network.
    /// </summary>
    /// <remarks>Proposed. Does not currently have a proper interface.</remarks>
    public class MBDiagInfo : BaseModel
    {
        #region Simple Fields
        /// <summary>
        /// Each value has a matching EnumMBField state; the two are independent and set apart, so
        /// they can disagree.
        /// </summary>
        struct SimpleFields {
            public string  _model;
            public string  _manufacturer;
            public string  _hardwareSerialNumber;
            public string  _signalQuality;
            public string  _serviceType;
            public string  _networkSelectionMode;
            public string  _roamingStatus;
		    public string  _countryCode;
		    public string  _networkCode;
		    public string  _cellID;
		    public string  _psc;
		    public string  _locationAreaCode;
		    public string  _preferredPLMNList;
            /// <summary>
            /// State fields parallel the string fields above in the same order.
            /// </summary>
            public EnumMBField _enumModel;
            public EnumMBField _enumManufacturer;
            public EnumMBField _enumHardwareSerialNumber;
            public EnumMBField _enumSignalQuality;
            public EnumMBField _enumServiceType;
            public EnumMBField _enumNetworkSelectionMode;
            public EnumMBField _enumRoamingStatus;
		    public EnumMBField _enumCountryCode;
		    public EnumMBField _enumNetworkCode;
		    public EnumMBField _enumCellID;
		    public EnumMBField _enumPsc;
		    public EnumMBField _enumLocationAreaCode;
		    public EnumMBField _enumPreferredPLMNList;
        }
        /// <summary>
        /// A struct, so CopyFrom copies all twenty-six fields in one assignment, and new fields are
        /// copied automatically.
        /// </summary>
        SimpleFields _fields;
        #endregion

        #region Profile Attributes

        /// <summary>Gets or sets the device model.</summary>
        public string Model
        {
            get { return _fields._model; }
            // Each setter notifies only its own property; the matching Enum* state is not updated
            // with it.
            set { SetValue(ref _fields._model, value, "Model"); }
        }

		/// <summary>Gets or sets the device manufacturer.</summary>
		public string Manufacturer
		{
            get { return _fields._manufacturer; }
            set { SetValue(ref _fields._manufacturer, value, "Manufacturer"); }
		}

        /// <summary>Gets or sets the hardware serial number.</summary>
        public string HardwareSerialNumber
        {
            get { return _fields._hardwareSerialNumber; }
            set { SetValue(ref _fields._hardwareSerialNumber, value, "HardwareSerialNumber"); }
        }

        /// <summary>Gets or sets the signal quality.</summary>
        public string SignalQuality
        {
            get { return _fields._signalQuality; }
            set { SetValue(ref _fields._signalQuality, value, "SignalQuality"); }
        }

		/// <summary>Gets or sets the service type.</summary>
		public string ServiceType
		{
            get { return _fields._serviceType; }
            set { SetValue(ref _fields._serviceType, value, "ServiceType"); }
		}

		/// <summary>Gets or sets the network selection mode.</summary>
        public string NetworkSelectionMode
        {
            get { return _fields._networkSelectionMode; }
            set { SetValue(ref _fields._networkSelectionMode, value, "NetworkSelectionMode"); }
        }

		/// <summary>Gets or sets the roaming status.</summary>
		public string RoamingStatus
		{
            get { return _fields._roamingStatus; }
            set { SetValue(ref _fields._roamingStatus, value, "RoamingStatus"); }
		}

		/// <summary>Gets or sets the country code.</summary>
		public string CountryCode
		{
            get { return _fields._countryCode; }
            set { SetValue(ref _fields._countryCode, value, "CountryCode"); }
		}

		/// <summary>Gets or sets the network code.</summary>
		public string NetworkCode
		{
            get { return _fields._networkCode; }
            set { SetValue(ref _fields._networkCode, value, "NetworkCode"); }
		}

		/// <summary>Gets or sets the cell ID.</summary>
		public string CellID
		{
            get { return _fields._cellID; }
            set { SetValue(ref _fields._cellID, value, "CellID"); }
		}

		/// <summary>Gets or sets the primary scrambling code.</summary>
		public string PSC
		{
            get { return _fields._psc; }
            set { SetValue(ref _fields._psc, value, "PSC"); }
		}

		/// <summary>Gets or sets the location area code.</summary>
		public string LocationAreaCode
		{
            get { return _fields._locationAreaCode; }
            set { SetValue(ref _fields._locationAreaCode, value, "LocationAreaCode"); }
		}

		/// <summary>Gets or sets the preferred PLMN list.</summary>
		public string PreferredPLMNList
		{
            get { return _fields._preferredPLMNList; }
            set { SetValue(ref _fields._preferredPLMNList, value, "PreferredPLMNList"); }
		}

        #region Enum states
		/// <summary>Gets or sets the state of the <see cref="Model"/> field.</summary>
		public EnumMBField EnumModel
		{
            get { return _fields._enumModel; }
            // Changing a state does not notify the matching value property.
            set { SetValue(ref _fields._enumModel, value, "EnumModel"); }
		}

        /// <summary>Gets or sets the state of the <see cref="Manufacturer"/> field.</summary>
        public EnumMBField EnumManufacturer
        {
            get { return _fields._enumManufacturer; }
            set { SetValue(ref _fields._enumManufacturer, value, "EnumManufacturer"); }
        }

        /// <summary>Gets or sets the state of the <see cref="HardwareSerialNumber"/> field.</summary>
        public EnumMBField EnumHardwareSerialNumber
        {
            get { return _fields._enumHardwareSerialNumber; }
            set { SetValue(ref _fields._enumHardwareSerialNumber, value, "EnumHardwareSerialNumber"); }
        }

        /// <summary>Gets or sets the state of the <see cref="SignalQuality"/> field.</summary>
        public EnumMBField EnumSignalQuality
        {
            get { return _fields._enumSignalQuality; }
            set { SetValue(ref _fields._enumSignalQuality, value, "EnumSignalQuality"); }
        }

        /// <summary>Gets or sets the state of the <see cref="ServiceType"/> field.</summary>
		public EnumMBField EnumServiceType
        {
            get { return _fields._enumServiceType; }
            set { SetValue(ref _fields._enumServiceType, value, "EnumServiceType"); }
        }

		/// <summary>Gets or sets the state of the <see cref="NetworkSelectionMode"/> field.</summary>
		public EnumMBField EnumNetworkSelectionMode
		{
            get { return _fields._enumNetworkSelectionMode; }
            set { SetValue(ref _fields._enumNetworkSelectionMode, value, "EnumNetworkSelectionMode"); }
		}

		/// <summary>Gets or sets the state of the <see cref="RoamingStatus"/> field.</summary>
		public EnumMBField EnumRoamingStatus
		{
            get { return _fields._enumRoamingStatus; }
            set { SetValue(ref _fields._enumRoamingStatus, value, "EnumRoamingStatus"); }
		}

		/// <summary>Gets or sets the state of the <see cref="CountryCode"/> field.</summary>
		public EnumMBField EnumCountryCode
		{
            get { return _fields._enumCountryCode; }
            set { SetValue(ref _fields._enumCountryCode, value, "EnumCountryCode"); }
		}

		/// <summary>Gets or sets the state of the <see cref="NetworkCode"/> field.</summary>
		public EnumMBField EnumNetworkCode
		{
            get { return _fields._enumNetworkCode; }
            set { SetValue(ref _fields._enumNetworkCode, value, "EnumNetworkCode"); }
		}

		/// <summary>Gets or sets the state of the <see cref="CellID"/> field.</summary>
		public EnumMBField EnumCellID
		{
            get { return _fields._enumCellID; }
            set { SetValue(ref _fields._enumCellID, value, "EnumCellID"); }
		}

		/// <summary>Gets or sets the state of the <see cref="PSC"/> field.</summary>
		public EnumMBField EnumPsc
		{
            get { return _fields._enumPsc; }
            set { SetValue(ref _fields._enumPsc, value, "EnumPsc"); }
		}

		/// <summary>Gets or sets the state of the <see cref="LocationAreaCode"/> field.</summary>
		public EnumMBField EnumLocationAreaCode
		{
            get { return _fields._enumLocationAreaCode; }
            set { SetValue(ref _fields._enumLocationAreaCode, value, "EnumLocationAreaCode"); }
		}

		/// <summary>Gets or sets the state of the <see cref="PreferredPLMNList"/> field.</summary>
		public EnumMBField EnumPreferredPLMNList
		{
            get { return _fields._enumPreferredPLMNList; }
            set { SetValue(ref _fields._enumPreferredPLMNList, value, "EnumPreferredPLMNList"); }
		}
        #endregion Enum states
        #endregion Profile Attributes

        /// <summary>Clone, Clean, and flag as not-dirty all child property objects.</summary>
        /// <remarks>The values may (should) be later overridden by means of other construct/import logic.</remarks>
        public override object Clone()
        {
            var other = new MBDiagInfo();
            other.CopyFrom(this);
            return other;
        }

        /// <summary>Copy all values and tracking ("dirty") settings from another MBDiagInfo object.</summary>
        /// <remarks>Copies all local member variables by value or by using <see cref="Mark-Clean methods"/>, where appropriate.</remarks>
        /// <param name="other">The object to clone.</param>
        public void CopyFrom(MBDiagInfo other)
        {
            // Copies values and states together, keeping the pairs consistent with the source.
            _fields = other._fields;

            base.CopyFrom(other);
        }

    }
}
