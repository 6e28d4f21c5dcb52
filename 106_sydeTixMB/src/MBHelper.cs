/*
 * Manages mobile broadband devices through the TWWA wrapper as one process-wide singleton.
 * Initialize loads APN data, sets up TWWA logging, the device database and a status callback, then
 * starts a background scan thread. That thread runs RefreshDeviceList once at start and again each
 * time osDeviceChange is signaled. OS device events, TWWA callbacks and smartphone-agent events
 * all reach it through ReScanMBDevices, which signals it after a two-second delay. Each refresh
 * compares the new detection result with the previous one, picks a preferred device and raises
 * arrival/removal notifications. Device state is shared across threads under _syncRoot,
 * configuration reads use _configLock, and Dispose waits until Initialize has finished.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.ServiceProcess;

using System.Text; 
using System.Security.Cryptography; 
using System.IO;
using System.Runtime.InteropServices;
using System.Timers;


using sydeTix.TroubleshootLogger;
using sydeTix.Constants;
using sydeTix.BasicStructs;
using sydeTix.ManagedTWWA;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.EventDispatchAndSink;
using sydeTix.MB.Events;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.EngineDefinitions;
 
namespace sydeTix.MB
{
    /// <summary>
    /// 
    /// </summary>
    public class MBHelper
    {
        private const int DEVICE_SCAN_INTERVAL_WITH_DEVICE_WATCHER    = 60000;
        private const int DEVICE_SCAN_INTERVAL_WITHOUT_DEVICE_WATCHER = 5000;
        /// <summary>
        /// Device database files chosen by GetDeviceDatabaseFileName from the OS major/minor
        /// version. Initialize loads the chosen one from the directory of this assembly.
        /// </summary>
        private const String DEFAULT_DEVICE_DATABASE_FILE = "WWDevices.xml";
        private const String WIN_2K_DEVICE_DATABASE_FILE  = "WWDevicesWin2K.xml";
        private const String WIN_VISTA_DEVICE_DATABASE_FILE = "WWDevicesVista.xml";
        private const String WIN_7_DEVICE_DATABASE_FILE = "WWDevicesWin7.xml";
        /// <summary>
        /// DeviceIDs from 3001 to 4000 count as lite devices: the lower bound is excluded and the
        /// upper one included, so 3000 is not lite and 4000 is. RefreshDeviceList flags them
        /// DEVICE_READY_LITE.
        /// </summary>
        private const int LITE_DEVICEID_LOWER_LIMIT = 3000;
        private const int LITE_DEVICEID_UPPER_LIMIT = 4000;
        /// <summary>
        /// MBSSCallbackFunc returns this value for every callback type, including types it does not
        /// handle and data that failed its size check.
        /// </summary>
        private const int MBSS_CALLBACK_SUCESSFUL = 1;
        /// <summary>
        /// Minimum gap in seconds between two rescans started through RefreshMBDevices.
        /// </summary>
        private const double DEVICE_SCAN_INTERVAL = 60.0; //60seconds
        /// <summary>
        /// Milliseconds stored by SetResumeDelayTime when it is given 0.
        /// </summary>
        private const int DEFAULT_RESUME_DELAY = 30000;
        //MBSS defined SystemWndProc Notification messages
        public const int DEVICEARRIVAL = 0x8000;
        public const int DEVICEREMOVAL = 0x8004;
        /// <summary>
        /// Wait in milliseconds between detection attempts in RefreshDeviceList. The wait is done
        /// on toStopAllThreads, so a stop request also ends it early.
        /// </summary>
        public const int DETECTDEVICE_SCAN_INTERVAL = 5000;
        //-------------------------------------------------------------------------
        /// <summary>
        /// singleton instance
        /// </summary>
        private static readonly MBHelper _instance = new MBHelper();
        /// <summary>
        /// Guards detectedDeviceList and the adapter work in Dispose, EjectDevice, OpenDevice and
        /// CreateDevice. RefreshDeviceList takes it only while it rewrites detectedDeviceList, so
        /// its comparison and notification steps run outside the lock.
        /// </summary>
        private static readonly object _syncRoot   = new Object();
        private static MBConfigInfo _configuration = new MBConfigInfo();
        //-------------------------------------------------------------------------
        /// <summary>
        /// expose the singleton
        /// </summary>
        public static MBHelper Instance
        {
            get { return _instance; }
        }
        //------------ Hybrid changes -------
        /// <summary>
        /// flag to check whether TWWA was loaded properly or not
        /// </summary>
        private static bool _isTWWAAvailable;
        /// <summary>
        /// Cached APN entry that QueryApnNetwork keeps while its NetworkNumber equals the derived
        /// home network number. Otherwise it is refreshed from the configuration APN list or its
        /// fields are set to null.
        /// </summary>
        private ApnInfo _userDefinedApnInfo = new ApnInfo();
        IAppLog _log;
        ITroubleShootLog _troubleShootLog;
        String logDirectory;
        /// <summary>
        /// Manual-reset, so once ShutDownMBFunctionality or Dispose sets it, it stays signaled. The
        /// scan thread's WaitAny then returns 0, and the retry wait in RefreshDeviceList ends at
        /// once. Initialize and RestartMBFunctionality reset it before a new scan thread starts.
        /// </summary>
        ManualResetEvent toStopAllThreads = new ManualResetEvent(false);
        /// <summary>
        /// Reset at the start of Initialize and set in its finally block, even when it fails.
        /// Dispose waits on it, so teardown cannot overlap an initialization in progress.
        /// </summary>
        ManualResetEvent initializingInstance = new ManualResetEvent(false);
        Thread deviceScanThread;
        Thread deviceDetectThread;
        /// <summary>
        /// Auto-reset, so several signals that arrive before the scan thread waits lead to a single
        /// RefreshDeviceList run. InitDeviceDetection creates it before starting the thread,
        /// because the thread puts it in its wait array.
        /// </summary>
        AutoResetEvent osDeviceChange;
        /// <summary>
        /// Number of detection attempts RefreshDeviceList makes before it accepts an empty result:
        /// 1 for a removal-driven scan, 3 otherwise.
        /// </summary>
        int nDeviceScanMaxRetry = 3;
        /// <summary>
        /// Null when APN.INI was not found. The APN queries then throw ApnNetworkNotFoundException
        /// at the points where they need the file.
        /// </summary>
        ApnIniFile apnIniFile;
        /// <summary>
        /// APN directory files keyed by sequential ids starting at 1, rebuilt by
        /// LoadAPNDirectoryFiles. Every lookup walks this dictionary and stops at the first file
        /// that answers.
        /// </summary>
        Dictionary<int, ApnXMLFile> _apnDirectories ;
        /// <summary>
        /// Time of the last rescan started by RefreshMBDevices, or of InitDeviceDetection; used for
        /// the 60-second throttle.
        /// </summary>
        DateTime _lastDeviceRefreshTime;

        /// <summary>
        /// Milliseconds the scan thread sleeps before refreshing after a resume from sleep or
        /// hibernate; 0 means no sleep. Static, so it applies to the singleton's scan thread.
        /// </summary>
        public static int resumeDelay = 0;
        /// <summary>
        /// While true, TWWA status callbacks and OS device-change events start no rescans. The scan
        /// thread clears it after resumeDelay and then refreshes itself.
        /// </summary>
        public static bool _sleep_hibernate_event = false;
        private static object _configLock = new Object();
        /// <summary>
        /// Set by ReScanMBDevices and cleared by the scan thread after each refresh. Triggers that
        /// arrive in between are dropped instead of starting more detect threads, and OS removal
        /// events return early.
        /// </summary>
        private static bool detectionInProgress = false;

        public static void SetSleepHibernateState(bool bSleepHibernate)
        {
            _sleep_hibernate_event = bSleepHibernate;
        }

        public static bool GetSleepHibernateState()
        {
            return _sleep_hibernate_event;
        }
        /// <summary>
        /// Method is to set the Time interval in milliseconds in
        /// which the thread will sleep after resuming from sleep
        /// state, so that the driver successfully retrieves the
        /// device attributes such as IMEI, as there can be a delay
        /// from the back end device driver
        /// </summary>
        /// <param name="sleepInterval"></param>
        public void SetResumeDelayTime(int sleepInterval)
        {
            // Example: SetResumeDelayTime(0) stores 30000 ms and SetResumeDelayTime(5000) stores
            // 5000 ms. A negative value is stored as given.
            if (sleepInterval == 0)
                resumeDelay = DEFAULT_RESUME_DELAY;
            else
                resumeDelay = sleepInterval;
        }

        #region Device Notification Handlers
        /// <summary>
        /// newDeviceList holds the latest detection result and oldDeviceList the result of the
        /// previous refresh. RefreshDeviceList compares the two by Id, then copies new into old for
        /// the next run.
        /// </summary>
        List<MBDeviceInfo> newDeviceList = new List<MBDeviceInfo>();
        List<MBDeviceInfo> oldDeviceList = new List<MBDeviceInfo>();
        /// <summary>
        /// Published result of the last refresh, read under _syncRoot by LookforDeviceByID,
        /// GetMBDeviceList and GetDeviceList. EjectDevice removes entries from it.
        /// </summary>
        List<MBDeviceInfo> detectedDeviceList;
        /// <summary>
        /// One MBAdapter per opened device. OpenDevice creates entries lazily; ejecting or a hard
        /// removal deletes them, while a soft removal keeps them.
        /// </summary>
        Dictionary<AdapterId, MBAdapter> adaptersOpened;

        /// <summary>
        /// Raised with a DeviceEventArgEx for arrivals and removals. Every caller checks it for
        /// null first, so raising it with no subscribers does nothing.
        /// </summary>
        private event DeviceChangeDelegate deviceChangeNotification;

        private void RegisterForSmartPhoneAgentUpdates()
        {
            // Lets the smartphone agent ask for a rescan through OnBBNotificationEvent. That path
            // goes through ReScanMBDevices, so the request is dropped while a detection is already
            // pending.
            MobilityEngineEventDispatcher.RegisterEvent(new BBDeviceDetectionTriggerFromSmartPhoneAgent(OnBBNotificationEvent));
        }

        private void UnRegisterSmartPhoneAgentUpdates()
        {
            MobilityEngineEventDispatcher.UnregisterEvent(new BBDeviceDetectionTriggerFromSmartPhoneAgent(OnBBNotificationEvent));
        }
        private delegate void BBDeviceDetectionTriggerFromSmartPhoneAgent(MBScanDeviceEvent evt);
        protected void OnBBNotificationEvent(MBScanDeviceEvent evt)
        {
               ReScanMBDevices();
        }

        #endregion 

        /// <summary>
        /// Allocates unmanaged memory the size of Data's runtime type and copies the structure into
        /// it. The caller owns the block and releases it with FreeUnmangedMemory. Data must be a
        /// structure the marshaler can lay out, or SizeOf and StructureToPtr throw.
        /// </summary>
        private IntPtr AllocUnmnagedMemoryForMarshaling(object Data)
        {
            IntPtr ptr = IntPtr.Zero;
            ptr = Marshal.AllocHGlobal(Marshal.SizeOf(Data.GetType()));
            Marshal.StructureToPtr(Data, ptr, false);
            return ptr;
        }

        private void FreeUnmangedMemory(ref IntPtr PtrData, Type type)
        {
            // DestroyStructure releases memory the marshaler allocated for the structure's fields
            // before FreeHGlobal releases the block itself. Zeroing PtrData afterwards turns a
            // second call into a no-op.
            if (PtrData != IntPtr.Zero)
            {
                Marshal.DestroyStructure(PtrData, type);
                Marshal.FreeHGlobal(PtrData);
            }
            PtrData = IntPtr.Zero;
        }

        /// <summary>
        /// singleton
        /// </summary>
        private MBHelper()
        {
            // Only the loggers are created here. TWWA, device lists and adapters are set up later
            // by Initialize.
            _log = new AppLog(ApplicationConstants.RENNEVIO_CONFIGDIRECTORY, true, 5);
            _troubleShootLog = new TroubleshootLog();
        }
        /// <summary>
        /// 
        /// </summary>
        private void OnSetLogLevel(LogWriterParams config)
        {
            // Maps the configured log level to a TWWA debug level: OFF 0, INFO 13, DEBUG 14,
            // VERBOSE 15, and any other level keeps 0. AppLog calls this when the log
            // configuration changes; Initialize applies the same mapping once at start. A failed
            // SetDebugLevel is only logged.
            ushort level = 0;

            switch (config.LogLevel)
            {
                case LogLevel.OFF:
                    level = 0;
                    break;
                case LogLevel.DEBUG:
                    level = 14;
                    break;

                case LogLevel.INFO:
                    level = 13;
                    break;

                case LogLevel.VERBOSE:
                    level = 15;
                    break;
            }
            TwwaReasonCodeEnum ret;
            ret = ManagedTWWAWrapper.SetDebugLevel(level);
            if (ret != TwwaReasonCodeEnum.TWWA_SUCCESS)
            {
                _log.Error("renneVio: could not set the log level");
            }
        }
        /// <summary>
        /// Public member functions
        /// </summary>
        public bool Initialize()
        {
            try
            {
                // Registered first so later log-level changes reach TWWA. ShutDownMBFunctionality
                // unregisters it.
                AppLog.RegisterConfigWatcher(OnSetLogLevel);
                _log.Info("renneVio: MBHelpher initializing");
                // These resets let Initialize run again after a shutdown. If the stop event were
                // still set, the new scan thread would exit as soon as it started.
                toStopAllThreads.Reset();
                initializingInstance.Reset();
                if (oldDeviceList != null)
                {
                    oldDeviceList.Clear();
                }
                if (newDeviceList != null)
                {
                    newDeviceList.Clear();
                }
                // Class-GUID filter used by OnOSDeviceChange. When it has entries, only device
                // changes whose GUID it contains are handled.
                _mbDeviceChangeFilterData = new OSDeviceChangeFilterData(EnumMediaType.MobileData);
                _mbDeviceChangeFilterData.LoadData();
                // Starts false so any early return or exception below reports the feature as
                // unavailable.
                _isTWWAAvailable = false;
                ConflictingAppController conflictingAppController = new ConflictingAppController();
                conflictingAppController.StopConflictingApplications();
                //create logs directory under common app data
                logDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "NGC\\Logs");
                detectedDeviceList = new List<MBDeviceInfo>();
                adaptersOpened = new Dictionary<AdapterId, MBAdapter>();

                string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string twwaDLL = dir + '\\' + "TWWA.dll";

                // Without TWWA.dll next to this assembly, Initialize returns false here. The
                // finally block still sets initializingInstance.
                if (!File.Exists(twwaDLL))
                {
                    _log.Error("renneVio: TWWA library not found, mobile broadband feature is unavailable");
                    return _isTWWAAvailable;
                }
                //load APN database
                LoadAPNFiles();
                // A fresh dictionary is needed here because LoadAPNDirectoryFiles returns without
                // loading anything while _apnDirectories is null.
                _apnDirectories = new Dictionary<int, ApnXMLFile>();

                if (_configuration != null)
                    LoadAPNDirectoryFiles(_configuration.GetAPNDirectories());

                _log.Info("renneVio: loading TWWA..");
                TwwaReasonCodeEnum ret;
                // Creates the TWWA instance with its log file. A failure here only skips setting
                // the debug level; the TWWA calls below still run.
                ret = ManagedTWWAWrapper.Create(Path.Combine(logDirectory, "twwa.log"));
                if (ret != TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    _log.Error("renneVio: Could not create twwa.log");
                }
                else
                {
                    // Same level mapping as OnSetLogLevel, applied to the log level configured at
                    // start-up.
                    ushort level = 0x0;
                    switch (AppLog.Config.LogLevel)
                    {
                        case LogLevel.OFF:
                            level = 0;
                            break;
                        case LogLevel.DEBUG:
                            level = 14;
                            break;

                        case LogLevel.INFO:
                            level = 13;
                            break;

                        case LogLevel.VERBOSE:
                            level = 15;
                            break;
                    }
                    ret = ManagedTWWAWrapper.SetDebugLevel(level);
                    if (ret != TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        _log.Error("renneVio: could not set the log level");
                    }
                }

                ret = ManagedTWWAWrapper.EnableMBLiteLogging(logDirectory);
                if (ret  != TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    _log.Error("renneVio: Could not create MBLite.log");
                }
                //Set Diagnostic log for Device Detection and Connect
                ret = ManagedTWWAWrapper.SetDiagnosticLog(Path.Combine(logDirectory,
                    "renneVioDiagnostics.log"),
                    15u);
                
                // Diagnostic logging for detection and connect is requested at level 15u. A
                // failure is logged with its numeric reason and initialization continues.
                if (ret != TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    _log.Error("renneVio: Could not create renneVioDiagnostics.log. Failure reason: {0}", (int)ret);
                }
                // The file name depends on the OS version; see GetDeviceDatabaseFileName.
                string deviceDbFile = GetDeviceDatabaseFileName();
                if (string.IsNullOrEmpty(deviceDbFile))
                {
                    // not expected. TWWA.dll should be there and device DB should also be there.
                    throw new MBException(MBReasonCodeEnum.TWWA_DEVICE_DB_NOT_FOUND, "TWWA Device DB file Not found");
                }

                String odfPath = ActivePath.GetActiveProfilePath();
                _log.Info("renneVio: setting ODF path {0}", odfPath);
                // The ODF path is set only when the active profile provides one. A failure is
                // logged and initialization continues.
                if (!string.IsNullOrEmpty(odfPath))
                {
                    ret = ManagedTWWAWrapper.SetODFDatabasePath(odfPath);
                    if (ret != TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        _log.Error("renneVio: Could not set ODFDatabasePath. Failure reason: {0}", (int)ret);
                    }
                }
                // The delegate is kept in a field, so this singleton holds a reference to it after
                // registration and not only during the call. The mask asks for cause codes, device
                // status and broadband connection state.
                MBSSCallbackDelegateFunc = null;
                MBSSCallbackDelegateFunc = new MBSSNotificationDelegate(MBSSCallbackFunc);
                ret = ManagedTWWAWrapper.RegisterCallback(ENUM_CB_DATA_TYPE.CB_DATA_TYPE_MBSS_CAUSECODE |
                                                          ENUM_CB_DATA_TYPE.CB_DATA_TYPE_DEVICE_STATUS_INFO |
                                                          ENUM_CB_DATA_TYPE.CB_DATA_TYPE_CONN_BROADBAND, MBSSCallbackDelegateFunc);
                if (ret != TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    _log.Error("renneVio: Registering CallBack function Failure reason: {0}", ret.ToString());
                }
                _log.Info("renneVio: Registering CallBack function for Device arrival, Removal & CauseCode");
                // This is the one TWWA step whose failure aborts Initialize: the MBException is
                // caught below, and Initialize returns false.
                ret = ManagedTWWAWrapper.LoadDeviceDatabase(Path.Combine(dir, deviceDbFile));
                
                if (ret != TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    throw new MBException(ret);
                }
                _log.Info("renneVio: Loading Device Database file {0}", deviceDbFile);

                //LoadConnectoidDatabase
                ret = ManagedTWWAWrapper.LoadConnectoidDatabase(Path.Combine(logDirectory, "ConnectoidDB.xml"));
                if (ret != TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    _log.Error("renneVio: Could not load ConnectoidDB.xml");
                }

                // Registers for device notifications with a zero handle; Dispose unregisters with
                // the same value.
                ret = ManagedTWWAWrapper.RegisterDeviceNotification(System.IntPtr.Zero);
                if (ret != TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    _log.Error("renneVio: Failed to register for notification");
                }

                // Must be true before InitDeviceDetection, which otherwise returns without
                // starting the scan thread.
                _isTWWAAvailable = true;
                try
                {
                    _log.Info("renneVio: Starting device detection");

                    // Errors while starting detection are logged but leave the result true.
                    InitDeviceDetection();
                }
                catch (Exception e)
                {
                    _log.Error(e);
                }
                _log.Info("renneVio: MBHelpher initialized");
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                // Any exception above, including the MBException for a failed device database
                // load, reports the feature as unavailable.
                _isTWWAAvailable = false;
            }
            finally
            {
                initializingInstance.Set();
            }
            return _isTWWAAvailable;
        }
        
        /// <summary>
        /// Sends notification events, here the cause codes from the TWWA callback, through the
        /// mobility engine dispatcher.
        /// </summary>
        void SendNotificationEvents(AbstractNotificationEvents evt)
        {
            _log.Info("renneVio: Sending Notification Event");
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        /// <summary>
        /// Receives TWWA notifications registered in Initialize. cb_data points at a structure
        /// whose type depends on cb_data_type, and PtrToStructure copies it out. Device arrivals
        /// and removals only call ReScanMBDevices, so the device lists are rebuilt on the scan
        /// thread and not in this callback.
        /// </summary>
        public int MBSSCallbackFunc(ref ST_CALLBACK_DATA stCallbackData)
        {
            _log.Info("renneVio: MBSS Callback received with type: {0}", stCallbackData.cb_data_type);
            switch (stCallbackData.cb_data_type)
            {
                case ENUM_CB_DATA_TYPE.CB_DATA_TYPE_MBSS_CAUSECODE:
                    // Restricted codes are keyed by cause type as a decimal string, and each list
                    // holds cause codes as decimal strings. Example: type 2 with code 33 looks up
                    // key "2". If that list contains "33", the code is dropped; otherwise it is
                    // sent only when DisplayCausecodesAllowed is true.
                    Dictionary<string, List<string>> RestrictedCauseCodesList = Instance.GetRestrictedCauseCodesList();
                    
                    TWWACAUSECODES CauseCodedata = (TWWACAUSECODES)Marshal.PtrToStructure(stCallbackData.cb_data, typeof(TWWACAUSECODES));
                    _log.Info("renneVio: Callback with Causecode data received. Cause code: {0}, Cause code type: {1}", CauseCodedata.nCauseCode, (int)CauseCodedata.nCauseType);
                    MBSSCauseCodes mbsscauseCodeseEvent = new MBSSCauseCodes();
                    mbsscauseCodeseEvent.CauseCode = CauseCodedata.nCauseCode.ToString();
                    mbsscauseCodeseEvent.Category = ((int)CauseCodedata.nCauseType).ToString();
                    List<string> CodesList = new List<string>();
                    if (RestrictedCauseCodesList != null)
                    {
                        // When the type has a restricted list, the case ends inside this block.
                        // The send after the block runs only for types without an entry.
                        if (RestrictedCauseCodesList.TryGetValue(((int)CauseCodedata.nCauseType).ToString(), out CodesList))
                        {
                            if (CodesList.Contains(mbsscauseCodeseEvent.CauseCode))
                            {
                                _log.Info("renneVio: Restricted cause code received: {0}, this will not be passed to UI", mbsscauseCodeseEvent.CauseCode);
                                break;
                            }
                            else if (Instance.DisplayCausecodesAllowed())
                            {
                                SendNotificationEvents(mbsscauseCodeseEvent);
                                _log.Info("renneVio: MBSSCauseCodes notification event sent to Device API layer with Cause code: {0}", mbsscauseCodeseEvent.CauseCode);
                            }
                            break;
                        }
                    }
                    // Reached when no restriction list is configured or the list has no entry for
                    // this cause type.
                    if (Instance.DisplayCausecodesAllowed())
                    {
                        SendNotificationEvents(mbsscauseCodeseEvent);
                        _log.Info("renneVio: MBSSCauseCodes notification event sent to Device API layer with Cause code: {0}", mbsscauseCodeseEvent.CauseCode);
                    }
                    break;

                case ENUM_CB_DATA_TYPE.CB_DATA_TYPE_CONN_BROADBAND:
            
                    TWWACONNECTIONSTATE conState = (TWWACONNECTIONSTATE)Marshal.PtrToStructure(stCallbackData.cb_data, typeof(TWWACONNECTIONSTATE));
                    // cbSize is compared with the managed size of the structure to detect a layout
                    // mismatch. The result is only logged.
                    if (conState.cbSize != Marshal.SizeOf(typeof(TWWACONNECTIONSTATE)))
                    {
                        _log.Error("renneVio: MBSSCallback callback data corrupted");
                    }
                    break;
                // Copies the connection error. For the current device, ErrorCode is stored on its
                // adapter as ConnectionFailureReasonCode. For CT_MBSS connections the profile
                // cause code and error are dispatched first.
                case ENUM_CB_DATA_TYPE.CB_DATA_TYPE_CONN_ERRCODE:
                    _log.Info("renneVio: CB_DATA_TYPE_CONN_ERRCODE  corrupted");
                    TWWACONNECTERROR conError = (TWWACONNECTERROR)Marshal.PtrToStructure(stCallbackData.cb_data, typeof(TWWACONNECTERROR));
                    MBDeviceInfo currentDeviceInfo = MBAdapter.GetCurrentDeviceInUse();
                    if(currentDeviceInfo!=null && currentDeviceInfo.Id != null)
                    {
                        MBAdapter adapter =adaptersOpened[currentDeviceInfo.Id];
                        if (conError.connectionType == ConnectionType.CT_MBSS)
                        {
                            TWWACAUSECODES profileCauseCode = conError.causeCode;
                            MBSSProfileCauseCodes mbssprofilecausecodes = new MBSSProfileCauseCodes();
                            mbssprofilecausecodes.CauseCode = profileCauseCode.nCauseCode.ToString();
                            mbssprofilecausecodes.Category = ((int)profileCauseCode.nCauseType).ToString();
                            mbssprofilecausecodes.Error = (int)(conError.ErrorCode);
                            SendNotificationEvents(mbssprofilecausecodes);
                            _log.Info("renneVio: conError.ErrorCode{0} ConnectionFailureReasonCode  {1}", conError.ErrorCode, conError.causeCode.nCauseCode);

                        }
                        adapter.ConnectionFailureReasonCode = (int)(conError.ErrorCode);
                        _log.Info("renneVio: conError.ErrorCode{0} ConnectionFailureReasonCode  {1}", conError.ErrorCode, adapter.ConnectionFailureReasonCode);
                    }
                    
                    break;
                case ENUM_CB_DATA_TYPE.CB_DATA_TYPE_DEVICE_STATUS_INFO:
                    TWWADEVICESTATEINFO deviceState = (TWWADEVICESTATEINFO)Marshal.PtrToStructure(stCallbackData.cb_data, typeof(TWWADEVICESTATEINFO));
                    // The size check guards against a layout mismatch. Data that fails it is only
                    // logged, and no rescan follows.
                    if(deviceState.cbSize == Marshal.SizeOf(typeof(TWWADEVICESTATEINFO)))
                    {
                        if (deviceState.nDeviceState == (uint)DEVICESTATEINFO.DEVICE_ARRIVED)
                        {
                            _log.Info("renneVio: Callback: Device arrived: {0}", deviceState.deviceInfo.szModel);
                        }
                        else if (deviceState.nDeviceState == (uint)DEVICESTATEINFO.DEVICE_REMOVED)
                        {
                            _log.Info("renneVio: Callback: Device removed: {0}", deviceState.deviceInfo.szModel);
                        }

                        if (MBHelper._sleep_hibernate_event == false)
                        {
                            //if device arrives the device should be scanned, but not if the system
                            //is resuming from sleep or hibernate.  The device scan should be done
                            //from the RefreshDevices method called when the ResumeAutomatic event is triggered.
                            if (deviceState.nDeviceState == (uint)DEVICESTATEINFO.DEVICE_REMOVED)
                            {
                                //Take a snapshot of adaptersOpened before ejecting, since the removal
                                //handling may modify the dictionary while we iterate.
                                Dictionary<AdapterId, MBAdapter> clonedAdapters = new Dictionary<AdapterId, MBAdapter>(adaptersOpened);
                                MBDeviceInfo twwaDevice;
                                foreach (KeyValuePair<AdapterId, MBAdapter> item in clonedAdapters)
                                {
                                    //Find the device removed in TWWA device list
                                    if (item.Value != null)
                                    {
                                        try
                                        {
                                            // LookforDeviceByID throws ArgumentException when the
                                            // adapter's device is no longer in detectedDeviceList.
                                            // The catch logs it, and the loop goes on to the next
                                            // adapter.
                                            twwaDevice = LookforDeviceByID(item.Value.DeviceInfo.Id);
                                            // An adapter is ejected only when its detected device
                                            // has the removed model and flags[0] equal to
                                            // DEVICE_READY. The break means only the first such
                                            // adapter is handled.
                                            if (twwaDevice != null && twwaDevice.Model == deviceState.deviceInfo.szModel && twwaDevice.nFlags[0] == (uint)DEVICESTATEINFO.DEVICE_READY)
                                            {
                                                _log.Info("renneVio: Calling EjectDevice for Id: {0}", item.Value.DeviceInfo.Id);
                                                item.Value.StopAllThreads();
                                                EjectDevice(item.Value.DeviceInfo);
                                                // Marks the rescan as removal-driven, so
                                                // RefreshDeviceList makes one detection attempt
                                                // instead of three.
                                                bScanByDeviceRemoval = true;
                                                ReScanMBDevices();
                                                break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            _log.Error("renneVio: Exception in Device removal {0}", ex.Message);
                                        }   
                                    }
                                }
                            }
                            else if (deviceState.nDeviceState == (uint)DEVICESTATEINFO.DEVICE_ARRIVED)
                            {
                                // Arrival rescans get the full three attempts, with 5000 ms waits,
                                // for the new device to show up.
                                bScanByDeviceRemoval = false;
                                ReScanMBDevices();
                            }
                        }
                    }
                    else
                    {
                        _log.Error("renneVio: MBSSCallbackFunc corrupted callbackdata");
                    }
                    break;
            }
            return MBSS_CALLBACK_SUCESSFUL;
        }
    #region PublicMethods
        /// <summary>
        /// Set APN list retrieved from AppPolicy
        /// </summary>
        public static void SetMBConfigurationParams(MBConfigInfo mbConfInfo)
        {
            lock (_configLock)
            {
                _configuration = mbConfInfo;
            }
        }

        /// <summary>
        /// retrieved the stored connection APN list
        /// </summary>
        /// <returns></returns>
        public static MBConfigInfo GetMBConfigurationParams()
        {
            return _configuration;
        }

        /// <summary>
        /// 
        /// </summary>
        public void ReloadMBConfig()
        {
            // Rebuilds the APN directories from the current configuration. Any exception is
            // swallowed. Because loading clears the dictionary first, a failed load can leave the
            // APN lookups with no directories at all.
            lock (_configLock)
            {
                try
                {
                    if(_apnDirectories == null)
                        _apnDirectories = new Dictionary<int, ApnXMLFile>();

                    if(_configuration != null)
                        LoadAPNDirectoryFiles(_configuration.GetAPNDirectories());
                
                }
                catch (Exception)
                {
                }
            }

        }
        /// <summary>
        /// 
        /// </summary>
        public bool IsSMSEnabled()
        {
            // Each Is*Allowed accessor below returns false when no configuration is stored, and it
            // logs its answer on every call.
            lock (_configLock)
            {
                if (_configuration != null)
                {
                    if (_configuration.IsSMSAllowed)
                    {
                        _log.Info("renneVio: IsSMSAllowed: True");
                        return true;
                    }
                    _log.Info("renneVio: IsSMSAllowed: False");
                    return false;
                }
                _log.Info("renneVio: IsSMSAllowed: False");
                return false;
            }
        }

        public bool IsMEPUnlockEnabled()
        {
            lock (_configLock)
            {
                if (_configuration != null)
                {
                    if (_configuration.IsMEPUnlockAllowed)
                    {
                        _log.Info("renneVio: IsMEPUnlockAllowed: True");
                        return true;
                    }
                    _log.Info("renneVio: IsMEPUnlockAllowed: False");
                    return false;
                }
                _log.Info("renneVio: IsMEPUnlockAllowed: False");
                return false;
            }
        }

        public bool IsRoamingAllowed(ref EnumMBNetworkScanType roamingClass)
        {
            lock (_configLock)
            {
                if (_configuration != null)
                {
                    // roamingClass is written only when roaming is allowed; otherwise the caller's
                    // value is left unchanged.
                    if (_configuration.IsRoamingAllowed)
                    {
                        _log.Info("renneVio: IsRoamingAllowed: True");
                        roamingClass = _configuration.AllowedManualNetworks;
                        return true;
                    }
                    _log.Info("renneVio: IsRoamingAllowed: False");
                    return false;
                }
                _log.Info("renneVio: IsRoamingAllowed: False");
                return false;
            }
        }

        /// <summary>
        /// Also called for each cause-code callback, so every such callback writes a log line here.
        /// </summary>
        public bool DisplayCausecodesAllowed()
        {
            lock (_configLock)
            {
                if (_configuration != null)
                {
                    if (_configuration.DisplayCausecodesAllowed)
                    {
                        _log.Info("renneVio: DisplayCausecodesAllowed: True");
                        return true;
                    }
                    _log.Info("renneVio: DisplayCausecodesAllowed: False");
                    return false;
                }
                _log.Info("renneVio: DisplayCausecodesAllowed not provided in config, setting it to false");
                return false;
            }
        }

        public Dictionary<string, List<string>> GetRestrictedCauseCodesList()
        {
            // Starts empty, so callers can read Count when no configuration is stored. With a
            // configuration, the result is whatever GetRestrictedCausecodeList returns.
            Dictionary<string, List<string>> causeCodes = new Dictionary<string, List<string>>();
            lock (_configLock)
            {
                if (_configuration != null)
                {
                    causeCodes = _configuration.GetRestrictedCausecodeList();
                    _log.Info("renneVio: Restricted causecodes count {0}", causeCodes.Count);
                    return causeCodes;
                }
            }
            return causeCodes;
        }

        public bool IsBandSelectionAllowed()
        {
            lock (_configLock)
            {
                if (_configuration != null)
                {
                    if (_configuration.IsBandSelectionAllowed)
                    {
                        _log.Info("renneVio: IsBandSelectionAllowed: True");
                        return true;
                    }
                    _log.Info("renneVio: IsBandSelectionAllowed: False");
                    return false;
                }
                _log.Info("renneVio: IsBandSelectionAllowed: False");
                return false;
            }
        }

        public EnumBandType GetPreferredBand()
        {
            lock (_configLock)
            {
                if (_configuration != null)
                {
                    EnumBandType bandType = _configuration.GetPreferredBand();
                    _log.Info("renneVio: Preferred Band: {0}", bandType.ToString());
                    return bandType;
                }
                // Without a configuration the band falls back to RADIOBAND_AUTO. The bearer and
                // radio accessors below fall back to TYPE_AUTOMATIC and On.
                _log.Info("renneVio: Preferred Band: Automatic");
                return EnumBandType.RADIOBAND_AUTO;
            }
        }

        public bool IsBearerSelectionAllowed()
        {
            lock (_configLock)
            {
                if (_configuration != null)
                {
                    if (_configuration.IsBearerSelectionAllowed)
                    {
                        _log.Info("renneVio: IsBearerSelectionAllowed: True");
                        return true;
                    }
                    _log.Info("renneVio: IsBearerSelectionAllowed: False");
                    return false;
                }
                _log.Info("renneVio: IsBearerSelectionAllowed: False");
                return false;
            }
        }

        public bool IsMBRadioSelectionAllowed()
        {
            lock (_configLock)
            {
                if (_configuration != null)
                {
                    if (_configuration.IsMBRadioSelectionAllowed)
                    {
                        _log.Info("renneVio: IsMBRadioSelectionAllowed: True");
                        return true;
                    }
                    _log.Info("renneVio: IsMBRadioSelectionAllowed: False");
                    return false;
                }
                _log.Info("renneVio: IsMBRadioSelectionAllowed: False");
                return false;
            }
        }

        public EnumBearerType GetPreferredBearer()
        {
            lock (_configLock)
            {
                if (_configuration != null)
                {
                    EnumBearerType bearerType = _configuration.GetPreferredBearer();
                    _log.Info("renneVio: Preferred Bearer: {0}", bearerType.ToString());
                    return bearerType;
                }
                _log.Info("renneVio: Preferred Bearer: Automatic");
                return EnumBearerType.TYPE_AUTOMATIC;
            }
        }
        public EnumRadioState GetPreferredMBRadio()
        {
            lock (_configLock)
            {
                if (_configuration != null)
                {
                    EnumRadioState radioState = _configuration.GetPreferredMBRadio();
                    _log.Info("renneVio: Preferred Radio: {0}", radioState.ToString());
                    return radioState;
                }
                _log.Info("renneVio: Preferred Radio: Automatic");
                return EnumRadioState.On;
            }
        }
        public NetworkModesEnum GetPreferredNetworkScanMode(out String networkNumber)
        {
            lock (_configLock)
            {
                // networkNumber stays empty unless the configuration fills it. Every scan mode
                // other than Manual maps to AUTOMATIC.
                EnumMBNetworkScanMode scanmode = EnumMBNetworkScanMode.Automatic;
                networkNumber = String.Empty;
                if (_configuration != null)
                {
                    scanmode = _configuration.GetPreferredNetworkScanMode(out networkNumber);
                }
                _log.Info("renneVio: Preferred Scan Mode: {0}", scanmode.ToString());
                switch (scanmode)
                {
                    case EnumMBNetworkScanMode.Automatic:
                    return NetworkModesEnum.AUTOMATIC;
                    case EnumMBNetworkScanMode.Manual:
                        return NetworkModesEnum.MANUAL;
                    default:
                        return NetworkModesEnum.AUTOMATIC;
                }
            }
        }

        /// <summary>
        /// Loads APN.INI from the assembly directory. When the file is missing, apnIniFile becomes
        /// null and the method returns false, which Initialize ignores. Other exceptions propagate
        /// to Initialize's catch.
        /// </summary>
        private bool LoadAPNFiles()
        {
            bool loadStatus = true;
            //make sure the APN ini file exists in the RenneVio assembly directory
            String dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            _log.Info("renneVio: loading APN..");
            try
            { apnIniFile = new ApnIniFile(Path.Combine(dir,"APN.INI")); }
            catch (ApnFileNotFoundException e)
            {
                _log.Info(e.ToString());
                _log.Info("renneVio: APN was not found, continue");
                apnIniFile = null;
                loadStatus = false;
            }
            return loadStatus;
        }

        /// <summary>
        /// Rebuilds _apnDirectories from the configured directories. Each entry with a file name is
        /// loaded and gets the next id starting at 1, so entries A, one with an empty name, and B
        /// become ids 1 and 2. Returns true when at least one file loaded.
        /// </summary>
        private bool LoadAPNDirectoryFiles(Dictionary<string, MBNetworkDirectory> directories)
        {
            int idNumber = 1;
            bool bfileLoaded = false;
            _log.Info("renneVio: Loading APN Directories..");
            Dictionary<int, ApnXMLFile> apnDirList = new Dictionary<int, ApnXMLFile>();
            if (_apnDirectories == null)
                return false;

            // Clearing first means a null directory map or a missing file leaves no directories
            // loaded. The dictionary is replaced with the new one only after every file has
            // loaded.
            _apnDirectories.Clear();
            if (directories == null)
                return false;

            foreach (KeyValuePair<String, MBNetworkDirectory> entry in directories)
            {
                MBNetworkDirectory dir = entry.Value;
                if (!string.IsNullOrEmpty(dir.DirectoryFileName))
                {
                    try
                    {
                        ApnXMLFile xmldir = new ApnXMLFile(dir.DirectoryFileName, dir.AccountName, entry.Key, dir.DirectoryIcon);
                        if (!apnDirList.ContainsKey(idNumber))
                        {
                            bfileLoaded = true;
                            apnDirList.Add(idNumber, xmldir);
                            idNumber++;
                        }

                    }
                    catch (ApnFileNotFoundException e)
                    {
                        _log.Info(e.ToString());
                        // One missing file aborts the whole load and returns false. Files already
                        // loaded into apnDirList are discarded.
                        _log.Info("renneVio: APN file {0} was not found, Abort", dir.DirectoryFileName);
                        return false;
                    }
                }
            }
            _apnDirectories = apnDirList;
            return bfileLoaded;
        }
        
        /// <summary>
        /// Device database file name for the running OS version
        /// </summary>
        private string GetDeviceDatabaseFileName()
        {
            // on vista, there is a different XML!
            String fileName = DEFAULT_DEVICE_DATABASE_FILE;

            try
            {
                // Selection on Win32NT by Environment.OSVersion: 5.0 gives the Win2K file, 5.1 the
                // default, 6.0 the Vista file, and 6.1 or 6.2 the Win7 file. Any other platform or
                // version, such as 6.3 or major 10, keeps the default. An exception also falls
                // back to the default, so the result is never empty.
                OperatingSystem osInfo = Environment.OSVersion;
                PlatformID id = osInfo.Platform;

                switch (id)
                {
                    case System.PlatformID.Win32NT:
                        switch (osInfo.Version.Major)
                        {
                            case 5:
                                if (osInfo.Version.Minor == 0)
                                {
                                    fileName = WIN_2K_DEVICE_DATABASE_FILE;
                                }
                                else if (osInfo.Version.Minor == 1)
                                {
                                    fileName = DEFAULT_DEVICE_DATABASE_FILE;
                                }
                                break;
                            case 6:
                                switch (osInfo.Version.Minor)
                                {
                                    case 0:
                                        fileName = WIN_VISTA_DEVICE_DATABASE_FILE;
                                        break;
                                    case 1:
                                        fileName = WIN_7_DEVICE_DATABASE_FILE;
                                        break;
                                    case 2:
                                        fileName = WIN_7_DEVICE_DATABASE_FILE;
                                        break;
                                }
                                break;
                        }
                        break; // PlatformID.Win32NT
                }
            }
            catch (Exception )
            {
                fileName = DEFAULT_DEVICE_DATABASE_FILE;
            }
            return fileName;
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// 
        /// </summary>
        public void InitDeviceDetection()
        {
            // Does nothing until Initialize has made TWWA available.
            if (!_isTWWAAvailable)
            {
                _log.Info("renneVio: TWWA is unavailable, do nothing and exit");
                return;
            }
            // OS device events go to OnOSDeviceChange, which filters them and calls
            // ReScanMBDevices.
            DeviceWatcher.Instance.DeviceChangeEvent += new DeviceEventHandler(OnOSDeviceChange);

            // Created before the thread starts, because DeviceScanThreadFunction puts it in its
            // wait array right away.
            osDeviceChange = new AutoResetEvent(false);
            deviceScanThread = ManagedThread.CreateThread("MBHelper", DeviceScanThreadEntry);
            deviceScanThread.Start();
            // Starts the RefreshMBDevices throttle window at the first scan.
            _lastDeviceRefreshTime = DateTime.Now;
        }

        /// <summary>
        /// Clears all device and adapter state and starts a new scan thread without reloading TWWA.
        /// toStopAllThreads must be reset first, or the new thread would exit at once.
        /// InitDeviceDetection still returns early when TWWA is unavailable.
        /// </summary>
        public void RestartMBFunctionality()
        {
            if(detectedDeviceList !=null)
                lock (_syncRoot)
                {
                    detectedDeviceList.Clear();
                }
            else
                detectedDeviceList = new List<MBDeviceInfo>();

            if(adaptersOpened !=null)
                adaptersOpened.Clear();
            else
                adaptersOpened = new Dictionary<AdapterId, MBAdapter>();

            if (oldDeviceList != null)
            {
                oldDeviceList.Clear();
            }

            if (newDeviceList != null)
            {
                newDeviceList.Clear();
            }
            toStopAllThreads.Reset();
            InitDeviceDetection();
        }

        /// <summary>
        /// 
        /// </summary>
        public void ShutDownMBFunctionality()
        {
            if (!_isTWWAAvailable)
            {
                _log.Info("renneVio: TWWA is unavailable, do nothing and exit");
                return;
            }
            try
            {
                _log.Info("renneVio: Shutting down MB functionality");
                // Signals the scan thread and any retry wait to stop, then polls every 100 ms
                // until the thread exits. There is no timeout, so a long RefreshDeviceList delays
                // shutdown.
                toStopAllThreads.Set();

                while (deviceScanThread != null && deviceScanThread.IsAlive)
                {
                    Thread.Sleep(100);
                }

                DeviceWatcher.Instance.DeviceChangeEvent -= new DeviceEventHandler(OnOSDeviceChange);
                AppLog.UnregisterConfigWather(OnSetLogLevel);

                ManagedTWWAWrapper.CancelConnect();
                ManagedTWWAWrapper.CancelDeviceQuery();

                // Iterates over a copy, because EjectDevice removes entries from adaptersOpened.
                Dictionary<AdapterId, MBAdapter> clonedAdapters = new Dictionary<AdapterId, MBAdapter>(adaptersOpened);
                foreach (KeyValuePair<AdapterId, MBAdapter> item in clonedAdapters)
                {
                    if (item.Value != null && item.Value.IsDevicePresent)
                    {
                        EjectDevice(item.Value.DeviceInfo);
                    }
                }
                Thread.Sleep(200);
                _log.Info("renneVio:Shutdown successfully");
            }
            catch (Exception e)
            {
                _log.Error("renneVio: Exception at ShutDownMBFunctionality: {0}", e.Message);
            }
        }
        /// <summary>
        /// not expected to throw! log errors on all possible exceptions
        /// </summary>
        public void Dispose()
        {
            _log.Info("renneVio: Calling MBHelper:Dispose");
            // Blocks until Initialize has finished. initializingInstance starts unsignaled and
            // only Initialize sets it, so a Dispose before any Initialize waits until one
            // completes.
            this.initializingInstance.WaitOne();
            toStopAllThreads.Set();

            while (deviceScanThread != null && deviceScanThread.IsAlive)
            {
                Thread.Sleep(100);
            }

            DeviceWatcher.Instance.DeviceChangeEvent -= new DeviceEventHandler(OnOSDeviceChange);
            ManagedTWWAWrapper.CancelConnect();
            ManagedTWWAWrapper.CancelDeviceQuery();
            MBSSNotificationDelegate MBSSCallbackDelegateFunc= null;
            _log.Info("renneVio: Unregistering callback for device state Info");
            TwwaReasonCodeEnum ret = ManagedTWWAWrapper.RegisterCallback(ENUM_CB_DATA_TYPE.CB_DATA_TYPE_MBSS_CAUSECODE |
                                                                         ENUM_CB_DATA_TYPE.CB_DATA_TYPE_DEVICE_STATUS_INFO |
                                                                         ENUM_CB_DATA_TYPE.CB_DATA_TYPE_CONN_BROADBAND, MBSSCallbackDelegateFunc);
            if (ret != TwwaReasonCodeEnum.TWWA_SUCCESS)
            {
                _log.Error("renneVio: Unregister callback for device state Info failed with error {0}", ret);
            }

            lock (_syncRoot)
            {
                try
                {
                    //stop thread & shut down TWWA
                    Dictionary<AdapterId, MBAdapter> clonedAdapters = new Dictionary<AdapterId, MBAdapter>(adaptersOpened);
                    // Every adapter is closed if present, stopped and disposed. Their devices are
                    // gathered into one DeviceRemoved event, raised after the loop.
                    DeviceEventArgEx e = new DeviceEventArgEx();
                    foreach (KeyValuePair<AdapterId, MBAdapter> item in clonedAdapters)
                    {
                        if (item.Value != null)
                        {
                            _log.Error("renneVio: calling StopAllThreads");
                            if (item.Value.IsDevicePresent)
                            {
                                CloseDevice(item.Value);
                            }
                            item.Value.StopAllThreads();
                            item.Value.Dispose();
                            e.DeviceEvent = EnumDeviceEvent.DeviceRemoved;
                            e.DeviceInfo.Add(item.Value.DeviceInfo);
                        }
                    }
                    if (deviceChangeNotification != null)
                    {
                        deviceChangeNotification(e);
                    }
                }
                catch (Exception e)
                {
                    _log.Error("renneVio: Exception uninitializing TWWA: {0}", e.ToString());
                }
                // These steps come after the try, so they run even if closing an adapter threw.
                // They end with TWWA destroyed and _isTWWAAvailable false.
                MBAdapter.ResetCurrentDeviceInUse();
                if (oldDeviceList != null) oldDeviceList.Clear();
                if (newDeviceList != null) newDeviceList.Clear();
                ManagedTWWAWrapper.UnRegisterDeviceNotification(System.IntPtr.Zero);
                ret = ManagedTWWAWrapper.Destroy();
                if (ret != TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    _log.Error("renneVio: Failed to shutdown TWWA library, err:{0}", ret);
                }
                Thread.SpinWait(100);
                _isTWWAAvailable = false;
            }
        }

        /// <summary>
        /// scan devices, plug in newly arrived device, eject removed device,
        /// do connection mgmt on any changed device
        /// </summary>
        /// <returns></returns>
        public List<GenericDeviceInfo> GetDevices()
        {
            // Builds a new list of GenericDeviceInfo from GetMBDeviceList's snapshot, converting
            // each detected device in turn.
            lock (_syncRoot)
            {
                List<MBDeviceInfo> tempList;
                tempList = new List<MBDeviceInfo>();
                tempList = GetMBDeviceList();
                List<GenericDeviceInfo> genDeviceList = new List<GenericDeviceInfo>();
                foreach (MBDeviceInfo info in tempList)
                {
                    genDeviceList.Add(info);
                }
                return genDeviceList;
            }
        }

        /// <summary>
        /// Succeeds only for a device in detectedDeviceList, and genDeviceInfo receives a new
        /// MBDeviceInfo built from it. An unknown id makes LookforDeviceByID throw, and the method
        /// returns false.
        /// </summary>
        public bool CreateDevice(AdapterId id, ref GenericDeviceInfo genDeviceInfo)
        {
            lock (_syncRoot)
            {
                if (!_isTWWAAvailable)
                {
                    _log.Info("renneVio: TWWA is unavailable, do nothing and exit");
                    return false;
                }
                MBDeviceInfo mbdev;
                MBDeviceInfo mbDeviceInfo;
                try
                {
                    mbdev = LookforDeviceByID(id);
                    mbDeviceInfo = new MBDeviceInfo(mbdev);
                    genDeviceInfo = mbDeviceInfo;
                }
                catch (ArgumentException e)
                {
                    _log.Error("renneVio: createDeviceFailed: {0}", e.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tears down the current device's adapter. A hard removal (the default) marks it absent,
        /// disposes it, drops it from adaptersOpened and raises DeviceRemoved and
        /// NetworkDeviceRemoved. A soft removal, used by OpenDevice when switching devices,
        /// disconnects and disposes but keeps the entry and raises nothing. Both leave no current
        /// device.
        /// </summary>
        public void RemoveCurrentDevice(bool bSoftRemoval = false)
        {
            if (adaptersOpened.Count > 0)
            {
                MBDeviceInfo currentDeviceInfo = new MBDeviceInfo();
                currentDeviceInfo = MBAdapter.GetCurrentDeviceInUse();
                if (currentDeviceInfo != null && currentDeviceInfo.Id != null && adaptersOpened.ContainsKey(currentDeviceInfo.Id))
                {
                    MBAdapter adapter = adaptersOpened[currentDeviceInfo.Id];
                    if (adapter != null)
                    {
                        if(bSoftRemoval == false)
                          adapter.SetDevicePresence(false);

                        try
                        {
                            // Disconnect errors are logged at info level, so the removal always
                            // goes on.
                            if (adapter.IsConnected())
                            {
                                adapter.Disconnect();
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Info(ex);
                        }
                        if (bSoftRemoval == true)
                        {
                            adapter.Dispose(false);
                        }
                        else
                        {
                            adapter.Dispose(false);
                            adaptersOpened.Remove(currentDeviceInfo.Id);
                            DeviceEventArgEx evt = new DeviceEventArgEx();
                            evt.DeviceEvent = EnumDeviceEvent.DeviceRemoved;
                            evt.DeviceInfo.Add(currentDeviceInfo);
                            if (deviceChangeNotification != null)
                            {   
                                deviceChangeNotification(evt);
                            }
                            _log.Info("renneVio: device removal, device ID:{0}, friendly name:{1}", currentDeviceInfo.DeviceID, currentDeviceInfo.FriendlyName);
                            SendEvent(new MBDevicePluggedEvent("NetworkDeviceRemoved", currentDeviceInfo.Id, currentDeviceInfo.FriendlyName));
                        }
                        MBAdapter.ResetCurrentDeviceInUse();
                    }
                }
            }
        }

        /// <summary>
        /// Disposes, unregisters and announces every listed device that has an adapter, except the
        /// current device. RefreshDeviceList removes the current device through RemoveCurrentDevice
        /// before calling this.
        /// </summary>
        public void SendRemoveDeviceNotificaton(List<MBDeviceInfo> removeDeviceList,bool bSoftRemoval = false)
        {
            if (adaptersOpened.Count > 0)
            {

                MBDeviceInfo currentDeviceInfo = new MBDeviceInfo();
                currentDeviceInfo = MBAdapter.GetCurrentDeviceInUse();
                foreach (MBDeviceInfo info in removeDeviceList)
                {
                    if (currentDeviceInfo != null && (currentDeviceInfo.Id != info.Id) && adaptersOpened.ContainsKey(info.Id))
                    {
                        MBAdapter adapter = adaptersOpened[info.Id];
                        if (adapter != null)
                        {
                            if (bSoftRemoval == false)
                                adapter.SetDevicePresence(false);

                            adapter.Dispose(false);
                            adaptersOpened.Remove(info.Id);

                            
                            DeviceEventArgEx evt = new DeviceEventArgEx();
                            evt.DeviceEvent = EnumDeviceEvent.DeviceRemoved;
                            evt.DeviceInfo.Add(info);
                            if (deviceChangeNotification != null)
                            {
                                deviceChangeNotification(evt);
                            }
                            _log.Info("renneVio: device removal, device ID:{0}, friendly name:{1}", info.DeviceID, info.FriendlyName);
                            SendEvent(new MBDevicePluggedEvent("NetworkDeviceRemoved", info.Id, info.FriendlyName));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Marks an existing adapter present again. When this device is preferred, IsPreferred is
        /// cleared on the current device object so only one device stays preferred. Then it raises
        /// DeviceArrived and dispatches NetworkDeviceArrived for this device.
        /// </summary>
        public void SendDeviceArrivalNotification(MBDeviceInfo deviceInfo)
        {
            MBAdapter adpt;
            if (adaptersOpened.ContainsKey(deviceInfo.Id))
            {
                adpt = adaptersOpened[deviceInfo.Id];
                if (adpt != null)
                {
                    adpt.SetDevicePresence(true);
                }
            }

                if (deviceInfo.IsPreferred)
                {
                    MBDeviceInfo temp = MBAdapter.GetCurrentDeviceInUse();
                    if (temp != null && temp.Id != null)
                        temp.IsPreferred = false;
                }
            DeviceEventArgEx evt = new DeviceEventArgEx();
            evt.DeviceEvent = EnumDeviceEvent.DeviceArrived;
            evt.DeviceInfo.Add(deviceInfo);
            if (deviceChangeNotification != null)
            {
                deviceChangeNotification(evt);
            }
            _log.Info("renneVio: device Arrival, device ID:{0}, friendly name:{1}", deviceInfo.DeviceID, deviceInfo.FriendlyName);
            SendEvent(new MBDevicePluggedEvent("NetworkDeviceArrived", deviceInfo.Id, deviceInfo.FriendlyName));
        }

        /// <summary>
        /// Raises one DeviceArrived event listing every device given, even an empty list;
        /// RefreshDeviceList sends an empty one when nothing is detected. NetworkDeviceArrived is
        /// dispatched at most once: for the last device whose adapter is preferred, and only if
        /// that device info is also marked preferred.
        /// </summary>
        public void SendMultipleDeviceArrivalNotifications(List<MBDeviceInfo> deviceInfoList)
        {
            DeviceEventArgEx evt = new DeviceEventArgEx();
            evt.DeviceEvent = EnumDeviceEvent.DeviceArrived;
            MBDeviceInfo MbDevInfo = null;
            MBAdapter adptr;
            GenericDeviceInfo genDevInfo;

            foreach (MBDeviceInfo info in deviceInfoList)
            {
                _log.Info("SendMultipleDeviceArrivalNotifications, device ID:{0}, friendly name:{1}, IsPreferred {2}", info.DeviceID, info.FriendlyName, info.IsPreferred);

                if (adaptersOpened.ContainsKey(info.Id))
                {
                    adptr = adaptersOpened[info.Id];
                    if (adptr != null)
                    {
                        adptr.SetDevicePresence(true);
                    }
                    if (adptr.IsPreferred)
                    {
                        MbDevInfo = info;
                    }
                }
                genDevInfo = new GenericDeviceInfo();
                genDevInfo = info;
                evt.DeviceInfo.Add(genDevInfo);
            }
            if (deviceChangeNotification != null)
            {
                deviceChangeNotification(evt);
            }
           if(MbDevInfo != null && MbDevInfo.IsPreferred)  
           SendEvent(new MBDevicePluggedEvent("NetworkDeviceArrived", MbDevInfo.Id, MbDevInfo.FriendlyName));
        }

        /// <summary>
        /// 
        /// </summary>
        private void RefreshDeviceList()
        {
            // Runs on the scan thread. It detects with retries and publishes the result to
            // detectedDeviceList. With no devices it removes the current device; with one, that
            // device becomes preferred; with more, it compares them with the previous refresh and
            // picks a preferred device. Finally oldDeviceList becomes this refresh's list.
            _log.Info("renneVio:Entering RefreshDeviceList");
            MBAdapter prefAdapter = null;
            MBDeviceInfo prefDevice = new MBDeviceInfo();

            if (!_isTWWAAvailable)
            {
                _log.Info("renneVio: Exiting RefreshDeviceList, TWWA is unavailable, do nothing and exit");
                return;
            }

            // If sleepover, scan ports for 1 usb modem. Normal scan, scan for 3 times
            if (bScanByDeviceRemoval)
            {
                // A removal-driven scan makes one attempt, any other makes three.
                // bScanByDeviceRemoval is not reset here, so it holds until an arrival or a resume
                // clears it.
                nDeviceScanMaxRetry = 1;
            }
            else
            {
                nDeviceScanMaxRetry = 3;
            }
            int i = 0;

            this.newDeviceList.Clear();

            do
            {
                // Trace with 3 attempts: detection fails at i=0, i becomes 1, the loop waits 5000
                // ms on toStopAllThreads and tries again. After the third failure i is 3 and the
                // loop ends, after at most two waits. With 1 attempt, i becomes 1 and the loop
                // ends without waiting. A stop signal during a wait also ends the loop.
                this.newDeviceList = DetectDevices(PortTypeEnum.PCCARD_MODEM);
                if (newDeviceList.Count > 0)
                {
                    break;
                }
                i++;

            } while (i != nDeviceScanMaxRetry && (toStopAllThreads.WaitOne(DETECTDEVICE_SCAN_INTERVAL) == false && i < nDeviceScanMaxRetry));

            // Published before the comparison, so LookforDeviceByID, OpenDevice and EjectDevice
            // see this refresh's devices while notifications are being raised.
            lock (_syncRoot)
            {
                detectedDeviceList.Clear();
                detectedDeviceList.AddRange(newDeviceList);
            }
            _log.Info("renneVio: old device count:{0}, new device count {1}", oldDeviceList.Count, newDeviceList.Count);
            foreach (MBDeviceInfo dinfo in oldDeviceList)
            {
                _log.Info("renneVio: old device {0}", dinfo.Id);
            }
             foreach (MBDeviceInfo dinfo in newDeviceList)
            {
                _log.Info("renneVio: new device {0}", dinfo.Id);
            }

            // With nothing detected, the previous list is forgotten, the current device is
            // hard-removed and an empty DeviceArrived notification is sent.
            if (newDeviceList.Count == 0)
            {
                oldDeviceList.Clear();
                this.newDeviceList.Clear();
                lock (_syncRoot)
                {
                    detectedDeviceList.Clear();
                }
                MBDeviceInfo currentDeviceInfo = MBAdapter.GetCurrentDeviceInUse();
                if (currentDeviceInfo != null && currentDeviceInfo.Id != null)
                {
                    RemoveCurrentDevice(false);
                }
                List<MBDeviceInfo> deviceInfoList = new List<MBDeviceInfo>();
                SendMultipleDeviceArrivalNotifications(deviceInfoList);
                return;
            }
            // Lite range check: a DeviceID from 3001 to 4000 gets flags[0] DEVICE_READY_LITE,
            // which the multi-device selection below looks for first.
            foreach (MBDeviceInfo info in newDeviceList)
            {
                if (info.DeviceID > LITE_DEVICEID_LOWER_LIMIT && info.DeviceID <= LITE_DEVICEID_UPPER_LIMIT)
                {
                    info.nFlags[0] = (uint)DEVICESTATEINFO.DEVICE_READY_LITE;
                }
            }
            switch (newDeviceList.Count)
            {
                // A single detected device is always made preferred. If a different device was
                // current, that one is hard-removed first.
                case 1:
                    MBDeviceInfo currentDeviceInfo = MBAdapter.GetCurrentDeviceInUse();
                    if (currentDeviceInfo != null && currentDeviceInfo.Id != null)
                    {
                        if (currentDeviceInfo.Id != newDeviceList[0].Id)
                        {
                            RemoveCurrentDevice(false);
                            newDeviceList[0].IsPreferred = true;
                            SendDeviceArrivalNotification(newDeviceList[0]);
                        }
                        else
                        {
                            newDeviceList[0].IsPreferred = true;
                            SendDeviceArrivalNotification(newDeviceList[0]);
                        }
                    }
                    else
                    {
                        newDeviceList[0].IsPreferred = true;
                        SendDeviceArrivalNotification(newDeviceList[0]);
                    }
                    break;
                default:
                    List<MBDeviceInfo> deviceInfoList = new List<MBDeviceInfo>();
                    bool bNoProcessingRequired = false;
                        // Processing is skipped when the old and new lists have equal counts, hold
                        // the same Ids in both directions, and a current device exists.
                        if (oldDeviceList.Count == newDeviceList.Count)
                        {

                            bool bSame = true;
                            bool contains = true;
                            foreach (MBDeviceInfo olddevice in oldDeviceList)
                            {
                                if (newDeviceList.Find(newdevice => newdevice.Id == olddevice.Id) == null)
                                    contains = false;
                            }
                            foreach (MBDeviceInfo newdevice in newDeviceList)
                            {
                                if (oldDeviceList.Find(olddevice => olddevice.Id == newdevice.Id) == null)
                                    bSame = false;
                            }
                            if (bSame == true)
                            {
                                if (contains == true)
                                {
                                    currentDeviceInfo = MBAdapter.GetCurrentDeviceInUse();
                                    if (currentDeviceInfo != null && currentDeviceInfo.Id != null)
                                    {
                                        _log.Info("renneVio: old device list is same as new device list");
                                        bNoProcessingRequired = true;
                                    }
                                }
                            }
                        }
                        if (!bNoProcessingRequired)
                        {
                            List<MBDeviceInfo> notificationDeviceList = new List<MBDeviceInfo>();
                            // Removed devices are those in the previous list but not in this one;
                            // newly arrived devices are those in this list but not in the previous
                            // one. Both are matched by Id.
                            foreach (MBDeviceInfo mbDeviceInfo in oldDeviceList)
                            {
                                if (newDeviceList.Find(o => o.Id == mbDeviceInfo.Id) == null)
                                {
                                    notificationDeviceList.Add(mbDeviceInfo);
                                }
                            }

                            List<MBDeviceInfo> newlyArrivedDevices = new List<MBDeviceInfo>();
                            foreach (MBDeviceInfo mbDeviceInfo in newDeviceList)
                            {
                                if (oldDeviceList.Find(o => o.Id == mbDeviceInfo.Id) == null)
                                {
                                        newlyArrivedDevices.Add(mbDeviceInfo);
                                }
                            }
                            // If the current device is among the removed ones, it is hard-removed
                            // first. SendRemoveDeviceNotificaton then removes and announces the
                            // rest and skips the current device.
                            if (notificationDeviceList.Count > 0)
                            {
                                currentDeviceInfo = MBAdapter.GetCurrentDeviceInUse();
                                if (currentDeviceInfo != null && currentDeviceInfo.Id != null)
                                {
                                    MBDeviceInfo searchDevice = notificationDeviceList.Find(o => o.Id == currentDeviceInfo.Id);
                                    if (searchDevice != null)
                                    {
                                        RemoveCurrentDevice(false);
                                    }
                                }
                                SendRemoveDeviceNotificaton(notificationDeviceList,false);
                            }
                        
                            // The candidates for preference are the newly arrived devices, or
                            // every detected device when none is new.
                            if (newlyArrivedDevices.Count > 0)
                            {
                                deviceInfoList.AddRange(newlyArrivedDevices);
                            }
                            else
                            {
                                deviceInfoList.AddRange(newDeviceList);
                            }
                            currentDeviceInfo = MBAdapter.GetCurrentDeviceInUse();
                            if (currentDeviceInfo != null && currentDeviceInfo.Id != null)
                            {
                                // Exactly one DEVICE_READY candidate while a device is current
                                // counts as the same hardware if its model matches
                                // case-insensitively. It also counts as the same if the IMEI TWWA
                                // reports for it equals the current adapter's hardware serial
                                // number. Nothing is then re-selected.
                                if (deviceInfoList.Count == 1 && deviceInfoList[0].nFlags[0] == (uint)DEVICESTATEINFO.DEVICE_READY)
                                {
                                    if ((deviceInfoList[0]).Model.ToLower() == currentDeviceInfo.Model.ToLower())
                                    {
                                        _log.Info("renneVio: newly arrived WWAN device Model is same as current device Model. so no processing required");
                                        bNoProcessingRequired = true;
                                    }
                                    else
                                    {
                                        MBAdapter currentAdapter = adaptersOpened[currentDeviceInfo.Id];
                                        string newCurrentDeviceIMEI = currentAdapter.QueryHwSerialNumber();
                                        StringBuilder imei = new StringBuilder(260);
                                        TwwaReasonCodeEnum dataRet = ManagedTWWAWrapper.QueryIMEIByDeviceID(deviceInfoList[0].DeviceID, imei, 260, deviceInfoList[0].Model);
                                        if (dataRet == TwwaReasonCodeEnum.TWWA_SUCCESS && newCurrentDeviceIMEI.ToLower() == imei.ToString().ToLower())
                                        {
                                            _log.Info("renneVio: newly arrived WWAN device Model is IMEI as current device IMEI. so no processing required");
                                            bNoProcessingRequired = true;
                                        }
                                    }
                                }
                            }
                        }

                        if (!bNoProcessingRequired)
                        {
                            // External devices are preferred. All candidates are considered only
                            // when none of them is external.
                            List<MBDeviceInfo> filteredDevList = new List<MBDeviceInfo>();
                            foreach (MBDeviceInfo info in deviceInfoList)
                            {
                                if (info.IsExternal == true)
                                {
                                    filteredDevList.Add(info);
                                }
                            }
                            if (filteredDevList.Count == 0)
                            {
                                filteredDevList.AddRange(deviceInfoList);
                            }
                            bool bLiteDeviceFound = false;
                            bool bPartialCard = false;

                            // Selection order is a lite device, else a DEVICE_READY_UMTSORCDMA
                            // device, else the first filtered device. Within each pass, a device
                            // other than the current one wins; the current device stays in
                            // prefDevice only while the loop looks on. Example: current lite
                            // device L1, then new lite L2 in that order: prefDevice copies L1,
                            // then L2, and the loop breaks.
                            MBDeviceInfo prevDevice = MBAdapter.GetCurrentDeviceInUse();
                            foreach (MBDeviceInfo info in filteredDevList)
                            {
                                if ((info.DeviceID > LITE_DEVICEID_LOWER_LIMIT && info.DeviceID <= LITE_DEVICEID_UPPER_LIMIT))
                                {
                                    bLiteDeviceFound = true;
                                    info.nFlags[0] = (uint)DEVICESTATEINFO.DEVICE_READY_LITE;
                                }
                            }
                            //Search for the lite card first; otherwise search for the data card interface.
                            if (bLiteDeviceFound == true)
                            {
                                foreach (MBDeviceInfo info in filteredDevList)
                                {
                                    if (info.nFlags[0] == (uint)DEVICESTATEINFO.DEVICE_READY_LITE)
                                    {
                                        if (prevDevice != null && prevDevice.Id != null)
                                        {
                                            if (prevDevice.Id != info.Id)
                                            {
                                                prefDevice.CopyFrom(info);
                                                break;
                                            }
                                            else
                                            {
                                                prefDevice.CopyFrom(prevDevice);
                                            }
                                        }
                                        else
                                        {
                                            prefDevice.CopyFrom(info);
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (MBDeviceInfo info in filteredDevList)
                                {
                                    //Here we search for the data card interface first.
                                    if (info.nFlags[0] == (uint)DEVICESTATEINFO.DEVICE_READY_UMTSORCDMA)
                                    {
                                        if (prevDevice != null && prevDevice.Id != null)
                                        {
                                            if (prevDevice.Id != info.Id)
                                            {
                                                bPartialCard = true;
                                                prefDevice.CopyFrom(info);
                                                break;
                                            }
                                            else
                                            {
                                                bPartialCard = true;
                                                prefDevice.CopyFrom(info);
                                            }
                                        }
                                        else
                                        {
                                            bPartialCard = true;
                                            prefDevice.CopyFrom(info);
                                            break;
                                        }
                                    }
                                }
                            }

                            //No valid data card or lite found. Marking Active USB network as preferred device since it doesn't have modem functions
                            if (!bLiteDeviceFound && !bPartialCard)
                            {
                                if (prevDevice != null && prevDevice.Id != null)
                                {
                                    if (prevDevice.Id != filteredDevList[0].Id)
                                    {
                                        prefDevice.CopyFrom(filteredDevList[0]);
                                    }
                                    else
                                    {
                                        //the current device stays in use, nothing to notify
                                        prefDevice.CopyFrom(prevDevice);
                                        // This break leaves the switch, so no preferred flags
                                        // change and no arrival notification is sent.
                                        // oldDeviceList is still updated below.
                                        break;
                                    }
                                }
                                else
                                {
                                    prefDevice.CopyFrom(filteredDevList[0]);
                                }
                            }
                            // A device whose adapter is connected overrides the selection. The
                            // first such device in newDeviceList is marked preferred, and
                            // prefAdapter stays non-null, which skips the prefDevice marking
                            // below.
                            newDeviceList.ForEach(o => { o.IsPreferred = false; });
                            if (adaptersOpened.Count > 0)
                            {
                                foreach (MBDeviceInfo info in newDeviceList)
                                {
                                    if (adaptersOpened.ContainsKey(info.Id))
                                    {
                                        prefAdapter = adaptersOpened[info.Id];
                                        if (prefAdapter != null)
                                        {
                                            if (prefAdapter.IsConnected())
                                            {
                                                info.IsPreferred = true;
                                                break;
                                            }
                                            else
                                            {
                                                prefAdapter = null;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // prefDevice is filled only by the selection above. When it is filled, its
                        // Id matches an entry of newDeviceList, so Find locates it.
                        if (prefAdapter == null && prefDevice != null && prefDevice.Id != null)
                            newDeviceList.Find(o => o.Id == prefDevice.Id).IsPreferred = true;

                        SendMultipleDeviceArrivalNotifications(newDeviceList);
                    break;
            }
            // Saved for the next refresh's comparison. This also runs after the single-device case
            // and after the break in the selection.
            oldDeviceList.Clear();
            oldDeviceList.AddRange(newDeviceList);
            _log.Info("renneVio: Exiting RefreshDeviceList");
        }

        /// <summary>
        /// Asks TWWA to detect devices on the given port type, then walks the results with
        /// GetFirst/GetNextDetectedDevice until a call fails. The method is static, so it logs
        /// through its own AppLog when TWWA is unavailable. A failed detection or zero devices
        /// gives an empty list.
        /// </summary>
        private static List<MBDeviceInfo> DetectDevices(PortTypeEnum portType)
        {
            List<MBDeviceInfo> deviceList = new List<MBDeviceInfo>();
            if (!_isTWWAAvailable)
            {
                AppLog locallog = new AppLog(ApplicationConstants.RENNEVIO_CONFIGDIRECTORY, true, 5);
                locallog.Info("renneVio: TWWA is unavailable, do nothing and exit");
                return deviceList;
            }
            byte nDevices = 0;
            TwwaReasonCodeEnum ret;
            ret = ManagedTWWAWrapper.DetectDevices((uint)portType, false, ref nDevices);
            if (ret != TwwaReasonCodeEnum.TWWA_SUCCESS)
            {
                return deviceList;
            }
            if (nDevices == 0)
            {
                return deviceList;
            }

            TwwaDetectedDeviceStruct detectedDevice = new TwwaDetectedDeviceStruct();
            // cbSize is set to the structure size before the first call. Each GetNext call refills
            // the same structure.
            detectedDevice.cbSize = (uint)Marshal.SizeOf(detectedDevice.GetType());
            ret = ManagedTWWAWrapper.GetFirstDetectedDevice(ref detectedDevice);
            while (ret == TwwaReasonCodeEnum.TWWA_SUCCESS)
            {
                MBDeviceInfo info = new MBDeviceInfo();
                info.DeviceID = detectedDevice.nId;
                info.DevicePort = detectedDevice.szPort;
                info.PortType = (PortTypeEnum)detectedDevice.nPortType;
                info.Manufacturer = detectedDevice.szManufacturer;
                info.Model = detectedDevice.szModel;
                info.nFlags = detectedDevice.nFlags;
                info.Media = EnumMediaType.MobileData;
                bool bEmbedded = false;
                // The result of IsDeviceEmbedded is not checked. If the call fails, bEmbedded
                // stays false and the device counts as external.
                ret = ManagedTWWAWrapper.IsDeviceEmbedded(detectedDevice.nId, ref bEmbedded, detectedDevice.szModel);
                if (!bEmbedded)
                {
                    info.IsExternal = true;
                }
                else
                {
                    info.IsExternal = false;
                }
                // The adapter id is built from the media type, numeric device id, manufacturer and
                // model. For example, device 3001 by maker "M" with model "X" gives
                // "MobileData.3001.[M].[X]". The same hardware re-detected on the same id therefore
                // gets an equal id, which the old/new list diffs rely on.
                String guid = String.Format("{0}.{1}.[{2}].[{3}]", EnumMediaType.MobileData, info.DeviceID, info.Manufacturer, info.Model);
                info.Id = new AdapterId(guid);
                info.Description = info.Manufacturer + " " + info.Model;
                info.FriendlyName = info.Manufacturer + " " + info.Model;
                deviceList.Add(info);
                ret = ManagedTWWAWrapper.GetNextDetectedDevice(ref detectedDevice);
            }

            return deviceList;
        }

        /// <summary>
        /// For CDMA-family adapters the subscriber ID is the hardware serial number, otherwise the
        /// IMEI. It is empty when no current device has an open adapter. QueryApnNetwork takes the
        /// home network number from its first characters.
        /// </summary>
        public String GetCurrentDeviceSubscriberID()
        {
            String result = String.Empty;
            MBDeviceInfo currentDevice = MBAdapter.GetCurrentDeviceInUse();
            if (currentDevice != null && currentDevice.Id != null && adaptersOpened.ContainsKey(currentDevice.Id))
            {
                MBAdapter adapter = adaptersOpened[currentDevice.Id];
                if (adapter != null)
                {
                    if (adapter.IsCDMAFamily)
                    {
                        result = adapter.QueryHwSerialNumber();
                    }
                    else
                    {
                        result = adapter.QueryIMEI();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Picks one device. It takes the current device if it is in masterList with an adapter,
        /// and is either not connected or connected and external. Otherwise it takes the first
        /// external device, else the first device. Example: current embedded E is connected and the
        /// list is [E, external X]: X is chosen. The result holds a new MBDeviceInfo built from the
        /// chosen entry.
        /// </summary>
        private List<MBDeviceInfo> FilterDetectedDeviceList(List<MBDeviceInfo> masterList)
        {
            List<MBDeviceInfo> filteredDevices = new List<MBDeviceInfo>();

            if (!_isTWWAAvailable)
            {
                _log.Info("renneVio: TWWA is unavailable, do nothing and exit");
                return filteredDevices;
            }

            bool foundExternalDevice = false;
            _log.Info("renneVio: Starting Device Filter");
            MBDeviceInfo currentDeviceInfo = MBAdapter.GetCurrentDeviceInUse();
            //if same device is there reuse the connection
            if (currentDeviceInfo != null && currentDeviceInfo.Id != null && masterList.Contains(currentDeviceInfo) && adaptersOpened.ContainsKey(currentDeviceInfo.Id))
            {
                MBAdapter adp = adaptersOpened[currentDeviceInfo.Id];
                if (adp.AdapterConnectionStatus == ConnectionStatusEnum.CONNECTED)
                {
                    if (currentDeviceInfo.IsExternal == true)
                    {
                        filteredDevices.Add(new MBDeviceInfo(currentDeviceInfo));
                        _log.Info("renneVio: Selected device {0} ,Device ID {1}", currentDeviceInfo.FriendlyName, currentDeviceInfo.DeviceID.ToString());
                        return filteredDevices;
                    }
                }
                else
                {
                    _log.Info("renneVio: Selected device {0} Device ID {1}", currentDeviceInfo.FriendlyName, currentDeviceInfo.DeviceID.ToString());
                    filteredDevices.Add(new MBDeviceInfo(currentDeviceInfo));
                    return filteredDevices;
                }
            }
            _log.Info("renneVio: Detected devices count: {0}", masterList.Count);
            foreach (MBDeviceInfo info in masterList)
            {
                _log.Info("renneVio: Device detail {0}", info.FriendlyName);
                if (info.IsExternal == true)
                {
                    _log.Info("renneVio: Selected device {0}", info.FriendlyName);
                    filteredDevices.Add(new MBDeviceInfo(info));
                    foundExternalDevice = true;
                    break;
                }
            }

            if (!foundExternalDevice && masterList.Count > 0)
            {
                _log.Info("renneVio: Selected Embedded device {0}", masterList[0].FriendlyName);
                filteredDevices.Add(new MBDeviceInfo(masterList[0]));
            }
            return filteredDevices;
        }

        /// <summary>
        /// Returns a new list holding the same device objects as detectedDeviceList. It is copied
        /// under _syncRoot, so a refresh cannot change it mid-copy.
        /// </summary>
        public List<MBDeviceInfo> GetMBDeviceList()
        {
            lock (_syncRoot)
            {
                List<MBDeviceInfo> templist;
                templist = new List<MBDeviceInfo>();
                templist.AddRange(detectedDeviceList);
                return templist;
            }
        }

        /// <summary>
        /// Unlike GetMBDeviceList, each entry is a new MBDeviceInfo built from the detected one.
        /// </summary>
        private List<MBDeviceInfo> GetDeviceList()
        {
            lock (_syncRoot)
            {
                List<MBDeviceInfo> templist;
                templist = new List<MBDeviceInfo>();
                foreach(MBDeviceInfo info in detectedDeviceList)
                {
                    templist.Add(new MBDeviceInfo(info));
                }
                return templist;
            }
        }

        /// <summary>
        /// Throws ArgumentException instead of returning null when the id is not detected.
        /// CreateDevice and the removal handlers catch it, while OpenDevice lets it propagate.
        /// </summary>
        public MBDeviceInfo LookforDeviceByID(AdapterId id)
        {
            lock (_syncRoot)
            {
                foreach (MBDeviceInfo info in detectedDeviceList)
                {
                    if (info.Id == id)
                    {
                        return info;
                    }
                }
                throw new ArgumentException(String.Format("device id {0} was not found", id));
            }
        }

        /// <summary>
        /// After ejecting, the method re-announces the devices still detected, so listeners get the
        /// remaining list.
        /// </summary>
        public bool SoftEjectDevice(GenericDeviceInfo gdev)
        {
            bool result = false;
            result = EjectDevice(gdev);
            SendMultipleDeviceArrivalNotifications(detectedDeviceList);
            return result;
        }

        /// <summary>
        /// Under _syncRoot it disconnects and disposes the matching adapter and removes it from
        /// adaptersOpened and detectedDeviceList. It resets the current device if this was it, then
        /// raises DeviceRemoved for gdev. The event and the true result come even when no adapter
        /// matched.
        /// </summary>
        public bool EjectDevice(GenericDeviceInfo gdev)
        {
            bool result = false;
            if (!_isTWWAAvailable)
            {
                _log.Info("renneVio: TWWA is unavailable, do nothing and exit");
                return result;
            }
            lock (_syncRoot)
            {
                Dictionary<AdapterId, MBAdapter> clonedAdapters = new Dictionary<AdapterId, MBAdapter>(adaptersOpened);
                foreach (KeyValuePair<AdapterId, MBAdapter> item in clonedAdapters)
                {
                    if (item.Value != null && item.Value.DeviceInfo.Id.Equals(gdev.Id))
                    {
                        if (item.Value.IsConnected())
                        {
                            try
                            {
                                item.Value.Disconnect();
                            }
                            catch (Exception ex)
                            {
                                _log.Error("renneVio: Disconnect throws Exception Can be Ignored: {0} ", ex.ToString());
                            }
                        }
                        item.Value.SetDevicePresence(false);
                        item.Value.SetAdapterConnectionStatus(ConnectionStatusEnum.DISCONNECTED);
                        item.Value.Dispose();
                        // The break right after Remove is required, because continuing a foreach
                        // over a List after changing it throws. The adapter leaves adaptersOpened
                        // only when its device is also found in detectedDeviceList.
                        foreach (MBDeviceInfo info in detectedDeviceList)
                        {
                            if (info.Id.Equals(item.Value.DeviceInfo.Id))
                            {
                                detectedDeviceList.Remove(info);
                                adaptersOpened.Remove(item.Value.DeviceInfo.Id);
                                break;
                            }
                        }
                        break;
                    }
                }
                MBDeviceInfo currentDeviceInfo = MBAdapter.GetCurrentDeviceInUse();
                if (currentDeviceInfo != null && currentDeviceInfo.Id == gdev.Id)
                {
                    if (adaptersOpened.Count > 0 && adaptersOpened.ContainsKey(currentDeviceInfo.Id))
                    {
                        MBAdapter adapter = adaptersOpened[currentDeviceInfo.Id];
                        if (adapter != null)
                        {
                            adapter.SetDevicePresence(false);
                            if (adapter.IsConnected())
                            {
                                adapter.Disconnect();
                            }
                        }
                    }
                    MBAdapter.ResetCurrentDeviceInUse();
                }
                DeviceEventArgEx evt = new DeviceEventArgEx();
                evt.DeviceEvent = EnumDeviceEvent.DeviceRemoved;
                evt.DeviceInfo.Add(gdev);
                if (deviceChangeNotification != null)
                {
                    deviceChangeNotification(evt);
                }
                Thread.Sleep(200);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Returns the adapter for a detected device. On first open it creates one and queries
        /// capabilities and versions, only logging errors; a connected adapter is returned at once.
        /// When forced or preferred, the device becomes TWWA's current device. Otherwise the
        /// adapter is returned as is. Returns null when SetCurrentTwwaDevice fails.
        /// </summary>
        public MBAdapter OpenDevice(GenericDeviceInfo gdev, bool bForceOpen = false)
        {
            _log.Info(String.Format("renneVio: MBHelper.OpenDevice(): id: {0}", gdev.Id));
            lock (_syncRoot)
            {
                if (!_isTWWAAvailable)
                {
                    throw new ArgumentException("TWWA was not initialized");
                }
                MBDeviceInfo mbDeviceInfo = LookforDeviceByID(gdev.Id);
                if (!adaptersOpened.ContainsKey(mbDeviceInfo.Id))
                {
                    //Create the new adapter if the MB device is not present in the adaptersOpened dictionary
                    adaptersOpened[mbDeviceInfo.Id] = new MBAdapter(mbDeviceInfo);
                    try
                    {
                        adaptersOpened[mbDeviceInfo.Id].GetDeviceCapabilities(mbDeviceInfo.DeviceID, mbDeviceInfo.Model);
                        adaptersOpened[mbDeviceInfo.Id].QueryDeviceHwSwDriverVersions(mbDeviceInfo.DeviceID, mbDeviceInfo.Model);
                    }
                    catch (Exception ex)
                    {
                        _log.Error(String.Format("renneVio: MBHelper.OpenDevice():Exception:{0}", ex.Message));
                    }
                }
                else
                {
                    adaptersOpened[mbDeviceInfo.Id].SetDevicePresence(true);
                    if (adaptersOpened[mbDeviceInfo.Id].IsConnected())
                    {
                        
                        return adaptersOpened[mbDeviceInfo.Id] ;
                    }

                }
                
                bool bTWWADeviceSet = false;
                if (bForceOpen || gdev.IsPreferred)
                {
                    MBDeviceInfo currentDeviceInfo = MBAdapter.GetCurrentDeviceInUse();
                    if (currentDeviceInfo == null)
                    {
                        bTWWADeviceSet = adaptersOpened[mbDeviceInfo.Id].SetCurrentTwwaDevice(mbDeviceInfo);
                    }
                    else if (adaptersOpened[mbDeviceInfo.Id].DeviceInfo.Id != currentDeviceInfo.Id)
                    {
                        // A soft removal keeps the previous device's adapter in adaptersOpened, so
                        // it can be reopened later without being created again.
                        RemoveCurrentDevice(true);
                        bTWWADeviceSet = adaptersOpened[mbDeviceInfo.Id].SetCurrentTwwaDevice(mbDeviceInfo);
                    }
                    else if (currentDeviceInfo != null)
                    {
                        bTWWADeviceSet = true;
                    }
                }
                else
                {
                    bTWWADeviceSet = true;
                }
                if (bTWWADeviceSet == true)
                {
                    return adaptersOpened[mbDeviceInfo.Id];
                }
                return null;
            }
        }

        /// <summary>
        /// Only disconnects; the adapter stays open and registered. Disconnect errors are logged
        /// and ignored.
        /// </summary>
        public void CloseDevice(MBAdapter adapter)
        {
            if (!_isTWWAAvailable)
            {
                _log.Info("renneVio: TWWA is unavailable, do nothing and exit");
                return;
            }
            if (adapter != null && adapter.IsConnected())
            {
                _log.Info(String.Format("renneVio: CloseDevice Disconnecting MB connection"));
                try
                {
                    adapter.Disconnect();
                }
                catch (Exception ex)
                {
                    _log.Error("renneVio: Disconnect throws Exception Can be Ignored during Hibernate/Sleep: {0} ", ex.ToString());
                }
            }
        }

        /// <summary>
        /// Returns the roaming networks from the first APN directory that has any for this home
        /// network. HomeNetworks asks for HEN entries and every other preference asks for ALL. The
        /// list is empty when the home number is empty or no directory has entries.
        /// </summary>
        internal List<String> GetConfiguredNetworkList(EnumMBNetworkScanType preferrence, String homeNetworkNumber)
        {
            List<String> configuredList = new List<string>();

            if (String.IsNullOrEmpty(homeNetworkNumber))
                return configuredList;
            ApnRoamingNetworkPreference nwPref = ApnRoamingNetworkPreference.ALL;
            if (preferrence == EnumMBNetworkScanType.HomeNetworks)
                nwPref = ApnRoamingNetworkPreference.HEN;

            foreach (KeyValuePair<Int32, ApnXMLFile> currentDirectory in _apnDirectories)
            {
                ApnXMLFile currentApnFile = currentDirectory.Value;
                configuredList = currentApnFile.GetPreferredRoamingNetworks(homeNetworkNumber, nwPref);

                if (configuredList.Count > 0)
                    break;
            }

            return configuredList;
        }

        /// <summary>
        /// Keeps the scanned networks named by the first directory whose preferred list is not
        /// empty. A match is on the full number or, for six-character numbers, on the first five
        /// characters; for example, scanned "123456" matches configured "12345". Only that first
        /// directory is used. Empty input gives an empty result.
        /// </summary>
        internal Dictionary<String, String> FilterPreferredNetwork(EnumMBNetworkScanType preferrence, String homeNetworkNumber, Dictionary<String, String> scannedNetworkList)
        {
            List<String> configuredList = new List<string>();
            Dictionary<String, String> filteredNetworkList = new Dictionary<string, string>();
            if (String.IsNullOrEmpty(homeNetworkNumber) || scannedNetworkList == null || scannedNetworkList.Count < 1)
                return filteredNetworkList;
            ApnRoamingNetworkPreference nwPref = ApnRoamingNetworkPreference.ALL;
            if (preferrence == EnumMBNetworkScanType.HomeNetworks)
                nwPref = ApnRoamingNetworkPreference.HEN;

            foreach (KeyValuePair<Int32, ApnXMLFile> currentDirectory in _apnDirectories)
            {
                ApnXMLFile currentApnFile = currentDirectory.Value;
                configuredList = currentApnFile.GetPreferredRoamingNetworks(homeNetworkNumber, nwPref);

                if (configuredList.Count > 0)            
                {
                    foreach (KeyValuePair<String, String> networkNumPair in scannedNetworkList)
                    {
                        String shortNetworkNumber = String.Empty;
                        String networkNumber = networkNumPair.Key;

                        //Get the 5 digit Short Network Number
                        if (networkNumber.Length == 6)
                        {
                            shortNetworkNumber = networkNumber.Substring(0, networkNumber.Length - 1);
                        }

                        if (configuredList.Contains(networkNumber) || configuredList.Contains(shortNetworkNumber))
                        {
                            if (!filteredNetworkList.ContainsKey(networkNumber))
                            {
                                filteredNetworkList.Add(networkNumPair.Key, networkNumPair.Value);                         
                            }
                        }
                    }    
                    break;
                }
            }
            //If filter list doesnt contain the homeNetworkNumber and the Home Network name
            //is present in the scanned list, add it to the filterlist.
            if (scannedNetworkList.ContainsKey(homeNetworkNumber))
            {
                if (!filteredNetworkList.ContainsKey(homeNetworkNumber))
                {
                    filteredNetworkList.Add(homeNetworkNumber, scannedNetworkList[homeNetworkNumber]);
                }
            }
            else if (homeNetworkNumber.Length == 6)
            {
                // A six-character home number also tries its five-character prefix, e.g. "123456"
                // gives "12345", and adds the scanned entry under that short key.
                String shortHNWNum = homeNetworkNumber.Substring(0, homeNetworkNumber.Length - 1);

                if (scannedNetworkList.ContainsKey(shortHNWNum))
                {
                    if (!filteredNetworkList.ContainsKey(shortHNWNum))
                    {
                        filteredNetworkList.Add(shortHNWNum, scannedNetworkList[shortHNWNum]);
                    }
                }
            }
            return filteredNetworkList;
        }

        /// <summary>
        /// Returns the name from the first directory whose display rule matches, or an empty string
        /// when none does.
        /// </summary>
        internal string GetTranslatedNetworkName(ApnNetworkDisplayParams apnDisplayParams)
        {
            bool status = false;
            String translatedName = String.Empty;

            foreach (KeyValuePair<Int32, ApnXMLFile> currentDirectory in _apnDirectories)
            {
                ApnXMLFile currentApnFile = currentDirectory.Value;
                status = currentApnFile.EvaluateDisplayRule(apnDisplayParams, ref translatedName);

                if (status == true)
                {
                    break;
                }
            }

            return translatedName;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="networkNumber"></param>
        /// <param name="directoryID"></param>
        /// <returns></returns>
        public Boolean GetDirectoryInformation(String networkNumber,
                                                 ref String directoryID,
                                                 ref String accountName,
                                                 ref String directoryIcon,
                                                 ref String authPrefix,
                                                 ref String authSuffix,
                                                 ref Boolean isPrivateAPN)
        {
            if (!_isTWWAAvailable)
            {
                _log.Info("renneVio: TWWA is unavailable, do nothing and exit");
                return false;
            }
            // Null ref arguments become empty strings before the directory lookups. The first
            // directory that finds the network fills them and ends the search. When TWWA is
            // unavailable they are left exactly as passed.
            Boolean isFound = false;
            if (directoryID == null)
                directoryID = string.Empty;

            if (accountName == null)
                accountName = string.Empty;

            if (directoryIcon == null)
                directoryIcon = string.Empty;

            if (authPrefix == null)
                authPrefix = string.Empty;

            if (authSuffix == null)
                authSuffix = string.Empty;

            foreach (KeyValuePair<Int32, ApnXMLFile> currentDirectory in _apnDirectories)
            {
                ApnXMLFile currentApnFile = currentDirectory.Value;
                isFound = currentApnFile.GetDirectoryDetails(networkNumber, ref directoryID, ref accountName, ref directoryIcon, ref authPrefix, ref authSuffix, ref isPrivateAPN);
                if (isFound == true )
                {
                    break;
                }
            }
            return isFound;
        }

        public String GetHomeNetworkNumber()
        { 
            // Empty unless a current device has an open adapter.
            String homeNetwokNumber = String.Empty;
            MBDeviceInfo currentDevice = MBAdapter.GetCurrentDeviceInUse();
            if (currentDevice != null && currentDevice.Id != null && adaptersOpened.ContainsKey(currentDevice.Id))
            {
                MBAdapter adapter = adaptersOpened[currentDevice.Id];
                if (adapter != null)
                {
                    homeNetwokNumber = adapter.GetHomeNetworkNumber();       
                }
            }
            return homeNetwokNumber;
        }

        /// <summary>
        /// Stored as given. QueryApnNetwork keeps it only while its NetworkNumber equals the
        /// derived home network number.
        /// </summary>
        public void SetUserDefinedApnInfo(ApnInfo apnInfo)
        {
            _userDefinedApnInfo = apnInfo;
        }

        internal ApnNetworkEntryStruct QueryApnNetwork(String sNetworkNumber)
        {
            // Resolves connection settings for sNetworkNumber. The home number is the first six
            // characters of the subscriber ID on the first pass and the first five on a second
            // pass, which runs only while networkInfo.NetworkNumber is still empty. Example: ID
            // "123456789" gives "123456", then "12345". Each pass tries the user APN, then the
            // directories, then APN.INI. NetworkName is overwritten at the end with the separately
            // resolved name, which may be null.
            String iccid = GetCurrentDeviceSubscriberID();
            String homeNetworkNumber = String.Empty;
            String networkName = null;
            ApnNetworkEntryStruct networkInfo = new ApnNetworkEntryStruct();

            // Maybe HEN, maybe not HEN, don't care at this point, except for display name
            // remove last alpha numeric
            homeNetworkNumber = iccid.Substring(0, 6);

            //if we don't find apn because of network number issue of roaming network
            //we will use homenetwork number to find the apn
            for (short i = 0; String.IsNullOrEmpty(networkInfo.NetworkNumber) && i <= 1; i++)
            {                           
                bool bUserDefinedApnFound = false;
                // The cached user APN is reused when it already belongs to this home number.
                // Otherwise the first configured APN with that number is copied in.
                if (_userDefinedApnInfo.NetworkNumber != homeNetworkNumber)
                {
                    if (_configuration != null)
                    {
                        List<ApnInfo> apnList = _configuration.GetAPNList;
                        if (apnList != null)
                        {
                            foreach (ApnInfo apnInfo in apnList)
                            {
                                if (homeNetworkNumber == apnInfo.NetworkNumber)
                                {
                                    ApnInfo temp = new ApnInfo();
                                    temp.CopyFrom(apnInfo);
                                    _userDefinedApnInfo = temp;
                                    bUserDefinedApnFound = true;
                                    _log.Verbose("renneVio: EngineUSerPref - NetworkName: {0} APN : {1}", (String.IsNullOrEmpty(_userDefinedApnInfo.NetworkName) ? "" : _userDefinedApnInfo.NetworkName), (string.IsNullOrEmpty(_userDefinedApnInfo.AccessPointName) ? "" : _userDefinedApnInfo.AccessPointName));
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    bUserDefinedApnFound = true;
                }

                //make sure user defined apn is always from newest preference, copy does not work.
                //so remove the field value instead
                if (!bUserDefinedApnFound)
                {
                    _userDefinedApnInfo.AccessPointName = null;
                    _userDefinedApnInfo.NetworkName = null;
                    _userDefinedApnInfo.NetworkNumber = null;
                }

                networkInfo.IPAddress = networkInfo.DNS1 = networkInfo.DNS2 = IPAddress.Parse("0.0.0.0");

                // A user APN with an access point name or a network name takes precedence: its
                // fields are copied, and NetworkNumber is set to sNetworkNumber, which also ends
                // the loop after this pass.
                if (!string.IsNullOrEmpty(_userDefinedApnInfo.AccessPointName) || !string.IsNullOrEmpty(_userDefinedApnInfo.NetworkName))
                {
                    //we've found network info in user defined APN
                    networkInfo.APN = _userDefinedApnInfo.AccessPointName;
                    if (!string.IsNullOrEmpty(_userDefinedApnInfo.NetworkName))
                    {
                        networkInfo.NetworkName = _userDefinedApnInfo.NetworkName;
                        networkName = networkInfo.NetworkName;
                    }

                    if (!string.IsNullOrEmpty(_userDefinedApnInfo.DialNumber))
                    {
                        networkInfo.DialString = _userDefinedApnInfo.DialNumber;
                    }

                    networkInfo.NetworkNumber = sNetworkNumber;
                    if (_userDefinedApnInfo.IpAddress != null)
                    {
                        networkInfo.IPAddress = _userDefinedApnInfo.IpAddress;
                    }
                    networkInfo.PDPTypeSetting = _userDefinedApnInfo.PDPTypeSetting;
                    networkInfo.UseSydeTixCredentials = _userDefinedApnInfo.UseSydeTixCredentials;
                    if (!string.IsNullOrEmpty(_userDefinedApnInfo.Domain))
                    {
                        networkInfo.Domain = _userDefinedApnInfo.Domain;
                    }
                    if (_userDefinedApnInfo.DNSAddress != null)
                    {
                        if (_userDefinedApnInfo.DNSAddress[0] != null)
                        {
                            networkInfo.DNS1 = _userDefinedApnInfo.DNSAddress[0];
                        }
                        if (_userDefinedApnInfo.DNSAddress[1] != null)
                        {
                            networkInfo.DNS2 = _userDefinedApnInfo.DNSAddress[1];
                        }
                    }
                    
                    if (!string.IsNullOrEmpty(_userDefinedApnInfo.UserName))
                    {
                        networkInfo.UserName = _userDefinedApnInfo.UserName;
                    }
                    if (!string.IsNullOrEmpty(_userDefinedApnInfo.Password))
                    {
                        networkInfo.Password = _userDefinedApnInfo.Password;
                    }
                }
                else
                {
                    //search for user defined APN config file if we find APN record with same network number retrieve APN
                    //XML override will be used if size of XML database are more than zero and Active XML set
                    foreach (KeyValuePair<Int32, ApnXMLFile> currentDirectory in _apnDirectories)
                    {
                        ApnXMLFile currentApnFile = currentDirectory.Value;
                        // The display name is looked up with the visited network number, while the
                        // settings are looked up with the home number. Each comes from the first
                        // directory that yields it, and lookup errors are logged and skipped.
                        if (string.IsNullOrEmpty(networkName))
                        {
                            try
                            {
                                ApnNetworkEntryStruct currentApnNetwork = currentApnFile.GetAPNOverride(sNetworkNumber);
                                if (!string.IsNullOrEmpty(currentApnNetwork.NetworkName))
                                {
                                    networkName = currentApnNetwork.NetworkName;
                                    _log.Verbose("renneVio: ApnDirectory - NetworkName: {0} ", currentApnNetwork.NetworkName);

                                }
                            }
                            catch
                            {
                                _log.Info("renneVio: Network number -{0} is not found custome MB directories", sNetworkNumber);
                            }
                        }
                        try
                        {
                            if (string.IsNullOrEmpty(networkInfo.NetworkNumber))
                            {
                                networkInfo = currentApnFile.GetAPNOverride(homeNetworkNumber);
                            }
                        }
                        catch
                        {
                            _log.Info("renneVio: Network number -{0} is not found custome MB directories", homeNetworkNumber);
                        }
                    }

                    // Falls back to APN.INI by home network number. Without APN.INI the whole
                    // query throws ApnNetworkNotFoundException.
                    if (string.IsNullOrEmpty(networkInfo.NetworkNumber))
                    {
                        if (apnIniFile == null)
                        {
                            throw new ApnNetworkNotFoundException(String.Format("No APN.INI file, look up network number {0} failed", sNetworkNumber));
                        }
                        try
                        {
                            networkInfo = apnIniFile.QueryNetwork(homeNetworkNumber);
                        }
                        catch (Exception)
                        {
                            _log.Info("renneVio: Network number -{0} is not found APN.ini file", homeNetworkNumber);
                        }

                    }

                    if (String.IsNullOrEmpty(networkName))
                    {
                        if (apnIniFile == null)
                        {
                            throw new ApnNetworkNotFoundException(String.Format("No APN.INI file, look up network number {0} failed", sNetworkNumber));
                        }
                        String sNetwork = sNetworkNumber;

                        if (!string.IsNullOrEmpty(sNetwork))
                        {
                            //if if we don't have match for 6 digits network number, we can still use 5 digit match
                            //see rule for APN.ini file
                            //we do 5/6 digit match because the APN.ini doesn't specify whether network is GSM or CDMA
                            //if we have multiple entries in APN file using both wild card match
                            //wildcard match works if we have MCC:MNC, but not network name such as EDGEWIRELESS
                            do
                            {
                                try
                                {
                                    // Trace for "123456": query "123456"; if no name comes back,
                                    // query "12345"; after that attempt, the five-character check
                                    // ends the loop. A five-character number gets one attempt.
                                    // Exceptions follow the same shortening path.
                                    ApnNetworkEntryStruct TempAdditonalAPNAttributes = new ApnNetworkEntryStruct();
                                    TempAdditonalAPNAttributes = apnIniFile.QueryNetwork(sNetwork);
                                    if (!String.IsNullOrEmpty(TempAdditonalAPNAttributes.NetworkName))
                                    {
                                        networkName = TempAdditonalAPNAttributes.NetworkName;
                                        break;
                                    }
                                    else
                                    {
                                        //reduce network number to 5 digits by removing wildchard alpha
                                        if (sNetwork.Length == 5)
                                        {
                                            break;
                                        }
                                        sNetwork = sNetworkNumber.Substring(0, 5);
                                    }
                                }
                                catch (Exception)
                                {
                                    if (sNetwork.Length == 5)
                                    {
                                        break;
                                    }
                                    sNetwork = sNetworkNumber.Substring(0, 5);
                                }
                            } while (String.IsNullOrEmpty(networkName) && sNetwork.Length == 5);
                        }
                    }
                    // Extra connection attributes come from the first directory that can fill them
                    // for the home network.
                    foreach (KeyValuePair<Int32, ApnXMLFile> currentDirectory in _apnDirectories)
                    {
                        ApnXMLFile currentApnFile = currentDirectory.Value;
                        if (currentApnFile.FillAdditionalConnectionAttributes(homeNetworkNumber, ref networkInfo))
                        {
                            break;
                        }
                    }

                    //Get the Country name from the default APN.ini file
                    if(string.IsNullOrEmpty(networkInfo.Country))
                    {
                        // When no source has set a country, APN.INI is asked for the home
                        // network's country. Any error here is logged and ignored.
                        ApnNetworkEntryStruct TempAdditonalAPNAttributes = new ApnNetworkEntryStruct();
                        try
                        {
                            TempAdditonalAPNAttributes = apnIniFile.QueryNetwork(homeNetworkNumber);
                            if (!string.IsNullOrEmpty(TempAdditonalAPNAttributes.Country))
                            {
                                networkInfo.Country = TempAdditonalAPNAttributes.Country;
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Info("renneVio: Exception-{0}", ex.Message);
                        }
                    }
                }
                // Prepares the five-character home number for the second pass, which the loop
                // condition runs only while NetworkNumber is still empty.
                homeNetworkNumber = iccid.Substring(0, 5);
            }
            networkInfo.NetworkName = networkName;
            return networkInfo;
        }

        /// <summary>
        /// Like QueryApnNetwork, but keyed directly by sNetworkNumber, with no user APN and no
        /// display-name search. It tries the directory override, then APN.INI, then fills
        /// additional attributes. It throws ApnNetworkNotFoundException when no directory answers
        /// and APN.INI is missing.
        /// </summary>
        internal ApnNetworkEntryStruct QueryDefaultApnNetwork(String sNetworkNumber)
        {
            ApnNetworkEntryStruct networkInfo = new ApnNetworkEntryStruct();

            //search for user defined APN config file if we find APN record with same network number retrieve APN
            //XML override will be used if size of XML database are more than zero and Active XML set
            foreach (KeyValuePair<Int32, ApnXMLFile> currentDirectory in _apnDirectories)
            {
                ApnXMLFile currentApnFile = currentDirectory.Value;
                networkInfo = currentApnFile.GetAPNOverride(sNetworkNumber);
                if (!string.IsNullOrEmpty(networkInfo.NetworkNumber))
                {
                    break;
                }
            }
            if (string.IsNullOrEmpty(networkInfo.NetworkNumber))
            {
                if (apnIniFile == null)
                {
                    throw new ApnNetworkNotFoundException(String.Format("No APN.INI file, look up network number {0} failed", sNetworkNumber));
                }
                try
                {
                    networkInfo = apnIniFile.QueryNetwork(sNetworkNumber);
                }
                catch (Exception)
                {
                    _log.Info("renneVio: Network number -{0} is not found APN.ini file", sNetworkNumber);
                }
            }

            foreach (KeyValuePair<Int32, ApnXMLFile> currentDirectory in _apnDirectories)
            {
                ApnXMLFile currentApnFile = currentDirectory.Value;
                if (currentApnFile.FillAdditionalConnectionAttributes(sNetworkNumber, ref networkInfo))
                {
                    break;
                }
            }

            return networkInfo;
        }
    #endregion

        /*
         * Private API and helpers
         * These functions are called in both internal and external thread context
         * Must protect data
         * **/
        private void DeviceScanThreadEntry()
        {
            DeviceScanThreadFunction();
        }

        /// <summary>
        /// Matches by Id or by model, so two different units of the same model count as found.
        /// </summary>
        bool FindMBDeviceInList(MBDeviceInfo target, List<MBDeviceInfo> list)
        {
            foreach (MBDeviceInfo item in list)
            {
                if (item.Id == target.Id || item.Model.Equals(target.Model))
                {
                    _log.Info("renneVio: New device with same ID or model name  found in older list");
                    return true;
                }
            }
            return false;
        }

        
        private void DeviceScanThreadFunction()
        {
            // Returns at once if a stop was already signaled. Otherwise it refreshes, then waits
            // with timeout -1, meaning no timeout, on stop or osDeviceChange. WaitAny returns 0
            // for the stop event, which ends the loop, and 1 for a device change, which refreshes
            // again.
            if (toStopAllThreads.WaitOne(0))
                return;
            WaitHandle[] wHandle = new WaitHandle[2];
            wHandle[0] = toStopAllThreads;
            wHandle[1] = osDeviceChange;

            int nWait;
            int timeout;

            do
            {
                // After a resume, the refresh waits resumeDelay first. The flag is cleared only
                // afterwards, so callbacks and OS events keep skipping rescans during the delay.
                // The resume scan then uses three attempts.
                if (MBHelper._sleep_hibernate_event == true)
                {
                    _log.Info("renneVio: Resuming from sleep or hibernate. Sleeping in DeviceScanThreadFunction: {0}", resumeDelay);
                    if(resumeDelay!=0) Thread.Sleep(resumeDelay);
                    MBHelper._sleep_hibernate_event = false;
                    _log.Info("renneVio: Resuming from sleep or hibernate. Resumed");
                    bScanByDeviceRemoval = false;
                }
                try
                {
                    RefreshDeviceList();
                }
                catch (Exception ex)
                {
                    // Refresh errors are logged, and the thread goes back to waiting for the next
                    // signal.
                    _log.Info("renneVio: Exception in RefreshDeviceList,Exception Details: {0}", ex.Message);
                    _log.Info("renneVio:Stacktrace{0}", ex.StackTrace);
                }
                timeout = 0;
                // Cleared after each refresh so the next ReScanMBDevices can start a new trigger
                // thread.
                detectionInProgress = false;
                timeout = -1;

                nWait = WaitHandle.WaitAny(wHandle, timeout);

            } while (nWait != 0); //wait for stopThread event to get signaled
        }

        /// <summary>
        /// Adds the handler and also registers the smartphone-agent trigger on each call;
        /// UnregisterDeviceChangeNotification reverses both.
        /// </summary>
        public bool RegisterDeviceChangeNotification(DeviceChangeDelegate deviceChangeEvent)
        {
            deviceChangeNotification += deviceChangeEvent;
            RegisterForSmartPhoneAgentUpdates();
            return true;
        }

        public bool UnregisterDeviceChangeNotification(DeviceChangeDelegate deviceChangeEvent)
        {
            deviceChangeNotification -= deviceChangeEvent;
            UnRegisterSmartPhoneAgentUpdates();
            return true;
        }

        /// <summary>
        /// Rescans at most once per DEVICE_SCAN_INTERVAL. With the last refresh 45 s ago the call
        /// does nothing; at 61 s it records the time and rescans. The test is strictly greater than
        /// 60 seconds.
        /// </summary>
        public void RefreshMBDevices()
        {
            if (!_isTWWAAvailable)
            {
                _log.Info("renneVio: TWWA is unavailable, do nothing and exit");
                return;
            }
            DateTime now = DateTime.Now;

            if ((now.Subtract(_lastDeviceRefreshTime).TotalSeconds > DEVICE_SCAN_INTERVAL))
            {
                _lastDeviceRefreshTime = now;
                ReScanMBDevices();
            }
        }

        private void ReScanMBDevices()
        {
            // Combines triggers: while a detection is pending or running, further requests are
            // dropped. Otherwise a short-lived thread signals the scan thread after a delay.
            if (detectionInProgress == true)
            {
                _log.Info("renneVio: Device detection is already in progress");
                return;
            }
            detectionInProgress = true;
            deviceDetectThread = ManagedThread.CreateThread("MBDetect", TriggerDeviceDetect);
            deviceDetectThread.Start();
        }

        /// <summary>
        /// True when the pending rescan comes from a removal; RefreshDeviceList then makes one
        /// detection attempt.
        /// </summary>
        private bool bScanByDeviceRemoval = false;

        private void TriggerDeviceDetect()
        {
            // The 2000 ms wait happens on this helper thread, so callers return at once. The scan
            // thread refreshes only when osDeviceChange is signaled. The null check covers
            // triggers that come before InitDeviceDetection.
            Thread.Sleep(2000);
            if (osDeviceChange != null)
            {
                osDeviceChange.Set();
            }
        }

        /// <summary>
        /// Field holding the callback delegate passed to RegisterCallback in Initialize, so this
        /// singleton keeps a reference to it.
        /// </summary>
        MBSSNotificationDelegate MBSSCallbackDelegateFunc;

        OSDeviceChangeFilterData _mbDeviceChangeFilterData;
        /// <summary>
        /// Filters OS device-change events before involving TWWA. The class-GUID filter, the cache
        /// of names known not to be mobile broadband, TWWA availability, the sleep/resume flag and
        /// a zero device type can each end processing early. TWWA then decides whether the device
        /// belongs to it.
        /// </summary>
        void OnOSDeviceChange(object sender, sydeTix.galroLor.DeviceEvent evt)
        {

            _log.Info("renneVio: Start OnOSDeviceChange");

            if (_mbDeviceChangeFilterData != null && _mbDeviceChangeFilterData.GetCount() > 0)
            {
                if (!_mbDeviceChangeFilterData.Contains(evt.eventData.dbcc_classguid.ToString()))
                {
                    _log.Info("renneVio: Not a MobileBroadband related device change. Event type = {0}, Event name = {1}", evt.Type, evt.Name);
                    return;
                }
            }

            // If the device/event does not belong to MB category as per the DBCC discard list,
            // then no need to go ahead with scanning the MB devices.
            if(DBCCDiscardList.GetInstance.Contains(EnumMediaType.MobileData,evt.Name))
            {
                _log.Info("renneVio: Found in ignorable device list hence returning without doing any device detection. Event type = {0}, Event name = {1}", evt.Type, evt.Name);
                return ;
            }
            if (!_isTWWAAvailable)
            {
                _log.Info("renneVio: TWWA is unavailable, do nothing and exit");
                return;
            }
            if ( MBHelper._sleep_hibernate_event == false)
            {
                if (evt.eventData.dbcc_devicetype == 0)
                {
                    _log.Info("renneVio: Ignoring Device change event as it is not a DBT_DEVTYP_DEVICEINTERFACE type and not relevant to Mobile Broadband");
                    return;
                }
                TwwaReasonCodeEnum ret = TwwaReasonCodeEnum.TWWA_STACK_DESTROYED;
                TwwaDeviceChangeStatusStruct filterStatus = new TwwaDeviceChangeStatusStruct();
                filterStatus.cbSize = (uint)Marshal.SizeOf(filterStatus.GetType());
                // The event data is copied to unmanaged memory and passed as lParam, with the
                // arrival or removal code as wParam.
                filterStatus.lParam = AllocUnmnagedMemoryForMarshaling(evt.eventData);
                if (evt.Type == DeviceEventType.DeviceArrival)
                {
                    IntPtr ptr = new IntPtr(DEVICEARRIVAL);
                    filterStatus.wParam = ptr;
                    ret = ManagedTWWAWrapper.OnWMDeviceChange(ref filterStatus);
                    // A TWWA device arrival rescans with three attempts. A non-TWWA arrival is
                    // cached by event name in the discard list, so later events with that name
                    // return at the check above.
                    if (ret == TwwaReasonCodeEnum.TWWA_SUCCESS && filterStatus.bTWWADevice == true)
                    {
                        _log.Info("renneVio: Device Arrival with event Type: " + evt.Type + " Name: " + evt.Name);
                        bScanByDeviceRemoval = false;
                        ReScanMBDevices();
                    }
                    else if (ret == TwwaReasonCodeEnum.TWWA_SUCCESS && filterStatus.bTWWADevice == false)
                        DBCCDiscardList.GetInstance.AddDBCCToCache(EnumMediaType.MobileData, evt.Name);
                }
                else if (evt.Type == DeviceEventType.DeviceRemoval)
               {
                    IntPtr ptr = new IntPtr(DEVICEREMOVAL);
                    filterStatus.wParam = ptr;
                    ret = ManagedTWWAWrapper.OnWMDeviceChange(ref filterStatus);
                    // While a detection is pending, removals are not handled here; the pending
                    // refresh finds them by comparing the device lists.
                    if (detectionInProgress == true)
                    {
                        return;
                    }
                    if (ret == TwwaReasonCodeEnum.TWWA_SUCCESS && filterStatus.bTWWADevice == true)
                    {
                        Dictionary<AdapterId, MBAdapter> clonedAdapters = new Dictionary<AdapterId, MBAdapter>(adaptersOpened);
                        MBDeviceInfo twwaDevice;
                        foreach (KeyValuePair<AdapterId, MBAdapter> item in clonedAdapters)
                        {
                            if (item.Value != null)
                            {
                                try
                                {
                                    // Adapters whose device TWWA no longer reports as present are
                                    // stopped and ejected. If the device is already gone from
                                    // detectedDeviceList, LookforDeviceByID throws, and the catch
                                    // removes it from oldDeviceList so the next refresh no longer
                                    // counts it as previously present.
                                    twwaDevice = LookforDeviceByID(item.Value.DeviceInfo.Id);
                                    if (twwaDevice != null)
                                    {
                                        if (item.Value.IsCurrentDevicePresent(twwaDevice) == false)
                                        {
                                            _log.Info("renneVio: Device Removal with event Type: " + evt.Type + " Name: " + evt.Name);
                                            _log.Info("renneVio: Calling EjectDevice for Id: {0}", item.Value.DeviceInfo.Id);
                                            item.Value.StopAllThreads();
                                            EjectDevice(item.Value.DeviceInfo);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _log.Error("renneVio: Exception in Device removal {0}", ex.Message);
                                    MBDeviceInfo removeItem = oldDeviceList.Find(olditem => olditem.Id == item.Value.DeviceInfo.Id);
                                    if (removeItem != null)
                                    {
                                        oldDeviceList.Remove(removeItem);
                                    }
                                }
                            }
                        }
                        // Removal rescans use a single detection attempt.
                        bScanByDeviceRemoval = true;
                        ReScanMBDevices();
                        _log.Info("renneVio: Device Removed");
                    }
                }
            }
        }

        /// <summary>
        /// Logs the event with its adapter GUID and name, then dispatches it through the mobility
        /// engine dispatcher.
        /// </summary>
        void SendEvent(AbstractAdapterEvent evt)
        {
            String message = "renneVio: Send Event -> " + evt.Name + " on device id " + evt.AdapterGUID + ", device: " + evt.AdapterName;
            _log.Info(message);
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        #region Mobile Broadband Helper API

        /// <summary>
        /// Descriptions that contain the skipped vendor name, in any letter case, are rejected
        /// before TWWA is asked. Otherwise TWWA decides; a failed call is logged and isMBDevice is
        /// returned as it stands.
        /// </summary>
        public bool IsValidMBDevice(string deviceInfo, bool adapterNamePassed = false)
        {
            bool isMBDevice = false;

            string temp = deviceInfo.ToLower();
            if (temp.ToLower().Contains("apple"))
            {
                _log.Info("renneVio: Skipping Apple Device: {0}", deviceInfo);
                return false;
            }

            if (!_isTWWAAvailable)
            {
                _log.Info("renneVio: TWWA is unavailable, do nothing and exit");
                return false;
            }

            TwwaReasonCodeEnum ret = ManagedTWWAWrapper.IsValidMobileBroadbandDevice(deviceInfo, ref isMBDevice, adapterNamePassed);
            if (ret != TwwaReasonCodeEnum.TWWA_SUCCESS)
            {
                _log.Error("renneVio: Call to IsValidMobileBroadbandDevice failed");
            }
            return isMBDevice;
        }

        #endregion
    }
}
