/*
 * Connects the dial SDK and connectivity SDK to the view models. It caches country and region
 * lookups, collects dial credentials, turns dial status message ids into display text, and loads
 * the dial phonebook. On a cache miss, country and region entries come from the dial SDK and are
 * stored under both code and name, and building a region also resolves and caches its country. The
 * caches are plain dictionaries without locks, and every lookup calls VerifyAccess on the dial
 * dispatcher before touching them. PopulateCredentials moves itself from the dial dispatcher to
 * the credentials dispatcher and waits there for the user's answer.
 */
namespace iMobility.Util {
    using System;
    using System.Collections.Generic;
    using System.Windows.Threading;
    using iMobility.Model;
    using iMobility.Resources;
    using iMobility.ViewModel;
    using sydeTix.ClientDefinitions;
    using sydeTix.Constants;
    using sydeTix.ConnectivitySDK;
    using sydeTix.DialSDK;
    using sydeTix.Logger;
    using sydeTix.Presentation.Threading;
    using CDialPop = sydeTix.ClientDefinitions.CDialPop;

    internal class DialUtil : BaseViewModel {
        private static readonly IAppLog _log = new AppLog(string.Empty, true);

        /// <summary>
        /// Created once and shared by all calls. It is used only in PopulateCredentials, to read
        /// the dial auth info, auth type and USID flag.
        /// </summary>
        private static readonly IConnectivityManager _connectivitySDK = new ConnectivityManager();

        /// <summary>
        /// Supplies countries, regions, city lists and area-code support on every cache miss, and
        /// dial initialization in LoadDial.
        /// </summary>
        private static readonly sydeTix.DialSDK.IDialMgr _dialSDK = new DialMgr();

        /// <summary>Cache of <see cref="CDialCountry"/> (keyed by code)</summary>
        private static readonly Dictionary<string, DialCountry> _countryByCode = new Dictionary<string, DialCountry>();

        /// <summary>Cache of <see cref="CDialCountry"/> (keyed by name)</summary>
        private static readonly Dictionary<string, DialCountry> _countryByName = new Dictionary<string, DialCountry>();

        /// <summary>Cache of <see cref="CDialRegion"/> (keyed by code)</summary>
        private static readonly Dictionary<string, DialRegion> _regionByCode = new Dictionary<string, DialRegion>();

        /// <summary>Cache of <see cref="CDialRegion"/> (keyed by name)</summary>
        private static readonly Dictionary<string, DialRegion> _regionByName = new Dictionary<string, DialRegion>();

        /// <summary>Common empty list to consume less memory</summary>
        private static readonly IList<string> _emptyList = new string[0];

        /// <summary>
        /// Instance is set only here, because its setter is private, so every caller sees the same
        /// object.
        /// </summary>
        static DialUtil() {
            Instance = new DialUtil();
        }

        /// <summary>Private Constructor</summary>
        private DialUtil() {
            GlobalDialProperties = true;
        }

        public static DialUtil Instance { get; private set; }

        private static DispatcherEx DialDispatcher {
            get { return App.DialDispatcher; }
        }

        public bool GlobalDialProperties { get; set; }
        public CDialPop SelectedPop { get; set; }

        /// <summary>Get cached <see cref="DialCountry"/> by Code</summary>
        public static DialCountry GetCountryByCode(string code) {
            // A null or empty code returns null without a lookup. On a miss the SDK result is
            // cached, but a null SDK result stores nothing, so an unknown code goes back to the
            // SDK on every call.
            DialDispatcher.VerifyAccess();

            DialCountry country = null;
            if(!string.IsNullOrEmpty(code)) {
                if(!_countryByCode.TryGetValue(code, out country)) {
                    country = CreateCountryCacheEntry(_dialSDK.GetCountryByCode(code));
                }
            }
            return country;
        }

        /// <summary>Get cached <see cref="DialCountry"/> by Name</summary>
        public static DialCountry GetCountryByName(string name) {
            // Both lookups share one entry, so a country first found by name is also stored under
            // its code and a later GetCountryByCode for it is a cache hit, and the same holds the
            // other way round.
            DialDispatcher.VerifyAccess();

            DialCountry country = null;
            if(!string.IsNullOrEmpty(name)) {
                if(!_countryByName.TryGetValue(name, out country)) {
                    country = CreateCountryCacheEntry(_dialSDK.GetCountryByName(name));
                }
            }
            return country;
        }

        /// <summary>Get cached <see cref="DialRegion"/> by Name</summary>
        public static DialRegion GetRegionByName(string name, string countryCode) {
            DialDispatcher.VerifyAccess();

            DialRegion region = null;
            if(!string.IsNullOrEmpty(name)) {
                if(!_regionByName.TryGetValue(name, out region)) {
                    region = CreateRegionCacheEntry(_dialSDK.GetRegionByName(name, countryCode));
                } else if(region != null && region.Country?.Code != countryCode) { // bug work-around
                    region = CreateRegionCacheEntry(_dialSDK.GetRegionByName(name, countryCode));
                }
            }
            return region;
        }

        /// <summary>Create a new <see cref="DialCountry"/> for cache and add to lookups</summary>
        private static DialCountry CreateCountryCacheEntry(CDialCountry country) {
            DialCountry newEntry = null;
            if(country != null) {
                // no reason to store null entries
                country.Code = country.Code ?? string.Empty;
                country.Name = country.Name ?? string.Empty;

                // The chained assignment stores one entry under both keys and overwrites any
                // earlier entry with the same code or name. Missing region or city lists become
                // the shared zero-length array, so consumers never see null there and cannot add
                // to it.
                _countryByCode[country.Code] = _countryByName[country.Name] = newEntry = new DialCountry {
                    Name = country.Name,
                    Code = country.Code,
                    TapiCode = country.TapiCode,
                    IsAreaCodeRuleSupported = _dialSDK.IsAreaCodeRuleSupported(country.TapiCode),
                    Regions = _dialSDK.GetRegionListForCountry(country.Code) ?? _emptyList,
                    Cities = _dialSDK.GetCityListForCountry(country.Code) ?? _emptyList
                };
            }
            return newEntry;
        }

        /// <summary>Create a new <see cref="DialRegion"/> for cache and add to lookups</summary>
        private static DialRegion CreateRegionCacheEntry(CDialRegion region) {
            DialRegion newEntry = null;
            if(region != null) {
                // Region code and name are used as keys unchanged. Setting Country calls
                // GetCountryByCode, which may itself add the region's country to the country
                // caches.
                _regionByCode[region.Code] = _regionByName[region.Name] = newEntry = new DialRegion {
                    Name = region.Name,
                    Code = region.Code,
                    Country = GetCountryByCode(region.CountryCode),
                    Cities = _dialSDK.GetCityListForRegion(region.Code) ?? _emptyList
                };
            }
            return newEntry;
        }

        /// <summary>
        /// Only US, AU, CA and JP have their own label. Every other code, null included, falls to
        /// the default and gets the same "State" label as US.
        /// </summary>
        public static string GetRegionLabelFromCountry(string countryCode) {
            _log.Info("Looking for region label for country code {0}", countryCode);
            switch (countryCode) {
                case "US":
                    return StringTable.Get(SRID.Label_Region_State, "State");
                case "AU":
                    return StringTable.Get(SRID.Label_Region_Territory, "Territory");
                case "CA":
                    return StringTable.Get(SRID.Label_Region_Province, "Province");
                case "JP":
                    return StringTable.Get(SRID.Label_Region_Prefecture, "Prefecture");
                default:
                    return StringTable.Get(SRID.Label_Region_State, "State");
            }
        }

        public CDialAccountInfo PopulateCredentials(bool forceDisplayCredentialsPrompt = false) {
            CDialAccountInfo cdialAccountInfo = null;
            // On the dial dispatcher, this same method is queued onto the credentials dispatcher
            // with the same flag. A nested frame then keeps the dial thread processing messages
            // until that operation completes.
            if (DialDispatcher.CheckAccess()) {
                var frame = new DispatcherFrame();
                var op = CredentialsVM.CredentialsDispatcher.BeginInvoke<bool, CDialAccountInfo>(PopulateCredentials, forceDisplayCredentialsPrompt);
                op.Completed += (sender, e) => {
                    frame.Continue = false;
                };
                // This covers an operation that finished before the Completed handler was
                // attached; without it the frame would never be told to stop.
                if (op.Status == DispatcherOperationStatus.Completed) {
                    frame.Continue = false;
                }
                Dispatcher.PushFrame(frame);
                // Result is what the queued call returned: null when the dialog or the account
                // lookup returned false.
                cdialAccountInfo = (CDialAccountInfo)op.Result;

            } else {
                // Here the call must be on the credentials dispatcher, where the dialog is shown
                // after the dial auth data has been read.
                CredentialsVM.CredentialsDispatcher.VerifyAccess();
                string username, domain, password;
                string authInfo;
                string authType;
                bool umfReqd;

                _connectivitySDK.GetAuthInfoByMedia(EnumMediaType.Dial, out authInfo, out authType);
                _connectivitySDK.GetUsidflagByMedia(EnumMediaType.Dial, out umfReqd);

                if (CredentialsVM.Instance.ShowUICredentialsDialog(authInfo, true, out username, out domain,
                                                                   out password, forceDisplayCredentialsPrompt) &&
                    CredentialsVM.Instance.GetAccountDetails(authInfo, out var customerPrefix,
                                                             out var accountAuthFormat)) {
                    // An empty auth type from the connectivity SDK falls back to the account's
                    // auth format, or to an empty string if that is null.
                    if (string.IsNullOrEmpty(authType)) {
                        authType = accountAuthFormat ?? string.Empty;
                    }
                    // Built only when both the dialog and the account lookup returned true; each
                    // null string becomes empty.
                    cdialAccountInfo = new CDialAccountInfo {
                        Username = username ?? string.Empty,
                        Domain = domain ?? string.Empty,
                        Password = password ?? string.Empty,
                        CustomerPrefix = customerPrefix ?? string.Empty,
                        AuthFormat = authType,
                        UsidReqd = umfReqd
                    };
                }
            }
            return cdialAccountInfo;
        }

        public static string ProcessExtraInformation(string informationMessageId, string[] parameters, out bool isError) {
            var furtherInformation = string.Empty;
            // The id must be the exact name of an SRID member, because Enum.Parse throws for any
            // other string, including null.
            var rasMessageId = (SRID)Enum.Parse(typeof(SRID), informationMessageId);
            // Only the first two parameters serve as format arguments, and a missing one becomes
            // null.
            var args = new object[] { 
                                        parameters.Length > 0 ? parameters[0] : null, 
                                        parameters.Length > 1 ? parameters[1] : null 
                                    };
            // isError becomes true only for access failure, terminated connection, connection and
            // idle timeouts, dial failure and the two RAS error cases. An id with no case below
            // returns an empty string and false.
            isError = false;

            switch (rasMessageId) {
                case SRID.INFO_MSG_ACCESSFAILURE:
                    furtherInformation = StringTable.Get(SRID.INFO_MSG_ACCESSFAILURE,
                                                         "Access Failure. Network error or username/password problem.",
                                                         args);
                    isError = true;
                    break;
                case SRID.INFO_MSG_AUTHENTICATIONPROGRESS:
                    furtherInformation = StringTable.Get(SRID.INFO_MSG_AUTHENTICATIONPROGRESS,
                                                         "Authentication In Progress");
                    break;
                case SRID.INFO_MSG_CONNECTEDTOCITY:
                    furtherInformation = StringTable.Get(SRID.INFO_MSG_CONNECTEDTOCITY,
                                                         "Connected to {0} {1}",
                                                         args);
                    break;
                case SRID.INFO_MSG_CONNECTIONCANCELED:
                    furtherInformation = StringTable.Get(SRID.INFO_MSG_CONNECTIONCANCELED,
                                                         "Connection is canceled by user",
                                                         args);
                    break;
                case SRID.INFO_MSG_CONNECTIONPROGRESS:
                    furtherInformation = StringTable.Get(SRID.INFO_MSG_CONNECTIONPROGRESS,
                                                         "Connection In Progress - {0} ({1})",
                                                         args);
                    break;
                case SRID.INFO_MSG_CONNECTIONSUCCESS:
                    furtherInformation = StringTable.Get(SRID.INFO_MSG_CONNECTIONSUCCESS,
                                                         "Successfully connected to {0} ({1})",
                                                         args);
                    break;
                case SRID.INFO_MSG_CONNECTIONTERMINATED:
                    furtherInformation = StringTable.Get(SRID.INFO_MSG_CONNECTIONTERMINATED,
                                                         "The connection was terminated, Duration {0}",
                                                         args);
                    isError = true;
                    break;
                case SRID.INFO_MSG_CONNECTIONTIMEOUT:
                    furtherInformation = StringTable.Get(SRID.INFO_MSG_CONNECTIONTIMEOUT,
                                                         "Connection timeout {0}",
                                                         args);
                    isError = true;
                    break;
                case SRID.RAS_ERROR_CODE:
                    try {
                        // The detail name is the enum name plus the second parameter: parameters
                        // {"x", "691"} give "RAS_ERROR_CODE_691". If SRID defines that name, the
                        // text becomes "RAS error (691): " followed by StringTable.Get of that id
                        // with parameters[0].
                        var rasErrorCodeMessageId = String.Format("{0}_{1}", SRID.RAS_ERROR_CODE,  parameters[1]);
                        furtherInformation = StringTable.Get(SRID.RAS_ERROR_CODE, "RAS error");
                        isError = true;

                        if (Enum.IsDefined(typeof (SRID), rasErrorCodeMessageId)) {
                            var subErrorCode = (SRID) Enum.Parse(typeof (SRID), rasErrorCodeMessageId);
                            furtherInformation += String.Format(" ({0}): ", parameters[1]);
                            furtherInformation += StringTable.Get(subErrorCode, parameters[0]);
                        }

                    } catch (Exception ex) {
                        _log.Error(ex);
                        furtherInformation = StringTable.Get(SRID.RAS_ERROR_CODE, "RAS error");
                    }

                    break;
                case SRID.INFO_MSG_DIALFIALED:
                    furtherInformation = StringTable.Get(SRID.INFO_MSG_DIALFIALED,
                                                         "Dialing failed...",
                                                         args);
                    isError = true;
                    break;
                case SRID.INFO_MSG_DIALPROGRESS:
                    furtherInformation = StringTable.Get(SRID.INFO_MSG_DIALPROGRESS,
                                                         "Dialing to {0} ({1})",
                                                         args);
                    break;
                case SRID.INFO_MSG_DISCONNECTIONPROGRESS:
                    furtherInformation = StringTable.Get(SRID.INFO_MSG_DISCONNECTIONPROGRESS,
                                                         "Disconnecting from {0} ({1})",
                                                         args);
                    break;
                case SRID.INFO_MSG_DISCONNECTIONSUCCESS:
                    furtherInformation = StringTable.Get(SRID.INFO_MSG_DISCONNECTIONSUCCESS,
                                                         "Disconnected Successfully",
                                                         args);
                    break;
                case SRID.INFO_MSG_IDLETIMEOUT:
                    furtherInformation = StringTable.Get(SRID.INFO_MSG_IDLETIMEOUT,
                                                         "Idle timeout...",
                                                         args);
                    isError = true;
                    break;
                case SRID.INFO_MSG_RASERROR:
                    furtherInformation = StringTable.Get(SRID.INFO_MSG_RASERROR,
                                                         "RAS error {0}",
                                                         args);
                    isError = true;
                    break;
            }

            return furtherInformation;
        }

        public bool LoadDial() {
            // The SDK's result is returned unchanged; both outcomes are only logged.
            var invokeGetPhoneBooks = _dialSDK.InitializeDial();

            if (invokeGetPhoneBooks) {
                _log.Info("Dial phonebook and connection manager loaded successfully");
            } else {
                _log.Info("Dial phonebook and connection manager could not be loaded");
            }

            return invokeGetPhoneBooks;
        }
    }
}
