/*
 * Implements a borderless WPF window whose template supplies a title bar and two resize grips that
 * it wires up for dragging, double-click maximize and manual resizing, with optional blur-behind
 * glass enabled on load. OnApplyTemplate finds the named parts and hooks their mouse-down events.
 * StartResize, UpdateResize and EndResize share the captured start point, start size and direction
 * fields across one drag. A size-change handler pulls a growing window back inside the screen
 * working area unless AllowOffscreen is set. Closing the window calls Dispose, which releases the
 * glass helper and detaches from the static Aero-change event.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

using iMobility.Util;

using sydeTix.Logger;
using sydeTix.Presentation.Utils;


namespace iMobility.WPFExtensions {
    [TemplatePart (Name = PART_TitleBar, Type = typeof (UIElement))]
    [TemplatePart (Name = PART_ResizeHeightGrip, Type = typeof (UIElement))]
    [TemplatePart (Name = PART_ResizeWidthGrip, Type = typeof (UIElement))]
    public class GlassWindow : Window, IDisposable {
        public const string PART_TitleBar = "PART_TITLEBAR";
        public const string PART_ResizeHeightGrip = "PART_ResizeHeightGrip";
        public const string PART_ResizeWidthGrip = "PART_ResizeWidthGrip";

        /// <summary>
        /// Shared by every instance; errors from opacity resets and icon creation are written here.
        /// </summary>
        private static readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// Created lazily by GetDefaultIcon on first use and then reused by all windows.
        /// </summary>
        private static BitmapFrame _defaultIcon = null;

        #region Member variable declarations

        /// <summary>
        /// Non-null only when blur-behind was enabled on load; Dispose checks it to decide whether
        /// there is anything to release and unsubscribe.
        /// </summary>
        private GlassHelper _blurBehind = null;

        private UIElement _titleBar = null;
        private UIElement _resizeHeightGrip = null;
        private UIElement _resizeWidthGrip = null;

        /// <summary>
        /// Fields 37-39 hold the state of the current grip drag, set by StartResize and read by
        /// every UpdateResize until the mouse is released.
        /// </summary>
        private Orientation _resizeDirection = Orientation.Horizontal;
        private Point _resizeStartPoint = new Point(0, 0);
        private Size _resizeStartSize = new Size(0, 0);

        #endregion

        #region Constructor

        /// <summary>
        /// Registers the three dependency properties before any instance exists, with defaults of
        /// blur on, title hidden and offscreen disallowed.
        /// </summary>
        static GlassWindow() {
            ShowBlurBehindProperty = DependencyProperty.Register("ShowBlurBehind", typeof(bool), typeof(GlassWindow),
                new UIPropertyMetadata(true));

            ShowTitleProperty = DependencyProperty.Register("ShowTitle", typeof(bool), typeof(GlassWindow),
                new UIPropertyMetadata(false));

            AllowOffscreenProperty = DependencyProperty.Register("AllowOffscreen", typeof(bool), typeof(GlassWindow),
                new UIPropertyMetadata(false));

            // By default we allow can Minimize, but not maximize our sceen
            ResizeModeProperty.OverrideMetadata (typeof(GlassWindow), new FrameworkPropertyMetadata (ResizeMode.CanMinimize));
        }

        /// <summary>
        /// Blur-behind waits for Loaded because it needs the window to exist on screen, and Closed
        /// triggers Dispose so the static event subscription does not outlive the window.
        /// </summary>
        public GlassWindow() {
            UIHelpers.SetDefaultWindowTitle (this);

            Loaded += new RoutedEventHandler(Window_Loaded);
            Closed += (sender, e) => { Dispose(); };
            SizeChanged += new SizeChangedEventHandler(Window_SizeChanged);
        }

        #endregion

        #region Properties

        public bool ShowBlurBehind {
            get { return (bool)GetValue(ShowBlurBehindProperty); }
            set { SetValue(ShowBlurBehindProperty, value); }
        }

        public bool ShowTitle {
            get { return (bool)GetValue(ShowTitleProperty); }
            set { SetValue(ShowTitleProperty, value); }
        }

        public bool AllowOffscreen {
            get { return (bool)GetValue(AllowOffscreenProperty); }
            set { SetValue(AllowOffscreenProperty, value); }
        }

        #endregion

        public static readonly DependencyProperty ShowBlurBehindProperty;
        public static readonly DependencyProperty ShowTitleProperty;
        public static readonly DependencyProperty AllowOffscreenProperty;



        /// <summary>
        /// If there is a border defined, resetting it's opacity ...
        /// </summary>
        /// <param name="opacity"></param>
        public void ResetBackgroundOpacity(double opacity) {
            // Any failure is logged and swallowed, so a template without the expected border or
            // brush leaves the window usable.
            try {
                Border _border = GetTemplateChild ("WindowBorder") as Border;
                if (_border != null) {
                    Brush _brush = _border.Background;
                    // The helper may change the brush through the ref parameter; the background is
                    // only reassigned when it reports success.
                    if (Utils.SetBrushOpacity (ref _brush, opacity)) {
                        _border.Background = _brush;
                    }
                }
            } catch (Exception ex) {
                _log.Error (ex);
            }
        }

        #region Assigning Resize and Move events

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            // Handlers are detached from the previous parts first, so a reapplied template neither
            // double-subscribes nor keeps listening to old elements.
            if (_titleBar != null) _titleBar.MouseLeftButtonDown -= new MouseButtonEventHandler(TitleBar_MouseLeftButtonDown);
            if (_resizeHeightGrip != null) _resizeHeightGrip.MouseLeftButtonDown -= new MouseButtonEventHandler(ResizeHeightGrip_MouseLeftButtonDown);
            if (_resizeWidthGrip != null) _resizeWidthGrip.MouseLeftButtonDown -= new MouseButtonEventHandler(ResizeWidthGrip_MouseLeftButtonDown);

            _titleBar = GetTemplateChild(PART_TitleBar) as UIElement;
            _resizeHeightGrip = GetTemplateChild(PART_ResizeHeightGrip) as UIElement;
            _resizeWidthGrip = GetTemplateChild(PART_ResizeWidthGrip) as UIElement;

            // Each part is optional; a missing part only disables its own move or resize
            // behaviour.
            if (_titleBar != null) _titleBar.MouseLeftButtonDown += new MouseButtonEventHandler(TitleBar_MouseLeftButtonDown);
            if (_resizeHeightGrip != null) _resizeHeightGrip.MouseLeftButtonDown += new MouseButtonEventHandler(ResizeHeightGrip_MouseLeftButtonDown);
            if (_resizeWidthGrip != null) _resizeWidthGrip.MouseLeftButtonDown += new MouseButtonEventHandler(ResizeWidthGrip_MouseLeftButtonDown);

            ResetBackgroundOpacity (App.MainWindowBackgroundOpacity);
        }

        #endregion

        #region Blur behind GlassWindow


        private void Window_Loaded(object sender, RoutedEventArgs e) {
            if (ShowBlurBehind == true) {
                // When the helper returns null, no Aero-change subscription is made and Dispose
                // has nothing to undo.
                _blurBehind = GlassHelper.EnableBlurBehindWindow(this);

                if (_blurBehind != null) {
                    GlassHelper.IsAeroGlassEnabledChanged += new Action<bool>(OnIsAeroGlassEnableChanged);
                }
            }
        }

        /// <summary>
        /// Only growth is handled; shrinking can never push the window further off the working
        /// area.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e) {
            bool isWidthIncreased = (e.NewSize.Width > e.PreviousSize.Width);
            bool isHeightIncreased = (e.NewSize.Height > e.PreviousSize.Height);

            if (isWidthIncreased == true || isHeightIncreased == true) {
                if (AllowOffscreen == false && WindowState != WindowState.Maximized) {
                    var pt = new Point(Left + e.NewSize.Width, Top + e.NewSize.Height);
                    var r = UIHelpers.GetScreenWorkingArea(this);

                    // The test point uses r.Top so only the horizontal edge is checked. Example:
                    // working area 0-1920, Left 1500, new width 600 gives right edge 2100,
                    // outside, so Left becomes max(0, 1920-600) = 1320. Math.Max keeps a window
                    // wider than the screen pinned to the left edge.
                    if (isWidthIncreased == true && r.Contains(new Point(pt.X, r.Top)) == false) {
                        Left = Math.Max(r.Left, (r.Right - e.NewSize.Width));
                    }

                    // Same rule vertically; the window moves up just enough to fit, but never
                    // above the working area's top.
                    if (isHeightIncreased == true && r.Contains(new Point(r.Left, pt.Y)) == false) {
                        Top = Math.Max(r.Top, (r.Bottom - e.NewSize.Height));
                    }
                }
            }
        }

        /// <summary>
        /// Settings are recomputed first so the new application opacity exists before this window's
        /// border reads it.
        /// </summary>
        private void OnIsAeroGlassEnableChanged(bool isEnabled) {
            UISettings.Instance.ResetAeroGlassIndex();
            App.SetBackgroundOpacity(UISettings.Instance.UseBackgroundTransparency, UISettings.Instance.BackgroundOpacity);
            ResetBackgroundOpacity (App.MainWindowBackgroundOpacity);
        } 
        #endregion

        #region Resizable and Moveable GlassWindow

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // ResizeMode values CanResize and CanResizeWithGrip compare at or above CanResize;
            // with the CanMinimize default a double-click falls through to a normal drag.
            if (e.ClickCount == 2 && ResizeMode >= ResizeMode.CanResize) {
                UIHelpers.SetWindowState(sender, (WindowState == WindowState.Maximized) ? WindowState.Normal : WindowState.Maximized);
                return;
            }
            
            // The state is set to Normal before DragMove so dragging a maximized window releases
            // it first; DragMove must run while the left button is still down, which this handler
            // guarantees.
            UIHelpers.SetWindowState(sender, WindowState.Normal);
            DragMove();
        }

        private void ResizeHeightGrip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            StartResize(sender, e, Orientation.Vertical);
        }

        private void ResizeWidthGrip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            StartResize(sender, e, Orientation.Horizontal);
        }

        private void ResizeGrip_MouseMove(object sender, MouseEventArgs e) {
            UpdateResize(e);
        }

        private void ResizeGrip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            EndResize(sender, e);
        }

        #endregion

        #region Helper methods


        #region // GlassWindow Resize Helpers //

        /// <summary>
        /// The start point is measured relative to the window, and RenderSize is recorded so later
        /// moves add an offset to a fixed base rather than accumulating.
        /// </summary>
        private void StartResize(object sender, MouseEventArgs e, Orientation orientation) {
            _resizeDirection = orientation;
            _resizeStartPoint = e.GetPosition(this);
            _resizeStartSize = RenderSize;

            var senderElement = (UIElement)sender;

            // register mouse event handlers
            senderElement.CaptureMouse();
            senderElement.MouseMove += new MouseEventHandler(ResizeGrip_MouseMove);
            senderElement.MouseLeftButtonUp += new MouseButtonEventHandler(ResizeGrip_MouseLeftButtonUp);
        }

        private void EndResize(object sender, MouseEventArgs e) {
            // remove mouse event handlers
            UpdateResize(e);

            var senderElement = (UIElement)sender;

            senderElement.ReleaseMouseCapture();
            // Removing both handlers here pairs with StartResize; without it each new drag would
            // add another set of handlers.
            senderElement.MouseMove -= new MouseEventHandler(ResizeGrip_MouseMove);
            senderElement.MouseLeftButtonUp -= new MouseButtonEventHandler(ResizeGrip_MouseLeftButtonUp);
        }

        private void UpdateResize(MouseEventArgs e) {
            var position = e.GetPosition(this);
            var delta = position - _resizeStartPoint;

            switch (_resizeDirection) {
                case Orientation.Vertical:
                    // Example: start height 400, start point y 390, current y 450 gives delta 60
                    // and Height 460. Values are rounded to whole units and clamped at zero when
                    // dragged past the top.
                    Height = Math.Max(0, Math.Round(_resizeStartSize.Height + delta.Y));
                    break;

                case Orientation.Horizontal:
                    Width = Math.Max(0, Math.Round(_resizeStartSize.Width + delta.X));
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Sets the Icon using SetIcon()
        /// </summary>
        protected void SetIcon() {
            // A rebrand icon path takes priority; if it is missing or empty, the shared default
            // icon is used.
            string _icon = UIConfig.Instance.HasRebrand ? UIConfig.Instance.ReBrand.WindowIcon : null;

            if (!string.IsNullOrEmpty (_icon)) {
                Icon = ImageUtils.CreateIcon(_icon);

                // A failed rebrand icon is logged and the window keeps no icon rather than
                // switching to the default.
                if (Icon == null) {
                    _log.Error ("Failed to create icon: '{0}'", _icon);
                }
            } else {
                Icon = GetDefaultIcon();
            }
        }

        /// <summary>
        /// Gets the iMobility icon for when rebrand is not available
        /// </summary>
        protected ImageSource GetDefaultIcon() {
            if (_defaultIcon == null) {
                _defaultIcon = BitmapFrame.Create(new Uri("pack://application:,,,/iMobilityResources;Component/Images/sydeTix.ico"));
                Logic.Assert((_defaultIcon != null), "Default icon is null");
                // Freezing makes the cached bitmap immutable so it can be shared by every window
                // instance.
                _defaultIcon.Freeze();
            }

            return _defaultIcon;
        }
        #endregion



        #region IDisposable
        public bool IsDisposed {
            get; private set;
        }

        public virtual void Dispose() {
            // The flag makes repeated calls, such as an explicit call followed by the Closed
            // handler, do nothing.
            if (IsDisposed == false) {
                IsDisposed = true;

                //  Disposing resources
                if (_blurBehind != null) {
                    _blurBehind.Dispose();
                    // The event is static, so leaving this subscription would keep the closed
                    // window reachable and still reacting to Aero changes.
                    GlassHelper.IsAeroGlassEnabledChanged -= new Action<bool>(OnIsAeroGlassEnableChanged);
                }
            }
        }
        #endregion
    }
}
