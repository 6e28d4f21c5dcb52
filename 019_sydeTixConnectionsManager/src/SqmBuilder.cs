using System;
using System.Collections.Generic;
using sydeTix;
using sydeTix.Constants;
using sydeTix.AdapterCommon;
using sydeTix.SQM.SQMRecorder;
using sydeTix.Logger;
using sydeTix.EPcmdHelper;
using sydeTix.NetworkConnectionsProfiler;
using sydeTix.EngineDefinitions;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.SensitiveDataStore;
using sydeTix.MobilityServiceDataAccess;
using sydeTix.EventDispatchAndSink;
using sydeTix.MobilityService.Events;
using sydeTix.MB;
using sydeTix.RasAdapter;

namespace sydeTix.ConnectionsManager
{
  /// <summary>
  /// This class manages all SQM Data Posting by calling SQM API methods based on current connectivity status
  /// </summary>
  public class SqmBuilder
  {
    #region Constants

    private const int SQM_ESTABLISHED_CONNECTION_STATUS_CODE = 0;
    internal const int SQM_GENERIC_FAILED_STATUS_CODE = 1;
    private const int SQM_CONNECT_STATUS_SUCCESS = 1;
    private const int SQM_CONNECT_STATUS_FAIL = 0;
    private const string DEFAULT_SQM_IDENTITY_FORMAT = "%u@%d";

    /// these correspond to tokens in SqmIdentity.xml metaSQMIdentity
    private const string UserNameIdentifier = "%u";
    private const string DomainIdentifier = "%d";
    private const string CustomerPrefixIdentifier = "%a";

    #endregion //Constants

    #region Member Variables

    private readonly GenericAdapter _adapter;
    private readonly IAppLog _log;

    // this needs to be initialized after the SQM DLL is already initialized
    private readonly SQMConnectionHelper _sqmConnectionHelper;

    // persistent state to build the correct SQM  messages
    private readonly SQMSessionParams _newSessionParams = new SQMSessionParams();

    #endregion // Member Variables

    #region Methods
    
    /// <summary>
    /// This constructor leaves the adapter, log and helper null. Any method that uses them will
    /// throw on an instance built this way.
    /// </summary>
    public SqmBuilder()
    {
    }

    /// <param name="adapter"></param>
    /// <param name="log"></param>
    public SqmBuilder(GenericAdapter adapter, IAppLog log)
    {
      this._adapter = adapter;
      this._log = log;
      this._sqmConnectionHelper = new SQMConnectionHelper(adapter);
      // Runs last so the adapter and log are already set. A failure here is logged and does not
      // stop construction.
      this.CreateSQMDeviceRecord(adapter);
    }

    /// <summary>
    /// Holds SQM_GENERIC_FAILED_STATUS_CODE (1) from the start of a connect until a later report
    /// replaces it.
    /// </summary>
    public int SqmErrorCode
    {
      get
      {
        return this._newSessionParams.ConnectionStatusCode;
      }
    }

    /// <summary>
    /// This function collects the parameters like Device Model Number, AdapterVersion, FriendlyName, Media, OSVersion, etc.
    /// and saves it in the persistent state are sends it down to the SQM Data Posting interface.
    /// </summary>
    private void CreateSQMDeviceRecord(GenericAdapter adapter)
    {
      try
      {
        SQMDeviceHelper sqmDeviceHelper = new SQMDeviceHelper();
        sqmDeviceHelper.CreateSQMDeviceRecord(adapter);
      }
      catch (Exception ex)
      {
        this._log.Error("SqmBuilder : CreateSQMDeviceRecord : Exception: {0}", ex);
      }
    }

    /// <summary>
    /// Records Connect Process Start time in UTC format.
    /// </summary>
    public void RecordStart()
    {
      this._newSessionParams.StartTime = DateTime.UtcNow.ToString("u");
    }

    /// <summary>
    /// Collects necessary parameters required to create the SQM Record such as ISEEL Session ID, User Name, Domain Name, Password, 
    /// Login Format, Network Name, ISEEL mode enabled or No etc.
    /// </summary>
    /// <param name="loginFormat"></param>
    /// <param name="userName"></param>
    /// <param name="domainName"></param>
    /// <param name="password"></param>
    /// <param name="iSEELEnabled"></param>
    /// <param name="network"></param>
    public void SendClientConnectEvent(string loginFormat, string userName, string domainName, string password, bool iSEELEnabled, OpenMobileNetwork network)
    {
      this._newSessionParams.StartTime = DateTime.UtcNow.ToString("u");
      this._newSessionParams.SessionID = USID.Instance.GetUniqueSessionId(iSEELEnabled);

      this._newSessionParams.CurrentConnectStatus = SQMSessionParams.AdapterCurrentStatus.CONNECTING;
      // Seeds the attempt as a generic failure. ReportExternalConnectionTermination overwrites the
      // code only while it still holds this value.
      this._newSessionParams.ConnectionStatusCode = SQM_GENERIC_FAILED_STATUS_CODE;

      this._newSessionParams.LoginFormat = loginFormat;
      this._newSessionParams.UserName = userName;
      this._newSessionParams.DomainName = domainName;
      this._newSessionParams.Password = password;
      this._newSessionParams.ISEELEnabled = iSEELEnabled;

      this._newSessionParams.NetworkName = network.NetworkName;
      this._newSessionParams.NetInfo = network;

      this._newSessionParams.SqmIdentity = SqmIdentity.Instance.Value;
      this._newSessionParams.AlternateIDs = SqmIdentity.Instance.GetAlternateIDs();
    }

    /// <summary>
    /// This signifies that the connection has been established.
    /// </summary>
    /// <param name="networkName"></param>
    /// <param name="omNetwork"></param>
    /// <param name="connectingPerRequest"></param>
    public void ConnectDone(string networkName, OpenMobileNetwork omNetwork, bool connectingPerRequest)
    {
      // One timestamp is used as the start time, the stop time and the venue history time of the
      // established session, so all three agree.
      string sessionStartTime = DateTime.UtcNow.ToString("u"); // incase nothing was stored during Connected

      // Session data is rebuilt when the connection did not come from a request, or when the
      // earlier attempt already ended as Stopped. In either case the values from
      // SendClientConnectEvent cannot be relied on.
      if (!connectingPerRequest || this._newSessionParams.CurrentConnectStatus == SQMSessionParams.AdapterCurrentStatus.DISCONNECTED)
      {
        MultiAccountMgr multiAccountMgr = MultiAccountMgr.Instance;
        if (null != multiAccountMgr)
        {
          string masterAccountName = MultiAccountMgr.Instance.GetMasterAccountName(true);
          if (!string.IsNullOrEmpty(masterAccountName))
          {
            AuthenticationInfo authInfo = ConnectionsManagerUtil.GetAuthenticationInfo(masterAccountName);
            if (authInfo != null)
            {
              this._newSessionParams.UserName = authInfo.Username ?? string.Empty;
              this._newSessionParams.DomainName = authInfo.Domain ?? string.Empty;
            }
          }
        }
        else
        {
          this._log.Info("**** WARNING. Master Account missing ****");
        }

        this._newSessionParams.SqmIdentity = SqmIdentity.Instance.Value;
        this._newSessionParams.AlternateIDs = SqmIdentity.Instance.GetAlternateIDs();
        // The password is cleared before the start record is built from these params.
        this._newSessionParams.Password = string.Empty;

        this._newSessionParams.ISEELEnabled = false;

        // When no network is passed in, it is looked up by name among the warm networks. If none
        // matches, NetInfo stays null and the venue history step is skipped.
        OpenMobileNetwork network = omNetwork; // incase null
        if (null == network)
        {
          List<OpenMobileNetwork> warmNetworks = ConnectionsManager.Instance.GetWarmNetworks();
          foreach (OpenMobileNetwork net in warmNetworks)
          {
            if (net.NetworkName == networkName)
            {
              network = net;
              break;
            }
          }
        }
        this._newSessionParams.NetInfo = network;
        this._newSessionParams.NetworkName = null != network ? network.NetworkName : networkName;

        // The dialer counter is incremented before the session id is taken, so a rebuilt session
        // gets a new id.
        USID.Instance.IncrementDialerCounter();
        this._newSessionParams.SessionID = USID.Instance.GetUniqueSessionId(this._newSessionParams.ISEELEnabled);

        this._newSessionParams.ConnectionStatus = 1;
        if (this._newSessionParams.ConnectionStatusCode == 0)
        {
          this._newSessionParams.ConnectionStatusCode = 14407; //Connect Status Code = Established Connection.
        }
        
        // Overwrites any start time set earlier so it matches the stop time set below.
        this._newSessionParams.StartTime = sessionStartTime;
        EPCmdProxy.Instance.SetBusVariable(new BusVariable("connectReason", "unknown"), true); // Reset back to unknown		
      }
      else
      {
        this._newSessionParams.ConnectionStatus = 1;
        if (this._newSessionParams.ConnectionStatusCode == 0)
        {
          this._newSessionParams.ConnectionStatusCode = SQM_ESTABLISHED_CONNECTION_STATUS_CODE;
        }
      }

      this._newSessionParams.StopTime = sessionStartTime;
      this._newSessionParams.CurrentConnectStatus = SQMSessionParams.AdapterCurrentStatus.CONNECTED;

      // Venue history is written only when network info is available. The start record is sent in
      // either case.
      if (null != this._newSessionParams.NetInfo)
      {
        using (VenueHistoryStore venueHistory = new VenueHistoryStore())
        {
          venueHistory.AddConnectionHistory(this._newSessionParams.NetInfo, sessionStartTime, SQM_CONNECT_STATUS_SUCCESS, this._newSessionParams.ConnectionStatusCode, -1, -1);
          MobilityEngineEventDispatcher.DispatchEvent(new ConnectionHistoryUpdatedEvent(this._newSessionParams.NetInfo));
          venueHistory.StartSessionHistoryStats(this._newSessionParams.NetInfo, sessionStartTime, _adapter.DeviceInfo.Media);
        }
      }

      this._sqmConnectionHelper.SQMCreateConnectionStartRecord(this._newSessionParams);

      // Reset back to default values
      this._newSessionParams.StartTime = string.Empty;
      this.ResetGISParams();
    }

    /// <summary>
    /// Updates the start time of disconnect.
    /// </summary>
    /// <param name="disconnectReason"></param>
    public void BeginDisconnect(EnumDisconnectReason disconnectReason)
    {
      this._newSessionParams.StartTime = DateTime.UtcNow.ToString("u"); // start time is that of the disconnect

      // to be used during SQM scenarios where ConnectionMgr.Disconnect is called e.g USERTERMINATED
      this._newSessionParams.DisconnectReasonCode = disconnectReason.ToString("d");
    }

    /// <summary>
    /// Gathers usage statistics like Bytes sent & receieved.
    /// </summary>
    /// <param name="bytesRcvd"></param>
    /// <param name="bytesSent"></param>
    public void UpdateUsage(long bytesRcvd, long bytesSent)
    {
      this._newSessionParams.BytesRecvd = bytesRcvd;
      this._newSessionParams.BytesSent = bytesSent;
    }

    /// <summary>
    /// Shutdown and sleep both close the session with a zero-length span, using the same timestamp
    /// for start and stop. They do this without checking the current state.
    /// </summary>
    public void OnServiceShutdown()
    {
      string sessionStopTime = DateTime.UtcNow.ToString("u");
      this._newSessionParams.StartTime = sessionStopTime;
      this._newSessionParams.DisconnectReasonCode = ((int)EnumDisconnectReason.DISCONNECT_ON_SERVICE_SHUTDOWN).ToString("d");
      this._newSessionParams.StopTime = sessionStopTime;

      this.UpdateSessionHistory(sessionStopTime);

      this._sqmConnectionHelper.SQMCreateConnectionStopRecord(this._newSessionParams);
      SQMWiFiDetailDiagCollector.Instance.CreateWiFiDetailsDiagRecord(this._newSessionParams.NetInfo);
    }

    public void OnSleepHibernatePowerEvent()
    {
      string sessionStopTime = DateTime.UtcNow.ToString("u");
      this._newSessionParams.StartTime = sessionStopTime;
      this._newSessionParams.DisconnectReasonCode = ((int)EnumDisconnectReason.DISCONNECT_ON_SUSPEND).ToString("d");
      this._newSessionParams.StopTime = sessionStopTime;

      this.UpdateSessionHistory(sessionStopTime);

      this._sqmConnectionHelper.SQMCreateConnectionStopRecord(this._newSessionParams);
      SQMWiFiDetailDiagCollector.Instance.CreateWiFiDetailsDiagRecord(this._newSessionParams.NetInfo);
    }

    /// <summary>
    /// Venue history failures are logged and reported as false, so telemetry errors never interrupt
    /// the connection flow.
    /// </summary>
    private bool AddConnectionHistory(OpenMobileNetwork omNetwork, int resultCode, int connectionStatusCode, int rtnStatus, int credStatus)
    {
      bool result = false;
      try
      {
        using (VenueHistoryStore venueHistory = new VenueHistoryStore())
        {
          result = venueHistory.AddConnectionHistory(omNetwork, resultCode, connectionStatusCode, rtnStatus, credStatus);
          MobilityEngineEventDispatcher.DispatchEvent(new ConnectionHistoryUpdatedEvent(omNetwork));
        }
      }
      catch (Exception ex)
      {
        this._log.Info("Failed writing venue history: {0}", ex);
      }

      return result;
    }

    /// <summary>
    ///  This function signifies the end of the Disconnect Process. It first creates the WiFi details diagnostics record.
    ///  If the connection was still being established, it records the failure in the venue history and sends the SQM
    ///  ConnectionStart Message. If the connection was established, it updates the Session History and sends the SQM
    ///  ConnectionStop Message. In both cases the session ends in the STOPPED state.
    /// </summary>
    public void EndDisconnect()
    {
      string sessionStopTime;

      DateTime stopTime = DateTime.UtcNow;
      sessionStopTime = stopTime.ToString("u");

      SQMWiFiDetailDiagCollector.Instance.CreateWiFiDetailsDiagRecord(this._newSessionParams.NetInfo);

      // We only end the connection process if we were in the middle of connecting when the user hits disconnect or 
      // from BusMonitor when iFlash network is lost.
      if (this._newSessionParams.CurrentConnectStatus == SQMSessionParams.AdapterCurrentStatus.CONNECTING)
      {
        // let us record this failure in postal
        this._newSessionParams.ConnectionStatus = SQM_CONNECT_STATUS_FAIL;
        this._log.Verbose("EndDisconnect() ConnectionStatusCode={0}", this._newSessionParams.ConnectionStatusCode);
        this.AddConnectionHistory(this._newSessionParams.NetInfo, this._newSessionParams.ConnectionStatus, this._newSessionParams.ConnectionStatusCode, -1, -1);


        this._newSessionParams.StopTime = DateTime.UtcNow.ToString("u");
        this._sqmConnectionHelper.SQMCreateConnectionStartRecord(this._newSessionParams);
        
        // End Session
        this._newSessionParams.CurrentConnectStatus = SQMSessionParams.AdapterCurrentStatus.DISCONNECTED;

        this.ResetGISParams();
      }
      else if(this._newSessionParams.CurrentConnectStatus == SQMSessionParams.AdapterCurrentStatus.CONNECTED)
      {
        if (string.IsNullOrEmpty(this._newSessionParams.StartTime))
        {
          this._newSessionParams.StartTime = DateTime.UtcNow.ToString("u");
        }

        this._newSessionParams.StopTime = sessionStopTime;

        // When no reason was given, one is inferred from the media type. Ethernet gets
        // IPAcquireFailure; any other media gets AuthenticationStateFailure.
        if (string.IsNullOrEmpty(this._newSessionParams.DisconnectReasonCode))
        {
          if (this._adapter.DeviceInfo.Media == EnumMediaType.Ethernet)
          {
            this._newSessionParams.DisconnectReasonCode = ((int)EnumDisconnectReason.UNKNOWN).ToString("d");
          }
          else
          {
            this._newSessionParams.DisconnectReasonCode = ((int)EnumDisconnectReason.DEFAULT_DISCONNECT_REASON).ToString("d");
          }
        }

        this.UpdateSessionHistory(sessionStopTime);

        this._sqmConnectionHelper.SQMCreateConnectionStopRecord(this._newSessionParams);
        this._newSessionParams.CurrentConnectStatus = SQMSessionParams.AdapterCurrentStatus.DISCONNECTED;

        // reset for new login attempt
        if (!string.IsNullOrEmpty(this._newSessionParams.LoginFormat))
        {
          this._newSessionParams.LoginFormat = string.Empty;
        }
      }
    }

    public void UpdateSessionHistory(string sessionStopTime)
    {
      // Created without a using block, unlike the other VenueHistoryStore uses in this class.
      VenueHistoryStore venueHistory = new VenueHistoryStore();
      venueHistory.StopSessionHistoryStats(this._newSessionParams.NetInfo, sessionStopTime, _adapter.DeviceInfo.Media);
    }

    /// <summary>
    /// This function clears GIS Session Params if the session is cancelled by the user before it is established successfully.
    /// </summary>
    public void ReportCancel()
    {
      // A start record is sent only if an attempt was in progress. The GIS fields are always
      // cleared.
      if (this._newSessionParams.CurrentConnectStatus == SQMSessionParams.AdapterCurrentStatus.CONNECTING)
      {
        this._newSessionParams.CurrentConnectStatus = SQMSessionParams.AdapterCurrentStatus.DISCONNECTED;
        this._newSessionParams.ConnectionStatus = SQM_CONNECT_STATUS_FAIL;
        this._newSessionParams.ConnectionStatusCode = 23003; //Connect Status Code in Cancellation.

        this._newSessionParams.StopTime = DateTime.UtcNow.ToString("u");
        this._sqmConnectionHelper.SQMCreateConnectionStartRecord(this._newSessionParams);
      }

      this.ResetGISParams(); // Clear any latest browser start data
    }

    /// <summary>
    /// Only an attempt that is still connecting is closed. The status code depends on the adapter
    /// type.
    /// </summary>
    public void ReportLinkFailure()
    {
      if (this._newSessionParams.CurrentConnectStatus == SQMSessionParams.AdapterCurrentStatus.CONNECTING)
      {
        this._newSessionParams.CurrentConnectStatus = SQMSessionParams.AdapterCurrentStatus.DISCONNECTED;
        this._newSessionParams.ConnectionStatus = SQM_CONNECT_STATUS_FAIL;

        // A DSL adapter that does not cast keeps the earlier status code.
        if (this._adapter.DeviceInfo.Media == EnumMediaType.DSL)
        {
          DSLAdapter dslAdapter = this._adapter as DSLAdapter;
          if (null != dslAdapter)
          {
            this._newSessionParams.ConnectionStatusCode = dslAdapter.ConnectionFailureReasonCode;
          }
        }
        else if (this._adapter.DeviceInfo.Media == EnumMediaType.MobileData)
        {
          // Assumes a WWAN adapter is an MBAdapter. A failure code of 0 counts as none and falls
          // back to 19001.
          MBAdapter mbAdapter = this._adapter as MBAdapter;
          this._log.Info("SQM: mbAdapter.ConnectionFailureReasonCode {0} ", mbAdapter.ConnectionFailureReasonCode);
          int mbStatusCode = 0;

          if (mbAdapter.ConnectionFailureReasonCode != 0)
          {
            mbStatusCode = mbAdapter.ConnectionFailureReasonCode;
          }
          else
          {
            mbStatusCode = 19001; //Connect Status Code 19001 in Internal Error.
          }

          this._newSessionParams.ConnectionStatusCode = mbStatusCode;
        }
        else
        {
          int resultCode = 19001; //Connect Status Code 19001 in Internal Error.
          this._newSessionParams.ConnectionStatusCode = resultCode;
        }
        //Write to disk as VenueHistory !
        this.AddConnectionHistory(this._newSessionParams.NetInfo, this._newSessionParams.ConnectionStatus, this._newSessionParams.ConnectionStatusCode, -1, -1);

        this._newSessionParams.StopTime = DateTime.UtcNow.ToString("u");
        this._sqmConnectionHelper.SQMCreateConnectionStartRecord(this._newSessionParams);

        this.ResetGISParams();
      }
    }

    /// <summary>
    /// This function handles the status update for failed authentication scenarios.
    /// </summary>
    /// <param name="statusCode"></param>
    public void ReportAuthenticationFailure(int statusCode)
    {
      if (this._newSessionParams.CurrentConnectStatus == SQMSessionParams.AdapterCurrentStatus.CONNECTING)
      {
        this._newSessionParams.CurrentConnectStatus = SQMSessionParams.AdapterCurrentStatus.DISCONNECTED;
        this._newSessionParams.ConnectionStatus = SQM_CONNECT_STATUS_FAIL;
        this._newSessionParams.ConnectionStatusCode = statusCode;
        this.AddConnectionHistory(this._newSessionParams.NetInfo, this._newSessionParams.ConnectionStatus, this._newSessionParams.ConnectionStatusCode, -1, -1);

        this._newSessionParams.StopTime = DateTime.UtcNow.ToString("u");
        this._sqmConnectionHelper.SQMCreateConnectionStartRecord(this._newSessionParams);

        this.ResetGISParams();
      }
    }

    /// <summary>
    /// Updates the SQM corresponding to AmIOn Failure.
    /// </summary>
    /// <param name="statusCode"></param>
    public void ReportIAmOn(int statusCode)
    {
      this._newSessionParams.ConnectionStatusCode = statusCode;
    }

    /// <summary>
    /// Updates the SQM corresponding to Authentication Success.
    /// </summary>
    /// <param name="statusCode"></param>
    public void ReportAuthenticationSuccess(int statusCode)
    {
      this._newSessionParams.ConnectionStatusCode = statusCode;
    }

    // provided the next network and the id of the reason the connection above is failing,
    // this function resets the SQM params for next connection.
    // FH is excluded here, just as it is in Status Provider.
    /// <param name="nextNetwork"></param>
    /// <param name="statusCode"></param>
    public void ReportAuthenticationFailover(AuthenticatedNetwork nextNetwork, int statusCode)
    {
      // Closes the failed attempt with its own record, then starts a new attempt on the next
      // network under a new dialer count.
      if (this._newSessionParams.CurrentConnectStatus == SQMSessionParams.AdapterCurrentStatus.CONNECTING)
      {
        this._newSessionParams.CurrentConnectStatus = SQMSessionParams.AdapterCurrentStatus.DISCONNECTED;
        this._newSessionParams.ConnectionStatus = SQM_CONNECT_STATUS_FAIL;
        this._newSessionParams.ConnectionStatusCode = statusCode;

        this.AddConnectionHistory(this._newSessionParams.NetInfo, this._newSessionParams.ConnectionStatus, this._newSessionParams.ConnectionStatusCode, -1, -1);

        this._newSessionParams.StopTime = DateTime.UtcNow.ToString("u");
        this._sqmConnectionHelper.SQMCreateConnectionStartRecord(this._newSessionParams);

        this.ResetGISParams();

        USID.Instance.IncrementDialerCounter(); // iSEEL

        OpenMobileNetwork network = nextNetwork.OpenMobileNetwork;
        string userName = nextNetwork.AuthenticationInfo?.Username;
        string domainName = nextNetwork.AuthenticationInfo?.Domain;
        string pw = nextNetwork.AuthenticationInfo?.Password;
        string sdLoginFormat = nextNetwork.AuthenticationInfo != null ? nextNetwork.AuthenticationInfo.FormattedUsername : string.Empty;
        // suppress login format if this is for FH network, as we should not leak the username for such connections.
        if (!string.IsNullOrEmpty(network.DirAuthMethod) && network.DirAuthMethod.StartsWith("FH"))
        {
            sdLoginFormat = string.Empty;
        }

        this.SendClientConnectEvent(sdLoginFormat, userName, domainName, pw, network.DiriSEELEnabled, network);
      }
    }

    /// <summary>
    /// This function gathers the GIS Session Parameters like, Access Provider Name list, GSW Login Page URL & Connect URL.
    /// It also collects the location like hotel, airport etc for which the user has logged in.
    /// </summary>
    /// <param name="accessLocation"></param>
    /// <param name="locationName"></param>
    /// <param name="loginURL"></param>
    public void UpdateGISParameters(string accessLocation, string locationName, string loginURL)
    {
      // Data that arrives after the attempt leaves Connecting is ignored. It cannot be attached to
      // an ended session.
      if (this._newSessionParams.CurrentConnectStatus == SQMSessionParams.AdapterCurrentStatus.CONNECTING)
      {
        this._newSessionParams.AccessLocation = accessLocation;
        this._newSessionParams.LocationName = locationName;
        this._newSessionParams.LoginURL = loginURL;
      }
    }

    /// <summary>
    /// This function clears GIS Session Params if the session is failed because of the Incorrect Credentials.
    /// </summary>
    public void NewCredentialsRequested()
    {
      // Unlike the other failure reports, this one leaves the GIS params alone.
      // NewCredentialsProvided then starts a new attempt under a new session id.
      if (this._newSessionParams.CurrentConnectStatus == SQMSessionParams.AdapterCurrentStatus.CONNECTING)
      {
        this._newSessionParams.CurrentConnectStatus = SQMSessionParams.AdapterCurrentStatus.DISCONNECTED;
        this._newSessionParams.ConnectionStatus = SQM_CONNECT_STATUS_FAIL;
        this._newSessionParams.ConnectionStatusCode = 17100; //Connect Status Code 17100 in case of incorrect credentials.
        this.AddConnectionHistory(this._newSessionParams.NetInfo, this._newSessionParams.ConnectionStatus, this._newSessionParams.ConnectionStatusCode, -1, -1);

        this._newSessionParams.StopTime = DateTime.UtcNow.ToString("u");
        this._sqmConnectionHelper.SQMCreateConnectionStartRecord(this._newSessionParams);
      }
    }

    public void NewCredentialsProvided(AuthenticationInfo authinfo)
    {
      // Null credential fields are stored as empty strings.
      this._newSessionParams.UserName = authinfo.Username ?? string.Empty;
      this._newSessionParams.DomainName = authinfo.Domain ?? string.Empty;
      this._newSessionParams.Password = authinfo.Password ?? string.Empty;
      this._newSessionParams.LoginFormat = authinfo.FormattedUsername ?? string.Empty;

      // update the Session ID as a new connection attempt is going on.
      this._newSessionParams.SessionID = USID.Instance.GetUniqueSessionId(this._newSessionParams.ISEELEnabled);

      this._newSessionParams.StartTime = DateTime.UtcNow.ToString("u");

      this._newSessionParams.CurrentConnectStatus = SQMSessionParams.AdapterCurrentStatus.CONNECTING;

      this._newSessionParams.SqmIdentity = SqmIdentity.Instance.Value;
      this._newSessionParams.AlternateIDs = SqmIdentity.Instance.GetAlternateIDs();
    }

    /// <summary>
    /// This function creates Usage Type of SQM Record in the SQM Messaging API.
    /// </summary>
    /// <param name="totalBytesSent"></param>
    /// <param name="totalBytesRecvd"></param>
    /// <param name="byTimeInterval"></param>
    /// <param name="record"></param>
    public void CreateUsageRecord(long totalBytesSent, long totalBytesRecvd, bool byTimeInterval, string record = "In Session")
    {
      SQMUsageHelper sqmUsageHelper = new SQMUsageHelper();
      SQMUsageParams usageParams = new SQMUsageParams();

      usageParams.CreationTime = DateTime.UtcNow.ToString("u");
      usageParams.BytesRcvd = totalBytesRecvd.ToString();
      usageParams.BytesSent = totalBytesSent.ToString();
      usageParams.SessionId = USID.Instance.GetCurrentSessionID();
      usageParams.RecordByTimeInterval = byTimeInterval;
      usageParams.Record = record;

      sqmUsageHelper.SQMCreateUsageRecord(usageParams);
    }

    /// <summary>
    /// This function creates the AutoTest kind of Connection Quality Record in the SQM Messaging API.
    /// </summary>
    /// <param name="newNetworkConnection"></param>
    public void CreateAutoTestSQMConnectionQualityRecord(ConnQualityEvent newNetworkConnection)
    {
      SQMConnectionQualityHelper sqmConnectQualityHelper = new SQMConnectionQualityHelper();
      SQMConnQualityParams sqmConnQualityParams = new SQMConnQualityParams
      {
        UploadDataRate = newNetworkConnection.UploadDataRate,
        DownloadDataRate = newNetworkConnection.DownloadDataRate,
        Latency = newNetworkConnection.Latency,
        PacketLoss = newNetworkConnection.PacketLoss,
        TestStatus = newNetworkConnection.TestStatus,
        SessionId = USID.Instance.GetCurrentSessionID(),
        TimeStamp = newNetworkConnection.TimeStamp,
        TestType = TestType.Auto,
        UploadServerURL = newNetworkConnection.UploadServerURL,
        DownloadServerURL = newNetworkConnection.DownloadServerURL,
      };

      sqmConnectQualityHelper.SQMCreateConnectionQualityRecord(sqmConnQualityParams);
    }

    /// <summary>
    /// This function creates the Manual kind of Connection Quality Record in the SQM Messaging API.
    /// </summary>
    /// <param name="newNetworkConnection"></param>
    public void CreateManualTestSQMConnectionQualityRecord(ConnQualityTestResult newNetworkConnection)
    {
      SQMConnectionQualityHelper sqmConnectQualityHelper = new SQMConnectionQualityHelper();
      SQMConnQualityParams sqmConnQualityParams = new SQMConnQualityParams
      {
        UploadDataRate = newNetworkConnection.UploadDataRate,
        DownloadDataRate = newNetworkConnection.DownloadDataRate,
        Latency = newNetworkConnection.Latency,
        PacketLoss = newNetworkConnection.PacketLoss,
        TestStatus = newNetworkConnection.TestStatus,
        SessionId = USID.Instance.GetCurrentSessionID(),
        TimeStamp = newNetworkConnection.TimeStamp,
        TestType = TestType.Manual,
        UploadServerURL = newNetworkConnection.UploadServerURL,
        DownloadServerURL = newNetworkConnection.DownloadServerURL,
      };

      sqmConnectQualityHelper.SQMCreateConnectionQualityRecord(sqmConnQualityParams);
    }

    public void CreateUserRoamingAcceptanceRecord(bool accepted)
    {
      EnumMediaType mediaType = this._adapter.DeviceInfo.Media;
      // Roaming consent is recorded only for mobile broadband. Other media return without writing
      // a record.
      if (mediaType != EnumMediaType.MobileData)
      {
        return;
      }

      this.CreateMBUserRoamingAcceptanceRecord(accepted);
    }

    private void CreateMBUserRoamingAcceptanceRecord(bool accepted)
    {
      SQMUserAcceptanceHelper acceptanceHelper = new SQMUserAcceptanceHelper();

      SQMUserAcceptanceParams userAcceptanceParams = new SQMUserAcceptanceParams()
      {
        AcceptDate = System.DateTime.UtcNow.ToString("u"),
        Accepted = accepted ? EnumUserAccepted.Yes : EnumUserAccepted.No,
        Matter = EnumUserAcceptanceSource.Roaming,
        SessionId = USID.Instance.GetUniqueSessionId(false)
      };

      acceptanceHelper.SQMCreateUserAcceptanceRecord(userAcceptanceParams);
    }

    private void ResetGISParams()
    {
      this._newSessionParams.AccessLocation = string.Empty;
      this._newSessionParams.LocationName = string.Empty;
      this._newSessionParams.LoginURL = string.Empty;
    }

    public void ReportAmIOnFailure()
    {
      this._newSessionParams.ConnectionStatusCode = 19106; //Connect Status Code = AmIOn Failure 19106 when both AmIOn Timer Expiry and Status Check Fails.
    }

    public void ReportIPAcquireFailure()
    {
      this._newSessionParams.ConnectionStatusCode = 19002; //Connect Status Code = IPAcquire Failure.
    }

    /// <summary>
    /// This function handles SQM Status Code updates for USERTERMINATED & UEFUSER kinds of Disconnection.
    /// </summary>
    internal void ReportExternalConnectionTermination()
    {
      // Following SQM constant is not available in the SQM Interface Specification Document, So used the value mentioned below.
      // SQM_CONNECT_STATUS_FAILED                                = 23004

      // update connection status only if the normal status wasn't already updated
      if (this._newSessionParams.ConnectionStatusCode == SQM_GENERIC_FAILED_STATUS_CODE)
      {
        this._newSessionParams.ConnectionStatusCode = 23004; // set SQM_CONNECT_STATUS_FAILED as the status code
      }
    }

    internal void ReportNetworkLostFailure()
    {
      //Following SQM constant is not available in the SQM Interface Specification Document, So used the value mentioned below.
      //SQM_NETWORK_LOST = 23010

      this._newSessionParams.ConnectionStatusCode = 23010;
    }

    #endregion // Methods
  }
}
