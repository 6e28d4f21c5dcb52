namespace iMobility.ViewModel
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Diagnostics;
  using System.Linq;
  using System.Text;
  using System.Windows;
  using System.Windows.Data;
  using System.Windows.Input;
  using System.Windows.Threading;
  using iMobility.Brokers;
  using iMobility.Model;
  using iMobility.Resources;
  using iMobility.Util;
  using iMobility.View;
  using sydeTix.BasicStructs;
  using sydeTix.Constants;
  using sydeTix.ConnectivitySDK;
  using sydeTix.Logger;
  using sydeTix.Presentation.Data;
  using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

  /// <summary>
  /// A singleton ViewModel class that provides a connection details view of the application.
  /// The ViewModel exposes information related to both general and specific details of a
  /// connection attempt. The ViewModel also exposes the status of the connection setup such
  /// as in-progress (in terms of percentages).
  /// </summary>
  public class ConnectionDetailsVM : BaseViewModel
  {
    #region Member Variables

    /// <summary>
    /// Number of steps in the connection setup process that have a measurable progression 
    /// between percentages; i.e. some steps cannot be measured and therefore have no
    /// percentage to advance to.
    /// </summary>
    private const int NetworkProgressSteps = 5;

    #endregion Member Variables

    #region Static Variables

    /// <summary>
    /// Number of extra steps in the connection setup process that are needed when the VPN client
    /// is integrated into the product.
    /// </summary>
    private const int VpnProgressSteps = 2;

    /// <summary>
    /// Provides low-level network connectivity functionality.
    /// </summary>
    private static readonly IConnectivityManager _connectivityMgr = new ConnectivityManager();

    /// <summary>
    /// A reference to the singleton DialMainPageVM view model class. 
    /// </summary>
    private static readonly DialMainPageVM _dialVM = DialMainPageVM.Instance;

    #region Static Presentation Model Commands

    /// <summary>
    /// Represents the command to navigate to the next connection prompt in the collection of prompts 
    /// being handled by the view.
    /// </summary>
    public static readonly ICommand SelectNextPromptCommand =
      new RelayCommand(o => { ConnectionDetailsVM.Instance.SelectedPromptIndex++; });

    /// <summary>
    /// Represents the command to navigate to the previous connection prompt in the collection of prompts 
    /// being handled by the view.
    /// </summary>
    public static readonly ICommand SelectPrevPromptCommand =
      new RelayCommand(o => { ConnectionDetailsVM.Instance.SelectedPromptIndex--; });

    /// <summary>
    /// Represents the command reserved for showing a test prompt; it performs no action.
    /// </summary>
    public static readonly ICommand ShowTestPromptCommand =
      new RelayCommand(o => { });

    /// <summary>
    /// Represents the command reserved for toggling all test prompts; it performs no action.
    /// </summary>
    public static readonly ICommand ToggleAllPromptsCommand =
      new RelayCommand(o => { });

    /// <summary>
    /// Represents the command to close all prompts currently shown to the user.
    /// </summary>
    public static readonly ICommand CloseAllPromptsCommand =
      new RelayCommand(o => { ConnectionDetailsVM.Instance.CloseAllConnectionPrompts(); });

    #endregion Static Presentation Model Commands

    #endregion Static Variables

    #region Instance members 

    /// <summary>
    /// Converts the session statistics reported by the connectivity SDK into model objects.
    /// </summary>
    private readonly ConnectivityBroker _connectivityBroker = new ConnectivityBroker();

    /// <summary>
    /// A collection of detailed text-based strings that describe the series of actions 
    /// taken in an attempt to initiate a connection.
    /// </summary>
    private readonly LinkedList<string> _sessionDetailsItems = new LinkedList<string>();

    /// <summary>
    /// Identifies the unique toast ID used when displaying the connection-status progress bar.  
    /// The value is 0 while no toast is registered and -1 if the toast template could not be found.
    /// </summary>
    private int _statusBarToastId;

    /// <summary>
    /// Reference to a timer used to periodically poll the connectivity SDK for updated network statistics. 
    /// </summary>
    private readonly DispatcherTimer _pollSessionStatsTimer;

    /// <summary>
    /// Reference to a timer used to delay reporting of updated network statistics to the view's 
    /// presentation model. (Currently being polled every 15 secs, but only reported in 100-millisecond 
    /// timer-intervals).
    /// </summary>
    private readonly DispatcherTimer _updateSessionStatsTimer;

    /// <summary>
    /// Reference to a timer used to delay the opening or updating of the connectivity-prompt window, in attempt to throttle
    /// the number of window-update events.
    /// </summary>
    private readonly DispatcherTimer _updateConnectivityPromptTimer;

    /// <summary>
    /// The connectivity prompt shown to the user when no networks are available.
    /// </summary>
    private ConnectionPrompt _connectivityPrompt;

    /// <summary>
    /// Backing-store field used to assign the statistical information associated with the current, active session.
    /// </summary>
    private ConnectionHistoryElement _sessionStats;

    /// <summary>
    /// Backing-store field used to assign a very generalized description of the current status/action
    /// being performed for establishing a connection (i.e. used as the title property). 
    /// </summary>
    private string _title = StringTable.TryGet(SRID.Conn_Sum_Offline);

    /// <summary>
    /// Backing-store field used to assign the session-detail.
    /// </summary>
    private string _sessionDetails;

    /// <summary>
    /// Backing-store field used to assign the most recent item appended to OldSessionDetails, i.e. the new session-details 'entry'.
    /// </summary>
    private string _newSessionDetails;

    /// <summary>
    /// Backing-store field used to assign the collection of session-details that are yet to be viewed, etc.
    /// </summary>
    private string _oldSessionDetails;

    /// <summary>
    /// Backing-store field used to determine whether the user is viewing the session-details.
    /// </summary>
    private bool _isViewingDetails;

    /// <summary>
    /// Determines whether to express an alert to the user that there is some information 
    /// that needs attention.
    /// </summary>
    private bool _hasUnviewedDetails;

    /// <summary>
    /// Backing-store varaible on the maximum number of session details.
    /// </summary>
    private int _maxSessionDetailsItems = 20;

    /// <summary>
    /// Backing-store field used to determine the current number of connection-status steps that been completed, i.e.
    /// the current percentage of completion, if one wants to look at it that way.
    /// </summary>
    private int _progressComplete;

    /// <summary>
    /// Determines the number of connection-status steps one could expect in the current state of the 
    /// connection attempt. (This value can change over the course of an attempted VPN connection if the 
    /// setup fails at some point in the process).
    /// </summary>
    private int _progressTotal;

    /// <summary>
    /// Determines if the status-bar and its progress-bar will be displayed to the user.
    /// </summary>
    private bool _showProgressIndicator;

    /// <summary>
    /// The connection information provided by the connectivityBroker most recently.
    /// </summary>
    private HotNetwork _lastHot;

    /// <summary>
    /// The connection action that was most recently performed.
    /// </summary>
    private HotAction _lastAction;

    /// <summary>
    /// The last VPN change.
    /// </summary>
    private VpnConnectionState _lastVpnChange;

    /// <summary>
    /// Backing-store field used to assign the currently selected prompt.
    /// </summary>
    private ConnectionPrompt _selectedPrompt;

    /// <summary>
    /// Backing-store field used to assign the zero-based index of the currently selected prompt.
    /// </summary>
    private int _selectedPromptIndex = -1;

    #endregion Instance members 

    #region Constructor

    /// <summary>
    /// Creates the singleton instance of the ConnectionDetailsVM.
    /// </summary>
    static ConnectionDetailsVM()
    {
      Instance = new ConnectionDetailsVM();
    }

    /// <summary>
    /// Creates an instance of the ConnectionDetailsVM.
    /// </summary>
    private ConnectionDetailsVM()
    {
      Prompts = new ObservableCollection<ConnectionPrompt>();

      _pollSessionStatsTimer = new DispatcherTimer(TimeSpan.FromSeconds(15.0), DispatcherPriority.Background, OnPollSessionStats, Dispatcher);
      // This timer runs on the SDK dispatcher, so statistics are fetched off the UI thread. The
      // result is then marshalled back via Dispatcher.Invoke.
      _updateSessionStatsTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.1), DispatcherPriority.Background, OnUpdateSessionStats, App.SdkDispatcher);
      // The timer starts disabled and is only started by UpdateConnectivityPrompt. Repeated calls
      // within 0.1 s collapse into a single update.
      _updateConnectivityPromptTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.1), DispatcherPriority.Background, OnUpdateConnectivityPrompt, Dispatcher) { IsEnabled = false };
    }

    #endregion Constructor

    #region Properties

    /// <summary>
    /// Provides access to the singleton instance of the ConnectionDetailsVM class from anywhere in the application.
    /// </summary>
    public static ConnectionDetailsVM Instance { get; private set; }

    /// <summary>
    /// Gets and sets a very generalized description of the current status or action being performed for 
    /// communicating of a connection (used as the title-bar property). 
    /// </summary>
    /// <value>The title-bar property.</value>
    /// 
    /// <remarks>
    /// This value is to communicate to the user a more general idea of "what is happening"
    /// with respect to the details of the information being presented in 
    /// the session or log-viewer area of the screen.
    /// </remarks>
    public string Title
    {
      get
      {
        return _title;
      }

      private set
      {
        SetValue(ref _title, value, "Title");
      }
    }

    /// <summary>
    /// Gets and sets the current number of progress-bar steps that have been completed thus far.
    /// </summary>
    /// 
    /// <remarks>
    /// This property is really to make advancement easier with respect to advancing steps that 
    /// cannot be measured in terms of percentages.  The numerical percentage-equivalent can be 
    /// achieved by dividing the ProgressComplete by ProgressTotal to get the current percentage
    /// value.
    /// </remarks>
    public int ProgressComplete
    {
      get
      {
        return _progressComplete;
      }

      private set
      {
        SetValue(ref _progressComplete, value, "ProgressComplete");
      }
    }

    /// <summary>
    /// Gets and sets the total number of steps expected to be taken in trying to re-establish a connection 
    /// in the current connection state.
    /// </summary>
    public int ProgressTotal
    {
      get
      {
        return _progressTotal;
      }

      private set
      {
        SetValue(ref _progressTotal, value, "ProgressTotal");
      }
    }

    /// <summary>
    /// Gets and sets whether to show the progress indicator.
    /// </summary>
    public bool ShowProgressIndicator
    {
      get
      { 
        return _showProgressIndicator; 
      }
      
      private set
      {
        if (SetValue(ref _showProgressIndicator, value, "ShowProgressIndicator"))
        {
          if (value)
          {
            ShowStatusBarToast();
          }
          else
          {
            HideStatusBarToast();
          }
        }
      }
    }

    /// <summary>
    /// Gets and sets a list of session statistical information forthe current, active session.
    /// </summary>
    /// 
    /// <value>An object-reference containing the statistical information for a session.</value>
    /// 
    /// <remarks>
    /// This value will not be populated unless the application is in a "connected-to-Internet" state.
    /// </remarks>
    public ConnectionHistoryElement SessionStats
    {
      get
      {
        return _sessionStats;
      }

      private set
      {
        SetValue(ref _sessionStats, value, "SessionStats");
      }
    }

    /// <summary>
    /// Gets and sets a lsit of session details associated with the current view-model.
    /// </summary>
    /// 
    /// <remarks>
    /// This value is to communicate to the user a more detailed description of "what is happening"
    /// with respect to the the connection status.  This value is presented to the user in the status
    /// message-area of the view along side the more general information such as the title, etc.
    /// </remarks>
    public string SessionDetails
    {
      get
      {
        return _sessionDetails;
      }

      private set
      {
        SetValue(ref _sessionDetails, value, "SessionDetails");
      }
    }

    /// <summary>
    /// Gets and sets the most recent item appended to OldSessionDetails, i.e. the new session-details
    /// 'entry'.
    /// </summary>
    /// <value>String representing the most recent truncated items appended to OldSessionDetails.</value>
    public string NewSessionDetails
    {
      get
      {
        return _newSessionDetails;
      }

      private set
      {
        SetValue(ref _newSessionDetails, value, "NewSessionDetails");
      }
    }

    /// <summary>
    /// Gets and sets the collection of session-details that are yet to be viewed, etc.
    /// </summary>
    /// <value>String representation of session-details yet to be viewed.</value>
    public string OldSessionDetails
    {
      get
      {
        return _oldSessionDetails;
      }

      private set
      {
        SetValue(ref _oldSessionDetails, value, "OldSessionDetails");
      }
    }

    /// <summary>
    /// Indicates whether the user has previously chosen to view the OldSessionDetails
    /// for this session.
    /// </summary>
    /// <value>
    /// If <c>true</c> , the user has chosen to view the session-details; if <c>false</c> , 
    /// the user has not expanded the session-details. 
    /// </value>
    public bool IsViewingDetails
    {
      get
      {
        return _isViewingDetails;
      }

      set
      {
        if (SetValue(ref _isViewingDetails, value, "IsViewingDetails"))
        {
          if (value)
          {
            HasUnviewedDetails = false;
          }
        }
      }
    }

    /// <summary>
    /// Determines whether to express an alert to the user that there is some information 
    /// that needs attention.
    /// </summary>
    /// <value>
    /// If <c>true</c> , the user has something that needs attention; otherwise, <c>false</c> .
    /// </value>
    public bool HasUnviewedDetails
    {
      get
      {
        return _hasUnviewedDetails;
      }

      private set
      {
        SetValue(ref _hasUnviewedDetails, value, "HasUnviewedDetails");
      }
    }

    /// <summary>
    /// Gets and sets a read-only collection of ConnectionPrompt objects that are shown to the user in response to events 
    /// and changes in application's status. 
    /// </summary>
    /// 
    /// <value>An enumerable collection of prompts.</value>
    /// 
    /// <remarks>
    /// <para>
    /// Each ConnectionPrompt enumerated in this collection consists of a question and some number 
    /// of user-selectable responses that provide the Application with the necessary information to 
    /// advance with respect to some event or task.
    /// </para>
    /// 
    /// <para>
    /// The order in which the prompts are enumerated reflects the order of the prompts' "appearance"
    /// to the user; i.e. use of the Index property is based on this ordering.
    /// </para>
    /// </remarks>
    public ObservableCollection<ConnectionPrompt> Prompts { get; private set; }

    /// <summary>
    /// Gets and sets the currently selected ConnectionPrompt from the collection of Prompts.
    /// </summary>
    /// 
    /// <value>A reference to a member in the Prompts collection.</value>
    /// 
    /// <remarks>
    /// If the specified value is not contained in the collection of Prompts, and it is not null, the value is ignored.
    /// </remarks>
    public ConnectionPrompt SelectedPrompt
    {
      get
      {
        return _selectedPrompt;
      }
      
      set
      {
        // A prompt that is not in the collection is treated as null. That clears the selection,
        // and the index setter then snaps to 0 if any prompts exist.
        if (value != null && Prompts.Contains(value) == false)
        {
          value = null;
        }

        if (SetValue(ref _selectedPrompt, value, "SelectedPrompt"))
        {
          // The two setters call each other. The recursion stops because SetValue returns false
          // once the value is unchanged.
          SelectedPromptIndex = Prompts.IndexOf(value);
        }
      }
    }

    /// <summary>
    /// Gets and sets the zero-based index into the collection of Prompts that identifies the currently 
    /// SelectedPrompt instance. 
    /// </summary>
    /// 
    /// <value>A 32-bit integer representing a zero-based index into the collection of Prompts.</value>
    public int SelectedPromptIndex
    {
      get
      {
        return _selectedPromptIndex;
      }

      set
      {
        int count = Prompts.Count;

        // When the collection is empty, this clamps to -1, and the "count > 0" check below leaves
        // any negative value as-is. With prompts present, indices are always within 0..count-1.
        if (value >= count)
        {
          value = count - 1;
        }
        else if (value < 0)
        {
          if (count > 0)
          {
            value = 0;
          }
        }

        // Changing the index also raises a change notification for SelectedPromptDisplayIndex,
        // which derives from it.
        if (SetValue(ref _selectedPromptIndex, value, "SelectedPromptIndex", "SelectedPromptDisplayIndex"))
        {
          SelectedPrompt = value < 0 ? null : Prompts[value];
        }
      }
    }

    /// <summary>
    /// Gets the one-based index of the SelectedPrompt, for display purposes.
    /// </summary>
    public int SelectedPromptDisplayIndex
    {
      get
      {
        return _selectedPromptIndex + 1;
      }
    }

    /// <summary>
    /// Gets a reference to the singleton MainWindowViewModel class.
    /// </summary>
    private static MainWindowViewModel MainVM
    {
      get
      {
        return MainWindowViewModel.Instance;
      }
    }

    #endregion Properties

    #region Instance Methods

    /// <summary>
    /// Updates the state of the view with respect to all information displayed 
    /// to the user regarding a connection attempt.
    /// </summary>
    public void UpdateProgress()
    {
      VpnConnectionState vpnChange = MainVM.VpnConnectionState;

      // ProgressTotal can change depending on the status of the VPN client setup.  
      // If the VPN client is pre-integrated into the product then two extra steps 
      // are needed to prepare the client in the workflow process.
      ProgressTotal = VPNHelper.Instance.IsVpnIntegrated ? (NetworkProgressSteps + VpnProgressSteps) : NetworkProgressSteps;

      SRID title;
      bool showProgressIndicator;
      int progressComplete;
      switch (vpnChange)
      {
        case VpnConnectionState.Connecting: 
          ProcessVpnConnecting(out title, out showProgressIndicator, out progressComplete);
          break;

        case VpnConnectionState.Disconnecting: 
          ProcessVpnDisconnecting(out title, out showProgressIndicator, out progressComplete);
          break;

        case VpnConnectionState.Connected:  
          ProcessVpnConnected(out title, out showProgressIndicator, out progressComplete);
          break;

        default: 
          ProcessVpnDisconnected(out title, out showProgressIndicator, out progressComplete);
          break;
      }

      ProgressComplete = progressComplete;
      ShowProgressIndicator = showProgressIndicator;
      Title = StringTable.TryGet(title);
      _lastHot = MainVM.HotNetwork;

      // Periodic 15 s polling runs only while connected to the Internet.
      _pollSessionStatsTimer.IsEnabled = MainVM.ConnectedToInternet;

      // An immediate refresh is only scheduled when the connected state and the presence of
      // statistics disagree. That happens on connecting (to fetch statistics) and on disconnecting
      // (to clear them).
      if ((MainVM.ConnectedToInternet) != (SessionStats != null))
      {
        _updateSessionStatsTimer.Start();
      }

      UpdateConnectivityPrompt();
    }

    /// <summary>
    /// Subroutine to the UpdateProgress method; handles the condition when the VPN client is building 
    /// the network profile.
    /// </summary>
    /// <param name="title">The current generalized description of "what is happening" to establish the VPN connection.</param>
    /// <param name="showProgressIndicator">Determines if the status-bar and its progress-bar will be displayed.</param>
    /// <param name="progressComplete">The current number of connection-status steps that been completed.</param>
    private void ProcessVpnConnecting(out SRID title, out bool showProgressIndicator, out int progressComplete)
    {
      title = SRID.Conn_Sum_VpnConnecting;
      showProgressIndicator = true;
      // Step 6 of 7 is used: the network steps (5) are done and the VPN steps are underway.
      progressComplete = 6;

      _lastAction = HotAction.Connecting;
      _lastVpnChange = VpnConnectionState.Connecting;
    }

    /// <summary>
    /// Subroutine to the UpdateProgress method; handles the condition where the VPN client is attempting to disconnect.
    /// </summary>    
    /// <param name="title">The current generalized description of "what is happening" to tear down the VPN connection.</param>
    /// <param name="showProgressIndicator">Determines if the status-bar and its progress-bar will be displayed.</param>
    /// <param name="progressComplete">The current number of connection-status steps that been completed.</param>
    private void ProcessVpnDisconnecting(out SRID title, out bool showProgressIndicator, out int progressComplete)
    {
      title = SRID.Conn_Sum_VpnDisconnecting;
      showProgressIndicator = true;
      progressComplete = 1;

      _lastAction = HotAction.Disconnecting;
      _lastVpnChange = VpnConnectionState.Disconnecting;
    }

    /// <summary>
    /// Subroutine to the UpdateProgress method; handles the condition that the VPN client
    /// successfully established a connection.
    /// </summary>
    /// <param name="title">The current generalized description of "what is happening" to confirm a VPN connection.</param>
    /// <param name="showProgressIndicator">Determines if the status-bar and its progress-bar will be displayed.</param>
    /// <param name="progressComplete">The current number of connection-status steps that been completed.</param>
    private void ProcessVpnConnected(out SRID title, out bool showProgressIndicator, out int progressComplete)
    {
      // User can really never get here unless an enterprise network was connected and a VPN was
      // detected.
      title = SRID.Conn_Sum_Online;
      showProgressIndicator = false;
      // _progressTotal was already updated by UpdateProgress, so this fills the bar.
      progressComplete = _progressTotal;
    }

    /// <summary>
    /// Subroutine to the UpdateProgress method; handles the conditions related to either connecting or disconnecting
    /// from public networks.
    /// </summary>
    /// <param name="title">The current generalized description of "what is happening" to establish or end a connection.</param>
    /// <param name="showProgressIndicator">Determines if the status-bar and its progress-bar will be displayed.</param>
    /// <param name="progressComplete">The current number of connection-status steps that been completed.</param>
    private void ProcessVpnDisconnected(out SRID title, out bool showProgressIndicator, out int progressComplete)
    {
      // _lastHot may be null (e.g. during startup); check availability of a network
      ConnectionState connectionState;
      // This call also updates _lastAction from the current or last hot network, which the switch
      // below depends on.
      bool hasConnectionState = GetConnectionState(out connectionState);
      if (hasConnectionState == false)
      {
        if (MainVM.ConnectedToCorp)
        {
          title = SRID.Conn_Sum_Online;
          progressComplete = _progressTotal;
          showProgressIndicator = false;
          return;
        }
      }

      SRID disconnectedSRID = MainVM.IsFlightModeOn ? SRID.Conn_Sum_RadiosOff : SRID.Conn_Sum_Offline;

      // Without a connection state, 0 is used so that control falls through to the default branch.
      // Only the restore and pause actions have named cases.
      switch (hasConnectionState ? _lastAction : 0)
      {
        case HotAction.Connecting:
        case HotAction.Autoconnecting:
          progressComplete = GetConnectingProgressComplete(connectionState);
          if (progressComplete == NetworkProgressSteps && !VPNHelper.Instance.IsVpnAutoConnectEnabled)
          {
            // VPN does not auto-connect, so the network connection completes the progress
            title = SRID.Conn_Sum_Online;
            showProgressIndicator = false;
            // This reports 7 even when ProgressTotal is 5 (VPN not integrated). ProgressComplete
            // can therefore exceed ProgressTotal here.
            progressComplete = NetworkProgressSteps + VpnProgressSteps;
          }
          else if (_dialVM.ConnectionState == ConnectionState.Blocked && !ConnectionStatusViewModel.Instance.DisplayToast)
          {
            title = SRID.Conn_Sum_Connecting;
            showProgressIndicator = false;
          }
          else
          {
            title = SRID.Conn_Sum_Connecting;
            showProgressIndicator = true;
          }
          break;

        case HotAction.Disconnecting:
        case HotAction.Canceling:
          progressComplete = GetDisconnectingProgressComplete(connectionState);
          if (progressComplete == _progressTotal)
          {
            title = disconnectedSRID;
            showProgressIndicator = false;
          }
          else
          {
            title = SRID.Conn_Sum_Disconnecting;
            showProgressIndicator = true;
          }
          break;

        default:
          showProgressIndicator = false;
          if (MainVM.ConnectedToInternet)
          {
            title = SRID.Conn_Sum_Online;
            if (_lastAction == HotAction.Connecting ||
                _lastAction == HotAction.Autoconnecting)
            {
              // With the VPN connected, or with auto-connect off, the bar is full. Otherwise only
              // the network steps are shown as complete.
              progressComplete = (VPNHelper.Instance.IsVpnConnected ||
                                    !VPNHelper.Instance.IsVpnAutoConnectEnabled) ? _progressTotal :
                            NetworkProgressSteps;
            }
            else if (_lastVpnChange == VpnConnectionState.Disconnecting)
            {
              // Step 2 is used after a VPN disconnect while still online.
              progressComplete = 2;
            }
            else
            {
              progressComplete = 0;
            }
          }
          else
          {
            title = disconnectedSRID;
            if (_lastAction == HotAction.Disconnecting ||
                _lastAction == HotAction.Canceling)
            {
              progressComplete = _progressTotal;
            }
            else
            {
              progressComplete = 0;
            }
          }
          break;
      }
    }

    private bool GetConnectionState(out ConnectionState connectionState)
    {
      var retVal = false;
      var hotNet = MainVM.HotNetwork;
      // Zero is the fallback for the out parameter when no source of state is found. In that case
      // the method returns false.
      connectionState = 0;

      if (hotNet != null)
      {
        // The current hot network takes precedence. _lastHot is used only after the hot network
        // has gone away, and _dialVM is used only when neither exists.
        _lastAction = hotNet.HotAction;
        connectionState = MainVM.GetNetwork(hotNet.UniqueNetworkId).ConnectionState;
        retVal = true;
      }
      else if (_lastHot != null)
      {
        _lastAction = _lastHot.HotAction;
        connectionState = MainVM.GetNetwork(_lastHot.UniqueNetworkId).ConnectionState;
        switch (_lastAction)
        {
          case HotAction.Connecting:
          case HotAction.Autoconnecting:
            // A restore is only considered to be in progress while the last network still has a
            // non-zero state.
            retVal = connectionState != 0;
            break;

          case HotAction.Disconnecting:
          case HotAction.Canceling:
            // A pause counts as in progress until the VPN reports it is no longer connected.
            retVal = connectionState != ConnectionState.Connected;
            break;
        }
      }
      else if (_dialVM.HotAction != 0)
      {
        _lastAction = _dialVM.HotAction;
        connectionState = _dialVM.ConnectionState;
        retVal = true;
      }

      return retVal;
    }

    private int GetConnectingProgressComplete(ConnectionState connectionState)
    {
      int progressComplete = 0;

      switch (connectionState)
      {
        case ConnectionState.LinkConnecting: 
        case ConnectionState.Authenticating: 
          progressComplete = 1;
          break;

        case ConnectionState.AcquiringIP:  
        case ConnectionState.LinkConnected:  
        case ConnectionState.CheckingAmIOn:  
          progressComplete = 2;
          break;

        case ConnectionState.WaitingForUserInput: 
        case ConnectionState.Blocked: 
          progressComplete = 3;
          break;

        case ConnectionState.DetectingVenue: 
          progressComplete = 4;
          break;

        case ConnectionState.Connected: 
          progressComplete = 5;
          break;

        case ConnectionState.Disconnected: // no progress
        case ConnectionState.Failed: // not in connect function
        case ConnectionState.Cancelled: // not in connect function
          break;

        default: 
          Logic.Fail("GetConnectingProgressComplete: Unhandled ConnectionState={0}", connectionState);
          break;
      }

      return progressComplete;
    }

    private int GetDisconnectingProgressComplete(ConnectionState connectionState)
    {
      int progressComplete = 0;

      switch (connectionState)
      {
        case ConnectionState.Disconnecting: 
          progressComplete = 1;
          break;

        case ConnectionState.Failed: 
          progressComplete = 2;
          break;

        case ConnectionState.LinkDisconnecting: 
          progressComplete = 3;
          break;

        case ConnectionState.Cancelled: 
          progressComplete = 4;
          break;

        case ConnectionState.Disconnected: 
          progressComplete = NetworkProgressSteps;
          break;

        case ConnectionState.LinkConnecting: // not in disconnect function
        case ConnectionState.Authenticating: // not in disconnect function
        case ConnectionState.AcquiringIP: // not in disconnect function
        case ConnectionState.LinkConnected: // not in disconnect function
        case ConnectionState.CheckingAmIOn: // not in disconnect function
        case ConnectionState.WaitingForUserInput: // not in disconnect function
        case ConnectionState.Blocked: // not in disconnect function
        case ConnectionState.Connected: // not in disconnect function
          break;

        default: 
          Logic.Fail("GetConnectingProgressComplete: Unhandled ConnectionState={0}", connectionState);
          break;
      }

      // The result is shifted by the VPN steps when they are part of the total. For example,
      // Disconnected gives 5 + 7 - 5 = 7 when the VPN is integrated, and 5 + 5 - 5 = 5
      // otherwise. In both cases it equals _progressTotal, which is the value the caller compares
      // against to detect a finished disconnect.
      return progressComplete + _progressTotal - NetworkProgressSteps;
    }

    /// <summary>
    /// Registers and shows the toast on the status-bar with the update progress.
    /// </summary>
    /// <remarks>
    /// The registration of the toast allows us to show, hide, or close the toast.
    /// </remarks>
    private void ShowStatusBarToast()
    {
      if (MainWindowViewModel.Instance.HasStatusBar)
      {
        // Registration happens only once. An id of -1 records that the template was missing, so
        // the lookup is not retried.
        if (_statusBarToastId == 0)
        {
          DataTemplate statusBarWindowTemplate = App.Current.TryFindResource("StatusBarToastTemplate") as DataTemplate;

          if (statusBarWindowTemplate == null)
          {
            _statusBarToastId = -1;
          }
          else
          {
            _statusBarToastId = CustomToast.Register(statusBarWindowTemplate, MainWindowViewModel.Instance);
          }
        }

        // The toast is shown only with a valid registered id. Both 0 and -1 are skipped.
        if (_statusBarToastId > 0)
        {
          CustomToast.Show(_statusBarToastId);
        }
      }
    }

    /// <summary>
    /// Closes down and removes the registered progress pop-up or toast. 
    /// </summary>
    /// <remarks>
    /// May check how the toast Id is set in ShowStatusBarToast() method.
    /// </remarks>
    private void HideStatusBarToast()
    {
      // The toast is closed without being unregistered, so the same id is reused by the next
      // ShowStatusBarToast call.
      if (_statusBarToastId > 0)
      {
        CustomToast.Close(_statusBarToastId);
      }
    }

    /// <summary>
    /// Schedules an update of the connectivity prompt shown when no networks are available.
    /// </summary>
    /// <param name="reinit">Indicates whether the prompt will be re-initialized per a change in readiness to update.</param>
    /// 
    /// <remarks>
    /// The connectivity prompt will be updated at a delayed-time, so as to throttle the number of updates 
    /// to the window, if needed.
    /// </remarks>
    public void UpdateConnectivityPrompt(bool reinit = false)
    {
      if (reinit && _connectivityPrompt != null)
      {
        _connectivityPrompt.Close(); // OnConnectivityPromptClosed will ensure _connectivityPrompt is cleaned up
      }

      _updateConnectivityPromptTimer.Start();
    }
    
    private void OnUpdateConnectivityPrompt(object sender, EventArgs e)
    {
      // The timer is stopped first so that the update runs only once per scheduling.
      _updateConnectivityPromptTimer.Stop();

      bool openPrompt = false;
      iMobility.UserControls.sydeTixAvailableNetworkControl networksControl;
      if (MainVM.HasConnectionPrompt && 
          MainVM.StatusCode == MainWindowViewModel.EnumStatusCode.NetworksNotAvailable)
      {
        networksControl = App.Current.MainWindow.AvailableNetworks;
        // An already-open prompt is kept open. A new one is opened only when the networks list is
        // visible and no other prompt is selected.
        openPrompt = _connectivityPrompt != null || (networksControl != null && networksControl.IsVisible && _selectedPrompt == null);
      }

      if (openPrompt)
      {
        if (_connectivityPrompt == null)
        {
          _connectivityPrompt = ConnectionPrompts.New(ConnectionPromptId.NoNetworksDetected);
          ConnectionPromptMultilink connectionPrompt = 
            (ConnectionPromptMultilink)_connectivityPrompt["BearerType"];
          
          MBNetworksVM mbNetworksVM = MBNetworksVM.Instance;

          // Bind visibility of the multilink options to the IsBearerTypeEnabled property
          ContainsValueConverter containsValueConverter = new ContainsValueConverter();
          BindingOperations.SetBinding(connectionPrompt,
                                       ConnectionPromptOption.VisibilityProperty,
                                       new Binding("IsBearerTypeEnabled")
                                       {
                                         Source = mbNetworksVM
                                       });

          // Bind visibility of each multilink option to whether the choice is available.
          // The choice is then treated like a button.
          foreach (EnumBearerType bearer in Enum.GetValues(typeof(EnumBearerType)))
          {
            ConnectionPromptHyperlink option = connectionPrompt.GetItemByID(bearer.ToString());
            Logic.Assert(option != null, "ConnectionPromptHyperlink with ID '{0}' not found in ConnectionPromptMultilink", bearer);

            if (option == null)
              continue;

            BindingOperations.SetBinding(option,
                                         ConnectionPromptOption.VisibilityProperty,
                                         new Binding("BearerTypes")
                                         {
                                           Source = mbNetworksVM,
                                           Converter = containsValueConverter,
                                           ConverterParameter = bearer
                                         });
          }

          // The Closed handler clears the field, so a prompt closed by the user is recreated on
          // the next update.
          _connectivityPrompt.Closed += OnConnectivityPromptClosed;

          _connectivityPrompt.Show();
        }
      }
      else if (_connectivityPrompt != null)
      {
        ConnectionPromptMultilink connectionPrompt = (ConnectionPromptMultilink)_connectivityPrompt["BearerType"];

        // The bindings created when the prompt was opened are cleared before closing, so the
        // prompt options no longer track MBNetworksVM.
        BindingOperations.ClearAllBindings(connectionPrompt);
        foreach (EnumBearerType bearer in Enum.GetValues(typeof(EnumBearerType)))
        {
          ConnectionPromptHyperlink option = connectionPrompt.GetItemByID(bearer.ToString());
          BindingOperations.ClearAllBindings(option);
        }

        _connectivityPrompt.Close(); // OnConnectivityPromptClosed will ensure _connectivityPrompt is cleaned up
        // The field is also nulled here, in case Close does not raise Closed synchronously.
        _connectivityPrompt = null;
      }
    }

    private void OnConnectivityPromptClosed(object sender, EventArgs e)
    {
      _connectivityPrompt = null;
    }

    /// <summary>
    /// Handler to the _pollSessionStatsTimer timer event; schedules retrieval of the current session statistics
    /// as reported by the connectivity SDK.
    /// </summary>
    private void OnPollSessionStats(object sender, EventArgs e)
    {
      _updateSessionStatsTimer.Start();
    }

    /// <summary>
    /// Handler to the _updateSessionStatsTimer timer event; changes the presentation model's property to
    /// instigate an update to the view.
    /// </summary>
    private void OnUpdateSessionStats(object sender, EventArgs e)
    {
      _updateSessionStatsTimer.Stop();

      // Statistics are only fetched while online and not deactivated; otherwise null clears them.
      ConnectionHistoryElement sessionStats = MainVM.ConnectedToInternet && !MainVM.IsDeactivated ?
        _connectivityBroker.Convert(_connectivityMgr.GetCurrentSessionStats()) : null;

      Dispatcher.Invoke(DoUpdateSessionStats, sessionStats);
    }

    /// <summary>
    /// Handler to the OnUpdateSessionStats method, i.e. the implementing method; physically updates
    /// the SessionStats property.
    /// </summary>
    /// <param name="sessionStats">The most recently polled session statistical information.</param>
    private void DoUpdateSessionStats(ConnectionHistoryElement sessionStats)
    {
      // The connected state is re-checked on the UI thread, because it may have changed since the
      // fetch.
      SessionStats = MainVM.ConnectedToInternet ? sessionStats : null;
    }

    /// <summary>
    /// Log a connection-status message including the session details view.
    /// </summary>
    /// <param name="srid">Identifies the string resource to be formatted.</param>
    /// <param name="args">Any arguments to pass to the string formatting.</param>
    public void LogSessionDetails(SRID srid, params object[] args)
    {
      LogSessionDetails(StringTable.Get(srid, string.Empty, args));
    }

    /// <summary>
    /// Log a connection-status message including the session details view.
    /// </summary>
    /// <param name="details">The session details message to log.</param>
    public void LogSessionDetails(string details)
    { 
      if (string.IsNullOrEmpty(details))
        return;

      // The lock guards the linked list, since this method may be called from threads other than
      // the UI thread.
      lock (_sessionDetailsItems)
      {
        // A message equal to the newest entry is dropped, so repeated status reports do not fill
        // the log.
        if (_sessionDetailsItems.Count > 0 && _sessionDetailsItems.First.Value == details)
          return; // Current status

        _sessionDetailsItems.AddFirst(details);
        // The log is capped at _maxSessionDetailsItems (20). When the cap is exceeded, the oldest
        // entries at the tail are discarded.
        while (_sessionDetailsItems.Count > _maxSessionDetailsItems)
        {
          _sessionDetailsItems.RemoveLast();
        }

        StringBuilder fullDetails = new StringBuilder();
        foreach (string item in _sessionDetailsItems)
        {
          fullDetails.AppendLine(item);
        }

        SessionDetails = fullDetails.ToString().Trim();
        NewSessionDetails = details;
        // NewSessionDetails is always the first line of fullDetails, so removing its length strips
        // it from the front. For example, with items "B" and "A", the text "B\r\nA\r\n" becomes
        // "\r\nA\r\n", and Trim leaves "A". The line break left behind is removed by Trim, not by
        // Remove.
        OldSessionDetails = fullDetails.Remove(0, details.Length).ToString().Trim();

        // Show alert to user that there are new session details
        HasUnviewedDetails = !IsViewingDetails;
      }
    }

    /// <summary>
    /// Adds a new ConnectionPrompt instance to the visible collection of prompts.
    /// </summary>
    /// <param name="prompt">The prompt to add to the collection of connection-related prompts.</param>
    public void ShowConnectionPrompt(ConnectionPrompt prompt)
    {
      // Null and duplicate prompts are ignored, so each prompt appears at most once.
      if (prompt == null || Prompts.Contains(prompt))
        return; // no-op

      // The new prompt becomes the selected prompt, and commands re-query so that the
      // next/previous navigation buttons update.
      Prompts.Add(prompt);
      SelectedPrompt = prompt;
      CommandManager.InvalidateRequerySuggested();

      // Do this *AFTER* adding to the collection
      prompt.FireOpenedEvent();

      // If the connectivity prompt is enabled, then open the main window to show it
      if (MainVM.HasConnectionPrompt)
      {
        // The main window is only brought up when connection prompts are enabled.
        App.Current.MainWindow.ShowWindow();
      }
    }

    /// <summary>
    /// Adds a new ConnectionPrompt instance to the visible collection of prompts.
    /// </summary>
    /// <param name="promptId">The prompt ID to add to the collection of connection-related prompts.</param>
    public void ShowConnectionPrompt(ConnectionPromptId promptId)
    {
      ShowConnectionPrompt(ConnectionPrompts.Get(promptId));
    }

    /// <summary>
    /// Removes the specified ConnectionPrompt instance from the visible collection of prompts.
    /// </summary>
    /// <param name="prompt">The prompt to remove from the collection of connection-related prompts.</param>
    public void CloseConnectionPrompt(ConnectionPrompt prompt)
    {
      if (prompt != null)
      {
        if (Prompts.Contains(prompt))
        {
          // Fire the closed event first, we don't need to be reentrant
          prompt.FireClosedEvent();

          if (SelectedPrompt != prompt)
          {
            Prompts.Remove(prompt);
            // Removing a prompt ahead of the selection shifts the selected prompt's position, so
            // the index is re-synchronised to it.
            SelectedPromptIndex = Prompts.IndexOf(SelectedPrompt);
          }
          else
          {
            int index = SelectedPromptIndex;
            // The selection is cleared before the prompt is removed, so that SelectedPromptIndex
            // never points past the end while the collection shrinks.
            SelectedPromptIndex = -1;
            Prompts.Remove(prompt);
            // Restoring the old index after the removal lets the setter clamp it. Removing the
            // last prompt moves the selection to the new last prompt, and an empty list leaves -1.
            SelectedPromptIndex = index; 
            SelectedPrompt = SelectedPromptIndex < 0 ? null : Prompts[SelectedPromptIndex];
          }
        }

        // If the prompt was not in the collection and nothing is selected, this assignment is
        // ignored by the SelectedPrompt setter, which maps non-members to null.
        if (SelectedPrompt == null)
        {
          SelectedPrompt = prompt;
        }
      }
    }

    /// <summary>
    /// Removes the specified ConnectionPrompt instance from the visible collection of prompts.
    /// </summary>
    /// <param name="promptId">The prompt ID to remove from the collection of connection-related prompts.</param>
    public void CloseConnectionPrompt(ConnectionPromptId promptId)
    {
      CloseConnectionPrompt(ConnectionPrompts.Get(promptId));
    }

    /// <summary>
    /// Closes all prompts showing for the user.
    /// </summary>
    public void CloseAllConnectionPrompts()
    {
      // The loop walks backwards because CloseConnectionPrompt removes items from Prompts, which
      // would skip entries in a forward walk.
      for (int i = Prompts.Count - 1; i >= 0; --i)
      {
        CloseConnectionPrompt(Prompts[i]);
      }
    }

    /// <summary>
    /// Adds a test ConnectionPrompt instance to the visible collection of prompts. 
    /// </summary>
    [Conditional("DEBUG")]
    private void ShowTestPrompt()
    {
      ShowConnectionPrompt(ConnectionPromptId.Undefined);
    }

    /// <summary>
    /// Adds/removes all test ConnectionPrompt instances to/from the visible collection of prompts. 
    /// </summary>
    [Conditional("DEBUG")]
    private void ToggleAllPrompts()
    {
      // Zero or one prompts showing triggers opening them all; more than one closes them all.
      // Undefined is skipped because it is the test prompt.
      if (Prompts.Count <= 1)
      {
        foreach (ConnectionPromptId promptId in Enum.GetValues(typeof(ConnectionPromptId)))
        {
          if (promptId == ConnectionPromptId.Undefined)
            continue;

          ShowConnectionPrompt(promptId);
        }
      }
      else
      {
        foreach (ConnectionPromptId promptId in Enum.GetValues(typeof(ConnectionPromptId)))
        {
          if (promptId == ConnectionPromptId.Undefined)
            continue;

          CloseConnectionPrompt(promptId);
        }
      }
    }

    #endregion Instance Methods
  }
} // namespace iMobility.ViewModel
