/*
 * Drives a connection quality (speed) test screen through one shared instance. The static
 * constructor creates that instance and builds the static commands bound to it. Subscribe
 * registers OnConnectionQualityEvent with the connectivity manager once, on the SDK dispatcher.
 * Each event copies its results into backing fields, maps the test status to a form status and
 * posts UpdateStatus to the UI dispatcher. UpdateStatus calls FinishInit, refreshes the time-ago
 * text and keeps a 10-second timer running only while an operation is in progress; that timer
 * fails the test after five minutes without an update. The start, cancel and reset commands set
 * _testStatus on the UI side and queue any engine calls on the SDK dispatcher.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using iMobility.Resources;
using iMobility.Util;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.ConnectivitySDK;
using sydeTix.Logger;
using sydeTix.Presentation;
using sydeTix.Presentation.Threading;
using sydeTix.Presentation.Utils;
using Color = System.Windows.Media.Color;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    public partial class SpeedTestVM : BaseViewModel
    {
        #region Constants

        /// <summary>
        /// Longest gap allowed between updates during a running test before OnCheckOperation_Tick
        /// reports a failure.
        /// </summary>
        private static readonly TimeSpan _operationTimeout = TimeSpan.FromMinutes(5.0);

        /// <summary>
        /// Shown for a data rate or latency the engine reported as null.
        /// </summary>
        private const string BlankField = "-";

        #endregion

        #region Fields

        private static readonly IAppLog _log = new AppLog("`SpeedTest:");
        private static readonly MainWindowViewModel _mainVM = MainWindowViewModel.Instance;
    

        private static readonly IConnectivityManager _connMgr = new ConnectivityManager();

        /// <summary>
        /// Assigned once in the static constructor. The static commands are bound to this instance.
        /// </summary>
        public static SpeedTestVM Instance { get; private set; }

        private bool _isAutoConnectionQualityTestEnabled;
        private bool _isManualConnectionQualityTestEnabled;

        /// <summary>
        /// Subscribe calls minus Unsubscribe calls. Only the call that raises it to 1 can register
        /// with the engine.
        /// </summary>
        private int _refCount;
        /// <summary>
        /// Set on the first subscription and never cleared in this class, so the engine
        /// subscription is made at most once.
        /// </summary>
        private bool _isSubscribed;

        /// <summary>
        /// Kept in UTC. LastUpdateTime converts it to local time on read and back to UTC on write,
        /// and the timeout check compares it with DateTime.UtcNow.
        /// </summary>
        private DateTime _lastUpdateTime;
        private string _timeSinceLastUpdate;
        private EnumConnectionQualityTestStatus _testStatus;
        /// <summary>
        /// Only UpdateStatus enables or disables this timer.
        /// </summary>
        private readonly DispatcherTimer _checkOperationTimer;

        private string _downloadDataRate = BlankField;
        private string _uploadDataRate = BlankField;
        private string _latency = BlankField;
        private double? _packetLoss;
        private EnumConnectionQuality _connectionQuality;
        private bool _email;
        private bool _webBrowsing;
        private bool _voice;
        private bool _video;

        #endregion

        #region Constructors

        static SpeedTestVM()
        {
            // Instance has to exist before InitCommands runs, because every command is built from
            // Instance's methods.
            Instance = new SpeedTestVM();
            InitCommands();
        }

        private SpeedTestVM()
        {
            // Ticks every 10 seconds at Background priority on the UI dispatcher, so the tick
            // handler shares a thread with UpdateStatus.
            _checkOperationTimer = new DispatcherTimer( TimeSpan.FromSeconds( 10 ), DispatcherPriority.Background, this.OnCheckOperation_Tick, App.UiDispatcher );
        }

        #endregion

        #region Public properties

        public bool IsAutoConnectionQualityTestEnabled
        {
            get
            {
                return _isAutoConnectionQualityTestEnabled;
            }

            private set
            {
                this.SetValue( ref _isAutoConnectionQualityTestEnabled, value );
            }
        }
        public bool IsManualConnectionQualityTestEnabled
        {
            get
            {
                return _isManualConnectionQualityTestEnabled;
            }

            private set
            {
                this.SetValue( ref _isManualConnectionQualityTestEnabled, value );
            }
        }

        public DateTime LastUpdateTime
        {
            get
            {
                // For example, an event stamp stored as UTC is returned in the machine's local
                // zone.
                return _lastUpdateTime.ToLocalTime();
            }

            private set
            {
                this.SetValue( ref _lastUpdateTime, value.ToUniversalTime() );
            }
        }

        public string TimeSinceLastUpdate
        {
            get
            {
                return _timeSinceLastUpdate;
            }

            private set
            {
                this.SetValue( ref _timeSinceLastUpdate, value );
            }
        }

        public EnumConnectionQualityTestStatus TestStatus
        {
            get
            {
                return _testStatus;
            }

            private set
            {
                this.SetValue( ref _testStatus, value );
            }
        }

        public string DownloadDataRate
        {
            get
            {
                return _downloadDataRate;
            }

            private set
            {
                this.SetValue( ref _downloadDataRate, value );
            }
        }

        public string UploadDataRate
        {
            get
            {
                return _uploadDataRate;
            }

            private set
            {
                this.SetValue( ref _uploadDataRate, value );
            }
        }

        public string Latency
        {
            get
            {
                return _latency;
            }

            private set
            {
                this.SetValue( ref _latency, value );
            }
        }

        public double? PacketLoss
        {
            get
            {
                return _packetLoss;
            }

            private set
            {
                this.SetValue( ref _packetLoss, value );
            }
        }

        public EnumConnectionQuality ConnectionQuality
        {
            get
            {
                return _connectionQuality;
            }

            private set
            {
                this.SetValue( ref _connectionQuality, value );
            }
        }

        public bool Email
        {
            get
            {
                return _email;
            }

            private set
            {
                this.SetValue( ref _email, value );
            }
        }

        public bool WebBrowsing
        {
            get
            {
                return _webBrowsing;
            }

            private set
            {
                this.SetValue( ref _webBrowsing, value );
            }
        }

        public bool Voice
        {
            get
            {
                return _voice;
            }

            private set
            {
                this.SetValue( ref _voice, value );
            }
        }

        public bool Video
        {
            get
            {
                return _video;
            }

            private set
            {
                this.SetValue( ref _video, value );
            }
        }

        #endregion

        #region Public methods

        internal void Init( bool isAutoConnectionQualityTestEnabled, bool isManualConnectionQualityTestEnabled )
        {
            // Must be called on the UI dispatcher's thread; WPF's VerifyAccess throws otherwise.
            App.UiDispatcher.VerifyAccess();

            this.IsAutoConnectionQualityTestEnabled = isAutoConnectionQualityTestEnabled;
            this.IsManualConnectionQualityTestEnabled = isManualConnectionQualityTestEnabled;

            // Makes bound buttons evaluate CanExecute again after the flags change.
            CommandManager.InvalidateRequerySuggested();
        }

        public void Subscribe()
        {
            // The time-ago text is refreshed on every Subscribe, even when the engine subscription
            // already exists.
            this.UpdateTimeAgo();

            int refCount = Interlocked.Increment( ref _refCount );
            // The atomic increment makes one caller see 1, so only the first subscriber queues the
            // engine registration.
            if ( refCount == 1 && !_isSubscribed )
            {
                _isSubscribed = true;
                App.SdkDispatcher.BeginInvoke( () =>
                {
                    _connMgr.SubscribeConnectionQualityEvent( this.OnConnectionQualityEvent );
                } );
            }
        }

        public void Unsubscribe()
        {
            // Only lowers the count. The callback that Subscribe registered with the engine stays
            // in place.
            int refCount = Interlocked.Decrement( ref _refCount );

            Logic.Assert( refCount >= 0, "refCount ({0}) < 0", refCount );
        }

        #endregion

        #region FinishInit helpers

        private void UpdateStatus( EnumFormStatus formStatus )
        {
            this.FinishInit( formStatus );

            this.UpdateTimeAgo();

            // The timer runs only while the form status is in progress, so the timeout check stops
            // as soon as a result or failure is shown.
            _checkOperationTimer.IsEnabled = this.IsOperationInProgress;
        }

        #endregion

        private void UpdateTimeAgo()
        {
            // Null while a test runs, so no "time ago" text is shown mid-test.
            this.TimeSinceLastUpdate = this.IsOperationInProgress ? null : Utils.FormatTimeAgo( _lastUpdateTime );
        }
        /// <summary>
        /// Handles each result event from the engine. It writes the backing fields directly, so
        /// their property setters are not called here, and then posts a single UpdateStatus to the
        /// UI dispatcher.
        /// </summary>
        private void OnConnectionQualityEvent( CConnectionQualityEventArg arg )
        {
            _lastUpdateTime = arg.TimeStamp.ToUniversalTime();

            // A cancel on the UI side persists. Once _testStatus is Canceled, later events keep it
            // Canceled even if the engine reports progress or completion, until StartTest_Executed
            // sets Initializing.
            _testStatus = _testStatus == EnumConnectionQualityTestStatus.Canceled ? EnumConnectionQualityTestStatus.Canceled : arg.TestStatus;
            // A null rate becomes "-". Otherwise the value is formatted by ByteHelper with the
            // "{0:Kb3} {1}ps" pattern.
            _downloadDataRate = arg.DownloadDataRate == null ? BlankField : ByteHelper.FormatBytesToString( arg.DownloadDataRate.Value, "{0:Kb3} {1}ps" );
            _uploadDataRate = arg.UploadDataRate == null ? BlankField : ByteHelper.FormatBytesToString( arg.UploadDataRate.Value, "{0:Kb3} {1}ps" );
            // Uses the localized Time_Milliseconds string. When the fallback "{0} ms" is used, a
            // latency of 42 is shown as "42 ms".
            _latency = arg.Latency == null ? BlankField : StringTable.Get( SRID.Time_Milliseconds, "{0} ms", arg.Latency.Value );
            _packetLoss = arg.PacketLoss;
            _connectionQuality = arg.ConnectionQuality;
            _email = arg.Email;
            _webBrowsing = arg.WebBrowsing;
            _voice = arg.Voice;
            _video = arg.Video;

            EnumFormStatus formStatus;

            // States that are still testing keep the operation in progress, Complete and Canceled
            // count as success, and both error states count as failure. Any other value asserts
            // and clears the message.
            switch ( _testStatus )
            {
                case EnumConnectionQualityTestStatus.Undefined:
                case EnumConnectionQualityTestStatus.Initializing:
                case EnumConnectionQualityTestStatus.TestingDownloadSpeed:
                case EnumConnectionQualityTestStatus.TestingPacketLoss:
                    formStatus = EnumFormStatus.OPERATION_INPROGRESS;
                    break;
                case EnumConnectionQualityTestStatus.Complete:
                case EnumConnectionQualityTestStatus.Canceled:
                    formStatus = EnumFormStatus.OPERATION_SUCCESS;
                    break;
                case EnumConnectionQualityTestStatus.ErrorServerNotAvailable:
                case EnumConnectionQualityTestStatus.ErrorUnknown:
                    formStatus = EnumFormStatus.OPERATION_FAILURE;
                    break;
                default:
                    Logic.Fail( "Unhandled EnumConnectionQualityTestStatus: {0}", arg.TestStatus );
                    formStatus = EnumFormStatus.CLEAR_MESSAGE;
                    break;
            }    

            // The form status and the related UI changes are applied on the UI dispatcher, not on
            // the thread that raised the event.
            App.UiDispatcher.BeginInvoke( this.UpdateStatus, formStatus );
        }
        private void OnCheckOperation_Tick( object sender, EventArgs e )
        {
            // The test fails only while an operation is in progress and the last update is older
            // than five minutes. For example, 5 minutes 10 seconds since the last event fails the
            // test, while 4 minutes 50 seconds does not.
            if ( this.IsOperationInProgress && DateTime.UtcNow - _lastUpdateTime > _operationTimeout )
            {
                // The status is set before UpdateStatus, so the result matches the failure form
                // status.
                _testStatus = EnumConnectionQualityTestStatus.ErrorServerNotAvailable;

                this.UpdateStatus( EnumFormStatus.OPERATION_FAILURE );
            }
        }

        #region Commands

        /// <summary>
        /// Static, so every view binds to the same commands and therefore to the single Instance.
        /// </summary>
        public static RelayCommand StartTestCommand { get; private set; }
        public static RelayCommand CancelTestCommand { get; private set; }
        public static RelayCommand ResetTestStatusCommand { get; private set; }

        private static void InitCommands()
        {
            StartTestCommand = new RelayCommand( Instance.StartTest_Executed, Instance.StartTest_CanExecute );
            CancelTestCommand = new RelayCommand( Instance.CancelTest_Executed, Instance.CancelTest_CanExecute );
            ResetTestStatusCommand = new RelayCommand( Instance.ResetTestStatus_Executed, Instance.ResetTestStatus_CanExecute );
        }

        private bool StartTest_CanExecute( object param )
        {
            // A start needs an internet connection, a form status of clear, failure or success,
            // and _testStatus at or below Canceled in the enum's numeric order.
            return _mainVM.ConnectedToInternet && _testStatus <= EnumConnectionQualityTestStatus.Canceled && FormStatus.In( EnumFormStatus.CLEAR_MESSAGE, EnumFormStatus.OPERATION_FAILURE, EnumFormStatus.OPERATION_SUCCESS );
        }

        private bool CancelTest_CanExecute( object param )
        {
            return this.IsOperationInProgress;
        }

        /// <summary>
        /// Starts a connection quality test in the engine; its progress comes back as events.
        /// </summary>
        private void StartTest_Executed( object param )
        {
            // Setting _lastUpdateTime to now starts the five-minute timeout from the click rather
            // than from an older result.
            _testStatus = EnumConnectionQualityTestStatus.Initializing;
            _lastUpdateTime = DateTime.UtcNow;
            // Puts the form in progress and starts the timeout timer before the engine call is
            // even queued.
            this.UpdateStatus( EnumFormStatus.OPERATION_INPROGRESS );
            // TestConnectionQuality runs on the SDK dispatcher, and its progress arrives through
            // OnConnectionQualityEvent.
            App.SdkDispatcher.BeginInvoke( () => _connMgr.TestConnectionQuality() );
        }

        /// <summary>
        /// Stops the running test; the form shows it as ended at once.
        /// </summary>
        private void CancelTest_Executed( object param )
        {
            // Canceled is set before the engine call is queued, so any event that arrives after
            // this keeps the Canceled status.
            _testStatus = EnumConnectionQualityTestStatus.Canceled;
            App.SdkDispatcher.BeginInvoke( () => _connMgr.CancelConnectionQualityTest() );
            // The form shows success at once, without waiting for the engine to confirm the
            // cancel. This also stops the timeout timer.
            this.UpdateStatus( EnumFormStatus.OPERATION_SUCCESS );
        }

        private void ResetTestStatus_Executed( object param )
        {
            // Reset also uses Canceled, which keeps StartTest_CanExecute true and makes later
            // engine events keep the Canceled status.
            _testStatus = EnumConnectionQualityTestStatus.Canceled;

            this.UpdateStatus( EnumFormStatus.CLEAR_MESSAGE );
        }

        private bool ResetTestStatus_CanExecute( object param )
        {
            // A parameter that is not a test status, including null, always allows the reset. A
            // status parameter allows it only when it equals the current TestStatus.
            return !( param is EnumConnectionQualityTestStatus ) || ( EnumConnectionQualityTestStatus )param == Instance.TestStatus;
        }

        #endregion

    }
}
