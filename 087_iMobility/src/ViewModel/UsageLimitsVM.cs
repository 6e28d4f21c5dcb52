/*
 * Loads the user's usage-limit alerts from the network SDK and lets the view edit and save them.
 * Construction marks the form as initializing and posts Init to the SDK dispatcher. Init fetches
 * and converts the alerts, then hands the list to FinishInit on the UI dispatcher, which fills
 * Items and picks a selection. Commit acts only after initialization has finished, and it writes
 * back through the SDK dispatcher.
 */
using iMobility.Brokers;
using iMobility.Model;
using iMobility.Util;
using sydeTix.ClientDefinitions;
using sydeTix.Logger;
using sydeTix.NetworkSDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;

namespace iMobility.ViewModel
{
    /// <summary>
    /// Wrapper ViewModel to manage all the "User Usage Alert" propreties
    /// </summary>
    class UsageLimitsVM : BaseViewModel
    {
        static readonly IAppLog _log = new AppLog("`UsageLimits:");
        static readonly INetworkProvider _networkSDK = new NetworkProvider();
        static readonly NetworkBroker _broker = new NetworkBroker();

        readonly ObservableCollection<UsageLimitItem> _items = new ObservableCollection<UsageLimitItem>();
        UsageLimitItem _selectedItem;

        public UsageLimitsVM()
        {
            FormStatus = EnumFormStatus.INITIALIZING;
            App.SdkDispatcher.BeginInvoke(Init);
        }

        void Init()
        {
            var items = new List<UsageLimitItem>();
            List<CUserUsageAlert> usageAlerts;
            // When the SDK call returns false, items stays empty but FinishInit still runs, so the
            // form leaves the initializing state with no entries.
            if (_networkSDK.GetUserUsageLimits(out usageAlerts))
            {
                usageAlerts.ForEach(o => items.Add(_broker.Convert(o)));
            }
            BaseViewModel.Dispatcher.BeginInvoke(FinishInit, items);
        }

        void FinishInit(List<UsageLimitItem> items)
        {
            Items.Clear();
            if (items.Count > 0)
            {
                items.ForEach(Items.Add);
                // The entry whose UsageDataSource matches the saved UI setting is preferred. With
                // no match, the first loaded item is used, which is the same object as Items[0].
                SelectedItem = Items.FirstOrDefault(o => o.UsageDataSource == UISettings.Instance.SelectedUsageLimit) ?? items[0];
            }
            base.FinishInit();
        }

        public IList<UsageLimitItem> Items { get { return _items; } }
        public UsageLimitItem SelectedItem { get { return _selectedItem; } set { SetValue(ref _selectedItem, value); } }

        public void Commit()
        {
            if (IsInitialized)
            {
                // One dirty item is enough to trigger a save, and then every item, dirty or not,
                // is converted and sent, so the SDK receives the full list.
                var dirtyItems = Items.FirstOrDefault(o => o.IsDirty);
                if (dirtyItems != null)
                {
                    List<CUserUsageAlert> usageAlerts = new List<CUserUsageAlert>();
                    foreach (var item in Items)
                    {
                        usageAlerts.Add(_broker.Convert(item));
                    }
                    // The update runs on the SDK dispatcher, and Commit returns without waiting
                    // for it.
                    App.SdkDispatcher.BeginInvoke<List<CUserUsageAlert>, bool>(o => _networkSDK.UpdateUserUsageLimits(o), usageAlerts);
                }
            }
        }

    }
}
