/*
 * Window that logs its startup stages and closes itself five seconds after its content first
 * renders.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using sydeTix.Logger;

namespace sydeTix.WPFWarmup
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        static readonly IAppLog _log = new AppLog("", true);

        DispatcherTimer _delayCloseTimer;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            _log.Info("Content rendered.");
            // A DispatcherTimer raises Tick on the dispatcher thread that created it, so the
            // handler can call Close directly.
            _delayCloseTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            _delayCloseTimer.Tick += DelayClose_Tick;
            _delayCloseTimer.Start();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            _log.Info("Window Initialized.");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _log.Info("Window Loaded.");
        }

        void DelayClose_Tick(object sender, EventArgs e)
        {
            // Stopping first keeps the timer from ticking again every five seconds and calling
            // Close repeatedly.
            _delayCloseTimer.Stop();
            _log.Info("Closing Window...");
            Close();
        }
    }
}
