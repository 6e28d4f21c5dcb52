/*
 * Backs a VPN options view: it loads the gateway list, the chosen gateway, the supported VPN types
 * and the configured VPN, then saves a changed gateway or an edited VPN configuration. The
 * constructor queues Init on App.EpDispatcher, whose thread the bus readers demand through
 * VerifyAccess. Init then queues FinishInit on BaseViewModel.Dispatcher, which clears the change
 * flag. The SelectedGateway setter raises that flag, and OnSaveCommand writes a non-empty gateway
 * only while the flag is set, first to UISettings and then, queued on App.EpDispatcher, to the
 * bus. OnConfigureCommand edits a clone of CustomConfig in a modal window and saves only an
 * accepted, changed result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using iMobility.Brokers;
using iMobility.Model;
using iMobility.Resources;
using iMobility.Util;
using sydeTix.ClientDefinitions;
using sydeTix.ClientUtilitySDK;
using sydeTix.Constants;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;
using sydeTix.Presentation;
using sydeTix.Presentation.Controls;
using sydeTix.ConnectivitySDK;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
	internal class VPNGatewayViewModel : BaseViewModel
    {
        #region Class variables

        /// <summary>
        /// The logger and both managers are static, so every instance of this view model shares
        /// them.
        /// </summary>
        private static readonly IAppLog _log = new AppLog("`VPN:", true);
        private static readonly IClientUtilityMgr _clientMgr = new ClientUtilityMgr();
        private static readonly IConnectivityManager _connectivityMgr = new ConnectivityManager();

        /// <summary>
        /// Converts between the client's configured VPN and VPNConfig; Init sets its SupportedVPNs
        /// and DefaultAccount before the first Convert call.
        /// </summary>
        private readonly VPNBroker _broker = new VPNBroker();
        private string _selGateway = null;
        /// <summary>
        /// Set only when the SelectedGateway setter stores a different value, cleared in
        /// FinishInit, and read by OnSaveCommand to skip unchanged saves.
        /// </summary>
        private bool _hasSelectionChanged = false;
        private VPNConfig _customConfig;
        #endregion Class variables

        #region Constructor
        public VPNGatewayViewModel()
        {
            FormStatus = EnumFormStatus.INITIALIZING;

            InitCommands();

            // Init runs later on the EpDispatcher thread, because the bus readers it calls check
            // for that thread with VerifyAccess.
            App.EpDispatcher.BeginInvoke((Action)Init);
        }
        #endregion Constructor

        #region Public Properties

        public Window ParentWindow { get; set; }

        public List<string> GatewayList { get; private set; }

        public string SelectedGateway
        {
            get
            {
                return _selGateway;
            }
            set
            {
                // SetValue reports whether the value differed, so setting the same gateway again
                // leaves the flag as it was.
                if (SetValue(ref _selGateway, value, "SelectedGateway"))
                {
                    _hasSelectionChanged = true;
                }
            }
        }

        public Dictionary<EnumVPNType, string> SupportedVPNs { get; private set; }

        public VPNConfig CustomConfig
        {
            get
            {
                return _customConfig;
            }
            set
            {
                SetValue(ref _customConfig, value, "CustomConfig");
            }
        }
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Each section loads only when OptionsPanelVM enables it; otherwise GatewayList or
        /// SupportedVPNs stays null.
        /// </summary>
        private void Init()
        {
            if (OptionsPanelVM.Instance.IsVPNGatewaySelectionEnabled)
            {
                // Get the VPN gateway list
                GatewayList = GetVpnGateways();

                if (GatewayList.Count > 0)
                {
                    string selectedGateway = RetrieveSelectedGatewayFromBus();        // Get the selected gateway
                    string defaultGateway = RetrieveDefaultGatewayFromBus();          // Get the default gateway

                    // Matches ignore case but keep the list's own spelling. The field is set
                    // directly, so no change notification fires and the flag stays clear. A stored
                    // name of '' never matches, because ParseVpnGateways drops empty entries, so
                    // the default gateway is tried next.
                    if ((_selGateway = GatewayList.Find(o => o.Equals(selectedGateway, StringComparison.OrdinalIgnoreCase))) != null)
                    {
                        _log.Info("Selected gateway found, using '{0}'", _selGateway);
                    }
                    else if ((_selGateway = GatewayList.Find(o => o.Equals(defaultGateway, StringComparison.OrdinalIgnoreCase))) != null)
                    {
                        _log.Info("Selected gateway not found, using default '{0}'", _selGateway);
                    }
                    else
                    {
                        // Both Find calls returned null, so _selGateway is left null.
                        _log.Error("Neither selected gateway nor default gateway found");
                    }
                }
                else
                {
                    _log.Info("VPN Gateway List is empty");
                }
            }

            if (OptionsPanelVM.Instance.IsVPNConfigurationEnabled)
            {                
                // None goes in first so the view can offer it. Dictionary.Add rejects a repeated
                // key, so the map returned below must not also contain None.
                SupportedVPNs = new Dictionary<EnumVPNType, string> { { EnumVPNType.None, StringTable.Get(SRID.String_NoneLabel, "None") } };

                Dictionary<EnumVPNType, string> supportedVpns = _clientMgr.GetSupportedVPNs();
                if (supportedVpns != null)
                {
                    foreach (KeyValuePair<EnumVPNType, string> vpn in supportedVpns)
                    {
                        SupportedVPNs.Add(vpn.Key, vpn.Value);
                    }
                }

                // The broker needs these two values before Convert runs on the configured VPN.
                _broker.SupportedVPNs     = SupportedVPNs;
                _broker.DefaultAccount    = _connectivityMgr.GetMasterAccountName(false, App.Cookie);
                _customConfig             = _broker.Convert(_clientMgr.GetConfiguredVPN());                
            }

            // Queued rather than called, so FinishInit runs after this method returns, on
            // BaseViewModel.Dispatcher.
            BaseViewModel.Dispatcher.BeginInvoke((Action)FinishInit);
        }

        protected override void FinishInit()
        {
            base.FinishInit();

            // Cleared after base.FinishInit, so a SelectedGateway change made before this point is
            // not treated as an edit to save.
            _hasSelectionChanged = false;
        }
        #endregion Public Methods

        #region Private Utility Methods
        private static string GetVpnGatewaysFromBus()
        {
            // Retrieve the VPN gateway list from the BUS as bus variable can be used for remote choice.  
            string gwList = EPCmdProxy.Instance.GetBusVariableValue("gatewaysList", false);

            // Null and empty bus values both count as failure. The value is returned unchanged
            // either way, and ParseVpnGateways turns either into an empty list.
            if (string.IsNullOrEmpty(gwList))
            {
                _log.Info("Failed to retrieve the VPN Gateway List from BUS.");
            }
            else
            {
                _log.Info("Successfully retrieved the VPN Gateway List from Bus : {0}", gwList);
            }

            return gwList;
        }

        /// <summary>
        /// Never returns null: an absent bus value yields an empty list.
        /// </summary>
        public static List<string> GetVpnGateways()
        {
            return ParseVpnGateways(GetVpnGatewaysFromBus());
        }

        public static List<string> GetVpnGateways(string vpnName)
        {
            List<string> gwList = null;
            string strGwList;

            // Null marks a non-zero command result, which is different from an empty list when the
            // command succeeds with no output.
            if (Utils.ExecuteEPCmd("sydeTix.VPNAssistant.GetVPNGateways " + vpnName, out strGwList) == 0)
            {
                gwList = ParseVpnGateways(strGwList);
            }

            return gwList;
        }

        private static List<string> ParseVpnGateways(string gatewayList)
        {
            List<string> gwList = new List<string>();

            if (!string.IsNullOrEmpty(gatewayList))
            {
                // Trims the whole text, then splits on newline: 'gw1\n\ngw2\n\n' trims to
                // 'gw1\n\ngw2' and splits into 'gw1', '' and 'gw2', and the '' is removed next.
                gwList.AddRange(gatewayList.Trim().Split(new char[] { '\n' }));

                // Remove empty entries (due to potential trailing blank lines)
                gwList.RemoveAll(string.IsNullOrEmpty);
            }

            return gwList;
        }

        // Save selected gateway to registry
        public static void SetSelectedGatewayToReg(string selGateway)
        {
            // UISettings.Instance is shared, so this overwrites the stored gateway for every
            // reader of Gateway, including the fallback in RetrieveSelectedGatewayFromBus.
            UISettings settings = UISettings.Instance;
            settings.Gateway = selGateway;
            _log.Info("Gateway {0} set to registry - HKCU Preferences", selGateway);
        }

        // Save selected gateway to BUS.
        public static void SetSelectedGatewayToBus(string selGateway)
        {
            // VerifyAccess throws unless the caller is on the EpDispatcher thread, which is why
            // OnSaveCommand queues this method there.
            App.EpDispatcher.VerifyAccess();

            // A failed bus write only logs and returns, so the UISettings copy is the only value
            // saved.
            if (!Utils.SetBusVariable(new BusVariable("selectedGatewayName", selGateway), true))
            {
                _log.Info("Failed to set the selected gateway to bus");
                return;
            }
            _log.Info("Successfully set selected gateway : {0}", selGateway);
        }

        public static string RetrieveSelectedGatewayFromBus()
        {
            App.EpDispatcher.VerifyAccess();

            string gateway = Utils.GetBusVariableValue("selectedGatewayName", false);
            // A null or empty bus value falls back to UISettings.Gateway. The result is never null
            // and is at worst an empty string.
            if (!string.IsNullOrEmpty(gateway))
            {
                _log.Info("Successfully retrieved the selected gateway from bus");
            }
            else
            {
                // Try to fetch it from registry. It would have been saved there
                // as there is no use of saving the value into a bus variable.
                string reg = UISettings.Instance.Gateway ?? string.Empty;
                gateway = reg;

                if (!string.IsNullOrEmpty(reg))
                {
                    _log.Info("Successfully retrieved the selected gateway from the registry"); 
                }
                else
                {
                    _log.Info("Failed to retrieve the selected gateway from bus or registry");
                }
            }

            _log.Info("Selected Gateway : {0}", gateway);

            return gateway;
        }

        public static string RetrieveDefaultGatewayFromBus()
        {
            App.EpDispatcher.VerifyAccess();

            // The ?? keeps the result non-null, so Init can compare it without a null check.
            string defaultGateway = (Utils.GetBusVariableValue("defaultGatewayName", false) ?? string.Empty);
            if (!string.IsNullOrEmpty(defaultGateway))
            {
                _log.Info("Successfully retrieved the default gateway from bus");
            }
            else
            {
                _log.Info("Failed to retrieve the default gateway from bus");
            }

            _log.Info("Default Gateway : {0}", defaultGateway);

            return defaultGateway;
        }

        #endregion Private Utility Methods

        #region RelayCommand Fields and Properties

        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand ConfigureCommand { get; private set; }

        #endregion RelayCommand Fields and Properties

        private void InitCommands()
        {
            SaveCommand = new RelayCommand((param) => OnSaveCommand(param));
            ConfigureCommand = new RelayCommand((param) => OnConfigureCommand(param));
        }

        #region RelayCommand Methods

        private void OnSaveCommand(Object param)
        {
            string selGateway = SelectedGateway;

            // The flag check comes first, so nothing is written unless the setter stored a new
            // value after FinishInit ran.
            if (!_hasSelectionChanged)
            {
                _log.Info("Selected Gateway has not changed, skipping save");
                return;
            }

            // A cleared selection counts as a change but is not saved. Otherwise the UISettings
            // write runs here, and the bus write is queued at Send priority on EpDispatcher, the
            // thread SetSelectedGatewayToBus requires.
            if (string.IsNullOrEmpty(selGateway))
            {
                _log.Info("SelectedGateway is empty");
                return;
            }

            // Save selected gateway to registry
            SetSelectedGatewayToReg(selGateway);
           
            // Save selected gateway to bus.
            App.EpDispatcher.BeginInvoke(DispatcherPriority.Send, (Action<string>)SetSelectedGatewayToBus, selGateway);
        }

        private void OnConfigureCommand(Object param)
        {
            // Construct the account list with the sydetix account removed
            Dictionary<string, CAccountData> accounts = OptionsPanelVM.Instance.GetUniqueAccountDisplayNameMap();
            // FirstOrDefault yields a pair with a null Key when no account has the reserved Name,
            // so the check skips the removal; only the first match is removed.
            string key = accounts.FirstOrDefault(o => o.Value.Name == "$sydeTixReservedVPNAccount$").Key;
            if (!string.IsNullOrEmpty(key))
            {
                accounts.Remove(key);
            }
            // Also drops an entry whose key is the reserved name itself; Remove on a missing key
            // just returns false.
            accounts.Remove("$sydeTixReservedVPNAccount$");

            // Create ViewModel
            VPNConfigVM vm = new VPNConfigVM(CustomConfig == null ? null : (VPNConfig)CustomConfig.Clone(), _broker)
                            {
                                Accounts      = accounts,
                                SupportedVPNs = SupportedVPNs,
                                GatewayList   = GatewayList
                            };

            // Create EditVPNConfig window and link it to ViewModel
            Window window = new View.EditVPNConfig()
                                {
                                    DataContext = vm,
                                    Owner       = ParentWindow
                                };

            vm.AddWindowToClose(window, true);

            // Show the window modally
            if (window.ShowDialog() == true)
            {
                // Save the VPN configuration
                if (SetValue(ref _customConfig, vm.CustomConfig, "CustomConfig"))
                {
                    // The dialog edited a clone, so _customConfig is unchanged until this
                    // SetValue. Saving happens only when the dialog returned true and the config
                    // differs, with the broker converting it back for SaveVPNConfiguration.
                    AsyncPerformOperation(() => _clientMgr.SaveVPNConfiguration(_broker.Convert(CustomConfig)));
                }
                // Runs after every accepted dialog, even when the config was unchanged and nothing
                // was saved.
                OptionsPanelVM.Instance.Init();
            }            
        }

        #endregion RelayCommand Methods
    }
}
