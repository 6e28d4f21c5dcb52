using System;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    /// <summary>
    /// An available network as the main window lists it: the engine's network (CNetwork) with
    /// its state, signal and permissions. One instance stands for a network id and is updated in
    /// place, so the bindings on it stay.
    /// </summary>
    public class Network : BaseModel
    {
        private SimpleFields _fields;

        public Network(UniqueNetworkId uniqueNetworkId)
        {
            UniqueNetworkId = uniqueNetworkId;
        }

        public UniqueNetworkId UniqueNetworkId { get; private set; }

        public string NetworkName
        {
            get { return UniqueNetworkId == null ? null : UniqueNetworkId.NetworkName; }
        }

        public EnumMediaType MediaType
        {
            get { return UniqueNetworkId == null ? EnumMediaType.Undefined : UniqueNetworkId.MediaType; }
        }

        public string Account
        {
            get { return _fields.Account; }
            set { SetValue(ref _fields.Account, value, "Account"); }
        }

        public bool AllowAutoConnect
        {
            get { return _fields.AllowAutoConnect; }
            set { SetValue(ref _fields.AllowAutoConnect, value, "AllowAutoConnect"); }
        }

        public bool Allowed2Connect
        {
            get { return _fields.Allowed2Connect; }
            set { SetValue(ref _fields.Allowed2Connect, value, "Allowed2Connect"); }
        }

        public bool Allowed2ConnectWithoutLogin
        {
            get { return _fields.Allowed2ConnectWithoutLogin; }
            set { SetValue(ref _fields.Allowed2ConnectWithoutLogin, value, "Allowed2ConnectWithoutLogin"); }
        }

        public bool Allowed2Disconnect
        {
            get { return _fields.Allowed2Disconnect; }
            set { SetValue(ref _fields.Allowed2Disconnect, value, "Allowed2Disconnect"); }
        }

        public bool Allowed2SwitchConnection
        {
            get { return _fields.Allowed2SwitchConnection; }
            set { SetValue(ref _fields.Allowed2SwitchConnection, value, "Allowed2SwitchConnection"); }
        }

        public string AuthMethod
        {
            get { return _fields.AuthMethod; }
            set { SetValue(ref _fields.AuthMethod, value, "AuthMethod"); }
        }

        public string BearerType
        {
            get { return _fields.BearerType; }
            set { SetValue(ref _fields.BearerType, value, "BearerType"); }
        }

        public EnumConnectionQuality ConnectionQuality
        {
            get { return _fields.ConnectionQuality; }
            set { SetValue(ref _fields.ConnectionQuality, value, "ConnectionQuality"); }
        }

        public ConnectionState ConnectionState
        {
            get { return _fields.ConnectionState; }
            set { SetValue(ref _fields.ConnectionState, value, "ConnectionState"); }
        }

        public string DisplayName
        {
            get { return _fields.DisplayName; }
            set { SetValue(ref _fields.DisplayName, value, "DisplayName"); }
        }

        public bool IsHidden
        {
            get { return _fields.IsHidden; }
            set { SetValue(ref _fields.IsHidden, value, "IsHidden"); }
        }

        public long? DownloadDataRate
        {
            get { return _fields.DownloadDataRate; }
            set { SetValue(ref _fields.DownloadDataRate, value, "DownloadDataRate"); }
        }

        public int EcIO
        {
            get { return _fields.EcIO; }
            set { SetValue(ref _fields.EcIO, value, "EcIO"); }
        }

        public bool EnableNetwork
        {
            get { return _fields.EnableNetwork; }
            set { SetValue(ref _fields.EnableNetwork, value, "EnableNetwork"); }
        }

        public string FriendlyNetworkType
        {
            get { return _fields.FriendlyNetworkType; }
            set { SetValue(ref _fields.FriendlyNetworkType, value, "FriendlyNetworkType"); }
        }

        public bool Is8021x
        {
            get { return _fields.Is8021x; }
            set { SetValue(ref _fields.Is8021x, value, "Is8021x"); }
        }

        public bool IsRestrictedNetwork
        {
            get { return _fields.IsRestrictedNetwork; }
            set { SetValue(ref _fields.IsRestrictedNetwork, value, "IsRestrictedNetwork"); }
        }

        public EnumNetworkMode NetworkMode
        {
            get { return _fields.NetworkMode; }
            set { SetValue(ref _fields.NetworkMode, value, "NetworkMode"); }
        }

        public string NetworkNumber
        {
            get { return _fields.NetworkNumber; }
            set { SetValue(ref _fields.NetworkNumber, value, "NetworkNumber"); }
        }

        public EnumProviderType NetworkProvider
        {
            get { return _fields.NetworkProvider; }
            set { SetValue(ref _fields.NetworkProvider, value, "NetworkProvider"); }
        }

        public int OCN
        {
            get { return _fields.OCN; }
            set { SetValue(ref _fields.OCN, value, "OCN"); }
        }

        public EnumMBNetworkRoamingType RoamingStatus
        {
            get { return _fields.RoamingStatus; }
            set { SetValue(ref _fields.RoamingStatus, value, "RoamingStatus"); }
        }

        public int RSCP
        {
            get { return _fields.RSCP; }
            set { SetValue(ref _fields.RSCP, value, "RSCP"); }
        }

        public int RSSI
        {
            get { return _fields.RSSI; }
            set { SetValue(ref _fields.RSSI, value, "RSSI"); }
        }

        public int RSRP
        {
            get { return _fields.RSRP; }
            set { SetValue(ref _fields.RSRP, value, "RSRP"); }
        }

        public int RSRQ
        {
            get { return _fields.RSRQ; }
            set { SetValue(ref _fields.RSRQ, value, "RSRQ"); }
        }

        public long SecurityType
        {
            get { return _fields.SecurityType; }
            set { SetValue(ref _fields.SecurityType, value, "SecurityType"); }
        }

        public EnumConnectionSharingState ShareConnectionState
        {
            get { return _fields.ShareConnectionState; }
            set { SetValue(ref _fields.ShareConnectionState, value, "ShareConnectionState"); }
        }

        public int SignalStrength
        {
            get { return _fields.SignalStrength; }
            set { SetValue(ref _fields.SignalStrength, value, "SignalStrength"); }
        }

        public int SignalStrengthBars
        {
            get { return _fields.SignalStrengthBars; }
            set { SetValue(ref _fields.SignalStrengthBars, value, "SignalStrengthBars"); }
        }

        public long? UploadDataRate
        {
            get { return _fields.UploadDataRate; }
            set { SetValue(ref _fields.UploadDataRate, value, "UploadDataRate"); }
        }

        public string UserMessage
        {
            get { return _fields.UserMessage; }
            set { SetValue(ref _fields.UserMessage, value, "UserMessage"); }
        }

        public string VenueDescription
        {
            get { return _fields.VenueDescription; }
            set { SetValue(ref _fields.VenueDescription, value, "VenueDescription"); }
        }

        public string VenueId
        {
            get { return _fields.VenueId; }
            set { SetValue(ref _fields.VenueId, value, "VenueId"); }
        }

        public string VenueType
        {
            get { return _fields.VenueType; }
            set { SetValue(ref _fields.VenueType, value, "VenueType"); }
        }

        public string CustomLogoPath
        {
            get { return _fields.CustomLogoPath; }
            set { SetValue(ref _fields.CustomLogoPath, value, "CustomLogoPath"); }
        }

        public string CustomAnnotation
        {
            get { return _fields.CustomAnnotation; }
            set { SetValue(ref _fields.CustomAnnotation, value, "CustomAnnotation"); }
        }

        public bool IsHot
        {
            get { return _fields.IsHot; }
            set { SetValue(ref _fields.IsHot, value, "IsHot"); }
        }

        /// <summary>
        /// True when the last update changed the connection state; prompts and messages that
        /// belong to a state are shown only then.
        /// </summary>
        public bool HasConnectionStateUpdated { get; private set; }

        public bool IsConnected
        {
            get { return ConnectionState == ConnectionState.Connected; }
        }

        public bool IsDisconnected
        {
            get { return ConnectionState == ConnectionState.Disconnected; }
        }

        /// <summary>
        /// A network of this product's own directory.
        /// </summary>
        public bool IsiPassNetwork
        {
            get { return NetworkProvider == EnumProviderType.SYDETIX; }
        }

        /// <summary>
        /// A secured network (security types above 1 are secured).
        /// </summary>
        public bool IsSecuredPop
        {
            get { return SecurityType > 1; }
        }

        public bool HasAuthMethod
        {
            get { return !string.IsNullOrEmpty(AuthMethod); }
        }

        /// <summary>
        /// Takes the values of a newer copy of the same network; IsHot is the window's own and
        /// stays.
        /// </summary>
        public void UpdateFrom(Network other)
        {
            bool isHot = _fields.IsHot;
            HasConnectionStateUpdated = _fields.ConnectionState != other._fields.ConnectionState;
            _fields = other._fields;
            _fields.IsHot = isHot;
            OnAllPropertiesChanged();
        }

        public override object Clone()
        {
            var clone = new Network(UniqueNetworkId);
            clone._fields = _fields;
            return clone;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1}, {2})", NetworkName, MediaType, ConnectionState);
        }

        private struct SimpleFields
        {
            public string Account;
            public bool AllowAutoConnect;
            public bool Allowed2Connect;
            public bool Allowed2ConnectWithoutLogin;
            public bool Allowed2Disconnect;
            public bool Allowed2SwitchConnection;
            public string AuthMethod;
            public string BearerType;
            public EnumConnectionQuality ConnectionQuality;
            public ConnectionState ConnectionState;
            public string DisplayName;
            public bool IsHidden;
            public long? DownloadDataRate;
            public int EcIO;
            public bool EnableNetwork;
            public string FriendlyNetworkType;
            public bool Is8021x;
            public bool IsRestrictedNetwork;
            public EnumNetworkMode NetworkMode;
            public string NetworkNumber;
            public EnumProviderType NetworkProvider;
            public int OCN;
            public EnumMBNetworkRoamingType RoamingStatus;
            public int RSCP;
            public int RSSI;
            public int RSRP;
            public int RSRQ;
            public long SecurityType;
            public EnumConnectionSharingState ShareConnectionState;
            public int SignalStrength;
            public int SignalStrengthBars;
            public long? UploadDataRate;
            public string UserMessage;
            public string VenueDescription;
            public string VenueId;
            public string VenueType;
            public string CustomLogoPath;
            public string CustomAnnotation;
            public bool IsHot;
        }
    }
}
