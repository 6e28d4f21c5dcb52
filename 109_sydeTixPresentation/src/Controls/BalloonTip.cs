/*
 * Attached properties that show a templated balloon tip over any FrameworkElement through its
 * adorner layer. Setting BalloonTipContent and BalloonTipTemplate recomputes the read-only
 * ShowBalloonTip, which is true only when both are non-null. A change in ShowBalloonTip creates or
 * removes a TemplatedAdorner whose content, template and visibility are bound to the element, and
 * that adorner is kept in a second read-only attached property so it can be found again for
 * removal. On an element that is not loaded yet, creation waits for its Loaded event.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Data;

namespace sydeTix.Presentation.Controls
{
    public static class BalloonTip
    {
        // use Attached properties to get value supports non-Control elements! ^_^
        public static readonly DependencyProperty BalloonTipContentProperty =
            DependencyProperty.RegisterAttached("BalloonTipContent", typeof(object), typeof(BalloonTip), new FrameworkPropertyMetadata(null, OnBalloonTipPropertyChanged));

        public static readonly DependencyProperty BalloonTipTemplateProperty =
            DependencyProperty.RegisterAttached("BalloonTipTemplate", typeof(ControlTemplate), typeof(BalloonTip), new FrameworkPropertyMetadata(null, OnBalloonTipPropertyChanged));

        /// <summary>
        /// Read-only because its value is derived from content and template; only this class holds
        /// the key needed to set it.
        /// </summary>
        private static readonly DependencyPropertyKey ShowBalloonTipPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "ShowBalloonTip", typeof(bool), typeof(BalloonTip), new FrameworkPropertyMetadata(false, OnShowBalloonTipChanged));

        public static readonly DependencyProperty ShowBalloonTipProperty = ShowBalloonTipPropertyKey.DependencyProperty;

        /// <summary>
        /// Remembers the adorner for each element, so it is created only once and can later be
        /// removed.
        /// </summary>
        private static readonly DependencyPropertyKey BalloonTipAdornerPropertyKey = DependencyProperty.RegisterAttachedReadOnly(
            "BalloonTipAdorner", typeof(TemplatedAdorner), typeof(BalloonTip), new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public static readonly DependencyProperty BalloonTipAdornerProperty = BalloonTipAdornerPropertyKey.DependencyProperty;

        public static object GetBalloonTipContent(FrameworkElement element)
        {
            return element.GetValue(BalloonTipContentProperty);
        }

        public static void SetBalloonTipContent(FrameworkElement element, object value)
        {
            element.SetValue(BalloonTipContentProperty, value);
        }

        public static ControlTemplate GetBalloonTipTemplate(FrameworkElement element)
        {
            return (ControlTemplate)element.GetValue(BalloonTipTemplateProperty);
        }

        public static void SetBalloonTipTemplate(FrameworkElement element, ControlTemplate value)
        {
            element.SetValue(BalloonTipTemplateProperty, value);
        }

        private static void OnBalloonTipPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            if (element != null)
            {
                object balloonTipContent = GetBalloonTipContent(element);
                ControlTemplate balloonTipTemplate = GetBalloonTipTemplate(element);
                // The change callback fires only when the computed value actually flips, so
                // replacing one non-null content with another keeps the existing adorner, whose
                // bindings pick up the new value.
                SetShowBalloonTip(element, balloonTipContent != null && balloonTipTemplate != null);
            }
        }

        public static bool GetShowBalloonTip(FrameworkElement element)
        {
            return (bool)element.GetValue(ShowBalloonTipProperty);
        }

        private static void SetShowBalloonTip(FrameworkElement element, bool value)
        {
            element.SetValue(ShowBalloonTipPropertyKey, value);
        }

        private static void OnShowBalloonTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because the value is only set through SetShowBalloonTip, which takes
            // a FrameworkElement.
            ShowBalloonTipAdornerHelper((FrameworkElement)d, (bool)e.NewValue);
        }

        public static TemplatedAdorner GetBalloonTipAdorner(FrameworkElement element)
        {
            return (TemplatedAdorner)element.GetValue(BalloonTipAdornerProperty);
        }

        private static void SetBalloonTipAdorner(FrameworkElement element, TemplatedAdorner value)
        {
            element.SetValue(BalloonTipAdornerPropertyKey, value);
        }

        private static void ShowBalloonTipAdornerHelper(FrameworkElement element, bool show)
        {
            // Before loading, the adorner layer may not be reachable yet, so showing is deferred
            // to the Loaded event.
            if (!element.IsLoaded)
            {
                if (show)
                    element.Loaded += OnElementLoaded;
                else
                {
                    // Hiding before load cancels any pending deferred show and tears down an
                    // adorner left from an earlier load.
                    element.Loaded -= OnElementLoaded;
                    TemplatedAdorner staleAdorner = GetBalloonTipAdorner(element);
                    if (staleAdorner != null)
                    {
                        staleAdorner.ClearChild();
                        // An added adorner's visual parent is the AdornerLayer it was added to,
                        // which is the only way to reach that layer here.
                        AdornerLayer staleLayer = VisualTreeHelper.GetParent(staleAdorner) as AdornerLayer;
                        if (staleLayer != null)
                            staleLayer.Remove(staleAdorner);
                        element.ClearValue(BalloonTipAdornerPropertyKey);
                    }
                }
            }
            else
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
                // Without an adorner layer above the element nothing is shown, and no retry is
                // scheduled.
                if (layer != null)
                {
                    TemplatedAdorner balloonTipAdorner = GetBalloonTipAdorner(element);
                    // The null check keeps a single adorner per element even when showing is
                    // requested again.
                    if (show && balloonTipAdorner == null)
                    {
                        ControlTemplate balloonTipTemplate = GetBalloonTipTemplate(element);
                        if (balloonTipTemplate != null)
                        {
                            Binding balloonTipContentBinding = new Binding { Path = new PropertyPath(BalloonTipContentProperty), Source = element };
                            Binding balloonTipTemplateBinding = new Binding { Path = new PropertyPath(BalloonTipTemplateProperty), Source = element };
                            // Binding to the element's Visibility hides the balloon whenever its
                            // owner is hidden.
                            Binding visibilityBinding = new Binding { Path = new PropertyPath(UIElement.VisibilityProperty), Source = element };

                            balloonTipAdorner = new TemplatedAdorner(element, balloonTipContentBinding, balloonTipTemplateBinding);
                            layer.Add(balloonTipAdorner);

                            SetBalloonTipAdorner(element, balloonTipAdorner);
                            BindingOperations.SetBinding(balloonTipAdorner, UIElement.VisibilityProperty, visibilityBinding);
                        }
                    }
                    else if (!show && balloonTipAdorner != null)
                    {
                        // The adorner's content is cleared before it leaves the layer, and the
                        // stored reference is reset so a later show builds a fresh adorner.
                        balloonTipAdorner.ClearChild();
                        layer.Remove(balloonTipAdorner);
                        element.ClearValue(BalloonTipAdornerPropertyKey);
                    }
                }
            }
        }

        private static void OnElementLoaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            // Unsubscribes first so the handler runs once per deferral; a hide before loading has
            // already removed it, so reaching this point means the show is still wanted.
            element.Loaded -= OnElementLoaded;
            ShowBalloonTipAdornerHelper(element, true);
        }
    }
}
