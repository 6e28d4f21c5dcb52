namespace sydeTix.Presentation.Media.Animation
{
    // System
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    // sydeTix
    using sydeTix.Presentation.Utils;

    /// <summary>
    /// Animations used for controls when there is a change in layout. 
    /// </summary>
    public static class LayoutAnimation
    {
        #region Key spline ease function for animation

        /// <summary>
        /// The control points (0,0) and (1,1) make the spline linear, so the motion runs at
        /// constant speed.
        /// </summary>
        private static readonly KeySpline _keySpline = new System.Windows.Media.Animation.KeySpline(0, 0, 1, 1);

        /// <summary>
        /// Freezes the shared key spline once all properties are registered.
        /// </summary>
        static LayoutAnimation()
        {
            // Freezing lets every keyframe share this one spline across animations.
            _keySpline.Freeze();
        }

        #endregion // Key Spline

        #region ScrollToFirst attached property

        /// <summary>
        /// Defines the ScrollToFirst property.
        /// </summary>
        public static readonly DependencyProperty ScrollToFirstProperty =
            DependencyProperty.RegisterAttached("ScrollToFirst", typeof(bool), typeof(LayoutAnimation),
                new UIPropertyMetadata(false, OnScrollToFirstChanged));

        /// <summary>
        /// Gets whether the list box automatically scrolls to the first item when the item source changes.
        /// </summary>
        public static bool GetScrollToFirst(DependencyObject obj)
        {
            return (bool)obj.GetValue(ScrollToFirstProperty);
        }

        /// <summary>
        /// Sets whether the list box automatically scrolls to the first item when the item source changes.
        /// </summary>
        public static void SetScrollToFirst(DependencyObject obj, bool value)
        {
            obj.SetValue(ScrollToFirstProperty, value);
        }

        /// <summary>
        /// Called when the ScrollToFirst property changes.
        /// </summary>
        private static void OnScrollToFirstChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Scrolls when the property changes and, while it is true, whenever the item source is
            // replaced; only ListBox targets are handled.
            ListBox listBox = d as ListBox;
            if (listBox != null)
            {
                if (e.Property == ScrollToFirstProperty)
                {
                    System.ComponentModel.DependencyPropertyDescriptor itemsSource =
                        System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(ListBox));
                    itemsSource.RemoveValueChanged(listBox, OnItemsSourceReplaced);
                    if ((bool)e.NewValue)
                    {
                        itemsSource.AddValueChanged(listBox, OnItemsSourceReplaced);
                    }
                }

                object firstItem = null;
                if (listBox.ItemsSource != null)
                {
                    // The first item is read by enumerating, since ItemsSource is only an
                    // IEnumerable.
                    foreach (object item in listBox.ItemsSource)
                    {
                        firstItem = item;
                        break;
                    }
                }
                else if (listBox.Items.Count > 0)
                {
                    firstItem = listBox.Items[0];
                }

                // A null first item cannot be scrolled to, so a list whose first item is null does
                // not scroll.
                if (firstItem != null)
                {
                    listBox.ScrollIntoView(firstItem);
                }
            }
        }

        /// <summary>
        /// Scrolls a list box whose ScrollToFirst is true to the first item of its new item source.
        /// </summary>
        private static void OnItemsSourceReplaced(object sender, EventArgs e)
        {
            OnScrollToFirstChanged((DependencyObject)sender, new DependencyPropertyChangedEventArgs());
        }

        #endregion // ScrollToFirst

        #region IsHeightExpanded attached property

        /// <summary>
        /// Defines the IsHeightExpanded property.
        /// </summary>
        public static readonly DependencyProperty IsHeightExpandedProperty =
            DependencyProperty.RegisterAttached("IsHeightExpanded", typeof(bool?), typeof(LayoutAnimation),
                new UIPropertyMetadata(null, OnExpandedHeightChanged));

        /// <summary>
        /// Gets whether the height of an element is in its expanded state.
        /// </summary>
        public static bool? GetIsHeightExpanded(FrameworkElement element)
        {
            return (bool?)element.GetValue(IsHeightExpandedProperty);
        }

        /// <summary>
        /// Sets whether the height of an element is in its expanded state.
        /// </summary>
        public static void SetIsHeightExpanded(FrameworkElement element, bool? value)
        {
            element.SetValue(IsHeightExpandedProperty, value);
        }

        #endregion // IsHeightExpanded

        #region ExpandedHeight attached property

        /// <summary>
        /// Defines the ExpandedHeight property.
        /// </summary>
        public static readonly DependencyProperty ExpandedHeightProperty =
            DependencyProperty.RegisterAttached("ExpandedHeight", typeof(double), typeof(LayoutAnimation),
                new UIPropertyMetadata(0.0, OnExpandedHeightChanged));

        /// <summary>
        /// Gets the height of the element when it is in the expanded state (when IsHeightExpanded=true).
        /// </summary>
        public static double GetExpandedHeight(FrameworkElement element)
        {
            return (double)element.GetValue(ExpandedHeightProperty);
        }

        /// <summary>
        /// Sets the height of the element when it is in the expanded state (when IsHeightExpanded=true).
        /// </summary>
        public static void SetExpandedHeight(FrameworkElement element, double value)
        {
            element.SetValue(ExpandedHeightProperty, value);
        }

        #endregion // ExpandedHeight

        #region CollapsedHeight attached property

        /// <summary>
        /// Defines the CollapsedHeight property.
        /// </summary>
        public static readonly DependencyProperty CollapsedHeightProperty =
            DependencyProperty.RegisterAttached("CollapsedHeight", typeof(double), typeof(LayoutAnimation),
                new UIPropertyMetadata(0.0, OnExpandedHeightChanged));

        /// <summary>
        /// Gets the height of the element when it is in the collapsed state (when IsHeightExpanded=false).
        /// </summary>
        public static double GetCollapsedHeight(FrameworkElement element)
        {
            return (double)element.GetValue(CollapsedHeightProperty);
        }

        /// <summary>
        /// Sets the height of the element when it is in the collapsed state (when IsHeightExpanded=false).
        /// </summary>
        public static void SetCollapsedHeight(FrameworkElement element, double value)
        {
            element.SetValue(CollapsedHeightProperty, value);
        }

        #endregion // CollapsedHeight

        #region ExpandHeightDuration attached property

        /// <summary>
        /// Defines the ExpandHeightDuration property.
        /// </summary>
        public static readonly DependencyProperty ExpandHeightDurationProperty =
            DependencyProperty.RegisterAttached("ExpandHeightDuration", typeof(TimeSpan), typeof(LayoutAnimation),
                new UIPropertyMetadata(TimeSpan.FromSeconds(0.5), OnExpandedHeightChanged));

        /// <summary>
        /// Gets the duration of the animation.
        /// </summary>
        public static TimeSpan GetExpandHeightDuration(FrameworkElement element)
        {
            return (TimeSpan)element.GetValue(ExpandHeightDurationProperty);
        }

        /// <summary>
        /// Sets the duration of the animation.
        /// </summary>
        public static void SetExpandHeightDuration(FrameworkElement element, TimeSpan value)
        {
            element.SetValue(ExpandHeightDurationProperty, value);
        }

        #endregion // ExpandHeightDuration

        #region ExpandHeightSpeed attached property

        /// <summary>
        /// Defines the ExpandHeightSpeed property.
        /// </summary>
        public static readonly DependencyProperty ExpandHeightSpeedProperty =
            DependencyProperty.RegisterAttached("ExpandHeightSpeed", typeof(double), typeof(LayoutAnimation),
                new UIPropertyMetadata(0.0, OnExpandedHeightChanged));

        /// <summary>
        /// Gets the speed for the expanded/collapsed animation in pixels/seconds.
        /// </summary>
        public static double GetExpandHeightSpeed(FrameworkElement element)
        {
            return (double)element.GetValue(ExpandHeightSpeedProperty);
        }

        /// <summary>
        /// Sets the speed for the expanded/collapsed animation in pixels/seconds.
        /// </summary>
        public static void SetExpandHeightSpeed(FrameworkElement element, double value)
        {
            element.SetValue(ExpandHeightSpeedProperty, value);
        }

        #endregion // ExpandHeightSpeed

        #region HeightStoryboard attached property

        private static readonly DependencyPropertyKey HeightStoryboardPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("HeightStoryboard", typeof(Storyboard), typeof(LayoutAnimation),
                new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Defines the HeightStoryboard property.
        /// </summary>
        public static readonly DependencyProperty HeightStoryboardProperty =
            HeightStoryboardPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the expanded height Storyboard.
        /// </summary>
        public static Storyboard GetHeightStoryboard(FrameworkElement element)
        {
            return (Storyboard)element.GetValue(HeightStoryboardProperty);
        }

        /// <summary>
        /// Sets the expanded height Storyboard.
        /// </summary>
        private static void SetHeightStoryboard(FrameworkElement element, Storyboard value)
        {
            element.SetValue(HeightStoryboardPropertyKey, value);
        }

        #endregion // HeightStoryboard

        #region HeightAnimationTimer attached property

        private static readonly DependencyPropertyKey HeightAnimationTimerPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("HeightAnimationTimer", typeof(DispatcherTimer), typeof(LayoutAnimation),
                new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Defines the HeightAnimationTimer property.
        /// </summary>
        public static readonly DependencyProperty HeightAnimationTimerProperty =
            HeightAnimationTimerPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the height animation timer.
        /// </summary>
        public static DispatcherTimer GetHeightAnimationTimer(FrameworkElement element)
        {
            return (DispatcherTimer)element.GetValue(HeightAnimationTimerProperty);
        }

        /// <summary>
        /// Sets the height animation timer.
        /// </summary>
        private static void SetHeightAnimationTimer(FrameworkElement element, DispatcherTimer value)
        {
            element.SetValue(HeightAnimationTimerPropertyKey, value);
        }

        #endregion // HeightAnimationTimer

        #region IsWidthExpanded attached property

        /// <summary>
        /// Defines the IsWidthExpanded property.
        /// </summary>
        public static readonly DependencyProperty IsWidthExpandedProperty =
            DependencyProperty.RegisterAttached("IsWidthExpanded", typeof(bool?), typeof(LayoutAnimation),
                new UIPropertyMetadata(null, OnExpandedWidthChanged));

        /// <summary>
        /// Gets whether the width of an element is in its expanded state.
        /// </summary>
        public static bool? GetIsWidthExpanded(FrameworkElement element)
        {
            return (bool?)element.GetValue(IsWidthExpandedProperty);
        }

        /// <summary>
        /// Sets whether the width of an element is in its expanded state.
        /// </summary>
        public static void SetIsWidthExpanded(FrameworkElement element, bool? value)
        {
            element.SetValue(IsWidthExpandedProperty, value);
        }

        #endregion // IsWidthExpanded

        #region ExpandedWidth attached property

        /// <summary>
        /// Defines the ExpandedWidth property.
        /// </summary>
        public static readonly DependencyProperty ExpandedWidthProperty =
            DependencyProperty.RegisterAttached("ExpandedWidth", typeof(double), typeof(LayoutAnimation),
                new UIPropertyMetadata(0.0, OnExpandedWidthChanged));

        /// <summary>
        /// Gets the width of the element when it is in the expanded state (when IsWidthExpanded=true).
        /// </summary>
        public static double GetExpandedWidth(FrameworkElement element)
        {
            return (double)element.GetValue(ExpandedWidthProperty);
        }

        /// <summary>
        /// Sets the width of the element when it is in the expanded state (when IsWidthExpanded=true).
        /// </summary>
        public static void SetExpandedWidth(FrameworkElement element, double value)
        {
            element.SetValue(ExpandedWidthProperty, value);
        }

        #endregion // ExpandedWidth

        #region CollapsedWidth attached property

        /// <summary>
        /// Defines the CollapsedWidth property.
        /// </summary>
        public static readonly DependencyProperty CollapsedWidthProperty =
            DependencyProperty.RegisterAttached("CollapsedWidth", typeof(double), typeof(LayoutAnimation),
                new UIPropertyMetadata(0.0, OnExpandedWidthChanged));

        /// <summary>
        /// Gets the width of the element when it is in the collapsed state (when IsWidthExpanded=false).
        /// </summary>
        public static double GetCollapsedWidth(FrameworkElement element)
        {
            return (double)element.GetValue(CollapsedWidthProperty);
        }

        /// <summary>
        /// Sets the width of the element when it is in the collapsed state (when IsWidthExpanded=false).
        /// </summary>
        public static void SetCollapsedWidth(FrameworkElement element, double value)
        {
            element.SetValue(CollapsedWidthProperty, value);
        }

        #endregion // CollapsedWidth

        #region ExpandWidthDuration attached property

        /// <summary>
        /// Defines the ExpandWidthDuration property.
        /// </summary>
        public static readonly DependencyProperty ExpandWidthDurationProperty =
            DependencyProperty.RegisterAttached("ExpandWidthDuration", typeof(TimeSpan), typeof(LayoutAnimation),
                new UIPropertyMetadata(TimeSpan.FromSeconds(0.5), OnExpandedWidthChanged));

        /// <summary>
        /// Gets the duration of the animation.
        /// </summary>
        public static TimeSpan GetExpandWidthDuration(FrameworkElement element)
        {
            return (TimeSpan)element.GetValue(ExpandWidthDurationProperty);
        }

        /// <summary>
        /// Sets the duration of the animation.
        /// </summary>
        public static void SetExpandWidthDuration(FrameworkElement element, TimeSpan value)
        {
            element.SetValue(ExpandWidthDurationProperty, value);
        }

        #endregion // ExpandWidthDuration

        #region ExpandWidthSpeed attached property

        /// <summary>
        /// Defines the ExpandWidthSpeed property.
        /// </summary>
        public static readonly DependencyProperty ExpandWidthSpeedProperty =
            DependencyProperty.RegisterAttached("ExpandWidthSpeed", typeof(double), typeof(LayoutAnimation),
                new UIPropertyMetadata(0.0, OnExpandedWidthChanged));

        /// <summary>
        /// Gets the speed for the expanded/collapsed animation in pixels/seconds.
        /// </summary>
        public static double GetExpandWidthSpeed(FrameworkElement element)
        {
            return (double)element.GetValue(ExpandWidthSpeedProperty);
        }

        /// <summary>
        /// Sets the speed for the expanded/collapsed animation in pixels/seconds.
        /// </summary>
        public static void SetExpandWidthSpeed(FrameworkElement element, double value)
        {
            element.SetValue(ExpandWidthSpeedProperty, value);
        }

        #endregion // ExpandWidthSpeed

        #region WidthStoryboard attached property

        private static readonly DependencyPropertyKey WidthStoryboardPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("WidthStoryboard", typeof(Storyboard), typeof(LayoutAnimation),
                new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Defines the WidthStoryboard property.
        /// </summary>
        public static readonly DependencyProperty WidthStoryboardProperty =
            WidthStoryboardPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the expanded width Storyboard.
        /// </summary>
        public static Storyboard GetWidthStoryboard(FrameworkElement element)
        {
            return (Storyboard)element.GetValue(WidthStoryboardProperty);
        }

        /// <summary>
        /// Sets the expanded width Storyboard.
        /// </summary>
        private static void SetWidthStoryboard(FrameworkElement element, Storyboard value)
        {
            element.SetValue(WidthStoryboardPropertyKey, value);
        }

        #endregion // WidthStoryboard

        #region WidthAnimationTimer attached property

        private static readonly DependencyPropertyKey WidthAnimationTimerPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("WidthAnimationTimer", typeof(DispatcherTimer), typeof(LayoutAnimation),
                new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Defines the WidthAnimationTimer property.
        /// </summary>
        public static readonly DependencyProperty WidthAnimationTimerProperty =
            WidthAnimationTimerPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets the width animation timer.
        /// </summary>
        public static DispatcherTimer GetWidthAnimationTimer(FrameworkElement element)
        {
            return (DispatcherTimer)element.GetValue(WidthAnimationTimerProperty);
        }

        /// <summary>
        /// Sets the width animation timer.
        /// </summary>
        private static void SetWidthAnimationTimer(FrameworkElement element, DispatcherTimer value)
        {
            element.SetValue(WidthAnimationTimerPropertyKey, value);
        }

        #endregion // WidthAnimationTimer

        #region Height Expanded/Collapsed Animation

        /// <summary>
        /// Called when the height expanded-related attached properties change.
        /// </summary>
        private static void OnExpandedHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws when the property is attached to anything other than a
            // FrameworkElement.
            FrameworkElement element = (FrameworkElement)d;

            // One timer per element coalesces changes. Setting IsHeightExpanded, sizes and
            // duration together triggers a single animation on the next DataBind pass, using all
            // the final values.
            DispatcherTimer timer = GetHeightAnimationTimer(element);
            if (timer == null)
            {
                // A zero interval runs the tick as soon as the dispatcher reaches DataBind
                // priority. The Tag lets the shared static handler find its element.
                timer = new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.DataBind, OnAnimateHeight_Tick, element.Dispatcher);
                timer.Tag = element;
                SetHeightAnimationTimer(element, timer);
            }

            timer.Start();
        }

        /// <summary>
        /// Called whenever the height animation timer ticks.
        /// </summary>
        private static void OnAnimateHeight_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer = (DispatcherTimer)sender;
            FrameworkElement element = (FrameworkElement)timer.Tag;
            // Stopped at once, so the tick runs only once per batch of changes.
            timer.Stop();

            AnimateExpanded(element,
                IsHeightExpandedProperty, ExpandedHeightProperty, CollapsedHeightProperty, ExpandHeightDurationProperty, ExpandHeightSpeedProperty,
                FrameworkElement.ActualHeightProperty, FrameworkElement.HeightProperty, HeightStoryboardPropertyKey);
        }

        #endregion

        #region Width Expanded/Collapsed Animation

        /// <summary>
        /// Called when the width expanded-related attached properties change.
        /// </summary>
        private static void OnExpandedWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws when the property is attached to anything other than a
            // FrameworkElement.
            FrameworkElement element = (FrameworkElement)d;

            // One timer per element coalesces changes, so several width settings changed together
            // start a single animation.
            DispatcherTimer timer = GetWidthAnimationTimer(element);
            if (timer == null)
            {
                timer = new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.DataBind, OnAnimateWidth_Tick, element.Dispatcher);
                timer.Tag = element;
                SetWidthAnimationTimer(element, timer);
            }

            timer.Start();
        }

        /// <summary>
        /// Called whenever the width animation timer ticks.
        /// </summary>
        private static void OnAnimateWidth_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer = (DispatcherTimer)sender;
            FrameworkElement element = (FrameworkElement)timer.Tag;
            // Stopped at once, so the tick runs only once per batch of changes.
            timer.Stop();

            AnimateExpanded(element,
                IsWidthExpandedProperty, ExpandedWidthProperty, CollapsedWidthProperty, ExpandWidthDurationProperty, ExpandWidthSpeedProperty,
                FrameworkElement.ActualWidthProperty, FrameworkElement.WidthProperty, WidthStoryboardPropertyKey);
        }

        #endregion

        /// <summary>
        /// Animates width or height properties to their expanded or collapsed state.
        /// </summary>
        private static void AnimateExpanded(
            FrameworkElement element,
            DependencyProperty isExpandedProp, DependencyProperty expandedValueProp, DependencyProperty collapsedValueProp,
            DependencyProperty expandDurationProp, DependencyProperty expandSpeedProp,
            DependencyProperty actualValueProp, DependencyProperty targetValueProp,
            DependencyPropertyKey storyboardPropKey)
        {
            // Get all the current values
            bool? isExpanded = (bool?)element.GetValue(isExpandedProp);
            // These values are read when the timer ticks, not when a property changed, so they
            // always reflect the latest settings.
            double expandedValue = (double)element.GetValue(expandedValueProp);
            double collapsedValue = (double)element.GetValue(collapsedValueProp);
            // The animation starts from the size currently laid out, which includes a size left
            // mid-way by a stopped animation.
            double actualValue = (double)element.GetValue(actualValueProp);

            // See if there was a storyboard being used already
            Storyboard storyboard = (Storyboard)element.GetValue(storyboardPropKey.DependencyProperty);
            if (storyboard != null)
            {
                // Stop the animation and clear the storyboard
                storyboard.Pause();
                // Any running animation is stopped first, so a new state reverses smoothly from
                // where the element is.
                storyboard.Stop();
                storyboard.Children.Clear();
                // With IsExpanded null the element is left at whatever size the stopped storyboard
                // leaves and no new animation starts.
                element.ClearValue(storyboardPropKey);
            }

            // Start the animation if the expanded state isn't null
            if (isExpanded != null)
            {
                double targetValue = isExpanded.Value ? expandedValue : collapsedValue;
                // No animation is created when the element is already at the target size, within
                // DoubleUtil's tolerance.
                if (!DoubleUtil.AreClose(targetValue, actualValue))
                {
                    // Determine the duration of the animation in seconds
                    double differential = Math.Abs(actualValue - targetValue);
                    double speed = (double)element.GetValue(expandSpeedProp);
                    // Speed takes priority over duration when positive. For example, 200 px at a
                    // speed of 400 px/s gives 0.5 s.
                    double duration = (speed > 0) ? (differential / speed) : ((TimeSpan)element.GetValue(expandDurationProp)).TotalSeconds;
                    // Scales the time by the share of the full range still to travel; the range is
                    // taken as at least 40 px. With expanded 300 and collapsed 100, starting at
                    // 250 and heading to 300: 50 / 200 = 0.25, so a 0.5 s duration plays in 0.125
                    // s. With speed set, duration and factor multiply, so partial moves are
                    // shortened twice.
                    double factor = differential / Math.Max(Math.Abs(expandedValue - collapsedValue), 40);

                    // Create the keyframes for the animation
                    KeyTime keyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(duration * factor));
                    SplineDoubleKeyFrame keyFrame = new SplineDoubleKeyFrame(targetValue, keyTime, _keySpline);
                    DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
                    animation.KeyFrames.Add(keyFrame);
                    // The target property is set on the animation before it is frozen, because a
                    // frozen animation cannot be changed.
                    animation.SetValue(Storyboard.TargetPropertyProperty, new PropertyPath(targetValueProp));
                    animation.Freeze();

                    // Create storyboard an start the animation
                    storyboard = new Storyboard();
                    storyboard.Children.Add(animation);
                    // The storyboard reference is dropped on completion; the animated value itself
                    // stays held at the target after that.
                    storyboard.Completed += (sender, e) => { element.ClearValue(storyboardPropKey); };
                    element.SetValue(storyboardPropKey, storyboard);
                    // Begin with the element as the target; the stored reference lets the next
                    // change stop this run.
                    storyboard.Begin(element);
                }
            }
        }
    }
}
