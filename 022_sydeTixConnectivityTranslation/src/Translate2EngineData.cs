/*
 * Turns client-layer objects (the C-prefixed types) into their engine-layer counterparts through a
 * set of static Convert overloads, each building a new engine object and copying fields across one
 * by one. Most overloads return null for null input, so callers can pass optional data straight
 * through. The network overload hands off to the private Convert2OpenMobile, which picks a
 * media-specific network object from MediaType, wraps it in an OpenMobileNetwork, copies the
 * shared flags and quality figures, and reuses the annotation overload for each list entry. The
 * class holds no state, so the overloads can be called in any order. The SQM dial overload has no
 * null guard, and the user-info overload needs a non-null KeyInfo on its source.
 */
namespace sydeTix.ConnectivityTranslation
{
    using sydeTix.ClientDefinitions;
    using sydeTix.EngineDefinitions;
    using sydeTix.SQM.SQMRecorder;
    using sydeTix.TranslationBase;
    using System;
    using System.Collections.Generic;


    /// <summary>
    /// The translator class for some entities.
    /// </summary>
    public static class Translate2EngineData
    {
        /// <summary>
        /// Converts the specified open mobile network.
        /// </summary>
        /// <param name="src">The SRC.</param>
        /// <returns>Open Mobile Network</returns>
        public static OpenMobileNetwork Convert(CNetwork src)
        {

            // Starting from null gives the null-in, null-out contract: a null src skips the branch
            // and null is returned unchanged.
            OpenMobileNetwork dst = null;
            if(src != null)
            {
                // A non-null src can still produce null here, because Convert2OpenMobile returns
                // null for any MediaType outside its five handled cases. Callers must check the
                // result even when they passed a real network.
                dst = Convert2OpenMobile(src);
            }
            return dst;
        }


        #region public method
        /// <summary>
        /// Converts the specified annotation item.
        /// </summary>
        /// <param name="src">The SRC.</param>
        /// <returns>Annotation Item</returns>
        public static AnnotationItem Convert(CAnnotationItem src)
        {
            // Same null-in, null-out pattern as the network overload. Convert2OpenMobile relies on
            // it when it rebuilds an annotation list, so a null list entry becomes a null entry
            // rather than an exception.
            AnnotationItem dst = null;
            if(src != null)
            {
                // A plain four-field copy: AnnotationId, LocaleID, Type and Value are taken as-is,
                // with no locale or type mapping between the layers.
                dst = new AnnotationItem
                          {
                              AnnotationId = src.AnnotationId,
                              LocaleID = src.LocaleID,
                              Type = src.Type,
                              Value = src.Value
                          };
            }
            return dst;
        }

        /// <summary>
        /// Converts the specified cookie info.
        /// </summary>
        /// <param name="src">The SRC.</param>
        /// <returns>Cookie Info</returns>
        public static CookieInfo Convert(CCookieInfo src)
        {
            // A null cookie source yields null, so the engine side receives no CookieInfo at all
            // rather than an empty one.
            CookieInfo dst = null;
            if(src != null)
            {
                // Copies the client process id, the cookie value and the per-user app-data path
                // unchanged. No field is validated or derived here.
                dst = new CookieInfo
                          {
                              ClientProcessID = src.ClientProcessID,
                              Cookie = src.Cookie,
                              CurrentUserAppDataPath = src.CurrentUserAppDataPath
                          };
            }
            return dst;
        }


        /// <summary>
        /// Converts the specified user info.
        /// </summary>
        /// <param name="src">The SRC.</param>
        /// <returns>User Info</returns>
        public static UserInfo Convert(CUserInfo src)
        {
            // A null src returns null before any field is read, so the KeyInfo access below is
            // never reached for a missing user.
            UserInfo dst = null;
            if(src != null)
            {
                // KeyInfo uses a nested object initializer without new, so Key and KeyIndex are
                // assigned onto the KeyInfo instance that the UserInfo object already exposes.
                // Reading src.KeyInfo.Key requires src.KeyInfo to be non-null; if it is null, this
                // line throws NullReferenceException even though src itself passed the guard.
                dst = new UserInfo
                          {
                              DomainName = src.DomainName,
                              KeyInfo = { Key = src.KeyInfo.Key, KeyIndex = src.KeyInfo.KeyIndex },
                              Password = src.Password,
                              UserName = src.UserName,
                              AccountName = src.AccountName
                          };
            }

            return dst;
        }

        /// <summary>
        /// Converts the specified auth setting.
        /// </summary>
        /// <param name="src">The SRC.</param>
        /// <returns>Auth Setting</returns>
        public static AuthSetting Convert(CAuthSetting src)
        {
            // A null setting maps to null, following the same guard used by the other overloads.
            AuthSetting dst = null;
            if(src != null)
            {
                // The four AllowEdit flags and the current domain, password, save-password,
                // username and cache-password values are copied one-for-one. This keeps the
                // engine's editing permissions exactly as the client supplied them.
                dst = new AuthSetting
                          {
                              AllowEditDomain = src.AllowEditDomain,
                              AllowEditPassword = src.AllowEditPassword,
                              AllowEditSavePassword = src.AllowEditSavePassword,
                              AllowEditUsername = src.AllowEditUsername,
                              Domain = src.Domain,
                              Password = src.Password,
                              SavePassword = src.SavePassword,
                              Username = src.Username,
                              CachePassword = src.CachePassword
                          };
            }
            return dst;
        }

        /// <summary>
        /// Converts the specified account data.
        /// </summary>
        /// <param name="src">The SRC.</param>
        /// <returns>Account Data</returns>
        public static AccountData Convert(CAccountData src)
        {
            // A null account yields null. Otherwise the result is built in two stages: scalar
            // fields first, then each optional sub-object.
            AccountData dst = null;
            if(src != null)
            {
                // The scalar fields (description, display text, name, type and
                // auto-assigned-credentials flag) go in first, so the object exists before the
                // optional sub-objects are attached.
                dst = new AccountData
                          {
                              Description = src.Description,
                              DisplayText = src.DisplayText,
                              Name = src.Name,
                              Type = src.Type,
                              AutoAssignedCredentials = src.AutoAssignedCredentials
                          };
                // Each optional section is rebuilt only when the client supplied it. A missing
                // section is left at whatever AccountData itself starts with, not replaced by an
                // empty object. For example, a source with Prefix null and Username set produces a
                // result with only Username filled in from this block onward.
                if(src.Prefix != null)
                {
                    dst.Prefix = new PrefixData
                                     {
                                         AllowModify = src.Prefix.AllowModify,
                                         DisplayText = src.Prefix.DisplayText,
                                         Show = src.Prefix.Show,
                                         Value = src.Prefix.Value
                                     };
                }

                // AuthFormat follows the same four-field shape as Prefix: AllowModify,
                // DisplayText, Show and Value.
                if(src.AuthFormat != null)
                {
                    dst.AuthFormat = new AuthFormatData
                                         {
                                             AllowModify = src.AuthFormat.AllowModify,
                                             DisplayText = src.AuthFormat.DisplayText,
                                             Show = src.AuthFormat.Show,
                                             Value = src.AuthFormat.Value
                                         };
                }

                // The Username section has the same four fields. It is a structured field
                // descriptor, not the plain user name string used by the other overloads.
                if(src.Username != null)
                {
                    dst.Username = new UsernameData
                                       {
                                           AllowModify = src.Username.AllowModify,
                                           DisplayText = src.Username.DisplayText,
                                           Show = src.Username.Show,
                                           Value = src.Username.Value
                                       };
                }

                // Domain carries two fields beyond the common four: the DomainValues list offered
                // to the user and the HasDomain flag. Both are assigned straight from the source.
                if(src.Domain != null)
                {
                    dst.Domain = new DomainData
                                     {
                                         AllowModify = src.Domain.AllowModify,
                                         DisplayText = src.Domain.DisplayText,
                                         DomainValues = src.Domain.DomainValues,
                                         Show = src.Domain.Show,
                                         Value = src.Domain.Value,
                                         HasDomain = src.Domain.HasDomain
                                     };
                }

                // Password adds EnableSave and Type to the common four fields, so whether saving
                // is permitted and the password kind both reach the engine.
                if(src.Password != null)
                {
                    dst.Password = new PasswordData
                                       {
                                           AllowModify = src.Password.AllowModify,
                                           DisplayText = src.Password.DisplayText,
                                           Show = src.Password.Show,
                                           Value = src.Password.Value,
                                           EnableSave = src.Password.EnableSave,
                                           Type = src.Password.Type
                                       };
                }

                // The save-password checkbox descriptor is a separate section from Password.
                // Either one can be present without the other.
                if(src.SavePassword != null)
                {
                    dst.SavePassword = new SavePasswordData
                                           {
                                               AllowModify = src.SavePassword.AllowModify,
                                               DisplayText = src.SavePassword.DisplayText,
                                               Show = src.SavePassword.Show,
                                               Value = src.SavePassword.Value
                                           };
                }

                // Pin mirrors Password's EnableSave flag but has no Type field.
                if(src.Pin != null)
                {
                    dst.Pin = new PinData
                                  {
                                      AllowModify = src.Pin.AllowModify,
                                      DisplayText = src.Pin.DisplayText,
                                      Show = src.Pin.Show,
                                      Value = src.Pin.Value,
                                      EnableSave = src.Pin.EnableSave
                                  };
                }

                // SavePin is the companion descriptor for Pin and is copied independently of it.
                if(src.SavePin != null)
                {
                    dst.SavePin = new SavePinData
                                      {
                                          AllowModify = src.SavePin.AllowModify,
                                          DisplayText = src.SavePin.DisplayText,
                                          Show = src.SavePin.Show,
                                          Value = src.SavePin.Value
                                      };
                }

                // TokenPin has the same five fields as Pin, including EnableSave.
                if(src.TokenPin != null)
                {
                    dst.TokenPin = new TokenPinData
                                       {
                                           AllowModify = src.TokenPin.AllowModify,
                                           DisplayText = src.TokenPin.DisplayText,
                                           Show = src.TokenPin.Show,
                                           Value = src.TokenPin.Value,
                                           EnableSave = src.TokenPin.EnableSave
                                       };
                }

                // SaveTokenPin is copied only when present, independently of whether TokenPin
                // exists.
                if(src.SaveTokenPin != null)
                {
                    dst.SaveTokenPin = new SaveTokenPinData
                                           {
                                               AllowModify = src.SaveTokenPin.AllowModify,
                                               DisplayText = src.SaveTokenPin.DisplayText,
                                               Show = src.SaveTokenPin.Show,
                                               Value = src.SaveTokenPin.Value
                                           };
                }

                // Unlike the other sections, the engine type here is named Passcode, not a
                // Data-suffixed type. It carries only the common four fields.
                if(src.Passcode != null)
                {
                    dst.Passcode = new Passcode
                                       {
                                           AllowModify = src.Passcode.AllowModify,
                                           DisplayText = src.Passcode.DisplayText,
                                           Show = src.Passcode.Show,
                                           Value = src.Passcode.Value
                                       };
                }

                // Token carries EnableSave alongside the common four fields, like Pin and
                // TokenPin.
                if(src.Token != null)
                {
                    dst.Token = new TokenData
                                    {
                                        AllowModify = src.Token.AllowModify,
                                        DisplayText = src.Token.DisplayText,
                                        Show = src.Token.Show,
                                        Value = src.Token.Value,
                                        EnableSave = src.Token.EnableSave
                                    };
                }

                // SaveToken is the last optional section. After it, every section the source
                // supplied has been copied.
                if(src.SaveToken != null)
                {
                    dst.SaveToken          = new SaveTokenData
                                                 {
                                                     AllowModify = src.SaveToken.AllowModify,
                                                     DisplayText = src.SaveToken.DisplayText,
                                                     Show = src.SaveToken.Show,
                                                     Value = src.SaveToken.Value
                                                 };
                }
            }

            // Returns the fully populated account, or null when src was null.
            return dst;
        }

        /// <summary>
        /// Copies SSID, security type and network key for a shared-connection profile, with no
        /// local result variable.
        /// </summary>
        public static SharedConnectionNetworkProfile Convert(CSharedConnectionNetworkProfile src)
        {
            // The null check returns directly instead of going through a local, but the contract
            // is the same as the other overloads: null in, null out.
            if (src != null)
                return new SharedConnectionNetworkProfile
                    {
                        SSID = src.SSID, SecurityType = src.SecurityType, NetworkKey = src.NetworkKey
                    };
            else
                return null;
        }

        /// <summary>
        /// Converts the specified pop info.
        /// </summary>
        /// <param name="src">The SRC.</param>
        /// <returns>Pop Info</returns>
        public static PopInfo Convert(CPopInfo src)
        {
            // A null point-of-presence record maps to null.
            PopInfo dst = null;
            if(src != null)
            {
                // Prefix, suffix, the ISEEL flag, auth format and the USID-required flag are
                // copied unchanged. No prefix or suffix is applied to any user name here.
                dst = new PopInfo
                          {
                              PopSuffix = src.PopSuffix,
                              PopPrefix = src.PopPrefix,
                              ISEELEnabled = src.ISEELEnabled,
                              AuthFormat = src.AuthFormat,
                              UsidReqd = src.UsidReqd
                          };
            }
            return dst;
        }

        /// <summary>
        /// Converts the specified authentication info.
        /// </summary>
        /// <param name="src">The SRC.</param>
        /// <returns>Authentication Info</returns>
        public static AuthenticationInfo Convert(CAuthenticationInfo src)
        {
            // A null source yields null before any field is touched.
            AuthenticationInfo dst = null;
            if(src != null)
            {
                // The Contains* flags are copied as given, alongside the values they describe.
                // They are not recomputed from whether Domain, Pin, Token and the other values are
                // empty, so the engine sees exactly the client's view.
                dst = new AuthenticationInfo
                          {
                              AuthAccountName = src.AuthAccountName,
                              AuthFormat = src.AuthFormat,
                              ContainsAuthFormat = src.ContainsAuthFormat,
                              ContainsDomain = src.ContainsDomain,
                              ContainsPassword = src.ContainsPassword,
                              ContainsPin = src.ContainsPin,
                              ContainsPrefix = src.ContainsPrefix,
                              ContainsToken = src.ContainsToken,
                              ContainsUsername = src.ContainsUsername,
                              Domain = src.Domain,
                              FormattedPassword = src.FormattedPassword,
                              FormattedUsername = src.FormattedUsername,
                              Password = src.Password,
                              Pin = src.Pin,
                              Prefix = src.Prefix,
                              Token = src.Token,
                              Username = src.Username
                          };
            }
            return dst;
        }

        /// <summary>
        /// Converts the specified client preference.
        /// </summary>
        /// <param name="src">The SRC.</param>
        /// <returns>Client Preference</returns>
        public static ClientPreference Convert(CClientPreference src)
        {
            // A null preference yields null. Otherwise only the name and value pair is carried
            // over.
            ClientPreference dst = null;
            if(src != null)
            {
                // Built through the two-argument constructor with name and value, unlike the other
                // overloads, which use object initializers.
                dst = new ClientPreference(src.PreferenceName, src.PreferenceValue);
            }
            return dst;
        }

        /// <summary>
        /// Converts the specified sqm dial params.
        /// </summary>
        /// <param name="sqmDialParams">The SQM dial params.</param>
        /// <returns>SQM Dial Session Params</returns>
        public static SQMDialSessionParams Convert(CSQMDialSessionParams sqmDialParams)
        {
            // This overload has no null guard. A null sqmDialParams throws NullReferenceException
            // on the first property read instead of returning null. Every session field, from
            // timings and addresses to the start-record flag, is copied one-for-one.
            return new SQMDialSessionParams
                       {
                           IsStartRecord = sqmDialParams.IsStartRecord,
                           AccessType = sqmDialParams.AccessType,
                           BaudRate = sqmDialParams.BaudRate,
                           ClientIPAddress = sqmDialParams.ClientIPAddress,
                           ConnectionStatus = sqmDialParams.ConnectionStatus,
                           ConnectionStatusCode = sqmDialParams.ConnectionStatusCode,
                           DeviceName = sqmDialParams.DeviceName,
                           DeviceType = sqmDialParams.DeviceType,
                           DialString = sqmDialParams.DialString,
                           DisconnectReasonCode = sqmDialParams.DisconnectReasonCode,
                           DomainName = sqmDialParams.DomainName,
                           ISEELEnabled = sqmDialParams.ISEELEnabled,
                           LoginString = sqmDialParams.LoginString,
                           ModemNegotiatedTime = sqmDialParams.ModemNegotiatedTime,
                           ModemPhoneNumber = sqmDialParams.ModemPhoneNumber,
                           OSVersion = sqmDialParams.OSVersion,
                           Password = sqmDialParams.Password,
                           POPCity = sqmDialParams.POPCity,
                           POPCountryCode = sqmDialParams.POPCountryCode,
                           POPId = sqmDialParams.POPId,
                           POPStateCode = sqmDialParams.POPStateCode,
                           POPType = sqmDialParams.POPType,
                           PPPExtensions = sqmDialParams.PPPExtensions,
                           ProfileId = sqmDialParams.ProfileId,
                           RasVersion = sqmDialParams.RasVersion,
                           ScriptFileName = sqmDialParams.ScriptFileName,
                           ServerIPAddress = sqmDialParams.ServerIPAddress,
                           SessionID = sqmDialParams.SessionID,
                           SessionLength = sqmDialParams.SessionLength,
                           SoftwareCompression = sqmDialParams.SoftwareCompression,
                           SQMUsid = sqmDialParams.SQMUsid,
                           StartTime = sqmDialParams.StartTime,
                           StopTime = sqmDialParams.StopTime,
                           TimeToConnect = sqmDialParams.TimeToConnect,
                           UserID = sqmDialParams.UserID,
                           UserName = sqmDialParams.UserName
                       };
        }

        /// <summary>
        /// Converts the specified APN info.
        /// </summary>
        /// <param name="src">The SRC.</param>
        /// <returns>Apn Info</returns>
        public static ApnInfo Convert(CApnInfo src)
        {
            // A null APN record maps to null.
            ApnInfo dst = null;
            if (src != null)
            {
                // Copies the APN connection settings, device identity (IMEI, IMSI, HNI),
                // credential options, PDP type, authentication type, the CDMA flag and the network
                // number straight across. No field is converted or defaulted here.
                dst = new ApnInfo
                {
                    AccessPointName = src.AccessPointName,
                    DialNumber = src.DialNumber,
                    DNSAddress = src.DNSAddress,
                    Domain = src.Domain,
                    Fallback = src.Fallback,
                    IpAddress = src.IpAddress,
                    NetworkType = src.NetworkType,
                    Password = src.Password,
                    QOSLevel = src.QOSLevel,
                    UserName = src.UserName,
                    DeviceName = src.DeviceName,
                    IMEI = src.IMEI,
                    NetworkName = src.NetworkName,
                    IMSI = src.IMSI,
                    HNI = src.HNI,
                    AllowEditAPN = src.AllowEditAPN,
                    UseSydeTixCredentials = src.UseSydeTixCredentials,
                    PDPTypeSetting = src.PDPTypeSetting,
                    AuthenticationType = src.AuthenticationType,
                    DirectoryAccountName = src.DirectoryAccountName,
                    IsCDMA = src.IsCDMA,
                    NetworkNumber = src.NetworkNumber
                };
            }
            return dst;
        }
        #endregion

        #region private method
        /// <summary>
        /// 将Network信息转换为UI使用的OpenMobileNetwork格式
        /// </summary>
        /// <param name="src">需要转换的Network</param>
        /// <returns>OpenMobileNetwork</returns>
        private static OpenMobileNetwork Convert2OpenMobile(CNetwork src)
        {
            // Repeats the caller's null check, so this method stays null-safe even if another
            // caller uses it directly.
            OpenMobileNetwork dst = null;
            if(src != null)
            {
                // MediaType selects which concrete network object is built. Only WiFi, Ethernet,
                // MobileData, DSL and Dial are handled.
                switch (src.MediaType)
                {
                    case sydeTix.Constants.EnumMediaType.WiFi:
                        // WiFi is the only case carrying the 802.1x flag, security type, signal
                        // strength and network mode. The adapter id and network name come from the
                        // source's UniqueNetworkId.
                        var wifi = new NetworkStructs.WiFiNetwork
                                              {
                                                  DeviceID = src.UniqueNetworkId.AdapterId,
                                                  NetworkName = src.UniqueNetworkId.NetworkName,
                                                  Is8021x = src.Is8021x,
                                                  SecurityType = src.SecurityType,
                                                  SignalStrength = src.SignalStrength,
                                                  NetworkMode = src.NetworkMode
                                              };
                        // The media-specific object is wrapped in an OpenMobileNetwork, and the
                        // common properties are then set after the switch.
                        dst = new OpenMobileNetwork(wifi);
                        break;
                    case sydeTix.Constants.EnumMediaType.Ethernet:
                        // Ethernet needs only the adapter id and network name. No security or
                        // signal details are copied for it.
                        var ethernet = new NetworkStructs.EthernetNetwork
                                              {
                                                  DeviceID = src.UniqueNetworkId.AdapterId,
                                                  NetworkName = src.UniqueNetworkId.NetworkName
                                              };
                        dst = new OpenMobileNetwork(ethernet);
                        break;
                    case sydeTix.Constants.EnumMediaType.MobileData:
                        // Mobile data carries the network number, bearer type, friendly type,
                        // roaming status and the radio measurements RSCP, RSSI, EcIO, RSRP and
                        // RSRQ, which no other media type receives.
                        var mb = new NetworkStructs.MBNetwork
                                              {
                                                  DeviceID = src.UniqueNetworkId.AdapterId,
                                                  NetworkName = src.UniqueNetworkId.NetworkName,
                                                  NetworkNumber = src.NetworkNumber,
                                                  BearerType = src.BearerType,
                                                  FriendlyNetworkType = src.FriendlyNetworkType,
                                                  RoamingStatus = src.RoamingStatus,
                                                  RSCP = src.RSCP,
                                                  RSSI = src.RSSI,
                                                  EcIO = src.EcIO,
                                                  RSRP = src.RSRP,
                                                  RSRQ = src.RSRQ
                                              };
                        dst = new OpenMobileNetwork(mb);
                        break;
                    case sydeTix.Constants.EnumMediaType.DSL:
                        // DSL is built exactly like Ethernet, from the adapter id and network name
                        // only.
                        var dsl = new NetworkStructs.DSLNetwork
                                              {
                                                  DeviceID = src.UniqueNetworkId.AdapterId,
                                                  NetworkName = src.UniqueNetworkId.NetworkName
                                              };
                        dst = new OpenMobileNetwork(dsl);
                        break;
                    case sydeTix.Constants.EnumMediaType.Dial:
                        // Dial sets DeviceID to null instead of copying the adapter id, so a dial
                        // network is identified by its network name alone.
                        var dial = new NetworkStructs.DialNetwork
                                              {
                                                  DeviceID = null,
                                                  NetworkName = src.UniqueNetworkId.NetworkName
                                              };
                        dst = new OpenMobileNetwork(dial);
                        break;
                    default:
                        // For any other media type the call is logged and null is returned at
                        // once. Returning here skips the common-property block below, which would
                        // otherwise dereference a null dst.
                        var log = new sydeTix.Logger.AppLog("", true);
                        log.Info("Unexpected call for Convert2OpenMobile");
                        return dst;
                }
                // Each media type that reaches this point gets the same shared properties:
                // permissions, sharing state, venue details, provider, display name and quality
                // figures. This runs only after one of the five cases has assigned dst.
                dst.DirAccount = src.Account;
                dst.Allowed2Connect = src.Allowed2Connect;
                dst.Allowed2Disconnect = src.Allowed2Disconnect;
                dst.Allowed2SwitchConnection = src.Allowed2SwitchConnection;
                // The names differ across the layers: the source's Allowed2ConnectWithoutLogin
                // becomes AllowConnectWithoutLogin.
                dst.AllowConnectWithoutLogin = src.Allowed2ConnectWithoutLogin;
                dst.EnableNetwork = src.EnableNetwork;
                // The connection state is written onto the wrapped Network object held by dst, not
                // onto dst itself.
                dst.Network.ConnectionState = src.ConnectionState;
                dst.SignalStrengthBars = src.SignalStrengthBars;
                dst.OCN = src.OCN;
                dst.ShareConnectionState = src.ShareConnectionState;
                dst.EnableConnectionSharing = src.EnableConnectionSharing;
                dst.EnableConnectionSharingOnCND = src.EnableConnectionSharingOnCND;
                dst.NetworkProvider = src.NetworkProvider;
                dst.VenueDescription = src.VenueDescription;
                dst.VenueId = src.VenueId;
                dst.VenueType = src.VenueType;
                dst.AllowAutoConnect = src.AllowAutoConnect;
                dst.DisplayName = src.DisplayName;
                // The source's flat quality fields are grouped into the existing
                // ConnectionQualityParams object, with ConnectionQuality stored as Grade. For
                // example, a source with ConnectionQuality, UploadDataRate, DownloadDataRate and
                // Latency set sees all four land under ConnectionQualityParams.
                dst.ConnectionQualityParams.Grade = src.ConnectionQuality;
                dst.ConnectionQualityParams.UploadDataRate = src.UploadDataRate;
                dst.ConnectionQualityParams.DownloadDataRate = src.DownloadDataRate;
                dst.ConnectionQualityParams.Latency = src.Latency;
                dst.HomeNetwork = src.HomeNetwork;
                dst.AllowVPNAutoConnect = src.AllowVPNAutoConnect;
                dst.PhoneOrMifiNetwork = src.PhoneOrMifiNetwork;
                // A new list is built only when the source has one. Otherwise AnnotationItemList
                // is left untouched.
                if (src.AnnotationItemList != null)
                {
                    dst.AnnotationItemList = new List<AnnotationItem>();
                    // Each entry goes through Convert(CAnnotationItem), so order and count are
                    // preserved and null entries stay null. For example, three source items with
                    // the middle one null give three results, the middle one null.
                    src.AnnotationItemList.ForEach(o => dst.AnnotationItemList.Add(Convert(o)));
                }
            }
            // Returns null for a null src or an unhandled media type. Otherwise it returns the
            // fully populated network.
            return dst;
        }
        #endregion
    }
}
