/*
 * Holds one connection-status message (title, text, icon, buttons, progress bar, click handler and
 * lifetime) that is pushed to and removed from the shared ConnectionStatusViewModel stack. All
 * values sit in one private struct, so CopyFrom and Clone can copy them in a single assignment.
 * Each setter raises PropertyChanged, and this item's own handler forwards display changes to the
 * singleton only while this item is its Top. The same handler restarts a DispatcherTimer whenever
 * Lifetime, NoAutoReset or DelayHideEnabled changes; when the timer fires, the item asks the
 * singleton to hide it.
 */
using sydeTix.Presentation.ComponentModel;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace iMobility.ViewModel {
  public class ConnectionStatusVMItem : BaseModel {
    public ConnectionStatusVMItem() {
      // This DispatcherTimer constructor starts the timer at once, so the initializer disables it;
      // no countdown runs until RefreshDelayHideTimer starts one.
      _delayHideTimer = new DispatcherTimer(MaxLifetime, DispatcherPriority.Normal, OnDelayHide, Application.Current.Dispatcher) {
        IsEnabled = false,
      };
      PropertyChanged += OnPropertyChanged;
    }

    public string ConnectionStatusTitle {
      get { return _fields.ConnectionStatusTitle; }
      set { SetValue(ref _fields.ConnectionStatusTitle, value); }
    }

    public string ConnectionStatusMessage {
      get { return _fields.ConnectionStatusMessage; }
      set { SetValue(ref _fields.ConnectionStatusMessage, value); }
    }

    public MessageBoxImage ConnectionStatusIcon {
      get { return _fields.ConnectionStatusIcon; }
      set { SetValue(ref _fields.ConnectionStatusIcon, value); }
    }

    public ConnectionStatusButton ButtonsEnabled {
      get { return _fields.ButtonsEnabled; }
      set { SetValue(ref _fields.ButtonsEnabled, value); }
    }

    public bool IsProgressBarEnabled {
      get { return _fields.IsProgressBarEnabled; }
      set { SetValue(ref _fields.IsProgressBarEnabled, value); }
    }

    public EventHandler<ConnectionStatusEventArgs> OnClick {
      get { return _fields.OnClick; }
      set { SetValue(ref _fields.OnClick, value); }
    }

    public TimeSpan Lifetime {
      get { return _fields.Lifetime; }
      // IsLifetimeInfinite is derived from Lifetime, so it is named here as well.
      set { SetValue(ref _fields.Lifetime, value, "Lifetime", "IsLifetimeInfinite"); }
    }

    public bool NoAutoReset {
      get { return _fields.NoAutoReset; }
      set { SetValue(ref _fields.NoAutoReset, value); }
    }

    public bool DelayHideEnabled {
      get { return _fields.DelayHideEnabled; }
      set { SetValue(ref _fields.DelayHideEnabled, value);}
    }

    /// <summary>
    /// MaxLifetime is int.MaxValue ticks, about 214.7 seconds. A zero or default lifetime, or
    /// anything longer than that, counts as infinite, and the item is never auto-hidden.
    /// </summary>
    public bool IsLifetimeInfinite {
      get { return Lifetime <= TimeSpan.Zero || Lifetime > MaxLifetime; }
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

    /// <summary>
    /// Assigns every value in order and then registers the item. The Lifetime and NoAutoReset
    /// assignments can refresh the hide timer before the item is on the stack.
    /// </summary>
    public void Show(
      string                                  title,
      string                                  message,
      MessageBoxImage                         icon,
      ConnectionStatusButton                  buttonsEnabled,
      bool                                    isProgressBarEnabled = false,
      EventHandler<ConnectionStatusEventArgs> onClick = null,
      TimeSpan                                lifetime = default(TimeSpan),
      bool                                    noAutoReset = false
    ) {
      ConnectionStatusTitle      = title;
      ConnectionStatusMessage    = message;
      ConnectionStatusIcon       = icon;
      ButtonsEnabled             = buttonsEnabled;
      IsProgressBarEnabled       = isProgressBarEnabled;
      OnClick                    = onClick;
      Lifetime                   = lifetime;
      NoAutoReset                = noAutoReset;
      Show();
    }

    public void Show() {
      ConnectionStatusViewModel.Instance.Show(this);
    }

    public void Hide() {
      ConnectionStatusViewModel.Instance.Hide(this);
    }

    public override object Clone() {
      var clone = new ConnectionStatusVMItem();
      clone.CopyFrom(this);
      return clone;
    }

    public void CopyFrom(ConnectionStatusVMItem other) {
      // Struct assignment copies all values at once but bypasses the property setters, so none of
      // the OnPropertyChanged handling runs for this copy.
      _fields = other._fields;
      base.CopyFrom(other);
    }

    public override string ToString() {
      // The ternary casts Lifetime to object so both branches share a type. An infinite lifetime
      // prints as ∞.
      return string.Format(CultureInfo.InvariantCulture, "Title='{0}' Message='{1}' Icon='{2}', Buttons='{3}', ProgressBar='{4}' Lifetime='{5}' NoAutoReset='{6}'",
        ConnectionStatusTitle, 
        ConnectionStatusMessage, 
        ConnectionStatusIcon, 
        ButtonsEnabled, 
        IsProgressBarEnabled, 
        IsLifetimeInfinite ? "∞" : (object) Lifetime,
        NoAutoReset
      );
    }

    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
      switch (e.PropertyName) {
        case "ConnectionStatusTitle":
        case "ConnectionStatusMessage":
        case "ConnectionStatusIcon":
        case "IsProgressBarEnabled": {
          // The singleton's matching properties read from its Top item, so only a change on the
          // top item alters what is displayed.
          if (this == (ConnectionStatusViewModel.Instance.Top)) {
            ConnectionStatusViewModel.Instance.OnPropertyChanged(e.PropertyName);
          }
        }
        break;

        case "ButtonsEnabled": {
          if (this == (ConnectionStatusViewModel.Instance.Top)) {
            // The Is*Enabled flags derive from ButtonsEnabled, so they are raised together.
            // Command availability is requeried because the visible buttons changed.
            ConnectionStatusViewModel.Instance.OnPropertiesChanged("ButtonsEnabled", "IsCloseEnabled", "IsOKEnabled", "IsCancelEnabled", "IsYesEnabled", "IsNoEnabled");
            CommandManager.InvalidateRequerySuggested();
          }
        }
        break;

        case "Lifetime": 
        case "DelayHideEnabled":
        case "NoAutoReset": {
          RefreshDelayHideTimer();
          break;
        }
      }
    }

    /// <summary>
    /// Unless NoAutoReset is set, any change stops the timer, so a later start counts the full
    /// Lifetime from now. With NoAutoReset set and DelayHideEnabled false, a running countdown is
    /// left alone. An out-of-range lifetime clears DelayHideEnabled instead of starting the timer.
    /// </summary>
    private void RefreshDelayHideTimer() {
      if (!NoAutoReset) {
        _delayHideTimer.Stop();
      }

      if (DelayHideEnabled || !NoAutoReset) {
        if (Lifetime > TimeSpan.Zero && Lifetime <= MaxLifetime) {
          _delayHideTimer.Interval = Lifetime;
          _delayHideTimer.Start();
        }
        else {
          DelayHideEnabled = false;
        }
      }
    }

    /// <summary>
    /// Stops the timer first so this tick fires only once. BeginHide runs directly because the
    /// timer ticks on the application dispatcher.
    /// </summary>
    private void OnDelayHide(object sender, EventArgs e) {
      _delayHideTimer.Stop();
      DelayHideEnabled = false;
      ConnectionStatusViewModel.Instance.BeginHide(this);
    }

    private static readonly TimeSpan MaxLifetime = TimeSpan.FromTicks(int.MaxValue);

    /// <summary>
    /// Plain value holder, so copying the struct copies every field. Strings and the delegate stay
    /// shared references.
    /// </summary>
    private struct SimpleFields {
      public string                                  ConnectionStatusTitle;
      public string                                  ConnectionStatusMessage;
      public MessageBoxImage                         ConnectionStatusIcon;
      public ConnectionStatusButton                  ButtonsEnabled;
      public bool                                    IsProgressBarEnabled;
      public EventHandler<ConnectionStatusEventArgs> OnClick;
      public TimeSpan                                Lifetime;
      public bool                                    NoAutoReset;
      public bool                                    DelayHideEnabled;
    }

    private SimpleFields                             _fields;
    private DispatcherTimer                          _delayHideTimer;
  }
}
