using System;
using System.Linq;
using System.Windows;
using sydeTix.Logger;

using System.Windows.Controls;
using System.ComponentModel;

namespace iMobility.WPFExtensions
{
    /// <summary>
    /// This class is extented by all pages that want to use the OptionsFlipViewer
    /// </summary>
    class OptionsPage : Page, IDisposable
    {
        #region PageClosingEvent
        // Declare a routed event. Must be a public static readonly field.
        public static readonly RoutedEvent PageClosingEvent =
            EventManager.RegisterRoutedEvent("PageClosing", 
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OptionsPage));
        // The routed event wrapper. May also include event handler add/remove methods.
        public event RoutedEventHandler PageClosing
        {
            add { AddHandler(PageClosingEvent, value); }
            remove { RemoveHandler(PageClosingEvent, value); }
        }

        public bool Canceled
        {
            get { return (bool)GetValue(CanceledProperty); }
            set { SetValue(CanceledProperty, value); }
        }

        public static readonly DependencyProperty CanceledProperty =
            DependencyProperty.Register("Canceled", typeof(bool), typeof(OptionsPage), new PropertyMetadata(false));
        #endregion

        /// <summary>
        /// Raised when the options window is closed. This can be from the user clicking save, cancel, etc...
        /// </summary>
        public void FirePageClosing()
        {
            // The window's Closing event and the page's Unloaded event can both arrive; the flag
            // makes sure PageClosing is raised only once.
            if (!_hasHandledClose)
            {
                _hasHandledClose = true;
                // Unhook the window close event now, since its possible a potential deadlock condition is increased from leaving it hooked
                if (_window != null)
                {
                    // Detached before raising so any close caused by a handler does not come back
                    // here.
                    _window.Closing -= OnPageUnloaded;
                }
                // Fire the page closing event
                // Raise the event, which will bubble up through the element tree.
                RaiseEvent(new RoutedEventArgs(PageClosingEvent));
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public OptionsPage()
        {
            Loaded += new RoutedEventHandler(OnPageLoaded);
        }

        private bool _hasHandledClose;
        private Window _window;

        private void OnPageLoaded(object sender, System.EventArgs e)
        {
            Unloaded += new RoutedEventHandler(OnPageUnloaded);
            // The window can only be found once the page is in a loaded tree, so the lookup
            // happens here and not in the constructor.
            _window = Window.GetWindow(this);
            if (_window != null)
            {
                // The window may close without unloading the page first, so its Closing event also
                // fires PageClosing.
                _window.Closing += new CancelEventHandler(OnPageUnloaded);
            }
        }

        private void OnPageUnloaded(object sender, System.EventArgs e)
        {
            FirePageClosing();
        }
        public  virtual void Dispose()
        {
            
        }
    }
}
