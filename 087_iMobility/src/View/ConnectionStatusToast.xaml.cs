/*
 * Toast window form of the connection status, bound to the same view model singleton as the
 * dialog. While the toast is open, a one-second background timer closes it once toast display is
 * off or the view model no longer reports this toast as current. The timer stops when the window
 * closes. Hovering cancels a pending close and pauses delayed hiding. The interface's Closing and
 * Closed events are forwarded to the window's own events.
 */
namespace iMobility.View
{
    using System;
    using System.ComponentModel;
    using System.Windows.Threading;
    using iMobility.WPFExtensions;
    using ViewModel;

    /// <summary>
    /// Interaction logic for ConnectionStatusToast.xaml
    /// </summary>
    internal partial class ConnectionStatusToast : IConnectionStatus
    {
        private static readonly ConnectionStatusViewModel _vm = ConnectionStatusViewModel.Instance;
        private readonly DispatcherTimer _checkCurrentTimer;

        public ConnectionStatusToast()
        {
            this.DataContext = _vm;

            this.InitializeComponent();
            // stop the ToastWindow going offscreen when user hovers over it, and resume when it doesn't
            this.MouseEnter += this.OnMouseEnter;
            EventHandler onClosed = null;
            onClosed = delegate
                {
                    _checkCurrentTimer.Stop();
                };

            this.Closed += onClosed;
            // The timer runs on this window's dispatcher at Background priority, so its checks
            // come after more urgent UI work.
            _checkCurrentTimer = new DispatcherTimer(TimeSpan.FromSeconds(1),
                                                     DispatcherPriority.Background, this.OnCheckCurrent,
                                                     this.Dispatcher);
            _checkCurrentTimer.Start();
        }

        void OnCheckCurrent(object sender, EventArgs e)
        {
            // Only a fully opened toast is checked, so one that is still opening or already
            // closing is left alone.
            if (this.AnimationState == EnumAnimationState.Opened)
            {
                if (!_vm.DisplayToast || !_vm.IsCurrentToast(this))
                {
                    this.Close();
                }
            }
        }

        private void OnMouseEnter(object sender, EventArgs e)
        {
            if (_vm.DisplayToast && _vm.CanRestore)
            {
                this.MouseLeave += this.OnMouseLeave;
                this.CancelClose();
                _vm.DelayHideEnabled = false;
            }
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            this.MouseLeave -= this.OnMouseLeave;
            _vm.DelayHideEnabled = true;
        }


        #region IConnectionStatus

        /// <summary>
        /// Explicit interface events pass subscriptions straight to the base window's events, so
        /// interface handlers see the window's real closing and closed notifications.
        /// </summary>
        event CancelEventHandler IConnectionStatus.Closing
        {
            add { base.Closing += value; }
            remove { base.Closing -= value; }
        }

        event EventHandler IConnectionStatus.Closed
        {
            add { base.Closed += value; }
            remove { base.Closed -= value; }
        }

        void IConnectionStatus.Show()
        {
            this.Show();
        }

        void IConnectionStatus.Close()
        {
            this.Close();
        }

        #endregion IConnectionStatus
    }
}
