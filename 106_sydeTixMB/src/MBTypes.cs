using System;
using System.Collections.Generic;
using System.Net;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.ManagedTWWA;

namespace sydeTix.MB
{
    /// <summary>
    /// Radio technology of a network, as the device reports it in a byte. GPRS (6), CDMA_1XRTT (9)
    /// and UNKNOWN (16) are the values QueryNetworkType falls back to and tests for.
    /// </summary>
    public enum NetworkTypeEnum
    {
        NONE,
        ANALOG,
        CDMA,
        TDMA,
        RICOCHET,
        GSM,
        GPRS = 6,
        EDGE,
        HSCSD,
        CDMA_1XRTT = 9,
        UMTS,
        EVDO,
        HSDPA,
        HSUPA,
        HSPA,
        EVDO_REVA,
        UNKNOWN = 16,
        HSPA_PLUS,
        DCHSPA_PLUS,
        EVDO_REVB,
        LTE,
        NA,
        NO_SERVICE
    }

    /// <summary>
    /// Connection state of the adapter. DISCONNECTED comes first, so a new adapter reads as
    /// disconnected.
    /// </summary>
    public enum ConnectionStatusEnum
    {
        DISCONNECTED,
        CONNECTING,
        AUTHENTICATING,
        AUTHENTICATED,
        FAIL_AUTHENTICATION,
        CONNECTED,
        DISCONNECTING
    }

    /// <summary>
    /// SIM state, as the device reports it in a byte. SIMSTAT_BUSY is 8: the wrapper repeats the
    /// status query on that value.
    /// </summary>
    public enum SIMStatusEnum
    {
        OK,
        LOCKED,
        PUK_REQUIRED,
        PUK2_REQUIRED,
        REMOVED,
        NO_SIM,
        NETWORK_REJECT,
        UNKNOWN,
        SIMSTAT_BUSY,
        LOCK_ENABLED,
        LOCK_DISABLED,
        PIN2_REQUIRED,
        CUSTOM_PIN_REQUIRED,
        DEVICE_SIM_PIN_REQUIRED,
        DEVICE_FIRST_SIM_PIN_REQUIRED,
        NETWORK_PIN_REQUIRED,
        NETWORK_SUBSET_PIN_REQUIRED,
        SVC_PROVIDER_PIN_REQUIRED,
        CORPORATE_PIN_REQUIRED,
        SUBSIDY_PIN_REQUIRED,
        UNHANDLED_SIM_STATE,
        KNOWN_UNHANDLED_SIM_STATE,
        SIM_ERROR
    }

    public enum NetworkModesEnum
    {
        AUTOMATIC,
        MANUAL
    }

    public enum ManualScanCode
    {
        UNKNOWN,
        INPROGRESS,
        SUCCESS,
        FAILED,
        UNSUPPORTED
    }

    public enum SMSSendProgressState
    {
        InProgress,
        UserCanceled
    }

    /// How a network number stands to the home network of the SIM
    public enum NetworkNumberType
    {
        INVALID_NETWORK_NUMBER,
        FAILED,
        HOME,
        NOT_HOME,
        HOME_EQUIVALENT,
        NOT_HOME_EQUIVALENT,
        PREFERRED_ROAMING,
        NOT_PREFERRED_ROAMING
    }

    /// Port types of TWWA_DetectDevices
    public enum PortTypeEnum
    {
        PCCARD_MODEM
    }

    /// Which configured networks a home network list is asked for
    public enum ApnRoamingNetworkPreference
    {
        ALL,
        HEN
    }

    public enum ApnUserNameType
    {
        NOT_DEFINED,
        USE_SUBSCRIBER_NUM,
        USER_TO_ENTER_USERNAME
    }

    public enum ApnPasswordType
    {
        NOT_DEFINED,
        USE_DEFAULT,
        USER_TO_ENTER_PASSWORD
    }

    /// Key names of a network section in APN.INI
    public enum EnumApnFieldName
    {
        Country,
        NetworkName,
        APN,
        UserName,
        Password,
        IPAddress,
        DNS1,
        DNS2,
        Domain,
        DialString
    }

    /// Failures raised by the adapter and helper themselves
    public enum MBReasonCodeEnum
    {
        TWWA_DEVICE_DB_NOT_FOUND,
        DISCONNECT_FAILED,
        INVALID_PARAMETER
    }

    /// Why a connect attempt failed
    public enum MBConnFailureReasonEnum
    {
        NETWORK_NOT_ATTACHED,
        FAIL_CANNOT_CONFIG_APN,
        FAIL_AUTHENTICATION,
        FAIL_PORT_CANNOT_OPEN,
        FAIL_SIM_LOCKED,
        FAIL_TIMEOUT
    }

    /// Result of a device call; SUCCESS shares its value with TwwaReasonCodeEnum.TWWA_SUCCESS.
    public enum ResultCode
    {
        SUCCESS = (int)TwwaReasonCodeEnum.TWWA_SUCCESS
    }

    internal static class ApplicationConstants
    {
        /// Log tag of the mobile broadband (renneVio) helper
        public const string RENNEVIO_CONFIGDIRECTORY = "renneVio";
    }

    /// Receives the arrival and removal of mobile broadband devices
    public delegate void DeviceChangeDelegate(DeviceEventArgEx notify);

    /// <summary>
    /// Failure of a mobile broadband operation, with the TWWA result or the adapter's own reason.
    /// </summary>
    public class MBException : Exception
    {
        public MBException(TwwaReasonCodeEnum reason)
            : base(String.Format("TWWA error {0}", reason))
        {
            TwwaReason = reason;
        }

        public MBException(MBReasonCodeEnum reason, string message)
            : base(message)
        {
            ReasonCode = reason;
        }

        public TwwaReasonCodeEnum TwwaReason { get; private set; }

        public MBReasonCodeEnum ReasonCode { get; private set; }
    }

    /// A connect attempt that failed, with the failure reason and the TWWA result
    public class MBConnectionException : MBException
    {
        public MBConnectionException(MBConnFailureReasonEnum failureReason, TwwaReasonCodeEnum reason)
            : base(reason)
        {
            FailureReason = failureReason;
        }

        public MBConnFailureReasonEnum FailureReason { get; private set; }
    }

    /// The access point asks for a user name or password the caller has not given
    public class MBConnectionNeedExtraInfoException : Exception
    {
        public MBConnectionNeedExtraInfoException(bool needUserName, bool needPassword)
            : base("User name or password required")
        {
            NeedUserName = needUserName;
            NeedPassword = needPassword;
        }

        public bool NeedUserName { get; private set; }

        public bool NeedPassword { get; private set; }
    }

    /// The mobile broadband adapter as the engine sees it
    public interface IMBAdapter
    {
        ConnectionStatusEnum AdapterConnectionStatus { get; }

        void SetAdapterConnectionStatus(ConnectionStatusEnum status);

        void StopAllThreads();
    }

    /// <summary>
    /// A device found by TWWA device detection.
    /// </summary>
    public class MBDeviceInfo : GenericDeviceInfo
    {
        public MBDeviceInfo()
        {
            nFlags = new uint[TWWAInterop.TWWA_MAX_FLAGS];
        }

        public MBDeviceInfo(MBDeviceInfo other)
            : this()
        {
            CopyFrom(other);
        }

        /// TWWA device id
        public ushort DeviceID { get; set; }

        public string DevicePort { get; set; }

        public PortTypeEnum PortType { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }

        /// Device flags; the first holds the DEVICESTATEINFO readiness
        public uint[] nFlags { get; set; }

        public void CopyFrom(MBDeviceInfo other)
        {
            Id = other.Id;
            FriendlyName = other.FriendlyName;
            Description = other.Description;
            Media = other.Media;
            MacAddress = other.MacAddress;
            IsExternal = other.IsExternal;
            ArrivalDateTime = other.ArrivalDateTime;
            IsPreferred = other.IsPreferred;
            DeviceID = other.DeviceID;
            DevicePort = other.DevicePort;
            PortType = other.PortType;
            Manufacturer = other.Manufacturer;
            Model = other.Model;
            nFlags = other.nFlags == null ? null : (uint[])other.nFlags.Clone();
        }
    }

    /// The settings a connection is made with
    public class MBAccessEntry
    {
        public string AccessPointName { get; set; }
        public string DialNumber { get; set; }
        public byte QOSLevel { get; set; }
        public IPAddress[] DNSAddress { get; set; }
        public string Domain { get; set; }
        public IPAddress IpAddress { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Fallback { get; set; }
        public NetworkTypeEnum NetworkType { get; set; }
        public bool UseSydeTixCredentials { get; set; }
        public EnumMBPDPType PDPTypeSetting { get; set; }
        public EnumMBAuthType AuthenticationType { get; set; }
        public string DirectoryAccountName { get; set; }
    }

    /// Network statistics of the current connection
    public class MBNetworkStats
    {
        public MBNetworkStats()
        {
        }

        /// A deep copy of other
        public MBNetworkStats(MBNetworkStats other)
        {
            HasSignalPercent = other.HasSignalPercent;
            SignalPercent = other.SignalPercent;
            HasBLER = other.HasBLER;
            BLER = other.BLER;
            HasCellID = other.HasCellID;
            CellID = other.CellID;
            HasNetworkID = other.HasNetworkID;
            NetworkID = other.NetworkID;
            IsRoaming = other.IsRoaming;
            HasCurrentNetworkType = other.HasCurrentNetworkType;
            CurrentNetworkType = other.CurrentNetworkType;
            HasAvailableNetworks = other.HasAvailableNetworks;
            AvailableNetworks = other.AvailableNetworks == null ? null : new List<NetworkTypeEnum>(other.AvailableNetworks);
            HasServiceType = other.HasServiceType;
            ServiceType = other.ServiceType;
            DevicePower = other.DevicePower;
            PowerSource = other.PowerSource;
            HostPower = other.HostPower;
            HasLocationAreaCode = other.HasLocationAreaCode;
            LocationAreaCode = other.LocationAreaCode;
            IsCDMA = other.IsCDMA;
            APN = other.APN;
            Country = other.Country;
        }

        public bool HasSignalPercent { get; set; }
        public ushort SignalPercent { get; set; }
        public bool HasBLER { get; set; }
        public ushort BLER { get; set; }
        public bool HasCellID { get; set; }
        public string CellID { get; set; }
        public bool HasNetworkID { get; set; }
        public string NetworkID { get; set; }
        public bool IsRoaming { get; set; }
        public bool HasCurrentNetworkType { get; set; }
        public NetworkTypeEnum CurrentNetworkType { get; set; }
        public bool HasAvailableNetworks { get; set; }
        public List<NetworkTypeEnum> AvailableNetworks { get; set; }
        public bool HasServiceType { get; set; }
        public NWI_SERVICE_TYPE ServiceType { get; set; }
        public string DevicePower { get; set; }
        public string PowerSource { get; set; }
        public string HostPower { get; set; }
        public bool HasLocationAreaCode { get; set; }
        public int LocationAreaCode { get; set; }
        public bool IsCDMA { get; set; }
        public string APN { get; set; }
        public string Country { get; set; }
    }

    /// Data counters of the current connection
    public class MBConnectionStats
    {
        public MBConnectionStats()
        {
        }

        public MBConnectionStats(MBConnectionStats other)
        {
            DataRate = other.DataRate;
            RxRate = other.RxRate;
            TxRate = other.TxRate;
            RxTotal = other.RxTotal;
            TxTotal = other.TxTotal;
            TimeConnected = other.TimeConnected;
            ConnectionName = other.ConnectionName;
            ConnectionNumber = other.ConnectionNumber;
        }

        public uint DataRate { get; set; }
        public uint RxRate { get; set; }
        public uint TxRate { get; set; }
        public uint RxTotal { get; set; }
        public uint TxTotal { get; set; }
        public uint TimeConnected { get; set; }
        public string ConnectionName { get; set; }
        public string ConnectionNumber { get; set; }
    }

    public class MBSMSCapability
    {
        public bool Receive { get; set; }
        public bool Send { get; set; }
    }

    /// One network entry of the APN database (APN.INI or an APN directory file)
    public struct ApnNetworkEntryStruct
    {
        public string NetworkNumber;
        public string Country;
        public string NetworkName;
        public string APN;
        public string UserName;
        public string Password;
        public ApnUserNameType UserNameType;
        public ApnPasswordType PasswordType;
        public IPAddress IPAddress;
        public IPAddress DNS1;
        public IPAddress DNS2;
        public byte QOS;
        public string Domain;
        public string DialString;
        public string AccountName;
        public EnumMBAuthType AuthenticationType;
        public EnumMBPDPType PDPTypeSetting;
        public bool UseSydeTixCredentials;
    }

    /// Base of the internal events of the adapter state machine
    public abstract class _MBAdapterStateEvent : AbstractAdapterStateEvent
    {
    }

    public class _MBAdapterStartupRequestEvent : _MBAdapterStateEvent { }

    public class _MBAdapterPreScanCheckRequestEvent : _MBAdapterStateEvent { }

    public class _MBAdapterScanRequestEvent : _MBAdapterStateEvent { }

    public class _MBAdapterScanCompletedEvent : _MBAdapterStateEvent { }

    public class _MBAdapterConnectRequestEvent : _MBAdapterStateEvent { }

    public class _MBAdapterDisconnectRequestEvent : _MBAdapterStateEvent { }

    public class _MBAdapterConnectedEvent : _MBAdapterStateEvent { }

    public class _MBAdapterDisconnectingEvent : _MBAdapterStateEvent { }

    public class _MBAdapterDisconnectedEvent : _MBAdapterStateEvent { }
}
