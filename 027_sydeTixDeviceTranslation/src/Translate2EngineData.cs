/*
 * Builds engine-side objects from client-contract objects, the reverse of
 * Translate2ClientContract, by copying properties into new instances. A null input gives a null
 * output in every overload. Device info is dispatched on AdapterType to a per-media helper, which
 * starts from the generic ConvertToTDevice and then adds subclass fields. Each device helper, the
 * APN converter and the diagnostics converter copy the same field lists as their client-side
 * counterparts. A device, APN or diagnostics object converted one way and back therefore keeps
 * those fields. The class holds no state.
 */
using System;
using System.Linq;
using sydeTix.EngineDefinitions;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;

namespace sydeTix.DeviceTranslation
{
    public static class Translate2EngineData
    {
        #region SydetixData

        /// <summary>
        /// Copies the client process ID, cookie and current user app-data path into a new
        /// CookieInfo. A null input returns null.
        /// </summary>
        public static CookieInfo Convert(CCookieInfo src)
        {
            CookieInfo info = null;
            if (src != null)
            {
                info = new CookieInfo();

                info.ClientProcessID = src.ClientProcessID;
                info.Cookie = src.Cookie;
                info.CurrentUserAppDataPath = src.CurrentUserAppDataPath;
            }
            return info;
        }

        /// <summary>
        /// Reverse translat from the sydeTix.ClientDefinitions.DeviceInfo to
        /// sydeTix.EngineDefinitions.DeviceInfo
        /// </summary>
        public static DeviceInfo Convert(CDeviceInfo src)
        {
            DeviceInfo deviceInfo = null;
            if (src != null)
            {
                // The dispatch matches the client-side converter: AdapterType picks the case, and
                // the as-cast to the matching client subclass must succeed. Otherwise the helper
                // receives null and the method returns null. Example: AdapterType Ethernet on a
                // CEtherNetDeviceInfo gives an EtherNetDeviceInfo with the six base fields and
                // MacAddress.
                switch (src.AdapterType)
                {
                    case EnumMediaType.WiFi:
                        deviceInfo = ConvertToWifiDevice(src as CWifiDeviceInfo);
                        break;
                    case EnumMediaType.Ethernet:
                        deviceInfo = ConvertToEnetDevice(src as CEtherNetDeviceInfo);
                        break;
                    case EnumMediaType.MobileData:
                        deviceInfo = ConvertToMBDevice(src as CMobileBroadbandDeviceInfo);
                        break;
                    case EnumMediaType.DSL:
                        deviceInfo = ConvertToDSLDevice(src as CDSLDeviceInfo);
                        break;
                    case EnumMediaType.Dial:
                        deviceInfo = ConvertToDialDevice(src as CDialupDeviceInfo);
                        break;
                    default:
                        // Unlisted media types produce a plain engine DeviceInfo carrying only the
                        // six base fields.
                        deviceInfo = ConvertToTDevice<DeviceInfo>(src);
                        break;
                }
            }
            return deviceInfo;
        }

        /// <summary>
        /// Copies the same five SMS fields as the client-side overload into a new SMSContent.
        /// </summary>
        public static SMSContent Convert(CSMSContent src)
        {
            SMSContent deviceInfo = null;
            if (src != null)
            {
                deviceInfo = new SMSContent();

                deviceInfo.IsNewMessage = src.IsNewMessage;
                deviceInfo.MessageIndex = src.MessageIndex;
                deviceInfo.Message = src.Message;
                deviceInfo.PhoneNumber = src.PhoneNumber;
                deviceInfo.TimeStamp = src.TimeStamp;
            }

            return deviceInfo;
        }

        /// <summary>
        /// Copies the same twenty-two APN fields as Translate2ClientContract's APN overload,
        /// credentials included. A property added on either side must be added to both converters
        /// to survive a round trip.
        /// </summary>
        public static ApnInfo Convert(CApnInfo src)
        {
            ApnInfo apnInfo = null;
            if (src != null)
            {
                apnInfo = new ApnInfo();

                apnInfo.AccessPointName = src.AccessPointName;
                apnInfo.DialNumber = src.DialNumber;
                apnInfo.DNSAddress = src.DNSAddress;
                apnInfo.Domain = src.Domain;
                apnInfo.Fallback = src.Fallback;
                apnInfo.IpAddress = src.IpAddress;
                apnInfo.NetworkType = src.NetworkType;
                apnInfo.Password = src.Password;
                apnInfo.QOSLevel = src.QOSLevel;
                apnInfo.UserName = src.UserName;
                apnInfo.DeviceName = src.DeviceName;
                apnInfo.IMEI = src.IMEI;
                apnInfo.NetworkName = src.NetworkName;
                apnInfo.IMSI = src.IMSI;
                apnInfo.HNI = src.HNI;
                apnInfo.AllowEditAPN = src.AllowEditAPN;
                apnInfo.UseSydeTixCredentials = src.UseSydeTixCredentials;
                apnInfo.PDPTypeSetting = src.PDPTypeSetting;
                apnInfo.AuthenticationType = src.AuthenticationType;
                apnInfo.DirectoryAccountName = src.DirectoryAccountName;
                apnInfo.IsCDMA = src.IsCDMA;
                apnInfo.NetworkNumber = src.NetworkNumber;
            }
            return apnInfo;
        }

        #endregion

        #region Private Function

        private static EtherNetDeviceInfo ConvertToEnetDevice(CEtherNetDeviceInfo src)
        {
            EtherNetDeviceInfo deviceInfo = ConvertToTDevice<EtherNetDeviceInfo>(src);

            // A non-null result implies src was non-null, so MacAddress can be read without a
            // separate check.
            if (deviceInfo != null)
            {
                deviceInfo.MacAddress = src.MacAddress;
            }

            return deviceInfo;
        }

        private static WifiDeviceInfo ConvertToWifiDevice(CWifiDeviceInfo src)
        {
            WifiDeviceInfo deviceInfo = ConvertToTDevice<WifiDeviceInfo>(src);

            if (deviceInfo != null)
            {
                deviceInfo.MacAddress = src.MacAddress;
                deviceInfo.RadioState = src.RadioState;
            }

            return deviceInfo;
        }

        /// <summary>
        /// Copies the same seventeen fields as the client-side mobile broadband helper, after the
        /// shared base fields.
        /// </summary>
        private static MobileBroadbandDeviceInfo ConvertToMBDevice(CMobileBroadbandDeviceInfo src)
        {
            MobileBroadbandDeviceInfo deviceInfo = ConvertToTDevice<MobileBroadbandDeviceInfo>(src);

            if (deviceInfo != null)
            {
                deviceInfo.DeviceID = src.DeviceID;
                deviceInfo.DevicePort = src.DevicePort;
                deviceInfo.HWSerialNumber = src.HWSerialNumber;
                deviceInfo.Manufacturer = src.Manufacturer;
                deviceInfo.Model = src.Model;
                deviceInfo.PortType = src.PortType;
                deviceInfo.IMEI = src.IMEI;
                deviceInfo.RadioState = src.RadioState;
                deviceInfo.SIMStatus = src.SIMStatus;
                deviceInfo.SIMStatusDescription = src.SIMStatusDescription;
                deviceInfo.SubscriberNumber = src.SubscriberNumber;
                deviceInfo.SupportsPinLock = src.SupportsPinLock;
                deviceInfo.IsExternal = src.IsExternal;
                deviceInfo.DriverVersion = src.DriverVersion;
                deviceInfo.HardwareVersion = src.HardwareVersion;
                deviceInfo.SoftwareVersion = src.SoftwareVersion;
                deviceInfo.ip = src.ip;
            }

            return deviceInfo;
        }

        /// <summary>
        /// Adds DeviceType only, and the dial-up helper below does the same.
        /// </summary>
        private static DSLDeviceInfo ConvertToDSLDevice(CDSLDeviceInfo src)
        {
            DSLDeviceInfo deviceInfo = ConvertToTDevice<DSLDeviceInfo>(src);

            if (deviceInfo != null)
            {
                deviceInfo.DeviceType = src.DeviceType;
            }

            return deviceInfo;
        }

        /// <summary>
        /// Mirrors the client-side diagnostics converter. It copies thirteen plain values and their
        /// thirteen Enum-prefixed counterparts into a new MBDiagnosticsInfo, and returns null for
        /// null input.
        /// </summary>
        public static MBDiagnosticsInfo Convert(CMBDiagnosticsInfo src)
        {
            MBDiagnosticsInfo apnInfo = null;
            if (src != null)
            {
                apnInfo = new MBDiagnosticsInfo();

                apnInfo.Model = src.Model;
                apnInfo.Manufacturer = src.Manufacturer;
                apnInfo.HardwareSerialNumber = src.HardwareSerialNumber;
                apnInfo.SignalQuality = src.SignalQuality;
                apnInfo.ServiceType = src.ServiceType;
                apnInfo.NetworkSelectionMode = src.NetworkSelectionMode;
                apnInfo.RoamingStatus = src.RoamingStatus;
                apnInfo.CountryCode = src.CountryCode;
                apnInfo.NetworkCode = src.NetworkCode;
                apnInfo.CellID = src.CellID;
                apnInfo.PSC = src.PSC;
                apnInfo.LocationAreaCode = src.LocationAreaCode;
                apnInfo.PreferredPLMNList = src.PreferredPLMNList;


                apnInfo.EnumModel = src.EnumModel;
                apnInfo.EnumManufacturer = src.EnumManufacturer;
                apnInfo.EnumHardwareSerialNumber = src.EnumHardwareSerialNumber;
                apnInfo.EnumSignalQuality = src.EnumSignalQuality;
                apnInfo.EnumServiceType = src.EnumServiceType;
                apnInfo.EnumNetworkSelectionMode = src.EnumNetworkSelectionMode;
                apnInfo.EnumRoamingStatus = src.EnumRoamingStatus;
                apnInfo.EnumCountryCode = src.EnumCountryCode;
                apnInfo.EnumNetworkCode = src.EnumNetworkCode;
                apnInfo.EnumCellID = src.EnumCellID;
                apnInfo.EnumPsc = src.EnumPsc;
                apnInfo.EnumLocationAreaCode = src.EnumLocationAreaCode;
                apnInfo.EnumPreferredPLMNList = src.EnumPreferredPLMNList;
            }
            return apnInfo;
        }

        private static DialupDeviceInfo ConvertToDialDevice(CDialupDeviceInfo src)
        {
            DialupDeviceInfo deviceInfo = ConvertToTDevice<DialupDeviceInfo>(src);

            if (deviceInfo != null)
            {
                deviceInfo.DeviceType = src.DeviceType;
            }

            return deviceInfo;
        }

        /// <summary>
        /// Measure for translate client device info to engine device
        /// </summary>
        private static T ConvertToTDevice<T>(CDeviceInfo src) where T : DeviceInfo, new()
        {
            T deviceInfo = null;
            if (src != null)
            {
                // The new() constraint lets the method instantiate whichever engine subclass the
                // helper names. Only the six base fields are set here, and each per-media helper
                // adds the rest.
                deviceInfo = new T();
                deviceInfo.AdapterType = src.AdapterType;
                deviceInfo.DeviceName = src.DeviceName;
                deviceInfo.FriendlyName = src.FriendlyName;
                deviceInfo.Id = src.Id;
                deviceInfo.IsActive = src.IsActive;
                deviceInfo.IsAllowed = src.IsAllowed;
            }

            return deviceInfo;
        }

        #endregion
    }
}
