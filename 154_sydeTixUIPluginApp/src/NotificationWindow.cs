/*
 * Base window for notifications that can close themselves after a set lifetime and show the time
 * left. A Lifetime above zero turns on IsAutoClose. Once the window has loaded, a 250 ms
 * dispatcher timer and the mouse enter and leave events call UpdateCountdown, which recomputes the
 * remaining time and closes the window with Result None when it runs out. While the mouse is over
 * the window the countdown is hidden, unless NoAutoReset is set, and the full lifetime starts
 * again once the mouse leaves. Result buttons close the window with the MessageBoxResult held in
 * their Tag.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using sydeTix.galroLor;
using sydeTix.UIPluginApp.Util;

namespace sydeTix.UIPluginApp
{
    public class NotificationWindow : Window
    {
        /// <summary>
        /// Negative values are coerced to zero, and zero means the window never closes itself.
        /// </summary>
        public static readonly DependencyProperty LifetimeProperty = DependencyProperty.Register(
            nameof(Lifetime), typeof(TimeSpan), typeof(NotificationWindow),
            new UIPropertyMetadata(TimeSpan.Zero, OnLifetimeChanged, CoerceLifetime));

        /// <summary>
        /// Uses the same change handler as Lifetime, so toggling it refreshes the countdown at once
        /// after load.
        /// </summary>
        public static readonly DependencyProperty NoAutoResetProperty = DependencyProperty.Register(
            nameof(NoAutoReset), typeof(bool), typeof(NotificationWindow),
            new UIPropertyMetadata(false, OnLifetimeChanged));

        static readonly DependencyPropertyKey IsAutoClosePropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(IsAutoClose), typeof(bool), typeof(NotificationWindow),
            new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsAutoCloseProperty = IsAutoClosePropertyKey.DependencyProperty;

        static readonly DependencyPropertyKey CountdownPropertyKey = DependencyProperty.RegisterReadOnly(
            nameof(Countdown), typeof(string), typeof(NotificationWindow),
            new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty CountdownProperty = CountdownPropertyKey.DependencyProperty;

        /// <summary>
        /// Runs from Loaded until Closing or until the lifetime expires.
        /// </summary>
        readonly DispatcherTimer _countdownTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        DateTime _countdownStart;
        bool _isClosing;

        /// <summary>
        /// Starts true so that the first countdown pass after load sets _countdownStart to the
        /// current time.
        /// </summary>
        bool _wasMouseOver = true;
        /// <summary>
        /// When true, MeasureOverride skips its one-time MaxWidth adjustment. The public
        /// constructor sets it, so only windows built with maintainRatio make that adjustment.
        /// </summary>
        bool _hasMeasureOverridden;

        public NotificationWindow() : this(false)
        { }

        protected NotificationWindow(bool maintainRatio)
        {
            Loaded += OnLoaded;
            MouseEnter += UpdateCountdown;
            MouseLeave += UpdateCountdown;
            Closing += OnClosing;
            _countdownTimer.Tick += UpdateCountdown;
            _hasMeasureOverridden = !maintainRatio;
        }

        public TimeSpan Lifetime
        {
            get => (TimeSpan) GetValue(LifetimeProperty);
            set => SetValue(LifetimeProperty,value);
        }

        static void OnLifetimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (NotificationWindow)d;
            ctrl.IsAutoClose = ctrl.Lifetime > TimeSpan.Zero;
            // Before load the timer is not running, and OnLoaded calls UpdateCountdown itself.
            if (ctrl.IsLoaded)
                ctrl.UpdateCountdown();
        }

        public bool NoAutoReset
        {
            get => (bool)GetValue(NoAutoResetProperty);
            set => SetValue(NoAutoResetProperty, value);
        }

        static object CoerceLifetime(DependencyObject d, object baseValue)
        {
            var length = (TimeSpan) baseValue;
            return length > TimeSpan.Zero ? length : TimeSpan.Zero;
        }

        public bool IsAutoClose
        {
            get { return (bool) GetValue(IsAutoCloseProperty);}
            private set { SetValue(IsAutoClosePropertyKey, value); }
        }

        public string Countdown
        {
            get => (string) GetValue(CountdownProperty);
            private set => SetValue(CountdownPropertyKey,value);
        }

        public MessageBoxResult Result { get; protected set; }

        public void RestartAutoCloseTimer()
        {
            _countdownStart = DateTime.UtcNow;
            UpdateCountdown();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size size = base.MeasureOverride(availableSize);
            if (!_hasMeasureOverridden)
            {
                _hasMeasureOverridden = true;
                double titlebarWidth = ComputeTitlebarWidth();
                // The cast applies to Height alone, so the math is integer. Example: a height of
                // 300 gives 400; if the title is 450 wide it wins, and MaxWidth becomes 550.
                double suggestedMaxWidth = (int)size.Height*4/3;
                this.MaxWidth = Math.Max(titlebarWidth, suggestedMaxWidth) + 100;
                // Measures again so the returned size reflects the new MaxWidth.
                size = base.MeasureOverride(availableSize);
            }
            return size;
        }

        protected double ComputeTitlebarWidth()
        {
            var text = new FormattedText(this.Title, CultureInfo.CurrentUICulture, this.FlowDirection,
                            new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), this.FontSize, this.Foreground);
            return text.Width;
        }

        protected void Result_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            // Tag must hold a boxed MessageBoxResult, or this cast throws.
            Result = (MessageBoxResult)element.Tag;
            Close();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateCountdown();
            _countdownTimer.Start();
        }

        void OnClosing(object sender, CancelEventArgs e)
        {
            // Lets UpdateCountdown see that a close is already under way, so it does not call
            // Close a second time.
            _isClosing = true;
            _countdownTimer.Stop();
        }

        void UpdateCountdown(object sender = null, EventArgs e = null)
        {
            // With NoAutoReset set, hovering never pauses or resets the countdown.
            bool isMouseOver = !NoAutoReset && UIHelpers.IsMouseOver(this);

            if (isMouseOver || !IsAutoClose)
            {
                Countdown = string.Empty;
            }
            else
            {
                DateTime currentTime = DateTime.UtcNow;

                // After a hover, or while auto-close was off, the countdown restarts from the full
                // lifetime.
                if (_wasMouseOver)
                    _countdownStart = currentTime;

                TimeSpan countdownDuration = currentTime - _countdownStart;
                // Example: with a 10 s lifetime started 3.5 s ago, 6.5 s is left and is formatted
                // for display.
                TimeSpan timeToLive = Lifetime - countdownDuration;

                if (timeToLive > TimeSpan.Zero)
                {
                    Countdown = DateTimeUtility.FormatTimeLeft(timeToLive);
                }
                else
                {
                    Countdown = "0";
                    _countdownTimer.Stop();
                    Result = MessageBoxResult.None;
                    if (!_isClosing)
                        Close();
                }
            }
            // Remembers whether this pass was paused, so the next active pass knows to restart the
            // countdown.
            _wasMouseOver = isMouseOver || !IsAutoClose;
        }

    }
}
