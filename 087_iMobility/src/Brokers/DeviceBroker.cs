/*
 * Maps between the client library's device and mobile-broadband types and the app's model types,
 * in both directions, through overloads of Convert that are told apart by parameter type. Device
 * conversion picks a concrete client subtype, or sets radio and eject flags, from the media type.
 * APN conversion copies the settings field by field. Its IP and DNS fields go through the
 * IPAddress and IPAddressInfo overloads, so a static address is held as text on the model side and
 * as an IPAddress on the client side. Diagnostics are copied one to one. Every overload except the
 * IPAddress one returns null for null input.
 */
using System;
using System.Net;
using iMobility.Model;
using ClientDefinitions = sydeTix.ClientDefinitions;
using EnumMediaType = sydeTix.Constants.EnumMediaType;
using EnumRadioState = sydeTix.Constants.EnumRadioState;
using EnumMBPDPType = sydeTix.Constants.EnumMBPDPType;

namespace iMobility.Brokers
{
    public class DeviceBroker
    {
        /// <summary>
        /// Builds a model Device from client device info. Eject and radio-control support are fixed
        /// per media type rather than read from the source.
        /// </summary>
        public iMobility.Model.Device Convert(ClientDefinitions.CDeviceInfo src)
        {
            iMobility.Model.Device dst = null;
            if (src != null)
            {
                dst = new iMobility.Model.Device();
                dst.DeviceID = src.Id;
                dst.DeviceFriendlyName = src.FriendlyName;
                dst.DeviceName = src.DeviceName;

                dst.IsActive = src.IsActive;
                dst.IsAllowed = src.IsAllowed;

                // The assignment sets the model's MediaType and also gives the value the switch
                // branches on. Media types without a case, such as Dial, leave the three flags as
                // the Device constructor leaves them.
                switch (dst.MediaType = src.AdapterType)
                {
                    case EnumMediaType.WiFi:

                        // A direct cast, so Wi-Fi info that is not a CWifiDeviceInfo throws
                        // InvalidCastException. The radio counts as on only for EnumRadioState.On.
                        dst.IsRadioOn = ((ClientDefinitions.CWifiDeviceInfo)src).RadioState == EnumRadioState.On;
                        dst.SupportsEject = false;
                        dst.SupportsRadioControl = false;
                        break;

                    case EnumMediaType.MobileData:

                        // Mobile data is always reported as radio on and ejectable, whatever the
                        // source holds.
                        dst.IsRadioOn = true;
                        dst.SupportsEject = true;
                        dst.SupportsRadioControl = false;
                        break;

                    case EnumMediaType.Ethernet:
                    case EnumMediaType.DSL:

                        dst.IsRadioOn = false;
                        dst.SupportsEject = false;
                        dst.SupportsRadioControl = false;
                        break;
                }
            }

            return dst;
        }

        /// <summary>
        /// Builds the concrete client subtype that matches the model's MediaType, then sets the
        /// fields common to all device infos.
        /// </summary>
        public ClientDefinitions.CDeviceInfo Convert(Device src)
        {
            ClientDefinitions.CDeviceInfo dst = null;
            if (src != null)
            {
                switch (src.MediaType)
                {
                    case EnumMediaType.WiFi:

                        // The radio state is written back only for Wi-Fi and mobile data, the two
                        // subtypes built here that have a RadioState.
                        dst = new ClientDefinitions.CWifiDeviceInfo();
                        ((ClientDefinitions.CWifiDeviceInfo)dst).RadioState = src.IsRadioOn ? EnumRadioState.On : EnumRadioState.Off;
                        break;

                    case EnumMediaType.Ethernet:

                        dst = new ClientDefinitions.CEtherNetDeviceInfo();
                        break;

                    case EnumMediaType.MobileData:

                        dst = new ClientDefinitions.CMobileBroadbandDeviceInfo();
                        ((ClientDefinitions.CMobileBroadbandDeviceInfo)dst).RadioState = src.IsRadioOn ? EnumRadioState.On : EnumRadioState.Off;
                        break;

                    case EnumMediaType.Dial:

                        dst = new ClientDefinitions.CDialupDeviceInfo();
                        break;

                    case EnumMediaType.DSL:

                        dst = new ClientDefinitions.CDSLDeviceInfo();
                        break;
                }

                dst.Id = src.DeviceID;
                dst.AdapterType = src.MediaType;
                dst.DeviceName = src.DeviceName;
                dst.FriendlyName = src.DeviceFriendlyName;

                dst.IsActive = src.IsActive;
                dst.IsAllowed = src.IsAllowed;
            }

            return dst;
        }

        /// <summary>
        /// Copies APN settings into the model. Note the field renames: IMSI becomes
        /// DeviceSerialNumber, NetworkName becomes Name, DialNumber becomes DialString and
        /// AllowEditAPN becomes EnableAPN.
        /// </summary>
        public iMobility.Model.MBNetworkInfo Convert(ClientDefinitions.CApnInfo src)
        {
            iMobility.Model.MBNetworkInfo dst = null;
            if (src != null)
            {
                dst = new iMobility.Model.MBNetworkInfo();

                dst.IsCDMA = src.IsCDMA;
                dst.NetworkType = src.NetworkType;
                dst.QOSLevel = src.QOSLevel;
                dst.Domain = src.Domain;
                dst.Fallback = src.Fallback;
                dst.IMEI = src.IMEI;
                dst.HNI = src.HNI;
                dst.DirectoryAccountName = src.DirectoryAccountName;
                dst.DeviceName = src.DeviceName;
                dst.DeviceSerialNumber = src.IMSI;
                dst.NetworkNumber = src.NetworkNumber;

                dst.AccessPointName = src.AccessPointName;
                dst.Name = src.NetworkName;
                dst.DialString = src.DialNumber;
                dst.AuthenticationType = src.AuthenticationType;
                // An UNKNOWN PDP type is shown as IP, so the model never holds UNKNOWN from this
                // path.
                dst.PDPTypeSetting = (src.PDPTypeSetting == EnumMBPDPType.UNKNOWN ? EnumMBPDPType.IP : src.PDPTypeSetting);
                dst.UserName = src.UserName;
                dst.Password = src.Password;
                dst.EnableAPN = src.AllowEditAPN;
                dst.UseSydeTixCredentials = src.UseSydeTixCredentials;
                
                dst.IpAddress = Convert(src.IpAddress);
                // Takes at most the first two DNS entries. A null or short array gives null here,
                // which the IPAddress overload turns into Dynamic. Entries after the second are
                // dropped.
                dst.DNSAddress1 = Convert(src.DNSAddress != null && src.DNSAddress.Length > 0 ? src.DNSAddress[0] : null);
                dst.DNSAddress2 = Convert(src.DNSAddress != null && src.DNSAddress.Length > 1 ? src.DNSAddress[1] : null);
            }

            return dst;
        }

        /// <summary>
        /// Builds client APN info from the model. Null strings become empty strings, and the DNS
        /// array is always exactly two slots long.
        /// </summary>
        public ClientDefinitions.CApnInfo Convert(iMobility.Model.MBNetworkInfo src)
        {
            ClientDefinitions.CApnInfo dst = null;
            if (src != null)
            {
                dst = new ClientDefinitions.CApnInfo();
                
                dst.DNSAddress = new System.Net.IPAddress[2];
                dst.IsCDMA = src.IsCDMA;
                dst.NetworkType = src.NetworkType;
                dst.QOSLevel = src.QOSLevel;
                dst.Domain = src.Domain;
                dst.Fallback = src.Fallback;
                dst.IMEI = src.IMEI;
                dst.HNI = src.HNI;
                dst.DirectoryAccountName = src.DirectoryAccountName;
                dst.DeviceName = src.DeviceName;
                dst.IMSI = src.DeviceSerialNumber;
                dst.NetworkNumber = src.NetworkNumber;

                dst.AccessPointName = src.AccessPointName ?? string.Empty;
                dst.NetworkName = src.Name ?? string.Empty;
                dst.DialNumber = src.DialString ?? string.Empty;
                dst.AuthenticationType = src.AuthenticationType;
                dst.PDPTypeSetting = src.PDPTypeSetting;
                dst.UserName = src.UserName ?? string.Empty;
                dst.Password = src.Password ?? string.Empty;
                dst.AllowEditAPN = src.EnableAPN;
                dst.UseSydeTixCredentials = src.UseSydeTixCredentials;

                dst.IpAddress = Convert(src.IpAddress);
                // A Dynamic DNS setting leaves its slot null.
                dst.DNSAddress[0] = Convert(src.DNSAddress1);
                dst.DNSAddress[1] = Convert(src.DNSAddress2);
            }

            return dst;
        }

        public iMobility.Model.IPAddressInfo Convert(System.Net.IPAddress src)
        {
            iMobility.Model.IPAddressInfo dst = new IPAddressInfo();

            if (src != null && !src.Equals(IPAddress.Any))
            {
                dst.IPAddressType = EnumIPAddressType.Static;
                dst.StaticAddress = src.ToString();
            }
            else
            {
                dst.IPAddressType = EnumIPAddressType.Dynamic;
                dst.StaticAddress = String.Empty;
            }

            return dst;
        }

        public System.Net.IPAddress Convert(iMobility.Model.IPAddressInfo src)
        {
            System.Net.IPAddress dst = null;

            if (src != null && src.IPAddressType == EnumIPAddressType.Static)
            {
                dst = IPAddress.Parse(src.StaticAddress);
            }

            return dst;
        }
      


        /// <summary>
        /// Copies each diagnostics value together with its Enum-prefixed counterpart, without
        /// changing either.
        /// </summary>
        public MBDiagInfo Convert(ClientDefinitions.CMBDiagnosticsInfo src)
        {
            iMobility.Model.MBDiagInfo dst = null;
            if (src != null)
            {
                dst = new iMobility.Model.MBDiagInfo();
                dst.Model = src.Model;
                dst.Manufacturer = src.Manufacturer;
                dst.HardwareSerialNumber = src.HardwareSerialNumber;
                dst.SignalQuality = src.SignalQuality;
                dst.ServiceType = src.ServiceType;
                dst.NetworkSelectionMode = src.NetworkSelectionMode;
                dst.RoamingStatus = src.RoamingStatus;
                dst.CountryCode = src.CountryCode;
                dst.NetworkCode = src.NetworkCode;
                dst.CellID = src.CellID;
                dst.PSC = src.PSC;
                dst.LocationAreaCode = src.LocationAreaCode;
                dst.PreferredPLMNList = src.PreferredPLMNList;

                dst.EnumModel = src.EnumModel;
                dst.EnumManufacturer = src.EnumManufacturer;
                dst.EnumHardwareSerialNumber = src.EnumHardwareSerialNumber;
                dst.EnumSignalQuality = src.EnumSignalQuality;
                dst.EnumServiceType = src.EnumServiceType;
                dst.EnumNetworkSelectionMode = src.EnumNetworkSelectionMode;
                dst.EnumRoamingStatus = src.EnumRoamingStatus;
                dst.EnumCountryCode = src.EnumCountryCode;
                dst.EnumNetworkCode = src.EnumNetworkCode;
                dst.EnumCellID = src.EnumCellID;
                dst.EnumPsc = src.EnumPsc;
                dst.EnumLocationAreaCode = src.EnumLocationAreaCode;
                dst.EnumPreferredPLMNList = src.EnumPreferredPLMNList;
            }

            return dst;
        }

    }
}
