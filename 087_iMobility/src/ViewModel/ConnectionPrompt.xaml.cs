using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Input;
using sydeTix.galroLor;
using iMobility.Util;
using System.Windows.Threading;
using iMobility.WPFExtensions;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    /// <summary>
    /// Options written as XAML content go into Options.
    /// </summary>
    [ContentProperty("Options")]
    public class ConnectionPrompt : Freezable
    {
        /// <summary>
        /// Ticks every 250 ms, so the countdown text and the mouse-over check refresh four times a
        /// second. A DispatcherTimer raises Tick on its dispatcher thread, so the handler can set
        /// dependency properties directly.
        /// </summary>
        private readonly DispatcherTimer _countdownTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        /// <summary>
        /// Starts as true, so the first tick with the mouse away sets _countdownStart to that
        /// moment.
        /// </summary>
        private bool _wasMouseOver = true;
        private DateTime _countdownStart;

        /// <summary>
        /// This shared default is frozen so it cannot be changed; each instance replaces it with
        /// its own collection in the constructor.
        /// </summary>
        private static readonly FreezableCollection<ConnectionPromptOption> _emptyOptions = new FreezableCollection<ConnectionPromptOption>();

        /// <summary>
        /// Occurs when the user presses <b>Continue</b>. Set `e.Cancel = true` to show an inline error message instead of closing the prompt.
        /// </summary>
        public event CancelEventHandler Continuing;

        /// <summary>
        /// Occurs when the user presses <b>Cancel</b>. The prompt is closed afterwards.
        /// </summary>
        public event EventHandler Canceled;

        /// <summary>
        /// Occurs when this prompt closes. An option value may have been edited at this point.
        /// </summary>
        public event EventHandler Closed;

        /// <summary>
        /// Occurs when no user interaction has take place during the configured lifetime
        /// </summary>
        public event EventHandler TimedOut;

        /// <summary>
        /// ConnectionPrompt statics function
        /// </summary>
        static ConnectionPrompt()
        {
            _emptyOptions.Freeze();
        }

        /// <summary>
        /// Creates a new ConnectionPrompt instance.
        /// </summary>
        public ConnectionPrompt()
        {
            Options = new FreezableCollection<ConnectionPromptOption>();
            // Tick is hooked once here. The timer only runs between FireOpenedEvent and
            // FireClosedEvent, or until the countdown expires.
            _countdownTimer.Tick += UpdateCountdown;
        }

        /// <summary>
        /// Gets or sets title to display for the prompt.
        /// </summary>
        [Localizability(LocalizationCategory.Text)]
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Title: ConnectionPromptOption
        /// Gets or sets title to display for the prompt.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(ConnectionPromptOption), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets title to display for the prompt when illegal value is entered
        /// </summary>
        [Localizability(LocalizationCategory.Text)]
        public string ErrorTitle
        {
            get { return (string)GetValue(ErrorTitleProperty); }
            set { SetValue(ErrorTitleProperty, value); }
        }

        /// <summary>
        /// ErrorTitle: ConnectionPromptOption
        /// Gets or sets title to display for the prompt when illegal value is entered
        /// </summary>
        public static readonly DependencyProperty ErrorTitleProperty = DependencyProperty.Register("ErrorTitle", typeof(string), typeof(ConnectionPromptOption), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        public FreezableCollection<ConnectionPromptOption> Options
        {
            get { return (FreezableCollection<ConnectionPromptOption>)GetValue(OptionsProperty); }
            set { SetValue(OptionsProperty, value); }
        }

        /// <summary>
        /// Options: ConnectionPrompt
        /// Gets or sets the options.
        /// </summary>
        public static readonly DependencyProperty OptionsProperty = DependencyProperty.Register("Options", typeof(FreezableCollection<ConnectionPromptOption>), typeof(ConnectionPrompt), new UIPropertyMetadata(_emptyOptions));

        /// <summary>
        /// Gets or sets a value whether this prompt has an error
        /// </summary>
        [Localizability(LocalizationCategory.NeverLocalize, Readability = Readability.Unreadable)]
        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        /// <summary>
        /// HasError: ConnectionPrompt
        /// Gets or sets a value whether this prompt has an error
        /// </summary>
        public static readonly DependencyProperty HasErrorProperty = DependencyProperty.Register("HasError", typeof(bool), typeof(ConnectionPrompt), new UIPropertyMetadata(false));

        /// <summary>
        /// Gets or sets a boolean value indicating whether the Continue/Cancel buttons should be shown.
        /// </summary>
        [Localizability(LocalizationCategory.NeverLocalize, Readability = Readability.Unreadable)]
        public bool ShowContinueCancel
        {
            get { return (bool)GetValue(ShowContinueCancelProperty); }
            set { SetValue(ShowContinueCancelProperty, value); }
        }

        /// <summary>
        /// Gets or sets a boolean value indicating whether the Continue/Cancel buttons should be shown.
        /// </summary>
        public static readonly DependencyProperty ShowContinueCancelProperty = DependencyProperty.Register("ShowContinueCancel", typeof(bool), typeof(ConnectionPrompt), new UIPropertyMetadata(false));

        #region Auto close

        /// <summary>
        /// Gets/sets the amount of time after which the notification should close automatically
        /// </summary>
        /// <remarks>
        /// Set to <see cref="TimeSpan.Zero"/> to keep the notification open indefinitely
        /// </remarks>
        public TimeSpan Lifetime
        {
            // Negative values are coerced to zero, and zero turns auto close off. For example, -5
            // s is stored as 0, so IsAutoClose becomes false.
            get { return (TimeSpan)GetValue(LifetimeProperty); }
            set { SetValue(LifetimeProperty, value); }
        }

        /// <summary>
        /// Lifetime: ConnectionPrompt
        /// Gets or sets the amount of time after which the notification should close automatically
        /// </summary>
        /// <remarks>
        /// Set to <see cref="TimeSpan.Zero"/> to keep the notification open indefinitely
        /// </remarks>
        public static readonly DependencyProperty LifetimeProperty = NotificationWindow.LifetimeProperty.AddOwner(
            typeof(ConnectionPrompt), new UIPropertyMetadata(TimeSpan.Zero, OnLifetimeChanged, CoerceLifetime));

        /// <summary>
        /// Whether the window should never be auto closed
        /// </summary>
        public bool NoAutoReset
        {
            // When true, hovering is ignored, so the countdown neither pauses nor restarts while
            // the mouse is over the window.
            get { return (bool)GetValue(NoAutoResetProperty); }
            set { SetValue(NoAutoResetProperty, value); }
        }

        /// <summary>
        /// NoAutoReset: ConnectionPrompt
        /// Whether the window should never be auto closed
        /// </summary>
        public static readonly DependencyProperty NoAutoResetProperty = NotificationWindow.NoAutoResetProperty.AddOwner(
            typeof(ConnectionPrompt), new UIPropertyMetadata(false, OnLifetimeChanged));

        /// <summary>
        /// On lifetime changed
        /// </summary>
        /// <param name="d">dependency object</param>
        /// <param name="e">event args</param>
        private static void OnLifetimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Called for changes to both Lifetime and NoAutoReset.
            var prompt = (ConnectionPrompt)d;

            // set the IsAutoClose property
            var value = prompt.Lifetime;
            // Uses the coerced value, so IsAutoClose is true only for a positive Lifetime.
            prompt.IsAutoClose = value > TimeSpan.Zero;

            // Refreshes the countdown text at once instead of waiting for the next tick.
            prompt.UpdateCountdown();
        }

        /// <summary>
        /// Coerce lifetime
        /// </summary>
        /// <param name="d">dependency object</param>
        /// <param name="baseValue">base value</param>
        /// <returns>lifetime timespan</returns>
        private static object CoerceLifetime(DependencyObject d, object baseValue)
        {
            var timespan = (TimeSpan)baseValue;
            return timespan > TimeSpan.Zero ? timespan : TimeSpan.Zero;
        }

        /// <summary>
        /// Gets a value indicating whether this prompt can close automatically.
        /// </summary>
        public bool IsAutoClose
        {
            get { return (bool)GetValue(IsAutoCloseProperty); }
            // The setter goes through the read-only key, so only this class can change
            // IsAutoClose.
            private set { SetValue(IsAutoClosePropertyKey, value); }
        }

        /// <summary>
        /// IsAutoCloseProperty key
        /// </summary>
        private static readonly DependencyPropertyKey IsAutoClosePropertyKey
            = DependencyProperty.RegisterReadOnly("IsAutoClose", typeof(bool), typeof(ConnectionPrompt), new UIPropertyMetadata(false));

        /// <summary>
        /// Gets a value indicating whether this prompt can close automatically.
        /// </summary>
        public static readonly DependencyProperty IsAutoCloseProperty = IsAutoClosePropertyKey.DependencyProperty;

        /// <summary>
        /// Gets a human-readable countdown string to display on the prompt
        /// </summary>
        public string Countdown
        {
            // Empty while the mouse is over the window or when auto close is off.
            get { return (string)GetValue(CountdownProperty); }
            private set { SetValue(CountdownPropertyKey, value); }
        }

        /// <summary>
        /// CountdownProperty key
        /// </summary>
        private static readonly DependencyPropertyKey CountdownPropertyKey
            = DependencyProperty.RegisterReadOnly("Countdown", typeof(string), typeof(ConnectionPrompt), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Gets a human-readable countdown string to display on the prompt
        /// </summary>
        public static readonly DependencyProperty CountdownProperty = CountdownPropertyKey.DependencyProperty;

        #endregion Auto close

        #region Commands

        /// <summary>Occurs when `ContinueCommand` is executed.</summary>
        public static readonly ICommand ContinueCommand = new RelayCommand(Continue_Executed, ContinueCancel_CanExecute);

        /// <summary>Occurs when `CancelCommand` is executed.</summary>
        public static readonly ICommand CancelCommand = new RelayCommand(Cancel_Executed, ContinueCancel_CanExecute);

        /// <summary>
        /// On continue pressed, (`ContinueCommand` is executed).
        /// </summary>
        /// <param name="param">a parameter</param>
        private static void Continue_Executed(object param)
        {
            // The commands are static and shared by all prompts, so the prompt arrives as the
            // command parameter. Any other parameter is ignored.
            var prompt = param as ConnectionPrompt;
            if (prompt != null)
            {
                // With no subscribers, Continue always closes the prompt.
                var cancel = false;

                // Raise the Continuing event
                if (prompt.Continuing != null)
                {
                    var e = new CancelEventArgs();
                    prompt.Continuing(prompt, e);
                    // All handlers get the same args, so the value left by the last handler
                    // decides whether the prompt closes or shows the error.
                    cancel = e.Cancel;
                }
                
                // Error message?
                if (cancel)
                    prompt.HasError = true;
                else
                    prompt.Close();
            }
        }

        /// <summary>
        /// On cancel pressed, (`CancelCommand` is executed).
        /// </summary>
        /// <param name="param">a parameter</param>
        private static void Cancel_Executed(object param)
        {
            var prompt = param as ConnectionPrompt;
            if (prompt != null)
            {
                // Fire Cancel event
                if (prompt.Canceled != null)
                {
                    // Canceled is raised before Close, so handlers run while the prompt is still
                    // shown. The prompt closes whatever the handlers do.
                    prompt.Canceled(prompt, EventArgs.Empty);
                }

                // Close the prompt
                prompt.Close();
            }
        }

        /// <summary>
        /// Checks whether the `ContinueCommand` and `CancelCommand` can be executed
        /// </summary>
        private static bool ContinueCancel_CanExecute(object param)
        {
            var prompt = param as ConnectionPrompt;
            // Both commands are disabled when the parameter is not a prompt or when
            // ShowContinueCancel is false.
            return prompt != null && prompt.ShowContinueCancel;
        }

        #endregion Commands

        /// <summary>
        /// Gets a ConnectionPromptOption instance by its index
        /// </summary>
        /// <param name="id">ID of the option</param>
        public ConnectionPromptOption this[string id]
        {
            // A null or empty id yields null, and IDs match ignoring case.
            get { return GetOptionByID(id); }
        }

        /// <summary>
        /// Shows the connection prompt
        /// </summary>
        public void Show()
        {
            ConnectionDetailsVM.Instance.ShowConnectionPrompt(this);
        }

        /// <summary>
        /// Closes the connection prompt
        /// </summary>
        public void Close()
        {
            ConnectionDetailsVM.Instance.CloseConnectionPrompt(this);
        }

        /// <summary>
        /// Gets a ConnectionPromptOption instance by its ID
        /// </summary>
        public ConnectionPromptOption GetOptionByID(string id)
        {
            // A null or empty id, or a null Options, yields null. IDs match ignoring case, and
            // with duplicate IDs the first one wins.
            return string.IsNullOrEmpty(id) || Options == null
                ? null 
                : Options.FirstOrDefault(o => id.Equals(o.ID, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Fires the prompt open event.
        /// </summary>
        internal void FireOpenedEvent()
        {
            // Each opening restarts the countdown from the full Lifetime.
            _wasMouseOver = true;
            // Updating before Start shows the countdown text at once instead of 250 ms later.
            UpdateCountdown();
            _countdownTimer.Start();
        }

        /// <summary>
        /// Fires the prompt closed event.
        /// </summary>
        internal void FireClosedEvent()
        {
            // Stopping first means no tick can time the prompt out or call Close again once Closed
            // has been raised.
            _countdownTimer.Stop();

            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Updates the countdown
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event args</param>
        private void UpdateCountdown(object sender = null, EventArgs e = null)
        {
            // Checks the application's main window, not the prompt itself. NoAutoReset forces this
            // to false, so hovering has no effect.
            var isMouseOver = !this.NoAutoReset && UIHelpers.IsMouseOver(Application.Current.MainWindow);

            // No countdown text is shown while hovering or when auto close is off.
            if (isMouseOver || !IsAutoClose) 
            {
                Countdown = string.Empty;
            }
            else
            {
                var utcNow = DateTime.UtcNow;
                // The first tick after the mouse leaves restarts the countdown from the full
                // Lifetime, so hovering resets the count rather than holding it. For example, with
                // a Lifetime of 10 s, 4 s without hovering leaves 6 s; after a hover the display
                // starts again at 10 s.
                if (_wasMouseOver)
                {
                    _countdownStart = utcNow;
                }

                var elapsed = utcNow - _countdownStart;
                var countdown = Lifetime - elapsed;
                if (countdown > TimeSpan.Zero)
                {
                    Countdown = sydeTix.galroLor.DateTimeUtility.FormatTimeLeft(countdown);
                }
                else
                {
                    Countdown = sydeTix.galroLor.DateTimeUtility.FormatTimeLeft(TimeSpan.Zero);
                    // The timer is stopped before TimedOut and Close, so no later tick enters this
                    // branch again. TimedOut handlers run while the prompt is still shown.
                    _countdownTimer.Stop();
                    if (TimedOut != null)
                    {   
                        TimedOut(this, EventArgs.Empty);
                    }
                    Close();
                }
            }

            // Remembered so the next tick can detect the mouse leaving, or auto close turning on,
            // and restart the countdown.
            _wasMouseOver = isMouseOver || !IsAutoClose;
        }

        /// <summary>
        /// Creates new instance
        /// </summary>
        /// <returns>freezable instance</returns>
        protected override Freezable CreateInstanceCore()
        {
            return new ConnectionPrompt();
        }
    }
}
