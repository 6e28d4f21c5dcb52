using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using sydeTix.UIPluginApp.Util;
using sydeTix.Logger;

namespace sydeTix.UIPluginApp
{
    /// <summary>
    /// The main window
    /// </summary>
    public partial class MainWindow : Window, IDisposable
    {
        /// <summary>
        /// Logging Interface
        /// </summary>
        private static readonly IAppLog _log = new AppLog("`MainWindow:");

        // Fields
        private readonly DispatcherTimer _closeTimer;
        private bool _isPersistent;

        /// <summary>
        /// The first tick comes 15 seconds after construction. Each later close request waits 5
        /// seconds.
        /// </summary>
        private static readonly TimeSpan _closeDelay = TimeSpan.FromSeconds(5); //aggressive, I know, but we explicitly close so if we don't exit out, we'll be here
        private static readonly TimeSpan _initialCloseDelay = TimeSpan.FromSeconds(15); //less aggressive, give it some time to start up, specifically if we're being called from a scriptEngine

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow(bool isPersistent)
        {
            _isPersistent = isPersistent;
            // The timer starts immediately, so the application shuts down after the initial delay
            // unless StopCloseTimer is called.
            _closeTimer = new DispatcherTimer(_initialCloseDelay, DispatcherPriority.Normal, OnCloseTimer_Tick, this.Dispatcher);
            _closeTimer.Start();

            InitializeComponent();
        }

        /// <summary>
        /// Closing is unhooked first so this Close is not cancelled. Window_Closed then shuts the
        /// application down.
        /// </summary>
        public void Dispose()
        {
            _closeTimer.Stop();
            Closing -= this.Window_Closing; //need to unhook
            Close();
        }
        

        /// <summary>
        /// Stops the close timer.
        /// </summary>
        public void StopCloseTimer()
        {
            // The short interval is set even while stopping, so any restart uses the 5-second
            // delay.
            _closeTimer.Interval = _closeDelay;
            _closeTimer.Stop();
        }

        private void StartCloseTimer()
        {
            _closeTimer.Interval = _closeDelay; //after starting a close, now go a little longer...
            _closeTimer.Start();
        }

        /// <summary>
        /// If we've been closed by EPagent, we'll typically only be here
        /// because (a) someone told us to shut down, or (b) we've been killed.
        /// 
        /// So even in persistent mode, we'd like to shut things down properly here.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Runs even in persistent mode.
            System.Windows.Application.Current.Shutdown();
        }


        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The close is always cancelled, so this window only really closes through Dispose. In
            // non-persistent mode, shutdown is scheduled only when no other window remains open.
            e.Cancel = true;

            //if we're in persistent mode, we won't shut ourselves down.
            if (!_isPersistent)
            {
                WindowCollection wc = Application.Current.Windows;
                if (null != wc)
                {
                    //only true if we've shutdown everything but the mainwindow here
                    if ((0 == wc.Count) || ((1 == wc.Count) && (wc[0] == this)))
                    {
                        StartCloseTimer(); //reset the close timer if something pops up...
                    }
                }
            }
        }

        private void OnCloseTimer_Tick(object sender, EventArgs e)
        {
            _log.Info("Close Timer expired, shutting down...");
            // The timer is stopped first so it cannot tick again during shutdown.
            StopCloseTimer();
            Application.Current.Shutdown();
        }
    }
}
