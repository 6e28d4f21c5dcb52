/*
 * Keeps a stack of ConnectionStatusVMItem messages and shows the newest one, either in the main
 * window's status dialog or in a separate toast window. Items arrive through Show, Hide and
 * BeginHide. The stack is changed under _lock and on the dispatcher thread, and the display
 * properties always read the top item. The toast form is chosen when the parent window is hidden,
 * minimized or has its options panel open, and OnShow swaps one window for the other. A toast
 * closed by an item's lifetime keeps that item and window for restore, so a cancelled close can
 * bring it back.
 */
using iMobility.Util;
using iMobility.View;
using sydeTix.Logger;
using sydeTix.Presentation;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel {
  using System.Windows.Threading;

  public class ConnectionStatusViewModel : BaseWindowViewModel {
    /// <summary>
    /// Start value of DelayHideEnabled, so auto-hide is on until it is turned off.
    /// </summary>
    private const           bool             _enableDelayHide     = true;

    private static readonly ConnectionStatusViewModel _instance = new ConnectionStatusViewModel();

    public static ConnectionStatusViewModel Instance {
      get { return _instance; }
    }

    private ConnectionStatusViewModel() {
      InitCommands();

      // This constructor does not start the timer. UpdateDisplayToast starts it, which defers the
      // toast decision to a tick on the dispatcher.
      _updateDisplayToastTimer = new DispatcherTimer(DispatcherPriority.Render, BaseViewModel.Dispatcher);
      _updateDisplayToastTimer.Tick += OnUpdateDisplayToast;
    }

    private void InitCommands() {
      OnOKCommand = new RelayCommand(o => OnClick(ConnectionStatusButton.OK));
      OnYesCommand = new RelayCommand(o => OnClick(ConnectionStatusButton.Yes));
      OnNoCommand = new RelayCommand(o => OnClick(ConnectionStatusButton.No));

      OnCancelCommand = new RelayCommand(o => OnClick(ConnectionStatusButton.Cancel));
      OnCloseCommand = new RelayCommand(o => OnClick(ConnectionStatusButton.Close));
    }

    /// <summary>
    /// Must run before the first Show, because Show and OnUpdateDisplayToast use _parentWindow and
    /// _parentVM. The view model handler is added only when a different view model is passed.
    /// </summary>
    public void InitParent(MainWindow parentWindow, MainWindowViewModel parentVM) {
      _parentWindow = parentWindow;
      _parentWindow.IsVisibleChanged += (sender, e) => UpdateDisplayToast();
      _parentWindow.StateChanged += (sender, e) => UpdateDisplayToast();

      if (_parentVM != parentVM) {
        _parentVM = parentVM;
        _parentVM.IsOptionsPanelOpenChanged += (sender, e) => UpdateDisplayToast();
      }

      UpdateDisplayToast();
    }

    protected override void CleanUp() {
      Close();
    }

    public ConnectionStatusVMItem Top {
      get {
        lock (_lock) {
          return UnsafeTop;
        }
      }
    }

    /// <summary>
    /// The last list element is the top. Callers must already hold _lock.
    /// </summary>
    private ConnectionStatusVMItem UnsafeTop {
      get {
        return (_connectionStatusStack.Count == 0) ? null : _connectionStatusStack[_connectionStatusStack.Count - 1];
      }
    }

    public bool IsOpen {
      get { return _connectionStatusStack.Count > 0; }
    }

    public bool CanRestore {
      get { return _restoreItem != null; }
    }

    public  bool DisplayToast {
      get { return _displayToast; }

      private set {
        if (SetValue(ref _displayToast, value)) {
          OnShow();
        }
      }
    }

    public string ConnectionStatusTitle {
      get {
        lock (_lock) {
          return (UnsafeTop == null) ? string.Empty : UnsafeTop.ConnectionStatusTitle;
        }
      }
    }

    public string ConnectionStatusMessage {
      get {
        lock (_lock) {
          return (UnsafeTop == null) ? string.Empty : UnsafeTop.ConnectionStatusMessage;
        }
      }
    }

    public MessageBoxImage ConnectionStatusIcon {
      get {
        lock (_lock) {
          return (UnsafeTop == null) ? MessageBoxImage.None : UnsafeTop.ConnectionStatusIcon;
        }
      }
    }

    /// <summary>
    /// With no item, only Close counts as enabled, so the close button stays usable.
    /// </summary>
    public ConnectionStatusButton ButtonsEnabled {
      get {
        lock (_lock) {
          return (UnsafeTop == null) ? ConnectionStatusButton.Close : UnsafeTop.ButtonsEnabled;
        }
      }
    }

    public bool IsProgressBarEnabled {
      get {
        lock (_lock) {
          return UnsafeTop != null && UnsafeTop.IsProgressBarEnabled;
        }
      }
    }

    public bool DelayHideEnabled {
      get { return _delayHideEnabled; }
      set {  
        // Pushing the flag into every item restarts or stops each item's own hide timer through
        // its property handler.
        if (SetValue(ref _delayHideEnabled, value)) {
          lock (_lock) {
            _connectionStatusStack.ForEach(o => o.DelayHideEnabled = DelayHideEnabled);
          }
        }
      }
    }

    public bool IsCloseEnabled {
      get { return (ButtonsEnabled & ConnectionStatusButton.Close) != 0; }
    }

    public bool IsOKEnabled {
      get { return (ButtonsEnabled & ConnectionStatusButton.OK) != 0; }
    }

    public bool IsCancelEnabled {
      get { return (ButtonsEnabled & ConnectionStatusButton.Cancel) != 0; }
    }

    public bool IsYesEnabled {
      get { return (ButtonsEnabled & ConnectionStatusButton.Yes) != 0; }
    }

    public bool IsNoEnabled {
      get { return (ButtonsEnabled & ConnectionStatusButton.No) != 0; }
    }

    public RelayCommand OnOKCommand     { get; private set; }
    public RelayCommand OnYesCommand    { get; private set; }
    public RelayCommand OnNoCommand     { get; private set; }
    public RelayCommand OnCancelCommand { get; private set; }
    public RelayCommand OnCloseCommand  { get; private set; }

    /// <summary>
    /// A button that the top item does not enable is expected only as Close in toast mode; that
    /// just closes the toast and leaves the stack. Otherwise the item's handler gets IsUserClick
    /// true and can keep the item by setting Handled. Removal uses removeOnly so the handler is not
    /// called a second time with Close. A null top leads to UnsafeHide(null), which finds nothing
    /// to remove.
    /// </summary>
    private void OnClick(ConnectionStatusButton button) {
      if (IsOpen) {
        ConnectionStatusVMItem top = Top;
        bool handled = false;

        if (top == null) {
          Logic.Fail("Top is null");
        }
        else if ((top.ButtonsEnabled & button) == 0) {
          Logic.Assert(button == ConnectionStatusButton.Close, "Button '{0}' clicked that was not one of the enabled buttons or Close", button);
          Logic.Assert(DisplayToast, "Disabled button clicked should only occur in Toast mode");
          handled = true;

          Clear(_statusToast);
          Close(ref _statusToast);
        }
        else if (top.OnClick != null) {
          // Only enabled buttons will be sent to OnClick handler if it exists
          var eventArgs = new ConnectionStatusEventArgs { Button = button, IsUserClick = true };
          top.OnClick(top, eventArgs);
          handled = eventArgs.Handled;
        }

        if (!handled) {
          lock (_lock) {
            UnsafeHide(top, true);
          }
        }
      }
    }

    public void Show(ConnectionStatusVMItem item) {
      if (item != null) {
        _log.Info("Show: stack={0} item=['{1}']", _connectionStatusStack.Count, item);
        // Invoke runs the change synchronously on the dispatcher thread, which UnsafeHide and the
        // window calls require.
        BaseViewModel.Dispatcher.Invoke(() => {
          bool isOpen;
          lock (_lock) {
            isOpen = IsOpen;
            // A new item's delay hide stays off until a window is up. For the first item, OnShowed
            // turns it on once the window reports shown; for later items it is copied from the
            // global flag right away. An item already on the stack is not added again and keeps
            // its position.
            item.DelayHideEnabled = false;
            if (!_connectionStatusStack.Contains(item)) {
              _connectionStatusStack.Add(item);
              if (!isOpen) {
                OnPropertyChanged("IsOpen");
                _parentVM.RefreshANControlState();
                _parentVM.ForceMiniView();
                OnShow();
              }
            }
            if (isOpen) {
              item.DelayHideEnabled = DelayHideEnabled;
            }
          }

          OnAllPropertiesChanged();
        });
      }
    }

    public void UpdateDisplayToast() {
      _updateDisplayToastTimer.Start();
    }

    private void OnUpdateDisplayToast(object sender, EventArgs e) {
      _updateDisplayToastTimer.Stop();

      bool toast = false;
      // With DisplayMessageBoxToast on and the app not exiting, a toast is used when the window is
      // hidden, minimized, or its options panel is open; otherwise the dialog is used.
      if (UISettings.Instance.DisplayMessageBoxToast && !MainWindow.IsAppExiting) {
        if (!_parentWindow.IsVisible || _parentWindow.WindowState == WindowState.Minimized || _parentVM.IsOptionsPanelOpen) {
          toast = true;
        }
      }

      DisplayToast = toast;
    }

    private void OnShow() {
      lock (_lock) {
        if (IsOpen) {
          if (!DisplayToast) {
            // Clear detaches OnClosing before Close, so switching forms does not run OnClosing,
            // which would empty the stack and send Close to every item.
            Clear(_statusToast);
            Close(ref _statusToast);
            Show(ref _statusDlg, () => _parentWindow.ConnectionStatusDialog);
          }
          else {
            Clear(_statusDlg);
            Close(ref _statusDlg);
            // Reuses the toast saved by BeginHide if one exists, taking and clearing it in one
            // step so it is reused at most once.
            Show(ref _statusToast, () => Interlocked.Exchange(ref _restoreToast, null) ?? new ConnectionStatusToast());
          }
        }
      }
    }

    /// <summary>
    /// A window is created only when the field is empty. CancelClose and Activate run every time,
    /// so an existing window is reused and brought forward. The cast requires each
    /// IConnectionStatus to be a WPF element.
    /// </summary>
    private void Show(ref IConnectionStatus connectionStatus, Func<IConnectionStatus> initItem) {
      BaseViewModel.Dispatcher.VerifyAccess();

      if (!MainWindow.IsAppExiting) {
        if (connectionStatus == null) {
          var top = UnsafeTop;
          if (top != null) {
            top.DelayHideEnabled = false;
          }

          connectionStatus = initItem();
          connectionStatus.Showed += OnShowed;
          connectionStatus.Closing += OnClosing;
          connectionStatus.Show();
        }

        connectionStatus.CancelClose();
        Window.GetWindow((DependencyObject) connectionStatus).Activate();
      }
    }

    private void OnShowed(object sender, EventArgs e) {
      ((IConnectionStatus) sender).Showed -= OnShowed;

      lock (_lock) {
        _connectionStatusStack.ForEach(o => o.DelayHideEnabled = DelayHideEnabled);
      }
    }

    public void Hide(ConnectionStatusVMItem item) {
      if (item != null) {
        _log.Info("Hide: stack={0} item=['{1}']", _connectionStatusStack.Count, item);
        BaseViewModel.Dispatcher.Invoke(() => {
          lock (_lock) {
            UnsafeHide(item);
          }
        });
      }
    }

    /// <summary>
    /// Called from an item's hide timer on the dispatcher thread, so it does not Invoke. When the
    /// item is the only one left, it and the current toast are kept so OnCloseCanceled can show it
    /// again and OnShow can reuse the window.
    /// </summary>
    public void BeginHide(ConnectionStatusVMItem item) {
      if (item != null) {
        _log.Info("BeginHide: stack={0} item=['{1}']", _connectionStatusStack.Count, item);
        lock (_lock) {
          if (_connectionStatusStack.Count == 1 && (item == _connectionStatusStack[0])) {
            _restoreItem  = item;
            _restoreToast = _statusToast;
          }
          UnsafeHide(item);
        }
      }
    }

    private void UnsafeHide(ConnectionStatusVMItem item, bool removeOnly = false) {
      BaseViewModel.Dispatcher.VerifyAccess();

      if (_connectionStatusStack.Contains(item)) {
        // The item's handler hears Close unless the caller already notified it, as OnClick does.
        if (item.OnClick != null && !removeOnly) {
          item.OnClick(item, new ConnectionStatusEventArgs { Button = ConnectionStatusButton.Close });
        }

        var oldTop = UnsafeTop;
        _connectionStatusStack.Remove(item);

        // An empty stack closes both windows. When the top item was removed, all properties are
        // refreshed so the new top is shown. Removing a lower item changes nothing visible.
        if (_connectionStatusStack.Count == 0) {
          Close();
          OnPropertyChanged("IsOpen");
        }
        else if (item == oldTop) {
          OnAllPropertiesChanged();
        }
      }
    }

    public void Close() {
      _log.Info("Close: stack={0}", _connectionStatusStack.Count);
      BaseViewModel.Dispatcher.Invoke(() => {
        lock (_lock) {
          // Unlike OnShow, this does not detach handlers first, so OnClosing can still run for
          // each window closed here.
          Close(ref _statusDlg);
          Close(ref _statusToast);
        }
      });
    }

    private void Close(ref IConnectionStatus connectionStatus) {
      BaseViewModel.Dispatcher.VerifyAccess();

      if (connectionStatus != null) {
        connectionStatus.Close();
        connectionStatus = null;
      }
    }

    /// <summary>
    /// Drops whichever field holds this window, then detaches and re-attaches CloseCanceled and
    /// Closed so each is subscribed exactly once. Every item's handler gets the same Close
    /// event-args object before the stack is emptied.
    /// </summary>
    private void OnClosing(object sender, EventArgs e) {
      var connectionStatus = (IConnectionStatus)sender;

      ClearField(connectionStatus, ref _statusDlg);
      ClearField(connectionStatus, ref _statusToast);
      Clear(connectionStatus);
      connectionStatus.CloseCanceled += OnCloseCanceled;
      connectionStatus.Closed += OnClosed;

      if (IsOpen) {
        var eventArgs = new ConnectionStatusEventArgs { Button = ConnectionStatusButton.Close };
        _connectionStatusStack.ForEach(o => {
          if (o.OnClick != null) {
            o.OnClick(o, eventArgs);
          }
        });
      }

      _connectionStatusStack.Clear();
      OnPropertyChanged("IsOpen");

      _parentVM.RefreshANControlState();
    }

    private void OnCloseCanceled(object sender, EventArgs e) {
      Clear((IConnectionStatus) sender);
      // Show ignores null, so nothing reappears unless BeginHide saved an item.
      Show(_restoreItem);
    }

    private void OnClosed(object sender, EventArgs e) {
      Clear((IConnectionStatus) sender);
      _restoreItem  = null;
      _restoreToast = null;
    }

    private void Clear(IConnectionStatus connectionStatus) {
      if (connectionStatus != null) {
        connectionStatus.Closing       -= OnClosing;
        connectionStatus.CloseCanceled -= OnCloseCanceled;
        connectionStatus.Closed        -= OnClosed;
      }
    }

    private void ClearField(IConnectionStatus connectionStatus, ref IConnectionStatus field) {
      if (connectionStatus == field) {
        field = null;
      }
    }

    /// <summary>
    /// True for the active toast and for one kept for restore after a lifetime hide.
    /// </summary>
    internal bool IsCurrentToast(ConnectionStatusToast toast) {
      return toast == _statusToast || toast == _restoreToast;
    }

    private readonly sydeTix.Logger.IAppLog _log = new AppLog("", true);
    private readonly        object                   _lock = new object();

    private IConnectionStatus        _statusDlg;
    private IConnectionStatus        _statusToast;
    private bool                     _displayToast;
    private bool                     _delayHideEnabled = _enableDelayHide;

    private List<ConnectionStatusVMItem> _connectionStatusStack = new List<ConnectionStatusVMItem>();

    private ConnectionStatusVMItem   _restoreItem;
    private IConnectionStatus        _restoreToast;

    private MainWindow               _parentWindow;
    private MainWindowViewModel      _parentVM;

    private DispatcherTimer          _updateDisplayToastTimer;
  }
}
