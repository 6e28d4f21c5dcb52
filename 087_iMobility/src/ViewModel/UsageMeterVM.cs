/*
 * Keeps one shared meter of per-source data usage in step with live updates from the network SDK.
 * Views call Subscribe and Unsubscribe in pairs. A reference count, the main window's service
 * state and a one-shot timer on the SDK dispatcher let CheckSubscription decide whether the SDK
 * callback is registered. Each update is converted and given a colour, the remaining billing time
 * and a common byte scale, then posted to the UI dispatcher. There ProcessUsageMeterUpdate merges
 * it into the existing item objects, Items, TopItems and the selection.
 */
using iMobility.Brokers;
using iMobility.Model;
using iMobility.Util;
using sydeTix.ClientDefinitions;
using sydeTix.Logger;
using sydeTix.NetworkSDK;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using System.Windows.Threading;

namespace iMobility.ViewModel
{
    public class UsageMeterVM : BaseViewModel
    {
        static readonly IAppLog _log = new AppLog("`UsageMeter:");
        static readonly INetworkProvider _networkSDK = new NetworkProvider();
        static readonly NetworkBroker _broker = new NetworkBroker();
        static readonly MainWindowViewModel _mainVM = MainWindowViewModel.Instance;
        /// <summary>
        /// Colours are handed out by position within each update and repeat after ten entries, so
        /// the eleventh item reuses the first colour.
        /// </summary>
        static readonly Color[] _colors =
        {
            Color.FromRgb(49, 158, 214),
            Color.FromRgb(121, 30, 29),
            Color.FromRgb(119, 176, 19),
            Color.FromRgb(248, 146, 1),
            Color.FromRgb(48, 146, 1),
            Color.FromRgb(230, 13, 46),
            Color.FromRgb(0, 101, 162),
            Color.FromRgb(196, 219, 13),
            Color.FromRgb(158, 171, 5),
            Color.FromRgb(77, 78, 83),
        };

        /// <summary>
        /// The only instance is created here, and the private constructor keeps any other from
        /// being made.
        /// </summary>
        static UsageMeterVM()
        {
            Instance = new UsageMeterVM();
        }

        /// <summary>
        /// Works as a one-shot trigger: starting it schedules one CheckSubscription on the SDK
        /// dispatcher at background priority, and that call stops it again.
        /// </summary>
        private readonly DispatcherTimer _checkSubscriptionTimer = new DispatcherTimer(DispatcherPriority.Background, App.SdkDispatcher);
        private readonly sydeTix.Presentation.ComponentModel.ObservableCollectionEx<UsageMeterItem> _items = new sydeTix.Presentation.ComponentModel.ObservableCollectionEx<UsageMeterItem>();
        private readonly sydeTix.Presentation.ComponentModel.ObservableCollectionEx<UsageMeterItem> _topItems = new sydeTix.Presentation.ComponentModel.ObservableCollectionEx<UsageMeterItem>(3);
        /// <summary>
        /// Maps each item's ToString key to the instance already shown, so updates refresh existing
        /// objects rather than replacing them.
        /// </summary>
        private readonly Dictionary<string, UsageMeterItem> _itemMap = new Dictionary<string, UsageMeterItem>();
        private UsageMeterItem _selectedItem;
        private int _refCount;
        private bool _isSubscribed;
        private bool _isServiceAvailable;

        private UsageMeterVM()
        {
            _checkSubscriptionTimer.Tick += (sender, e) => CheckSubscription();
            FormStatus = EnumFormStatus.INITIALIZING;
        }


        public static UsageMeterVM Instance { get; private set; }
        public IList<UsageMeterItem> Items { get { return _items; } }
        public IList<UsageMeterItem> TopItems { get { return _topItems; } }
        public UsageMeterItem SelectedItem { get { return _selectedItem; } set { SetValue(ref _selectedItem, value); } }
        
        public void Subscribe()
        {
            // Only the first subscriber hooks the main window and starts the reconcile; later
            // calls just raise the count.
            int refCount = Interlocked.Increment(ref _refCount);
            if (refCount == 1)
            {
                _isServiceAvailable = GetIsServiceAvailable();
                _mainVM.PropertyChanged += MainVM_PropertyChanged;
                _checkSubscriptionTimer.Start();
            }
        }

        public void Unsubscribe()
        {
            int refCount = Interlocked.Decrement(ref _refCount);
            Logic.Assert(refCount >= 0, "refCount ({0}) < 0", refCount);
            if (refCount == 0)
            {
                _mainVM.PropertyChanged -= MainVM_PropertyChanged;
                // Starting the timer here lets CheckSubscription see a zero count and unregister
                // the SDK callback.
                _checkSubscriptionTimer.Start();
            }
        }

        void MainVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var isServiceAvailable = GetIsServiceAvailable();
            // Any property change on the main view model re-evaluates availability, but the timer
            // is restarted only when the result flips.
            if (_isServiceAvailable != isServiceAvailable)
            {
                _isServiceAvailable = isServiceAvailable;
                _checkSubscriptionTimer.Start();
            }
        }

        void CheckSubscription()
        {
            _checkSubscriptionTimer.Stop();

            // Registration follows the combined state. _isSubscribed makes each SDK subscribe or
            // unsubscribe happen once per transition.
            if (_refCount > 0 && _isServiceAvailable)
            {
                if (!_isSubscribed)
                {
                    _isSubscribed = true;
                    _networkSDK.SubscribeUsageMeterUpdates(OnUsageMeterUpdate);
                }
            }
            else
            {
                if (_isSubscribed)
                {
                    _isSubscribed = false;
                    _networkSDK.UnsubscribeUsageMeterUpdates(OnUsageMeterUpdate);
                }
            }

        }
        
        void OnUsageMeterUpdate(CUsageMeterEventArg eventArg)
        {
            var usageMeter = eventArg.UsageMeterList ?? new List<CUsageMeterData>();
            var items = _broker.Convert(usageMeter);
            if (items.Count > 0)
            {
                // Every item gets the largest per-item limit as MaxByteLimit, giving all meters
                // one common scale.
                var byteLimit = items.Max(o => ComputeByteLimit(o));
                var localTime = eventArg.TimeStamp.ToLocalTime();
                int colorIndex = 0;
                foreach (var item in items)
                {
                    // BillingLeft is measured from the update's timestamp converted to local time,
                    // not from the current clock.
                    item.BillingLeft = item.BillingEnd - localTime;
                    item.Color = _colors[colorIndex++ % _colors.Length];
                    item.MaxByteLimit = byteLimit;
                }
            }
            Dispatcher.BeginInvoke(ProcessUsageMeterUpdate, items);
        }

        void ProcessUsageMeterUpdate(List<UsageMeterItem> items)
        {
            // A null or empty list clears all collections and the key map, and leaves SelectedItem
            // unchanged.
            if (items == null || items.Count == 0)
            {
                _itemMap.Clear();
                _items.Clear();
                _topItems.Clear();
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    UsageMeterItem origItem;
                    // An item whose key is already stored is copied into the stored instance, and
                    // that instance takes its slot, so bound views keep their objects. Items
                    // sharing a key within one batch end up as the same instance.
                    string key = item.ToString();
                    if (_itemMap.TryGetValue(key, out origItem))
                    {
                        origItem.CopyFrom(item);
                        items[i] = origItem;
                    }
                    else
                    {
                        _itemMap[key] = item;
                    }
                }
                var selectedItem = SelectedItem;
                List<UsageMeterItem> removedItems = new List<UsageMeterItem>();
                _items.Sync(items, removedItems);
                _topItems.Sync(items);
                // Items dropped by Sync leave the key map. If the selected one is among them, the
                // selection falls back to the first remaining item.
                foreach (var removedItem in removedItems)
                {
                    var key = removedItem.ToString();
                    _itemMap.Remove(key);
                    if (removedItem == selectedItem)
                    {
                        selectedItem = null;
                    }
                }
                SelectedItem = selectedItem ?? _items[0];
            }
            // Runs on every update, so the first update, even an empty one, ends the initializing
            // state.
            FinishInit();
        }

        static double ComputeByteLimit(UsageMeterItem item)
        {
            // Worked: a limit of 5,000 with 6,000 used gives 6,000, and a limit of NaN or 0 with
            // 300 used gives 300. When used is negative, the limit is returned unchanged.
            double byteLimit = item.ByteLimit;
            double bytesUsed = item.BytesUsed;
            if (bytesUsed >= 0)
            {
                if (Double.IsNaN(byteLimit) || Double.IsInfinity(byteLimit) || byteLimit <= 0 || bytesUsed > byteLimit)
                {
                    byteLimit = item.BytesUsed;
                }
            }
            return byteLimit;
        }

        static bool GetIsServiceAvailable()
        {
            // The service counts as available only while it is running and no profile is
            // reloading.
            return (_mainVM.SystemMode == EnumMobilityServiceMode.Running) && !_mainVM.IsProfileReloading;
        }
    }
}
