/*
 * Scrolls content that is wider than its display area by animating the Viewport of a TileBrush
 * taken from the control template. OnApplyTemplate finds the three parts and subscribes to size
 * changes of both the content and the control. Those events, along with changes to IsOn or Rate,
 * rebuild the single storyboard through UpdateAnimation. Each cycle pauses, slides left until the
 * content's right end shows, pauses, slides up out of view, jumps below and slides back up to the
 * start, forever.
 */
namespace sydeTix.Presentation.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Implements a content control that applies a ticker effect to its content.
    /// </summary>
    [TemplatePart(Name = "PART_TickerBrush", Type = typeof(TileBrush))]
    [TemplatePart(Name = "PART_Content", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_Ticker", Type = typeof(FrameworkElement))]
    public class ContentTicker : ContentControl
    {
        /// <summary>
        /// One storyboard is reused for the control's lifetime; it is stopped and emptied before
        /// every rebuild so only one animation runs.
        /// </summary>
        private readonly Storyboard _tickerStoryboard = new Storyboard();

        private FrameworkElement _content;
        private FrameworkElement _ticker;
        private TileBrush _tickerBrush;

        /// <summary>
        /// Identifies the IsOn dependency property.
        /// </summary>
        public static readonly DependencyProperty IsOnProperty = DependencyProperty.Register("IsOn", typeof(bool), typeof(ContentTicker),
                                                                                                     new PropertyMetadata(false, OnAnimationPropertyChanged));

        /// <summary>
        /// Identifies the Rate dependency property.
        /// </summary>
        public static readonly DependencyProperty RateProperty = DependencyProperty.Register("Rate", typeof(double), typeof(ContentTicker),
                                                                                                      new PropertyMetadata(60d, OnAnimationPropertyChanged));

        static ContentTicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentTicker), new FrameworkPropertyMetadata(typeof(ContentTicker)));
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the ticker is on.
        /// </summary>
        public bool IsOn
        {
            get { return (bool) GetValue(IsOnProperty); }
            set { SetValue(IsOnProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ticker speed rate in pixels per second.
        /// </summary>
        public double Rate
        {
            get { return (double) GetValue(RateProperty); }
            set { SetValue(RateProperty, value); }
        }

        /// <summary>
        /// IsOn and Rate share this callback, so changing either restarts the animation from its
        /// first keyframe.
        /// </summary>
        private static void OnAnimationPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var tickerPresenter = (ContentTicker) sender;
            tickerPresenter.UpdateAnimation();
        }

        /// <summary>
        /// Finalizes initialization of the template
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Unhooks content from a previous template so it stops calling back into this control.
            if (_content != null)
            {
                _content.SizeChanged -= Content_SizeChanged;
            }

            _content = GetTemplateChild("PART_Content") as FrameworkElement;
            _ticker = GetTemplateChild("PART_Ticker") as FrameworkElement;
            _tickerBrush = GetTemplateChild("PART_TickerBrush") as TileBrush;

            if (_content != null)
            {
                _content.SizeChanged += Content_SizeChanged;
            }

            // Removing before adding keeps a single subscription when the template is applied more
            // than once.
            SizeChanged -= Content_SizeChanged;
            SizeChanged += Content_SizeChanged;

            // The old animation targeted the previous brush; it stays stopped until the next size
            // or property change calls UpdateAnimation.
            _tickerStoryboard.Stop();
            _tickerStoryboard.Children.Clear();
        }

        private void Content_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateAnimation();
        }

        private void UpdateAnimation()
        {
            _tickerStoryboard.Stop();
            _tickerStoryboard.Children.Clear();

            if (_content == null || _ticker == null || _tickerBrush == null || !IsOn)
                return;

            var actualContentWidth = _content.ActualWidth;
            var actualTickerWidth = _ticker.ActualWidth;

            // Content that fits, or a ticker not yet laid out with zero width, gets no animation
            // and stays still.
            if (actualContentWidth > actualTickerWidth && actualTickerWidth > 0)
            {
                // With content 300 wide, a ticker 100 wide and 20 high, and Rate 60, the slide
                // takes 200 / 60 ≈ 3.33 s and each vertical move 20 / 60 ≈ 0.33 s, so a cycle
                // lasts about 8 s.
                var duration = TimeSpan.FromSeconds((actualContentWidth - actualTickerWidth)/Rate);
                var pauseDuration = TimeSpan.FromSeconds(2);
                var resetDuration = TimeSpan.FromSeconds(_ticker.ActualHeight/Rate);

                var animation = new RectAnimationUsingKeyFrames
                                {RepeatBehavior = RepeatBehavior.Forever};

                // The rectangle is in fractions of the ticker width: with the same numbers
                // startRect is (0, 0, 3, 1) and endRect is shifted by -2 to (-2, 0, 3, 1),
                // bringing the content's right end to the ticker's right edge.
                var startRect = new Rect(0, 0, actualContentWidth/actualTickerWidth, 1);
                var endRect = Rect.Offset(startRect, (actualTickerWidth - actualContentWidth)/actualTickerWidth, 0);
                var elapsed = TimeSpan.Zero;

                Storyboard.SetTarget(_tickerStoryboard, _tickerBrush);
                Storyboard.SetTargetProperty(animation, new PropertyPath(TileBrush.ViewportProperty));

                animation.KeyFrames.Add(new DiscreteRectKeyFrame(startRect, KeyTime.FromTimeSpan(elapsed)));
                animation.KeyFrames.Add(new DiscreteRectKeyFrame(startRect, KeyTime.FromTimeSpan(elapsed += pauseDuration)));
                animation.KeyFrames.Add(new LinearRectKeyFrame(endRect, KeyTime.FromTimeSpan(elapsed += duration)));
                animation.KeyFrames.Add(new DiscreteRectKeyFrame(endRect, KeyTime.FromTimeSpan(elapsed += pauseDuration)));
                animation.KeyFrames.Add(new LinearRectKeyFrame(Rect.Offset(endRect, 0, -1), KeyTime.FromTimeSpan(elapsed += resetDuration)));
                // A one-tick discrete keyframe moves the brush from one height above to one height
                // below without a visible slide, so the content re-enters from the bottom.
                animation.KeyFrames.Add(new DiscreteRectKeyFrame(Rect.Offset(startRect, 0, 1), KeyTime.FromTimeSpan(elapsed += TimeSpan.FromTicks(1))));
                animation.KeyFrames.Add(new LinearRectKeyFrame(startRect, KeyTime.FromTimeSpan(elapsed += resetDuration)));                
                // Freezing makes the finished animation read-only before it is added.
                animation.Freeze();

                _tickerStoryboard.Children.Add(animation);
                _tickerStoryboard.Begin();
            }
        }
    }
}
