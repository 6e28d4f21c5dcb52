/*
 * Downloads an RSS feed on a background thread, sorts its items newest first, and publishes them
 * to bound collections and four paged slot properties for a WPF view. One instance, created in the
 * static constructor, backs a set of static relay commands. StartReader arms a dispatcher timer at
 * 25 ms, so the first tick comes almost at once. Each tick restores the regular interval and
 * starts a download thread if none is running. The thread loads the feed and builds the items,
 * then queues FinishUpdate on the dispatcher, which merges the items by key so that existing item
 * instances are reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Threading;
using iMobility.Resources;
using sydeTix.Logger;
using sydeTix.Presentation.ComponentModel;
using System.Threading;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;


namespace iMobility.ViewModel
{
    /// <summary>
    /// This view-model provides the presentation state for the RSSFeed UI.
    /// </summary>
    public class RSSFeedVM : BaseWindowViewModel
    {
        private readonly AppLog _log = new AppLog("`RSS", true);

        /// <summary>
        /// A single worker thread is kept; _threadRunning is set just before it starts and cleared
        /// when UpdateRSSFeedDocument finishes or thread creation throws, so timer ticks never
        /// start overlapping downloads.
        /// </summary>
        private Thread _updateRSSFeedThread = null;
        private bool _threadRunning = false;

        private readonly DispatcherTimer _dtFeedUpdate = new DispatcherTimer();
        /// <summary>
        /// While true, the UpdateInterval setter only stores the value, so it cannot overwrite the
        /// short first-tick interval that StartReader sets; the next tick clears the flag and
        /// applies the stored interval.
        /// </summary>
        private bool _ignoreTimerUpdate = false;

        /// <summary>
        /// This is used until a selected feed with a non-null Url replaces it when a download
        /// starts.
        /// </summary>
        private string _feedUri = "http://hosted.ap.org/lineups/TOPHEADS-rss_2.0.xml?SITE=RANDOM&SECTION=HOME";
        private readonly RSSFeeds _rssFeeds = new RSSFeeds();
        /// <summary>
        /// When true, the next StartReader shows the loading message and sets the form status to
        /// initializing; it is set by a refresh and by a failed read.
        /// </summary>
        private bool _resetDescription = true;
        /// <summary>
        /// The constructor gives the timer 2 minutes, but the first tick replaces that with this
        /// value, one minute unless set otherwise.
        /// </summary>
        private TimeSpan _updateInterval = TimeSpan.FromMinutes(1.0);

        private readonly ObservableCollectionEx<RSSFeedItem> _items = new ObservableCollectionEx<RSSFeedItem>();
        private readonly ObservableCollectionEx<RSSFeedItem> _topItems = new ObservableCollectionEx<RSSFeedItem>(3);
        /// <summary>
        /// Maps each item's Key to the instance now shown, so a refresh updates that instance in
        /// place instead of replacing it.
        /// </summary>
        private readonly Dictionary<string, RSSFeedItem> _itemMap = new Dictionary<string, RSSFeedItem>();

        private string _expanderHeaderTitle = StringTable.TryGet(SRID.String_RSSFeedDefaultHeaderTitle);
        private string _expanderHeaderText = string.Empty;

        private string _rssFeedDescription;
        /// <summary>
        /// This is the 1-based position in Items of the first of four visible slots, and
        /// BottomRSSFeedItem is the last filled one.
        /// </summary>
        private int _topRSSFeedItem = 0;
        private int _bottomRSSFeedItem = 0;
        private int _countRSSFeedItems = 0;
        private RSSFeedItem _RSSFeedItem1;
        private RSSFeedItem _RSSFeedItem2;
        private RSSFeedItem _RSSFeedItem3;
        private RSSFeedItem _RSSFeedItem4;
        private FlowDocument _RSSFeedSummaryDocument;
        private bool _isRSSFeedSummaryPopupOpen = false;

        private RSSFeedVM()
        {
            _dtFeedUpdate.Interval = TimeSpan.FromMinutes(2);
            _dtFeedUpdate.Tick += _dtFeedUpdate_Tick;
            _rssFeeds.Items = new List<RSSFeed>();
        }

        /// <summary>
        /// The commands are created before Instance exists, which works because each lambda reads
        /// Instance only when the command runs.
        /// </summary>
        static RSSFeedVM()
        {
            InitCommands();
            Instance = new RSSFeedVM();
        }

        public static RSSFeedVM Instance { get; private set; }
        protected override void CleanUp()
        {
            _dtFeedUpdate.Stop();
        }

        public TimeSpan UpdateInterval
        {
            get { return _updateInterval; }
            set
            {
                _updateInterval = value;
                if (!_ignoreTimerUpdate) _dtFeedUpdate.Interval = _updateInterval;
            }
        }

        public ObservableCollection<RSSFeedItem> Items { get { return _items; } }
        public ObservableCollection<RSSFeedItem> TopItems { get { return _topItems; } }
        public string ExpanderHeaderText
        {
            get { return _expanderHeaderText; }
            set { SetValue(ref _expanderHeaderText, value, "ExpanderHeaderText"); }
        }

        public string ExpanderHeaderTitle
        {
            get { return _expanderHeaderTitle; }
            set { SetValue(ref _expanderHeaderTitle, value, "ExpanderHeaderTitle"); }
        }

        public RSSFeedItem RSSFeedItem1
        {
            get { return _RSSFeedItem1; }
            private set { SetValue(ref _RSSFeedItem1, value, "RSSFeedItem1"); }
        }

        public RSSFeedItem RSSFeedItem2
        {
            get { return _RSSFeedItem2; }
            private set { SetValue(ref _RSSFeedItem2, value, "RSSFeedItem2"); }
        }

        public RSSFeedItem RSSFeedItem3
        {
            get { return _RSSFeedItem3; }
            private set { SetValue(ref _RSSFeedItem3, value, "RSSFeedItem3"); }
        }

        public RSSFeedItem RSSFeedItem4
        {
            get { return _RSSFeedItem4; }
            private set { SetValue(ref _RSSFeedItem4, value, "RSSFeedItem4"); }
        }

        public string RSSFeedDescription
        {
            get { return _rssFeedDescription; }
            private set
            {
                SetValue(ref _rssFeedDescription, value, "RSSFeedDescription");
            }
        }

        public int TopRSSFeedItem
        {
            get { return _topRSSFeedItem; }
            set
            {
                // Values below 1 are clamped to 1, and the slots are rebuilt only when SetValue
                // reports a change. For example, PgUp from 3 gives -1, which becomes 1.
                if (SetValue(ref _topRSSFeedItem, Math.Max(value, 1), "TopRSSFeedItem"))
                    UpdateRSSFeedButtons();
            }
        }

        public int BottomRSSFeedItem
        {
            get { return _bottomRSSFeedItem; }
            private set
            {
                SetValue(ref _bottomRSSFeedItem, value, "BottomRSSFeedItem");
            }
        }

        public int CountRSSFeedItems
        {
            get { return _countRSSFeedItems; }
            private set
            {
                SetValue(ref _countRSSFeedItems, value, "CountRSSFeedItems");
            }
        }

        public FlowDocument RSSFeedSummaryDocument
        {
            get { return _RSSFeedSummaryDocument; }
            set
            {
                SetValue(ref _RSSFeedSummaryDocument, value, "RSSFeedSummaryDocument");
            }
        }

        public bool IsRSSFeedSummaryPopupOpen
        {
            get { return _isRSSFeedSummaryPopupOpen; }
            set
            {
                SetValue(ref _isRSSFeedSummaryPopupOpen, value, "IsRSSFeedSummaryPopupOpen");
            }
        }

        public static RelayCommand PrevFeedCommand { get; private set; }
        public static RelayCommand NextFeedCommand { get; private set; }
        public static RelayCommand PgUpCommand { get; private set; }
        public static RelayCommand PgDnCommand { get; private set; }
        public static RelayCommand ExpandItemCommand { get; private set; }
        public static RelayCommand RefreshCommand { get; private set; }

        private static void InitCommands()
        {
            PrevFeedCommand = new RelayCommand(o => Instance.OnPrevFeedCommand());
            NextFeedCommand = new RelayCommand(o => Instance.OnNextFeedCommand());
            PgUpCommand = new RelayCommand(o => Instance.OnPgUpCommand());
            PgDnCommand = new RelayCommand(o => Instance.OnPgDnCommand());
            ExpandItemCommand = new RelayCommand(o => Instance.ExpandItem(o as RSSFeedItem));
            RefreshCommand = new RelayCommand(o => Instance.OnRefreshCommand());
        }

        private void OnPrevFeedCommand()
        {
        }

        private void OnNextFeedCommand()
        {
        }

        private void OnPgUpCommand()
        {
            // A page is four items, so from top 5 this goes back to 1; at 1 nothing happens.
            if (TopRSSFeedItem > 1)
            {
                TopRSSFeedItem -= 4;
                _log.Info("PgUp ({0}/{1})", TopRSSFeedItem, CountRSSFeedItems);
            }
        }

        private void OnPgDnCommand()
        {
            // This pages only if a full step still starts on an existing item. With 10 items, top
            // goes 1, 5, 9; from 9, 13 > 10, so it stops and shows items 9 and 10 with two empty
            // slots.
            if ((TopRSSFeedItem + 4) <= CountRSSFeedItems)
            {
                TopRSSFeedItem += 4;
                _log.Info("PgDn ({0}/{1})", TopRSSFeedItem, CountRSSFeedItems);
            }
        }

        public void ExpandItem(RSSFeedItem item)
        {
            if (item != null)
            {
                _log.Info("Expanding '{0}'", item.Title);
                RSSFeedSummaryDocument = item.FeedDocument;
                IsRSSFeedSummaryPopupOpen = true;
            }
        }

        private void OnRefreshCommand()
        {
            _log.Info("Refreshing...");
            // Setting the flag brings back the loading message, and restarting rearms the 25 ms
            // first tick, so a download starts almost at once unless one is still running.
            _resetDescription = true;
            StopReader(); StartReader();
        }

        private void _dtFeedUpdate_Tick(Object sender, EventArgs e)
        {
            // The first tick after StartReader ends the short interval. Every tick then runs at
            // UpdateInterval.
            _ignoreTimerUpdate = false;
            _dtFeedUpdate.Interval = UpdateInterval;
            UpdateFeed();
        }

        private void UpdateFeed()
        {
            if (!_threadRunning)
            {
                StartUpdateRSSFeedThread();
            }
        }

        private void StartUpdateRSSFeedThread()
        {
            try
            {
                // Without a selected feed URL, the previous _feedUri is downloaded again.
                if (_rssFeeds.SelectedItem != null && _rssFeeds.SelectedItem.Url != null)
                {
                    _feedUri = _rssFeeds.SelectedItem.Url;
                }

                _updateRSSFeedThread = ManagedThread.CreateThread("Update RSS Feed Thread", (o) => RSSUpdateFeedThreadProc(o as string));
                // The worker runs in a single-threaded apartment, and RSSFeedItem objects are
                // constructed on this thread.
                _updateRSSFeedThread.SetApartmentState(ApartmentState.STA);

                // This is set before Start so a tick during startup cannot launch a second thread;
                // the catch resets it if creation or start fails.
                _threadRunning = true;
                _updateRSSFeedThread.Start(_feedUri);
            }
            catch (Exception err)
            {
                _threadRunning = false;
                _log.Error(err);
            }
        }

        /// <summary>
        /// Null items sort first. Other items sort by descending publish date because y is compared
        /// with x, so 10:00 comes before 9:00.
        /// </summary>
        private class FeedComparer : IComparer<OMSyndicationItem>
        {
            public int Compare(OMSyndicationItem x, OMSyndicationItem y)
            {
                int result;
                if (x == null) result = y == null ? 0 : -1;
                else if (y == null) result = 1;
                else result = y.PublishDate.CompareTo(x.PublishDate);
                return result;
            }
        }

        private void UpdateRSSFeedDocument(OMSyndicationFeed feed)
        {
            var items = new List<RSSFeedItem>();
            try
            {
                if (feed != null)
                {
                    _rssFeedDescription = feed.Description;
                    var comparer = new FeedComparer();

                    // OrderBy is a stable sort, so items with equal dates keep their feed order.
                    IOrderedEnumerable<OMSyndicationItem> sorted = feed.Items.OrderBy(OMSyndicationItem => OMSyndicationItem, comparer);

                    bool first = true;
                    foreach (var OMSyndicationItem in sorted)
                    {
                        var item = new RSSFeedItem(feed, OMSyndicationItem, hlk_RequestNavigate);

                        items.Add(item);

                        if (first)
                        {
                            // The expander header shows the title of the newest item.
                            _expanderHeaderText = item.Title;
                            first = false;
                        }
                    }

                }
                else
                {
                    _resetDescription = true;
                    // A null feed, either from a failed load or passed in, leaves items empty.
                    // FinishUpdate then clears every collection, and the next StartReader shows
                    // the loading text again.
                    _rssFeedDescription = StringTable.Get(SRID.String_RSSFeedReadError, "Unable to read RSS feed {0}. Please contact your administrator for assistance.", _feedUri);
                }
                _countRSSFeedItems = items.Count;
                // The top index is written straight to the field, which bypasses the clamp and the
                // slot rebuild in the TopRSSFeedItem setter.
                _topRSSFeedItem = 1;
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            // This is cleared even after an exception, and before the UI merge runs, so the next
            // tick can start a download while FinishUpdate is still queued.
            _threadRunning = false;

            // The merge must run on the dispatcher thread because it changes collections bound to
            // the view.
            BaseViewModel.Dispatcher.BeginInvoke((Action<List<RSSFeedItem>>)FinishUpdate, items);
        }

        private void FinishUpdate(List<RSSFeedItem> items)
        {
            // An empty result, including a failed read, clears the map and both lists instead of
            // keeping stale items.
            if (items == null || items.Count == 0)
            {
                _itemMap.Clear();
                _items.Clear();
                _topItems.Clear();
            }
            else
            {
                //update any existing items with any new values.

                for (int i = 0; i < items.Count; ++i)
                {
                    var item = items[i];

                    RSSFeedItem oldItem;

                    // A known key keeps its old instance, updated with the new values and put in
                    // the new position, so bindings to that object stay valid.
                    if (_itemMap.TryGetValue(item.Key, out oldItem))
                    {
                        oldItem.CopyFrom(item);
                        items[i] = oldItem;
                    }
                    else
                    {
                        _itemMap[item.Key] = item;
                    }
                }

                //sync the lists. removed stale items and keep track of them so we can remove them from our map.

                var removedItems = new List<RSSFeedItem>();
                // Sync fills removedItems with the items it drops from _items, and those keys are
                // then removed from the map so the map tracks only items still shown.
                _items.Sync(items, removedItems);
                _topItems.Sync(items);
                foreach (var item in removedItems)
                    _itemMap.Remove(item.Key);
            }

            // Both the empty and the merge paths end here.
            FinishInit();
        }

        /// <summary>
        /// The four slot properties are recomputed only from here, which the TopRSSFeedItem setter
        /// calls when the value changes.
        /// </summary>
        private void UpdateRSSFeedButtons()
        {
            // With top 5 and count 6, bot is 8 and the bottom becomes 6, so the slots show
            // Items[4], Items[5], null and null.
            var bot = TopRSSFeedItem + 3;
            BottomRSSFeedItem = CountRSSFeedItems > bot ? bot : CountRSSFeedItems;

            for (int i = 0; i < 4; ++i)
            {
                int x = TopRSSFeedItem + i;
                switch (i)
                {
                    case 0:
                        // Positions are 1-based but Items is 0-based, hence x - 1; positions past
                        // the bottom give an empty slot.
                        RSSFeedItem1 = x <= BottomRSSFeedItem ? Items[x - 1] : null;
                        break;
                    case 1:
                        RSSFeedItem2 = x <= BottomRSSFeedItem ? Items[x - 1] : null;
                        break;
                    case 2:
                        RSSFeedItem3 = x <= BottomRSSFeedItem ? Items[x - 1] : null;
                        break;
                    case 3:
                        RSSFeedItem4 = x <= BottomRSSFeedItem ? Items[x - 1] : null;
                        break;

                    default:
                        break;
                }
            }
        }

        private void RSSUpdateFeedThreadProc(string feedUri)
        {
            OMSyndicationFeed feed = null;

            try
            {
                // A load failure is logged and turned into a null feed, which
                // UpdateRSSFeedDocument shows as the read-error message.
                feed = OMSyndicationFeed.Load(feedUri);
            }
            catch (Exception e)
            {
                _log.Error(e);
                feed = null;
            }

            UpdateRSSFeedDocument(feed);
        }

        private void hlk_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Uri uri = e.Uri;
                // Only absolute http or https links are passed to the shell. Relative links, other
                // schemes and null URIs are only logged.
                if (uri != null && uri.IsAbsoluteUri &&
                    (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(uri.ToString());
                }
                else
                {
                    _log.Info("Not opening link '{0}'", uri);
                }
            }
            catch(Exception ex)
            {
                _log.Error(ex);
            }
            // The event is marked handled in every path, including after an exception.
            e.Handled = true;
        }

        public void AddRSSFeed(string url, string name)
        {
            _rssFeeds.Items.Add(new RSSFeed(url, name));
            // The feed just added becomes the selected one, and the next download uses it.
            _rssFeeds.SelectedItem = _rssFeeds.Items[_rssFeeds.Items.Count - 1];
        }

        public void SetRSSFeed(string url)
        {
            // The feed list is replaced with one entry, and that entry is selected.
            _rssFeeds.Items.Clear();
            _rssFeeds.Items.Add(new RSSFeed(url));
            _rssFeeds.SelectedItem = _rssFeeds.Items[0];
        }

        public void StartReader()
        {
            if (_resetDescription)
            {
                RSSFeedDescription = StringTable.Get(SRID.String_RSSFeedLoading, "Downloading RSS Feed.  It will be displayed in a moment.");
                FormStatus = EnumFormStatus.INITIALIZING;
                _resetDescription = false;
            }
            _ignoreTimerUpdate = true;
            // Setting _ignoreTimerUpdate first keeps a concurrent UpdateInterval change from
            // overriding this 25 ms first tick.
            _dtFeedUpdate.Interval = TimeSpan.FromMilliseconds(25);
            _dtFeedUpdate.Start();
        }

        public void StopReader()
        {
            // Only the timer stops. A download thread already running still finishes and queues
            // its results.
            _dtFeedUpdate.Stop();
        }
    }
}
