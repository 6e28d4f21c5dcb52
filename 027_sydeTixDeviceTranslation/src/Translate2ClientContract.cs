/*
 * Builds client-contract objects from engine data objects by copying properties into newly created
 * instances. Most overloads return null for a null input, so absent nested data stays absent
 * instead of becoming an empty object. Device info is the involved case. The public Convert reads
 * AdapterType and routes to a per-media private helper. Each helper first calls the generic
 * ConvertToTDevice, which creates the right client subclass and fills the shared base fields, and
 * then adds its own fields. The class holds no state, so its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.EngineDefinitions;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.TranslationBase;

namespace sydeTix.DeviceTranslation
{
    public static class Translate2ClientContract
    {
        #region SydetixData

        /// <summary>
        /// Copies the five SMS fields into a new CSMSContent. A null input returns null.
        /// </summary>
        public static CSMSContent Convert(SMSContent src)
        {
            CSMSContent deviceInfo = null;
            if (src != null)
            {
                deviceInfo = new CSMSContent();

                deviceInfo.IsNewMessage = src.IsNewMessage;
                deviceInfo.MessageIndex = src.MessageIndex;
                deviceInfo.Message = src.Message;
                deviceInfo.PhoneNumber = src.PhoneNumber;
                deviceInfo.TimeStamp = src.TimeStamp;
            }

            return deviceInfo;
        }

        /// <summary>
        /// Translate from the sydeTix.EngineDefinitions.DeviceInfo to
        /// sydeTix.ClientDefinitions.CDeviceInfo
        /// </summary>
        public static CDeviceInfo Convert(DeviceInfo src)
        {
            CDeviceInfo deviceInfo = null;
            if (src != null)
            {
                // Dispatch relies on AdapterType agreeing with the runtime type, because each case
                // downcasts with as. On a mismatch, such as AdapterType WiFi on a plain
                // DeviceInfo, the cast yields null, ConvertToTDevice returns null, and the whole
                // call returns null rather than base-only data.
                switch (src.AdapterType)
                {
                    case EnumMediaType.WiFi:
                        // Example: a WifiDeviceInfo with AdapterType WiFi becomes a
                        // CWifiDeviceInfo holding the six base fields plus MacAddress and
                        // RadioState, returned typed as CDeviceInfo.
                        deviceInfo = ConvertToWifiDevice(src as WifiDeviceInfo);
                        break;
                    case EnumMediaType.Ethernet:
                        deviceInfo = ConvertToEnetDevice(src as EtherNetDeviceInfo);
                        break;
                    case EnumMediaType.MobileData:
                        deviceInfo = ConvertToMBDevice(src as MobileBroadbandDeviceInfo);
                        break;
                    case EnumMediaType.DSL:
                        deviceInfo = ConvertToDSLDevice(src as DSLDeviceInfo);
                        break;
                    case EnumMediaType.Dial:
                        deviceInfo = ConvertToDialDevice(src as DialupDeviceInfo);
                        break;
                    default:
                        // Any other media type yields a plain CDeviceInfo with only the six base
                        // fields, so any subclass fields on src are not carried over.
                        deviceInfo = ConvertToTDevice<CDeviceInfo>(src);
                        break;
                }
            }
            return deviceInfo;
        }

        /// <summary>
        /// Copies twenty-two APN fields, credentials included, into a new CApnInfo. A null input
        /// returns null. A field added to ApnInfo needs a line here and a matching line in
        /// Translate2EngineData, or it is lost in that direction.
        /// </summary>
        public static CApnInfo Convert(ApnInfo src)
        {
            CApnInfo apnInfo = null;
            if (src != null)
            {
                apnInfo = new CApnInfo();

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
                apnInfo.AuthenticationType = src.AuthenticationType;
                apnInfo.PDPTypeSetting = src.PDPTypeSetting;
                apnInfo.UseSydeTixCredentials = src.UseSydeTixCredentials;
                apnInfo.DirectoryAccountName = src.DirectoryAccountName;
                apnInfo.IsCDMA = src.IsCDMA;
                apnInfo.NetworkNumber = src.NetworkNumber;
              
            }
            return apnInfo;
        }

        /// <summary>
        /// Copies thirteen plain diagnostic values and then their thirteen Enum-prefixed
        /// counterparts. The two groups are separate assignments, so a property left out of either
        /// group keeps the client type's default value.
        /// </summary>
        public static CMBDiagnosticsInfo Convert(MBDiagnosticsInfo src)
        {
            CMBDiagnosticsInfo apnInfo = null;
            if (src != null)
            {
                apnInfo = new CMBDiagnosticsInfo();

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

        public static List<CDeviceInfo> Convert(List<DeviceInfo> src)
        {
            List<CDeviceInfo> dst = null;
            if (src != null)
            {
                dst = new List<CDeviceInfo>();
                // Each element goes through the single-item Convert, so the result has the same
                // count and order as src. Null elements become null entries, an empty list gives
                // an empty list, and a null list returns null.
                src.ForEach(o => dst.Add(Convert(o)));
            }

            return dst;
        }

        /// <summary>
        /// Unlike the other overloads, this one has no null check on eArgs. eArgs.DeviceInfo is
        /// read first, so a null input throws. DeviceInfo goes through the media-type dispatch
        /// above, and the traffic counters and rates are copied unchanged.
        /// </summary>
        public static CAdapterNetworkStatisticsEventArg Convert(AdapterNetworkStatisticsArg eArgs)
        {
            CAdapterNetworkStatisticsEventArg networkArg = null;
            networkArg = new CAdapterNetworkStatisticsEventArg();
            networkArg.DeviceInfo = Convert(eArgs.DeviceInfo);

            if (networkArg != null)
            {
                networkArg.BytesSent = eArgs.BytesSent;
                networkArg.BytesReceived = eArgs.BytesReceived;
                networkArg.Speed = eArgs.Speed;
                networkArg.TotalBytesSent = eArgs.TotalBytesSent;
                networkArg.TotalBytesReceived = eArgs.TotalBytesReceived;

                networkArg.MaxUploadDataRate = eArgs.MaxUploadDataRate;
                networkArg.MaxDownloadDataRate = eArgs.MaxDownloadDataRate;
                networkArg.UploadDataRate = eArgs.UploadDataRate;
                networkArg.DownloadDataRate = eArgs.DownloadDataRate;

                networkArg.Name = eArgs.Name;
            }
            return networkArg;
        }

        #endregion

        #region Private Function

        private static CEtherNetDeviceInfo ConvertToEnetDevice(EtherNetDeviceInfo src)
        {
            CEtherNetDeviceInfo deviceInfo = ConvertToTDevice<CEtherNetDeviceInfo>(src);

            // ConvertToTDevice returns null only when src is null, which includes a failed as-cast
            // in the dispatcher. This check therefore also guarantees src is non-null before
            // MacAddress is read.
            if (deviceInfo != null)
            {
                deviceInfo.MacAddress = src.MacAddress;
            }

            return deviceInfo;
        }

        /// <summary>
        /// Wi-Fi adds MacAddress and RadioState to the base fields, after the same null guard.
        /// </summary>
        private static CWifiDeviceInfo ConvertToWifiDevice(WifiDeviceInfo src)
        {
            CWifiDeviceInfo deviceInfo = ConvertToTDevice<CWifiDeviceInfo>(src);

            if (deviceInfo != null)
            {
                deviceInfo.MacAddress = src.MacAddress;
                deviceInfo.RadioState = src.RadioState;
            }

            return deviceInfo;
        }

        /// <summary>
        /// Adds seventeen modem, SIM, version and address fields on top of the base fields. None of
        /// them is validated or transformed.
        /// </summary>
        private static CMobileBroadbandDeviceInfo ConvertToMBDevice(MobileBroadbandDeviceInfo src)
        {
            CMobileBroadbandDeviceInfo deviceInfo = ConvertToTDevice<CMobileBroadbandDeviceInfo>(src);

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
        /// DSL, like dial-up below, adds only DeviceType to the base fields.
        /// </summary>
        private static CDSLDeviceInfo ConvertToDSLDevice(DSLDeviceInfo src)
        {
            CDSLDeviceInfo deviceInfo = ConvertToTDevice<CDSLDeviceInfo>(src);

            if (deviceInfo != null)
            {
                deviceInfo.DeviceType = src.DeviceType;
            }

            return deviceInfo;
        }

        private static CDialupDeviceInfo ConvertToDialDevice(DialupDeviceInfo src)
        {
            CDialupDeviceInfo deviceInfo = ConvertToTDevice<CDialupDeviceInfo>(src);

            if (deviceInfo != null)
            {
                deviceInfo.DeviceType = src.DeviceType;
            }

            return deviceInfo;
        }

        /// <summary>
        /// Measure for translate engine device info to client device
        /// </summary>
        private static T ConvertToTDevice<T>(DeviceInfo src) where T : CDeviceInfo, new()
        {
            T deviceInfo = null;
            if (src != null)
            {
                // The new() constraint lets the method create exactly the client subclass the
                // caller names, so helpers can set subclass fields on the result without a cast.
                // Only the six fields common to all devices are set here. Example:
                // ConvertToTDevice<CDSLDeviceInfo> returns a CDSLDeviceInfo whose DeviceType is
                // still unset until ConvertToDSLDevice assigns it.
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
