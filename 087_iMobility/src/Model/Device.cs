using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
	/// <summary>Represents information common to an enumerated device (e.g., Connectivity Device, Dial device, Service).</summary>
	/// <remarks>Derives from <see cref="BaseNotifyPropertyChanged"/> to enable <see cref="INotifyPropertyChanged"/> consumers and notification (DependencyProperty, etc.).</remarks>
    public class Device : BaseNotifyPropertyChanged
    {
		#region Observed Dependency Properties
		/// <summary>
		/// Only these fields notify on change; DeviceID, DeviceFriendlyName, DeviceName and
		/// IsAllowed are auto-properties and raise no notifications.
		/// </summary>
		bool _isActive;
        bool _isRadioOn;
        bool _supportsEject;
        bool _supportsRadioControl;
        EnumMediaType _mediaType;
		#endregion

		#region Properties
		/// <summary>Gets or sets the unique system friendly name for the device.</summary>
        /// <value>For example, the value of GUID_WCM_PREFERRED_DEVICEW (which typically is the same as the UMDF identifier string).</value>
		/// <remarks>Instead of modeling <see cref="sydeTix.BasicStructs.AdapterId"/>, for improved cross platform compatibility. See also #ADP</remarks>
        public AdapterId DeviceID { get; set; }

		/// <summary>Gets or sets the user-friendly display string of the device.</summary>
		/// <value>For example, "Intel(R) WiMax Connection 2.0 software".</value>
        public string DeviceFriendlyName { get; set; }

		/// <summary>Gets or sets the system device name.</summary>
		/// <remarks>For example: \\.\Connectivity\Modem\CDMAModem1 (this should match unconnected <c>ActiveConnection</c> ConIdentifiers").		
        /// Some correspondences between high- and low-level device names [from internal doc DCM_EnforceSelection31.doc]
        /// <list type="table">
        /// <c>High-Level</c>
        /// <c>Low-Level</c>
        /// IntelWiFi            Wireless
        /// IntelWiMax           WiMAX
        /// GobiCDMAModem        CDMAModem#
        /// Gobi3000CDMAModem    CDMAModem#
        /// GobiGSMModem         GSMModem#
        /// Gobi3000GSMModem     GSMModem
        /// SierraModem          Modem#
        /// HuaweiModem          Modem#
        /// VQNSOmniCoreModem    Modem#
        /// VQNSWWCoreWTDongle   Modem#</remarks>
        public string DeviceName { get; set; }

        /// <summary>Gets or sets whether the device is currently active.</summary>
        /// <value><c>True</c> if device is active, <c>False</c> otherwise.</value>
        public bool IsActive
        {
            get { return _isActive; }
            set { SetValue(ref _isActive, value, "IsActive"); }
        }

        /// <summary>Gets or sets whether the device is currently enabled by administrative control.</summary>
        /// <value><c>True</c> if device is administratively enabled, <c>False</c> otherwise.</value>
        public bool IsAllowed { get; set; }

        /// <summary>Gets or sets whether the device is currently in flight mode.</summary>
        /// <value><c>True</c> if the device is not in flight mode, <c>False</c> otherwise.</value>
        public bool IsRadioOn
        {
            get { return _isRadioOn; }
            // Also raises "IsFlightModeOn", which is derived from this value and has no field of
            // its own.
            set { SetValue(ref _isRadioOn, value, "IsRadioOn", "IsFlightModeOn"); }
        }

        /// <summary>Gets or sets whether the device is currently in flight mode (i.e., radio is turned off).</summary>
        /// <value><c>True</c> if the device is in flight mode, <c>False</c> otherwise.</value>
        public bool IsFlightModeOn
        {
            // Always the inverse of IsRadioOn; setting it writes through IsRadioOn, so both
            // notifications are raised.
            get { return !IsRadioOn; }
            set { IsRadioOn = !value; }
        }

        /// <summary>Gets or sets whether the device can control the radio.</summary>
        /// <value><c>True</c> if the device radio is controllable by software, <c>False</c> otherwise.</value>
        public bool SupportsRadioControl
        {
            get { return _supportsRadioControl; }
            set { SetValue(ref _supportsRadioControl, value, "SupportsRadioControl"); }
        }

        /// <summary>Gets or sets whether the device can be ejected.</summary>
        /// <value><c>True</c> if the device supports eject, <c>False</c> otherwise.</value>
        public bool SupportsEject
        {
            get { return _supportsEject; }
            set { SetValue(ref _supportsEject, value, "SupportsEject"); }
        }

        /// <summary>Hints about the type of device this is.</summary>
        /// <value><c>WiFi</c> if WiFi, <c>WiMAX</c> if WiMax device, <c>Wireless</c> if modem, <c>WAN</c> if Ethernet, otherwise 0 as CM_MEDIATYPE_OTHER</value>
        public EnumMediaType MediaType
        {
            get { return _mediaType; }
            set { SetValue(ref _mediaType, value, "MediaType"); }
		}

		#endregion Properties
        /// <summary>Returns a string that represents this instance.</summary>
        public override string ToString()
        {
            // Falls back to the type name when DeviceName is null.
            return DeviceName ?? base.ToString();
        }
    }

}
