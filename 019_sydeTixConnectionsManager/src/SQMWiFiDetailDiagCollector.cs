/*
 * Gathers Wi-Fi connection diagnostics for a single network session and hands them to
 * SQMWiFiDetailsDiagHelper as one record. Initialize subscribes OnConnectionStateRequest to
 * connection-state events. The LinkConnecting state starts a fresh session, and snapshots of
 * BSSID, frequency, link speed, signal and time are kept per connection state. Connected starts a
 * timer whose callback appends more samples to _wifiDetailConnectionParams. An outside call to
 * CreateWiFiDetailsDiagRecord stops the timer, adds a final snapshot, files the timer samples
 * under Connected, builds the record and resets the session state. The event handler, the timer
 * callback and record creation all share _networkName, _sessionData, _isAssociated and
 * _availableNetworks.
 */
using System;
using System.Collections.Generic;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.NetworkServices;
using sydeTix.NetworkStructs;
using sydeTix.SQM.SQMRecord;
using sydeTix.SQM.SQMRecorder;

namespace sydeTix.ConnectionsManager
{
    internal class SQMWiFiDetailDiagCollector
    {
        #region Constants

        /// <summary>
        /// The timer period in milliseconds, turned into _delay below.
        /// </summary>
        private const long INTERVAL = 300000;// 5 minutes

        private const string SPEED_UNIT = "Mbps";
        private const string FREQUENCY_UNIT = "MHz";

        #endregion

        #region Fields
        private static readonly TimeSpan _delay = TimeSpan.FromMilliseconds(INTERVAL);
        private static readonly IAppLog _log = new AppLog("", true);
        private ManagedTimer _dataCaptureTimer;
        /// <summary>
        /// Holds one list per connection state. AddToSessionDataList never replaces a key, so a
        /// repeated state keeps its first snapshot.
        /// </summary>
        private Dictionary<ConnectionState, List<WifiDetailDiagParam>> _sessionData;
        private string _networkName;
        /// <summary>
        /// Samples taken by the timer during the connected phase. The list is created by the first
        /// timer tick, and these samples are attached under the Connected key only when the record
        /// is built.
        /// </summary>
        private List<WifiDetailDiagParam> _wifiDetailConnectionParams;
        /// <summary>
        /// Set by LinkSensed or LinkConnected and cleared after a record is built. Record creation
        /// is refused while it is false.
        /// </summary>
        private bool _isAssociated;
        /// <summary>
        /// Snapshot of every known network taken at LinkConnecting and passed to the record helper.
        /// </summary>
        private List<OpenMobileNetwork> _availableNetworks;
        #endregion

        #region Constructor

        static SQMWiFiDetailDiagCollector()
        {
            // The single shared instance; events reach it only after Initialize has registered the
            // handler.
            Instance = new SQMWiFiDetailDiagCollector();
        }

        private SQMWiFiDetailDiagCollector()
        {
        }

        #endregion

        #region Properties

        public static SQMWiFiDetailDiagCollector Instance { get; private set; }

        #endregion

        #region Public methods

        public SQM_ERR_CODE Initialize()
        {
            try
            {
                _log.Info("intializing SQMWIFiDetailDiagCollector");
                // Any exception during registration is turned into ERR_FAIL instead of being
                // thrown to the caller.
                MobilityEngineEventDispatcher.RegisterEvent(new Action<ConnectionStateEvent>(OnConnectionStateRequest));
            }
            catch(Exception ex)
            {
                _log.Error("SQMWiFiDetailDiagCollector: Exception during initialization {0}", ex);
                return SQM_ERR_CODE.ERR_FAIL;
            }

            return SQM_ERR_CODE.ERR_SUCCESS;
        }

        private void DisposeTimer()
        {
            // Stopping and nulling the timer lets the event handler and record creation call this
            // freely, and guarantees that at most one capture timer is referenced.
            if(_dataCaptureTimer != null)
            {
                _dataCaptureTimer.Stop();
                _dataCaptureTimer.Dispose();
                _dataCaptureTimer = null;
            }
        }
        private string GetSpeed(OpenMobileNetwork omn)
        {
            string speed = null;

            try
            {
                // Returns null when no adapter is found or when any step fails. Such failures
                // include the cast to WifiAdapter, and the error is logged.
                var adapterId = omn.GetUniqueNetworkId().AdapterId;

                MobilityServiceMediaManager.MSMediaManager.GetInstance.GetAdapterByID(adapterId, out var adapter);

                if(adapter != null)
                {
                    var wifiAdapter = (WiFi.WifiAdapter)adapter;

                    var linkSpeed = wifiAdapter.GetStatistics().Speed;

                    // Floating-point division by 1000000 converts bits per second to megabits per
                    // second, keeping the fraction, e.g. 54000000 gives 54.
                    double convertedSpeedMbps = linkSpeed / (1000.0 * 1000);

                    // The value uses the default double formatting, so 54 becomes "54Mbps" and 5.5
                    // becomes "5.5Mbps".
                    speed = $"{convertedSpeedMbps.ToString()}{SPEED_UNIT}";
                }
            }
            catch(Exception ex)
            {
                _log.Error("GetSpeed => {0}", ex);
            }


            return speed;
        }

        private string ConvertFrequenyToMhz(uint frequency)
        {
            string strFrequency = null;

            try
            {
                // The frequency is in kHz: integer division by 1000, e.g. 2412000 gives 2412.
                var convertedFrequency = frequency / 1000;

                // With the unit attached, 2412000 becomes "2412MHz".
                strFrequency = $"{convertedFrequency}{FREQUENCY_UNIT}";
            }
            catch(Exception ex)
            {
                _log.Error("ConvertFrequenyToMhz => {0}", ex);
            }

            return strFrequency;
        }

        private void OnTimeElapsedListener(object obj, EventArgs e)
        {
            try
            {
                var networkService = NetworkService.NetworkReporter;

                // The network is found by the name stored by the last accepted event, so samples
                // follow whichever Wi-Fi network was last reported. If no such network is found,
                // the tick adds nothing.
                var omn = networkService.GetNetwork(_networkName, EnumMediaType.WiFi);

                if(omn != null)
                {
                    var network = (WiFiNetwork)omn.Network;

                    if(_wifiDetailConnectionParams == null)
                        _wifiDetailConnectionParams = new List<WifiDetailDiagParam>();

                    // Each sample also carries the full current network list, so every tick
                    // captures its own view of the known networks.
                    _wifiDetailConnectionParams.Add(new WifiDetailDiagParam
                    {
                        BSSID = omn.MacAdress != null ? omn.MacAdress.ToLower() : null
                        , Frequency = ConvertFrequenyToMhz(network.Frequency)
                        , Speed = GetSpeed(omn)
                        , SignalStrength = (network.SignalRSSI).ToString()
                        , TimeStamp = GetCurrentEPOCTimeinMillis()
                        , OpenMobileNetworkList = NetworkService.NetworkReporter.GetAllNetworks()
                    });
                }
            }
            catch(Exception ex)
            {
                _log.Error("OnTimeElapsedListener => {0}", ex);
            }
        }

        private long GetCurrentEPOCTimeinMillis()
        {
            var epocStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // Milliseconds since the Unix epoch in UTC, with the fraction dropped by the cast to
            // long.
            var elapsedSpan = (long)(DateTime.UtcNow - epocStart).TotalMilliseconds;

            return elapsedSpan;
        }

        private void AddToSessionDataList(ConnectionState conState, UniqueNetworkId networkId)
        {
            List<WifiDetailDiagParam> wifiDetaili = new List<WifiDetailDiagParam>();

            // The timestamp is set here and again inside RecordWifiDetails. The later value is the
            // one kept.
            WifiDetailDiagParam wifiDetailParam = new WifiDetailDiagParam();
            wifiDetailParam.TimeStamp = GetCurrentEPOCTimeinMillis();

            //record the current wifi details
            RecordWifiDetails(wifiDetailParam, networkId);

            wifiDetaili.Add(wifiDetailParam);

            // The snapshot is dropped when no session dictionary exists yet, for example on
            // Authenticating before any LinkConnecting, LinkSensed or LinkConnected. It is also
            // dropped when this state is already recorded.
            if(_sessionData != null && !_sessionData.ContainsKey(conState))
                _sessionData.Add(conState, wifiDetaili);

        }

        private void OnConnectionStateRequest(ConnectionStateEvent connReqEvt)
        {
            try
            {
                var networkId = connReqEvt.UniqueNetworkId;
                var networkService = NetworkService.NetworkReporter;
                var omn = networkService.GetNetwork(networkId.NetworkName, networkId.MediaType);

                // Non-Wi-Fi events are ignored, as are known networks with an empty DirID. An
                // unknown network (omn null) still goes on to update the session.
                if(networkId.MediaType != EnumMediaType.WiFi ||
                    (omn != null && string.IsNullOrEmpty(omn.DirID)))
                    return;

                // Stored before the switch so the timer callback and the final record use the
                // latest network name.
                _networkName = networkId.NetworkName;

                _log.Verbose("Received connect Event => {0}", connReqEvt.ConnectionState);
                switch(connReqEvt.ConnectionState)
                {
                    // Starts a new session: any running timer is stopped, the network list is
                    // snapshotted and the state map is replaced, so data from an earlier attempt
                    // is dropped.
                    case ConnectionState.LinkConnecting:
                        //if any timer is running dispose the timer
                        DisposeTimer();

                        _availableNetworks = NetworkService.NetworkReporter.GetAllNetworks();
                        _sessionData = new Dictionary<ConnectionState, List<WifiDetailDiagParam>>();
                        AddToSessionDataList(connReqEvt.ConnectionState, networkId);
                        break;
                    // Marks the link as associated without recording a snapshot. The map is
                    // created only if LinkConnecting was missed.
                    case ConnectionState.LinkSensed:
                        if(_sessionData == null)
                            _sessionData = new Dictionary<ConnectionState, List<WifiDetailDiagParam>>();
                        _isAssociated = true;
                        break;
                    case ConnectionState.LinkConnected:
                        if(_sessionData == null)
                            _sessionData = new Dictionary<ConnectionState, List<WifiDetailDiagParam>>();
                        
                        _isAssociated = true;
                        AddToSessionDataList(connReqEvt.ConnectionState, networkId);

                        break;

                    // This snapshot is kept only if a session map already exists.
                    case ConnectionState.Authenticating:
                        AddToSessionDataList(connReqEvt.ConnectionState, networkId);
                        break;

                    case ConnectionState.Connected:
                        // The old timer is disposed before a new one is made, so a repeated
                        // Connected event does not leave two timers collecting samples.
                        DisposeTimer();

                        _dataCaptureTimer = new ManagedTimer("collectSessionData", _delay, OnTimeElapsedListener);
                        _dataCaptureTimer.Start();
                        break;

                    case ConnectionState.LoggedOff:
                        break;
                    case ConnectionState.Disconnected:
                        break;
                }

            }
            catch(Exception ex)
            {
                _log.Error("SQMWiFiDetailDiagCollector: Exception data collection: {0}", ex);
            }
        }


        public bool CreateWiFiDetailsDiagRecord(OpenMobileNetwork omn)
        {
            try
            {
                // Without association since the last record, no record is built and false is
                // returned.
                if(!_isAssociated)
                {
                    _log.Info("Skipping Diag Record Creation, not associated");
                    return false;
                }

                // A null omn gives a null networkId. It passes the media check, and the final
                // snapshot then carries only a timestamp.
                var networkId = omn?.GetUniqueNetworkId();

                if(networkId != null && networkId.MediaType != EnumMediaType.WiFi)
                    return false;

                //if any timer is running dispose the timer
                DisposeTimer();

                _log.Info("creating wifiDetailDiag Record");

                // The final snapshot is filed under the state value 0, which is kept apart from
                // the named states used above.
                AddToSessionDataList(0, networkId);

                // Timer samples are attached only when at least one tick captured data.
                if(_sessionData != null && _wifiDetailConnectionParams != null && _wifiDetailConnectionParams.Count > 0)
                {
                    _sessionData.Add(ConnectionState.Connected, _wifiDetailConnectionParams);
                }

                _isAssociated = false;

                // After the helper returns, the sample list and session map are cleared and the
                // network snapshot is dropped, so the next session starts empty. An exception
                // anywhere makes the method return false.
                new SQMWiFiDetailsDiagHelper().SQMCreateWiFiDetailsDiagRecord(_networkName, _sessionData, _availableNetworks);

                if(_wifiDetailConnectionParams != null)
                    _wifiDetailConnectionParams.Clear();
                if(_sessionData != null)
                    _sessionData.Clear();

                _availableNetworks = null;
            }
            catch(Exception ex)
            {
                _log.Error("failed to create diag record {0}", ex);
                return false;
            }

            return true;
        }

        private void RecordWifiDetails(WifiDetailDiagParam wifiDetailParam, UniqueNetworkId networkId)
        {
            var networkService = NetworkService.NetworkReporter;

            // Network details are filled only when the network is known. Otherwise only the
            // timestamp is set.
            if(networkId != null)
            {
                var omn = networkService.GetNetwork(networkId.NetworkName, networkId.MediaType);

                if(omn != null)
                {
                    wifiDetailParam.BSSID = omn.Network.MacAddress != null ? omn.Network.MacAddress.ToLower() : null;

                    wifiDetailParam.Frequency = ConvertFrequenyToMhz((omn.Network as WiFiNetwork).Frequency);
                    wifiDetailParam.Speed = GetSpeed(omn);
                    wifiDetailParam.SignalStrength = ((WiFiNetwork)omn.Network).SignalRSSI.ToString();
                }
            }

            wifiDetailParam.TimeStamp = GetCurrentEPOCTimeinMillis();

        }

        public SQM_ERR_CODE UnInitialize()
        {
            // The new delegate equals the registered one under delegate equality, since both wrap
            // the same method on this instance. The method always reports success.
            MobilityEngineEventDispatcher.UnregisterEvent(new Action<ConnectionStateEvent>(OnConnectionStateRequest));
            return SQM_ERR_CODE.ERR_SUCCESS;
        }

        #endregion

    }
}
