/*
 * Closes a window on its own after a set lifetime and shows the time left as the Countdown string
 * for bindings. A 250 ms dispatcher timer, started on Loaded and stopped on Closing, drives
 * UpdateCountdown, which also runs on mouse enter and leave and when Lifetime or NoAutoReset
 * changes after load. While the pointer is over the window (unless NoAutoReset is set) or Lifetime
 * is zero, the countdown is blank, and the next unpaused update restarts the full lifetime. On
 * expiry the window closes with Result None and HasLifetimeExpired set, while buttons wired to
 * Result_Click close with the result held in their Tag.
 */
using System.Windows;
using System.Windows.Threading;
using iMobility.Util;
using sydeTix.galroLor;
using System.ComponentModel;
using thisApp = global::iMobility.App;
using System;

namespace iMobility.WPFExtensions
{
    public class NotificationWindow : GlassWindow
    {
        #region Lifetime dependency property

        /// <summary>Specifies the duration that the popup appears </summary>
        public static readonly DependencyProperty LifetimeProperty =
            DependencyProperty.Register("Lifetime", typeof(TimeSpan), typeof(NotificationWindow),
                                        new UIPropertyMetadata(TimeSpan.Zero, OnLifetimeChanged, CoerceLifetime));

        private static void OnLifetimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (NotificationWindow) d;
            // NoAutoReset changes also land here, which recomputes IsAutoClose from the unchanged
            // Lifetime and refreshes the display.
            window.IsAutoClose = window.Lifetime > TimeSpan.Zero;
            if (window.IsLoaded)
            {
                window.UpdateCountdown();
            }
        }
        #endregion

        // Using a DependencyProperty as the backing store for NoAutoReset.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NoAutoResetProperty =
            DependencyProperty.Register("NoAutoReset", typeof(bool), typeof(NotificationWindow), new UIPropertyMetadata(false, OnLifetimeChanged));

        #region IsAutoClose DependencyProperty

        /// <summary>
        /// Specifies whether the popup will close automatically after certain
        /// lifetime expires. Default is False.
        /// </summary>
        private static readonly DependencyPropertyKey IsAutoClosePropertyKey =
            DependencyProperty.RegisterReadOnly("IsAutoClose", typeof(bool), typeof(NotificationWindow), new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsAutoCloseProperty = IsAutoClosePropertyKey.DependencyProperty;
        #endregion

        #region Countdown dependency property

        /// <summary>
        /// The countdown display (read-only)
        /// </summary>
        private static readonly DependencyPropertyKey CountdownPropertyKey =
            DependencyProperty.RegisterReadOnly("Countdown", typeof(string), typeof(NotificationWindow), new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty CountdownProperty = CountdownPropertyKey.DependencyProperty;
        #endregion

        #region Public Properties
        public TimeSpan Lifetime
        {
            get { return (TimeSpan) GetValue(LifetimeProperty); }
            set { SetValue(LifetimeProperty, value); }
        }

        public bool NoAutoReset
        {
            get { return (bool)GetValue(NoAutoResetProperty); }
            set { SetValue(NoAutoResetProperty, value); }
        }

        private static object CoerceLifetime(DependencyObject d, object baseValue)
        {
            var ts = (TimeSpan)baseValue;
            // Negative spans clamp to zero, so -5 s becomes zero and leaves IsAutoClose false.
            return ts > TimeSpan.Zero ? ts : TimeSpan.Zero;
        }

        public bool IsAutoClose
        {
            get { return (bool)GetValue(IsAutoCloseProperty); }
            private set { SetValue(IsAutoClosePropertyKey, value); }
        }

        public string Countdown
        {
            get { return (string)GetValue(CountdownProperty); }
            private set { SetValue(CountdownPropertyKey, value); }
        }

        public MessageBoxResult Result { get; protected set; }
        public bool HasLifetimeExpired { get; protected set; }

        #endregion

        private DateTime _countdownStart;
        private bool _isClosing;
        private bool _hasMeasureOverridden;

        /// <summary>
        /// With maintainRatio true, the first measure pass caps MaxWidth. The public constructor
        /// passes false, which marks that pass as already done.
        /// </summary>
        protected NotificationWindow(bool maintainRatio)
        {
            Loaded += OnLoaded;
            MouseEnter += UpdateCountdown;
            MouseLeave += UpdateCountdown;
            Closing += OnClosing;
            // Field initializers run before this body, so _countdownTimer already exists here.
            _countdownTimer.Tick += UpdateCountdown;
            _hasMeasureOverridden = !maintainRatio;
        }

        public NotificationWindow() : this(false)
        {
        }
        public void RestartAutoCloseTimer()
        {
            _countdownStart = DateTime.UtcNow;
            // If the last update saw the pointer over the window, UpdateCountdown resets the start
            // again anyway.
            UpdateCountdown();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            Size sz = base.MeasureOverride(availableSize);

            if (!_hasMeasureOverridden)
            {
                _hasMeasureOverridden = true;
                // A measured height of 300 gives MaxWidth 300*4/3+100 = 500. The second measure
                // then lays out under that cap.
                MaxWidth = (int)sz.Height * 4 / 3 + 100; // match 4:3 ratio
                sz = base.MeasureOverride(availableSize);
            }

            return sz;
        }

        protected void Result_Click(object sender, RoutedEventArgs e)
        {
            var fe = (FrameworkElement) sender;
            // Tag must hold a boxed MessageBoxResult, or this cast throws.
            Result = (MessageBoxResult) fe.Tag;
            Close();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateCountdown();
            _countdownTimer.Start();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Mouse events can still call UpdateCountdown after the timer stops. This flag keeps
            // an expiry from calling Close again while the window is closing.
            _isClosing = true;
            _countdownTimer.Stop();
        }

        /// <summary>
        /// Starting true makes the first unpaused update set the countdown start to that moment.
        /// </summary>
        private bool _wasMouseOver = true;

        /// <remarks>250 ms</remarks>
        private readonly DispatcherTimer _countdownTimer = new DispatcherTimer {Interval = TimeSpan.FromMilliseconds(250)};

        private void UpdateCountdown(object sender = null, EventArgs e = null)
        {
            // With NoAutoReset, hovering never pauses or blanks the countdown.
            bool isMouseOver = NoAutoReset ? false : UIHelpers.IsMouseOver(this);

            if (isMouseOver || !IsAutoClose)
            {
                Countdown = string.Empty;
            }
            else
            {
                DateTime now = DateTime.UtcNow;
                if (_wasMouseOver)
                {
                    _countdownStart = now;
                }

                TimeSpan elapsed = now - _countdownStart;
                // For a 10 s Lifetime started 3.2 s ago, 6.8 s is left.
                TimeSpan left = Lifetime - elapsed;

                if (left > TimeSpan.Zero)
                {
                    Countdown = DateTimeUtility.FormatTimeLeft(left);
                }
                else
                {
                    // Shows zero time and stops ticking, so expiry is handled once.
                    Countdown = DateTimeUtility.FormatTimeLeft(TimeSpan.Zero);
                    _countdownTimer.Stop();
                    Result = MessageBoxResult.None;
                    if (!_isClosing)
                    {
                        HasLifetimeExpired = true;
                        Close();
                    }
                }
            }

            // Remembers whether this update was paused, so the next unpaused update restarts the
            // lifetime from then.
            _wasMouseOver = isMouseOver || !IsAutoClose;
        }
    }
}
