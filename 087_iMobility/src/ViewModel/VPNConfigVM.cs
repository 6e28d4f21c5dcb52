using iMobility.Brokers;
using iMobility.Model;
using sydeTix;
using sydeTix.ClientDefinitions;
using sydeTix.ClientUtilitySDK;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace iMobility.ViewModel
{
    /// <summary>
    /// Class used to show VPN configurations not already visible in  Authentication widget.
    /// </summary>
    internal class VPNConfigVM : BaseWindowViewModel
	{
        private readonly IAppLog _log               = new AppLog("`VPN:", true);
        private readonly IClientUtilityMgr _clientMgr = new ClientUtilityMgr();
        private readonly VPNBroker         _broker;
        private List<string>               _gatewayList;
        private VPNConfig                  _customConfig;
        private EnumVPNType                _selectedVPNType;

        /// <summary>
        /// Constructor
        /// </summary>
        public VPNConfigVM(VPNConfig customConfig, VPNBroker broker)
        {
            _customConfig    = customConfig;
            _broker          = broker;
            // A null config means no VPN type is selected.
            _selectedVPNType = customConfig == null ? EnumVPNType.None : customConfig.ConfiguredType;
        }

        #region Instance Properties

        /// <summary>
        /// List of supported VPN names used to fetch connection status
        /// </summary>
        public Dictionary<EnumVPNType, string> SupportedVPNs
        {
            get;
            set;
        }

        /// <summary>
        /// All VPN accounts defined by IT
        /// </summary>
        public Dictionary<string, CAccountData> Accounts
        {
            get;
            set;
        }

        /// <summary>
        /// List of gateways defined by IT for given VPN name.
        /// </summary>
        public List<string> GatewayList
        {
            get { return _gatewayList; }
            set
            {
                SetValue(ref _gatewayList, value, "GatewayList");
            }
        }

        /// <summary>
        /// Multiple VPN names are supported. This gets and sets the VPN currently associated with those properties
        /// </summary>
        public VPNConfig CustomConfig
        {
            get { return _customConfig; }
            set
            {
                SetValue(ref _customConfig, value, "CustomConfig");
            }
        }

        /// <summary>
        /// Gets type of VPN seleced by the user(manual) or configured previously
        /// </summary>
        public EnumVPNType SelectedVPNType
        {
            get { return _selectedVPNType; }
            set
            {
                // SetValue's return gates the reload, so re-selecting the same type triggers no
                // fetch.
                if (SetValue(ref _selectedVPNType, value, "SelectedVPNType"))
                {
                    // Queued at background priority so the reload runs after the current binding
                    // update completes.
                    App.UiDispatcher.BeginInvoke(DispatcherPriority.Background, OnSelectVPNTypeChanged);
                }
            }
        }
        #endregion

        #region Instance methods

        public override bool IsValidForm
        {
            get
            {
                return CustomConfig == null || CustomConfig.IsValidForm;
            }
        }

        private void OnSelectVPNTypeChanged()
        {
            VPNConfig config = null; 
            List<string> gateways = null;
            // Config and gateways stay null for the none type, clearing the display.
            if (_selectedVPNType != EnumVPNType.None)
            {
                AsyncPerformOperation(() => 
                {
                    // The type is read inside the operation, so the value current when it runs is
                    // used.
                    var type    = _selectedVPNType;
                    config      = _broker.Convert(_clientMgr.GetVPNConfiguration(type));
                    // SupportedVPNs must contain every selectable type, or the indexer throws
                    // KeyNotFoundException.
                    gateways    = VPNGatewayViewModel.GetVpnGateways(SupportedVPNs[type]);
                });
            }
            // Assigned right after queuing the operation, so these receive the fetched values only
            // if AsyncPerformOperation completes before returning; otherwise they get null.
            CustomConfig = config;
            GatewayList  = gateways;
        }

        protected override void CleanUp()
        {
        }

        #endregion
    }
}
