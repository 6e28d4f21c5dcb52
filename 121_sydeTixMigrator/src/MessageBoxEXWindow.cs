/*
 * A WPF dialog window that can close itself after a set Lifetime and shows the time left in the
 * read-only Countdown property. Lifetime is clamped to zero or more, and IsAutoClose is derived
 * from it: it is true only for a positive Lifetime. Once the window is loaded, a 250 ms
 * DispatcherTimer and mouse enter/leave events drive the shared UpdateCountdown handler, which
 * either blanks the countdown or counts down and closes the window with Result None. Buttons wired
 * to Result_Click store their Tag as the Result and close the window, and closing stops the timer.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using sydeTix.galroLor;

namespace sydeTix.Migrator
{ 
    public partial class MessageBoxEXWindow : Window
    {
        /// <summary>
        /// Defaults to zero, which means no auto close; CoerceLifetime turns negative values into
        /// zero, and every change runs OnLifetimeChanged.
        /// </summary>
        public static readonly DependencyProperty LifetimeProperty = DependencyProperty.Register("Lifetime", typeof(TimeSpan), typeof(MessageBoxEXWindow), new UIPropertyMetadata(TimeSpan.Zero, OnLifetimeChanged, CoerceLifetime));
        /// <summary>
        /// When true, UpdateCountdown ignores the mouse, so hovering neither blanks nor restarts
        /// the countdown; changes also go through OnLifetimeChanged.
        /// </summary>
        public static readonly DependencyProperty NoAutoResetProperty = DependencyProperty.Register("NoAutoReset", typeof(bool), typeof(MessageBoxEXWindow), new UIPropertyMetadata(false, OnLifetimeChanged));

        /// <summary>
        /// The stored value is always replaced by CoerceIsAutoClose, so IsAutoClose must be
        /// re-coerced whenever Lifetime changes.
        /// </summary>
        private static readonly DependencyPropertyKey IsAutoClosePropertyKey = DependencyProperty.RegisterReadOnly("IsAutoClose", typeof(bool), typeof(MessageBoxEXWindow),
                                                                                                                   new UIPropertyMetadata(false, null, CoerceIsAutoClose));

        /// <summary>
        /// Empty while the countdown is paused or off, the formatted time left while it runs, and
        /// "0" at expiry.
        /// </summary>
        private static readonly DependencyPropertyKey CountdownPropertyKey = DependencyProperty.RegisterReadOnly("Countdown", typeof(string), typeof(MessageBoxEXWindow),
                                                                                                                  new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty IsAutoCloseProperty = IsAutoClosePropertyKey.DependencyProperty;

        public static readonly DependencyProperty CountdownProperty = CountdownPropertyKey.DependencyProperty;

        private readonly DispatcherTimer _countdownTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };

        /// <summary>
        /// UTC moment from which elapsed time is measured; UpdateCountdown resets it when the
        /// previous update saw a paused countdown.
        /// </summary>
        private DateTime _countdownStart;

        private bool _isClosing;

        private bool _hasMeasureOverridden;

        /// <summary>
        /// Starts true so the first running update sets _countdownStart to now, rather than
        /// measuring from its default DateTime value.
        /// </summary>
        private bool _wasMouseOver = true;

        public MessageBoxEXWindow()
        {
            // Brings IsAutoClose in line with the default zero Lifetime, which makes it false.
            CoerceValue(IsAutoCloseProperty);
            Icon = App.AppIcon;

            Loaded      += OnLoaded;
            MouseEnter  += UpdateCountdown;
            MouseLeave  += UpdateCountdown;
            Closing     += OnClosing;

            _countdownTimer.Tick += UpdateCountdown;

            // Handlers are attached first; a Lifetime set in XAML still runs OnLifetimeChanged,
            // but IsLoaded is false, so only IsAutoClose is updated at that point.
            InitializeComponent();
        }

        public TimeSpan Lifetime
        {
            get { return (TimeSpan)GetValue(LifetimeProperty); }
            set { SetValue(LifetimeProperty, value); }
        }

        private static void OnLifetimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var w = (MessageBoxEXWindow)d;
            w.CoerceValue(IsAutoCloseProperty);
            // Before loading, OnLoaded performs the first countdown update instead.
            if (w.IsLoaded)
            {
                w.UpdateCountdown();
            }
        }

        public bool NoAutoReset
        {
            get { return (bool)GetValue(NoAutoResetProperty); }
            set { SetValue(NoAutoResetProperty, value); }
        }

        private static object CoerceLifetime(DependencyObject d, object baseValue)
        {
            var lifetime = (TimeSpan)baseValue;
            return lifetime > TimeSpan.Zero ? lifetime : TimeSpan.Zero;
        }

        public bool IsAutoClose
        {
            get { return (bool)GetValue(IsAutoCloseProperty); }
            private set { SetValue(IsAutoClosePropertyKey, value); }
        }

        private static object CoerceIsAutoClose(DependencyObject d, object baseValue)
        {
            return ((MessageBoxEXWindow)d).Lifetime > TimeSpan.Zero;
        }

        public string Countdown
        {
            get { return (string)GetValue(CountdownProperty); }
            private set { SetValue(CountdownPropertyKey, value); }
        }

        public MessageBoxResult Result { get; protected set; }

        public void RestartAutoCloseTimer()
        {
            // This restarts the full Lifetime only while the countdown is running; when the last
            // update saw it paused, UpdateCountdown resets the start anyway.
            _countdownStart = DateTime.UtcNow;
            UpdateCountdown();
        }

        public bool? ShowDialog(object taskBarIcon)
        {
            return ShowDialog(taskBarIcon, Lifetime);
        }

        public bool? ShowDialog(object taskBarIcon, TimeSpan lifetime)
        {
            // Set before showing, so the Loaded handler already sees the new value.
            Lifetime = lifetime;
            return ShowDialog();
        }

        public void Show(object taskBarIcon)
        {
            Show(taskBarIcon, Lifetime);
        }

        public void Show(object taskBarIcon, TimeSpan lifetime)
        {
            Lifetime = lifetime;
            Show();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var size = base.MeasureOverride(availableSize);
            // Runs only on the first measure: the width cap comes from the measured height, for
            // example a height of 150 gives 150 * 4 / 3 + 100 = 300. The second measure then lays
            // out the content within that width.
            if (!_hasMeasureOverridden)
            {
                _hasMeasureOverridden = true;
                MaxWidth = (int)size.Height * 4 / 3 + 100;
                size = base.MeasureOverride(availableSize);
            }
            return size;
        }

        protected void Result_Click(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            // The element's Tag must hold a MessageBoxResult, or the cast throws.
            Result = (MessageBoxResult)element.Tag;
            Close();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateCountdown();
            _countdownTimer.Start();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Later mouse events can still reach UpdateCountdown, so this flag keeps it from
            // calling Close on a window that is already closing.
            _isClosing = true;
            _countdownTimer.Stop();
        }

        //
        // From https://social.msdn.microsoft.com/Forums/wpf/en-US/75a08484-6bf4-427f-b16b-160f2f8d8962/uielementismouseover-doesnt-work-as-expected. 
        //
        public static bool IsTheMouseOver(UIElement element)
        {
            bool mouseIsOver = false;

            // IsMouseOver must be true and the cursor must also lie inside the element's
            // RenderSize bounds once its screen position is converted to element coordinates.
            if (element.IsMouseOver)
            {
                var bounds = new Rect(element.RenderSize);

                var p = System.Windows.Forms.Control.MousePosition; //For whatever reason this gives screen coords, not client coords!
                System.Windows.Point mousePosition = new Point(p.X, p.Y);

                var relativeMousePos = element.PointFromScreen(mousePosition);

                mouseIsOver = bounds.Contains(relativeMousePos);
            }

            return mouseIsOver;
        }

        /// <summary>
        /// Shared handler for timer ticks, mouse enter and leave, load, and Lifetime changes. While
        /// the mouse is over the window (unless NoAutoReset is set), or auto close is off, the
        /// countdown is blank. Leaving the window, or auto close turning on, restarts the full
        /// Lifetime, because the start is reset whenever the last update saw the mouse over or auto
        /// close off.
        /// </summary>
        private void UpdateCountdown(object sender = null, EventArgs e = null)
        {
            // With NoAutoReset set, the window always counts as not hovered.
            var isMouseOver = !NoAutoReset && IsTheMouseOver(this);
            if (isMouseOver || !IsAutoClose)
            {
                Countdown = string.Empty;
            }
            else
            {
                DateTime now = DateTime.UtcNow;
                if (_wasMouseOver)
                {
                    // The countdown has just resumed, so it restarts from the full Lifetime.
                    _countdownStart = now;
                }
                var timePassed = now - _countdownStart;

                // For example, a Lifetime of 10 s with 3.5 s passed leaves 6.5 s. A zero Lifetime
                // turns auto close off, so it never reaches this branch.
                var timeLeft = Lifetime - timePassed;
                if (timeLeft > TimeSpan.Zero)
                {
                    Countdown = DateTimeUtility.FormatTimeLeft(timeLeft);
                }
                else
                {
                    // At expiry the timer stops, Result is set to None, and the window closes
                    // unless a close is already under way.
                    Countdown = "0";
                    _countdownTimer.Stop();
                    Result = MessageBoxResult.None;
                    if (!_isClosing)
                    {
                        Close();
                    }
                }
            }
            // Records whether the countdown was paused, so the next running update knows whether
            // to reset the start.
            _wasMouseOver = isMouseOver || !IsAutoClose;
        }
    }
}
