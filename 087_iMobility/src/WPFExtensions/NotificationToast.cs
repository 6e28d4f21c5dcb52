/*
 * A glass-window toast that slides a content bubble in beside the system tray and can close itself
 * when a lifetime runs out. A positive Lifetime turns on IsAutoClose. After the opening animation,
 * a 250 ms timer drives UpdateCountdown, which restarts the clock whenever the mouse has been over
 * the bubble (unless NoAutoReset is set) and calls Close when the time reaches zero. Position
 * comes from VirtualTop: VisibleBubble interpolates it between two rectangles computed for the
 * tray, and each change moves the window and sizes a clipping canvas so that only part of the
 * bubble shows. The layout methods rely on the template parts fetched in OnApplyTemplate.
 */
using System;
using System.Windows;
using iMobility.Util;
using sydeTix.Presentation.Utils;
using sydeTix.galroLor;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using sydeTix.Logger;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media;

namespace iMobility.WPFExtensions
{
    [TemplatePart(Name = NAME_BUBBLE_CONTENT_CONTROL, Type = typeof(FrameworkElement))]
    [TemplatePart(Name = NAME_CLIPPING_CANVAS, Type = typeof(Canvas))]
    public class NotificationToast : AnimatingGlassWindow
    {
        /// <summary>
        /// Written to only in OnClosed, to record closes caused by an expired lifetime.
        /// </summary>
        private readonly IAppLog    _log                = new AppLog("", logWithCallerInfo:true);
        /// <summary>
        /// UTC moment the current countdown began; it is moved forward on any tick that follows a
        /// hovered (or non-auto-close) tick.
        /// </summary>
        private          DateTime   _countdownStart;
        /// <summary>
        /// Four refreshes a second for the countdown text. The timer is started only after the
        /// opening animation or a cancelled close.
        /// </summary>
        private readonly DispatcherTimer _countdownTimer    = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        private          FrameworkElement _bubbleContent;
        private          Canvas           _clippingCanvas;
        /// <summary>
        /// Starts true so that the first non-hovered UpdateCountdown starts the clock at that
        /// moment instead of at the default DateTime.
        /// </summary>
        private          bool       _wasMouseOver       = true;
        /// <summary>
        /// Set by the OnClosing override and cleared when a close is cancelled, so timer ticks
        /// during a close under way do not call Close again.
        /// </summary>
        private          bool       _isClosing;

        internal const string NAME_BUBBLE_CONTENT_CONTROL  = "PART_BubbleContent";
        internal const string NAME_CLIPPING_CANVAS          = "PART_ClippingCanvas";

        /// <summary>
        /// Placement is manual because OnLocationChanged sets Left and Top itself. FindResource
        /// throws if no "NotificationToastStyle" resource exists in the application.
        /// </summary>
        public NotificationToast()
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            this.Style = (Style)Application.Current.FindResource("NotificationToastStyle");
            
            Closed              += new EventHandler(OnClosed);
            CloseCanceled       += new EventHandler(OnCloseCanceled);
            Closing             += new CancelEventHandler(OnClosing);
            _countdownTimer.Tick+= new EventHandler(UpdateCountdown);
        }



//****** Lifetime

        public TimeSpan Lifetime
        {
            get { return (TimeSpan)GetValue(LifetimeProperty); }
            set { SetValue(LifetimeProperty, value); }
        }

        /// <summary>
        /// When true, hovering no longer blanks or resets the countdown, so the toast closes on
        /// time even under the mouse.
        /// </summary>
        public bool NoAutoReset
        {
            get { return (bool)GetValue(NoAutoResetProperty); }
            set { SetValue(NoAutoResetProperty, value); }
        }

        /// <summary>
        /// We also use this to update the countdown in real-time.
        /// </summary>
        private static void OnLifetimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Shared by Lifetime and NoAutoReset. A coerced lifetime above zero enables
            // auto-close, and the countdown text is recomputed at once so it follows the new
            // values.
            var self = (NotificationToast)d;
            var lifetime = self.Lifetime;
            self.IsAutoClose = lifetime > TimeSpan.Zero;
            self.UpdateCountdown();
        }

        /// <summary>
        /// Negative lifetimes become zero, which disables auto-close instead of expiring
        /// immediately; for example, -5 s becomes 0 and IsAutoClose becomes false.
        /// </summary>
        private static object CoerceLifetime(DependencyObject d, object baseValue)
        {
            var lifetime = (TimeSpan)baseValue;
            return lifetime > TimeSpan.Zero ? lifetime : TimeSpan.Zero;
        }

        /// <summary>
        /// Reuses NotificationWindow's property identity with this class's own metadata. The zero
        /// default means a toast never auto-closes unless a lifetime is set.
        /// </summary>
        public static readonly DependencyProperty LifetimeProperty = NotificationWindow.LifetimeProperty.AddOwner(
            typeof(NotificationToast),
            new UIPropertyMetadata(
                TimeSpan.Zero,
                new PropertyChangedCallback(OnLifetimeChanged),
                new CoerceValueCallback(CoerceLifetime)));

        public static readonly DependencyProperty NoAutoResetProperty = NotificationWindow.NoAutoResetProperty.AddOwner(
            typeof(NotificationToast),
            new UIPropertyMetadata(
                false,
                new PropertyChangedCallback(OnLifetimeChanged)));

        /// <summary>
        /// Read-only from outside, because it is derived solely from the coerced Lifetime in
        /// OnLifetimeChanged.
        /// </summary>
        private static readonly DependencyPropertyKey IsAutoClosePropertyKey =
            DependencyProperty.RegisterReadOnly(
                "IsAutoClose",
                typeof(bool),
                typeof(NotificationToast),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsAutoCloseProperty = IsAutoClosePropertyKey.DependencyProperty;

        public bool IsAutoClose
        {
            get { return (bool)GetValue(IsAutoCloseProperty); }
            private set { SetValue(IsAutoClosePropertyKey, value); }
        }

        /// <summary>
        /// Set just before the timer-driven Close so OnClosed can tell an expiry apart from other
        /// closes; cleared again if the close is cancelled.
        /// </summary>
        private static readonly DependencyPropertyKey HasLifetimeExpiredPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "HasLifetimeExpired",
                typeof(bool),
                typeof(NotificationToast),
                new UIPropertyMetadata(false));

        public static readonly DependencyProperty HasLifetimeExpiredProperty = HasLifetimeExpiredPropertyKey.DependencyProperty;

        public bool HasLifetimeExpired
        {
            get { return (bool)GetValue(HasLifetimeExpiredProperty); }
            private set { SetValue(HasLifetimeExpiredPropertyKey, value); }
        }

        /// <summary>
        /// Formatted time remaining; empty while the bubble is hovered or auto-close is off.
        /// </summary>
        private static readonly DependencyPropertyKey CountdownPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "Countdown",
                typeof(string),
                typeof(NotificationToast),
                new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty CountdownProperty = CountdownPropertyKey.DependencyProperty;

        public string Countdown
        {
            get { return (string)GetValue(CountdownProperty); }
            private set { SetValue(CountdownPropertyKey, value); }
        }

        //****** VirtualTop

        public static readonly DependencyProperty VirtualTopProperty =
            DependencyProperty.Register(
                "VirtualTop",
                typeof(double),
                typeof(NotificationToast),
                new UIPropertyMetadata(0.0, new PropertyChangedCallback(OnVirtualTopChanged)));

        /// <summary>
        /// Screen Y coordinate that the window's top tracks. It is animated by OnSizeChanged and
        /// set by OnVisibleBubbleChanged, and every change re-runs OnLocationChanged.
        /// </summary>
        public double VirtualTop
        {
            get { return (double)GetValue(VirtualTopProperty); }
            set { SetValue(VirtualTopProperty, value); }
        }

        private static void OnVirtualTopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (NotificationToast)d;
            self.OnLocationChanged();
        }

//****** VisibleBubble

        public static readonly DependencyProperty VisibleBubbleProperty =
            DependencyProperty.Register(
                "VisibleBubble",
                typeof(double),
                typeof(NotificationToast),
                new UIPropertyMetadata(1.0,
                    new PropertyChangedCallback(OnVisibleBubbleChanged),
                    new CoerceValueCallback(CoercePercentage)));

        /// <summary>
        /// Fraction from 0 to 1 of the bubble that is slid into view. For example, with
        /// containingRect.Top 1040, virtualRect.Top 900 and a value of 0.5, VirtualTop becomes (900
        /// - 1040) * 0.5 + 1040 = 970.
        /// </summary>
        public double VisibleBubble
        {
            get { return (double)GetValue(VisibleBubbleProperty); }
            set { SetValue(VisibleBubbleProperty, value); }
        }

        private static void OnVisibleBubbleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = (NotificationToast)d;
            self.OnVisibleBubbleChanged();
        }

        //****
        // Fades opacity

        public static readonly DependencyProperty FadeStartOpacityProperty =
            DependencyProperty.Register(
                "FadeStartOpacity",
                typeof(double),
                typeof(NotificationToast),
                new UIPropertyMetadata(1.0,
                    new PropertyChangedCallback(OnFadePropertyChanged),
                    new CoerceValueCallback(CoercePercentage)));

        /// <summary>
        /// Alpha at the start point of the gradient mask. The mask exists only when this or
        /// FadeEndOpacity is below 1.
        /// </summary>
        public double FadeStartOpacity
        {
            get { return (double)GetValue(FadeStartOpacityProperty); }
            set { SetValue(FadeStartOpacityProperty, value); }
        }

        #region Opacity Mask

        public static readonly DependencyProperty FadeEndOpacityProperty =
            DependencyProperty.Register(
                "FadeEndOpacity",
                typeof(double),
                typeof(NotificationToast),
                            new UIPropertyMetadata(1.0,
                                new PropertyChangedCallback(OnFadePropertyChanged),
                                new CoerceValueCallback(CoercePercentage)));

        public double FadeEndOpacity
        {
            get { return (double)GetValue(FadeEndOpacityProperty); }
            set { SetValue(FadeEndOpacityProperty, value); }
        }

        public static readonly DependencyProperty FadeDirectionProperty =
            DependencyProperty.Register(
                "FadeDirection",
                typeof(FadeDirection),
                typeof(NotificationToast),
                new UIPropertyMetadata(FadeDirection.TopRightToBottomLeft,
                    new PropertyChangedCallback(OnFadePropertyChanged)));

        public FadeDirection FadeDirection
        {
            get { return (FadeDirection)GetValue(FadeDirectionProperty); }
            set { SetValue(FadeDirectionProperty, value); }
        }

        /// <summary>
        /// Gradient points are relative to the element's bounding box, and both default to (0,0),
        /// so each case sets only the point that differs. For example, TopRightToBottomLeft runs
        /// from (1,0) to (0,1).
        /// </summary>
        private static void OnFadePropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var self = (NotificationToast)sender;
            if (self.FadeStartOpacity < 1.0 || self.FadeEndOpacity < 1.0)
            {
                var start = new Point();
                var end = new Point();
                switch (self.FadeDirection)
                {
                    case FadeDirection.TopToBottom:
                        end = new Point(0, 1);
                        break;
                    case FadeDirection.BottomToTop:
                        start = new Point(0, 1);
                        break;
                    case FadeDirection.LeftToRight:
                        end = new Point(1, 0);
                        break;
                    case FadeDirection.RightToLeft:
                        start = new Point(1, 0);
                        break;
                    case FadeDirection.TopLeftToBottomRight:
                        end = new Point(1, 1);
                        break;
                    case FadeDirection.BottomRightToTopLeft:
                        start = new Point(1, 1);
                        break;
                    case FadeDirection.TopRightToBottomLeft:
                        start = new Point(1, 0);
                        end = new Point(0, 1);
                        break;
                    case FadeDirection.BottomLeftToTopRight:
                        start = new Point(0, 1);
                        end = new Point(1, 0);
                        break;

                    default:
                        Logic.Fail(@"Unhandled FadeDirection: " + self.FadeDirection);
                        break;
                }
                // The colours keep their default zero RGB and set only scRGB alpha, since an
                // opacity mask uses nothing but alpha.
                var fadeFromColor = new System.Windows.Media.Color { ScA = (float)self.FadeStartOpacity };
                var fadeToColor = new System.Windows.Media.Color { ScA = (float)self.FadeEndOpacity };
                var newOpacityMask = new LinearGradientBrush(fadeFromColor, fadeToColor, start, end);
                // A frozen brush cannot be modified afterwards, so each change of a fade property
                // builds a fresh one.
                newOpacityMask.Freeze();
                self.OpacityMask = newOpacityMask;
            }
            else
            {
                // With both ends fully opaque, the mask is removed entirely rather than kept as a
                // uniform brush.
                self.OpacityMask = null;
            }
        }

        /// <summary>
        /// Clamps to the range [0, 1] and maps NaN to 1; for example, 1.3 becomes 1 and -0.2
        /// becomes 0.
        /// </summary>
        private static object CoercePercentage(DependencyObject d, object baseValue)
        {
            double value = (double)baseValue;
            return Double.IsNaN(value) ? 1.0 : 
                value > 1 ? 1 : 
                value < 0 ? 0 : value;
        }
        #endregion


//********* Event Handlers
        
        private void OnClosed(object sender, EventArgs e)
        {
            // Logs only closes that UpdateCountdown triggered on expiry.
            if (HasLifetimeExpired)
            {
                _log.Info("Lifetime ({0}) expired, {1} was auto-closed.", Lifetime, GetType().Name);
            }
        }

        /// <summary>
        /// A cancelled close revives the toast. Setting _wasMouseOver to true makes the next update
        /// restart the clock, so a full lifetime is granted again. The timer restarts even without
        /// auto-close, in which case the updates only blank the text.
        /// </summary>
        private void OnCloseCanceled(object sender, EventArgs e)
        {
            HasLifetimeExpired = false;
            _isClosing = false;
            _wasMouseOver = true;
            _countdownTimer.Start();
            UpdateCountdown();
        }

        /// <summary>
        /// Stops ticks while the window is closing, before any cancel can restart them.
        /// </summary>
        private void OnClosing(object sender, EventArgs e)
        {
            _countdownTimer.Stop();
        }




        /// <summary>
        /// Runs on timer ticks, on mouse enter and leave over the bubble, and on lifetime changes.
        /// Trace with a 10 s lifetime: on the first un-hovered update at t0, the start is t0; at
        /// t0+4 s, 6 s are shown; at t0+10 s, timeLeft is not positive, so zero is shown and Close
        /// is called.
        /// </summary>
        private void UpdateCountdown(object sender = null, EventArgs e = null)
        {
            // Hover counts only when NoAutoReset is false.
            var isMouseOver = !NoAutoReset && UIHelpers.IsMouseOver(this);
            if (isMouseOver || !IsAutoClose)
            {
                Countdown = string.Empty;
            }
            else
            {
                var now = DateTime.UtcNow;
                // Leaving the bubble restarts the clock from now, so hovering resets the full
                // lifetime rather than pausing it.
                if (_wasMouseOver)
                {
                    _countdownStart = now;
                }
                var elapsedTime = now - _countdownStart;
                var timeLeft = Lifetime - elapsedTime;
                if (timeLeft > TimeSpan.Zero)
                {
                    Countdown = DateTimeUtility.FormatTimeLeft(timeLeft);
                }
                else
                {
                    Countdown = DateTimeUtility.FormatTimeLeft(TimeSpan.Zero);
                    // Only the first expiry requests a close; later ticks while closing just show
                    // zero.
                    if (!_isClosing)
                    {
                        HasLifetimeExpired = true;
                        Close();
                    }
                }
            }
            // Treating auto-close being off the same as hover means that turning auto-close on
            // later starts a full countdown.
            _wasMouseOver = isMouseOver || !IsAutoClose;
        }

        /// <summary>
        /// Since our size is variable/content-driven, we need to ask our bubble
        /// content: "If you were to have infinite space at your disposal, what
        /// would your desired size be?" We need to give the content control
        /// "infinite" space, otherwise it may use a smaller desired size that is
        /// relative to the actual size of the notification toast window.
        /// </summary>
        private Size GetFinalSize()
        {
            // Measures against the work area size, so the desired size is limited by the screen
            // rather than by the window's current size.
            _bubbleContent.Measure(SystemParameters.WorkArea.Size);
            return _bubbleContent.DesiredSize;
        }

        private void OnVisibleBubbleChanged()
        {
            // Template parts do not exist before OnApplyTemplate, which calls this again once they
            // do.
            if (_bubbleContent != null)
            {
                Rect containingRect, virtualRect; 
                TaskBarEdge edge;
                TaskBarUtils.ComputeSysTrayWindowBounds(GetFinalSize(), out containingRect, out virtualRect, out edge);
                // Interpolates between containingRect.Top (value 0) and virtualRect.Top (value 1).
                VirtualTop = (virtualRect.Top - containingRect.Top) * VisibleBubble + containingRect.Top;
            }
        }

        /// <summary>
        /// Our top location is dependent on a fixed 'virtual' position (VirtualTop).
        /// This method adjust the top location taking screen size, taskbar location,
        /// for setting up animations and real-time adjustments.
        /// </summary>
        private void OnLocationChanged()
        {
            Rect containingRect, virtualRect;
            TaskBarEdge edge;
            TaskBarUtils.ComputeSysTrayWindowBounds(GetFinalSize(), out containingRect, out virtualRect, out edge);

            // Horizontal position comes straight from the containing rectangle; only the vertical
            // position animates.
            Left = containingRect.Left;

            _clippingCanvas.Width = virtualRect.Width;
            switch (edge)
            {
                // Taskbar on top: the visible height is how far VirtualTop has moved below
                // containingRect.Top, capped at the bubble height. The bubble is shifted up by its
                // hidden part, so its bottom edge appears first. For example, a height of 200 with
                // an offset of 50 gives a canvas of 50 and a bubble top of -150.
                case TaskBarEdge.Top:
                    _clippingCanvas.Height = Math.Max(0, Math.Min(virtualRect.Height, VirtualTop - containingRect.Top));
                    Canvas.SetTop(_bubbleContent, _clippingCanvas.Height - virtualRect.Height);
                    // Keeps the window from rising above the bottom of the containing rectangle.
                    Top = Math.Max(containingRect.Bottom, VirtualTop);
                    break;
                // Taskbar at the bottom: the visible height is how far VirtualTop has risen above
                // containingRect.Top, with the bubble pinned to the canvas top. For example, with
                // a top of 1040, VirtualTop 970 and height 200, the canvas is 70, showing the
                // bubble's top 70 px.
                case TaskBarEdge.Bottom:
                    _clippingCanvas.Height = Math.Max(0, Math.Min(virtualRect.Height, containingRect.Top - VirtualTop));
                    Canvas.SetTop(_bubbleContent, 0);
                    Top = VirtualTop + 1;
                    break;
                // Side taskbars and unknown edges use the bottom layout without the one-pixel
                // offset.
                case TaskBarEdge.Left:
                case TaskBarEdge.Right:
                default:
                    _clippingCanvas.Height = Math.Max(0, Math.Min(virtualRect.Height, containingRect.Top - VirtualTop));
                    Canvas.SetTop(_bubbleContent, 0);
                    Top = VirtualTop;
                    break;
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Size changes are ignored while not open or while the open or close animation runs,
            // leaving the position to those animations.
            switch (AnimationState)
            {
                case EnumAnimationState.None:
                case EnumAnimationState.Opening:
                case EnumAnimationState.Closing:
                    return;
                default:
                    break;
            }

            if (e.HeightChanged)
            {
                // Previous height minus new height, so VirtualTop moves by the growth and the
                // bubble grows upward. The duration is 10 ms per pixel, capped at 1 s; for
                // example, 40 px of growth moves VirtualTop up by 40 over 400 ms.
                var height = e.PreviousSize.Height - e.NewSize.Height;
                var heightChangeAnimationTime = TimeSpan.FromMilliseconds(10.0 * Math.Min(Math.Abs(height), 100));
                var newVirtualTopAnimation = new DoubleAnimation(VirtualTop + height, heightChangeAnimationTime);
                newVirtualTopAnimation.Freeze();
                this.BeginAnimation(VirtualTopProperty, newVirtualTopAnimation);
            }

            // Applied at once so the clipping canvas and bubble offset reflect the new size before
            // the animation advances.
            OnLocationChanged();
        }

        public override void OnApplyTemplate()
        {
            // Checks that the template defines the required parts before they are cast and used
            // below.
            UIHelpers.VerifyTemplatePartsDefined(this, true);
            base.OnApplyTemplate();

            _bubbleContent = (FrameworkElement)GetTemplateChild(NAME_BUBBLE_CONTENT_CONTROL);
            _clippingCanvas = (Canvas)GetTemplateChild(NAME_CLIPPING_CANVAS);

            // Hovering the bubble updates the countdown at once instead of waiting up to 250 ms
            // for the next tick.
            _bubbleContent.MouseEnter   += UpdateCountdown;
            _bubbleContent.MouseLeave   += UpdateCountdown;
            _bubbleContent.SizeChanged  += OnSizeChanged;

            // The countdown starts only after the opening animation, so the lifetime is measured
            // from when the toast is fully shown.
            OpenAnimation.Completed     += OpenStoryboard_Completed;

            // Brings VirtualTop into line with the current VisibleBubble now that the bubble can
            // be measured.
            OnVisibleBubbleChanged();
        }

        private void OpenStoryboard_Completed(object sender, EventArgs e)
        {
            if (IsAutoClose)
            {
                UpdateCountdown();
                _countdownTimer.Start();
            }
            // Unhooks itself, so later completions of the same animation do not restart the timer.
            OpenAnimation.Completed -= OpenStoryboard_Completed;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Marked before base.OnClosing raises Closing, so any tick from then on skips calling
            // Close; OnCloseCanceled clears the flag again.
            _isClosing = true;
            base.OnClosing(e);
        }
    }
}
