/*
 * Runs the application's notification-area icon: it creates the tray icon, picks and animates its
 * image from the view model's state, shows a popup on left-click and a context menu on
 * right-click. The context menu is built from separate per-category item lists (apps, links,
 * token, conflicts, VPN, standard). Change events from the app and conflict sources start short
 * timers. Their ticks rebuild only the affected list and then start a menu timer that puts all
 * lists back together. The shared view model singleton supplies icon state, commands and tooltip
 * text. Init must run before any of the icon, menu or popup paths can work.
 */
namespace iMobility
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Windows.Threading;
	using System.Windows;
	using System.Windows.Interop;
	using System.Drawing;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Data;
	using System.Windows.Input;
	using iMobility.UserControls;
	using sydeTix.PluginConstants;
	using sydeTix.Presentation.Threading;
	using sydeTix.Presentation.Utils;
	using sydeTix.Logger;
	using iMobility.Resources;
	using iMobility.ViewModel;
	using ConflictDetection;
	using iMobility.Util;

	internal class SystemTray : IDisposable
	{
		#region Constants and Statics

		private const string _defaultAppIconStripURI = @"pack://application:,,,/iMobilityResources;Component/Images/DefaultSystemTrayIcon16x16.png";

		/// <summary>
		/// Shared by all instances; the tray logs through this one logger.
		/// </summary>
		private static readonly IAppLog _log = new AppLog("", true);

		private static readonly MainWindowViewModel _mainVM = MainWindowViewModel.Instance;

		#endregion





		#region Member variables

		/// <summary>
		/// Steps through the image strip while the state is Connecting; UpdateSysTrayIcon starts
		/// and stops it.
		/// </summary>
		private readonly DispatcherTimer _animationTimer = new DispatcherTimer();

		/// <summary>
		/// The three 100 ms refresh timers each stop themselves in their Tick handler, so several
		/// update events that arrive before the next tick lead to one rebuild.
		/// </summary>
		private readonly DispatcherTimer _refreshContextMenuTimer = new DispatcherTimer();

		private readonly DispatcherTimer _refreshAppItemsTimer = new DispatcherTimer();

		private readonly DispatcherTimer _refreshConflictItemsTimer = new DispatcherTimer();

		/// <summary>
		/// Each menu category has its own list, so one category can be rebuilt on its own and
		/// RefreshContextMenu can merge the lists again in a fixed order.
		/// </summary>
		private readonly List<object> _appItems = new List<object>();

		private readonly List<object> _internetLinkItems = new List<object>();

		private readonly List<object> _vpnItems = new List<object>();

		private readonly List<object> _tokenItems = new List<object>();

		private readonly List<object> _conflictItems = new List<object>();

		private readonly List<object> _standardItems = new List<object>();

		private IconImageStrip _iconImageStrip;

		/// <summary>
		/// Index into FormsIconList for the next animation frame; reset to 0 whenever the icon
		/// state is applied.
		/// </summary>
		private int _myImageIndex;

		private ContextMenu _ctxTrayMenu;

		private System.Windows.Forms.NotifyIcon _sydeTixTrayNotify;

		private Popup _trayPopup;

		private DispatcherTimer _updateTrayPopupTimer;

		/// <summary>
		/// Counts popup-update ticks; see OnUpdateTrayPopup_Tick for how it keeps the update timer
		/// alive.
		/// </summary>
		private int _trayPopupTimerCountDown;

		#endregion





		#region Construction

		static SystemTray()
		{
			// Captured once for every instance; Init uses it to post context menu construction
			// onto the UI thread.
			Dispatcher = App.UiDispatcher;
		}

		public SystemTray()
		{
			// All four timers use the same 100 ms interval and run on the thread that constructs
			// this object.
			_animationTimer.Interval = TimeSpan.FromMilliseconds(100);
			_animationTimer.Tick += OnAnimationTimer_Tick;

			_refreshContextMenuTimer.Interval = TimeSpan.FromMilliseconds(100);
			_refreshContextMenuTimer.Tick += delegate(object sender, EventArgs e) { RefreshContextMenu(); };

			_refreshAppItemsTimer.Interval = TimeSpan.FromMilliseconds(100);
			_refreshAppItemsTimer.Tick += OnAppsUpdated;

			_refreshConflictItemsTimer.Interval = TimeSpan.FromMilliseconds(100);
			_refreshConflictItemsTimer.Tick += OnConflictUpdated;
		}

		#endregion





		#region System Tray Init/Dispose

		internal void Init()
		{
			// The icon is created only once and only when tray display is enabled; after Dispose
			// clears the field, a later Init creates it again.
			if (_sydeTixTrayNotify == null && App.ShowInSystemTray)
			{
				// Initialize the task bar icon
				this.InitTaskbarIcon();

				// The task bar icon's context menu could take a while to construct,
				//   so run it asynchronously so it doesn't hold up the task bar icon being
				//   seen as soon as possible.
				Dispatcher.BeginInvoke(new Action(this.InitContextMenu));
			}

			// Reset even when no icon is created, so an earlier exit flag does not block
			// RefreshContextMenu from assigning items.
			SystemTray.IsAppExiting = false;
		}

		public void Dispose()
		{
			if (_sydeTixTrayNotify != null)
			{
				_log.Info("Disposing of _sydeTixTrayNotify");
				_sydeTixTrayNotify.Dispose();
				// Cleared so a second Dispose does nothing and Init sees that no icon exists.
				_sydeTixTrayNotify = null;
			}
		}

		#endregion





		#region Properties

		internal static Boolean IsAppExiting { get; set; }

		internal Boolean IsContextMenuOpen { get; set; }

		/// <summary>
		/// Gets or sets the dispatcher needed for UI thread control.
		/// </summary>
		private static DispatcherEx Dispatcher { get; set; }

		#endregion





		#region System Tray Taskbar Icon

		/// <summary>
		/// Called directly with no sender for the first attempt, and later as the Tick handler of a
		/// retry timer, which is why it has the event-handler signature.
		/// </summary>
		private void InitTaskbarIcon(object sender = null, EventArgs e = null)
		{
			// Used to retry system tray icon creation when it has failed (presumably because explorer's system tray
			//   window is not ready).

			const int MaxRetryAttempts = 20;  // 5 seconds
			const int DispatcherIntervalMilliseconds = 250;

			int attempt = 1;  // The first attempt is #1.

			// On a retry the sender is the timer; it is stopped at once, so each tick makes
			// exactly one attempt, and its Tag holds the attempt number.
			DispatcherTimer timer = (DispatcherTimer)sender;
			if (timer != null)
			{
				timer.Stop();
				attempt = (int)timer.Tag;
			}

			_log.Info("Creating TaskBarIcon (Attempt #{0})...", attempt);

			try
			{
				_sydeTixTrayNotify = new System.Windows.Forms.NotifyIcon();
			}
			catch (Exception ex)
			{
				// Catch the exception caused by trying to add the task bar icon too early in app load-up.
				_log.Error(ex);

				if (timer == null)
				{
					// Create the timer and wire in the necessary handlers.
					timer = new DispatcherTimer(DispatcherPriority.Send);
					timer.Interval = TimeSpan.FromMilliseconds(DispatcherIntervalMilliseconds);
					timer.Tick += InitTaskbarIcon;
				}

				// Trace: attempt 1 fails, Tag becomes 2, and so on until attempt 20 fails and the
				// method gives up. That is at most 20 attempts and 19 waits of 250 ms each.
				if (attempt < MaxRetryAttempts)
				{
					// Try again on the next tick.
					_log.Error("TaskBarIcon creation failed, waiting 250ms then trying again.");
					timer.Tag = attempt + 1;
					timer.Start();
				}
				else
				{
					// Give up and don't show an icon.
					_log.Error("TaskBarIcon creation failed after {0} attempts, giving up.", MaxRetryAttempts);
				}
			}

			// Skipped after a failed attempt, so handlers are wired and the image set only once,
			// on the attempt that succeeds.
			if (_sydeTixTrayNotify != null)
			{
				InitIcon();

				UpdateSysTrayIcon();

				// Register callbacks for the system tray
				_sydeTixTrayNotify.MouseClick += OnTaskbarClick;
				_sydeTixTrayNotify.MouseDoubleClick += OnTaskbarDoubleClick;
				_sydeTixTrayNotify.MouseMove += OnTaskbarMouseMove;
			}

			_log.Info("Creating TaskBarIcon {0}!", _sydeTixTrayNotify != null ? "succeeded" : "failed");
		}

		/// <summary>
		/// The rebrand tray image is tried first; the default resource is used if the rebrand one
		/// cannot be loaded or has no NoNetworks icon.
		/// </summary>
		private void InitIcon()
		{
			string iconStripURI = _defaultAppIconStripURI;
			if (UIConfig.Instance.HasRebrand && !String.IsNullOrEmpty(UIConfig.Instance.ReBrand.TrayIcon))
			{
				iconStripURI = UIConfig.Instance.ReBrand.TrayIcon;
			}

			// Try to initialize the icon images.
			if (!InternalInitIcon(iconStripURI))
			{
				InternalInitIcon(_defaultAppIconStripURI);
			}
		}

		/// <summary>
		/// Initializes the image strip for the system tray icon.
		/// </summary>
		/// <param name="iconURI">The fully qualified url of the image to load.</param>
		private Boolean InternalInitIcon(String iconURI)
		{
			// A strip counts as valid only if it provides a NoNetworks icon. _iconImageStrip is
			// still replaced whenever the constructor returns, even when this result is false.
			Boolean result = false;

			if (!String.IsNullOrEmpty(iconURI))
			{
				try
				{
					_iconImageStrip = new IconImageStrip(iconURI);
					if (_iconImageStrip.FormsNoNetworksIcon != null)
					{
						// We have found a valid image strip
						result = true;
					}
				}
				catch (Exception ex)
				{
					_log.Error(ex);
					Logic.Fail(ex.Message);
				}
			}

			return result;
		}

		#endregion





		#region System Tray ContextMenu

		private void InitContextMenu()
		{
			// Setup event handler to detect changes to active application lists
			AppLaunchUtil.Instance.Updated += delegate(Object sender, EventArgs e) { _refreshAppItemsTimer.Start(); };

			ConflictMonitoring.Instance.Updated += (sender, e) => _refreshConflictItemsTimer.Start();

			// Initialize context menu items
			this.InitUserAppsTrayItems(_appItems);
			this.InitAdminAppsTrayItems(_appItems);
			this.InitInternetLinkItems(_internetLinkItems);
			this.InitVpnTrayItems(_vpnItems);
			this.InitTokenItems(_tokenItems);
			this.InitConflictDetectionItems(_conflictItems);
			this.InitStandardItems(_standardItems);

			// Add all items to context menu
			RefreshContextMenu();
		}

		/// <summary>
		/// Builds a fresh list each time and assigns it as ItemsSource, so the menu shows the
		/// current category lists. Display order is apps, links, token, conflicts, VPN, then
		/// standard items, which is not the order the lists are built in.
		/// </summary>
		void RefreshContextMenu()
		{
			// Stops the debounce timer so a refresh that was started by a category rebuild runs
			// only once.
			_refreshContextMenuTimer.Stop();

			List<object> ctxTrayMenuItems = new List<object>();

			// The ContextMenu is created on the first refresh and reused after that; its Loaded
			// and Closed handlers track IsContextMenuOpen.
			if (_ctxTrayMenu == null)
			{
				_ctxTrayMenu = new System.Windows.Controls.ContextMenu();
				_ctxTrayMenu.DataContext = _mainVM;
				_ctxTrayMenu.Placement = PlacementMode.Mouse;

				_ctxTrayMenu.Loaded += this.OnContextMenu_Loaded;
				_ctxTrayMenu.Closed += this.OnContextMenu_Closed;
			}

			ctxTrayMenuItems.AddRange(_appItems);
			ctxTrayMenuItems.AddRange(_internetLinkItems);
			ctxTrayMenuItems.AddRange(_tokenItems);
			ctxTrayMenuItems.AddRange(_conflictItems);
			ctxTrayMenuItems.AddRange(_vpnItems);
			ctxTrayMenuItems.AddRange(_standardItems);

			// While the app is exiting the menu keeps its previous items.
			if (!IsAppExiting)
			{
				_ctxTrayMenu.ItemsSource = ctxTrayMenuItems;
			}
		}

		private void OnContextMenu_Loaded(object sender, RoutedEventArgs e)
		{
			this.IsContextMenuOpen = true;
			_log.Info("SysTray ContextMenu Opened");
			
			// Once the menu's own window has rendered, it is brought to the foreground and the
			// menu takes focus.
			HwndSource windowHandleSource = (HwndSource)PresentationSource.FromVisual(_ctxTrayMenu);
			windowHandleSource.ContentRendered += delegate(Object sender2, EventArgs e2)
			{
				NativeMethods.SetForegroundWindow(((HwndSource)sender2).Handle);
				_ctxTrayMenu.Focus();
			};
		}

		private void OnContextMenu_Closed(object sender, RoutedEventArgs e)
		{
			this.IsContextMenuOpen = false;
			_log.Info("SysTray ContextMenu Closed");
		}

		private MenuItem CreateContextMenuItem(String name, String header, ICommand command)
		{
			return new MenuItem()
			{
				Name = name,
				Header = new System.Windows.Controls.TextBlock() { Text = header },
				Command = command
			};
		}

		private MenuItem CreateContextMenuItem(String name, String header, RoutedEventHandler handler)
		{
			// The cast to ICommand picks the other overload, which leaves Command null; the click
			// is handled through the Click event instead.
			MenuItem menuItem = CreateContextMenuItem(name, header, (ICommand)null);
			menuItem.Click += handler;
			return menuItem;
		}

		private MenuItem CreateQuickLaunchMenuItem(AppToLaunch app)
		{
			// The AppToLaunch is stored in Tag so OnQuickLaunchItem_Click can read it back.
			MenuItem menuItem = CreateContextMenuItem(FormatHelper.ConvertToName(String.Format("QuickLaunchMenuItem_{0}", app.AppName)), app.AppName, this.OnQuickLaunchItem_Click);
			menuItem.Tag = app;
			menuItem.ToolTip = app.AppDesc;
			return menuItem;
		}

		private MenuItem CreateConflictDetectionMenuItem(ConflictItem conflictItem)
		{
			MenuItem menuItem = CreateContextMenuItem(FormatHelper.ConvertToName(String.Format("ConflictMenuItem_{0}", conflictItem.Id)), conflictItem.UserMessage, this.OnConflictDetectionItem_Click);
			// The conflict Id is stored in Tag and passed to ToggleConflictItem when the item is
			// clicked.
			menuItem.Tag = conflictItem.Id;
			return menuItem;
		}

		private MenuItem CreateInternetLinkMenuItem(InternetLink link)
		{
			MenuItem menuItem = CreateContextMenuItem(FormatHelper.ConvertToName(String.Format("InternetLinkMenuItem_{0}", link.Name)), link.Name, this.OnInternetLink_Click);
			menuItem.Tag = link.Url;
			menuItem.ToolTip = link.Url;
			// The link is enabled only while the view model's ConnectedToInternet is true.
			BindingOperations.SetBinding(menuItem, MenuItem.IsEnabledProperty,
				new System.Windows.Data.Binding("ConnectedToInternet") { Source = _mainVM });
			return menuItem;
		}

		private void InitStandardItems(List<object> ctxTrayMenuItems)
		{
			ctxTrayMenuItems.Add(CreateContextMenuItem("Open", StringTable.Get(SRID.Systray_MenuItem_OpeniPass, "Open"), _mainVM.ShowMainWindowCommand));
			ctxTrayMenuItems.Add(CreateContextMenuItem("Update", StringTable.Get(SRID.Systray_MenuItem_UpdateiPass, "Update"), _mainVM.ShowUpdateCommand));
			ctxTrayMenuItems.Add(CreateContextMenuItem("Options", StringTable.Get(SRID.Systray_MenuItem_Options, "Options"), _mainVM.ShowOptionsCommand));
			// The Tutorial entry is added only when tutorials are enabled in configuration; the
			// other standard entries are always present.
			if (UIConfig.Instance.IsTutorialEnabled)
			{
				ctxTrayMenuItems.Add(CreateContextMenuItem("Tutorial", StringTable.Get(SRID.Systray_MenuItem_Tutorial, "Tutorial"), _mainVM.ShowTutorialCommand));
			}
			ctxTrayMenuItems.Add(CreateContextMenuItem("About", StringTable.Get(SRID.Systray_MenuItem_About, "About"), _mainVM.ShowAboutCommand));

			// Separator
			ctxTrayMenuItems.Add(new Separator());

			ctxTrayMenuItems.Add(CreateContextMenuItem("Exit", StringTable.Get(SRID.Systray_MenuItem_Exit, "Exit"), UIHelpers.ExitApplicationCommand));
		}

		private void InitAdminAppsTrayItems(List<object> ctxTrayMenuItems)
		{
			try
			{
				InitAppTrayItems(ctxTrayMenuItems, AppLaunchUtil.Instance.AdminApps);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
				Logic.Fail(ex.Message);
			}
		}

		private void InitUserAppsTrayItems(List<object> ctxTrayMenuItems)
		{
			try
			{
				InitAppTrayItems(ctxTrayMenuItems, AppLaunchUtil.Instance.UserApps);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
				Logic.Fail(ex.Message);
			}
		}

		/// <summary>
		/// Loads the app items from configuration.
		/// </summary>
		private void InitAppTrayItems(List<object> ctxTrayMenuItems, List<AppToLaunch> appsToLaunch)
		{
			// A null or empty list adds nothing, not even the trailing separator.
			if (appsToLaunch != null && appsToLaunch.Count > 0)
			{
				foreach (AppToLaunch appToLaunch in appsToLaunch)
				{
					MenuItem subMenuItem = CreateQuickLaunchMenuItem(appToLaunch);
					ctxTrayMenuItems.Add(subMenuItem);
				}

				// Separator
				ctxTrayMenuItems.Add(new Separator());
			}
		}

		private void InitInternetLinkItems(List<object> ctxTrayMenuItems)
		{
			Boolean hasUserItems = false;

			if (UIConfig.Instance.InternetLinks != null)
			{
				foreach (InternetLink link in UIConfig.Instance.InternetLinks)
				{
					if (link.IsEnabled)
					{
						ctxTrayMenuItems.Add(CreateInternetLinkMenuItem(link));
						hasUserItems = true;
					}
				}
			}

			// The separator is added only after at least one enabled link.
			if (hasUserItems)
			{
				ctxTrayMenuItems.Add(new Separator());
			}
		}

		private void InitVpnTrayItems(List<object> ctxTrayMenuItems)
		{
			try
			{
				MenuItem vpnMenuItem = new MenuItem();
				vpnMenuItem.Style = (Style)App.Current.Resources["VPNMenuItemStyle"];
				vpnMenuItem.Header = new TextBlock() { Style = (Style)App.Current.Resources["VPNMenuItemTextBlockStyle"] };

				Separator vpnSeparator = new Separator();
				// The separator copies the VPN item's Visibility, so it is shown or hidden along
				// with whatever the item style sets.
				BindingOperations.SetBinding(vpnSeparator, Separator.VisibilityProperty,
					new System.Windows.Data.Binding("Visibility") { Source = vpnMenuItem });

				ctxTrayMenuItems.Add(vpnMenuItem);
				ctxTrayMenuItems.Add(vpnSeparator);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
				Logic.Fail(ex.Message);
			}
		}

		private void InitTokenItems(List<object> ctxTrayMenuItems)
		{
			try
			{
				MenuItem tokenPasscodeItem = CreateContextMenuItem("GeneratePasscode",
					StringTable.Get(SRID.Systray_MenuItem_GeneratePasscode, "Generate Passcode"), _mainVM.GeneratePasscodeCommand);

				Separator tokenSeparator = new Separator();

				// A false IsTokenAuthenticationEnabled converts to Collapsed; the separator below
				// follows the item's visibility.
				BindingOperations.SetBinding(tokenPasscodeItem, MenuItem.VisibilityProperty,
					new Binding("IsTokenAuthenticationEnabled") { Source = OptionsPanelVM.Instance, Converter = new BooleanToVisibilityConverter() });

				BindingOperations.SetBinding(tokenSeparator, Separator.VisibilityProperty,
					new Binding("Visibility") { Source = tokenPasscodeItem });

				ctxTrayMenuItems.Add(tokenPasscodeItem);
				ctxTrayMenuItems.Add(tokenSeparator);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
				Logic.Fail(ex.Message);
			}
		}

		/// <summary>
		/// Loads the user-toggleable conflict detection items.
		/// </summary>
		private void InitConflictDetectionItems(List<object> ctxTrayMenuItems)
		{
			try
			{
				Boolean hasUserItems = false;

				// Add all conflicts that have been configured to a user to toggle
				IList<ConflictItem> userItems = ConflictMonitoring.Instance.UserItems;
				// Only items with a non-null UserMessage become menu entries; the separator is
				// added only if at least one was added.
				if (userItems != null && userItems.Count > 0)
				{
					foreach (ConflictItem conflictItem in userItems)
					{
						if (conflictItem.UserMessage != null)
						{
							ctxTrayMenuItems.Add(CreateConflictDetectionMenuItem(conflictItem));
							hasUserItems = true;
						}
					}
				}

				if (hasUserItems)
				{
					// Separator
					ctxTrayMenuItems.Add(new Separator());
				}
			}
			catch (Exception ex)
			{
				_log.Error(ex);
				Logic.Fail(ex.Message);
			}
		}

		/// <summary>
		/// Rebuilds only the app list and then defers the menu merge to the shared refresh timer.
		/// </summary>
		private void OnAppsUpdated(Object sender, EventArgs e)
		{
			_refreshAppItemsTimer.Stop();
			_appItems.Clear();
			InitUserAppsTrayItems(_appItems);
			InitAdminAppsTrayItems(_appItems);
			_refreshContextMenuTimer.Start();
		}

		private void OnConflictUpdated(object sender, EventArgs e)
		{
			_refreshConflictItemsTimer.Stop();
			_conflictItems.Clear();
			InitConflictDetectionItems(_conflictItems);
			_refreshContextMenuTimer.Start();
		}

		private void OnQuickLaunchItem_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			if (menuItem != null)
			{
				AppToLaunch appToLaunch = (AppToLaunch)menuItem.Tag;

				_log.Info("Launching quick launch app: ({0})",
					(appToLaunch == null || appToLaunch.AppId == null) ? "<null>" : appToLaunch.AppId);

				// The click launches the app only when the stored item has a non-empty AppId; in
				// every case the attempt is logged first.
				if ((appToLaunch != null) && !string.IsNullOrEmpty(appToLaunch.AppId))
				{
					AppLaunchUtil.LaunchApplication(appToLaunch);
				}
			}
		}

		private void OnInternetLink_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			if (menuItem != null)
			{
				try
				{
					// Tag holds the link URL set in CreateInternetLinkMenuItem; the URL string is
					// handed straight to the process launcher.
					String internetLinkUrl = (String)menuItem.Tag;

					_log.Info("Launching internet link: ({0})", internetLinkUrl ?? "<null>");

					if (!String.IsNullOrEmpty(internetLinkUrl))
					{
						ProcessStartInfo ps = new ProcessStartInfo(internetLinkUrl);
						Process.Start(ps);
					}
				}
				catch (System.ComponentModel.Win32Exception win32Exception)
				{
					_log.Error(win32Exception);
					// Win32 errors with native code 1156 are only logged; any other error also
					// goes to Logic.Fail.
					if (win32Exception.NativeErrorCode != 1156)
					{
						Logic.Fail(win32Exception.Message);
					}
				}
				catch (Exception ex)
				{
					_log.Error(ex);
					Logic.Fail(ex.Message);
				}
			}
		}

		private void OnConflictDetectionItem_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			if (menuItem != null)
			{
				ConflictMonitoring.ToggleConflictItem(menuItem.Tag as String);
			}
		}

		#endregion





		#region System Tray Popup

		/// <summary>
		/// The popup and its update timer are created on the first left-click that needs them and
		/// are reused afterward.
		/// </summary>
		private void InitTrayPopup()
		{
			// Create tray popup window that will overlay the taskbar icon 

			if (_trayPopup == null)
			{
				_trayPopup = new Popup()
				{
					AllowsTransparency = true,
					Child = new TrayANListControl(),
					DataContext = _mainVM,
					Placement = PlacementMode.Mouse,
					StaysOpen = false
				};

				_updateTrayPopupTimer = new DispatcherTimer(
					TimeSpan.FromSeconds(0.25), 
					DispatcherPriority.Background, 
					OnUpdateTrayPopup_Tick, 
					App.UiDispatcher);
			}
		}

		private void OpenTrayPopup(bool unused = false)
		{
			// The popup opens only while the main window is hidden or minimized; otherwise it is
			// closed.
			Window window = App.Current.MainWindow;

			// Do not open the TrayPopup if we can see the MainWindow.
			if (window.IsVisible && window.WindowState != WindowState.Minimized)
			{
				_trayPopup.IsOpen = false;
				return;
			}

			_trayPopup.IsOpen = true;

			// Trace: ticks take the count 3 to 2, 1 and then 0, which resets it to 1. From then
			// on, each tick stops the timer if the popup is closed. So updates run for at least
			// 0.75 s and continue while the popup stays open.
			_trayPopupTimerCountDown = 3;  // Only update the TrayPopup for a short time.
			_updateTrayPopupTimer.Start();

			// Removing before adding keeps a single subscription no matter how many times the
			// popup is opened.
			window.IsVisibleChanged -= OnWindowIsVisibleChanged;
			window.IsVisibleChanged += OnWindowIsVisibleChanged;

			window.StateChanged -= OnWindowStateChanged;
			window.StateChanged += OnWindowStateChanged;
		}

		/// <summary>
		/// Called on window visibility and state changes and on timer ticks, so the popup closes
		/// once the main window is shown.
		/// </summary>
		private void UpdateTrayPopup()
		{
			// The user might have opened the MainWindow, check and close the TrayPopup if so.
			Window window = App.Current.MainWindow;
			if (window.IsVisible && window.WindowState != WindowState.Minimized)
			{
				_trayPopup.IsOpen = false;
			}
		}

		#endregion





		#region System Tray Events

		private void OnTaskbarClick(Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			switch (e.Button)
			{
				// Left-click shows the activation window in activation mode. Otherwise it brings a
				// visible main window to the foreground, or opens the popup when the window is
				// hidden or minimized.
				case System.Windows.Forms.MouseButtons.Left:
					{
						// Left-Click Tray Icon to restore main applicaiton window
						Window window = App.Current.MainWindow;
						if (window != null && window.IsLoaded)
						{
							if (_mainVM.IsActivationMode)
							{
								_mainVM.ShowActivationWindow();
							}
							else
							{
								if (window.IsVisible && window.WindowState != WindowState.Minimized)
								{
									// The main application is being shown.
									_log.Info("Executing OnTaskbarClick - showing MainWindow");
									UIHelpers.SetForegroundWindow(window);
								}
								else
								{
									// Pinned app or network info should be shown.
									_log.Info("Executing OnTaskbarClick - showing TrayPopup");
									InitTrayPopup();
									// OpenTrayPopup has the same bool-setter shape as the lambda
									// used for the context menu below; its argument is not used.
									UIHelpers.SafeSetIsOpen(OpenTrayPopup, null, true);
								}
							}
						}
					}
					break;

				case System.Windows.Forms.MouseButtons.Right:
					{
						// Right-Click Tray Icon to show context menu
						if (_mainVM.IsActivationMode)
						{
							_log.Info("OnTaskbarRightClick: do nothing SystemMode:{0}", _mainVM.SystemMode);
							break;
						}

						// The menu is built asynchronously after Init, so a right-click before
						// that finishes does nothing.
						if (_ctxTrayMenu != null)
						{
							UIHelpers.SafeSetIsOpen(o => _ctxTrayMenu.IsOpen = o, null, true);
						}
					}
					break;

				default:
					break;
			}
		}

		private void OnTaskbarDoubleClick(Object sender, EventArgs e)
		{
			_log.Info("Executing OnTaskbarDoubleClick command");

			// Double-Click Tray Icon to restore main applicaiton window
			MainWindow window = (MainWindow)App.Current.MainWindow;
			// Activation mode blocks double-click restore, just as it blocks the right-click menu.
			if (_mainVM.IsActivationMode)
			{
				_log.Info("OnTaskbarDoubleClick: do nothing SystemMode:{0}", _mainVM.SystemMode);
				return;
			}

			if (window != null && window.IsLoaded)
			{
				window.ShowWindow();
				UIHelpers.SetForegroundWindow(window);
			}
		}

		private void OnTaskbarMouseMove(Object sender, System.Windows.Forms.MouseEventArgs e)
		{
			const Int32 maxTipCharacters = 63;

			String tip = _mainVM.ConnectionSummary;
			// Example: a 70-character summary becomes its first 60 characters plus "...", which is
			// exactly 63.
			if (tip.Length > maxTipCharacters)
			{
				// ToolTips for the System Tray icon cannot exceed 63 characters
				tip = tip.Substring(0, maxTipCharacters - 3) + "...";
			}

			// The text is assigned only when it differs, because this runs on every mouse move
			// over the icon.
			if (_sydeTixTrayNotify.Text != tip)
			{
				_sydeTixTrayNotify.Text = tip;
			}
		}

		private void OnAnimationTimer_Tick(object sender, EventArgs e)
		{
			if (_iconImageStrip != null && _iconImageStrip.FormsIconList.Count > 0)
			{
				// Get next icon in the strip
				if (++_myImageIndex == _iconImageStrip.FormsIconList.Count)
				{
					_myImageIndex = 0;
				}

				// Update the system tray icon
				if (_sydeTixTrayNotify != null)
				{
					_sydeTixTrayNotify.Icon = _iconImageStrip.FormsIconList[_myImageIndex];
				}
			}
		}

		private void OnWindowIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			UpdateTrayPopup();
		}

		private void OnWindowStateChanged(object sender, EventArgs e)
		{
			UpdateTrayPopup();
		}

		private void OnUpdateTrayPopup_Tick(object sender, EventArgs e)
		{
			// Decrement the count-down used to prevent the TrayPopup from updating forever.
			if (_trayPopup.IsOpen)
			{
				UpdateTrayPopup();
			}

			// Once the count reaches its floor of 1, every later tick lands here and checks
			// whether the popup has closed.
			if (--_trayPopupTimerCountDown < 1)
			{
				_trayPopupTimerCountDown = 1;
				if (!_trayPopup.IsOpen)
				{
					_updateTrayPopupTimer.Stop();
				}
			}
		}

		#endregion





		#region Public Members

		public void CloseTrayPopup()
		{
			if (_trayPopup != null && _trayPopup.IsOpen)
			{
				_trayPopup.IsOpen = false;
			}
		}

		/// <summary>
		/// Applies the view model's SysTrayIcon state. Each call resets the frame index and stops
		/// any running animation, so only the Connecting state restarts it.
		/// </summary>
		public void UpdateSysTrayIcon()
		{
			EnumSysTrayIcon trayIconState = _mainVM.SysTrayIcon;

			_myImageIndex = 0;
			_animationTimer.Stop();

			_log.Info("Updating system tray icon to {0}", trayIconState);

			if (_sydeTixTrayNotify != null)
			{
				// Without an image strip the current icon is left as it is, but visibility is
				// still recomputed below.
				if (_iconImageStrip != null)
				{
					switch (trayIconState)
					{
						case EnumSysTrayIcon.None:
							{
								_sydeTixTrayNotify.Icon = null;
							}
							break;

						case EnumSysTrayIcon.NoNetworks:
							{
								_sydeTixTrayNotify.Icon = _iconImageStrip.FormsNoNetworksIcon;
							}
							break;

						case EnumSysTrayIcon.Disconnected:
							{
								_sydeTixTrayNotify.Icon = _iconImageStrip.FormsDisconnectedIcon;
							}
							break;

						case EnumSysTrayIcon.Connected:
							{
								_sydeTixTrayNotify.Icon = _iconImageStrip.FormsConnectedIcon;
							}
							break;

						case EnumSysTrayIcon.Error:
							{
								_sydeTixTrayNotify.Icon = _iconImageStrip.FormsErrorIcon;
							}
							break;

						case EnumSysTrayIcon.Connecting:
							{
								// With no animation frames, Connecting shows the static connected
								// icon instead.
								if (_iconImageStrip.FormsIconList.Count > 0)
								{
									_sydeTixTrayNotify.Icon = _iconImageStrip.FormsIconList[0];
									_animationTimer.Start();
								}
								else
								{
									_sydeTixTrayNotify.Icon = _iconImageStrip.FormsConnectedIcon;
								}
							}
							break;

						// Unlisted states keep whatever icon is currently set.
						default:
							{
							}
							break;
					}
				}

				// The None state clears the icon, which hides the tray entry; any state that sets
				// an icon shows it again.
				_sydeTixTrayNotify.Visible = _sydeTixTrayNotify.Icon != null;
			}
		}
		#endregion
	} // class SystemTray
} // namespace iMobility
