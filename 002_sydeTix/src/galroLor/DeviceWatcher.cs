/*
 * Watches the system for device interface arrivals and removals and passes each one to
 * subscribers. It also loads, for one media type, a list of device class GUIDs that callers use to
 * decide which changes concern that media. The first subscription starts a background thread
 * running MessageLoop. That thread registers a window class, creates a message-only window,
 * registers it for every interface class and pumps its messages. OnWindowMessage keeps only
 * arrival and removal changes of the interface type, copies the broadcast and hands it to Raise,
 * which queues the subscribers on a pool thread. OSDeviceChangeFilterData has to be filled by
 * LoadData before Contains or GetCount report anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Receives the device changes the system broadcasts.
    /// </summary>
    public delegate void DeviceEventHandler(object sender, DeviceEvent evt);

    /// <summary>
    /// Broadcasts the system's device interface arrivals and removals (WM_DEVICECHANGE) to its
    /// subscribers. Listening starts with the first subscriber, on a thread of its own that owns a
    /// message-only window registered for every device interface class. Each change is handed to
    /// the subscribers on a pool thread so the window keeps receiving.
    /// </summary>
    public sealed class DeviceWatcher
    {
        /// <summary>
        /// The only instance, built when the type is initialised; the private constructor keeps it
        /// the only one.
        /// </summary>
        private static readonly DeviceWatcher _instance = new DeviceWatcher();
        private static readonly IAppLog _log = new AppLog("DeviceWatcher: ", true);

        /// <summary>
        /// Guards both the subscriber list and the creation of _thread, so two first subscriptions
        /// racing each other start only one listener.
        /// </summary>
        private readonly object _lock = new object();
        private event DeviceEventHandler _deviceChangeEvent;
        /// <summary>
        /// Stays null until the first subscription and is never cleared afterwards, so at most one
        /// listening thread is started per process.
        /// </summary>
        private Thread _thread;
        /// <summary>
        /// Holds the window procedure delegate in a field for as long as the window class points at
        /// it. Without this reference the garbage collector could free a delegate that native code
        /// still calls.
        /// </summary>
        private WndProc _wndProc;

        private DeviceWatcher()
        {
        }

        public static DeviceWatcher Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Adding a handler starts the listener if it is not already running. Removing a handler
        /// only detaches it: the thread keeps running, and with no subscribers left Raise simply
        /// drops each change.
        /// </summary>
        public event DeviceEventHandler DeviceChangeEvent
        {
            add
            {
                lock (_lock)
                {
                    _deviceChangeEvent += value;
                    StartListening();
                }
            }
            remove
            {
                lock (_lock)
                {
                    _deviceChangeEvent -= value;
                }
            }
        }

        /// <summary>
        /// Runs under _lock from the add accessor, and the null check makes repeated calls
        /// harmless. Marking the thread as background keeps it from holding the process open.
        /// </summary>
        private void StartListening()
        {
            if (null != _thread)
            {
                return;
            }
            _thread = ManagedThread.CreateThread("DeviceWatcher", MessageLoop);
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Runs on the listener thread, inside the window procedure. Copying the delegate into a
        /// local fixes the subscriber set for this change even if handlers are added or removed
        /// meanwhile. Each change is a separate pool work item, so two quick changes may reach
        /// subscribers in either order.
        /// </summary>
        private void Raise(DeviceEventType type, DEV_BROADCAST_DEVICEINTERFACE data)
        {
            DeviceEvent evt = new DeviceEvent();
            evt.Type = type;
            evt.Name = data.dbcc_name;
            evt.eventData = data;
            _log.Verbose("Device change {0}: {1}", type, evt.Name);

            DeviceEventHandler handlers = _deviceChangeEvent;
            if (null != handlers)
            {
                ThreadPool.QueueUserWorkItem(o => handlers(this, evt));
            }
        }

        #region Windows device notifications

        /// <summary>
        /// Win32 values. HWND_MESSAGE as the parent makes the window message-only, and with
        /// DEVICE_NOTIFY_ALL_INTERFACE_CLASSES the filter's class GUID is ignored, which is why it
        /// is left empty.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
        private const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4;
        private static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

        private delegate IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Mirrors the Win32 window class layout; the system calls lpfnWndProc through a marshalled
        /// function pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WNDCLASS
        {
            public uint style;
            public WndProc lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance;
            public IntPtr hIcon;
            public IntPtr hCursor;
            public IntPtr hbrBackground;
            public string lpszMenuName;
            public string lpszClassName;
        }

        /// <summary>
        /// Mirrors the Win32 message layout; ptX and ptY are the point fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MSG
        {
            public IntPtr hwnd;
            public int message;
            public IntPtr wParam;
            public IntPtr lParam;
            public int time;
            public int ptX;
            public int ptY;
        }

        /// <summary>
        /// dbcc_name only fills the place of the variable-length name, so the marshalled size of
        /// this struct is what gets passed as dbcc_size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_DEVICEINTERFACE_FILTER
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public short dbcc_name;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern ushort RegisterClass(ref WNDCLASS lpWndClass);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateWindowEx(int dwExStyle, string lpClassName, string lpWindowName, int dwStyle,
            int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr DefWindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, ref DEV_BROADCAST_DEVICEINTERFACE_FILTER notificationFilter, int flags);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr DispatchMessage(ref MSG lpmsg);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        /// <summary>
        /// The order matters. The class must be registered before a window can be created by its
        /// name, and the window must exist before notifications can be sent to it. Messages for a
        /// window arrive only on the thread that created it, so the pump has to run here.
        /// </summary>
        private void MessageLoop()
        {
            try
            {
                _wndProc = OnWindowMessage;
                WNDCLASS wc = new WNDCLASS();
                wc.lpfnWndProc = _wndProc;
                wc.hInstance = GetModuleHandle(null);
                wc.lpszClassName = "sydeTixDeviceWatcher";
                // If this fails, CreateWindowEx below returns a zero handle, and that failure is
                // the one that gets logged.
                RegisterClass(ref wc);

                IntPtr hwnd = CreateWindowEx(0, wc.lpszClassName, string.Empty, 0, 0, 0, 0, 0, HWND_MESSAGE, IntPtr.Zero, wc.hInstance, IntPtr.Zero);
                if (IntPtr.Zero == hwnd)
                {
                    _log.Error("Failed to create the notification window, error {0}", Marshal.GetLastWin32Error());
                    return;
                }

                DEV_BROADCAST_DEVICEINTERFACE_FILTER filter = new DEV_BROADCAST_DEVICEINTERFACE_FILTER();
                filter.dbcc_size = Marshal.SizeOf(filter);
                filter.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
                if (IntPtr.Zero == RegisterDeviceNotification(hwnd, ref filter, DEVICE_NOTIFY_WINDOW_HANDLE | DEVICE_NOTIFY_ALL_INTERFACE_CLASSES))
                {
                    _log.Error("Failed to register for device notifications, error {0}", Marshal.GetLastWin32Error());
                    return;
                }

                _log.Info("Listening for device changes");
                MSG msg;
                // GetMessage returns 0 on WM_QUIT and -1 on an error, and either ends the loop;
                // the thread then exits and no further change is reported.
                while (GetMessage(out msg, IntPtr.Zero, 0, 0) > 0)
                {
                    DispatchMessage(ref msg);
                }
            }
            catch (Exception ex)
            {
                // Without the system's window messages (not Windows) no change is ever reported
                _log.Error(ex, "Device change notifications are not available");
            }
        }

        /// <summary>
        /// lParam points at a broadcast header whose second int, at byte offset 4, holds the device
        /// type. Checking that value before copying the whole struct ensures only interface
        /// broadcasts are read as DEV_BROADCAST_DEVICEINTERFACE. wParam is compared directly with
        /// DeviceEventType, whose values are taken as the system's change codes.
        /// </summary>
        private IntPtr OnWindowMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            if (WM_DEVICECHANGE == msg && IntPtr.Zero != lParam)
            {
                int change = wParam.ToInt32();
                if ((change == (int)DeviceEventType.DeviceArrival || change == (int)DeviceEventType.DeviceRemoval)
                    && DBT_DEVTYP_DEVICEINTERFACE == Marshal.ReadInt32(lParam, 4))
                {
                    DEV_BROADCAST_DEVICEINTERFACE data = (DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_DEVICEINTERFACE));
                    Raise((DeviceEventType)change, data);
                }
            }
            // Every message, the handled ones included, still goes to the default procedure, whose
            // result is returned to the system.
            return DefWindowProc(hWnd, msg, wParam, lParam);
        }

        #endregion
    }

    /// <summary>
    /// The device classes whose changes concern one media, from OSDeviceEventFilterGUIDs.xml in the
    /// common application data folder. With no file, or no entry for the media, the list is empty
    /// and callers let every change through.
    /// </summary>
    public class OSDeviceChangeFilterData
    {
        private const string CONFIG_FILE = "OSDeviceEventFilterGUIDs.xml";
        private static readonly IAppLog _log = new AppLog("OSDevFilter: ", true);

        private readonly EnumMediaType _mediaType;
        /// <summary>
        /// Holds GUIDs in normalized form: trimmed, without braces, lower case. Duplicates are
        /// kept.
        /// </summary>
        private readonly List<string> _classGuids = new List<string>();

        public OSDeviceChangeFilterData(EnumMediaType mediaType)
        {
            _mediaType = mediaType;
        }

        /// <summary>
        /// Clears the list first, so calling this again replaces rather than appends. If the file
        /// is missing, the list stays empty. If the file cannot be parsed, the error is logged and
        /// any GUIDs added before it are kept.
        /// </summary>
        public void LoadData()
        {
            _classGuids.Clear();
            string path = Path.Combine(CurrentUserUtils.GetCommonUserAppDataPath(), CONFIG_FILE);
            if (!File.Exists(path))
            {
                return;
            }
            try
            {
                OSDeviceEventFilterGUIDs filters;
                using (XmlReader reader = XmlReader.Create(path))
                {
                    filters = (OSDeviceEventFilterGUIDs)new XmlSerializer(typeof(OSDeviceEventFilterGUIDs)).Deserialize(reader);
                }
                foreach (MediaTypeFilterGUIDs media in filters._MediaTypeFilterGUIDs)
                {
                    // Matches the enum member name exactly, case included, and every entry for the
                    // media contributes its GUIDs.
                    if (media.MediaType == _mediaType.ToString())
                    {
                        foreach (DeviceClassGUID guid in media.DeviceGUIDList)
                        {
                            if (!string.IsNullOrEmpty(guid.Value))
                            {
                                _classGuids.Add(Normalize(guid.Value));
                            }
                        }
                    }
                }
                _log.Info("{0} device classes filter {1} changes", _classGuids.Count, _mediaType);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Failed to read {0}", path);
            }
        }

        /// <summary>
        /// A count of 0 means no filter, so callers pass every change through.
        /// </summary>
        public int GetCount()
        {
            return _classGuids.Count;
        }

        /// Whether the device class (braces and letter case do not matter) is one of the media's
        public bool Contains(string classGuid)
        {
            // Null or empty input gives false. Both sides are normalized, so "{0A1B}" matches a
            // stored "0a1b".
            return !string.IsNullOrEmpty(classGuid) && _classGuids.Contains(Normalize(classGuid));
        }

        private static string Normalize(string guid)
        {
            // Whitespace is trimmed first so that braces behind spaces are reached; Trim then
            // removes any number of braces at either end, so " {AB} " becomes "ab".
            return guid.Trim().Trim('{', '}').ToLowerInvariant();
        }
    }
}
