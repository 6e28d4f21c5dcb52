using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32.SafeHandles;
using Microsoft.Win32;
using sydeTix.Logger;

namespace iMobilityPulse
{
    /// <summary>
    /// Watches one registry key (its values and subkeys) on a background thread and raises
    /// RegChanged on the application's dispatcher each time Windows reports a change, until Stop.
    /// </summary>
    public class RegistryWatcher
    {
        const int REG_NOTIFY_CHANGE_NAME = 0x1;
        const int REG_NOTIFY_CHANGE_LAST_SET = 0x4;

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegNotifyChangeKeyValue(SafeHandle hKey, bool watchSubtree, int notifyFilter, SafeWaitHandle hEvent, bool asynchronous);

        readonly AppLog _log = new AppLog();
        readonly RegistryHive _hive;
        readonly string _keyPath;
        readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        readonly Dispatcher _dispatcher = Application.Current.Dispatcher;
        Thread _thread;

        public RegistryWatcher(RegistryHive hive, string keyPath)
        {
            _hive = hive;
            _keyPath = keyPath;
        }

        public event EventHandler RegChanged;

        public void Start()
        {
            if (_thread == null)
            {
                _stopEvent.Reset();
                _thread = new Thread(WatchProc) { IsBackground = true, Name = "RegistryWatcher" };
                _thread.Start();
            }
        }

        public void Stop()
        {
            if (_thread != null)
            {
                _stopEvent.Set();
                _thread.Join();
                _thread = null;
            }
        }

        void WatchProc()
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(_hive, RegistryView.Default))
                using (var key = baseKey.OpenSubKey(_keyPath))
                using (var changed = new AutoResetEvent(false))
                {
                    if (key == null)
                    {
                        _log.Info("RegistryWatcher: key not found: {0}", _keyPath);
                        return;
                    }
                    var waitHandles = new WaitHandle[] { changed, _stopEvent };
                    while (true)
                    {
                        int result = RegNotifyChangeKeyValue(key.Handle, true, REG_NOTIFY_CHANGE_NAME | REG_NOTIFY_CHANGE_LAST_SET, changed.SafeWaitHandle, true);
                        if (result != 0)
                        {
                            _log.Info("RegistryWatcher: RegNotifyChangeKeyValue failed: {0}", result);
                            return;
                        }
                        if (WaitHandle.WaitAny(waitHandles) != 0)
                        {
                            return;
                        }
                        var handler = RegChanged;
                        if (handler != null)
                        {
                            _dispatcher.BeginInvoke(handler, this, EventArgs.Empty);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }
    }
}
