/*
 * Backs a dialog for editing one campus connection method. At construction it loads the trusted CA
 * list, the local-user, smart-card-user and machine certificates, and the admin account names, so
 * the choices stay fixed for the life of the dialog. Save sets Result to true and closes only when
 * both the base form and SelectedConnectionMethod validate; otherwise it shows an invalid-input
 * status. Cancel clears the message and closes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using sydeTix.ClientDefinitions;
using sydeTix.ClientUtilitySDK;
using sydeTix.ConnectivitySDK;
using sydeTix.NetworkSDK;
using iMobility.Model;
using iMobility.Util;
using iMobility.Brokers;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    class ConnectionMethodVM : BaseWindowViewModel
    {
        private readonly INetworkProvider _networkSDK = new NetworkProvider();
        private readonly IConnectivityManager _connSDK = new ConnectivityManager();
        private readonly IClientUtilityMgr _clientUtil = new ClientUtilityMgr();

        private CampusConMethod _selMethod = new CampusConMethod();

        public ConnectionMethodVM(bool nameEnabled)
        {
            Init(nameEnabled);
            InitCommands();
        }

        private void Init(bool nameEnabled)
        {
            NameEnabled = nameEnabled;
            // Each certificate list is fetched once and converted through a new NetworkBroker. The
            // dialog never reloads them.
            TrustedCAList = new NetworkBroker().Convert(_clientUtil.GetTrustedCAList());
            LocalUserCertificates = new NetworkBroker().Convert(_clientUtil.GetLocalUserCertList());
            SmartCardUserCertificates = new NetworkBroker().Convert(_clientUtil.GetSmartCardUserCertList());
            MachineCertificates = new NetworkBroker().Convert(_clientUtil.GetMachineCertList());
            AccountNames = GetAccountNames();
        }

        /// <summary>
        /// Returns an empty list when GetAdminAccounts returns null, so AccountNames is never null
        /// after Init. Names keep the order of the returned list, and duplicates are kept.
        /// </summary>
        private List<string> GetAccountNames()
        {
            List<string> ret = new List<string>();

            // App.Cookie is passed through unchanged to GetAdminAccounts.
            List<CAccountData> data = _connSDK.GetAdminAccounts(App.Cookie);
            if (data != null)
            {
                foreach (CAccountData d in data)
                {
                    ret.Add(d.Name);
                }
            }

            return ret;
        }

        #region Properties

        public bool Result { get; set; }

        public List<CertificationAuthority> TrustedCAList { get; private set; }

        public CampusConMethod SelectedConnectionMethod
        {
            get { return _selMethod; }
            set { SetValue(ref _selMethod, value, "SelectedConnectionMethod"); }
        }

        /// <summary>
        /// Neither protocol list is filled by this class, so both stay null unless assigned from
        /// outside.
        /// </summary>
        public List<CampusAuthProtocol> AuthProtocols { get; set; }
        public List<CampusAuthProtocol> DefinedAuthProtocols { get; set; }
        public List<string> AccountNames { get; set; }
        public List<CertInfo> LocalUserCertificates { get; private set; }
        public List<CertInfo> SmartCardUserCertificates { get; private set; }
        public List<CertInfo> MachineCertificates { get; private set; }

        public bool NameEnabled { get; private set; }

        #endregion

        public override bool IsValidForm
        {
            get 
            {
                // Both checks must pass, so an invalid connection method blocks Save even when the
                // base checks succeed.
                return base.IsValidForm &&
                    _selMethod.IsValidForm;
            }
        }

        protected override void CleanUp()
        {
        }

        #region Commands
        private void InitCommands()
        {
            SaveCommand = new RelayCommand(param => OnSaveCommand());
            CancelCommand = new RelayCommand(param => OnCancelCommand());
        }

        public RelayCommand SaveCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

        private void OnSaveCommand()
        {
            if (IsValidForm)
            {
                FormStatus = EnumFormStatus.CLEAR_MESSAGE;

                // Result is set before CloseCommand runs, so it already reads true by the time the
                // window closes.
                Result = true;
                CloseCommand.Execute(null);
            }
            else
            {
                FormStatus = EnumFormStatus.INVALID_INPUT;
            }
        }

        private void OnCancelCommand()
        {
            // Cancel leaves Result as it was, so it stays false unless Save succeeded first.
            FormStatus = EnumFormStatus.CLEAR_MESSAGE;

            CloseCommand.Execute(null);
        }
        #endregion
    }
}
