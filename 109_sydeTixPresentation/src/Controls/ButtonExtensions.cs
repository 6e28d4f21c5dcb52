/*
 * Attached properties that change how WPF buttons react to the mouse: one swallows double-clicks,
 * one carries a checked flag, and one extends ClickMode with four slide gestures. Slide modes keep
 * the button on ordinary Release mode and hook its preview mouse events. A press stores its
 * position in the read-only ClickPoint property. A move past three units in the chosen direction
 * clears that point and raises Click and the button's command. The following release is then
 * swallowed so the same press does not click twice.
 */
namespace sydeTix.Presentation.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using sydeTix.Presentation.Utils;

    /// <summary>
    /// Implements attached properties for <see cref="Button"/> and <see cref="RepeatButton"/>.
    /// </summary>
    public static class ButtonExtensions
    {
        #region | MouseDoubleClick

        /// <summary>
        /// Identifies the IgnoreDoubleClick attached dependency poperty.
        /// </summary>
        public static readonly DependencyProperty IgnoreDoubleClickProperty =
            DependencyProperty.RegisterAttached("IgnoreDoubleClick", typeof(bool), typeof(ButtonExtensions),
                                                new UIPropertyMetadata(false, OnIgnoreDoubleClickChanged));

        /// <summary>
        /// Gets The IgnoreDoubleClick attached property
        /// </summary>
        public static bool GetIgnoreDoubleClick(DependencyObject obj)
        {
            return (bool) obj.GetValue(IgnoreDoubleClickProperty);
        }

        /// <summary>
        /// Sets The IgnoreDoubleClick attached property
        /// </summary>
        public static void SetIgnoreDoubleClick(DependencyObject obj, bool value)
        {
            obj.SetValue(IgnoreDoubleClickProperty, value);
        }

        /// <summary>
        /// The callback runs only when the value actually changes, so setting true attaches the
        /// handler once and setting false detaches it; on an element that is not a ButtonBase the
        /// value is stored but has no effect.
        /// </summary>
        private static void OnIgnoreDoubleClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var elem = d as ButtonBase;
            var value = (bool) e.NewValue;
            if (elem != null)
            {
                if (value)
                {
                    elem.MouseDoubleClick += Button_IgnoreMouseDoubleClick;
                }
                else
                {
                    elem.MouseDoubleClick -= Button_IgnoreMouseDoubleClick;
                }
            }
        }

        /// <summary>
        /// Marking the double-click handled means handlers later on the route that skip handled
        /// events never see it.
        /// </summary>
        private static void Button_IgnoreMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

        #region | IsChecked

        /// <summary>
        /// Identifies the IsChecked attached dependency poperty.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.RegisterAttached("IsChecked", typeof(bool), typeof(ButtonExtensions),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Gets The IsChecked attached property
        /// </summary>
        public static bool GetIsChecked(DependencyObject obj)
        {
            return (bool) obj.GetValue(IsCheckedProperty);
        }

        /// <summary>
        /// Sets The IsChecked attached property
        /// </summary>
        public static void SetIsChecked(DependencyObject obj, bool value)
        {
            obj.SetValue(IsCheckedProperty, value);
        }

        #endregion

        #region | ClickMode

        /// <summary>
        /// Identifies the ClickMode attached dependency poperty.
        /// </summary>
        public static readonly DependencyProperty ClickModeProperty =
            DependencyProperty.RegisterAttached("ClickMode", typeof(ClickModeEx), typeof(ButtonExtensions),
                                                new UIPropertyMetadata(ClickModeEx.Release, OnClickModeChanged));

        /// <summary>
        /// Gets The ClickMode attached property
        /// </summary>
        public static ClickModeEx GetClickMode(DependencyObject obj)
        {
            return (ClickModeEx) obj.GetValue(ClickModeProperty);
        }

        /// <summary>
        /// Sets The ClickMode attached property
        /// </summary>
        public static void SetClickMode(DependencyObject obj, ClickModeEx value)
        {
            obj.SetValue(ClickModeProperty, value);
        }

        /// <summary>
        /// Each change first detaches all three preview handlers, so switching between slide modes,
        /// or back to a standard mode, leaves no duplicate or stale subscriptions; removing a
        /// handler that was never added does nothing.
        /// </summary>
        private static void OnClickModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var elem = d as ButtonBase;
            var value = (ClickModeEx) e.NewValue;
            if (elem != null)
            {
                elem.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
                elem.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
                elem.PreviewMouseMove -= OnPreviewMouseMove;

                // Release, Press and Hover are turned into the built-in ClickMode by a numeric
                // cast; every other value is a slide mode, which keeps the button on Release and
                // adds the gesture handlers.
                switch (value)
                {
                    case ClickModeEx.Release:
                    case ClickModeEx.Press:
                    case ClickModeEx.Hover:
                        elem.ClickMode = (ClickMode) value;
                        break;
                    default:
                        elem.ClickMode = ClickMode.Release;
                        elem.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                        elem.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
                        elem.PreviewMouseMove += OnPreviewMouseMove;
                        break;
                }
            }
        }

        #endregion

        #region | ClickPoint

        /// <summary>
        /// Only this class holds the key, so outside code can read ClickPoint but not set it; null
        /// means no press is waiting for a slide.
        /// </summary>
        private static readonly DependencyPropertyKey ClickPointPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("ClickPoint", typeof(Point?), typeof(ButtonExtensions),
                                                        new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the ClickPoint attached dependency poperty.
        /// </summary>
        public static readonly DependencyProperty ClickPointProperty = ClickPointPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets The ClickPoint attached property
        /// </summary>
        public static Point? GetClickPoint(DependencyObject obj)
        {
            return (Point?) obj.GetValue(ClickPointProperty);
        }

        private static void SetClickPoint(DependencyObject obj, Point? value)
        {
            obj.SetValue(ClickPointPropertyKey, value);
        }

        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var source = (ButtonBase) sender;

            // The position is relative to the button itself, and each new press overwrites the
            // previous point.
            SetClickPoint(source, e.GetPosition(source));
        }

        private static void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var source = (ButtonBase) sender;

            // While pressed, a null point means a slide already fired during this press, so the
            // release is marked handled to keep the button's own Release handling from seeing it,
            // and any mouse capture is released here; if no slide fired, the point is still set
            // and the release passes through untouched.
            if (source.IsPressed)
            {
                var point = GetClickPoint(source);

                if (!point.HasValue)
                {
                    e.Handled = true;

                    if (source.IsMouseCaptured)
                    {
                        source.ReleaseMouseCapture();
                    }
                }
            }
        }

        private static void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            var source = (ButtonBase) sender;

            // Moves count only while pressed with a stored point, so hovering without a press, or
            // moving after a slide already fired, does nothing.
            if (source.IsPressed)
            {
                var clickPoint = GetClickPoint(source);

                if (clickPoint.HasValue)
                {
                    var clickMode = GetClickMode(source);
                    var oldPoint = GetClickPoint(source).Value;
                    var newPoint = e.GetPosition(source);

                    var executesClick = false;

                    // Each slide mode needs more than three units of travel along its axis:
                    // pressing at X = 50 in SlideLeft fires once the pointer reaches 46.5, but not
                    // at 47; movement on the other axis is ignored.
                    switch (clickMode)
                    {
                        case ClickModeEx.SlideLeft:
                            executesClick = newPoint.X < oldPoint.X - 3d;
                            break;
                        case ClickModeEx.SlideRight:
                            executesClick = newPoint.X > oldPoint.X + 3d;
                            break;
                        case ClickModeEx.SlideDown:
                            executesClick = newPoint.Y > oldPoint.Y + 3d;
                            break;
                        case ClickModeEx.SlideUp:
                            executesClick = newPoint.Y < oldPoint.Y - 3d;
                            break;
                    }

                    if (executesClick)
                    {
                        // Clearing the point first makes the gesture fire at most once per press
                        // and tells the button-up handler to swallow the coming release.
                        source.ClearValue(ClickPointPropertyKey);
                        // Click is raised here because the button is still pressed and has not
                        // reached its own Release click; the command is run separately through
                        // CommandHelpers.
                        source.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent, source));
                        CommandHelpers.ExecuteCommandSource(source);
                    }
                }
            }
        }

        #endregion
    }
}
