/*
 * Wraps one WiFi network card behind the adapter interfaces. A native WiFi context does the radio,
 * scan, profile and association work, while this class chooses the connection path, keeps profile
 * bookkeeping and forwards events upward. Attach must succeed first: it hooks NotifyMe to native
 * notifications, starts the nested WiFiAdapterStateMachine and loads ad hoc profiles, and Detach
 * undoes these steps. The state machine drives periodic scans through Scan and GetScanList,
 * reports network lists, and follows IP acquisition once a link is up. Link picks an 802.1x
 * campus, ad hoc or regular path, and each path writes or reuses a profile in the Windows WiFi
 * profile store before it associates. Shared state includes the ad hoc list, guarded by locking on
 * the list itself, the non-broadcast probe data passed from DoActiveScan to Scan and GetScanList,
 * and registry entries that record which profiles to switch back to auto-connect.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

using sydeTix.Constants;
using sydeTix.NetworkStructs;
using sydeTix.Logger;
using WlanProfileFlags = NativeWifi.Wlan.WlanProfileFlags;
using sydeTix.galroLor;
using sydeTix.AdapterCommon;

using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.WiFi.Events;
using sydeTix.WiFi.NonBroadcast;
using sydeTix.CampusConnHelper;
using sydeTix.SENSWrapper;
using sydeTix.StateMachine;

namespace sydeTix.WiFi
{
    //
    // maintains WiFi/LAN specific state for a NIC card.  
    // Answers all questions/requests related to a NIC card.
    //
    public class WifiAdapter : GenericAdapter, IWiFiAdapter
    {
        #region member variables

        // security type value of an open network
        private const long OpenSecurityType = 1;

        // reference to native adapter object
        private INativeWifiContext _nativeAdapter = null;

        /// <summary>
        /// Name of a profile this adapter wrote during LinkToRegularNetwork for a network that
        /// carries a DirectorySource. Link clears it on entry, and DeleteStoredProfile removes the
        /// profile and empties the name after a disconnect notification or DropLink. Detach and
        /// IsNetworkPersistanceNeeded also read it, so an empty value means no temporary profile is
        /// pending.
        /// </summary>
        private string _storedProfileName;
        private IAppLog _log = null;
        /// <summary>
        /// Per-user native context, used when a logged-in user name exists and the campus
        /// connection method asks for "User" authentication. Only the public constructor creates
        /// it.
        /// </summary>
        private INativeWifiUserContext _nativeUserAdapter = null;
        /// <summary>
        /// Connection method of the campus link in progress. LinkToConfiguredCampusNetwork sets it,
        /// NotifyMe reads its CredentialSource on an authentication failure, and DropLink clears
        /// it.
        /// </summary>
        private CampusConMethod _campusConnectionMethod = null;
        /// <summary>
        /// Created once by StartAdapterStateMachine and set back to null by
        /// StopAdapterStatemachine. CurrentState reports Idle whenever it is null.
        /// </summary>
        WiFiAdapterStateMachine _adapterSM = null;
        /// <summary>
        /// Non-broadcast network name picked by the state machine for the current scan cycle, or
        /// null when none was picked. DoScanCompletedAction passes it to OptimizeFurtherScans.
        /// </summary>
        private string _networkToProbe;

        /// <summary>
        /// Backing field for NBScanMgr. Code reaches it through that property so that it is created
        /// on first use.
        /// </summary>
        private NonBroadcast.NBScanManager _nbScanManager = null;
        /// <summary>
        /// Network and credentials for the next directed probe of a non-broadcast network, set only
        /// through SetNonBroadcastInfoForScan. When no media is linked, Scan probes this network
        /// instead of running a regular scan, and GetScanList adds it to the list when the probe
        /// found it.
        /// </summary>
        private WiFiNetwork _nonBroadcastNetworkForScan = null;
        private UserInfo _nonBroadcastUserInfoForScan = null;
        /// <summary>
        /// Becomes INPROGRESS while Scan probes, then COMPLETEDFOUND or COMPLETEDNOTFOUND. The next
        /// GetScanList call sets it back to IDLE, so a found network is added to only one list.
        /// </summary>
        private EnumNBScanStatus _nBScanStatus;
        /// <summary>
        /// Callback set by SetNBCallback. DoActiveScan calls it to turn a probe-list name and
        /// source into a network object and credentials.
        /// </summary>
        private GetNBWiFiNetworkObjectDelegate _getNBWiFiNetwork = null;
        /// <summary>
        /// Handler started by LinkToConfiguredCampusNetwork when the connection method needs
        /// external communication. DropLink and Detach stop it and set the field to null.
        /// </summary>
        private OCRExternalCommunicationHandler _ocrCommHdlr = null;
        #endregion

        #region NPA

        /// <summary>
        /// Creates the manager on first access, so Detach, SetProfile and the scan code can use it
        /// without a separate setup step.
        /// </summary>
        private NonBroadcast.NBScanManager NBScanMgr
        {
            get
            {
                if (null == _nbScanManager)
                {
                    _nbScanManager = new NBScanManager();
                }

                return _nbScanManager;
            }
        }

        /// <summary>
        /// The "as" cast turns any network that is not a WiFiNetwork into null. A null network
        /// makes Scan fall back to a regular scan and makes GetScanList skip the probe result.
        /// </summary>
        private void SetNonBroadcastInfoForScan(Network network, UserInfo userInfo)
        {
            _nonBroadcastNetworkForScan = network as WiFiNetwork;
            _nonBroadcastUserInfoForScan = userInfo;
        }

        /// <summary>
        /// Returns null when there is no native context. GetAdhocNetworkObject and
        /// GetCurrentIPAddress dereference the result without checking it.
        /// </summary>
        public INETAdapterAddressProperties AdapterAddressProperties
        {
            get
            {
                if (_nativeAdapter != null)
                {
                    return _nativeAdapter.AdapterAddressProperties;
                }
                return null;
            }
        }

        #endregion
        #region Public functions

        //
        // constructor
        //
        private readonly NetworkList _adhocNetworksList = new NetworkList();

        /// <summary>
        /// Public construction path. The device info must be a LANDeviceInfo, because both native
        /// contexts are built from it.
        /// </summary>
        public WifiAdapter(GenericDeviceInfo info):
            base(info)
        {
            _log = new AppLog("`telleNix: ", true);

            // The "as" cast gives null for any other device info type, and the assert below checks
            // for that before the contexts are built.
            LANDeviceInfo cardInfo = info as LANDeviceInfo;

            Logic.Assert((cardInfo != null), "Device info cannot be null");

            // The machine-wide context and the per-user context are built from the same card info,
            // so both address the same adapter.
            _nativeAdapter = new NativeWifiContext(cardInfo);
            _nativeUserAdapter = new NativeWifiUserContext(cardInfo);
        }

        // a private constructor
        private WifiAdapter(INativeWifiContext adapter, GenericDeviceInfo info, IAppLog log)
            : base(info)
        {
            // This constructor takes an already built native context and log and leaves
            // _nativeUserAdapter null.
            _log = log;
            _nativeAdapter = adapter;
        }

        //
        // overriding base class
        //
        public override EnumErrorCode Attach()
        {
            EnumErrorCode ret;
            try
            {

                // The native attach must succeed before anything else runs. On failure no
                // notification handler, state machine or ad hoc list is set up, and the native
                // error code is returned as it came back.
                ret = _nativeAdapter.Attach();

                if (EnumErrorCode.ERROR_SUCCESS == ret)
                {
                    // register module to receive wifi event notification
                    RegisterWifiNotification();
                    // Notifications are registered first, then the state machine starts and
                    // receives a startup request event, and then the ad hoc profiles are loaded
                    // into the list that GetScanList merges. Any exception in these steps is
                    // logged and reported as ERROR_FAIL.
                    StartAdapterStateMachine();
                    LoadAdhocNetworkProfiles();
                }
            }
            catch (System.Exception e)
            {
                _log.Error("Failed to attach to adapter {0}, Exception {1}", DeviceInfo.Id, e);
                ret = EnumErrorCode.ERROR_FAIL;
            }

            return ret;
        }

        public override bool StopScanning()
        {
            // Only the state machine is stopped here. The native context stays attached and
            // registered for notifications, and the method always returns true.
            _log.Info("Stopping scan on WiFi adapter ({0})", DeviceInfo.FriendlyName);

            StopAdapterStatemachine();

            return true;
        }

        public override EnumErrorCode Detach()
        {
            NetworkProfile storedProfile = new NetworkProfile();
            // The link is dropped only when a temporary stored profile exists, can be read, and
            // its SSID equals the network that is connected right now. NetworkName is empty when
            // nothing is connected, so an idle adapter skips DropLink. DropLink gets false, so no
            // auto-connect restore is recorded.
            if ((!string.IsNullOrEmpty(_storedProfileName) && (EnumErrorCode.ERROR_SUCCESS == 
                GetProfile(_storedProfileName, ref storedProfile))) &&
                storedProfile.SSID == NetworkName)
            {
                DropLink(false);
            }

            // The handler is stopped before the native detach. The native context it was built on
            // is still usable at this point.
            if (_ocrCommHdlr != null && _ocrCommHdlr.IsStarted)
            {
                _ocrCommHdlr.Stop();
                _ocrCommHdlr = null;
            }
            // The manager is uninitialized, then NotifyMe is unregistered through a new delegate
            // over the same method and target, which compares equal to the one Attach registered.
            // Finally the native context detaches. The method returns ERROR_SUCCESS whatever these
            // calls do.
            NBScanMgr.UnInitialize();
            // unregister wifi notification for this device
            _nativeAdapter.UnRegisterWifiNotification(new WiFiNotificationDelegate(NotifyMe));

            _nativeAdapter.Detach();

            return (EnumErrorCode.ERROR_SUCCESS);
        }

        //
        // method returns the current link state 
        //
        public override EnumAdapterLinkState LinkState
        {
            get
            {
                // Read straight from the native context on each call. Nothing is cached here.
                return _nativeAdapter.LinkState;
            }
        }

        // the network to which this adapter is connected to
        // null if not connected
        public override string NetworkName
        {
            get
            {
                // Returns an empty string, not null, when the SSID query fails. Callers such as
                // Detach and DropLink therefore compare against an empty name when no connection
                // exists.
                string ssid;
                if (EnumErrorCode.ERROR_SUCCESS != GetConnectionSSID(out ssid))
                {
                    return string.Empty;
                }
                return ssid;
            }
        }
        #endregion

        #region WiFi notification

        //
        // helper method to registers notification handler
        //
        public void RegisterWifiNotification()
        {
            // Registers this instance's NotifyMe. Detach removes it again with an equal delegate.
            _nativeAdapter.RegisterWifiNotification(NotifyMe);
        }

        //
        // registers wifi notification handler
        //
        public void RegisterWifiNotification(WiFiNotificationDelegate notify)
        {
            _nativeAdapter.RegisterWifiNotification(notify);
        }

        //
        // handles all notification from native layer, performs some 
        // important action based on notification and redirects the
        // notification to the Mobility client
        //
        public void NotifyMe(WiFiNotifyData notify)
        {
            // Performs a side action for selected codes, then forwards every notification upward.
            // An authentication failure may have its code rewritten first.
            EnumNetworkEventType notifyCode = (EnumNetworkEventType)notify.NotifyCode;
            switch (notifyCode)
            {
                // On a connection or authentication failure the interface bound to this card is
                // reset. The caller string records the notification code for the log.
                case EnumNetworkEventType.sydeTix_Media_ConnectionFail:
                case EnumNetworkEventType.sydeTix_Media_AuthenticationFail:
                    ResetNetworkInterface(string.Format("WifiAdapter.NotifyMe({0})", notifyCode));
                    break;

                // On a disconnect the interface is reset, the ad hoc entry with this SSID drops to
                // signal strength 0, and any temporary profile written by LinkToRegularNetwork is
                // deleted.
                case EnumNetworkEventType.sydeTix_Media_Disconnected:
                    ResetNetworkInterface(string.Format("WifiAdapter.NotifyMe({0})", notifyCode));
                    SetAdhocNetworkSignalStrength(notify.SSID, 0);
                    DeleteStoredProfile();
                    break;

                // handle event generated by CampusConnectionManager for changing credentials
                case EnumNetworkEventType.sydeTix_Media_CampusNetwork_AuthFailure_Event:
                    // The event becomes a wrong-credential event only when a campus link recorded
                    // its connection method, that method's CredentialSource is exactly "Account",
                    // and a logged-in user name exists. In every other case the original code goes
                    // upward unchanged.
                    if (null != _campusConnectionMethod)
                    {
                        CampusConMethod profInfo = _campusConnectionMethod;
                        bool isUserCredentialsAvailable = !string.IsNullOrEmpty(CurrentUserUtils.GetCurrentLoggedInUsername());
                        if ("Account" == profInfo.CredentialSource && isUserCredentialsAvailable)
                        {
                            //
                            // launch joystick to get credentials
                            //
                            notify.NotifyCode = (int)EnumNetworkEventType.sydeTix_Media_CampusNetwork_WrongCredential_Event;

                        }
                       
                    }
                    break;

                case EnumNetworkEventType.sydeTix_Media_WiFi_ProfileChange_Event:
                    // Every profile is read back from the store once and used twice. The
                    // non-broadcast profile names replace the manager's Windows-profile-store
                    // entries, and the ad hoc profiles refresh the in-memory ad hoc list. An empty
                    // ad hoc subset clears that list.
                    _log.Info("Profile changed ... Need to reload NB configuration");
                    List<NetworkProfile> networkProfileList = GetAllNetworkProfiles();
                    NBScanMgr.UpdateNBProfiles(GetNBProfiles(networkProfileList), NBNetworkSource.WindowsProfileStore);
                    //
                    // Update Adhoc network list
                    //
                    UpdateAdhocNetworkList(networkProfileList.FindAll(o => o.AdhocNetwork));
                    break;

                case EnumNetworkEventType.sydeTix_Media_WiFi_AdhocNetworkFormed_Event:
                    // Only logged here. The formed network is reported by the state machine's
                    // OnAdhocNetworkFormed handler.
                    _log.Info("Adhoc network formed with ssid:{0}", notify.SSID);
                    break;

                default:
                    break;
            }
            
            // A new dispatcher object is built for each notification. It receives notify after any
            // rewrite above, together with this card's device info.
            new WifiAdapterEvents(_log).DispatchEvents(notify, DeviceInfo);
        }
        //
        // unregisters wifi notification for this device
        //
        public void UnRegisterWifiNotification(WiFiNotificationDelegate notify)
        {
            _nativeAdapter.UnRegisterWifiNotification(notify);
        }


        #endregion

        #region Scan Request


        //
        // starts scanning the air around your wifi card. On completion
        // the scan list can be obtained by calling GetScanList(). 
        // The scan list may be cached by the adapter
        //
        public EnumErrorCode Scan()
        {
            // if no media is linked and a non-broadcast network is to be probed,
            // scan for that network, otherwise perform a regular scan

            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            // A directed non-broadcast probe runs only when no media is linked and DoActiveScan
            // handed over a network. In every other case the native context runs a regular scan.
            if ((!IsAnyMediaLinked) && (_nonBroadcastNetworkForScan != null))
            {
                _nBScanStatus = EnumNBScanStatus.INPROGRESS;
                ret = ScanNonBroadcastNetwork(_nonBroadcastNetworkForScan, _nonBroadcastUserInfoForScan);

                // Only ERROR_SUCCESS counts as found. The raw error code is still returned, and
                // DoActiveScan maps it to a scan result.
                _nBScanStatus = (ret == EnumErrorCode.ERROR_SUCCESS) ? EnumNBScanStatus.COMPLETEDFOUND : EnumNBScanStatus.COMPLETEDNOTFOUND;
            }
            else
            {
                // Runs a regular native scan. Its result list is collected later through
                // GetScanList.
                ret = _nativeAdapter.Scan();
            }

            return ret;
        }

        //
        // returns the access point mac address (BSSID) of the given network
        //
        public string GetAccessPointMac(string networkName)
        {
            // Returns an empty string for a null or empty name, or when no scanned network has
            // that exact name. The first match wins. The call runs the full GetScanList, so it
            // also resets a pending non-broadcast probe status to IDLE.
            var mac = string.Empty;

            if (!string.IsNullOrEmpty(networkName))
            {
                var networkList = new NetworkList();

                GetScanList(ref networkList);

                var network = networkList.Find(o => o.NetworkName == networkName);

                mac = network == null ? string.Empty : network.MacAddress;
            }

            return mac;
        }

        /// <summary>
        /// Builds the list the upper layers see. It starts with the native scan list, merges ad hoc
        /// entries when that call succeeded, then adds known non-broadcast networks and at most one
        /// probed network. The native call's result is the return value, even though later steps
        /// still run after a native failure.
        /// </summary>
        public EnumErrorCode GetScanList(ref NetworkList list)
        {
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            ret = _nativeAdapter.GetWiFiNetworkList(ref list);

            if (ret == EnumErrorCode.ERROR_SUCCESS)
            { 
                // Ad hoc entries are merged only when the native list was read. This keeps stored
                // ad hoc entries out of a list that failed to load.
                GetAdhocNetworkList(ref list);
            }

            // Runs even after a native failure. It also replaces a null list with a new one, which
            // is why the state machine can pass in a null list.
            AddNBNetworks(ref list);

            // The probed network is added only when the last Scan found it. The status then goes
            // back to IDLE, so later calls do not add it again until a new probe completes.
            if (_nonBroadcastNetworkForScan != null)
            {
                if (EnumNBScanStatus.COMPLETEDFOUND == _nBScanStatus)
                {
                    _nativeAdapter.AddNBNetworkToList(_nonBroadcastNetworkForScan, _nonBroadcastUserInfoForScan, ref list);
                }
                _nBScanStatus = EnumNBScanStatus.IDLE;
            }
            return ret;
        }
       
        //
        // Called on link failure of a non-broadcast network, to probe the network
        //
        public void ReprobeNetwork(string networkName)
        {
            // A null name is ignored. Any other name is handed to the scan manager to probe again.
            if (networkName != null)
            {
                NBScanMgr.ReprobeNetwork(networkName);
            }
        }

        #endregion

        #region CONNECTION REQUEST

        //
        // initiates a connection with a network
        // on success the adapter would be in CONNECTED 
        // or ROAMING state
        //
        public EnumErrorCode Link(Network network, UserInfo userInfo)
        {
            // The argument is cast directly to WiFiNetwork, so a network of another type throws
            // InvalidCastException here, before the try block.
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;
            WiFiNetwork wifiNetwork = (WiFiNetwork)network;

            // Clearing the name first means that only a temporary profile written by this link
            // attempt is tracked for later deletion.
            _storedProfileName = string.Empty;
            // On entry to this function get adapter link
            // lock so that the possibility of OCR to be started during
            // association attempts is avoided. On way out of
            // this function, if error code is not ERROR_SUCCESS then
            // free link lock
            try
            {
                // The native link lock is taken before any association work. On success it stays
                // held when this method returns. The finally block releases it only when the
                // result is not ERROR_SUCCESS, including after an exception, which the catch turns
                // into ERROR_FAIL.
                _nativeAdapter.SetAdapterLinkLock(true);

                // The 802.1x check comes first, so an 802.1x network goes to the campus path even
                // in Independent mode. Of the rest, Independent mode goes to the ad hoc path and
                // any other mode to the regular path.
                ret = (wifiNetwork.Is8021x) ?
                    LinkToCampusNetwork(network as WiFiNetwork, userInfo) :
                    (wifiNetwork.NetworkMode == EnumNetworkMode.Independent ?
                      LinkToAdhocNetwork(network, userInfo) :
                      LinkToRegularNetwork(network, userInfo)
                    );
            }
            catch (Exception e)
            {
                ret = EnumErrorCode.ERROR_FAIL;
                _log.Error(e);
            }
            finally
            {
                if (ret != EnumErrorCode.ERROR_SUCCESS)
                {
                    _nativeAdapter.SetAdapterLinkLock(false);
                }
            }

            return ret;
        }
        
        //
        // resets network interface bound to this NIC
        //
        private void ResetNetworkInterface(string caller)
        {
            // Resets the interface only when the device info is a LANDeviceInfo. For other info
            // types it does nothing. The public parameterless overload further down resets through
            // the native context instead.
            LANDeviceInfo lanDeviceInfo = DeviceInfo as LANDeviceInfo;

            if (lanDeviceInfo != null)
            {
                lanDeviceInfo.ResetNetworkInterface(caller);
            }
        }

        //
        // private helper method to link to an adhoc network
        //
        private EnumErrorCode LinkToAdhocNetwork(Network network, UserInfo userInfo)
        {
            // The helper is chosen by Windows version. The interface is reset afterwards whether
            // or not the link succeeded, and the helper's error code is returned.
            EnumErrorCode error = WinVersion.VistaOrAbove ? LinkToAdhocOnVistaOrAbove(network, userInfo)
                : LinkToAdhocOnXP(network, userInfo);

            ResetNetworkInterface("WifiAdapter.LinkToAdhocNetwork");

            return (error);
        }

        //
        // private helper method to link to an adhoc network on XP
        //
        private EnumErrorCode LinkToAdhocOnXP(Network network, UserInfo userInfo)
        {
            EnumErrorCode error = EnumErrorCode.ERROR_SUCCESS;
            //Suffix added to adhoc network name to create the profile.
            string adhocNetProfileName = string.Format("{0}-adhoc", network.NetworkName);

            // On XP the profile name is the network name with "-adhoc" appended, so "Lab" gives
            // "Lab-adhoc". When that profile is missing, SetRegularProfile writes one and its
            // returned name is not used. Association always uses the suffixed name and runs only
            // when no error came back.
            if (!IsProfileExist(adhocNetProfileName))
            {
                string profileName;
                error = SetRegularProfile(network, userInfo, out profileName);
            }
            if (error == EnumErrorCode.ERROR_SUCCESS)
            {
                error = _nativeAdapter.Associate(adhocNetProfileName);
            }

            return (error);
        }

        //
        // private helper method to link to an adhoc network on Vista or Win7
        //
        private EnumErrorCode LinkToAdhocOnVistaOrAbove(Network network, UserInfo userInfo)
        {
            EnumErrorCode error;

            error = EnumErrorCode.ERROR_SUCCESS;
            // On Vista and later, an existing profile named after the network is used directly.
            // Otherwise a profile XML is built and the network is joined without storing a profile
            // here.
            if (IsProfileExist(network.NetworkName))
            {
                error = _nativeAdapter.Associate(network.NetworkName);
            }
            else
            {
                var adhocNetwork = network as WiFiNetwork;

                //Get the security type of the network from the scan list
                var networkList = new NetworkList();
                
                // The security type is copied from the matching scan entry onto the caller's
                // network object, which this method changes in place. When there is no match or
                // the scan list is empty, the caller's value stays.
                _nativeAdapter.GetWiFiNetworkList(ref networkList);
                if (networkList.Count > 0)
                {
                    WiFiNetwork currentNetwork = (WiFiNetwork)networkList.Find(o => o.NetworkName == network.NetworkName);
                    if (currentNetwork != null)
                    {
                        adhocNetwork.SecurityType = currentNetwork.SecurityType;
                    }
                }

                //Check if wep key has been provided or not for wep open and wep shared
                if ((adhocNetwork.SecurityType != OpenSecurityType) &&
                    (string.IsNullOrEmpty(userInfo.KeyInfo.Key)))
                {
                    // Any security type other than open needs a key. Because && evaluates left to
                    // right, userInfo.KeyInfo is read only for secured networks. A secured network
                    // with a null or empty key gets ERROR_WIFI_BAD_PROFILE and no association is
                    // tried.
                    error = EnumErrorCode.ERROR_WIFI_BAD_PROFILE;
                }
                else
                {
                    // The profile XML is built from the network, with its updated security type,
                    // and the user info, then passed to the native join-only ad hoc call.
                    var adhocXmlProfile = new NativeWifiProfileXml(adhocNetwork, userInfo);
                    string xmlProfileString = adhocXmlProfile.ToXml();
                    error = _nativeAdapter.AssociateToAdhocAsJoinOnly(adhocNetwork.NetworkName, xmlProfileString);
                }
            }
            return (error);
        }


        //
        // private helper method to link to a non campus network 
        // security enabled or not
        //
        private EnumErrorCode LinkToRegularNetwork(Network network, UserInfo userInfo)
        {
            // An existing profile named after the network is reused as is. Otherwise
            // SetRegularProfile writes one, and its name becomes the profile to associate with.
            EnumErrorCode error = EnumErrorCode.ERROR_SUCCESS;

            string profileName = null;

            // If an profile exists then try to use it.
            if (IsProfileExist(network.NetworkName))
            {
                profileName = network.NetworkName;
            }
            // else
            // create a new profile and associate
            else
            {
                error = SetRegularProfile(network, userInfo, out profileName);
                if (error == EnumErrorCode.ERROR_SUCCESS)
                {
                    // Only a profile created for a network with a DirectorySource is remembered in
                    // _storedProfileName, so that DeleteStoredProfile can remove it after a
                    // disconnect or DropLink. Profiles created for other networks stay in the
                    // store.
                    WiFiNetwork wifiNetwork = network as WiFiNetwork;
                    if (!string.IsNullOrEmpty(wifiNetwork.DirectorySource))
                    {
                        _storedProfileName = profileName;
                    }
                }
            }

            if (error == EnumErrorCode.ERROR_SUCCESS)
            {
                // Association runs only when no error came up while a profile was chosen or
                // written.
                error = _nativeAdapter.Associate(profileName);
            }
            // The interface is reset after every attempt, successful or not.
            ResetNetworkInterface("WifiAdapter.Link");
            return error;
        }

        //
        // private helper method to get the campus network profile and the campus connection method data from store 
        //
        private EnumErrorCode GetConfiguredCampusConData(WiFiNetwork wifiNetwork, ref CampusNetworkProfile cnProfile, ref CampusConMethod campusConMethod)
        {
            // The result stays ERROR_CAMPUS_PROFILE_NOT_AVAILABLE unless both the network profile and its
            // connection method are found.
            EnumErrorCode ret = EnumErrorCode.ERROR_CAMPUS_PROFILE_NOT_AVAILABLE;
            // Both outputs are replaced with fresh objects even when nothing is found, so callers
            // never see their old contents.
            cnProfile = new CampusNetworkProfile();
            campusConMethod = new CampusConMethod();

            // The local campus store is checked first, and the connection method named by the
            // stored profile is then looked up. When the profile exists but its method does not,
            // the directory file is not tried.
            if (WifiUtils.GetCampusWiFiData(wifiNetwork.NetworkName, ref cnProfile))
            {
                if (WifiUtils.GetCampusConMethod(cnProfile.ConnectionMethod, ref campusConMethod))
                {
                    ret = EnumErrorCode.ERROR_SUCCESS;
                }
            }
            else if (!string.IsNullOrEmpty(wifiNetwork.DirectorySource))
            {
                // The directory is used only when the local store has no entry and the network
                // names a directory file. The asserts report a missing file or entry, but the code
                // still goes on using getResult.
                bool fileExists = File.Exists(wifiNetwork.DirectorySource);
                Logic.Assert(fileExists, "Directory file doesn't exists at location {0}", wifiNetwork.DirectorySource);
                bool getResult = WifiUtils.GetCampusWiFiFromDirectory(wifiNetwork.NetworkName, wifiNetwork.DirectorySource, ref cnProfile);
                Logic.Assert(getResult, "Failed to get WiFi entry point from directory Location {0}", wifiNetwork.DirectorySource);
                if (getResult)
                {
                    // In the directory, the connection method is found by the network's
                    // AuthProcedureName, not by the profile's ConnectionMethod field.
                    getResult = WifiUtils.GetCampusConnMethodFromDirectory(wifiNetwork.AuthProcedureName, wifiNetwork.DirectorySource, ref campusConMethod);
                    if (getResult)
                    {
                        ret = EnumErrorCode.ERROR_SUCCESS;
                    }
                    else
                    {
                        this._log.Error("Failed to get campus connection method from Directory Location -{0}", wifiNetwork.DirectorySource);
                    }
                }
            }

            return ret;
        }

        //
        // public method to start connection sharing for a given network name and a NIC name
        //
        public EnumSCError SetConnectionBridge(SharedConnectionNetworkProfile profile, GenericAdapter targetAdapter, string enetAdapterName)
        {
            // A new connection-sharing manager is built for each call on top of the native
            // context. Any exception is logged and reported as EnumSCError.Failed.
            try
            {
                ICSMgr icsMgr = new ICSMgr(_nativeAdapter);

                return icsMgr.StartConnectionSharing(profile, targetAdapter, enetAdapterName);
            }
            catch (Exception e)
            {
                _log.Error(e);
                return EnumSCError.Failed;
            }
        }

        //
        // public method to start close connection sharing for a given network name and a NIC name
        //
        public void CloseConnectionBridge(SharedConnectionNetworkProfile profile, GenericAdapter targetAdapter)
        {
            try
            {
                // Same pattern as SetConnectionBridge. Exceptions are logged and not passed to the
                // caller.
                ICSMgr icsMgr = new ICSMgr(_nativeAdapter);
                icsMgr.StopConnectionSharing(profile, targetAdapter);
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }


        //
        // private function for setting a plain vanilla profile (with or without security) 
        // that can be used to connect
        //
        private EnumErrorCode SetRegularProfile(Network network, UserInfo userInfo, out string profileName)
        {
            // profileName stays null on every failure path. A caller can therefore tell whether a
            // profile was written by checking the name as well as the code.
            profileName = null;
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            WiFiNetwork wifiNetwork = network as WiFiNetwork;

            NativeWifiProfileXml xmlProfile = new NativeWifiProfileXml(wifiNetwork, userInfo);
            // WPA and WPA2 networks are rejected with ERROR_WIFI_BAD_PROFILE, so no profile is
            // written for them here.
            if ((xmlProfile.SecurityMode == SecurityModeEnum.SEC_WPA2) || (xmlProfile.SecurityMode == SecurityModeEnum.SEC_WPA))
            {
                // Because of this check, LinkToRegularNetwork and
                // DetectNonBroadcastNetworkWithAssociation write new profiles only for the other
                // security modes.
                ret = EnumErrorCode.ERROR_WIFI_BAD_PROFILE;
            }
            else if (string.IsNullOrEmpty(xmlProfile.ToXml()))
            {
                // An empty profile XML means no usable profile could be built from the network and
                // user info.
                ret = EnumErrorCode.ERROR_WIFI_PROFILE_NOT_AVAILABLE;
            }
            else
            {
                // The returned name is the SSID from the XML. The result is whatever the native
                // SetProfile call returns.
                profileName = xmlProfile.SSID;
                ret = _nativeAdapter.SetProfile(xmlProfile);
            }

            return ret;
        }

        //
        // private function for using profile created from campus con methods and campus environment (enterprise networks) 
        // the user needs to pass credential so that the profile can be used to connect
        //
        private EnumErrorCode SetCampusProfile(WiFiNetwork network, UserInfo userInfo, out string profileName)
        {
            // First finds the profile and connection method in the local store or the directory,
            // then writes the native profiles. On success profileName becomes the stored profile's
            // name, which is the same value SetCampusProfileXML already returned.
            CampusConMethod campusConMethod = null;
            CampusNetworkProfile cnProfile = null;

            profileName = null;
            EnumErrorCode ret = GetConfiguredCampusConData(network, ref cnProfile, ref campusConMethod);
            if (EnumErrorCode.ERROR_SUCCESS == ret)
            {
                ret = SetCampusProfileXML(network, userInfo, out profileName, cnProfile, campusConMethod);
                if (EnumErrorCode.ERROR_SUCCESS == ret)
                {
                    profileName = cnProfile.ProfileName;
                }
            }

            return ret;
        }

        //
        // private function for using profile created from campus con methods and campus environment (enterprise networks) 
        // the user needs to pass credential so that the profile can be used to connect
        //
        private EnumErrorCode SetCampusProfileXML(WiFiNetwork network, UserInfo userInfo, out string profileName,
                CampusNetworkProfile cnProfile, CampusConMethod campusConMethod)
        {
            // Flow: build a connection helper, get the profile XML and the user profile XML, store
            // the profile in the per-user or machine-wide context, then write user credentials.
            // Each step runs only after the previous one succeeded.
            profileName = null;

            string campusNetworkXml = string.Empty;
            string campusNetworkUserProfileXml = string.Empty;
            CampusConnectionHelper connHelper;
            // The factory picks a helper for the profile and method. A failure here is returned at
            // once.
            EnumErrorCode ret = CampusConnectionHelperFactory.CreateInstance(cnProfile, campusConMethod, out connHelper);

            if (EnumErrorCode.ERROR_SUCCESS == ret)
            {
                //
                // fetch all details
                //
                ret = WifiUtils.GetNativeProfileXmls(connHelper, campusConMethod, userInfo, ref campusNetworkXml, ref campusNetworkUserProfileXml);
                if (EnumErrorCode.ERROR_SUCCESS == ret)
                {
                    // The name is set as soon as the XMLs exist, so it is still set when writing
                    // the profile or the user information fails later.
                    profileName = cnProfile.ProfileName;

                    //
                    // Set the user profile in native API
                    //
                    string username = CurrentUserUtils.GetCurrentLoggedInUsername();
                    // A profile is written in the per-user context only when a user is logged in
                    // and the method's AuthenticationMode is exactly "User". In all other cases it
                    // goes to the machine-wide context.
                    if (!string.IsNullOrEmpty(username) && ("User" == campusConMethod.AuthenticationMode))
                    {
                        ret = _nativeUserAdapter.SetProfile(campusNetworkXml, username);
                    }
                    else
                    {
                        ret = _nativeAdapter.SetProfile(campusNetworkXml);
                    }

                    //
                    // if profile set then set user info for specified authentication
                    //
                    if (EnumErrorCode.ERROR_SUCCESS == ret)
                    {
                        // An empty user profile XML is not an error. It is only logged, and the
                        // result stays ERROR_SUCCESS.
                        if (campusNetworkUserProfileXml.Length > 0)
                        {
                            ret = SetUserInformation(connHelper, cnProfile, campusConMethod, campusNetworkUserProfileXml);
                            if (EnumErrorCode.ERROR_SUCCESS == ret)
                            {
                                ret = EnumErrorCode.ERROR_SUCCESS;
                            }
                            else
                            {
                                // A bad-profile answer at the credential step is reported as wrong
                                // or missing credentials, which is the code callers handle for
                                // credential problems.
                                if (EnumErrorCode.ERROR_WIFI_BAD_PROFILE == ret)
                                {
                                    ret = EnumErrorCode.ERROR_CAMPUS_WRONG_OR_MISSING_CREDENTIALS;
                                }
                                _log.Error("SetUserInformation failed");
                            }
                        }
                        else
                        {
                            _log.Info("UserProfile Xml not available");
                        }
                    }
                    else
                    {
                        _log.Error("Set profile failed, the profile xml is corrupted, error code returned = {0}", ret);
                        // this error is returned when the config file was corrupted (XP)
                        // detect this error, and check if kb958071 is installed, if if not installed return proper error
                        if (EnumErrorCode.ERROR_WIFI_BAD_PROFILE == ret)
                        {
                            // This branch applies only to Windows 5.1 build 2600. On any other
                            // version the bad-profile code is returned unchanged.
                            Version windowsVersion = System.Environment.OSVersion.Version;
                            if (5 == windowsVersion.Major && 1 == windowsVersion.Minor && 2600 == windowsVersion.Build)
                            {
                                // XP
                                if (EnumKBInstalled.No == WifiUtils.IsKB958071Installed())
                                {
                                    // When the hotfix is reported missing, a dedicated error code
                                    // is returned. When it is present or its state cannot be told
                                    // as missing, ERROR_FAIL is returned.
                                    _log.Info("Hotfix KB958071 is not installed on machine.");
                                    ret = EnumErrorCode.ERROR_CAMPUS_HOTFIX_KB958071_NOT_FOUND;
                                }
                                else
                                {
                                    // currently we have no way of handling this error.
                                    ret = EnumErrorCode.ERROR_FAIL;
                                }
                            }
                        }
                    }
                }
                else
                {
                    _log.Error("Failed to get the profile for the campus connection Method = {0}" , ret);
                }
            }

            return ret;

        }

        //
        // Non-Broadcast network import helper
        //
        private void AddNBNetworks(ref NetworkList networkList)
        {
            // A null list is replaced with a new one, and callers see the new list through ref.
            if (null == networkList)
            {
                networkList = new NetworkList();
            }
            // Each non-broadcast network the manager knows about is appended in the manager's
            // order, unless the list already contains it by the list's Contains check. This keeps
            // entries from being added twice when a list passes through here more than once.
            List<Network> nbNetworks = NBScanMgr.GetNonBroadcastNetworks();

            if (nbNetworks != null && nbNetworks.Count > 0)
            {
                foreach (Network network in nbNetworks)
                {
                    if (!networkList.Contains(network))
                    {
                        networkList.Add(network);
                        _log.Verbose("Non-Broadcast network shown to the user : {0}", network.NetworkName);
                    }
                }
            }
        }


        //Need to update the current in memory Adhoc network signal strength.
        private void SetAdhocNetworkSignalStrength(string networkName, int signalStrength)
        {
            // Runs under the list lock. Only the first entry with this exact name is updated, and
            // an unknown name is ignored.
            lock (_adhocNetworksList)
            {
                Network currentAdhocNetwork = _adhocNetworksList.Find(o => o.NetworkName == networkName);
                if (null != currentAdhocNetwork)
                {
                    currentAdhocNetwork.SignalStrength = signalStrength;
                }
            }
        }


        /// <summary>
        /// Under the lock, each given profile replaces every entry with its SSID by a fresh entry
        /// built from the profile. Entries whose SSID is absent from a non-empty list stay. A null
        /// or empty list clears the whole ad hoc list.
        /// </summary>
        private void UpdateAdhocNetworkList(List<NetworkProfile> adhocNetworkProfiles)
        {
            lock (_adhocNetworksList)
            {
                if (adhocNetworkProfiles != null && adhocNetworkProfiles.Count > 0)
                {
                    foreach (var networkProfile in adhocNetworkProfiles)
                    {
                        _adhocNetworksList.RemoveAll(o => o.NetworkName == networkProfile.SSID);
                        _adhocNetworksList.AddNetwork(GetAdhocNetworkObject(networkProfile));
                    }
                }
                else
                {
                    _adhocNetworksList.Clear();
                }
            }
        }

        /// <summary>
        /// Adds a stored ad hoc entry only when the list has no network with that name. A network
        /// the scan already reported keeps its scanned entry in place of the stored one, whose
        /// strength is 0.
        /// </summary>
        private void GetAdhocNetworkList(ref NetworkList netList)
        {
            lock (_adhocNetworksList)
            {
                foreach (var network in _adhocNetworksList)
                {
                    Network currentNetwork = netList.Find(o => o.NetworkName == network.NetworkName);

                    if (null == currentNetwork)
                    {
                        netList.AddNetwork(network);
                    }
                }
            }
        }

        //
        // Load all adhoc wifi networks configured on the machine. Does not use the networks configured in the UDM
        //
        private void LoadAdhocNetworkProfiles()
        {
            // The profile-list call's result code is not checked. A failed listing leaves the new
            // empty list, and then nothing is loaded.
            List<string> profileList = new List<string>();
            GetProfiles(ref profileList);

            if (profileList != null)
            {
                // A single NetworkProfile variable is reused. GetProfile assigns a new object to
                // it on each successful read, and only profiles whose connection type was IBSS are
                // added to the list.
                lock (_adhocNetworksList)
                {
                    NetworkProfile netProf = new NetworkProfile();

                    foreach (string netProfileName in profileList)
                    {
                        GetProfile(netProfileName, ref netProf);
                        if (netProf.AdhocNetwork)
                        {
                            WiFiNetwork currentNetwork = GetAdhocNetworkObject(netProf);

                            _adhocNetworksList.AddNetwork(currentNetwork);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each byte becomes two lowercase hex digits joined by colons, so bytes 0x0A and 0xFF give
        /// "0a:ff". A null or empty array gives an empty string.
        /// </summary>
        private string GetFormattedMacAddress(byte[] macBytes)
        {
            if (macBytes != null && macBytes.Length > 0)
            {
                return string.Join(":",  macBytes.Select(o => o.ToString("x2")).ToArray());
            }
            return string.Empty;
        }

        private WiFiNetwork GetAdhocNetworkObject(NetworkProfile netProfile)
        {
            // Builds a list entry for a stored ad hoc profile. Its signal strength is 0 until
            // SetAdhocNetworkSignalStrength or a scan entry replaces it.
            WiFiNetwork currentNetwork = new WiFiNetwork();
            currentNetwork.NetworkName = netProfile.SSID;
            currentNetwork.SignalStrength = 0;
            currentNetwork.SecurityType = WifiUtils.GetSecurityValue(netProfile.SecurityType, netProfile.EncryptionType);
            // Any security value other than OpenSecurityType, which is 1, marks the entry as
            // secured.
            currentNetwork.SecurityEnabled = (currentNetwork.SecurityType != OpenSecurityType) ? true : false; 
            // The MAC address shown is this card's own adapter MAC. This needs
            // AdapterAddressProperties to be non-null.
            currentNetwork.MacAddress = GetFormattedMacAddress(this.AdapterAddressProperties.AdapterMACAddress.GetAddressBytes());
            currentNetwork.AllowConnect = true;
            currentNetwork.ProfileName = netProfile.ProfileName;
            currentNetwork.NetworkMode = EnumNetworkMode.Independent;
            currentNetwork.DeviceID = _nativeAdapter.DeviceGuid;

            return currentNetwork;
        }



        //
        // private helper method to link to a 8021x enabled network
        //
        private EnumErrorCode LinkToCampusNetwork(WiFiNetwork network, UserInfo userInfo)
        {
            // Choice of path: a Group Policy profile is used as it stands; otherwise configured
            // campus data drives a full campus link; otherwise an existing profile is used;
            // otherwise the link fails. Exceptions become ERROR_FAIL.
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            try
            {
                //
                // check if the 8021x info is available, create profile or raise joystick
                //
                WlanProfileFlags flags;
                bool isPresent = IsProfileExist(network.NetworkName, out flags);
                // The flag test masks out the Group Policy bit, so other flags set on the profile
                // do not affect the choice.
                if (isPresent && (WlanProfileFlags.GroupPolicy == (flags & WlanProfileFlags.GroupPolicy)))
                {
                    //
                    // use the group policy profile
                    //
                    ret = this.LinkUsingExternalProfile(network);
                }
                else
                {
                    CampusConMethod campusConMethod = null;
                    CampusNetworkProfile cnProfile = null;
                    ret = this.GetConfiguredCampusConData(network, ref cnProfile, ref campusConMethod);
                    if (EnumErrorCode.ERROR_SUCCESS == ret)
                    {
                        // link to the actual campus network
                        ret = this.LinkToConfiguredCampusNetwork(network, cnProfile, campusConMethod, userInfo);
                    }
                    else
                    {
                        // Used when no campus data is configured but a profile without the Group
                        // Policy flag already exists in the store.
                        if (isPresent)  // use prexisting profile
                        {
                            ret = this.LinkUsingExternalProfile(network);
                        }
                        else
                        {
                            // In this case ret keeps ERROR_CAMPUS_PROFILE_NOT_AVAILABLE from
                            // GetConfiguredCampusConData.
                            _log.Error("No Campus Profile exists to connect");
                        }
                    }
                }

            }
            catch (Exception e)
            {
                ret = EnumErrorCode.ERROR_FAIL;
                _log.Error(e);
            }

            return ret;
        }

        //
        // dispatches wifi adapter related events
        //
        public override void Notify(DeviceEventArg notify)
        {
            // Device events use the same dispatch path as native notifications in NotifyMe.
            new WifiAdapterEvents(_log).DispatchEvents(notify, DeviceInfo);
        }

        public EnumErrorCode DropLink(bool rememeberToRestoreProfile)
        {
            // Stops any external-communication handler and forgets the campus method, then
            // disconnects, resets the interface and deletes the temporary profile. When asked, it
            // also records the connected profile for a later auto-connect restore. The
            // disassociate result is returned.
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            // stop the active OCR handler if any
            if (_ocrCommHdlr != null && _ocrCommHdlr.IsStarted)
            {
                _ocrCommHdlr.Stop();
                _ocrCommHdlr = null;
            }

            // reset adapter
            _campusConnectionMethod = null;

            // Both values must be read before Disassociate. IsNetworkPersistanceNeeded and
            // NetworkName look up the SSID that is connected now, which is gone afterwards.
            bool needToPersistNetwork = rememeberToRestoreProfile && IsNetworkPersistanceNeeded();
            string connectedNetworkName = NetworkName;
            ret = _nativeAdapter.Disassociate();

            ResetNetworkInterface("WifiAdapter.DropLink");

            // Removes a profile this adapter wrote for a directory-sourced network, so it does not
            // stay in the store after the disconnect.
            DeleteStoredProfile();
            if (needToPersistNetwork)
            {
                // The profile is recorded in the registry with ConnectionMode "auto", and its
                // auto-connect flag is then turned off. The flag stays off until
                // RestoreWiFiNetworks sets it back from that record.
                PersistNetworkForRestore(connectedNetworkName);
                SetProfileAutoConnect(connectedNetworkName, false);
            }

            return ret;
        }

        private bool IsNetworkPersistanceNeeded()
        {
            // Returns true only when no temporary profile is pending and the connected network has
            // a profile without the Group Policy flag whose auto-connect setting was read as on. A
            // failed profile read gives false, because the success check comes before the flag.
            bool ret = false;

            // should the profile be remembered to restore
            if (String.IsNullOrEmpty(_storedProfileName))
            {
                string connectedNetworkName = NetworkName;
                WlanProfileFlags flags;
                if (IsProfileExist(connectedNetworkName, out flags) && ((flags & WlanProfileFlags.GroupPolicy) != WlanProfileFlags.GroupPolicy))
                {
                    bool autoConnect;
                    ret = ((EnumErrorCode.ERROR_SUCCESS == GetProfileAutoConnect(connectedNetworkName, out autoConnect)) && autoConnect);
                }
            }
            return ret;
        }
        public bool IsProfileExist(string profileName)
        {
            // Checks only the native profile store, by exact profile name.
            return _nativeAdapter.IsProfileExists(profileName);
        }

        public bool IsProfileExist(string profileName, out WlanProfileFlags flags)
        {
            // The flags output is what callers test for the Group Policy bit.
            return _nativeAdapter.IsProfileExists(profileName, out flags);
        }

        public EnumErrorCode SetProfile(NetworkProfile profile)
        {
            // The non-broadcast bookkeeping runs before the profile is written and whether or not
            // the write succeeds. The SSID is always removed first, then added back only when the
            // profile is non-broadcast.
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            // delete reference of it from non broadcast networks
            NBScanMgr.Remove(profile.SSID, EnumNetworkProfileType.Personal);

            // delete non broadcast network completely
            WifiUtils.DeleteNonBroadcastNetwork(profile.SSID);

            // if need to make entry in non broadcast network, insert in collection
            if (profile.NonBroadcast)
            {
                NBScanMgr.Add(profile.SSID, EnumNetworkProfileType.Personal);

                // need to start tracking
                WifiUtils.SaveNonBroadcastNetwork(profile.SSID);
            }

            // The store is written from XML generated out of the profile. The ad hoc list is
            // updated only after a successful write.
            ret = _nativeAdapter.SetProfile(new NativeWifiProfileXml(profile));

            if (ret == EnumErrorCode.ERROR_SUCCESS)
            {
                // The old entry is removed by matching network names against ProfileName. For an
                // ad hoc profile, a new entry is added and the native context creates the network.
                // The creation result then becomes the return value.
                lock (_adhocNetworksList)
                {
                    _adhocNetworksList.RemoveAll(o => o.NetworkName == profile.ProfileName);

                    if (profile.AdhocNetwork)
                    {
                        WiFiNetwork network = GetAdhocNetworkObject(profile);
                        _adhocNetworksList.AddNetwork(network);

                        ret = _nativeAdapter.CreateAdhocNetwork(profile.ProfileName);
                    }
                }
            }

            return ret;

        }

        public EnumErrorCode DeleteStoredProfile()
        {
            // delete any stored prior to a successful join
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            // The name is cleared only when the delete succeeds, so a failed delete is tried again
            // on the next disconnect or DropLink. DeleteProfile reports success for a Group Policy
            // profile without deleting it, which also clears the name.
            if (!String.IsNullOrEmpty(_storedProfileName))
            {
                ret = this.DeleteProfile(_storedProfileName);
                if (EnumErrorCode.ERROR_SUCCESS == ret)
                {
                    _storedProfileName = string.Empty;
                }
            }

            return ret;
        }

        //
        // deletes a profile stored in windows wifi store 
        //
        public EnumErrorCode DeleteProfile(string profileName)
        {
            // The profile is read before it is deleted because its NonBroadcast and AdhocNetwork
            // flags decide the cleanup afterwards. They could not be read once the profile is
            // gone. The cleanup runs even when the native delete returned an error, and that
            // delete result is what is returned.
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            WlanProfileFlags flags;
            // A group-policy profile is left in place, and the call still returns success. A
            // missing profile returns ERROR_WIFI_PROFILE_NOT_AVAILABLE.
            if (IsProfileExist(profileName, out flags))
            {
                // remove only if profile is not a group policy profile
                if ((flags & WlanProfileFlags.GroupPolicy) != WlanProfileFlags.GroupPolicy)
                {
                    NetworkProfile profile = new NetworkProfile();
                    ret = GetProfile(profileName, ref profile);
                    if (ret == EnumErrorCode.ERROR_SUCCESS)
                    {
                        ret = _nativeAdapter.DeleteProfile(profileName);
                        if (profile.NonBroadcast)
                        {
                            NBScanMgr.Remove(profileName, EnumNetworkProfileType.Personal);
                            WifiUtils.DeleteNonBroadcastNetwork(profileName);
                        }

                        if (profile.AdhocNetwork)
                        {
                            lock (_adhocNetworksList)
                            {
                                _adhocNetworksList.RemoveAll(o => o.NetworkName == profile.SSID);
                            }
                        }

                    }
                }
            }
            else
            {
                ret = EnumErrorCode.ERROR_WIFI_PROFILE_NOT_AVAILABLE;
            }

            return ret;
        }

        public EnumErrorCode RestartScan()
        {
            return EnumErrorCode.ERROR_SUCCESS;
        }

        public EnumErrorCode GetProfiles(ref List<String> list)
        {
            // Fills the list with the names of the profiles in the native store.
            return (_nativeAdapter.GetProfiles(ref list));
        }

        public EnumErrorCode GetProfile(string profileName, ref NetworkProfile profile)
        {
            // Reads the profile XML from the native store and turns it into a NetworkProfile. On
            // success the caller's profile is replaced by a new object. On any failure it is left
            // as it was.
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            string profileXml = null;
            
            ret = _nativeAdapter.GetProfile(profileName, out profileXml);

            if (ret == EnumErrorCode.ERROR_SUCCESS)
            {
                //Create the XML document
                XmlDocument doc = new XmlDocument();
                // With no resolver, the parser does not load external DTDs or entities that the
                // profile XML refers to.
                doc.XmlResolver = null;
                //Load the xml string into the document
                try
                {
                    doc.LoadXml(profileXml);
                }
                catch
                {
                    // Profile XML that does not parse is reported as ERROR_WIFI_BAD_PROFILE, and
                    // the profile is left unchanged.
                    return EnumErrorCode.ERROR_WIFI_BAD_PROFILE;
                }
                //Gets the values of the Network Name and assign it to NetworkInfo instance.

                profile = ReadNetworkProfileValues(doc);

                // Before Vista, the non-broadcast flag comes from the tracking kept by WifiUtils
                // rather than from the profile XML.
                if (!WinVersion.VistaOrAbove)
                {
                    profile.NonBroadcast = WifiUtils.IsNonBroadcastNetwork(profileName);
                }
            }
            return ret;
        }

        public List<string> GetNBProfiles()
        {
            // Reads every profile from the store, then keeps the non-broadcast ones.
            return GetNBProfiles(GetAllNetworkProfiles());
        }

        private List<string> GetNBProfiles(List<NetworkProfile> networkProfileList)
        {
            // Returns profile names, not SSIDs, of profiles whose NonBroadcast flag is set.
            return networkProfileList.Where(o => o.NonBroadcast).Select(o => o.ProfileName).ToList();
        }

        //
        // private helper method to get all network profiles
        //
        private List<NetworkProfile> GetAllNetworkProfiles()
        {
            // Profiles that cannot be read are skipped, and a failed listing gives an empty list.
            // The loop variable called ssid holds a profile name.
            List<NetworkProfile> networkProfiles = new List<NetworkProfile>();
            var profileList = new List<string>();

            if (this._nativeAdapter.GetProfiles(ref profileList) == EnumErrorCode.ERROR_SUCCESS)
            {
                foreach (string ssid in profileList)
                {
                    var netProf = new NetworkProfile();

                    if (GetProfile(ssid, ref netProf) == EnumErrorCode.ERROR_SUCCESS)
                    {
                        networkProfiles.Add(netProf);
                    }
                }
            }

            return networkProfiles;
        }


        /// <summary>
        /// Read all the required elements from the profile xml into NetworkProfile
        /// </summary>
        /// <param name="profileXml"></param>
        /// <returns></returns>
        private NetworkProfile ReadNetworkProfileValues(XmlDocument profileXml)
        {
            // Fields whose element is missing keep the NetworkProfile default or the explicit
            // default set below. An exception, such as a key index that is not a number, is
            // logged, and the fields filled so far are returned.
            NetworkProfile netProfile = new NetworkProfile();

            try
            {
                var xnsMgr = new XmlNamespaceManager(profileXml.NameTable);
                // Profile elements live in this namespace. Every XPath below uses the wp prefix
                // because unprefixed names would match nothing.
                xnsMgr.AddNamespace("wp", "http://www.microsoft.com/networking/WLAN/profile/v1");
                XmlNode xmlNode;

                //  Profile Name
                xmlNode = profileXml.SelectSingleNode("//wp:WLANProfile/wp:name", xnsMgr);
                // Empty elements are treated as missing and leave the property unset.
                if (xmlNode != null && xmlNode.InnerText != String.Empty)
                {
                    netProfile.ProfileName = xmlNode.InnerText;
                }

                // get network name
                xmlNode = profileXml.SelectSingleNode("//wp:SSID/wp:name", xnsMgr);
                if (xmlNode != null && xmlNode.InnerText != String.Empty)
                {
                    netProfile.SSID = xmlNode.InnerText;
                }
                // A missing sharedKey element gives an empty key, not null.
                xmlNode = profileXml.SelectSingleNode("//wp:sharedKey/wp:keyMaterial", xnsMgr);
                if (xmlNode != null)
                {
                    netProfile.NetworkKey = xmlNode.InnerText;
                }
                else
                {
                    netProfile.NetworkKey = String.Empty;
                }
                // The first keyIndex anywhere in the document is taken as is. The more specific
                // read under security further down overwrites it with a one-based value.
                xmlNode = profileXml.SelectSingleNode("//wp:keyIndex", xnsMgr);
                if (xmlNode != null)
                {
                    netProfile.KeyIndex = Convert.ToInt32(xmlNode.InnerText);
                }
                else
                {
                    netProfile.KeyIndex = 0;
                }

                // connection mode
                xmlNode = profileXml.SelectSingleNode("//wp:WLANProfile/wp:connectionMode", xnsMgr);
                // Only the exact text "manual" turns auto-connect off. A missing element or any
                // other value leaves it on.
                if (xmlNode != null && xmlNode.InnerText.CompareTo("manual") == 0)
                {
                    netProfile.AutoConnect = false;
                }
                else
                {
                    netProfile.AutoConnect = true;
                }

                // non broadcast
                xmlNode = profileXml.SelectSingleNode("//wp:SSIDConfig/wp:nonBroadcast", xnsMgr);
                // Only the exact lowercase "true" marks the profile as non-broadcast.
                if (xmlNode != null && xmlNode.InnerText.CompareTo("true") == 0)
                {
                    netProfile.NonBroadcast = true;
                }
                else
                {
                    netProfile.NonBroadcast = false;
                }

                // connection type
                xmlNode = profileXml.SelectSingleNode("//wp:connectionType", xnsMgr);
                // "IBSS" in any letter case marks the profile as ad hoc. Otherwise the flag keeps
                // its default.
                if (xmlNode != null && !string.IsNullOrEmpty(xmlNode.InnerText) && xmlNode.InnerText.ToUpper() == "IBSS")
                {
                    netProfile.AdhocNetwork = true;
                }

                // get authentication mode
                xmlNode = profileXml.SelectSingleNode("//wp:authEncryption/wp:authentication", xnsMgr);
                // Raw authentication and encryption strings. GetAdhocNetworkObject turns them into
                // a numeric security value through WifiUtils.GetSecurityValue.
                if (xmlNode != null && xmlNode.InnerText != String.Empty)
                {
                    netProfile.SecurityType = xmlNode.InnerText;
                }

                // get encryption
                xmlNode = profileXml.SelectSingleNode("//wp:authEncryption/wp:encryption", xnsMgr);
                if (xmlNode != null && xmlNode.InnerText != String.Empty)
                {
                    netProfile.EncryptionType = xmlNode.InnerText;
                }

                // key index
                xmlNode = profileXml.SelectSingleNode("//wp:security/wp:keyIndex", xnsMgr);
                if (xmlNode != null && xmlNode.InnerText != String.Empty)
                {
                    // The stored key index is zero-based and is kept one-based here, so an element
                    // value of 0 gives KeyIndex 1.
                    netProfile.KeyIndex = Convert.ToInt32(xmlNode.InnerText) + 1;
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return netProfile;
        }

        public EnumErrorCode DetectNonBroadcastNetworkWithScan(string ssid)
        {
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;
            // Vista-and-later probe: a directed native scan for the SSID, with no profile needed.
            ret = _nativeAdapter.ScanNonBroadcastNetwork(ssid);

            return ret;
        }

        public EnumErrorCode DetectNonBroadcastNetworkWithAssociation(WiFiNetwork network, UserInfo userInfo)
        {
            // Pre-Vista probe: a non-broadcast network is found by associating with it, so a
            // profile must exist first. A missing profile is written by the regular or campus path
            // before the native probe runs.
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            try
            {
                WlanProfileFlags flags;
                string netName = network.NetworkName;

                if (!IsProfileExist(netName, out flags))
                {
                    // A non-802.1x network gets a regular profile. For an 802.1x network, the
                    // Group Policy bit in the returned flags counts as success without writing
                    // anything; otherwise a campus profile is written. netName becomes the name of
                    // any profile written.
                    ret = (!network.Is8021x) 
                        ? SetRegularProfile(network, userInfo, out netName)
                        : (WlanProfileFlags.GroupPolicy == (flags & WlanProfileFlags.GroupPolicy))
                            ? EnumErrorCode.ERROR_SUCCESS
                            : SetCampusProfile(network, userInfo, out netName);
                }

                if (ret == EnumErrorCode.ERROR_SUCCESS)
                {
                    ret = _nativeAdapter.ScanNonBroadcastNetwork(netName);
                }
                else
                {
                    _log.Error("NB: Set{0}Profile error = {1} (ERROR_CANNOT_SCAN_AT_THIS_TIME)", network.Is8021x ? "Campus" : "Regular", ret);
                    // Any failure to write a profile is reported upward as
                    // ERROR_CANNOT_SCAN_AT_THIS_TIME. DoActiveScan maps that to ScanCannotBeDone.
                    ret = EnumErrorCode.ERROR_CANNOT_SCAN_AT_THIS_TIME;
                }
            }
            catch (Exception e)
            {
                ret = EnumErrorCode.ERROR_FAIL;
                _log.Error(e);
            }
            finally
            {
                // A scan-completed event for this adapter is always dispatched, even after an
                // exception, so that the state machine can leave Scanning through its
                // Scanning-to-Idle rule.
                MobilityEngineEventDispatcher.DispatchEvent(new _WifiAdapterScanCompletedEvent(DeviceInfo.Id));
            }

            return ret;
        }

        public EnumErrorCode ScanNonBroadcastNetwork(WiFiNetwork network, UserInfo userInfo)
        {
            EnumErrorCode ret;
            // Before Vista the probe needs an idle adapter. Events for the probed name are
            // suppressed during the association probe and unsuppressed afterwards. On later
            // versions a directed scan is used.
            if (!WinVersion.VistaOrAbove)
            {
                if (!_nativeAdapter.IsAdapterFree())
                {
                    _log.Info("NBF: Adapter busy, cannot perform NB scan now.");
                    ret = EnumErrorCode.ERROR_CANNOT_SCAN_AT_THIS_TIME;
                    return ret;
                }
                _nativeAdapter.SuppressEvents(network.NetworkName);
                ret = DetectNonBroadcastNetworkWithAssociation(network, userInfo);
                _nativeAdapter.UnsuppressEvents();
            }
            else
            {
                ret = DetectNonBroadcastNetworkWithScan(network.NetworkName);
            }
            return ret;
        }

        public override bool GetCurrentIPAddress(ref IPAddress address)
        {
            bool ret = false;

            // The address is written only while the link is up. Otherwise the caller's address is
            // left as is and false is returned.
            if (this.LinkState == EnumAdapterLinkState.LinkUp)
            {
                address = this.AdapterAddressProperties.IPAddress;
                ret = true;
            }

            return ret;
        }


        #endregion

        #region Bocking functions
        //
        // checks the current block state
        //
        public EnumBlockState BlockState
        {
            // Always reports Unblocked. Block and Unblock throw NotSupportedException, so callers
            // must not rely on blocking this adapter.
            get { return EnumBlockState.Unblocked; }
        }

        public EnumErrorCode Block()
        {
            throw new NotSupportedException();
        }
        public EnumErrorCode Unblock()
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Interface functions

        public bool SetRadioState(EnumRadioState newState)
        {
            // Returns false when there is no native context. Otherwise it returns the native
            // result.
            return _nativeAdapter != null && _nativeAdapter.SetRadioState(newState);
        }

        public bool GetRadioState(ref EnumRadioState currentState)
        {
            return _nativeAdapter != null && _nativeAdapter.GetRadioState(ref currentState);
        }

        public void RegisterRadioChangeNotification(RadioChangeDelegate radioChangeEvent)
        {
        }

        // unregister an object to recieve radio state change notification
        public void UnRegisterRadioChangeNotification(RadioChangeDelegate radioChangeEvent)
        {
        }

        #endregion

        public override IAdapterStatistics GetStatistics()
        {
            // Fills speed and IPv4 byte counters from the card's network interface. When the
            // device info is not a LANDeviceInfo, the interface is missing, or reading the
            // counters throws, the defaults are returned.
            var retValue = new DefaultAdapterStatistics(DeviceInfo.Id);

            var info = DeviceInfo as LANDeviceInfo;

            if (info != null){
                NetworkInterface ni = info.NetworkInterface;
                if (ni != null)
                {
                    try
                    {
                        retValue.Speed      = ni.Speed;
                        retValue.BytesSent  = ni.GetIPv4Statistics().BytesSent;
                        retValue.BytesReceived = ni.GetIPv4Statistics().BytesReceived;
                    }
                    catch (Exception e)
                    {
                        _log.Error(e);
                    }
                }
            }

            return retValue;
        }

        public EnumErrorCode GetConnectionSSID(out string ssid)
        {
            // Passed straight to the native context. NetworkName is built on this call.
            return this._nativeAdapter.GetConnectionSSID(out ssid);
        }

        public EnumErrorCode AddCampusWiFiNetwork(CampusNetworkProfile campusWiFiEntry)
        {
            // The non-broadcast registration changes before the store write and is not undone if
            // that write fails.
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            //delete reference of it from non broadcast networks
            NBScanMgr.Remove(campusWiFiEntry.SSID, EnumNetworkProfileType.CampusProfile);

            //if need to make entry in non broadcast network, insert in collection
            if (campusWiFiEntry.NonBroadcast)
            {
                NBScanMgr.Add(campusWiFiEntry.SSID, EnumNetworkProfileType.CampusProfile);
            }

            if (WifiUtils.AddCampusWiFiNetwork(campusWiFiEntry))
            {
                _log.Info("Addition of campus network succeeded.");
            }
            else
            {
                _log.Error("Failed to add campus network.");
                ret = EnumErrorCode.ERROR_FAIL;
            }

            return ret;
        }

        public EnumErrorCode GetCampusProfiles(ref List<string> campusprofileList)
        {
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            // Fills the caller's list with the SSIDs in the local campus store and maps a false
            // result to ERROR_FAIL.
            if (!WifiUtils.GetCampusWiFiSSIDList(ref campusprofileList))
            {
                _log.Info("GetCampusProfiles  Failed");
                ret = EnumErrorCode.ERROR_FAIL;
            }
            else
            {
                _log.Info("GetCampusProfiles Succeeded");
            }

            return ret;
        }

        public EnumErrorCode GetWindowsCampusProfiles(ref List<CampusNetworkProfile> list)
        {
            // Any native error code is folded into ERROR_FAIL for the caller.
            EnumErrorCode ret = _nativeAdapter.GetWindowsCampusProfiles(ref list);

            if (EnumErrorCode.ERROR_SUCCESS != ret)
            {
                _log.Info("GetWindowsCampusProfiles Failed");
                ret = EnumErrorCode.ERROR_FAIL;
            }
            else
            {
                _log.Info("GetWindowsCampusProfiles Succeeded");
            }

            return ret;
        }

        public EnumErrorCode GetCampusProfile(string profileName, ref CampusNetworkProfile campusProfile)
        {
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            try
            {
                if (!WifiUtils.GetCampusWiFiData(profileName, ref campusProfile))
                {
                    ret = EnumErrorCode.ERROR_FAIL;
                }
            }
            catch (Exception e)
            {
                _log.Error("Exception occured while getting Campus profile {0}", e);
            }

            return ret;
        }

        public EnumErrorCode GetCampusConMethods(ref List<string> campusConMethodsList)
        {
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            // Converts the boolean store result into ERROR_SUCCESS or ERROR_FAIL.
            if (!WifiUtils.GetCampusConMethods(ref campusConMethodsList))
            {
                ret = EnumErrorCode.ERROR_FAIL;
            }

            return (ret);
        }

        public EnumErrorCode GetCampusConMethod(string campusConMethodName, ref CampusConMethod campusConMethod)
        {
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            if (!WifiUtils.GetCampusConMethod(campusConMethodName, ref campusConMethod))
            {
                ret = EnumErrorCode.ERROR_FAIL;
            }

            return ret;
        }

        public EnumErrorCode AddCampusConMethod(CampusConMethod campusConMethod)
        {
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            if (WifiUtils.AddCampusConnectionMethod(campusConMethod))
            {
                _log.Info("Addition of campus connection method with name={0} succeeded.", campusConMethod.Name);
            }
            else
            {
                _log.Error("Addition of campus connection method with name={0} failed.", campusConMethod.Name);
                ret = EnumErrorCode.ERROR_FAIL;
            }

            return ret;
        }

        public EnumErrorCode ModifyCampusConMethod(string oldConMethodName, CampusConMethod campusConMethod)
        {
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            // The method is found by its old name and replaced with the given data, which may
            // carry a new name.
            if (WifiUtils.ModifyCampusConnectionMethod(oldConMethodName, campusConMethod))
            {
                _log.Info("Modification of campus connection method with name = {0} succeeded.", oldConMethodName);
            }
            else
            {
                _log.Error("Modification of campus connection method with name ={0} Failed.", oldConMethodName);
                ret =  EnumErrorCode.ERROR_FAIL;
            }

            return ret;
        }

        public EnumErrorCode DeleteCampusConMethod(string campusConMethod)
        {
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            if (WifiUtils.DeleteCampusConMethod(campusConMethod))
            {
                _log.Info("Deletion of campus connection method with name = {0} succeeded.", campusConMethod);
            }
            else
            {
                _log.Error("Deletion of campus connection method with name = {0} Failed.", campusConMethod);
                ret = EnumErrorCode.ERROR_FAIL;
            }
            return ret;
        }

        public EnumErrorCode GetCampusWiFiNetworks(ref List<string> wiFiNetworks)
        {
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            if (WifiUtils.GetCampusWiFiSSIDList(ref wiFiNetworks))
            {
                _log.Info("Retrieving campus networks from store succeeded.");
            }
            else
            {
                _log.Error("No Campus WiFi networks defined.");
                ret = EnumErrorCode.ERROR_FAIL;
            }

            return ret;
        }

        //
        // returns a campus wifi profile given the campus wifi ent name
        //
        public EnumErrorCode ConvertToOmCampusNetwork(ref CampusNetworkProfile campusProfile,  out CampusConMethod connectionMethod)
        {
            string windowsProfileXml;
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;
            // Reads the Windows profile named by campusProfile.ProfileName and converts it into
            // that profile and a connection method. On failure the method output is null and
            // campusProfile is left untouched.
            ret = _nativeAdapter.GetProfile(campusProfile.ProfileName, out windowsProfileXml);

            if (EnumErrorCode.ERROR_SUCCESS == ret)
            {
                WifiUtils.ConvertToOmCampusNetwork(windowsProfileXml, ref campusProfile, out connectionMethod);
            }
            else
            {
                _log.Info("Windows profile conversion failed {0}", ret);
                connectionMethod = null;
            }

            return ret;
        }
    
 
        //
        // common method to get all campus os and om and return
        //
        public EnumErrorCode GetCampusWiFiNetworks(ref List<CampusNetworkProfile> campusWiFiNetworks)
        {
            // Merges local-store and Windows campus profiles into the caller's list, appending
            // without clearing it first. Local-store entries win on SSID. For example, a store
            // with A and B and Windows profiles B and C give A and B from the store, then C from
            // Windows. The result is always ERROR_SUCCESS.
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            List<string> omCampusWiFiEntNames = new List<string>();
            List<CampusNetworkProfile> windowsCampusProfiles = new List<CampusNetworkProfile>();
            
            // internal list for returning om and os campus wifi ent
            if (WifiUtils.GetCampusWiFiSSIDList(ref omCampusWiFiEntNames))
            {
                _log.Info("Retrieving OM campus networks from store succeeded.");
            }
            GetWindowsCampusProfiles(ref windowsCampusProfiles);
            
            // iterator to go on names
            foreach (string omCampusProfileName in omCampusWiFiEntNames)
            {
                if (windowsCampusProfiles.Count > 0)
                {
                    // Drops every Windows profile whose SSID matches this local-store entry, so
                    // only unmatched Windows profiles are left for the second loop.
                    windowsCampusProfiles.RemoveAll(o => o.SSID == omCampusProfileName);
                }

                // for all om campus profile get ent. We do not need to handle the return value 
                // since it is not possible it won't be triggered
                CampusNetworkProfile campusProfile = new CampusNetworkProfile();
                // The lookup result is ignored, so a name that cannot be read still adds an empty
                // profile.
                WifiUtils.GetCampusWiFiData(omCampusProfileName, ref campusProfile);

                campusWiFiNetworks.Add(campusProfile);
            }

            // now add windows campus profile that doesn't have corresponding om profiles
            foreach (CampusNetworkProfile windowsCampusProfile in windowsCampusProfiles)
            {
                // add only if the os campus network doesn't belong to om
                if (0 > campusWiFiNetworks.FindIndex(o => o.SSID == windowsCampusProfile.SSID))
                {
                    campusWiFiNetworks.Add(windowsCampusProfile);
                }
            }

            return ret;
        }


        public EnumErrorCode GetCampusWiFiNetwork(string networkName, ref CampusNetworkProfile campusWiFiNetwork)
        {
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            if (WifiUtils.GetCampusWiFiData(networkName, ref campusWiFiNetwork))
            {
                _log.Info("Retrieving specific campus network from store succeeded.");
            }
            else
            {
                _log.Error("Retrieving specific campus network from store Failed.");
                ret = EnumErrorCode.ERROR_FAIL;
            }

            return ret;
        }

        public EnumErrorCode ModifyCampusWiFiNetwork(CampusNetworkProfile campusWiFiNetwork)
        {
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            // The non-broadcast registration follows the entry's NonBroadcast flag, and only after
            // the store update succeeded.
            if (WifiUtils.ModifyCampusWiFiNetwork(campusWiFiNetwork))
            {
                if (campusWiFiNetwork.NonBroadcast == false)
                {
                    NBScanMgr.Remove(campusWiFiNetwork.SSID, EnumNetworkProfileType.CampusProfile);
                }
                else
                {
                    // make entry in non broadcast network, insert in collection
                    NBScanMgr.Add(campusWiFiNetwork.SSID, EnumNetworkProfileType.CampusProfile);
                }
                _log.Info("Modifying specific campus network from store succeeded.");
            }
            else
            {
                _log.Error("Modifying specific campus network from store Failed.");
                ret = EnumErrorCode.ERROR_FAIL;
            }

            return ret;
        }

        //
        // delete specific campus wifi ent
        //
        public EnumErrorCode DeleteCampusWiFiNetwork(CampusNetworkProfile campusWiFiNetwork)
        {
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            // An external profile lives in the Windows store and is removed through DeleteProfile,
            // which leaves a Group Policy profile in place. Any other entry is removed from the
            // local campus store and from the non-broadcast manager.
            if (campusWiFiNetwork.IsExternalProfile)
            {
                ret = DeleteProfile(campusWiFiNetwork.ProfileName);
                if (ret != EnumErrorCode.ERROR_SUCCESS)
                {
                    _log.Info("Deletion of external campus wifi profile failed with error code {0}", ret);
                }
            }
            else if (WifiUtils.DeleteCampusWiFiNetwork(campusWiFiNetwork))
            {
                NBScanMgr.Remove(campusWiFiNetwork.SSID, EnumNetworkProfileType.CampusProfile);
                _log.Info("Deleting specific campus network from store succeeded.");
            }
            else
            {
                _log.Error("Modifying specific campus network from store Failed.");
                ret = EnumErrorCode.ERROR_FAIL;
            }

            return ret;
        }

        public EnumErrorCode ExportCampusConfigData(string exportLocation)
        {

            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;
            // The export location is passed straight to WifiUtils, and a false result becomes
            // ERROR_FAIL.
            if (!WifiUtils.ExportCampusConfigData(exportLocation))
            {
                _log.Info("Export of campus configuration data failed.");
                ret = EnumErrorCode.ERROR_FAIL;
            }

            return ret;
        }

        public List<CampusAuthProtocol> GetAuthProtocolElementsList()
        {
            return WifiUtils.GetAuthProtocolElementsList();
        }

        //
        // top level function to set user profile as is or under IPW and write user info 
        // use this method to set user profile and write user info
        // use call back function if the authentication is embedded in UI as in cert selection 
        // provide the user supplied user info here
        //
        public EnumErrorCode SetUserInformation(CampusConnectionHelper connHelper, CampusNetworkProfile cnProfile,
            CampusConMethod campusConMethod, String userProfileXml)
        {
            // The helper decides the form. When it does not write user info as profile XML,
            // credentials are set at the protocol level through the card's native id. Otherwise
            // the user profile XML is stored for the campus profile's name.
            if (!connHelper.WriteUserInfoAsProfileXml())
            {
                return this.SetProtocolUserInformation(connHelper);
            }
            else
            {
                return this.SetUserInformationAsProfile(campusConMethod, cnProfile.ProfileName, userProfileXml);
            }
        }

        //
        // function for key based UserAuth set on LHS of Auth tree
        //
        public EnumErrorCode SetProtocolUserInformation(CampusConnectionHelper connHelper)
        {
            EnumErrorCode ret = EnumErrorCode.ERROR_FAIL;
            try
            {
                LANDeviceInfo info = this.DeviceInfo as LANDeviceInfo;
                if (null == info)
                {
                    ret = EnumErrorCode.ERROR_FAIL;
                }
                else
                {
                    // Fails with ERROR_FAIL when the device info is not a LANDeviceInfo, because
                    // the native id comes from it. Exceptions are logged and leave ERROR_FAIL.
                    ret = WifiUtils.SetProtocolUserInformation(connHelper, info.Id.NativeId);
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return ret;
        }

        //
        // function to set the user profile if the supplicant is expecting profile
        //
        public EnumErrorCode SetUserInformationAsProfile(CampusConMethod campusConMethod, string networkName, String userProfileXml)
        {
            // A 64-bit platform takes the 64-bit path, which does not use the connection method.
            // Any other platform takes the 32-bit path.
            if (galroLor.WinPlatform.GetOSPlatform() == galroLor.WinPlatform.OSPlatform.x64)
            {
                return Set64BitUserInformationAsProfile(networkName, userProfileXml);
            }
            else
            {
                return Set32BitUserInformationAsProfile(campusConMethod, networkName, userProfileXml);
            }
        }

        public EnumErrorCode Set64BitUserInformationAsProfile(string networkName, String userProfileXml)
        {
            EnumErrorCode ret = EnumErrorCode.ERROR_FAIL;
            try
            {
                LANDeviceInfo info = this.DeviceInfo as LANDeviceInfo;
                if (null == info)
                {
                    ret = EnumErrorCode.ERROR_FAIL;
                }
                else
                {
                    // Same guard as SetProtocolUserInformation: a non-LAN device info or an
                    // exception gives ERROR_FAIL.
                    ret = WifiUtils.Set64BitUserProfile(info.Id.NativeId, networkName, userProfileXml);
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return ret;
        }

        public EnumErrorCode Set32BitUserInformationAsProfile(CampusConMethod campusConMethod, string networkName, String userProfileXml)
        {

            // With no logged-in user name, the user profile goes through the machine-wide context.
            // Otherwise it is stored for that user in the per-user context.
            String username = CurrentUserUtils.GetCurrentLoggedInUsername();
            // for situation when OMP intends to authenticate user of different profile 
            if (string.IsNullOrEmpty(username))
            {
                return this._nativeAdapter.SetUserProfile(networkName, userProfileXml);
            }
            else
            {
                return this._nativeUserAdapter.SetUserProfile(username, networkName, userProfileXml);
            }
        }

        // perform an interactive connect for a campus network using provided user credential
        public EnumErrorCode AssociateAsUser(string userName, string networkName)
        {
            // The connecting event is raised through the native context before the per-user
            // association starts.
            this._nativeAdapter.RaiseConnectingEvent(networkName);
            return this._nativeUserAdapter.Associate(userName, networkName);
        }

        public void SetNBCallback(GetNBWiFiNetworkObjectDelegate cb)
        {
            // Replaces any earlier callback. Null turns off building probe data in DoActiveScan.
            _getNBWiFiNetwork = cb;
        }

        public bool AddNetworksToProbe(List<string> nbNetworks, NBNetworkSource nbSource)
        {
            // Returns false without touching the manager for a null or empty list or an Unknown
            // source.
            return ((nbNetworks != null) && (nbNetworks.Count > 0) && (nbSource != NBNetworkSource.Unknown))
                ? NBScanMgr.AddNetworksToProbe(nbNetworks, nbSource)
                : false;
        }

        public void UpdateNBConnectionAttempts(Dictionary<string, int> connAttempts)
        {
            NBScanMgr.UpdateConnectionAttempts(connAttempts);
        }

        public void NBInitializationComplete()
        {
            NBScanMgr.InitializationComplete();
        }

        public void UpdateNBFromDirectory(List<string> nbNetworks)
        {
            // All directory-sourced entries are removed before the new directory list is added, so
            // names dropped from the directory stop being probed.
            NBScanMgr.Remove(NBNetworkSource.NetworkDirectory);
            NBScanMgr.AddNetworksToProbe(nbNetworks, NBNetworkSource.NetworkDirectory);
            NBScanMgr.PrintNBScanList("List After Network Directory Import.");
        }

        #region "State-machine"


        // Summary: For perform a start of the adapter, including 
        //      registering handle to notification, start state machine
        private void StartAdapterStateMachine()
        {
            // The machine is built, initialized with this adapter and started only once. A later
            // Attach reuses it. The startup request is dispatched on every call, so the machine
            // settles again on the current link state.
            if (null == _adapterSM)
            {
                _adapterSM = new WiFiAdapterStateMachine("WiFiAdapterSM", typeof(AdapterState));
                _adapterSM.Initialize(this);
                _adapterSM.SyncStart();
            }

            // notify state machine
           MobilityEngineEventDispatcher.DispatchEvent(new _WifiAdapterStartupRequestEvent(_adapterSM.AdapterID));
        }

        public void ResetNetworkInterface()
        {
            // Resets through the native context. The private overload with a caller string resets
            // through LANDeviceInfo instead.
            _nativeAdapter.ResetNetworkInterface();
        }

        //
        // private function to perform stop of WiFi statemachine
        //
        private void StopAdapterStatemachine()
        {
            // Uninitialize runs first to unhook the address-change, session and scan handlers and
            // dispose the fetch timer, then the machine is cancelled. The field is set to null so
            // the next start builds a fresh machine.
            if (null != _adapterSM)
            {
                _adapterSM.UnInitialize();
                _adapterSM.Cancel();
                _adapterSM = null;
            }
        }

        public void SetWlanInputResponse(string response)
        {
            // Forwards a client response to the external-communication handler, which exists only
            // between a campus link that needed one and the next DropLink or Detach.
            _ocrCommHdlr.SendClientResponse(response);
        }

        private EnumErrorCode GetProfileAutoConnect(string profileName, out bool autoConnect)
        {
            NetworkProfile networkProfile = new NetworkProfile();
            EnumErrorCode ret = this.GetProfile(profileName, ref networkProfile);

            // autoConnect is true whenever the lookup fails. Callers check the returned code
            // before trusting the flag.
            autoConnect = (EnumErrorCode.ERROR_SUCCESS != ret) || (null == networkProfile) || networkProfile.AutoConnect;
            return ret;
        }

        public EnumErrorCode SetProfileAutoConnect(string profileName, bool auto)
        {
            if (this._nativeAdapter != null)
            {
                // Changes the auto-connect setting of a stored profile through the native context.
                return this._nativeAdapter.SetProfileAutoConnect(profileName, auto);
            }
            // Without a native adapter, ERROR_FAIL is returned.
            return EnumErrorCode.ERROR_FAIL;
        }

        // handle to network restore lock
        private readonly object _networkRestoreLock = new object();

        // tells if we need to restore networks
        private bool _networksToBeRestored = true;

        private bool PersistNetworkForRestore(string profileName)
        {
            // Writes one registry subkey per profile under the restore path, with ConnectionMode
            // "auto", and sets _networksToBeRestored. An empty name returns false at once.
            // Exceptions are logged and give false.
            bool ret = false;

            if (!String.IsNullOrEmpty(profileName))
            {
                lock (_networkRestoreLock)
                {
                    try
                    {
                        using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Consts.LocalMachine_RestoreWiFiProfilesRegistryPath))
                        {
                            if (null != key)
                            {
                                using (RegistryKey networkKey = key.CreateSubKey(@profileName))
                                {
                                    if (null != networkKey)
                                    {
                                        networkKey.SetValue("ConnectionMode", "auto");
                                        ret = true;
                                        _log.Info("Network <{0}> persisted for restore", profileName);
                                    }
                                }

                                // Set once the parent key exists, even if the per-network subkey
                                // could not be created, so the next RestoreWiFiNetworks call scans
                                // the key.
                                _networksToBeRestored = true;
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        _log.Error("Exception in persisting network for restore = {0}", e);
                    }
                }
            }
            return ret;
        }

        public bool RestoreWiFiNetworks()
        {
            bool ret;
            // The assignment stores the inverted flag in ret. The method returns true only when no
            // restore was pending at entry, and false after any restore attempt.
            if (ret = (!_networksToBeRestored))
            {
                _log.Info("No wifi networks need to be restored");
            }
            else
            {
                lock (_networkRestoreLock)
                {
                    try
                    {
                        using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_RestoreWiFiProfilesRegistryPath, true))
                        {
                            if (null != key)
                            {
                                // Each subkey names a profile. Its ConnectionMode is applied as
                                // the auto-connect flag, where "auto" means true and any other
                                // non-empty value means false. A subkey is deleted only after the
                                // flag was set, so failed profiles are tried again on the next
                                // call.
                                string[] networks = key.GetSubKeyNames();
                                if (networks != null)
                                {
                                    foreach (string profileName in networks)
                                    {
                                        if (!String.IsNullOrEmpty(profileName))
                                        {
                                            using (RegistryKey networkKey = key.OpenSubKey(profileName, true))
                                            {
                                                if (null != networkKey)
                                                {
                                                    string autoConnect = (string)networkKey.GetValue("ConnectionMode");
                                                    if (!String.IsNullOrEmpty(autoConnect))
                                                    {
                                                        bool autoConnectFlag = (autoConnect == "auto");
                                                        EnumErrorCode errorCode = SetProfileAutoConnect(profileName, autoConnectFlag);
                                                        if (EnumErrorCode.ERROR_SUCCESS == errorCode)
                                                        {
                                                            key.DeleteSubKey(profileName);
                                                            _log.Info("Restored Auto connect flag for profile <{0}>", profileName);
                                                        }
                                                        else
                                                        {
                                                            _log.Info("Failed to set Auto connect flag for profile <{0}> error - {1}", profileName, errorCode);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }
                                // Once every subkey has been restored, the parent key is deleted
                                // and the flag is cleared, so later calls return true without
                                // opening the registry.
                                if (key.SubKeyCount == 0)
                                {
                                    Microsoft.Win32.Registry.LocalMachine.DeleteSubKey(Consts.LocalMachine_RestoreWiFiProfilesRegistryPath);
                                    _networksToBeRestored = false;
                                }

                            }

                        }

                    }
                    catch (Exception e)
                    {
                        _log.Error("Exception in restoring autoconnect flag for persisted networks = {0}", e);
                    }
                }
            }
            return ret;
        }

        public bool RestoreNativeConnections()
        {
            // Restores the auto-connect flags that DropLink turned off, through
            // RestoreWiFiNetworks.
            return RestoreWiFiNetworks();
        }


        #endregion

        public override AdapterState CurrentState
        {
            get
            {
                // Before the machine exists, or after it is stopped, the adapter reports Idle.
                return _adapterSM == null ? AdapterState.Idle : (AdapterState)_adapterSM.CurrentState;
            }
        }

        /// <summary>
        /// Set from outside this class. While true, Scan and DoActiveScan skip non-broadcast
        /// probing.
        /// </summary>
        public bool IsAnyMediaLinked { get; set; }

    
        //
        // private helper method for connecting to the actual campus network
        // based on the cached campus profile
        //
        private EnumErrorCode LinkToConfiguredCampusNetwork(WiFiNetwork network, CampusNetworkProfile cnProfile,
            CampusConMethod campusConMethod, UserInfo userInfo)
        {
            // Records the method, enables 802.1x notifications, writes the campus profiles, starts
            // external communication if the method needs it, then associates. A failure to write
            // the profiles skips association and returns that error.
            EnumErrorCode ret = EnumErrorCode.ERROR_SUCCESS;

            // The connection method is kept so that a later campus authentication failure
            // notification can check its credential source. DropLink clears it.
            _campusConnectionMethod = campusConMethod;

            // enable 8.01.x notification for driver
            _nativeAdapter.Allow8021xNotifications(true);

            string profileToConnect;
            ret = SetCampusProfileXML(network, userInfo, out profileToConnect, cnProfile, campusConMethod);
            if (EnumErrorCode.ERROR_SUCCESS == ret)
            {
                // The handler is started before association so that it is already running while
                // the association is attempted. The link lock taken in Link keeps it from being
                // started at any other time.
                bool handleRequestExternally = WifiUtils.IsCampusConMethodRequireExtComm(campusConMethod);
                if (handleRequestExternally)
                {
                    // start OCR external communication handler
                    _ocrCommHdlr = new OCRExternalCommunicationHandler(this._nativeAdapter);
                    _ocrCommHdlr.Start(network.NetworkName);
                }

                // lets make the assiciation then
                // does supplicant expect user profile?
                string username = CurrentUserUtils.GetCurrentLoggedInUsername();
                // Uses the same test as SetCampusProfileXML, a logged-in user and "User"
                // authentication, so the association goes through the same context the profile was
                // written to.
                ret = (!string.IsNullOrEmpty(username) && ("User" == campusConMethod.AuthenticationMode))
                    ? AssociateAsUser(username, profileToConnect) : _nativeAdapter.Associate(profileToConnect);
                // if error and OCR handling needed, stop external communication
                if (EnumErrorCode.ERROR_SUCCESS != ret && handleRequestExternally)
                {
                    // Stops the handler when association failed. DropLink or Detach stop a handler
                    // that is still running after a successful link.
                    _ocrCommHdlr.Stop();
                }
                _log.Info("Associate returned = {0}", ret);
                
            }
            else
            {
                _log.Info("Failed to set CampusProfileXML");
            }

            return ret;

        }

        //
        // private helper method for using a profile that already existed on the device
        //
        private EnumErrorCode LinkUsingExternalProfile(WiFiNetwork network)
        {
            // An existing profile is assumed to be named after the network. It is joined as the
            // logged-in user when one exists, otherwise machine-wide.
            string profileToConnect = network.NetworkName;
            string username = CurrentUserUtils.GetCurrentLoggedInUsername();
            if (string.IsNullOrEmpty(username))
            {
                return (_nativeAdapter.Associate(profileToConnect));
            }
            else
            {
                return (AssociateAsUser(username, profileToConnect));
            }
        }

        public void UninitializeCurrentUserClient()
        {
            // Forwards to the per-user context. The state machine calls this on a session logoff.
            _nativeUserAdapter.UninitializeCurrentUserClient();
        }

        public void InitializeCurrentUserClient(string userName)
        {
            _nativeUserAdapter.InitializeCurrentUserClient(userName);
        }

        public void GetHostedAdhocNetworkSSID(out string ssid)
        {
            // Reads the SSID of a hosted ad hoc network from the native context. The state machine
            // uses it when it starts up while such a network is formed.
            _nativeAdapter.GetHostedAdhocNetworkSSID(out ssid);
        }

        /// <summary>
        /// Fills the network object and credentials for a non-broadcast name and its source.
        /// DoActiveScan ignores the boolean result and uses whatever the out parameters hold.
        /// </summary>
        public delegate bool GetNBWiFiNetworkObjectDelegate(WifiAdapter adapter, 
            string networkName, NBNetworkSource source, out WiFiNetwork wifiNetwork, out UserInfo userInfo);


        #region WiFiAdapter state machine
        /// <summary>
        /// Per-adapter state machine that runs on its own named thread. Native and engine events
        /// arrive as typed events through MobilityEngineEventDispatcher, and each handler first
        /// checks that the event's AdapterID belongs to this adapter. Entering states triggers
        /// scans or network reports, timeouts drive periodic scans and DHCP renewals, and a fetch
        /// timer refreshes the network list while connected.
        /// </summary>
        protected class WiFiAdapterStateMachine : AbstractAdapterStateMachine
        {
            // the parent wifi adapter object
            private WifiAdapter _wifiAdapter = null;

            // first scan cycle flag
            private bool _firstScanCycle;

            // scan result
            private EnumWiFiScanResult _wifiScanResult;

            /// <summary>
            /// Created on the first LinkConnected event and restarted on later ones. Each tick
            /// dispatches a scan-completed event so the connected state reports networks again.
            /// </summary>
            private ManagedTimer _fetchNetworksTimer;

            /// <summary>
            /// Defaults to one minute. Initialize replaces it with ConnectedScanInterval seconds
            /// when the registry has that value.
            /// </summary>
            private TimeSpan _fetchNetworksInterval;

            /// <summary>
            /// Time of the last report made while connected. OnPassiveScanCompleted uses it to
            /// throttle reports.
            /// </summary>
            private DateTime _lastWiFiNetworksFetchedTime;

            /// <summary>
            /// Registry value in seconds, or -1 when it is not set. With -1 no throttling applies
            /// and the timer keeps its one-minute default.
            /// </summary>
            private int _connectedScanIntervalRegValue;

            // event data of the current connection
            private WLANBaseEventData _currentWlanData;

            /// <summary>
            /// Seconds spent in Idle before the next active scan. Read once from the registry, with
            /// a default of 15.
            /// </summary>
            public int ScanInterval { get; set; }

            

            public WiFiAdapterStateMachine(string threadName, Type enumStates)
                : base(threadName, enumStates)
            {
                // The first scan cycle skips non-broadcast probing, and its completion runs
                // OptimizeInitialScan in place of OptimizeFurtherScans.
                _firstScanCycle = true;

                _fetchNetworksInterval = TimeSpan.FromMinutes(1);
                _lastWiFiNetworksFetchedTime = DateTime.UtcNow;
                _connectedScanIntervalRegValue = -1;

                _log = new AppLog(string.Empty, true);

                // Read once at construction. A changed registry value takes effect only when a new
                // machine is built.
                ScanInterval = GetWiFiScanInterval();
                
                // On state enter handler
                States[AdapterState.Initialized].OnEnter += OnEnterInitialized;
                // Entry actions: Scanning starts an active scan, LinkConnected, LinkLocal and
                // AcquiringIP report networks, LinkDisconnected moves on to Idle, and Shutdown
                // reports no networks. The other entry actions only call Write2Console.
                States[AdapterState.Idle].OnEnter += OnEnterIdle;
                States[AdapterState.Scanning].OnEnter += OnEnterScanning;
                States[AdapterState.LinkConnecting].OnEnter += OnEnterLinkConnecting;
                States[AdapterState.AcquiringIP].OnEnter += OnEnterAcquiringIP;
                States[AdapterState.LinkLocal].OnEnter += OnEnterLinkLocal;
                States[AdapterState.LinkConnected].OnEnter += OnEnterLinkConnected;
                States[AdapterState.LinkDisconnecting].OnEnter += OnEnterLinkDisconnecting;
                States[AdapterState.LinkDisconnected].OnEnter += OnEnterLinkDisconnected;
                States[AdapterState.ScanOnHold].OnEnter += OnEnterScanOnHold;
                States[AdapterState.Shutdown].OnEnter += OnEnterShutdown;

                //Transition rules
                AddTransition<_WifiAdapterStartupRequestEvent>(AdapterState.Initialized, FiniteStateMachine.NoStateTransition, OnStartupRequest);
                // Transition rules, each given as event type, source state, target state and
                // handler. NoStateTransition keeps the current state, and AnyState matches every
                // source state.
                AddTransition<_WifiAdapterLinkConnectingEvent>(AdapterState.Initialized, AdapterState.LinkConnecting, OnLinkConnectingEvent);
                AddTransition<_WifiAdapterLinkConnectedEvent>(AdapterState.Initialized, AdapterState.LinkConnected, OnLinkConnectedEvent);
                AddTransition<_WifiAdapterScanRequestEvent>(AdapterState.Initialized, AdapterState.Scanning, OnActiveScanRequest);
                AddTransition<_WifiAdapterScanRequestEvent>(AdapterState.Idle, AdapterState.Scanning, OnActiveScanRequest);
                AddTransition<_WifiAdapterLinkConnectingEvent>(AdapterState.Idle, AdapterState.LinkConnecting, OnLinkConnectingEvent);
                AddTransition<_WifiAdapterScanCompletedEvent>(AdapterState.Scanning, AdapterState.Idle, OnScanCompleted);
                AddTransition<_WifiAdapterLinkConnectingEvent>(AdapterState.Scanning, AdapterState.LinkConnecting, OnLinkConnectingEvent);
                AddTransition<_WifiAdapterAcquireIPEvent>(AdapterState.AcquiringIP, FiniteStateMachine.NoStateTransition, EmptyTransitionRule);
                AddTransition<_WifiAdapterLinkConnectedEvent>(AdapterState.AcquiringIP, AdapterState.LinkConnected, OnLinkConnectedEvent);
                AddTransition<_WifiAdapterLinkLocalEvent>(AdapterState.AcquiringIP, AdapterState.LinkLocal, OnLinkLocalEvent);
                // An IP-acquire event from any state enters AcquiringIP and starts IP acquisition,
                // which covers links formed outside the LinkConnecting path.
                AddTransition<_WifiAdapterAcquireIPEvent>(FiniteStateMachine.AnyState, AdapterState.AcquiringIP, OnAcquiringIPEvent);
                AddTransition<_WifiAdapterLinkConnectedEvent>(AdapterState.LinkLocal, AdapterState.LinkConnected, OnLinkConnectedEvent);
                AddTransition<_WifiAdapterConnectionFailureEvent>(AdapterState.LinkConnecting, AdapterState.LinkDisconnected, OnConnectionFailure);
                AddTransition<_WifiAdapterLinkDisconnectingEvent>(FiniteStateMachine.AnyState, AdapterState.LinkDisconnecting, OnDisconnectingEvent);
                AddTransition<_WifiAdapterLinkDisconnectedEvent>(FiniteStateMachine.AnyState, AdapterState.LinkDisconnected, OnDisconnectedEvent);
                // While connected, a scan-completed event, usually from the fetch timer, reports
                // networks again without changing state.
                AddTransition<_WifiAdapterScanCompletedEvent>(AdapterState.LinkConnected, FiniteStateMachine.NoStateTransition, OnPassiveScanCompleted);
                AddTransition<_WifiAdapterReportNetworksEvent>(FiniteStateMachine.AnyState, FiniteStateMachine.NoStateTransition, OnReportNetworksEvent);
                AddTransition<_WifiAdapterResumeIdleEvent>(AdapterState.LinkDisconnected, AdapterState.Idle, OnResumeToIdle);
                AddTransition<_WifiAdapterShutdownRequestEvent>(FiniteStateMachine.AnyState, AdapterState.Shutdown, OnShutdownRequest);
                AddTransition<_WifiAdapterRadioSwitchOffEvent>(FiniteStateMachine.AnyState, AdapterState.ScanOnHold, OnRadioSwitchOff);
                AddTransition<_WifiAdapterRadioSwitchOnEvent>(FiniteStateMachine.AnyState, AdapterState.Scanning, OnRadioSwitchOn);

                AddTransition<_WifiAdapterAdhocNetworkFormed>(FiniteStateMachine.AnyState, AdapterState.AdhocNetworkFormed, OnAdhocNetworkFormed);
                
                //Timeout
                SetTimeout(new TimeSpan(0,0,60), AdapterState.Scanning, AdapterState.Idle, OnTimeoutScanningState);
                // After ScanInterval seconds in Idle, OnSendScanRequest dispatches a scan request,
                // and the Idle-to-Scanning rule acts on it. A stuck scan returns to Idle after 60
                // seconds, and LinkLocal renews DHCP every 60 seconds.
                SetTimeout(new TimeSpan(0, 0, ScanInterval), AdapterState.Idle, AdapterState.Scanning, OnSendScanRequest);
                SetTimeout(new TimeSpan(0, 0, 60), AdapterState.LinkLocal, FiniteStateMachine.NoStateTransition, OnTimeoutRenewIP);
            }

            //
            // overloaded function that performs state machine initialization
            //
            public override void Initialize(GenericAdapter adapter)
            {
                // Must run before the machine starts. It binds the parent adapter and AdapterID
                // that every IsMyEvent check and helper relies on, and it hooks the scan,
                // address-change and session handlers that UnInitialize removes.
                _wifiAdapter = adapter as WifiAdapter;
                AdapterID = adapter.DeviceInfo.Id;
                RegisterScanDelegate();

                _connectedScanIntervalRegValue = GetConnectedScanInterval();
                // A set registry value replaces the fetch timer interval, so a value of 30 makes
                // the timer tick every 30 seconds.
                if (-1 != _connectedScanIntervalRegValue)
                {
                    // The fetch timer interval takes the registry value as seconds. Without
                    // the value, the one-minute default from the constructor stays.
                    _fetchNetworksInterval = TimeSpan.FromSeconds(_connectedScanIntervalRegValue);
                }

                // Address-change events come from the system for all interfaces. The callback
                // filters them by state and by this card's interface.
                System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += new System.Net.NetworkInformation.NetworkAddressChangedEventHandler(OnWiFiNetworkAddressAddressChangedCallback);

                SENS.Register(OnSessionChanged);
            }

            //
            // overloaded function for uninitializing the state machine
            //
            public void UnInitialize()
            {
                // Unregister events
                System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged -= OnWiFiNetworkAddressAddressChangedCallback;
                SENS.Unregister(OnSessionChanged);
                // Interlocked.Exchange takes the timer and sets the field to null in one step.
                // FetchNetworks, which checks the field, then stops dispatching, and the timer is
                // disposed once.
                var fetchNetworksTimerCopy = Interlocked.Exchange(ref _fetchNetworksTimer, null);
                if (null != fetchNetworksTimerCopy)
                {
                    _log.Info("Dispose the timer");
                    fetchNetworksTimerCopy.Dispose();
                }
                UnregisterScanDelegate();
            }

            #region WIFI STATE LINK_LOCAL

            // LINK_LOCAL event handler
            protected virtual bool OnLinkLocalEvent(_WifiAdapterLinkLocalEvent evt)
            {
                // Accepts only this adapter's events. The LinkLocal state's entry action and
                // timeout do the work.
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }

                return true;
            }

            // LINK_LOCAL event handler
            protected virtual bool OnAcquiringIPEvent(_WifiAdapterAcquireIPEvent evt)
            {
                // Keeps the last non-null event data, so later retries from the address-change
                // callback can reuse it. It then reports AcquiringIP upward and starts acquisition
                // on a background thread.
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }

                if (null != evt.wlanEventData)
                {
                    _currentWlanData = evt.wlanEventData;
                }

                // dispatch event to send IP Acquiring state event
                this._wifiAdapter._nativeAdapter.SendAdapterConnectionStateEvent((int)EnumNetworkEventType.sydeTix_Media_AcquiringIP, this._currentWlanData);


                AsyncAcquireIP(_currentWlanData);
                return true;
            }
  
            // renew IP on timeout (ignore response, the notification will inform us of change)
            protected virtual bool OnTimeoutRenewIP()
            {
                // The renew runs on a background thread so the state machine thread is not
                // blocked. Its result is not awaited, because an address-change notification
                // reports any new address. Returning false keeps the LinkLocal state.
                this.Write2Console("OnTimeoutRenewIP");
                ParameterizedThreadStart start = delegate(object obj)
                {
                    NetUtilities net = new NetUtilities();
                    net.ReleaseOrRenewDHCP(this.AdapterID, true, false);
                    return;
                };

                Thread thread = ManagedThread.CreateThread("WiFiOnTimeoutRenewIP", start);
                thread.IsBackground = true;
                thread.Start(new object());

                return false;
            }

            // handle Adhoc network is formed notification
            private bool OnAdhocNetworkFormed(_WifiAdapterAdhocNetworkFormed evt)
            {
                // Stores any event data, reports the current networks, then sends the ad hoc
                // formed state event with the stored data.
                if (null != evt.wlanEventData)
                {
                    _currentWlanData = evt.wlanEventData;
                }
                ReportNetworks();
                // now notify the connected event and continue
                this._wifiAdapter._nativeAdapter.SendAdapterConnectionStateEvent((int)EnumNetworkEventType.sydeTix_Media_WiFi_AdhocNetworkFormed_Event, this._currentWlanData);
                return true;
            }

            private void OnEnterLinkLocal()
            {
                Write2Console("OnEnterLinkLocal");
                ReportNetworks();
            }

            private void OnEnterAcquiringIP()
            {
                Write2Console("OnEnterAcquiringIP");
                ReportNetworks();
            }



            #endregion

            #region SCAN DELEGATE
            private void RegisterScanDelegate()
            {
                // Registers a new delegate over OnRawWifiScanEvent. Unregistering with another new
                // delegate over the same method and target works because delegates with the same
                // target and method compare equal.
                MobilityEngineEventDispatcher.RegisterEvent(new HandleScanEventDelegate(OnRawWifiScanEvent));
            }

            private void UnregisterScanDelegate()
            {
                MobilityEngineEventDispatcher.UnregisterEvent(new HandleScanEventDelegate(OnRawWifiScanEvent));
            }

            delegate void HandleScanEventDelegate(WiFiNetworkDiscoveryEvent evt);

            private void OnRawWifiScanEvent(WiFiNetworkDiscoveryEvent evt)
            {
                // A non-null discovery event marks the current scan result as a success.
                // DoScanCompletedAction reads that result later.
                if (null == evt)
                {
                    return;
                }

                _wifiScanResult = EnumWiFiScanResult.ScanSuccess;
            }

            #endregion

            #region State handlers: OnEnterXXX

            //
            // entry function for Uninitialized state
            //
            private void OnEnterUninitialized()
            {
                Write2Console("OnEnterUninitialized");
            }

            //
            // entry function for Initialized state
            //
            private void OnEnterInitialized()
            {
                Write2Console("OnEnterInitialized");
            }

            //
            // entry function for Idle state
            // 
            private void OnEnterIdle()
            {
                Write2Console("OnEnterIdle");
            }


            //
            // entry function for Scanning state
            //
            private void OnEnterScanning()
            {
                Write2Console("OnEnterScanning");
                // Each entry into Scanning starts an active scan, which may probe a non-broadcast
                // network.
                DoActiveScan();
            }

            //
            // entry function for scan on hold state
            //
            private void OnEnterScanOnHold()
            {
                Write2Console("OnEnterScanOnHold");
            }

            //
            // entry function for LinkConnecting state
            //
            private void OnEnterLinkConnecting()
            {
                Write2Console("OnEnterLinkConnecting");
            }

            //
            // entry function for LinkConnected state
            //
            private void OnEnterLinkConnected()
            {
                Write2Console("OnEnterLinkConnected");
                // Reports networks on entry. GetScanList lists them, and ReportNetworks adds the
                // connected network in this state.
                ReportNetworks();
            }

            //
            // entry function for LinkDisconnecting state
            //
            private void OnEnterLinkDisconnecting()
            {
                Write2Console("OnEnterLinkDisconnecting");
            }

            //
            // entry function for LinkDisconnected state
            //
            private void OnEnterLinkDisconnected()
            {
                Write2Console("OnEnterLinkDisconnected");
                // Dispatching the resume event moves the machine from LinkDisconnected to Idle,
                // where the scan timeout starts again.
                MobilityEngineEventDispatcher.DispatchEvent(new _WifiAdapterResumeIdleEvent(AdapterID));
            }

            //
            // entry function for shutdown state
            //
            private void OnEnterShutdown()
            {
                // A null list tells upper layers that this adapter no longer offers networks.
                NotifyNetworkAvailability(null);
            }

            #endregion

            #region Event handlers: OnXXXEvent

            //
            // event handler for startup request
            //
            protected virtual bool OnStartupRequest(_WifiAdapterStartupRequestEvent evt)
            {
                // Reports whatever networks are known now, then settles on the real link state,
                // which dispatches the next event.
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }

                this.Write2Console("Startup request received");

                //
                // report present set of networks to the mobility client
                //
                this.ReportNetworks();

                //
                // check to see if we are linked to a network 
                // if not start a scan and move to idle state
                //
                this.SettleOnStartupRequest();

                return true;
            }

            //
            // event handler for active scan request event
            //
            protected virtual bool OnActiveScanRequest(_WifiAdapterScanRequestEvent evt)
            {
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }

                return true;
            }

            //
            // event handler for placing scan request on hold 
            //
            protected virtual bool OnScanOnHoldRequest(_WifiAdapterScanOnHoldRequestEvent evt)
            {
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }

                return true;
            }

            //
            // event handler for active scan request
            //
            protected virtual bool OnScanCompleted(_WifiAdapterScanCompletedEvent evt)
            {
                // Applies the non-broadcast optimizations to the completed scan and reports the
                // list. The rule for this handler moves the machine from Scanning to Idle.
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }

                this.Write2Console("Scan Completed");

                // do actions on completion of scan
                DoScanCompletedAction();

                return (true);
            }

            //
            // event handler for report active scan complete event
            //
            protected virtual bool OnReportNetworksEvent(_WifiAdapterReportNetworksEvent evt)
            {
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }

                this.ReportNetworks();
                this._log.Verbose("Report Networks Completed");

                return (true);
            }

            //
            // event handler for passive scan request when connected
            //
            protected virtual bool OnPassiveScanCompleted(_WifiAdapterScanCompletedEvent evt)
            {
                // Throttles reports when ConnectedScanInterval is set. With a value of 30 and a
                // last fetch 10 seconds ago, nothing is reported. An elapsed time of zero or less,
                // for example after the clock moves back, does not throttle.
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }

                DateTime now = DateTime.UtcNow;
                if (-1 != _connectedScanIntervalRegValue)
                {
                    TimeSpan timeElapsed = now.Subtract(_lastWiFiNetworksFetchedTime);
                    if (timeElapsed.TotalMilliseconds > 0 &&
                        timeElapsed.TotalMilliseconds < _connectedScanIntervalRegValue * 1000)
                    {
                        _log.Info("Cannot fetch updated WiFi networks now");
                        return true;
                    }
                }
                //
                // let the mobility client access the available networks
                //
                this.ReportNetworks();

                _lastWiFiNetworksFetchedTime = now;
                this._log.Verbose("Passive Scan Completed");

                return true;
            }

            // event handler for scan resume request event
            protected virtual bool OnScanResumeRequest(_WifiAdapterScanResumeEvent evt)
            {
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }

                return true;
            }

            // event handler for begin link connecting 
            protected virtual bool OnLinkConnectingEvent(_WifiAdapterLinkConnectingEvent evt)
            {
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }

                return true;
            }

            // Network Address Changed event handler
            private void OnWiFiNetworkAddressAddressChangedCallback(object sender, EventArgs arg)
            {
                // Ignored while disconnected. A network bridge gets its interface reset. Otherwise
                // the event is dropped unless this card's interface is up.
                if (AdapterState.LinkDisconnected == (AdapterState)CurrentState)
                {
                    return;
                }
                if ((_wifiAdapter.DeviceInfo as LANDeviceInfo).IsNetworkBridge)
                {
                    _wifiAdapter.ResetNetworkInterface();
                }
                else
                {
                    // Check if the device is up or not
                    var finder = new FindNetworkInterface(AdapterID);
                    if ((finder.NI == null) || (finder.NI.OperationalStatus != OperationalStatus.Up))
                    {
                        return;
                    }
                }
                // Only LinkLocal with stored event data retries IP acquisition. An address change
                // in that state may mean that a real address has arrived.
                if (AdapterState.LinkLocal == (AdapterState)CurrentState && null != _currentWlanData)
                {
                    _log.Info("WiFi Network Address changed, check if IP is Acquired.");
                    AsyncAcquireIP(_currentWlanData);
                }
            }

            /// <summary>
            /// Lock object used only by AsyncAcquireIP.
            /// </summary>
            private readonly object ACQUIREIP_SYNC_OBJECT = new object();

            private void AsyncAcquireIP(WLANBaseEventData wlanData)
            {
                // TryEnter skips the request when another thread holds the monitor. The monitor is
                // released right after the thread starts, so it covers only starting the thread,
                // not the AcquireIP call that runs on it.
                if (System.Threading.Monitor.TryEnter(ACQUIREIP_SYNC_OBJECT))
                {
                    try
                    {
                        ParameterizedThreadStart IPThread = delegate
                        {
                            // On success, a LinkConnected event moves the machine out of
                            // AcquiringIP or LinkLocal, and the connected state goes upward. On
                            // failure, only AcquiringIP moves to LinkLocal. A failed retry in
                            // LinkLocal changes nothing and waits for the renew timeout or the
                            // next address change.
                            if (_wifiAdapter._nativeAdapter.AcquireIP(wlanData))
                            {
                                MobilityEngineEventDispatcher.DispatchEvent(
                                    new _WifiAdapterLinkConnectedEvent(AdapterID));
                                _wifiAdapter._nativeAdapter.SendAdapterConnectionStateEvent((int)EnumNetworkEventType.sydeTix_Media_Connected, wlanData);
                            }
                            else
                            {
                                if (AdapterState.AcquiringIP == (AdapterState)CurrentState)
                                {
                                    MobilityEngineEventDispatcher.DispatchEvent(
                                        new _WifiAdapterLinkLocalEvent(AdapterID, wlanData)
                                    );
                                    _wifiAdapter._nativeAdapter.SendAdapterConnectionStateEvent((int)EnumNetworkEventType.sydeTix_Media_LinkLocal, wlanData);
                                }
                            }
                        };

                        Thread thread = ManagedThread.CreateThread("WiFiAcquireIPThread", IPThread);
                        thread.IsBackground = true;
                        thread.Start(new object());
                    }
                    catch (Exception e)
                    {
                        _log.Error(e);
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(ACQUIREIP_SYNC_OBJECT);
                    }
                }
                else
                {
                    _log.Info("Acquire IP in progress, skip this request");
                }
            }
            //
            // event handler for link connected
            //
            protected virtual bool OnLinkConnectedEvent(_WifiAdapterLinkConnectedEvent evt)
            {
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }

                // The timer is created on the first connection. Later connections apply the
                // current interval and restart it, since OnDisconnectedEvent only stops it.
                if (_fetchNetworksTimer == null)
                {
                    _fetchNetworksTimer = new ManagedTimer("Fetch Networks Timer", _fetchNetworksInterval, FetchNetworks);
                    _fetchNetworksTimer.Start();
                }
                else
                {
                    _fetchNetworksTimer.Interval = _fetchNetworksInterval;
                    _fetchNetworksTimer.Restart();
                }

                return (true);
            }

            void FetchNetworks(object sender, EventArgs e)
            {
                // The null check stops a tick that races UnInitialize from dispatching after the
                // timer was taken.
                if (_fetchNetworksTimer != null)
                {
                    _log.Verbose("Dispatch ScanCompleted event to Fetch networks as we are connected");
                    MobilityEngineEventDispatcher.DispatchEvent(new _WifiAdapterScanCompletedEvent(AdapterID));
                }
            }
            //
            // event handler for connection failure event
            //
            protected virtual bool OnConnectionFailure(_WifiAdapterConnectionFailureEvent evt)
            {
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }

                // The rule for this event has already entered LinkDisconnected. The dispatched
                // event then runs OnDisconnectedEvent through the AnyState rule, which stops the
                // fetch timer.
                MobilityEngineEventDispatcher.DispatchEvent(new _WifiAdapterLinkDisconnectedEvent(AdapterID));
                return true;
            }

            //
            // event handler for link disconnecting
            //
            protected virtual bool OnDisconnectingEvent(_WifiAdapterLinkDisconnectingEvent evt)
            {
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }

                return (true);
            }

            //
            // event handler for link disconnected
            //
            protected virtual bool OnDisconnectedEvent(_WifiAdapterLinkDisconnectedEvent evt)
            {
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }

                if (_fetchNetworksTimer != null)
                {
                    // The timer is stopped but kept, so the next connection can restart it.
                    _fetchNetworksTimer.Stop();
                }

                return (true);
            }


            //
            // event handler for resume to idle from connect state
            //
            protected virtual bool OnResumeToIdle(_WifiAdapterResumeIdleEvent evt)
            {
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }
                // Accepts only this adapter's events. Entering Idle needs no further work.
                this.Write2Console("OnResumeToIdle");
                return (true);
            }


            //
            // event handler for shutdown request
            //
            public bool OnShutdownRequest(_WifiAdapterShutdownRequestEvent evt)
            {
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }
                this.Write2Console("OnShutdownRequest");
                return true;
            }

            //
            // event handler for Radio switch off
            //
            public bool OnRadioSwitchOff(_WifiAdapterRadioSwitchOffEvent evt)
            {
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }

                // Returns false when already in ScanOnHold. Otherwise it reports no networks and
                // accepts the event.
                if (AdapterState.ScanOnHold != (AdapterState)CurrentState)
                {
                    NotifyNetworkAvailability(null);

                    _log.Info("WiFi radio switched off");
                    return true;
                }

                _log.Info("In OnRadioSwitchOff - Already in ScanOnHold state");
                return false;
            }

            //
            // event handler for Radio switch on
            //
            public bool OnRadioSwitchOn(_WifiAdapterRadioSwitchOnEvent evt)
            {
                if (!IsMyEvent(evt.AdapterID))
                {
                    return false;
                }

                // Returns false when already in Scanning. Otherwise it accepts the event, and
                // entering Scanning starts an active scan.
                if (AdapterState.Scanning != (AdapterState)CurrentState)
                {
                    _log.Info("WiFi radio switched on");
                    return true;
                }

                _log.Info("In OnRadioSwitchOn - Already in Scanning state");
                return false;
            }

            //
            // event handle for scan timeout
            //
            protected virtual bool OnTimeoutScanningState()
            {
                // Reports whatever networks are known when a scan got no completion event within
                // 60 seconds. The timeout then moves the machine to Idle.
                _log.Info("Scan Timeout");
                ReportNetworks();
                return (true);
            }

            //
            // handler for sending scan request
            //
            protected virtual bool OnSendScanRequest()
            {
                // Returns false and leaves the state change to the dispatched scan request, which
                // the Idle-to-Scanning rule handles.
                MobilityEngineEventDispatcher.DispatchEvent(new _WifiAdapterScanRequestEvent(AdapterID));
                return (false);
            }
            #endregion

            #region Private helpers

            /// <summary>
            /// Settle to the current state by checking the native WiFi adapter
            /// </summary>
            private void SettleOnStartupRequest()
            {
                // Picks the first startup event from the native state. A linked or associated card
                // goes to IP acquisition, a hosted ad hoc network goes to AdhocNetworkFormed, and
                // anything else requests a scan.
                _WifiAdapterStateEvent evt = null;
                bool isAdapterLinked = false;

                if (this._wifiAdapter._nativeAdapter.LinkState == EnumAdapterLinkState.LinkUp)
                {
                    isAdapterLinked = true;
                }
                else if (this._wifiAdapter._nativeAdapter.IsAssociated())
                {
                    isAdapterLinked = true;
                }
                
                if (isAdapterLinked)
                {
                    // A card already linked at startup has its interface reset and a scan started
                    // before IP acquisition is requested.
                    this._wifiAdapter.ResetNetworkInterface();

                    //
                    // move to connect state and let the adapter switch to idle state
                    // at a later point of time if the wifi is found unavailable
                    //
                    this.DoActiveScan();

                    string ssid;

                    if (EnumErrorCode.ERROR_SUCCESS == this._wifiAdapter._nativeAdapter.GetConnectionSSID(out ssid))
                    {
                        WLANConnectEventData evtData = new WLANConnectEventData();
                        evtData.SSID = ssid;		
                        // The profile name is set equal to the SSID. If the SSID query fails, no
                        // IP-acquire event is built here.
                        evtData.ProfileName = ssid; // just set. The native would update with proper one error conditions. see SendAdapterConnectionStateEvent
                        evtData.DeviceGuid = this.AdapterID;
                        
                        evt = new _WifiAdapterAcquireIPEvent(this.AdapterID, evtData);
                        // dispatch event to send IP Acquiring state event
                        this._wifiAdapter._nativeAdapter.SendAdapterConnectionStateEvent((int)EnumNetworkEventType.sydeTix_Media_AcquiringIP, this._currentWlanData);
                    }
                }
                else if (this._wifiAdapter._nativeAdapter.IsAdhocNetworkFormed())
                {
                    this.DoActiveScan();

                    string ssid;

                    this._wifiAdapter._nativeAdapter.GetHostedAdhocNetworkSSID(out ssid);
                    WLANConnectEventData evtData = new WLANConnectEventData();
                    evtData.SSID = ssid;		
                    evtData.ProfileName = ssid; // just set. The native would update with proper one error conditions. see SendAdapterConnectionStateEvent
                    evtData.DeviceGuid = this.AdapterID;

                    // Built from the hosted network's SSID. The AnyState rule then moves the
                    // machine to AdhocNetworkFormed.
                    evt = new _WifiAdapterAdhocNetworkFormed(this.AdapterID, evtData);
                }
                else
                {
                    //
                    // move to idle state
                    //
                    evt = new _WifiAdapterScanRequestEvent(this.AdapterID);
                }

                Write2Console("Current state of wifiadapter {0}", this._wifiAdapter.LinkState);

                MobilityEngineEventDispatcher.DispatchEvent(evt);
            }

            //
            // internal method to perform scan
            //
            private void DoActiveScan()
            {
                Write2Console("DoActiveScan called");

                // Does nothing before Initialize has bound the parent adapter.
                if (null == this._wifiAdapter)
                {
                    return;
                }

                EnumErrorCode scanStatus = EnumErrorCode.ERROR_SUCCESS;
                // Cleared before each scan. OnRawWifiScanEvent or the status mapping below set it
                // again.
                _wifiScanResult = EnumWiFiScanResult.ScanResultUnknown;

                // Non-broadcast probing is skipped on the first cycle and while other media is
                // linked. In those cases the probe data from the previous cycle stays unchanged.
                if (!_firstScanCycle && !_wifiAdapter.IsAnyMediaLinked)
                {
                    //
                    // check for non-broadcast networks
                    //
                    NonBroadcast.NonBroadcastNetwork nbCurrentNet = _wifiAdapter.NBScanMgr.GetNonBroadcastNetworkToScan();
                    // A picked network is turned into a network object and credentials through the
                    // callback. Without a callback both stay null, which makes Scan run a regular
                    // scan.
                    if (nbCurrentNet != null)
                    {
                        _wifiAdapter._networkToProbe = nbCurrentNet.NetworkName;
                        NBNetworkSource source = nbCurrentNet.Source;
                        WiFiNetwork wifiNetwork = null;
                        UserInfo userInMemoryInfo = null;
                        if (_wifiAdapter._getNBWiFiNetwork != null)
                        {
                            _wifiAdapter._getNBWiFiNetwork(_wifiAdapter, _wifiAdapter._networkToProbe, source, out wifiNetwork,
                                out userInMemoryInfo);
                        }
                        _wifiAdapter.SetNonBroadcastInfoForScan(wifiNetwork, userInMemoryInfo);
                    }
                    else
                    {
                        // Clearing both values makes Scan run a regular scan and GetScanList skip
                        // the probe result.
                        _wifiAdapter._networkToProbe = null;
                        _wifiAdapter.SetNonBroadcastInfoForScan(null, null);
                    }
                }

                // start scanning
                scanStatus = _wifiAdapter.Scan();

                // Any result not matched below
                // leaves the result as unknown.
                if (EnumErrorCode.ERROR_SUCCESS == scanStatus)
                {
                    _wifiScanResult = EnumWiFiScanResult.ScanSuccess;
                }
                else if (EnumErrorCode.ERROR_FAIL == scanStatus)
                {
                    _wifiScanResult = EnumWiFiScanResult.ScanFailed;
                }
                else if (EnumErrorCode.ERROR_CANNOT_SCAN_AT_THIS_TIME == scanStatus)
                {
                    _wifiScanResult = EnumWiFiScanResult.ScanCannotBeDone;
                }
            }

            //
            // pushes the adapter state to scan on hold
            //
            private bool PushToScanOnHold()
            {
                try
                {
                    // check to see the radio is off
                    EnumRadioState radioState = EnumRadioState.Undefined;
                    
                    // On Windows major version 5 the radio state is not queried, so the method
                    // returns false there.
                    if (5 != System.Environment.OSVersion.Version.Major )
                    {
                        _wifiAdapter.GetRadioState(ref radioState);

                        // True only when the radio reports Off. An exception is logged and gives
                        // false.
                        if (EnumRadioState.Off == radioState)
                        {
                            return true;
                        }
                    }
                }
                catch (Exception e)
                {
                    _log.Info("Exception in PushToScanOnHold: {0}", e);
                }

                return false;
            }

            //
            // sends list of available wifi networks to the mobility client
            //
            private void ReportNetworks()
            {
                NetworkList wifiNetworks = null;

                // A null list is replaced inside GetScanList, so a list always reaches the
                // notification.
                _wifiAdapter.GetScanList(ref wifiNetworks);

                switch ((AdapterState)CurrentState)
                {
                    // In the IP-acquisition and connected states, the native context adds the
                    // connected network to the list.
                    case AdapterState.AcquiringIP:
                    case AdapterState.LinkLocal:
                    case AdapterState.LinkConnected:
                        _wifiAdapter._nativeAdapter.AddConnectedNetworkToList(ref wifiNetworks);
                        break;
                }

                NotifyNetworkAvailability(wifiNetworks);
            }

            //
            // notifies the upper layers of network availability
            //
            private void NotifyNetworkAvailability(NetworkList wifiNetworks)
            {
                // The adapter id goes with the list so upper layers know which card it belongs to.
                // A null list reports no networks.
                MobilityEngineEventDispatcher.DispatchEvent(new WifiNetworksAvailableEvent(wifiNetworks, _wifiAdapter.DeviceInfo.Id));
            }

            private void DoScanCompletedAction()
            {
                NetworkList wifiNetworks = null;

                // if we don't get any networks just send the event
                if (EnumErrorCode.ERROR_SUCCESS != _wifiAdapter.GetScanList(ref wifiNetworks))
                {
                    this._log.Verbose("No networks available or failed to get scan list");
                    
                    NotifyNetworkAvailability(null);
                    
                    return;
                }

                if (_firstScanCycle)
                {
                    // The first cycle runs the initial optimization once and re-adds the known
                    // non-broadcast networks. AddNBNetworks adds only entries the list does not
                    // already contain.
                    _firstScanCycle = false;
                    _wifiAdapter.NBScanMgr.OptimizeInitialScan(ref wifiNetworks);

                    _wifiAdapter.AddNBNetworks(ref wifiNetworks);
                    _wifiAdapter.NBScanMgr.PrintNBScanList("Probe List after first scan cycle");
                }
                else
                {
                    // optimize Non-Broadcast network scanning
                    if (EnumWiFiScanResult.ScanSuccess == _wifiScanResult)
                    {
                        // After a successful scan, the network probed this cycle, possibly null,
                        // feeds the further-scan optimization.
                        _wifiAdapter.NBScanMgr.OptimizeFurtherScans(_wifiAdapter._networkToProbe, ref wifiNetworks);
                    }
                    else if (EnumWiFiScanResult.ScanCannotBeDone == _wifiScanResult)
                    {
                        _log.Info("NB: WiFi scan did not happen. On XP machines if connected scan will not be performed.");

                        if (null != wifiNetworks && wifiNetworks.Count > 0)
                        {
                            // When the scan could not run, entries whose names start with "Unknown
                            // Network" are dropped from the reported list.
                            int numOfUnknownNetsRemoved = wifiNetworks.RemoveAll(ntwk => ntwk.NetworkName.StartsWith("Unknown Network"));
                            _log.Info("NB: Removed ({0}) UNKNOWN networks from the Scan list", numOfUnknownNetsRemoved);
                        }
                    }

                    // Non-broadcast networks are added only after a successful scan or one that
                    // could not run. A failed or unknown result leaves the list as GetScanList
                    // built it.
                    if (EnumWiFiScanResult.ScanFailed != _wifiScanResult && (EnumWiFiScanResult.ScanResultUnknown != _wifiScanResult))
                    {
                        _wifiAdapter.AddNBNetworks(ref wifiNetworks);
                    }
                }

                NotifyNetworkAvailability(wifiNetworks);
            }

            /// <summary>
            /// The body is empty, so calls to this method produce no output.
            /// </summary>
            private void Write2Console(string format, params object[] args)
            {
            }
            
            private int GetConnectedScanInterval()
            {
                // -1 means the value is not set, which turns off connected-state throttling.
                return GetScanIntervalFromRegistry("ConnectedScanInterval", -1);
            }

            private int GetWiFiScanInterval()
            {
                // Idle-to-scan interval in seconds, 15 when not set.
                return GetScanIntervalFromRegistry("WiFiScanInterval", 15);
            }

            private int GetScanIntervalFromRegistry(string registryValueName, int defaultValue = -1)
            {
                // An integer value is used as is, and a string value is parsed, so "30" gives 30.
                // A string that does not parse, any other type, a missing value or key, or an
                // exception gives the default.
                int retValue = defaultValue;
                try
                {
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath))
                    {
                        if (key != null)
                        {
                            var regValue = key.GetValue(registryValueName);
                            if (regValue is int)
                            {
                                retValue = (int)regValue;
                            }
                            else if (regValue is string && !Int32.TryParse((string)regValue, out retValue))
                            {
                                retValue = defaultValue;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _log.Info(e);
                    retValue = defaultValue;
                }

                return retValue;
            }

            //
            // SENS event handler for logon off event
            //
            private void OnSessionChanged(object sender, SENSEventArgs e)
            {
                // On logoff the per-user native client is released. A logon is only logged.
                switch (e.Reason)
                {
                    case EnumSessionChangeReason.SessionLogon:
                        _log.Info("User logged on");
                        break;
                    case EnumSessionChangeReason.SessionLogoff:
                        _log.Info("Got logoff event");
                        this._wifiAdapter.UninitializeCurrentUserClient();
                        break;
                }
            }            
            #endregion
        }

        #endregion
    }
}
