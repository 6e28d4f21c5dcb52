using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using iMobility.Resources;
using iMobility.ViewModel;
using sydeTix.ClientDefinitions;
using sydeTix.ConnectivitySDK;
using sydeTix.Logger;
using sydeTix.Presentation;
using sydeTix.Presentation.Input;
using sydeTix.Presentation.Utils;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.Util
{
	public static class UIHelpers
	{
		static readonly IAppLog _log = new AppLog("", true);
		static readonly string _assemblyDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		/// <summary>
		/// The same KeyBinding instances are added to every window through SetDefaultInputBindings,
		/// so all windows share one set of shortcuts.
		/// </summary>
		static readonly List<KeyBinding> _defaultKeyBindings = new List<KeyBinding>();

		static bool _isRestartAppPromptOpen;
		static bool _isToggleNetworkBridgeSupportPromptOpen;

		static UIHelpers()
		{
			ShowLogViewerCommand = new RelayCommand(LaunchLogViewer);
			ShowODFWizardCommand = new RelayCommand(LaunchODFWizardTool);
			ExitApplicationCommand = new RelayCommand(ExitApplication);
			PromptRestartAppCommand = new RelayCommand(PromptRestartApp);
			PromptToggleNetworkBridgeSupportCommand = new RelayCommand(PromptToggleNetworkBridgeSupport);
			ShowMBDiagnosticCommand = new RelayCommand(LaunchMBDiagnosticWindow);
			SetLogLevelNormalCommand = new RelayCommand(o => SetLogLevel(LogLevel.INFO));
			SetLogLevelVerboseCommand = new RelayCommand(o => SetLogLevel(LogLevel.VERBOSE));
			SetProfileModeTestCommand = new RelayCommand(o => SetProfileMode("Test"));
			SetProfileModeProductionCommand = new RelayCommand(o => SetProfileMode("Production"));
			ShowMasterProfileSettingsCommand = new RelayCommand(ShowMasterProfileSettings);

			// register keystroke bindings for all windows
			_defaultKeyBindings.Add(new KeyBinding(ShowLogViewerCommand, Key.L, ModifierKeys.Control));
			_defaultKeyBindings.Add(new KeyBinding(ExitApplicationCommand, Key.X, ModifierKeys.Control | ModifierKeys.Alt));
			_defaultKeyBindings.Add(new KeyBinding(PromptRestartAppCommand, Key.R, ModifierKeys.Control));
			_defaultKeyBindings.Add(new KeyBinding(PromptToggleNetworkBridgeSupportCommand, Key.B, ModifierKeys.Control));
			_defaultKeyBindings.Add(new KeyBinding(ShowMBDiagnosticCommand, Key.D, ModifierKeys.Control));
			_defaultKeyBindings.Add(new KeyBinding(SetLogLevelNormalCommand, Key.N, ModifierKeys.Control | ModifierKeys.Shift));
			_defaultKeyBindings.Add(new KeyBinding(SetLogLevelVerboseCommand, Key.V, ModifierKeys.Control | ModifierKeys.Shift));
			_defaultKeyBindings.Add(new KeyBinding(SetProfileModeTestCommand, Key.T, ModifierKeys.Control | ModifierKeys.Shift));
			_defaultKeyBindings.Add(new KeyBinding(SetProfileModeProductionCommand, Key.P, ModifierKeys.Control | ModifierKeys.Shift));
			_defaultKeyBindings.Add(new KeyBinding(ShowMasterProfileSettingsCommand, Key.U, ModifierKeys.Control));
			
			_defaultKeyBindings.Add(new KeyBinding(ShowODFWizardCommand, Key.O, ModifierKeys.Control | ModifierKeys.Shift));
		}

		#region Global Commands

		public static RelayCommand ShowLogViewerCommand { get; private set; }
		public static RelayCommand ShowODFWizardCommand { get; private set; }
		public static RelayCommand ShowMBDiagnosticCommand { get; private set; }
		public static RelayCommand ExitApplicationCommand { get; private set; }
		public static RelayCommand PromptRestartAppCommand { get; private set; }
		public static RelayCommand PromptToggleNetworkBridgeSupportCommand { get; private set; }
		public static RelayCommand SetLogLevelNormalCommand { get; private set; }
		public static RelayCommand SetLogLevelVerboseCommand { get; private set; }
		public static RelayCommand SetProfileModeTestCommand { get; private set; }
		public static RelayCommand SetProfileModeProductionCommand { get; private set; }
		public static RelayCommand ShowMasterProfileSettingsCommand { get; private set; }

		static void LaunchLogViewer(object param)
		{
			try
			{
				_log.Info("Launching TroubleShootLogViewer...");
				App.LogAppInfo(null);

				Process.Start(Path.Combine(_assemblyDir, "TroubleshootLogViewer.exe"));
			}
			catch (Exception ex)
			{
				// InvalidOperationException or Win32Exception
				_log.Error(ex);
			}
		}

		static void LaunchODFWizardTool(object param)
		{
			try
			{
				_log.Info("Launching ODFWizard...");
				Process.Start(Path.Combine(_assemblyDir, "ODFWizardTool.exe"));
			}
			catch (Exception ex)
			{
				// InvalidOperationException or Win32Exception
				_log.Error(ex);
			}
		}

		static void LaunchMBDiagnosticWindow(object param)
		{
			try
			{
				MBDiagnosticsVMHelper.Instance.Show();
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}
		}

		static void SetLogLevel(LogLevel level)
		{
			_log.Info("Setting LogLevel: {0} -> {1}", AppLog.Config.LogLevel, level);
			// The config is saved only on a real change, so pressing the same shortcut again does
			// no file write.
			if (AppLog.Config.LogLevel != level)
			{
				AppLog.Config.LogLevel = level;
				LogWriterConfig.SaveConfig(AppLog.Config);
			}
		}

		static void SetProfileMode(string mode)
		{
			_log.Info("Setting ProfileMode: {0}", mode);
			// The command runs on the EP dispatcher so the UI thread does not wait for it.
			App.EpDispatcher.BeginInvoke<string, int>(o =>
			{
				return Utils.ExecuteEPCmd("sydeTix.Updater.SetProfileMode {0}", o);
			}, mode);
		}

		static void ExitApplication(object param)
		{
			_log.Info("Exiting application...");
			((MainWindow)App.Current.MainWindow).CloseApplication();
		}

		static void PromptRestartApp(object param)
		{
			if (!_isRestartAppPromptOpen)
			{
				// The flag keeps a second Ctrl+R from stacking another prompt while the modal
				// dialog pumps messages; finally clears it even if the dialog or restart throws.
				_isRestartAppPromptOpen = true;
				try
				{
					_log.Info("Prompting to restart application...");
					var dialogTitle = Utils.ProductTitle;
					var message = StringTable.Get(SRID.Application_RestartPrompt, "Do you want to restart {0}?", dialogTitle);

					var result = MessageBoxToast.ShowDialogEX(message, dialogTitle, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No);

					if (result == MessageBoxResult.Yes)
					{
						// change client state to restarting before we restart client service
						MainWindowViewModel.Instance.SystemMode = EnumMobilityServiceMode.Restarting;

						// The service is restarted first and the app afterwards;
						// RestartClientService blocks on a nested frame until both stop and start
						// commands return.
						RestartClientService();
						App.RestartApp();
					}
				}
				finally
				{
					_isRestartAppPromptOpen = false;
				}
			}
		}

		static void PromptToggleNetworkBridgeSupport(object param)
		{
			if (!_isToggleNetworkBridgeSupportPromptOpen)
			{
				// Same guard as the restart prompt, so repeated Ctrl+B presses show a single
				// dialog at a time.
				_isToggleNetworkBridgeSupportPromptOpen = true;
				try
				{
					string result;
					int r = Utils.ExecuteEPCmd("sydeTix.UI.GetIsNetworkBridgeSupported", out result);
					bool isNetworkBridgeSupported;
					// Both a nonzero return code and an unparsable result skip the prompt, because
					// without a known current value the toggle direction would be unknown.
					if (r != 0 || !bool.TryParse(result ?? String.Empty, out isNetworkBridgeSupported))
					{
						_log.Error("sydeTix.UI.GetIsNetworkBridgeSupported failed, skipping prompt to toggle network bridge.");
					}
					else
					{
						_log.Info("Prompting to {0} network bridge support...", isNetworkBridgeSupported ? "disable" : "enable");
						var message = isNetworkBridgeSupported
							? StringTable.Get(SRID.NetworkBridge_DisableSupport, "Do you want to disable a virtual adapter that combines your Wi-Fi and Ethernet? This requires your client service to restart.")
							: StringTable.Get(SRID.NetworkBridge_EnableSupport, "Do you want to enable a virtual adapter that combines your Wi-Fi and Ethernet? This requires your client service to restart.");

						var dialogResult = MessageBoxToast.ShowDialogEX(message, StringTable.Get(SRID.NetworkBridge_Title, "Client Virtualization"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

						if (dialogResult == MessageBoxResult.Yes)
						{
							// change client state to restarting before we restart client service
							MainWindowViewModel.Instance.SystemMode = EnumMobilityServiceMode.Restarting;

							_log.Info("{0} Network Bridge Support...", isNetworkBridgeSupported ? "Disabling" : "Enabling");
							// The new value is the inverse of the value just read, and the service
							// restart after it is what applies the change, as the dialog text
							// says.
							Utils.ExecuteEPCmd("sydeTix.UI.SetIsNetworkBridgeSupported {0}", !isNetworkBridgeSupported);
							RestartClientService();
						}
					}
				}
				finally
				{
					_isToggleNetworkBridgeSupportPromptOpen = false;
				}
			}
		}

		static void ShowMasterProfileSettings(object param)
		{
			_log.Info("Show Master Profile Settings...");
			try
			{
				// Have to dispatch the call to the connectivity manager and push the frame
				// in order to wait on the result.
				DispatcherFrame frame = new DispatcherFrame();
				// accountData stays null if the SDK call throws, and every line below then shows
				// the "(None)" text instead of failing.
				CAccountData accountData = null;
				Action action = () =>
				{
					try
					{
						IConnectivityManager connectivityManager = new ConnectivityManager();
						var accountName = connectivityManager.GetMasterAccountName(false, App.Cookie);
						accountData = connectivityManager.GetAccount(accountName, App.Cookie);
					}
					catch (Exception ex)
					{
						_log.Error(ex);
					}
					// Continue is cleared outside the try so the pushed frame ends even when the
					// lookup fails; otherwise PushFrame would never return.
					frame.Continue = false;
				};
				App.SdkDispatcher.BeginInvoke(action);
				// PushFrame keeps the UI dispatcher pumping messages while the SDK dispatcher
				// works, so the window stays responsive but other handlers can run in between.
				Dispatcher.PushFrame(frame);

				var strNone = StringTable.Get(SRID.ProfileSettings_None, "(None)");
				var sb = new StringBuilder();
				sb.AppendLine(StringTable.Get(SRID.ProfileSettings_Prefix, "Prefix:\t\t{0}", accountData != null && accountData.Prefix.Value != null ? accountData.Prefix.Value : strNone));
				sb.AppendLine(StringTable.Get(SRID.ProfileSettings_Username, "Username:\t{0}", accountData != null && accountData.Username.Value != null ? accountData.Username.Value : strNone));
				sb.AppendLine(StringTable.Get(SRID.ProfileSettings_Domain, "Domain:\t\t{0}", accountData != null && accountData.Domain.Value != null ? accountData.Domain.Value : strNone));
				MessageBoxToast.ShowDialogEX(sb.ToString(), StringTable.Get(SRID.ProfileSettings_Title, "Profile Settings"), MessageBoxButton.OK);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}
		}

		public static void RestartClientService()
		{
			_log.Info("Restarting Client Service...");

			// The stop and start commands run on a worker thread while the nested frame keeps the
			// UI alive; the caller returns only once both have completed.
			DispatcherFrame frame = new DispatcherFrame();
			ThreadStart threadStart = () =>
			{
				_log.Info("Stopping Client Service...");
				Utils.ExecuteEPCmd("sydeTix.ConnManager.StopMSEx");
				_log.Info("Starting Client Service...");
				Utils.ExecuteEPCmd("sydeTix.ConnManager.StartMSEx");
				// This is the only exit from the nested frame, so the stop and start commands must
				// finish (or throw on the worker thread) for the caller to resume.
				frame.Continue = false;
			};
			var thread = ManagedThread.CreateThread("Restart Client Service", threadStart);
			thread.Start();
			Dispatcher.PushFrame(frame);
		}

		#endregion

		/// <summary>
		/// Gets the Window containing the specified FrameworkElement and closes it.
		/// </summary>
		public static void CloseWindow(FrameworkElement fe)
		{
			if (fe != null)
			{
				// A window with a BaseWindowViewModel is closed through its CloseCommand so the
				// view model's close logic runs; other windows are closed directly.
				var viewmodel = fe.DataContext as BaseWindowViewModel;
				if (viewmodel != null)
				{
					viewmodel.CloseCommand.Execute(null);
				}
				else
				{
					var window = fe as Window ?? Window.GetWindow(fe);
					window.Close();
				}
			}
		}

		/// <summary>
		/// Sets child's owner window to specified parent window. If parent window is not
		/// loaded, schedules setting of owner window to occur when parent is loaded.
		/// </summary>
		public static void SetWindowOwner(this Window child, Window parent)
		{
			try
			{
				if (parent != null)
				{
					if (parent.IsLoaded)
					{
						child.Owner = parent;
					}
					else
					{
						// When the parent is not loaded yet, the call repeats from Loaded, and at
						// that point IsLoaded is true so it sets Owner and does not subscribe
						// again.
						parent.Loaded += delegate(object sender, RoutedEventArgs e)
						{
							SetWindowOwner(child, parent);
						};
					}
				}
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}
		}

		/// <summary>
		/// Sets the AutomationProperties.AutomationId and the Window.Title to the automatically generated
		/// default title, if it is not already set. Also adds a command bindings and events to log the
		/// Window's Loaded and Closed events.
		/// </summary>
		public static void SetDefaultWindowTitle(Window window)
		{
			var title = FormatHelper.ConvertToTitle(window.GetType().Name);
			// An AutomationId that is already set is kept, but Title is always replaced with the
			// generated one.
			if (String.IsNullOrEmpty(AutomationProperties.GetAutomationId(window)))
			{
				AutomationProperties.SetAutomationId(window, title);
			}
			window.Title = title;
			window.Loaded += delegate(object sender, RoutedEventArgs e)
			{
				_log.Info("{0} loaded", sender.GetType());
			};
			window.Closed += delegate(object sender, EventArgs e)
			{
				_log.Info("{0} closed", sender.GetType());
			};
			window.StateChanged += delegate(object sender, EventArgs e)
			{
				// Window state changes alter the Maximize, Minimize and Restore CanExecute
				// results, so WPF is asked to query them again.
				CommandManager.InvalidateRequerySuggested();
			};

			SetRenderInSoftware(window);
			SetDefaultInputBindings(window);

			// add shared command bindings to Window CommandBindings
			window.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, Close_Executed, Close_CanExecute));
			window.CommandBindings.Add(new CommandBinding(WindowCommands.Maximize, MaximizeWindow_Executed, MaximizeWindow_CanExecute));
			window.CommandBindings.Add(new CommandBinding(WindowCommands.Minimize, MinimizeWindow_Executed, MinimizeWindow_CanExecute));
			window.CommandBindings.Add(new CommandBinding(WindowCommands.Restore, RestoreWindow_Executed, RestoreWindow_CanExecute));
		}

		private static void SetDefaultInputBindings(Window window)
		{
			_defaultKeyBindings.ForEach(o => window.InputBindings.Add(o));
		}

		#region Command Handling


		#region Close Window

		static void Close_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var window = GetWindow(sender);
			if (window != null)
			{
				try
				{
					window.Close();
				}
				catch{ }
			}
		}

		static void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var window = GetWindow(sender);
			e.CanExecute = window != null;
		}

		#endregion
		#region Maximize Window

		static void MaximizeWindow_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			SetWindowState(sender, WindowState.Maximized);
		}

		static void MaximizeWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var window = GetWindow(sender);
			// verify the following conditions: window not null, window isn't maximized already, and ResizeMode
			// is CanResize or CanResizeWithGrip (which determines if the Maximize button should be visible).
			e.CanExecute = window != null && window.WindowState != WindowState.Maximized && window.ResizeMode >= ResizeMode.CanResize;
		}

		#endregion
		#region Minimize Window

		static void MinimizeWindow_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			SetWindowState(sender, WindowState.Minimized);
		}

		static void MinimizeWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var window = GetWindow(sender);
			// verify the following conditions: window not null, window isn't minimized already, and ResizeMode
			// is CanMinimize or higher (which determines if the Minimize button should be visible).
			e.CanExecute = window != null && window.WindowState != WindowState.Minimized && window.ResizeMode >= ResizeMode.CanMinimize;
		}

		#endregion
		#region Restore Window

		static void RestoreWindow_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			SetWindowState(sender, WindowState.Normal);
		}

		static void RestoreWindow_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var window = GetWindow(sender);
			// verify the following conditions: window not null, window isn't already normal, and ResizeMode
			// is CanResize or CanResizeWithGrip (which determines if the Restore button should be visible).
			e.CanExecute = window != null && window.WindowState != WindowState.Normal && window.ResizeMode >= ResizeMode.CanResize;
		}

		#endregion


		public static Window GetWindow(object sender)
		{
			Window window = null;
			var dependencyObject = sender as DependencyObject;
			if (dependencyObject != null)
			{
				window = dependencyObject as Window ?? Window.GetWindow(dependencyObject);
			}
			return window;
		}

		public static Rect GetScreenBounds(Window window)
		{
			var handle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
			var screen = System.Windows.Forms.Screen.FromHandle(handle);
			var bounds = screen.Bounds;
			return DpiHelper.DevicePixelsToLogical(new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height));
		}

		public static Rect GetScreenWorkingArea(Window window)
		{
			var handle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
			var screen = System.Windows.Forms.Screen.FromHandle(handle);
			var bounds = screen.WorkingArea;
			return DpiHelper.DevicePixelsToLogical(new Rect(bounds.X, bounds.Y, bounds.Width, bounds.Height));
		}

		public static void SetWindowState(object sender, WindowState state)
		{
			Window window = GetWindow(sender);
			if (window != null)
			{
				window.WindowState = state;
			}
		}

		#endregion

		#region DX Support

		/// <summary>
		/// Iterates up the visual tree until an HwndSource is found, or it fails to find a window.
		/// If a window is found, it uses the window's 'Loaded' event to recall SetRendeInSoftware.
		/// </summary>
		/// <param name="visual">Source Visual (behind Window) to find parent window or HwndSource for.</param>
		public static void SetRenderInSoftware(Visual visual)
		{
			if (visual == null)
				throw new ArgumentNullException("visual");

			// An HwndSource only exists once the visual is shown, so before that the call is put
			// off until the window's Loaded event.
			var hwnd = PresentationSource.FromVisual(visual) as System.Windows.Interop.HwndSource;
			if (hwnd != null)
			{
				// disable hardware rendering to support graphics cards that are non compliant with DirectX level 9
				hwnd.CompositionTarget.RenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
			}
			else
			{
				Window win = GetWindow(visual);
				Logic.Assert(win != null, "SetRenderInSoftware: window is null (visual is {0})", visual.GetType());
				if (win != null)
				{
					win.Loaded += delegate(object sender, RoutedEventArgs e)
					{
						SetRenderInSoftware(visual);
					};
				}
			}
		}

		#endregion DX Support

		#region WPF Control Support

		/// <summary>
		/// Calls SafeSetIsOpen to attempt completing an IsOpen control property set operation.
		/// If the operation fails for any reason and allowRetry=true (default), a timer is
		/// introduced to retry the operation after 100 milliseconds.
		/// </summary>
		/// <param name="setIsOpen">Delegate to call to set IsOpen to desired value.</param>
		/// <param name="onOpen">Delegate to call if IsOpen/true operation is successful.</param>
		/// <param name="allowRetry">Whether a delayed retry operation should be invoked if operation fails.</param>
		/// <remarks>
		/// 
		/// Swallows "The system cannot fit a Window/Dialog box in a Menu/Context" exceptions.
		/// This exception is a sympton of running out of HWND handles, a known issue in WPF. Under this condition, we set
		/// IsOpen/false on the control and discard the exception.
		/// 
		/// </remarks>
		public static void SafeSetIsOpen(Action<bool> setIsOpen, Action onOpen = null, bool allowRetry = true)
		{
			// success stays false only when the HWND-exhaustion error was swallowed, since every
			// other exception leaves the method; that is the only path that reaches the retry
			// branch.
			bool success = false;
			try
			{
				// call Action<bool> setIsOpen to set the IsOpen property to true, often:
				// popup.IsOpen = true; or Dispatcher.BeginInvoke((Action)(() => { popup.IsOpen = true; })
				setIsOpen(true);
				success = true;
			}
			catch (Win32Exception ex)
			{
				try
				{
					// ensure IsOpen/false is set, even if operation fails
					setIsOpen(false);
				}
				catch { }

				var errorCode = ex.NativeErrorCode;
				// The native Win32 error code is compared, since Win32Exception.ErrorCode holds a
				// generic HRESULT; any other error code is rethrown after IsOpen has already been
				// reset to false.
				if (errorCode == 0x718)	// ERROR_NOT_ENOUGH_QUOTA (HRESULT 0x80070718)
				{
					// no more HWND handles, discard exception (control can't open anyway)
					_log.Info("The system ran out of HWND resources.");
				}
				else
				{
					// repropagate if exception isn't what we're looking for, the calling-code will have to deal with this
					throw;
				}
			}
			if (success)
			{
				if (onOpen != null)
					onOpen();
			}
			else if (allowRetry)
			{
				// schedule a retry, if needed
				var retryTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(100) };
				// The retry runs at most once: the tick stops the timer and calls back with
				// allowRetry=false, so a second failure is neither retried nor rescheduled.
				retryTimer.Tick += delegate(object sender, EventArgs e)
				{
					retryTimer.Stop();
					// call SafeSetIsOpen one last time, allowRetry=false
					SafeSetIsOpen(setIsOpen, onOpen, false);
				};
				retryTimer.Start();
			}
		}

		#endregion WPF Control Support

		#region Window Focus (Give Window focus from background)

		/// <summary>
		/// Gives focus to the specified window, even if it is not in the foreground. If the
		/// window is not loaded, this function schedules focus to be given once it is loaded.
		/// </summary>
		/// <param name="window">Window to give focus to.</param>
		public static void SetForegroundWindow(this Window window)
		{
			if (window == null)
			{
				Logic.Fail("window is null");
				return;
			}

			if (!window.IsLoaded)
			{
				window.Loaded += delegate(object sender, RoutedEventArgs e)
				{
					// if window accepts value of DispatcherPriority.Loaded, the window notifications
					// appear in the notification area as smaller light-colored icons. to get around
					// this, a delayed timer is given when the window is loaded and then focus is "stolen"
					// from the tick event.
					var timer = new DispatcherTimer(TimeSpan.FromSeconds(0.10), DispatcherPriority.Background, OnStealFocus, ((Window)sender).Dispatcher) { Tag = sender };
					timer.Start();
				};
				return;
			}

			StealFocus(window);
		}

		static void OnStealFocus(object sender, EventArgs e)
		{
			var timer = (DispatcherTimer)sender;
			timer.Stop();
			StealFocus((Window)timer.Tag);
		}

		static void StealFocus(Window window)
		{
			// StealFocus can be reached from the timer before the window is loaded, so it defers
			// itself to Loaded instead of using a zero handle.
			if (!window.IsLoaded)
			{
				window.Loaded += delegate(object sender, RoutedEventArgs e)
				{
					StealFocus(((Window)sender));
				};
				return;
			}

			var windowHandle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
			if (windowHandle == IntPtr.Zero)
			{
				Logic.Fail("hwnd of {0} is null", window.GetType());
				return;
			}

			// GetWindowThreadProcessId returns the thread id and writes the process id to
			// idForeground; both are needed, the process id for the check and the thread id for
			// AttachThreadInput.
			IntPtr hwndForeground = NativeMethods.GetForegroundWindow();
			int idForeground, idUs;
			int threadForeground = NativeMethods.GetWindowThreadProcessId(hwndForeground, out idForeground);
			idUs = NativeMethods.GetCurrentThreadId();

			// Input queues are attached only when the foreground window belongs to another
			// process, and the same condition detaches them afterwards so the two calls always
			// pair up.
			if (App.ProcessId != idForeground)
			{
				NativeMethods.AttachThreadInput(idUs, threadForeground, true);
			}

			// give focus to our window
			NativeMethods.SetFocus(windowHandle);
			NativeMethods.SetForegroundWindow(windowHandle);

			if (App.ProcessId != idForeground)
			{
				NativeMethods.AttachThreadInput(idUs, threadForeground, false);
			}
		}

		#endregion Window Focus

		#region Miscellaneous

		public static bool IsMouseOver(UIElement element)
		{
			bool isOver = false;
			if (element.IsMouseOver)
			{
				// IsMouseOver can also be true for a captured or child element; the check is
				// against the screen cursor position mapped into the element's own render bounds.
				var rect = new Rect(element.RenderSize);
				var mp = System.Windows.Forms.Control.MousePosition;
				var sp = new Point(mp.X, mp.Y);
				var ep = element.PointFromScreen(sp);
				isOver = rect.Contains(ep);
			}
			return isOver;
		}

		/// <summary>
		/// Returns null when no ancestor of type T exists; the walk goes up one step per call
		/// through GetParentObject.
		/// </summary>
		public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
		{
			//get parent item
			DependencyObject parentObject = GetParentObject(child);

			//we've reached the end of the tree
			if (parentObject == null) return default(T);

			//check if the parent matches the type we're looking for
			T parent = parentObject as T;
			if (parent != null)
				return parent;
			else
				return TryFindParent<T>(parentObject);
		}

		public static DependencyObject GetParentObject(DependencyObject child)
		{
			if (child == null) return null;
			ContentElement contentElement = child as ContentElement;

			// Content elements are not in the visual tree, so their logical or content parent is
			// used; all other objects go through VisualTreeHelper.
			if (contentElement != null)
			{
				DependencyObject parent = ContentOperations.GetParent(contentElement);
				if (parent != null) return parent;

				var fce = contentElement as FrameworkContentElement;
				return fce != null ? fce.Parent : null;
			}
			else
			{
				return VisualTreeHelper.GetParent(child);
			}
		}

		public static void SetAllowTransparencyForVisual(Visual element)
		{
			// check for Popup and/or Window
			var popup = GetDescendantByType(element, typeof(Popup)) as Popup;
			if (popup != null)
			{
				popup.AllowsTransparency = false;
			}

			var window = GetDescendantByType(element, typeof(Window)) as Window;
			if (window != null)
			{
				window.AllowsTransparency = false;
			}
		}

		public static Visual GetDescendantByType(Visual element, Type type)
		{
			if (element == null) return null;
			// Exact type match only; subclasses of type are not matched. Depth-first, returns the
			// first match.
			if (element.GetType() == type) return element;
			Visual foundElement = null;
			if (element is FrameworkElement)
			{
				(element as FrameworkElement).ApplyTemplate();
			}
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
			{
				Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
				foundElement = GetDescendantByType(visual, type);
				if (foundElement != null)
					break;
			}
			return foundElement;
		}

		#endregion Miscellaneous

		#region VSM Support

		/// <summary>
		/// Determine if all TemplateParts are defined for the current Style.
		/// </summary>
		/// <param name="control">Control</param>
		public static void VerifyTemplatePartsDefined(Control control, bool inherit = true)
		{
			if (control == null)
				throw new ArgumentNullException("control");

			var template = control.Template;
			if (template != null)
			{
				//// check for TemplatePartAttributes

				var type = control.GetType();
				var attribs = type.GetCustomAttributes(typeof(TemplatePartAttribute), inherit);
				// Controls with no TemplatePart attributes, or with no template yet, pass without
				// any check.
				if (attribs != null && attribs.Length > 0)
				{
					StringBuilder strError = new StringBuilder();
					for (int i = 0; i < attribs.Length; i++)
					{
						var attr = (TemplatePartAttribute)attribs[i];
						var partName = attr.Name;
						var partType = attr.Type;

						Logic.Assert(!String.IsNullOrEmpty(partName), "TemplatePartAttribute.Name not specified for type: ", type);

						// A part is reported as missing when FindName returns null and as wrong
						// when its type does not match; every error is collected and raised in a
						// single exception.
						var part = template.FindName(partName, control);
						if (part == null)
						{
							strError.AppendFormat("\n  Missing TemplatePart '{0}' of type '{1}'", partName, partType);
						}
						else if (partType != null && !partType.IsInstanceOfType(part))
						{
							strError.AppendFormat("\n  TemplatePart '{0}' expected to be of type '{1}', actual type '{2}'", partName, partType, part.GetType());
						}
					}
					if (strError.Length > 0)
					{
						throw new MissingMemberException(String.Format("The Template for type '{0}' contains the following errors:{1}", type, strError));
					}
				}
			}
		}

		#endregion
	}
}
