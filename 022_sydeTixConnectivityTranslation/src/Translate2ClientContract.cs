/*
 * Maps engine-side network, account, credential, token and connection-history objects onto the
 * client contract types. Each source type has its own static Convert overload, so the argument
 * type picks the mapping. Most overloads return null for a null source, and the list overloads run
 * the single-item overload through ConvertAll, so a null element becomes a null entry. A network
 * is first built from its unique network ID; ConvertNetwork then copies the common fields, the
 * media-specific fields chosen by MediaType, and the annotations. Connection history is dispatched
 * on its Media value to a typed helper, which fills the shared byte counts and times through a
 * generic helper before adding its own fields.
 */
using System.Collections.Generic;
using sydeTix.ClientDefinitions;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.NetworkStructs;

namespace sydeTix.ConnectivityTranslation
{
    /// <summary>
    /// Class to translate NW classes to UI Classes.
    /// </summary>
    public static class Translate2ClientContract
    {
        /// <summary>
        /// Function to translate connection history class.
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static CConnectionHistory Convert(ConnectionHistory src)
        {
            // The result stays null when src is null or when Media matches none of the four cases,
            // so callers must handle a null return.
            CConnectionHistory dst = null;

            if (src != null)
            {
                // Each case casts src with as. If the runtime type does not match the Media value,
                // the cast gives null, and the typed helper then returns null through the generic
                // helper's null check instead of throwing.
                switch (src.Media)
                {
                    case Constants.EnumMediaType.WiFi:
                        dst = ConvertConnectionHistory(src as WifiConnectionHistory);
                        break;

                    case Constants.EnumMediaType.MobileData:
                        dst = ConvertConnectionHistory(src as MBConnectionHistory);
                        break;

                    case Constants.EnumMediaType.Ethernet:
                        dst = ConvertConnectionHistory(src as EnetConnectionHistory);
                        break;

                    case Constants.EnumMediaType.DSL:
                        dst = ConvertConnectionHistory(src as DSLConnectionHistory);
                        break;
                }
            }
            return dst;
        }

        /// <summary>
        /// Function to convert MC Network to UI Interface network.
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static CNetwork Convert(OpenMobileNetwork src)
        {
            CNetwork dst = null;
            if (src != null)
            {
                // The unique network ID is passed to the constructor, so it is fixed before
                // ConvertNetwork fills the other fields; EventTranslator compares this ID to drop
                // duplicate networks.
                dst = new CNetwork(src.GetUniqueNetworkId());

                // Only reached with a non-null src, which meets the precondition ConvertNetwork
                // asserts.
                ConvertNetwork(src, dst);
            }
            return dst;
        }

        public static List<CNetwork> Convert(List<OpenMobileNetwork> src)
        {
            List<CNetwork> dst = null;
            if (src != null)
            {
                // ConvertAll keeps the order and the count, so a null element in src becomes a
                // null entry in the result rather than being skipped.
                dst = src.ConvertAll(Convert);
            }
            return dst;
        }

        public static CAnnotationItem Convert(AnnotationItem src)
        {
            CAnnotationItem dst = null;
            if (src != null)
            {
                // Field-for-field copy of the four annotation properties. ConvertNetwork uses this
                // overload for each item of a network's annotation list.
                dst = new CAnnotationItem();
                dst.AnnotationId = src.AnnotationId;
                dst.LocaleID = src.LocaleID;
                dst.Type = src.Type;
                dst.Value = src.Value;
            }
            return dst;
        }

        #region Data Enumeration

        /// <summary>
        /// Function to convert Account list.
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static List<CAccountData> Convert(List<AccountData> src)
        {
            List<CAccountData> dst = null;
            if (src != null)
            {
                // Each element goes through Convert(AccountData), so the output list matches the
                // input one to one, including null entries for null elements.
                dst = src.ConvertAll(Convert);
            }

            return dst;
        }

        /// <summary>
        /// Function to convert UserInfo.
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static CUserInfo Convert(UserInfo src)
        {
            CUserInfo dst = null;
            if (src != null)
            {
                dst = new CUserInfo();

                dst.DomainName = src.DomainName;
                dst.Password = src.Password;
                dst.UserName = src.UserName;
                // Key and KeyIndex are written into the KeyInfo that the new dst already holds,
                // not by assigning src.KeyInfo, so src.KeyInfo must be non-null here.
                dst.KeyInfo.Key = src.KeyInfo.Key;
                dst.KeyInfo.KeyIndex = src.KeyInfo.KeyIndex;
                dst.AccountName = src.AccountName;
            }
            return dst;
        }

        /// <summary>
        /// Function to convert authentication setting.
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static CAuthSetting Convert(AuthSetting src)
        {
            CAuthSetting dst = null;

            if (src != null)
            {
                // A flat copy of the edit permissions and the stored credential values; no nested
                // objects are created.
                dst = new CAuthSetting();

                dst.AllowEditDomain = src.AllowEditDomain;
                dst.AllowEditPassword = src.AllowEditPassword;
                dst.AllowEditSavePassword = src.AllowEditSavePassword;
                dst.AllowEditUsername = src.AllowEditUsername;
                dst.Domain = src.Domain;
                dst.Password = src.Password;
                dst.SavePassword = src.SavePassword;
                dst.Username = src.Username;
                dst.CachePassword = src.CachePassword;
            }
            return dst;
        }

        /// <summary>
        /// Function to convert Account data
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static CAccountData Convert(AccountData src)
        {
            CAccountData dst = null;
            if (src != null)
            {
                // The scalar fields are copied first. Each nested block is then created only when
                // its source block is non-null, so a missing block stays null on the client side
                // instead of becoming an empty object.
                dst = new CAccountData();

                dst.Description = src.Description;
                dst.DisplayText = src.DisplayText;
                dst.Name = src.Name;
                dst.Type = src.Type;
                dst.AutoAssignedCredentials = src.AutoAssignedCredentials;

                if (src.Prefix != null)
                {
                    // The Prefix, AuthFormat, Username and SavePassword blocks each copy the same
                    // four properties: AllowModify, DisplayText, Show and Value.
                    dst.Prefix = new CPrefixData();
                    dst.Prefix.AllowModify = src.Prefix.AllowModify;
                    dst.Prefix.DisplayText = src.Prefix.DisplayText;
                    dst.Prefix.Show = src.Prefix.Show;
                    dst.Prefix.Value = src.Prefix.Value;
                }

                if (src.AuthFormat != null)
                {
                    dst.AuthFormat = new CAuthFormatData();
                    dst.AuthFormat.AllowModify = src.AuthFormat.AllowModify;
                    dst.AuthFormat.DisplayText = src.AuthFormat.DisplayText;
                    dst.AuthFormat.Show = src.AuthFormat.Show;
                    dst.AuthFormat.Value = src.AuthFormat.Value;
                }

                if (src.Username != null)
                {
                    dst.Username = new CUsernameData();
                    dst.Username.AllowModify = src.Username.AllowModify;
                    dst.Username.DisplayText = src.Username.DisplayText;
                    dst.Username.Show = src.Username.Show;
                    dst.Username.Value = src.Username.Value;
                }

                if (src.Domain != null)
                {
                    // The domain block also carries its list of selectable values and the
                    // HasDomain flag, besides the four common properties.
                    dst.Domain = new CDomainData();
                    dst.Domain.AllowModify = src.Domain.AllowModify;
                    dst.Domain.DisplayText = src.Domain.DisplayText;
                    dst.Domain.DomainValues = src.Domain.DomainValues;
                    dst.Domain.Show = src.Domain.Show;
                    dst.Domain.Value = src.Domain.Value;
                    dst.Domain.HasDomain = src.Domain.HasDomain;
                }

                if (src.Password != null)
                {
                    // The password block adds EnableSave and Type to the four common properties.
                    dst.Password = new CPasswordData();
                    dst.Password.AllowModify = src.Password.AllowModify;
                    dst.Password.DisplayText = src.Password.DisplayText;
                    dst.Password.Show = src.Password.Show;
                    dst.Password.Value = src.Password.Value;
                    dst.Password.EnableSave = src.Password.EnableSave;
                    dst.Password.Type = src.Password.Type;
                }

                if (src.SavePassword != null)
                {
                    dst.SavePassword = new CSavePasswordData();
                    dst.SavePassword.AllowModify = src.SavePassword.AllowModify;
                    dst.SavePassword.DisplayText = src.SavePassword.DisplayText;
                    dst.SavePassword.Show = src.SavePassword.Show;
                    dst.SavePassword.Value = src.SavePassword.Value;
                }

                if (src.Pin != null)
                {
                    dst.Pin = new CPinData();
                    dst.Pin.AllowModify = src.Pin.AllowModify;
                    dst.Pin.DisplayText = src.Pin.DisplayText;
                    dst.Pin.Show = src.Pin.Show;
                    dst.Pin.Value = src.Pin.Value;
                    dst.Pin.EnableSave = src.Pin.EnableSave;
                }

                if (src.SavePin != null)
                {
                    dst.SavePin = new CSavePinData();
                    dst.SavePin.AllowModify = src.SavePin.AllowModify;
                    dst.SavePin.DisplayText = src.SavePin.DisplayText;
                    dst.SavePin.Show = src.SavePin.Show;
                    dst.SavePin.Value = src.SavePin.Value;
                }

                if (src.TokenPin != null)
                {
                    dst.TokenPin = new CTokenPinData();
                    dst.TokenPin.AllowModify = src.TokenPin.AllowModify;
                    dst.TokenPin.DisplayText = src.TokenPin.DisplayText;
                    dst.TokenPin.Show = src.TokenPin.Show;
                    dst.TokenPin.Value = src.TokenPin.Value;
                    // EnableSave is set to true whenever a token PIN block exists, whatever the
                    // source holds, unlike the Pin and Token blocks, which copy src.EnableSave.
                    dst.TokenPin.EnableSave = true;
                }

                if (src.SaveTokenPin != null)
                {
                    dst.SaveTokenPin = new CSaveTokenPinData();
                    dst.SaveTokenPin.AllowModify = src.SaveTokenPin.AllowModify;
                    dst.SaveTokenPin.DisplayText = src.SaveTokenPin.DisplayText;
                    dst.SaveTokenPin.Show = src.SaveTokenPin.Show;
                    dst.SaveTokenPin.Value = src.SaveTokenPin.Value;
                }

                if (src.Passcode != null)
                {
                    // The Show decision below reads dst.TokenPin, so the TokenPin block must be
                    // converted before this one. Moving it further down would leave dst.TokenPin
                    // null here, and src.Passcode.Show would then always be copied.
                    dst.Passcode = new CPasscodeData();
                    dst.Passcode.AllowModify = src.Passcode.AllowModify;
                    dst.Passcode.DisplayText = src.Passcode.DisplayText;
                    // If Tokenized incsx.dll sends both passcode and tokenpin info. Passcode info would be either default value tokenValue(1234567) or
                    // some value which is erroneous. This would create issues while displaying PIN in UI. Fix is to hide the passcode info if token pin info is available. 
                    if (dst.TokenPin != null && dst.TokenPin.Show)
                        dst.Passcode.Show = false;
                    else
                        dst.Passcode.Show = src.Passcode.Show;
                    dst.Passcode.Value = src.Passcode.Value;
                }

                if (src.Token != null)
                {
                    // Besides the common properties, the token block carries the provider, the
                    // auth type, the length limits and the data type, which the client side can
                    // use to check entered tokens.
                    dst.Token = new CTokenData();
                    dst.Token.AllowModify = src.Token.AllowModify;
                    dst.Token.DisplayText = src.Token.DisplayText;
                    dst.Token.Show = src.Token.Show;
                    dst.Token.Value = src.Token.Value;
                    dst.Token.EnableSave = src.Token.EnableSave;
                    dst.Token.TokenProvider = src.Token.TokenProvider;
                    dst.Token.TokenAuthType = src.Token.TokenAuthType;
                    dst.Token.MaxLength = src.Token.MaxLength;
                    dst.Token.MinLength = src.Token.MinLength;
                    dst.Token.DataType = src.Token.DataType;
                }

                if (src.SaveToken != null)
                {
                    dst.SaveToken = new CSaveTokenData();
                    dst.SaveToken.AllowModify = src.SaveToken.AllowModify;
                    dst.SaveToken.DisplayText = src.SaveToken.DisplayText;
                    dst.SaveToken.Show = src.SaveToken.Show;
                    dst.SaveToken.Value = src.SaveToken.Value;
                }
            }

            return dst;
        }

        /// <summary>
        /// Function to convert PopInfo
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static CPopInfo Convert(PopInfo src)
        {
            // This overload builds the result without a null check, so src must be non-null; a
            // null src throws when the first property is read.
            return new CPopInfo
            {
                PopSuffix = src.PopSuffix,
                PopPrefix = src.PopPrefix,
                ISEELEnabled = src.ISEELEnabled,
                AuthFormat = src.AuthFormat,
                UsidReqd = src.UsidReqd
            };
        }

        /// <summary>
        /// Function to convert authentication info.
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static CAuthenticationInfo Convert(AuthenticationInfo src)
        {
            CAuthenticationInfo dst = null;

            if (src != null)
            {
                // A flat copy of the resolved credentials and of the Contains flags that say which
                // parts the authentication uses.
                dst = new CAuthenticationInfo();

                dst.AuthAccountName = src.AuthAccountName;
                dst.AuthFormat = src.AuthFormat;
                dst.ContainsAuthFormat = src.ContainsAuthFormat;
                dst.ContainsDomain = src.ContainsDomain;
                dst.ContainsPassword = src.ContainsPassword;
                dst.ContainsPin = src.ContainsPin;
                dst.ContainsPrefix = src.ContainsPrefix;
                dst.ContainsToken = src.ContainsToken;
                dst.ContainsUsername = src.ContainsUsername;
                dst.Domain = src.Domain;
                dst.FormattedPassword = src.FormattedPassword;
                dst.FormattedUsername = src.FormattedUsername;
                dst.Password = src.Password;
                dst.Pin = src.Pin;
                dst.Prefix = src.Prefix;
                dst.Token = src.Token;
                dst.Username = src.Username;
            }
            return dst;
        }

        /// <summary>
        /// Function to convert client Preference.
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static CClientPreference Convert(ClientPreference src)
        {
            CClientPreference dst = null;

            if (src != null)
            {
                // Name and value go straight to the constructor; a null src gives null.
                dst = new CClientPreference(src.PreferenceName, src.PreferenceValue);
            }
            return dst;
        }

        /// <summary>
        /// Function to convert soft token info.
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static CSoftTokenInfo Convert(SoftTokenInfo src)
        {
            CSoftTokenInfo dst = null;

            if (src != null)
            {
                // Only the token ID and the token user ID are carried over, through the
                // constructor.
                dst = new CSoftTokenInfo(src.TokenId, src.TokenUserId);
            }
            return dst;
        }

        /// <summary>
        /// Function to convert connection sharing network credentials(for Tethering)
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static CSharedConnectionNetworkProfile Convert(SharedConnectionNetworkProfile src)
        {
            // dst is created before the null check, so a null src yields an empty profile rather
            // than null, and this overload always returns an object.
            CSharedConnectionNetworkProfile dst = new CSharedConnectionNetworkProfile();
            if (src != null)
            {
                dst.SSID = src.SSID;
                dst.SecurityType = src.SecurityType;
                dst.NetworkKey = src.NetworkKey;
            }
            return dst;
        }

        /// <summary>
        /// Function to convert soft token info list.
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public static List<CSoftTokenInfo> Convert(List<SoftTokenInfo> src)
        {
            List<CSoftTokenInfo> dst = null;
            if (src != null)
            {
                // Same one-to-one mapping as the other list overloads, with a null entry for each
                // null element.
                dst = src.ConvertAll(Convert);
            }
            return dst;
        }

        #endregion Data Enumeration

        #region Local Api Function

        /// <summary>
        /// Function to convert OpenMobileNetwork to CNetwork.
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        private static void ConvertNetwork(OpenMobileNetwork src, CNetwork dst)
        {
            // Convert(OpenMobileNetwork) only calls this after its own null check; dst must also
            // be non-null because it is written to directly.
            Logic.Assert(src != null);

            dst.Account = src.DirAccount;
            dst.Allowed2Connect = src.Allowed2Connect;
            dst.Allowed2Disconnect = src.Allowed2Disconnect;
            dst.Allowed2SwitchConnection = src.Allowed2SwitchConnection;
            dst.Allowed2ConnectWithoutLogin = src.AllowConnectWithoutLogin;
            dst.EnableNetwork = src.EnableNetwork;
            dst.IsHidden = src.IsHidden;
            // src.Network and src.ConnectionQualityParams are dereferenced directly, so both must
            // be non-null for any media type.
            dst.ConnectionState = src.Network.ConnectionState;
            // AuthMethod starts empty and is replaced only for WiFi networks with a non-empty
            // DirAuthMethod, so other media, and WiFi without one, report an empty string.
            dst.AuthMethod = string.Empty;
            dst.ConnectionQuality = src.ConnectionQualityParams.Grade;
            dst.UploadDataRate = src.ConnectionQualityParams.UploadDataRate;
            dst.DownloadDataRate = src.ConnectionQualityParams.DownloadDataRate;
            dst.Latency = src.ConnectionQualityParams.Latency;
            dst.ShareConnectionState = src.ShareConnectionState;
            dst.EnableConnectionSharing = src.EnableConnectionSharing;
            dst.EnableConnectionSharingOnCND = src.EnableConnectionSharingOnCND;

            // This switch relies on MediaType matching the runtime type of src.Network, because
            // each as cast below is dereferenced at once. Media types without a case here, such as
            // DSL, get only the common fields.
            switch (src.MediaType)
            {
                case Constants.EnumMediaType.WiFi:
                    var wifiNetwork = src.Network as WiFiNetwork;

                    dst.Is8021x = wifiNetwork.Is8021x;
                    // IsNonBroadcast is a method on the WiFi network, not a stored flag, so it is
                    // evaluated at conversion time.
                    dst.IsNonBroadcast = wifiNetwork.IsNonBroadcast();
                    dst.SecurityType = wifiNetwork.SecurityType;
                    dst.NetworkMode = wifiNetwork.NetworkMode;

                    if (!string.IsNullOrEmpty(src.DirAuthMethod))
                    {
                        dst.AuthMethod = src.DirAuthMethod;
                    }

                    break;

                case Constants.EnumMediaType.Ethernet:
                    var enetNetwork = src.Network as EthernetNetwork;

                    dst.Is8021x = enetNetwork.Is8021x;
                    dst.IsRestrictedNetwork = enetNetwork.IsRestrictedNetwork;
                    break;

                case Constants.EnumMediaType.MobileData:
                    var mbNetwork = src.Network as MBNetwork;

                    // Mobile data networks carry their number, their bearer and roaming details,
                    // and several signal measurements that are copied one to one.
                    dst.NetworkNumber = mbNetwork.NetworkNumber;
                    dst.BearerType = mbNetwork.BearerType;
                    dst.FriendlyNetworkType = mbNetwork.FriendlyNetworkType;
                    dst.RoamingStatus = mbNetwork.RoamingStatus;
                    dst.RSCP = mbNetwork.RSCP;
                    dst.RSSI = mbNetwork.RSSI;
                    dst.EcIO = mbNetwork.EcIO;
                    dst.RSRP = mbNetwork.RSRP;
                    dst.RSRQ = mbNetwork.RSRQ;
                    break;
            }

            // These common fields are copied after the switch for every media type, so
            // media-specific values set above are never overwritten by them.
            dst.NetworkIcon = src.DirIcon;
            dst.NetworkProvider = src.NetworkProvider;
            dst.VenueDescription = src.VenueDescription;
            dst.VenueId = src.VenueId;
            dst.VenueType = src.VenueType;
            dst.SignalStrength = src.SignalStrength;
            dst.SignalStrengthBars = src.SignalStrengthBars;
            dst.OCN = src.OCN;
            dst.AllowAutoConnect = src.AllowAutoConnect;
            dst.DisplayName = src.DisplayName;
            dst.HomeNetwork = src.HomeNetwork;
            dst.AllowVPNAutoConnect = src.AllowVPNAutoConnect;
            dst.PhoneOrMifiNetwork = src.PhoneOrMifiNetwork;

            // When the source annotation list is null, dst.AnnotationItemList is left as the
            // CNetwork constructor set it; otherwise each item is converted through
            // Convert(AnnotationItem).
            if (src.AnnotationItemList != null)
            {
                dst.AnnotationItemList = src.AnnotationItemList.ConvertAll(Convert);
            }
        }

        /// <summary>
        /// Function to convert WifiConnectionHistory
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static CWifiConnectionHistory ConvertConnectionHistory(WifiConnectionHistory src)
        {
            // The generic helper fills the shared fields and returns null for a null src, which
            // also covers a failed as cast in the dispatcher; the null check keeps src from being
            // dereferenced in that case.
            CWifiConnectionHistory dst = ConvertConnectionHistory<CWifiConnectionHistory>(src);
            if (dst != null)
            {
                dst.AccessPointMAC = src.AccessPointMAC;
                dst.SSID = src.SSID;
            }
            return dst;
        }

        /// <summary>
        /// Function to convert MBConnectionHistory
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static CMBConnectionHistory ConvertConnectionHistory(MBConnectionHistory src)
        {
            // Same pattern as the WiFi helper, adding the APN and the network name when the shared
            // part was created.
            CMBConnectionHistory dst = ConvertConnectionHistory<CMBConnectionHistory>(src);
            if (dst != null)
            {
                dst.APN = src.APN;
                dst.NetworkName = src.NetworkName;
            }
            return dst;
        }

        /// <summary>
        /// Function to convert EnetConnectionHistory
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static CEnetConnectionHistory ConvertConnectionHistory(EnetConnectionHistory src)
        {
            // Same pattern, adding the domain and the network name for Ethernet history.
            CEnetConnectionHistory dst = ConvertConnectionHistory<CEnetConnectionHistory>(src);

            if (dst != null)
            {
                dst.Domain = src.Domain;
                dst.NetworkName = src.NetworkName;
            }
            return dst;
        }

        /// <summary>
        /// Function to convert DSLConnectionHistory
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static CDSLConnectionHistory ConvertConnectionHistory(DSLConnectionHistory src)
        {
            // Same pattern, with the service name as the only DSL-specific field.
            CDSLConnectionHistory dst = ConvertConnectionHistory<CDSLConnectionHistory>(src);

            if (dst != null)
            {
                dst.ServiceName = src.ServiceName;
            }
            return dst;
        }

        /// <summary>
        /// Function to convert ConnectionHistory
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        private static T ConvertConnectionHistory<T>(ConnectionHistory src) where T : CConnectionHistory, new()
        {
            // For the class types passed in by the four helpers, default(T) is null. The new()
            // constraint lets this helper create the concrete client type the caller asks for.
            T dst = default(T);

            if (src != null)
            {
                dst = new T();

                dst.BytesRecvd = src.BytesRecvd;
                dst.BytesSent = src.BytesSent;
                dst.EndTime = src.EndTime;
                dst.StartTime = src.StartTime;
                // The total is copied as given, not recomputed from BytesRecvd and BytesSent; a
                // source holding 100 received, 50 sent and a total of 150 gives the client those
                // three values unchanged.
                dst.TotalBytesSentRecvd = src.TotalBytesSentRecvd;
            }
            return dst;
        }
        #endregion Local Api Function
    }
}
