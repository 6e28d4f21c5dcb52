/*
 * Loads the connection history for a window view model. The constructor marks the form as
 * initializing and queues Init on the SDK dispatcher. Init reads records from the connectivity
 * manager, converts each one through the broker and stops at MaxEntries. The finished list goes to
 * FinishInit through BaseViewModel.Dispatcher, which builds a new ConnectionHistory backed by an
 * ObservableCollection and then calls the base FinishInit.
 */
using sydeTix.Constants;
using sydeTix.Localizer;
using sydeTix.Logger;
using iMobility.Brokers;
using iMobility.Util;
using iMobility.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using iMobility.Resources;
using sydeTix.ConnectivitySDK;
using sydeTix.Presentation;
using iMobility.Model;

using CConnectionHistory = sydeTix.ClientDefinitions.CConnectionHistory;


namespace iMobility.ViewModel
{
    /// <summary>
    /// Provides behaviors and state for ConnectionHistoryWindow.
    /// </summary>
    internal class ConnectionHistoryPageVM : BaseWindowViewModel
    {
        /// <summary>
        /// Limit on converted entries kept. Records the broker turns into null do not count, so
        /// with 600 records that all convert the loop stops after the 500th.
        /// </summary>
        private const int MaxEntries = 500;

        private readonly ConnectivityBroker _connectivityBroker = new ConnectivityBroker();
        private readonly IConnectivityManager _connectivitySDK = new ConnectivityManager();

        #region Constructors

        /// <summary>
        /// Instantiates a new ViewModel
        /// </summary>
        public ConnectionHistoryPageVM()
        {
            FormStatus = EnumFormStatus.INITIALIZING;

            // Init runs later on the SDK dispatcher, so ConnectionHistoryList stays null until
            // FinishInit has run.
            App.SdkDispatcher.BeginInvoke(Init);


        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the list of connection history entries.
        /// </summary>
        public ConnectionHistory ConnectionHistoryList
        {
            get;
            private set;
        }

        #endregion

        #region Initialization

        private void Init()
        {
            // A null result from the SDK counts as an empty list, so the window still gets an
            // empty ConnectionHistory.
            List<CConnectionHistory> dataList = _connectivitySDK.GetConnectionHistory() ?? new List<CConnectionHistory>();
            var connectionHistoryList = new List<ConnectionHistoryElement>();

            foreach (var data in dataList)
            {
                ConnectionHistoryElement connectionHistory = _connectivityBroker.Convert(data);
                if (connectionHistory != null)
                {
                    connectionHistoryList.Add(connectionHistory);
                    // The check comes after the Add, so exactly MaxEntries elements are kept when
                    // enough records convert.
                    if (connectionHistoryList.Count >= MaxEntries)
                        break;
                }
            }


            // The whole list is built here and handed over as a single argument, and the property
            // is assigned only in FinishInit.
            BaseViewModel.Dispatcher.BeginInvoke(FinishInit, connectionHistoryList);
        }

        private void FinishInit(List<ConnectionHistoryElement> items)
        {
            this.ConnectionHistoryList = new ConnectionHistory { Items = new System.Collections.ObjectModel.ObservableCollection<ConnectionHistoryElement>() };


            // A null list leaves the new collection empty.
            if (items != null)
                items.ForEach(this.ConnectionHistoryList.Items.Add);

            FinishInit();
        }


        #endregion
       

        /// <summary>
        /// Cleanup for this window disposes the view model.
        /// </summary>
        protected override void CleanUp()
        {
            this.Dispose();

        }
    }
}
