/*
 * Builds a quick-launch bar of application buttons from the combined admin and user launch lists
 * held by AppLaunchUtil. OnApplyTemplate picks up the template parts, snapshots the scrolling
 * toolbar's existing children and calls InitToolBars. AppLaunchUtil's Updated event also calls
 * InitToolBars while the control is loaded. The change check runs on App.EpDispatcher, and when
 * the list changed or this is the first build, FinishInitToolBars runs on App.UiDispatcher to sync
 * Items and rebuild the buttons. _appTBItems carries the latest list between those two
 * dispatchers, and every button launches its app through the shared static LaunchApplication
 * command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using iMobility.Brokers;
using iMobility.Model;
using iMobility.Util;
using iMobility.ViewModel;
using sydeTix.Logger;
using sydeTix.PluginConstants;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Presentation.Utils;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.UserControls
{
    [TemplatePart(Name = "PART_PinnedToolBar", Type = typeof (ItemsControl))]
    [TemplatePart(Name = "PART_AppToolBarScrollViewer", Type = typeof (ScrollViewer))]
    [TemplatePart(Name = "PART_ScrollingToolBar", Type = typeof (ItemsControl))]
    public partial class AppToolbar
    {
        #region Constructor
        
        /// <summary>
        /// Gives every instance its own Items collection, because the registered default of the
        /// Items dependency property is null.
        /// </summary>
        public AppToolbar()
        {
            Items = new ObservableCollectionEx<AppToolBarItem>();
            // InitializeComponent is skipped in design mode, so the generated XAML content is not
            // loaded there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                InitializeComponent();
            }
        }
        #endregion

        #region Definitions
        private static readonly AppLog _log;
        private static readonly AppLaunchBroker _broker;
        /// <summary>
        /// Width of one scrollbar line button; two of them are subtracted from the viewer width
        /// when counting pinned slots.
        /// </summary>
        public const double ScrollBarLineButtonWidth = 12;
        /// <summary>
        /// Number of pinned buttons that fit. It stays zero, so nothing is pinned, until
        /// SetToolbarButtonDimensions parses an ImageSize and computes it.
        /// </summary>
        private int _maxPinnedAppsAllowed;
        /// <summary>
        /// Keeps one AppToolBarItem instance per AppId across rebuilds, so objects already handed
        /// out keep receiving updates.
        /// </summary>
        private readonly Dictionary<string, AppToolBarItem> _itemMap = new Dictionary<string, AppToolBarItem>();
        /// <summary>
        /// Children that the template put into the scrolling toolbar. They are captured in
        /// OnApplyTemplate and put back first on every rebuild, so app buttons always follow them.
        /// </summary>
        private readonly List<object> _originalItems = new List<object>();
        /// <summary>
        /// Latest list of items that have icons. HaveAppsChanged replaces it on App.EpDispatcher,
        /// and FinishInitToolBars reads it and updates it in place on App.UiDispatcher.
        /// </summary>
        private List<AppToolBarItem> _appTBItems = new List<AppToolBarItem>();
        /// <summary>
        /// Forces the next build even when the list did not change, and gates the one-time button
        /// sizing. OnApplyTemplate resets it whenever a new template supplies a scrolling toolbar.
        /// </summary>
        private bool _firstInit = true;

        /// <summary>
        /// Template parts looked up in OnApplyTemplate; any of them may be null, and every use
        /// checks for that.
        /// </summary>
        public ItemsControl PinnedToolBar;
        public ItemsControl ScrollingToolBar;
        public ScrollViewer AppToolBarScrollViewer;

        /// <summary>
        /// Registers the read-only Items, ButtonHeight and ButtonWidth properties with their keys,
        /// so only this class can set them. It also creates the logger, broker and command that all
        /// instances share.
        /// </summary>
        static AppToolbar()
        {
            _log = new AppLog("`AppToolBar:", true); 
            _broker = new AppLaunchBroker();
            ItemsPropertyKey = DependencyProperty.RegisterReadOnly(
                   "Items",
                   typeof(ObservableCollectionEx<AppToolBarItem>),
                   typeof(AppToolbar),
                   new UIPropertyMetadata(null));

            ItemsProperty = ItemsPropertyKey.DependencyProperty;

            ButtonHeightPropertyKey = DependencyProperty.RegisterReadOnly(
                "ButtonHeight",
                typeof(double),
                typeof(AppToolbar),
                new UIPropertyMetadata(20.0));

            ButtonHeightProperty = ButtonHeightPropertyKey.DependencyProperty;

            ButtonWidthPropertyKey = DependencyProperty.RegisterReadOnly(
                "ButtonWidth",
                typeof(double),
                typeof(AppToolbar),
                new UIPropertyMetadata(20.0));

            ButtonWidthProperty = ButtonWidthPropertyKey.DependencyProperty;
            // One static command serves every toolbar instance; the clicked item arrives as the
            // command parameter.
            LaunchApplication = new RelayCommand(LaunchApplication_Executed, LaunchApplication_CanExecute);
        }
        #endregion

        #region Properties
        public ObservableCollectionEx<AppToolBarItem> Items
        {
            get => base.GetValue(ItemsProperty) as ObservableCollectionEx<AppToolBarItem>;
            private set => base.SetValue(ItemsPropertyKey, value);
        }

        public static readonly DependencyPropertyKey ItemsPropertyKey;
        public static readonly DependencyProperty ItemsProperty;

        /// <summary>
        /// Both button sizes default to 20. They are set once during the first build, from the
        /// toolbar height or from the configured ImageSize.
        /// </summary>
        public double ButtonHeight 
        {
            get => (double)GetValue(ButtonHeightProperty);
            private set => SetValue(ButtonHeightPropertyKey, value);
        }


        private static readonly DependencyPropertyKey ButtonHeightPropertyKey;
        public static readonly DependencyProperty ButtonHeightProperty;


        public double ButtonWidth 
        {
            get => (double)GetValue(ButtonWidthProperty);
            private set => SetValue(ButtonWidthPropertyKey, value);
        }

        private static readonly DependencyPropertyKey ButtonWidthPropertyKey;
        public static readonly DependencyProperty ButtonWidthProperty;


        public static RelayCommand LaunchApplication { get; private set; }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Clear app buttons from app toolbar(s) that was created 
        /// by us. It is assumed that the context and style are the same
        /// as those created by InitToolBars
        /// </summary>
        private void ClearAppToolbars()
        {
            // The pinned toolbar is emptied and collapsed; FinishInitToolBars shows it again only
            // if it receives buttons.
            if (PinnedToolBar != null)
            {
                PinnedToolBar.Items.Clear();
                PinnedToolBar.Visibility = Visibility.Collapsed;
            }

            // restore scrolling toolbar
            if (ScrollingToolBar != null)
            {
                // Drops everything added since the template was applied, leaving only the snapshot
                // taken in OnApplyTemplate.
                ScrollingToolBar.Items.Clear();
                foreach (var item in _originalItems)
                {
                    ScrollingToolBar.Items.Add(item);
                }
            }
        }

        private void SetToolbarButtonDimensions()
        {
            // Both sides start at the scrolling toolbar's Height; a parsed ImageSize below
            // overrides this.
            if( ScrollingToolBar != null )
            {
                // by default size of button is the same as app-toolbar height
                ButtonWidth = ScrollingToolBar.Height;
                ButtonHeight = ScrollingToolBar.Height;
            }

            // our toolbar buttons are square
            if (!string.IsNullOrEmpty(UIConfig.Instance.IsAppToolbarEnabled.ImageSize))
            {
                var size = UIConfig.Instance.IsAppToolbarEnabled.ImageSize.ToLowerInvariant();
                // ImageSize is read as width x height. For "32x32", idx is 2, giving "32" and
                // "32". Because idx must be greater than 0, a value such as "x32" or one without
                // an x leaves the size taken from the toolbar height.
                var idx = size.IndexOf("x", StringComparison.OrdinalIgnoreCase);
                if (idx > 0)
                {
                    var wstr = size.Substring(0, idx).Trim();
                    var hstr = size.Substring(idx + 1).Trim();
                    // A part that fails to parse leaves its TryParse result at 0, and that 0
                    // becomes the button dimension.
                    int.TryParse(wstr, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out var w);
                    int.TryParse(hstr, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out var h);
                    ButtonWidth = w;
                    ButtonHeight = h;
                    _log.Info("Setting toolbar image size to {0}x{1}, base on image size {2}", w, h, size);
                    // Pinned slots are computed only here, from the parsed width, so they depend
                    // on the viewer's ActualWidth at the time of the first build.
                    InitNumberOfPinnedAppsAllowed(ButtonWidth);
                }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Converts each launch entry with the broker and keeps only those whose IconImage is set,
        /// so apps without an icon never get a button. For example, 5 entries of which 3 have icons
        /// log "5 items found, 3 have icons".
        /// </summary>
        private List<AppToolBarItem> GetNewAppTBItemsList(List<AppToLaunch> adminApps)
        {
            var newTBItems = adminApps.ConvertAll<AppToolBarItem>(_broker.Convert);
            var items = newTBItems.FindAll(o => o.IconImage != null);

            _log.Info("{0} items found, {1} have icons", adminApps.Count, items.Count);

            return items;
        }

        /// <summary>
        /// Compares the freshly converted list with _appTBItems position by position, so a pure
        /// reorder counts as a change. When something changed, it stores the new list in
        /// _appTBItems, which is the list FinishInitToolBars later builds from.
        /// </summary>
        private bool HaveAppsChanged(List<AppToLaunch> apps)
        {
            var changed = false;
            var newTBItems = GetNewAppTBItemsList(apps);
            var count = newTBItems.Count;
            if (count != _appTBItems.Count)
            {
                changed = true;
            }
            else if (newTBItems.Find(o => o.HasIconUpdated) != null)
            {
                // Any item that reports HasIconUpdated forces a rebuild, even if every field
                // compares equal.
                changed = true;
            }
            else
            {
                // The count matches and no icon was updated, so the first pair that AreItemsEqual
                // finds different ends the scan.
                for (var i = 0; i < count; i++)
                {
                    if (!AreItemsEqual(_appTBItems[i], newTBItems[i]))
                    {
                        changed = true;
                        break;
                    }
                }
            }
            if (changed)
            {
                _appTBItems = newTBItems;
            }
            return changed;
        }

        /// <summary>
        /// x must not be null; a null y counts as unequal. Strings compare ordinally except Icon,
        /// which ignores case. IconImage must be the very same object, so a reloaded image counts
        /// as a change.
        /// </summary>
        private static bool AreItemsEqual(AppToolBarItem x, AppToolBarItem y)
        {
            return y != null
                && string.Equals(x.AppId, y.AppId, StringComparison.Ordinal)
                && string.Equals(x.Name, y.Name, StringComparison.Ordinal)
                && string.Equals(x.Description, y.Description, StringComparison.Ordinal)
                && string.Equals(x.Location, y.Location, StringComparison.Ordinal)
                && string.Equals(x.Arguments, y.Arguments, StringComparison.Ordinal)
                && string.Equals(x.WorkingDir, y.WorkingDir, StringComparison.Ordinal)
                && string.Equals(x.Icon, y.Icon, StringComparison.OrdinalIgnoreCase) // ignore case
                && ReferenceEquals(x.IconImage, y.IconImage)
                && x.AppType == y.AppType
                && x.IsPinned == y.IsPinned;
        }

        /// <summary>
        /// Adds admin apps first and then user apps, which fixes the toolbar order and decides
        /// which pinned apps get the limited pinned slots. It returns null only when both sources
        /// are null; two empty lists give an empty list.
        /// </summary>
        private List<AppToLaunch> GetDefinedLaunchApps()
        {
            var apps = new List<AppToLaunch>();
            var admin = AppLaunchUtil.Instance.AdminApps;
            var user = AppLaunchUtil.Instance.UserApps;
            var found = false;
            if (admin != null)
            {
                apps.AddRange(admin);
                found = true;
            }
            if (user != null)
            {
                apps.AddRange(user);
                found = true;
            }
            if (!found)
            {
                return null;
            }
            return apps;
        }

        /// <summary>
        /// Compute how many pinned apps fit on the button toolbar
        /// based on the toolbar width
        /// </summary>
        /// <param name="width">Width of a single button</param>
        private void InitNumberOfPinnedAppsAllowed(double width)
        {
            // Without the viewer, the previous count is kept. Example: an ActualWidth of 300 and a
            // button width of 32 give (300 - 24) / 32 = 8.625, truncated to 8, and minus one this
            // leaves 7 pinned slots.
            if (AppToolBarScrollViewer == null)
            {
                return;
            }

            // AppToolBarScrollViewer.ActualWidth is the width of the button toolbar that is
            // visible to the user, minus the two scrollbar line buttons
            _maxPinnedAppsAllowed = (int)((AppToolBarScrollViewer.ActualWidth - ScrollBarLineButtonWidth * 2) / width) -1;
        }

        /// <summary>
        /// The signature fits both the direct call from OnApplyTemplate and the
        /// AppLaunchUtil.Updated event. A false HasAppToolbar tears the buttons down at once.
        /// Otherwise the work is queued on App.EpDispatcher at Background priority and this method
        /// returns immediately.
        /// </summary>
        private void InitToolBars(object sender = null, EventArgs e = null)
        {
            // always disable toolbar if not enabled even if update is not enabled
            if (UIConfig.Instance.HasAppToolbar == false)
            {
                ClearAppToolbars();
                return;
            }

            App.EpDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(AsyncInitToolBars));
        }

        private void AsyncInitToolBars()
        {
            var apps = GetDefinedLaunchApps();
            // A null app list counts as unchanged, but on the first build FinishInitToolBars still
            // runs so the toolbar is cleared and sized.
            var changed = apps != null && HaveAppsChanged(apps);
            if (_firstInit || changed)
            {
                // UI elements are touched only in FinishInitToolBars, which is marshalled to
                // App.UiDispatcher.
                App.UiDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(FinishInitToolBars));
            }
        }

        /// <summary>
        /// First syncs the bindable Items collection with _appTBItems. Then it rebuilds both
        /// toolbars from scratch: it restores the original children, sizes the buttons on the first
        /// pass and adds one button per item. It also re-hosts the scrolling toolbar and shows the
        /// pinned bar only if that bar has buttons.
        /// </summary>
        private void FinishInitToolBars()
        {
            // With no apps that have icons, both the lookup map and Items are emptied.
            if (_appTBItems.Count == 0)
            {
                _itemMap.Clear();
                Items.Clear();
            }
            else
            {
                // sync with existing items:
                var newItems = _appTBItems;
                for (var i = 0; i < newItems.Count; i++)
                {
                    var newItem = newItems[i];
                    // we must update the current item because there are external references to it
                    // i.e.: other code might have a reference to item, and if we replace item with newItem,
                    //       other code would have a stale version. Example: it holds a reference for a button in
                    //       appbar selection window, so when we call item.CopyFrom(newItem), the button will be
                    //       automatically updated via binding to AppBarButtonWidth and AppBarButtonHeight
                    if (_itemMap.TryGetValue(newItem.AppId, out var item))
                    {
                        // The existing instance takes the new values and replaces newItem in the
                        // list. Because newItems is _appTBItems itself, the stored list ends up
                        // holding the long-lived instances. With a duplicate AppId, both slots end
                        // up pointing to one instance that carries the later entry's data.
                        item.CopyFrom(newItem);
                        newItems[i] = item;
                    }
                    else
                    {
                        // The first time an AppId is seen, the new object becomes the tracked
                        // instance.
                        _itemMap[newItem.AppId] = newItem;
                    }
                }

                var removedItems = new List<AppToolBarItem>();
                // Sync brings Items in line with newItems and reports in removedItems what it
                // dropped. Those AppIds are then forgotten, so an app that reappears gets a fresh
                // instance.
                Items.Sync(newItems, removedItems);

                foreach (var removed in removedItems)
                {
                    _itemMap.Remove(removed.AppId);
                }
            }

            // Every rebuild starts from the original children, so app buttons are never added
            // twice.
            ClearAppToolbars();

            // Sizing waits for the first build. It runs again after a new template, because
            // OnApplyTemplate sets _firstInit back to true.
            if (_firstInit)
            {
                _firstInit = false;
                SetToolbarButtonDimensions();
            }
            if (_appTBItems != null && _appTBItems.Count > 0 && ScrollingToolBar != null)
            {
                // pin counts the remaining pinned slots. With 2 slots and three pinned apps, the
                // first two go to the pinned bar and the third falls through to the scrolling bar,
                // as every unpinned app does.
                int pin = _maxPinnedAppsAllowed;
                foreach (var item in _appTBItems)
                {
                    Logic.Assert(item.IconImage != null, "IconImage for '{0}' is null", item);
                    // The button gets the QuickLaunchButtonStyle style, the AppId as its Uid, and
                    // the item as the parameter for the shared LaunchApplication command.
                    var button = CreateButton<Button>(item.IconImage, "QuickLaunchButtonStyle", item.AppId, LaunchApplication, item);
                    if (button != null)
                    {
                        // The tooltip uses Description and falls back to Name when Description is
                        // null or empty.
                        button.ToolTip = string.IsNullOrEmpty(item.Description) ? item.Name : item.Description;
                        if (item.IsPinned && pin > 0 && PinnedToolBar != null)
                        {
                            pin--;
                            PinnedToolBar.Items.Add(button);
                        }
                        else if (ScrollingToolBar != null)
                        {
                            ScrollingToolBar.Items.Add(button);
                        }
                    }
                    else
                    {
                        _log.Info("Error creating button for AppId({0}), AppName({1}), Icon({2})", item.AppId, item.Name, item.Icon);
                    }
                }
            }
            else
            {
                _log.Info("No applications defined or GetAdminDefinedLaunchApps() returned null");
            }

            if (AppToolBarScrollViewer != null)
            {
                // Content is cleared before the same toolbar is assigned again, because assigning
                // an unchanged value would not count as a property change.
                AppToolBarScrollViewer.Content = null;
                AppToolBarScrollViewer.Content = ScrollingToolBar;
            }

            if (PinnedToolBar != null)
            {
                // The pinned bar stays collapsed when no pinned app got a slot, which includes the
                // case where _maxPinnedAppsAllowed is zero.
                PinnedToolBar.Visibility = PinnedToolBar.Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Looks up styleKey in rd; a missing key gives null. A value that is not a Style throws on
        /// the cast, which is logged and also gives null.
        /// </summary>
        private Style GetTheStyle(ResourceDictionary rd, string styleKey)
        {
            try
            {
                return (Style)rd[styleKey];
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Creates a T button that shows tbBitmap in an Image with high-quality scaling, applies
        /// the named style and sets uid, command and parameter. Any exception is logged and the
        /// method returns null, which FinishInitToolBars logs before skipping that item.
        /// </summary>
        private T CreateButton<T>(ImageSource tbBitmap, string styleKey, string uid, ICommand command, object commandParameter)
            where T : ButtonBase, new()
        {
            T myButton = null;
            try
            {
                myButton = new T();

                if (tbBitmap != null)
                {
                    //Create an Image and set it as the Content of the button so that the Style can position it
                    var image = new Image();
                    RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
                    image.Source = tbBitmap;
                    myButton.Content = image;
                }

                // Assign the Style if there is one available
                if (styleKey != null)
                {
                    Style style = null;

                    // Local resources are searched before App.Current.Resources, so a style
                    // defined on the control wins over an application-wide one. If neither has the
                    // key, the button keeps its default style.
                    style = GetTheStyle(Resources, styleKey);
                    if (style == null)
                    {
                        style = GetTheStyle(App.Current.Resources, styleKey);
                    }

                    if (style != null)
                    {
                        myButton.Style = style;
                    }
                }

                myButton.Uid = uid;
                myButton.Command = command;
                myButton.CommandParameter = commandParameter;
                myButton.MouseDoubleClick += (sender, e) => { e.Handled = true; };
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                myButton = null;
            }

            return myButton;
        }
        #endregion
        #region RoutedEvents

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Suppression is OK here.")]
        private void AppToolbar_Loaded(Object sender, RoutedEventArgs e)
        {
            // Loaded subscribes and Unloaded unsubscribes, so only loaded toolbars rebuild on
            // Updated. Because the subscription comes first, any Updated raised by InvalidateCache
            // reaches InitToolBars.
            AppLaunchUtil.Instance.Updated += InitToolBars;
            AppLaunchUtil.InvalidateCache();
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", 
            Justification = "Editor is not able to detect event handling of Loaded event properly as a result its missing the calling method.")]
        private void AppToolbar_Unloaded(Object sender, RoutedEventArgs e)
        {
            AppLaunchUtil.Instance.Updated -= InitToolBars;
        }

        /// <summary>
        /// The can execute method of the launch application command
        /// </summary>
        private static bool LaunchApplication_CanExecute(object param)
        {
            // Only an AppToolBarItem parameter enables the command.
            return param is AppToolBarItem;
        }

        /// <summary>
        /// The execution method of the launch application command
        /// </summary>
        private static void LaunchApplication_Executed(object param)
        {
            var item = param as AppToolBarItem;
            _log.Info("Executing application appId({0})", item.AppId);
            // Converts the item back to an AppToLaunch with the same broker that built it, then
            // launches it.
            AppLaunchUtil.LaunchApplication(_broker.Convert(item));
        }
        #endregion

        #region Inherited Methods
        public override void OnApplyTemplate()
        {
            // The as casts leave a field null when a part is missing or has another type.
            PinnedToolBar = this.GetTemplateChild("PART_PinnedToolBar") as ItemsControl;
            ScrollingToolBar = this.GetTemplateChild("PART_ScrollingToolBar") as ItemsControl;
            AppToolBarScrollViewer = this.GetTemplateChild("PART_AppToolBarScrollViewer") as ScrollViewer;

            // The snapshot is retaken from the new template before any app buttons are added, so
            // only children defined by the template count as originals.
            _originalItems.Clear();
            if (ScrollingToolBar != null)
            {
                _firstInit = true;
                foreach (var item in ScrollingToolBar.Items)
                {
                    _originalItems.Add(item);
                }
            }

            base.OnApplyTemplate();
        
            // Builds the toolbar for the new template after base.OnApplyTemplate has run.
            InitToolBars();
        }
        #endregion
    }
}
