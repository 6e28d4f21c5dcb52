using System;
using System.Windows;

namespace iMobilityPulse
{
    /// <summary>
    /// The application's hidden window: App shows it minimized and out of the taskbar so the
    /// WPF application keeps running while it serves the VPN client's integration.
    /// </summary>
    public class MainWindow : Window, IDisposable
    {
        bool _isClosed;

        public MainWindow()
        {
            Title = "iMobilityPulse";
            Width = 0;
            Height = 0;
            WindowStyle = WindowStyle.None;
            Closed += (sender, e) => _isClosed = true;
        }

        public void Dispose()
        {
            if (!_isClosed && CheckAccess())
            {
                Close();
            }
        }
    }
}
