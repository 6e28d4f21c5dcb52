/*
 * Drives a RAS dial for a DSL link and turns its progress into dispatched events. The subclass
 * supplies CreateRasEntry and InternalDial. Connect clears the flags, posts "connecting", creates
 * the entry and starts an asynchronous dial. The outcome arrives later through RasDialCallback,
 * which posts "connected" or an error. A connection watcher reports links made or dropped outside
 * that dial through Watcher_Connected and Watcher_Disconnected. The shared fields _handle,
 * _dialing and _disconnectInitiated decide which reports are acted on, and _syncRoot serializes
 * dial start, hang-up and callback handling. The class also exposes statistics and reporting
 * strings such as the RAS version, IP addresses and the last failure code.
 */
using System;
using sydeTix.BasicStructs;
using sydeTix.NetworkStructs;
using sydeTix.Logger;
using sydeTix.EventDispatchAndSink;
using sydeTix.EngineDefinitions;
using sydeTix.RasAdapter.Interop;
using System.Threading;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.DSL.Events;
using sydeTix.RasAdapter.RasDef;
using System.Diagnostics;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using sydeTix.Utils;

namespace sydeTix.RasAdapter
{	
    /// <summary>
    /// Abstract base class for all ras adapters.
    /// </summary>
    internal abstract class AbsRasAdapter : IRasAdapter, IRasSQMData
    {       

        /// <summary>
        /// Created in InitializeComponent, so it is usable from the constructor onward.
        /// </summary>
        protected IAppLog     _log;

        /// <summary>
        /// True once the adapter adopts a connection it did not dial itself; see the
        /// InheritDSLConnection setter.
        /// </summary>
        protected bool                   _inheritDSLConnection;
        protected RasConnectionWatcher   _connectionWatcher;

        protected string                            _entryName;        
        protected int                               _subEntryId;
        protected string                            _phoneBookPath;
        protected string                            _serviceName;
        protected string                            _callbackNumber;
        protected GenericDeviceInfo                 _rasDevice;
        protected DSLNetwork                        _dslNetwork;
        /// <summary>
        /// Passed by InternalDial to the dial call as the EAP options.
        /// </summary>
        protected RasStructCommon.RASEAPF 	        _eapOptions;
        protected RasStructCommon.RASEAPINFO	    _eapData;
        protected RasStructCommon.RasDialExtensionsOptions _dialExtOptions;
	    /// <summary>
	    /// Holds the delegate handed to native RasDial so it stays reachable as long as the
	    /// adapter; a delegate passed to unmanaged code must not be collected while callbacks can
	    /// still arrive.
	    /// </summary>
	    protected RasStructCommon.RasDialFunc2      _rasDialCallback;

        /// <summary>
        /// True from the start of an asynchronous dial until DisconnectInternal or
        /// Watcher_Disconnected clears it. While true, a second dial is refused and
        /// Watcher_Connected returns early.
        /// </summary>
        protected bool                              _dialing;
        /// <summary>
        /// Null at the start of Connect and INVALID_HANDLE_VALUE after a successful Disconnect or
        /// watcher disconnect; otherwise it holds the handle of the current dial.
        /// </summary>
        protected RasHandle                         _handle;
        protected readonly Object 				    _syncRoot = new Object (); 
        /// <summary>
        /// Set by Disconnect and Watcher_Disconnected and cleared by Connect and Watcher_Connected;
        /// while set, dial callbacks return false and post nothing.
        /// </summary>
        protected bool                              _disconnectInitiated;

        public AbsRasAdapter(GenericDeviceInfo deviceinfo, DSLNetwork dslNetwork)
        {                               
            // Must run before the properties are set, because it builds the log, the callback
            // delegate, the watcher and the default reporting values.
            InitializeComponent(); 

            DeviceInfo = deviceinfo;
            NetworkInfo = dslNetwork;

            _disconnectInitiated = false;            
        }

        protected string PhoneBookPath
        {
            get { return _phoneBookPath; }
            set { _phoneBookPath = value; }
        }

        protected string EntryName
        {
            get { return _entryName; }
            set { _entryName = value; }
        }

        public string ServiceName
        {
            get { return _serviceName; }
            set 
            { 
                _serviceName = value; 
                // Copies the name into NetworkInfo so every event built from
                // NetworkInfo.NetworkName carries it; NetworkInfo is assigned in the constructor,
                // before Connect sets this.
                NetworkInfo.NetworkName = _serviceName;
            }
        }

        protected string CallbackNumber
        {
            get { return _callbackNumber; }
            set { _callbackNumber = value; }
        }     

        protected GenericDeviceInfo DeviceInfo
        {
            get { return _rasDevice; }
            set { _rasDevice = value; }
        }

        protected DSLNetwork NetworkInfo
        {
            get { return _dslNetwork; }
            set { _dslNetwork = value; }
        }

        protected int SubEntryId
        {
            get { return _subEntryId; }
            set { _subEntryId = value; }
        }

        protected RasStructCommon.RasDialExtensionsOptions Options
        {
            get { return _dialExtOptions; }
            set { _dialExtOptions = value; }
        }

        protected RasStructCommon.RASEAPINFO EapData
        {
            get { return _eapData; }
            set { _eapData = value; }
        }

        protected RasStructCommon.RASEAPF EapOptions
        {
            get { return _eapOptions; }
            set { _eapOptions = value; }
        }

        protected bool InheritDSLConnection
        {
            get { return _inheritDSLConnection; }
            set
            {
                // Setting true fakes a Connected notification and runs Watcher_Connected on the
                // caller's thread. Unless a dial is in progress, that blocks for about 2.5 s.
                // Setting false only stores the flag.
                _inheritDSLConnection = value;
                if (_inheritDSLConnection)
                {
                    RasConnectionEventArgs evt = new RasConnectionEventArgs(RasConnectionState.Connected);
                    Watcher_Connected(evt);
                }
            }
        }

        /// <summary>
        /// Events are enabled here, at construction, so watcher notifications can arrive before
        /// Connect is ever called.
        /// </summary>
        protected void InitializeComponent()
        {            
            _log = new AppLog("", true);
            _rasDialCallback = new RasDef.RasStructCommon.RasDialFunc2(RasDialCallback);

            _connectionWatcher = new RasConnectionWatcher();
            _connectionWatcher.Connected += new RasConnectionWatcher.RasNotificationDelegate(Watcher_Connected);
            _connectionWatcher.Disconnected += new RasConnectionWatcher.RasNotificationDelegate(Watcher_Disconnected);
            _connectionWatcher.EnableRaisingEvents = true;

            _rasVersion = "";
            _pppExtensions = "0";
            _swCompression = "0";
            _baudRate = "";
            _popType = "5";
            _accessType = "L";
            _serverIPAddress = "";
            _clientIPAddress = "";
            _connectionFailureReasonCode = 0;
        }

        #region IRasAdapter Members

        /// <summary>
        /// Connect
        /// </summary>
        /// <param name="connParam"></param>
        /// <returns></returns>
        public virtual bool Connect(IRasConnectParam connParam)
        {            
            // Returns true once the dial has started, not when the link is up; the connected or
            // error result comes later through RasDialCallback.
            try
            {               
                _disconnectInitiated = false;
                _connectionFailureReasonCode = 0;
                _handle = null;

                ServiceName = connParam.ServiceName;
                if (String.IsNullOrEmpty(ServiceName))
                {
                    // An empty or null service name falls back to the fixed "DSL Connection" text,
                    // and through the ServiceName setter it also becomes the network name.
                    ServiceName = "DSL Connection";
                }

                RASDeviceInfo rasDevInfo = DeviceInfo as RASDeviceInfo;

                RasDevice rasDevice = null;

                if (null != rasDevInfo)
                {
                    rasDevice = rasDevInfo.RASDevice;
                }

                _log.Info("Started connection to service {0}.", ServiceName);

                NotifyDSLStateMachine(new _DSLAdapterLinkConnectingEvent(rasDevInfo.Id));

                PostEvent(new DSLConnectingEvent("LinkConnecting", rasDevInfo.Id, rasDevice.DeviceName, NetworkInfo.NetworkName));

                bool createEntry = CreateRasEntry();
                if (createEntry)
                {
                    // Dials asynchronously, so InternalDial returns right away and progress is
                    // reported through RasDialCallback.
                    _handle = InternalDial(connParam, true);
                }

                // This covers both a failed entry creation and an unusable handle from
                // InternalDial. In the XP subclass the handle is invalid, for example, when a dial
                // is already in progress or a required name is empty. Either way the state machine
                // is sent back to disconnected after the "connecting" events posted above.
                if (!createEntry || CommonInteropUtil.IsHandleInvalidOrClosed(_handle))
                {                    
                    Thread.Sleep(100);
                    
                    NotifyDSLStateMachine(new _DSLAdapterLinkDisconnectedEvent(rasDevInfo.Id));

                    PostEvent(new DSLConnectionErrorEvent("LinkDisconnected", rasDevInfo.Id, rasDevice.DeviceName, NetworkInfo.NetworkName, "Ras entry could not created"));

                    _log.Info("RAS entry creation failed.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes a false return; events already posted by this call are not
                // withdrawn.
                _log.Error (ex);
                return false;
            }

            return true;
        }	
		
        /// <summary>
        /// Disconnect
        /// </summary>
        /// <returns></returns>
        public virtual bool Disconnect()
        {            
            try
            {
                _log.Info("Started disconnection");

                // Set before hanging up so that callbacks arriving during the hang-up are dropped
                // instead of posting connected or error events.
                _disconnectInitiated = true;
                _connectionFailureReasonCode = 0;

                RASDeviceInfo rasDevInfo = DeviceInfo as RASDeviceInfo;

                RasDevice rasDevice = null;

                if (null != rasDevInfo)
                {
                    rasDevice = rasDevInfo.RASDevice;
                }

                NotifyDSLStateMachine(new _DSLAdapterLinkDisconnectingEvent(rasDevInfo.Id));

                PostEvent(new DSLDisconnectingEvent("LinkDisconnecting", rasDevInfo.Id, rasDevice.DeviceName, NetworkInfo.NetworkName));

                DisconnectInternal();

                NotifyDSLStateMachine(new _DSLAdapterLinkDisconnectedEvent(rasDevInfo.Id));

                PostEvent(new DSLDisconnectedEvent("LinkDisconnected", rasDevInfo.Id, rasDevice.DeviceName, NetworkInfo.NetworkName));   
            }
            catch (Exception ex)
            {
                _log.Error (ex);       
                return false;
            }

            // Reached only when no exception occurred; on failure _handle keeps its previous
            // value.
            _handle = RasStructCommon.INVALID_HANDLE_VALUE;
            return true;
        }

        /// <summary>
        /// Sends link events for outside listeners and logs the event's name, adapter and network.
        /// NotifyDSLStateMachine sends the internal state-machine events through the same
        /// dispatcher and ignores null.
        /// </summary>
        protected void PostEvent(AbstractLinkEvent evt)
        {
            _log.Info("ixriVo: send event: {0} on device {1}, network: {2}", evt.Name, evt.AdapterGUID, evt.NetworkName);
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        protected void NotifyDSLStateMachine(_DSLAdapterStateEvent evt)
        {
            if (evt == null)
                return;

            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }    
        
        /// <summary>
        /// When no active connection matches _handle, or it has no statistics, this returns the
        /// object with only the adapter id set here.
        /// </summary>
        public IAdapterStatistics GetConnectionStatistics()
        {
            DefaultAdapterStatistics astats = new DefaultAdapterStatistics(DeviceInfo.Id);

            RasConnection conn = RasConnection.GetActiveConnectionByHandle(_handle);
            if (conn != null)
            {
                RasLinkStatistics stats = conn.GetConnectionStatistics();
                if (stats != null)
                {
                    astats.BytesReceived = stats.BytesReceived;
                    astats.BytesSent = stats.BytesTransmitted;
                    astats.Speed = stats.LinkSpeed;
                }
            }
            return astats;
        }

        #region Abstract methods

        /// <summary>
        /// Subclasses supply the connection check, the phonebook entry, the dial itself and the
        /// PPP-extension and compression strings.
        /// </summary>
        public abstract bool IsConnected { get; }
        protected abstract bool CreateRasEntry();

        /// <summary>
        /// Connect treats an invalid or closed handle from this method as a failed connection.
        /// </summary>
        protected abstract RasHandle InternalDial (IRasConnectParam credentials,
                                                   bool             asynchronous);

        public abstract string PPPExtensions { get; }
        public abstract string SWCompression { get; }
        #endregion

        #endregion

        /// <summary>
        /// Hangs up under _syncRoot, so it cannot interleave with a dial start or a callback, and
        /// skips a null or invalid handle. Exceptions are logged, and _dialing is cleared in every
        /// case, outside the lock.
        /// </summary>
        protected void DisconnectInternal()
        {
            try
            {
                lock (_syncRoot)
                {
                    if ((_handle != null) && (!_handle.IsInvalid))
                    {
                        RasDialHelper.Instance.HangUp(_handle, 50);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            _dialing = false;
        }

        /// <summary>
        /// Win32 RasDial notification handler. Returning false asks RAS to stop sending further
        /// notifications for this dial. Intermediate states with error code 0 return true and post
        /// nothing.
        /// </summary>
        protected bool RasDialCallback (int callbackId, 
                                        int subEntryId, 
                                        IntPtr dangerousHandle, 
                                         int message, 
                                         RasConnectionState state, 
                                         int errorCode, 
                                         int extendedErrorCode)
        {
            bool retval = true; 

            lock (_syncRoot)
            {
                _log.Info("RasDialCallback called with code:{0} ", errorCode);

                // Covers notifications that arrive after an explicit disconnect, or after the dial
                // was already cleared by a hang-up.
                if (!_dialing || _disconnectInitiated)
                {
                    retval = false;
                    return retval;
                }

                string msg = null;
                // The message is looked up only for a non-zero code, so the "connected" log
                // normally shows an empty message.
                if (errorCode != 0)
                    msg = RasDialHelper.Instance.GetRasErrorString(errorCode);

                RASDeviceInfo rasDevInfo = DeviceInfo as RASDeviceInfo;

                RasDevice rasDevice = null;

                if (null != rasDevInfo)
                {
                    rasDevice = rasDevInfo.RASDevice;
                }

                if (_disconnectInitiated)
                {
                    retval = false;

                    NotifyDSLStateMachine(new _DSLAdapterLinkDisconnectedEvent(rasDevInfo.Id));
                    return retval;
                }                

                // _dialing stays true after a successful connect, so the watcher's own Connected
                // notification for this dial returns early and the connection is not reported
                // twice.
                if (state == RasConnectionState.Connected)
                {   
                    NotifyDSLStateMachine(new _DSLAdapterLinkConnectedEvent(rasDevInfo.Id));
                    
                    PostEvent(new DSLConnectedEvent("LinkConnected", rasDevInfo.Id, rasDevice.DeviceName, NetworkInfo.NetworkName));
                    
                    _log.Info("DSL connection completed, message{0}", msg);
                }               
                else
                {                        
                    if (errorCode != 0)
                    {
                        // Called while _syncRoot is already held; C# locks are reentrant on the
                        // same thread, so the nested lock in DisconnectInternal does not block. It
                        // also clears _dialing.
                        DisconnectInternal();

                        // For example, code 691 with extended code 0 gives "Error during DSL
                        // connection; error code: 691, extended error code:0, error message "
                        // followed by the RAS text for that code.
                        string strError = string.Format("Error during DSL connection; error code: {0}, extended error code:{1}, error message {2}",
                            errorCode, extendedErrorCode, msg); 

                        _log.Info("Error during DSL connection; error code: {0}, extended error code:{1}, error message {2}", errorCode, extendedErrorCode, msg);

                        retval = false;

                        NotifyDSLStateMachine(new _DSLAdapterLinkDisconnectedEvent(rasDevInfo.Id));

                        if (errorCode == 691)
                        {
                            //691 : "The remote access server rejected the connection because the name and password combination you supplied is not recognized.  Redial the connection and type a valid user name and password combination in the dialog box provided";                            
                            PostEvent(new CredentialErrorEvent("LinkConnecting", rasDevInfo.Id, rasDevice.DeviceName, NetworkInfo.NetworkName, strError));
                        }
                        else
                        {
                            PostEvent(new DSLConnectionErrorEvent("LinkDisconnected", rasDevInfo.Id, rasDevice.DeviceName, NetworkInfo.NetworkName, strError));
                            
                        }

                        // Kept for ConnectionFailureReasonCode until the next Connect, Disconnect
                        // or watcher disconnect resets it to 0.
                        _connectionFailureReasonCode = errorCode;                        
                    }
                }	
            }

            return retval;
        }
	
        /// <summary>
        /// Reports a connection seen by the watcher, or faked by the InheritDSLConnection setter,
        /// when no dial of this adapter is in progress. It runs on the caller's thread and blocks
        /// for about 2.5 s in total.
        /// </summary>
        private void Watcher_Connected(RasConnectionEventArgs e)
        {
            _log.Info("Watcher_Connected called with code:{0} ", e.RasConnection.ToString ());
            if (_dialing)
                return;

            // Clears a previous disconnect mark so that later dial callbacks are not dropped.
            _disconnectInitiated = false;

            // This handling is needed to address late timing issues in Connection observer. 
            Thread.Sleep(500);

            RASDeviceInfo rasDevInfo = DeviceInfo as RASDeviceInfo;

            RasDevice rasDevice = null;

            if (null != rasDevInfo)
            {
                rasDevice = rasDevInfo.RASDevice;
            }

            NotifyDSLStateMachine(new _DSLAdapterLinkConnectedEvent(rasDevInfo.Id));

            // Send Connected event twice because sometimes after Link is Connected  
            // watchdog or CM itself will send DSL Connect request again because
            // State machine is in 'Connecting' State 
            PostEvent(new DSLLinkConnectedEvent("LinkConnected", rasDevInfo.Id, rasDevice.DeviceName, NetworkInfo.NetworkName));

            Thread.Sleep(2000);

            PostEvent(new DSLConnectedEvent("LinkConnected", rasDevInfo.Id, rasDevice.DeviceName, NetworkInfo.NetworkName));
        }

        /// <summary>
        /// Reports a drop seen by the watcher, whoever caused it. It marks the disconnect first, so
        /// pending dial callbacks are dropped, then posts "disconnecting" and, 500 ms later,
        /// "disconnected".
        /// </summary>
        private void Watcher_Disconnected(RasConnectionEventArgs e)
        {
            try
            {
                _log.Info("Watcher_Disconnected called with code: {0}", e.RasConnection);

                _disconnectInitiated = true;
                _connectionFailureReasonCode = 0;

                RASDeviceInfo rasDevInfo = DeviceInfo as RASDeviceInfo;

                RasDevice rasDevice = null;

                if (null != rasDevInfo)
                {
                    rasDevice = rasDevInfo.RASDevice;
                }

                NotifyDSLStateMachine(new _DSLAdapterLinkDisconnectingEvent(rasDevInfo.Id));

                PostEvent(new DSLDisconnectingEvent("LinkDisconnecting", rasDevInfo.Id, rasDevice.DeviceName, NetworkInfo.NetworkName));

                Thread.Sleep(500);

                NotifyDSLStateMachine(new _DSLAdapterLinkDisconnectedEvent(rasDevInfo.Id));
                
                PostEvent(new DSLDisconnectedEvent("LinkDisconnected", rasDevInfo.Id, rasDevice.DeviceName, NetworkInfo.NetworkName));
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                // On an exception this returns before the handle and _dialing are reset below.
                return;
            }

            // With the handle invalid, GetConnectionStatistics finds no connection; the XP
            // IsConnected then looks the connection up by entry name instead.
            _handle = RasStructCommon.INVALID_HANDLE_VALUE;
            _dialing = false;
        }

        protected string _rasVersion;
        /// <summary>
        /// Reads the product version of rasapi32.dll in the system directory on every access; if
        /// that fails, it returns the last value read, which is empty until a read succeeds.
        /// </summary>
        public string RasVersion
        {
            get
            {
                try
                {
                    FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(System.Environment.SystemDirectory + @"\rasapi32.dll");
                    _rasVersion = fileVersionInfo.ProductVersion;
                }
                catch ( Exception ex )
                {
                    _log.Info( ex );
                }
                return _rasVersion;
            }
        }


        /// <summary>
        /// Starts as "0"; the subclass's PPPExtensions getter sets it to "1" when the entry
        /// disables LCP extensions.
        /// </summary>
        protected string _pppExtensions;

        /// <summary>
        /// Starts as "0"; the subclass's SWCompression getter sets it to "1" when the entry enables
        /// software compression.
        /// </summary>
        protected string _swCompression;

        protected string _baudRate;
        public string BaudRate
        {
            get
            {
                return _baudRate;
            }
        }

        protected string _popType;
        public string POPType
        {
            get
            {
                return _popType;
            }
        }

        protected string _accessType;
        public string AccessType
        {
            get
            {
                return _accessType;
            }
        }

        protected string _serverIPAddress;
        /// <summary>
        /// Queries the IP projection of the current connection whenever the handle is non-null; on
        /// an exception it returns the last stored value, which starts empty.
        /// </summary>
        public string ServerIPAddress
        {
            get 
            {
                string clientIP = "";
                string serverIP = "";

                try
                {
                    if (null != _handle)
                    {
                        RasDialHelper.Instance.GetProjectionInfo(_handle, RasStruct.RASPROJECTION.IP, out clientIP, out serverIP);

                        _serverIPAddress = serverIP;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
                return _serverIPAddress; 
            }
        }

        protected string _clientIPAddress;
        /// <summary>
        /// Unlike ServerIPAddress, this queries even when _handle is null; any exception is logged
        /// and the last stored client address is returned.
        /// </summary>
        public string ClientIPAddress
        {
            get 
            {
                string clientIP = "";
                string serverIP = "";
                try
                {
                    RasDialHelper.Instance.GetProjectionInfo(_handle, RasStruct.RASPROJECTION.IP, out clientIP, out serverIP);
                    _clientIPAddress = clientIP;
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
                return _clientIPAddress; 
            } 
        }

        protected int _connectionFailureReasonCode;
        /// <summary>
        /// 0 means no failure is recorded; otherwise it holds the last non-zero RAS error code from
        /// a dial callback, such as 691.
        /// </summary>
        public int ConnectionFailureReasonCode
        {
            get
            {
                return _connectionFailureReasonCode;
            }
        }
    }
}
