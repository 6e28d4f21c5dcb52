/*
 * Status dialog that opens and closes through a handshake with the shared
 * ConnectionStatusViewModel. Show and Close never set IsOpen themselves. They mark an operation as
 * pending and raise the Opening or Closing routed event. Whatever later writes IsOpen ends that
 * operation in OnIsOpenChanged, which raises Showed or Closed. Close lets Closing subscribers
 * cancel first, CancelClose can undo a pending close, and hovering cancels a pending close until
 * the mouse leaves.
 */
namespace iMobility.View
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    using ViewModel;

    public class ConnectionStatus : UserControl, IConnectionStatus
    {
        public static readonly RoutedEvent OpeningEvent = EventManager.RegisterRoutedEvent(
            "Opening", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ConnectionStatus));
        
        public static readonly RoutedEvent ClosingEvent = EventManager.RegisterRoutedEvent(
            "Closing", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ConnectionStatus));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(ConnectionStatus),
                                        new UIPropertyMetadata(false, OnIsOpenChanged));

        public static readonly DependencyProperty ShouldForceMiniViewProperty =
            DependencyProperty.Register("ShouldForceMiniView", typeof(bool), typeof(ConnectionStatus),
                                        new UIPropertyMetadata(false));

        /// <summary>
        /// _isOpening and _isClosing mark a Show or Close whose routed event has been raised but
        /// whose IsOpen change has not yet arrived; Show and Close each set one and clear the
        /// other.
        /// </summary>
        private bool _isOpening;
        private bool _isClosing;

        public ConnectionStatus()
        {
            this.DataContext = ConnectionStatusViewModel.Instance;

            this.InitializeComponent();

            // stop the dialog going offscreen when user hovers over it, and resume when it doesn't
            this.MouseEnter += this.OnMouseEnter;
        }

        /// <summary>
        /// Builds the control in code: an empty FrameworkElement as content, plus the style found
        /// by key, which is null if TryFindResource finds nothing.
        /// </summary>
        void InitializeComponent()
        {
            this.Content = new FrameworkElement();
            this.Style = (Style)this.TryFindResource("ConnectionStatusDialogStyle");
        }

        #region IConnectionStatus

        public event EventHandler Showed;
        public event CancelEventHandler Closing;
        public event EventHandler CloseCanceled;
        public event EventHandler Closed;

        public bool IsOpen
        {
            get { return (bool)this.GetValue(IsOpenProperty); }
            set { this.SetValue(IsOpenProperty, value); }
        }

        static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (ConnectionStatus) d;

            // A change in either direction completes whatever was pending, so both flags are reset
            // before Showed or Closed is raised.
            target._isClosing = false;
            target._isOpening = false;
            if ((bool) e.NewValue)
            {
                if (target.Showed != null)
                {
                    target.Showed(target, EventArgs.Empty);
                }
            }
            else
            {
                if (target.Closed != null)
                {
                    target.Closed(target, EventArgs.Empty);
                }
            }
        }

        public bool ShouldForceMiniView
        {
            get { return (bool)this.GetValue(ShouldForceMiniViewProperty); }
            set { this.SetValue(ShouldForceMiniViewProperty, value); }
        }

        public void Show()
        {
            // Ignored when already open or already opening, so repeated calls raise Opening only
            // once.
            if (!IsOpen && !_isOpening)
            {
                _isClosing = false;
                _isOpening = true;
                RaiseEvent(new RoutedEventArgs(ConnectionStatus.OpeningEvent, this));
            }
        }

        public void Close()
        {
            // A Close during an open still in progress is honoured; a second Close while one is
            // pending does nothing.
            if (IsOpen || _isOpening)
            {
                if (!_isClosing)
                {
                    // If any Closing handler sets Cancel, no flag changes and the Closing routed
                    // event is not raised.
                    bool cancel = false;
                    if (Closing != null)
                    {
                        var args = new CancelEventArgs();
                        Closing(this, args);
                        cancel = args.Cancel;
                    }
                    if (!cancel)
                    {
                        _isClosing = true;
                        // Cancel the open operation if no one else cancels the close
                        _isOpening = false;
                        RaiseEvent(new RoutedEventArgs(ConnectionStatus.ClosingEvent, this));
                    }
                }
            }
        }

        public void CancelClose()
        {
            if (_isClosing)
            {
                if (CloseCanceled != null)
                {
                    CloseCanceled(this, EventArgs.Empty);
                }
                _isClosing = false;
                // With _isClosing now false, Show re-raises Opening only if IsOpen is still false,
                // as after a close that cut off a pending open; if the control is still open, Show
                // does nothing.
                this.Show();
            }
        }

        private void OnMouseEnter(object sender, EventArgs e)
        {
            // Hover handling applies only when DisplayToast is false, the reverse of the toast
            // window's check, and only when CanRestore allows it.
            if (!ConnectionStatusViewModel.Instance.DisplayToast && ConnectionStatusViewModel.Instance.CanRestore)
            {
                this.MouseLeave += this.OnMouseLeave;
                this.CancelClose();
                ConnectionStatusViewModel.Instance.DelayHideEnabled = false;
            }
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            // The handler removes itself, so delayed hiding is turned back on once for each hover
            // that turned it off.
            this.MouseLeave -= this.OnMouseLeave;
            ConnectionStatusViewModel.Instance.DelayHideEnabled = true;
        }

        #endregion IConnectionStatus
    }
}
