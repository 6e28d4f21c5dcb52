namespace sydeTix.Presentation.Input
{
    // System
    using System.Windows;

    /// <summary>
    /// Helper class for focus.
    /// </summary>
    public static class FocusHelper
    {
        /// <summary>
        /// Should focus dependency property.
        /// </summary>
        public static readonly DependencyProperty ShouldFocusProperty =
            DependencyProperty.RegisterAttached("ShouldFocus", typeof(bool), typeof(FocusHelper), new UIPropertyMetadata(false, OnShouldFocusChanged));

        /// <summary>
        /// Get should focus value.
        /// </summary>
        /// <param name="obj">Reference to dependency object.</param>
        /// <returns>Should focus bool.</returns>
        public static bool GetShouldFocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(ShouldFocusProperty);
        }

        /// <summary>
        /// Set should focus value.
        /// </summary>
        /// <param name="obj">Reference to dependency object.</param>
        /// <param name="value">Should focus bool.</param>
        public static void SetShouldFocus(DependencyObject obj, bool value)
        {
            obj.SetValue(ShouldFocusProperty, value);
        }

        /// <summary>
        /// Event handler for should focus value changed.
        /// </summary>
        /// <param name="d">Dependency object.</param>
        /// <param name="e">Event args.</param>
        private static void OnShouldFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Focus is taken only on a change to true; setting true again while it is already true
            // raises no change, so it must be reset to false first to refocus.
            if ((bool)e.NewValue)
            {
                // Elements that are not IInputElement are quietly ignored.
                IInputElement inp = d as IInputElement;
                if (inp != null)
                {
                    inp.Focus();
                }
            }
        }
    }
}
