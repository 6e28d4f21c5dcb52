/*
 * Holds the profile and credential model for networks: campus tunnel identities, PAC provisioning
 * settings, the campus authentication protocol, Wi-Fi network profiles, account attribute
 * descriptors, APN and authentication data, and client settings. Constructors pre-build nested
 * objects, so a chain such as CampusAuthProtocol to PACConfig to ProvisionModes to AutoMode is
 * usable right away. The AttributeBase family lets each account field declare visibility,
 * editability, display text and value, with subclasses pinning or defaulting some of these.
 * ApnInfo, AuthenticationInfo and AnnotationItem offer copy helpers that duplicate member values
 * without deep copying referenced objects.
 */
using System;
using System.Collections.Generic;
using sydeTix.Constants;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Schema;
using sydeTix.BasicStructs;
using sydeTix.EventDispatchAndSink;
using sydeTix.NetworkStructs;
namespace sydeTix.EngineDefinitions
{
    [Serializable]
    public class CampusTunnelIdentity
    {
        public string IdentityType { get; set; }

        public string IdentityFormat { get; set; }

        public string IdentityFormatValue { get; set; }
        public string UnsupportedChars { get; set; }

        public string UnsupportedIndependentChars { get; set; }
        public string CredentialSource { get; set; }
        public string AuthMode { get; set; }
    }

    [Serializable]
    public class PACConfig
    {
        /// <summary>
        /// Building ProvisionModes here, which in turn builds both modes, means a new PACConfig has
        /// a full, non-null provisioning graph until a setter replaces part of it.
        /// </summary>
        public PACConfig()
        {
            this.ProvisionModes = new ProvisionModes();
        }

        public ProvisionModes ProvisionModes { get; set; }
    }

    [Serializable]
    public class ProvisionModes
    {
        public ProvisionModes()
        {
            this.AutoMode = new PACAutoMode();
            this.ManualMode = new PACManualMode();
        }
        public PACAutoMode AutoMode { get; set; }

        public PACManualMode ManualMode { get; set; }
    }

    [Serializable]
    public class PACAutoMode
    {
        public PACAutoMode()
        {
            this.Types = new List<String>();
        }
        public List<String> Types { get; set; }

        /// <summary>
        /// Returns a fixed label, so every PACAutoMode prints as Auto whatever its Types hold;
        /// PACManualMode likewise prints Manual.
        /// </summary>
        public override string ToString()
        {
            return "Auto";
        }
    }

    [Serializable]
    public class PACManualMode
    {
        public override string ToString()
        {
            return "Manual";
        }
    }

    [Serializable]
    public class CampusAuthProtocol
    {
        /// <summary>
        /// Backing store for AuthFields, kept as an int. XmlSerializer skips this private field and
        /// AuthFields is marked XmlIgnore, so the flags do not pass through XML serialization,
        /// while binary serialization of this Serializable class keeps the field.
        /// </summary>
        int _authFields;
        public CampusAuthProtocol()
        {
            InnerTunnelIdentities = new List<CampusTunnelIdentity>();
            OuterTunnelIdentities = new List<CampusTunnelIdentity>();
            AuthenticationModes = new List<string>();
            CredentialSourceList = new List<string>();
            this.PACConfig = new PACConfig();
            CertPhysicalLocations = new List<string>();
        }
        public string Name { get; set; }
        [XmlIgnore]
        public EnumCampusAuthProtocolFields AuthFields
        {
            // The cast accepts any int, so a value not defined in EnumCampusAuthProtocolFields
            // comes back as that number rather than raising an error.
            get
            {
                return (EnumCampusAuthProtocolFields)_authFields;
            }
            set
            {
                _authFields = (int)value;
            }
        }
        public List<CampusTunnelIdentity> OuterTunnelIdentities { get; set; }
        public List<CampusTunnelIdentity> InnerTunnelIdentities { get; set; }
        public List<string> AuthenticationModes { get; set; }

        public List<string> CredentialSourceList { get; set; }

        public bool TrustCAinUserStore { get; set; }

        public PACConfig PACConfig { get; set; }

        public List<string> CertPhysicalLocations { get; set; }

        /// <summary>
        /// Returns Name directly, which is null on a new instance since the constructor does not
        /// set it.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }

    [Serializable]
    public class NetworkProfile
    {
        /// <summary>
        /// KeyIndex starts at 1 rather than 0; the string fields start null and the Boolean flags
        /// false.
        /// </summary>
        public NetworkProfile()
        {
            KeyIndex = 1;
        }
        public String ProfileName { get; set; }
        public String SSID { get; set; }
        public String SecurityType { get; set; }
        public String EncryptionType { get; set; }
        public String NetworkKey { get; set; }
        public Int32 KeyIndex { get; set; }
        public Boolean AutoConnect { get; set; }
        public Boolean NonBroadcast { get; set; }
        public Boolean AdhocNetwork { get; set; }

    }
    
    public class CampusNetworkProfile : NetworkProfile
    {
        /// <summary>
        /// Starts true, so profiles are deletable unless a caller clears it, unlike the other flags
        /// here, which start false.
        /// </summary>
        private bool _isDeletableProfile = true;

        public String ConnectionMethod { get; set; }
        public bool IsExternalProfile { get; set; }
        
        public bool IsConvertibleProfile { get; set; }

        public bool IsDeletableProfile
        {
            get
            {
                return _isDeletableProfile;
            }
            set
            {
                _isDeletableProfile = value;
            }
        }

        public string Prefix { get; set; }
        public string Suffix { get; set; }
    }

    /// <summary>
    /// Show, AllowModify and DisplayText are virtual so a subclass can pin them; Value is not
    /// virtual and keeps ordinary storage in every subclass.
    /// </summary>
    public class AttributeBase
    {
        public virtual bool Show { get; set; }
        public virtual bool AllowModify { get; set; }
        public virtual string DisplayText { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Each attribute member is null on a new instance; callers set only those the account uses and
    /// must check the rest.
    /// </summary>
    public class AccountData
    {
        public String Name { get; set; }
        public String Description { get; set; }
        public String DisplayText { get; set; }
        public string Type { get; set; }
        public bool AutoAssignedCredentials { get; set; }
        public UsernameData Username { get; set; }
        public DomainData Domain { get; set; }
        public PrefixData Prefix { get; set; }
        public AuthFormatData AuthFormat { get; set; }
        public PasswordData Password { get; set; }
        public SavePasswordData SavePassword { get; set; }
        public PinData Pin { get; set; }
        public SavePinData SavePin { get; set; }
        public TokenData Token { get; set; }
        public SaveTokenData SaveToken { get; set; }
        public TokenPinData TokenPin { get; set; }
        public SaveTokenPinData SaveTokenPin { get; set; }
        public Passcode Passcode { get; set; }
    }

    public class DomainData : AttributeBase
    {
        /// <summary>
        /// Null until assigned; HasDomain is set independently and is not derived from this list.
        /// </summary>
        public List<string> DomainValues { get; set; }
        public bool HasDomain { get; set; }
    }

    public class PrefixData : AttributeBase
    {
    }

    public class AuthFormatData : AttributeBase
    {
        /// <summary>
        /// Value starts as an empty string, not null.
        /// </summary>
        public AuthFormatData()
        {
            this.Value = string.Empty;
        }
        /// <summary>
        /// This and the next two overrides return fixed values and discard assignments, so setting
        /// Show to true and reading it back still gives false; Show and AllowModify always read
        /// false and DisplayText always reads empty.
        /// </summary>
        public override bool Show
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public override bool AllowModify
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public override string DisplayText
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }
    }

    public class UsernameData : AttributeBase
    {
    }

    public class PasswordData : AttributeBase
    {
        public string Type { get; set; }
        public bool EnableSave { get; set; }
    }

    public class SavePasswordData : AttributeBase
    {
        /// <summary>
        /// Value defaults to the string no; SavePinData, SaveTokenData and SaveTokenPinData use the
        /// same default, so each save choice is held as a string rather than a bool.
        /// </summary>
        public SavePasswordData()
        {
            Value = "no";
        }
    }

    public class PinData : AttributeBase
    {
        public bool EnableSave { get; set; }
    }

    public class SavePinData : AttributeBase
    {
        public SavePinData()
        {
            Value = "no";
        }
    }

    public class TokenData : AttributeBase
    {
        public bool EnableSave { get; set; }
        public string TokenAuthType { get; set; }
        public string TokenProvider { get; set; }
        /// <summary>
        /// Both lengths default to 0 and are set independently of each other.
        /// </summary>
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
        public string DataType { get; set; }
    }

    public class SaveTokenData : AttributeBase
    {
        public SaveTokenData()
        {
            Value = "no";
        }
    }

    public class TokenPinData : AttributeBase
    {
        public bool EnableSave { get; set; }
        public int MinLength { get; set; }
        public int MaxLength { get; set; }
        public string DataType { get; set; }
    }

    public class SaveTokenPinData : AttributeBase
    {
        public SaveTokenPinData()
        {
            Value = "no";
        }
    }
    public class Passcode : AttributeBase
    {
    }

    [Serializable]
    public class AnnotationItem : ICloneable
    {
        public EnumAnnotationType Type { get; set; }
        public String Value { get; set; }
        public String AnnotationId { get; set; }
        public String LocaleID { get; set; }

        /// <summary>
        /// Returns Value, which is null until assigned.
        /// </summary>
        public override string ToString()
        {
            return this.Value;
        }

        /// <summary>
        /// MemberwiseClone gives a shallow copy; since every member is a string or enum value, the
        /// copy's fields can be reassigned without affecting the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public class ApnInfo
    {
        public Boolean IsCDMA { get; set; }
        public System.Net.IPAddress IpAddress { get; set; }
        public System.Net.IPAddress[] DNSAddress { get; set; }
        public String NetworkType { get; set; }
        public Byte QOSLevel { get; set; }
        public String AccessPointName { get; set; }
        public String DialNumber { get; set; }
        public String Domain { get; set; }
        public String Fallback { get; set; }
        public String Password { get; set; }
        public String UserName { get; set; }
        public String DeviceName { get; set; }
        public String IMEI { get; set; }
        public String NetworkNumber { get; set; }
        public String NetworkName { get; set; }
        public String IMSI { get; set; }
        public String HNI { get; set; }
        public Boolean AllowEditAPN { get; set; }
        public EnumMBAuthType AuthenticationType { get; set; }
        public EnumMBPDPType PDPTypeSetting { get; set; }
        public Boolean UseSydeTixCredentials { get; set; }
        public String DirectoryAccountName { get; set; }

        /// <summary>
        /// Copies all 22 properties one by one, but references are shared: the IpAddress objects
        /// and the DNSAddress array are the same instances in both objects, so changing an array
        /// element shows in both. Info must not be null, and a property added to ApnInfo is not
        /// copied unless added here too.
        /// </summary>
        public void CopyFrom(ApnInfo Info)
        {
            IsCDMA=Info.IsCDMA;
            IpAddress=Info.IpAddress;
            DNSAddress=Info.DNSAddress;
            NetworkType=Info.NetworkType;
            QOSLevel=Info.QOSLevel;
            AccessPointName=Info.AccessPointName;
            DialNumber=Info.DialNumber;
            Domain=Info.Domain;
            Fallback=Info.Fallback;
            Password=Info.Password;
            UserName=Info.UserName;
            DeviceName=Info.DeviceName;
            IMEI=Info.IMEI;
            NetworkNumber=Info.NetworkNumber;
            NetworkName=Info.NetworkName;
            IMSI=Info.IMSI;
            HNI=Info.HNI;
            AllowEditAPN=Info.AllowEditAPN;
            AuthenticationType=Info.AuthenticationType;
            PDPTypeSetting=Info.PDPTypeSetting;
            UseSydeTixCredentials=Info.UseSydeTixCredentials;
            DirectoryAccountName=Info.DirectoryAccountName;
        }
    }

    public class AuthenticationInfo : ICloneable
    {
        public String AuthAccountName { get; set; }
        /// <summary>
        /// Each Contains flag is stored apart from its value, so a flag can be true while the
        /// matching string is null.
        /// </summary>
        public Boolean ContainsPrefix { get; set; }
        public String Prefix { get; set; }
        public Boolean ContainsUsername { get; set; }
        public String Username { get; set; }
        public Boolean ContainsDomain { get; set; }
        public String Domain { get; set; }
        public Boolean ContainsPassword { get; set; }
        public String Password { get; set; }
        public Boolean ContainsPin { get; set; }
        public String Pin { get; set; }
        public Boolean ContainsToken { get; set; }
        public String Token { get; set; }
        public Boolean ContainsAuthFormat { get; set; }
        public String AuthFormat { get; set; }
        public String FormattedUsername { get; set; }
        public String FormattedPassword { get; set; }
        public Boolean AutoAssignedCredentials { get; set; }

        /// <summary>
        /// The explicit ICloneable.Clone forwards to the typed Clone, so both return the same
        /// shallow copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// MemberwiseClone copies every string and bool; strings are immutable, so reassigning a
        /// field on the copy, such as Password, leaves the original untouched.
        /// </summary>
        public AuthenticationInfo Clone()
        {
            return (AuthenticationInfo)this.MemberwiseClone();
        }
    }

    public class AuthSetting
    {
        public string Username { get; set; }
        public bool AllowEditUsername { get; set; }
        public string Password { get; set; }
        public bool AllowEditPassword { get; set; }
        public string Domain { get; set; }
        public bool AllowEditDomain { get; set; }
        public bool SavePassword { get; set; }
        public bool AllowEditSavePassword { get; set; }
        public bool CachePassword { get; set; }
    }

    public class AutoConnectSettings
    {
        public bool AutoConnectToWiFiNetworksEnabled { get; set; }
        public bool ConnectToPersonalNetworks { get; set; }
        public bool ConnectToProvisionedNetworks { get; set; }
        public bool ConnectToCampusNetworks { get; set; }
        public bool AutoConnectToMBNetworksEnabled { get; set; }
        public bool AllowEditWiFiSetting { get; set; }
        public bool AllowEditMBSetting { get; set; }
        public bool IsWiFiPreferredOverMB { get; set; }
        public bool ConnectToRoamingMBNetworks { get; set; }
    }

    [Serializable]
    public class ClientPreference
    {
        public string PreferenceName { get; set; }
        public object PreferenceValue { get; set; }

        /// <summary>
        /// There is no parameterless constructor, so a name and a value must be given at creation;
        /// the value is typed object and may hold any type.
        /// </summary>
        public ClientPreference(string preferenceName, object preferenceVal)
        {
            this.PreferenceName = preferenceName;
            this.PreferenceValue = preferenceVal;
        }

    }

    public class ClientUpdateEventArg : AbstractTransactionEvent, IBaseEventArg
    {
        public EnumUpdateNotificationCode UpdateNotificationCode { get; set; }
        public string NotificationMessage { get; set; }
        public EnumUpdateProgressState UpdateProgressState { get; set; }
        public bool PartialUpdate { get; set; }
        public override string Name
        {
            get
            {
                // Returns the runtime type name, so a subclass reports its own name.
                return base.GetType().Name;
            }
        }
    }
}
