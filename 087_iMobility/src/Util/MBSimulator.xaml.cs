/*
 * Acts as a simulated mobile broadband adapter. It implements the device, SIM, SMS and mobile-data
 * manager interfaces, answers calls aimed at its own adapter id from state held in a static cache,
 * and forwards every other adapter and media call to a real DeviceManager. Bound properties read
 * and write fields of that shared cache through SetValue, which raises PropertyChanged and returns
 * whether anything changed so setters can chain follow-up events. Subscribers are never called
 * inline: adapter and SMS events go through one-shot DispatcherTimers, while SIM, radio and MBSS
 * events are queued with BeginInvoke on the MB dispatcher. Loading the window announces the
 * adapter's arrival; closing it announces removal and saves the cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using iMobility.ViewModel;

using sydeTix;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.DeviceSDK;
using sydeTix.Presentation.Threading;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.Util
{
	internal partial class MBSimulator : Window, INotifyPropertyChanged, IDeviceManager, ISIMManager, ISMSManager, IMobileDataManager
	{
		/// <summary>
		/// Serves as the simulated adapter's id, device name and model; most manager calls compare
		/// adapter.Id against it to decide whether to answer from the simulator or fall through.
		/// </summary>
		private const string SimulatorId = "MB Simulator";

		/// <summary>
		/// Static, so every simulator window forwards to the same real manager for Ethernet, WiFi,
		/// DSL, dial-up and statistics calls.
		/// </summary>
		private static readonly IDeviceManager _deviceMgr = new DeviceManager();

		/// <summary>
		/// Private multicast delegates holding subscribers; each Subscribe/Unsubscribe pair below
		/// adds or removes a handler, and the Request methods invoke them.
		/// </summary>
		private event Action<CDeviceEventArg> _deviceCallback;
		private event Action<CSIMEventArg> _simCallback;
		private event Action<CSMSEventArg> _smsCallback;
		private event Action<CMBRadioEventArg> _radioCallback;
		private event Action<CMBSSCallbackEventArg> _mbssCallback;

		/// <summary>
		/// Built once in the static constructor and handed out as-is by the selection getters, so
		/// every caller receives the same list or map instance.
		/// </summary>
		private static readonly List<EnumBearerType> _bearerTypes;
		private static readonly Dictionary<EnumBandType, EnumBearerType> _bandTypes;
		private static readonly List<EnumMBNetworkScanType> _scanTypes;

		/// <summary>
		/// Holds all persistent simulator state; it is loaded in the static constructor and saved
		/// on close, so every window instance shares it and settings survive reopening. SetValue
		/// takes its members by ref, which requires them to be fields rather than properties.
		/// </summary>
		private static readonly MBSimulatorCache _cache;
		private event Action<CMBSSProfileCallBackArg> _mbssProfileCallback;

		private CSMSContent _selectedReadSMSItem;
		private CSMSContent _selectedSendSMSItem;
		/// <summary>
		/// Highest MessageIndex handed out to injected inbox messages; each send pre-increments it.
		/// </summary>
		private ushort _messageIndex;
		private int _nRemainingCharacters;

		#region Constructor

		public MBSimulator()
		{
			UIHelpers.SetDefaultWindowTitle(this);
			InitializeComponent();

			// Seeds the counter from the persisted inbox; for example, stored indices 3 and 7 give
			// 7, so the next injected message gets 8. An empty inbox starts at 0.
			_messageIndex = ReadSMSList.Count > 0 ? ReadSMSList.Max(o => o.MessageIndex) : (ushort)0;
			// Bindings in the XAML resolve against this window's own properties.
			DataContext = this;
			// Sets the counter label before any text is typed; 160 is the per-message character
			// budget used throughout.
			NRemainingCharacters = 160;

			SendMessageCommand = new RelayCommand(o => OnSendMessageCommand());
			ClearMessageCommand = new RelayCommand(o => OnClearMessageCommand());
			Loaded += Window_Loaded;
			Closed += Window_Closed;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Hides the base Dispatcher with a DispatcherEx view so the Invoke overloads used by
		/// EjectDevice, SendSMS and DeleteSMS are available; the cast throws InvalidCastException
		/// if the window's dispatcher is not a DispatcherEx.
		/// </summary>
		private DispatcherEx Dispatcher
		{
			get { return (DispatcherEx)base.Dispatcher; }
		}

		#region SIM

		public bool SupportsPinLock
		{
			get { return _cache.SupportsPinLock; }
			set
			{
				// A change queues a removal and then an arrival, each on its own one-second timer,
				// so subscribers see the adapter re-enumerated with the new SupportsPinLock value.
				if (SetValue(ref _cache.SupportsPinLock, value, "SupportsPinLock"))
				{
					RequestAdapterEvent(EnumAdapterChangeType.DEVICE_REMOVED);
					RequestAdapterEvent(EnumAdapterChangeType.DEVICE_ARRIVED);
				}
			}
		}

		public bool IsLockEnabled
		{
			get { return _cache.IsLockEnabled; }
			set
			{
				// A real change drives SIMState to Locked or Unlocked, which in turn triggers
				// SIMState's own notifications.
				if (SetValue(ref _cache.IsLockEnabled, value, "IsLockEnabled"))
				{
					SIMState = value ? EnumSIMState.Locked : EnumSIMState.Unlocked;
				}
			}
		}

		/// <summary>
		/// Returns true for exactly the six listed states, including Unlocked and NoSIM, and false
		/// for every other state; SIMState and ReadSMS treat these states as not blocking SMS
		/// delivery.
		/// </summary>
		public static bool IsSimStateUnHandled(EnumSIMState simState)
		{
			var simStateUnHandled = false;
			switch(simState)
			{
				case EnumSIMState.KnownUnHandledSIMState:
				case EnumSIMState.NetworkReject:
				case EnumSIMState.UnHandledSIMState:
				case EnumSIMState.Unknown:
				case EnumSIMState.Unlocked:
				case EnumSIMState.NoSIM:
					simStateUnHandled =  true;
				break;
				default:
					simStateUnHandled = false;
				break;
			}
			return simStateUnHandled;
		}

		public EnumSIMState SIMState
		{
			get { return _cache.SIMState; }
			set
			{
				// Side effects run only when the state actually changes; assigning the current
				// state does nothing.
				if (SetValue(ref _cache.SIMState, value, "SIMState"))
				{
					if (SIMState == EnumSIMState.Unlocked || IsSimStateUnHandled(SIMState))
					{
						// Queues an SMS notification so subscribers re-read the inbox once the SIM
						// no longer blocks it.
						RequestSMSEvent();
					}

					// Resetting here is what bounds SimulateSIMAction's counts: three wrong PINs
					// go 1, 2, 3, the state moves to PukRequired, and this line returns the
					// counter to 0 for the PUK phase.
					NumFailures = 0;
					// Broadcasts the new status later on the MB dispatcher rather than from within
					// the setter.
					App.MbDispatcher.BeginInvoke(RequestSIMStatus);
				}
			}
		}

		/// <summary>
		/// Expected codes; SimulateSIMAction compares supplied codes to these with plain string
		/// equality.
		/// </summary>
		public string PIN
		{
			get { return _cache.PIN; }
			set { SetValue(ref _cache.PIN, value, "PIN"); }
		}

		public string PUK
		{
			get { return _cache.PUK; }
			set { SetValue(ref _cache.PUK, value, "PUK"); }
		}

		public string MEP
		{
			get { return _cache.MEP; }
			set { SetValue(ref _cache.MEP, value, "MEP"); }
		}

		// SIM Authentication
		public bool IsSIMPINSaved
		{
			get { return _cache.IsSIMPINSaved; }
			set { SetValue(ref _cache.IsSIMPINSaved, value, "IsSIMPINSaved"); }
		}

		public bool IsSaveSIMPINAllowed
		{
			get { return _cache.IsSaveSIMPINAllowed; }
			set { SetValue(ref _cache.IsSaveSIMPINAllowed, value, "IsSaveSIMPINAllowed"); }
		}

		#endregion
		#region Mobile Broadband

		/// <summary>
		/// Counts failed SIM actions since the last state change; only SimulateSIMAction increments
		/// it, and the SIMState setter clears it.
		/// </summary>
		public int NumFailures
		{
			get { return _cache.NumFailures; }
			private set { SetValue(ref _cache.NumFailures, value, "NumFailures"); }
		}

		private int NRemainingCharacters
		{
			get { return _nRemainingCharacters; }
			// Stores the count inside the Format argument and publishes the label text; width 4
			// right-aligns, so 42 becomes "  42 Characters remaining". Negative counts are
			// formatted the same way.
			set { RemainingCharacters = String.Format("{0,4} Characters remaining", _nRemainingCharacters = value); }
		}

		/// <summary>
		/// Inbox served by ReadSMS and filled by the send command; it lives in the cache, so it
		/// persists across sessions.
		/// </summary>
		public ObservableCollection<CSMSContent> ReadSMSList
		{
			get { return _cache.ReadSMSList; }
		}

		/// <summary>
		/// Outbox that collects messages the application sends through SendSMS.
		/// </summary>
		public ObservableCollection<CSMSContent> SentSMSList
		{
			get { return _cache.SentSMSList; }
		}

		public CSMSContent SelectedReadSMSItem
		{
			get { return _selectedReadSMSItem; }
			// Selecting a message loads a clone into the editor so editing never alters the list
			// item; clearing the selection (null) leaves the editor as it is.
			set { if (SetValue(ref _selectedReadSMSItem, value, "SelectedReadSMSItem") && value != null) SMSMessage = CloneSMSMessage(value); }
		}

		public CSMSContent SelectedSentSMSItem
		{
			get { return _selectedSendSMSItem; }
			set { if (SetValue(ref _selectedSendSMSItem, value, "SelectedSentSMSItem") && value != null) SMSMessage = CloneSMSMessage(value); }
		}

		private CSMSContent _smsMessage = new CSMSContent();
		public CSMSContent SMSMessage
		{
			get { return _smsMessage; }
			set
			{
				// Every assignment in this class passes a fresh CSMSContent, so value is never
				// null here. The copies into PhoneNumber and Message update the bound text boxes,
				// and their setters write the same values back into this message.
				if (SetValue(ref _smsMessage, value, "SMSMessage"))
				{
					PhoneNumber = value.PhoneNumber;
					Message = value.Message;
				}
			}
		}

		private string _phoneNumber = "";
		public string PhoneNumber
		{
			get { return _phoneNumber; }
			// Keeps the message object in step with the text box so the send command stores what
			// was typed.
			set { if (SetValue(ref _phoneNumber, value, "PhoneNumber") && SMSMessage != null) SMSMessage.PhoneNumber = value; }
		}

		private string _message = "";
		public string Message
		{
			get { return _message; }
			// Same write-through as PhoneNumber, for the message body.
			set { if (SetValue(ref _message, value, "Message") && SMSMessage != null) SMSMessage.Message = value; }
		}

		private string _remainingCharacters = "";
		public string RemainingCharacters
		{
			get { return _remainingCharacters; }
			set { SetValue(ref _remainingCharacters, value, "RemainingCharacters"); }
		}

		public bool IsSMSEnabled
		{
			// Together with IsSMSCapable, gates ReadSMS; EnableSMSFeature only reports this value
			// and changes nothing.
			get { return _cache.IsSMSEnabled; }
			set { SetValue(ref _cache.IsSMSEnabled, value, "IsSMSEnabled"); }
		}

		public bool IsSMSCapable
		{
			// Also used for both flags returned by GetSMSCapabilities.
			get { return _cache.IsSMSCapable; }
			set { SetValue(ref _cache.IsSMSCapable, value, "IsSMSCapable"); }
		}

		#endregion
		#region Bearer Types

		/// <summary>
		/// Changed only through SetBearerTypeSelection and SetBandTypeSelection, which store the
		/// value even when selection is unsupported.
		/// </summary>
		public EnumBearerType BearerType
		{
			get { return _cache.BearerType; }
			private set { SetValue(ref _cache.BearerType, value, "BearerType"); }
		}

		public EnumBandType BandType
		{
			get { return _cache.BandType; }
			private set { SetValue(ref _cache.BandType, value, "BandType"); }
		}

		#endregion

		#region Network Scan Options

		public EnumMBNetworkScanMode ScanMode
		{
			get { return _cache.ScanMode; }
			private set { SetValue(ref _cache.ScanMode, value, "ScanMode"); }
		}

		/// <summary>
		/// Holds a 1-based number as text; GetIndex turns it into an index into the cached network
		/// and APN tables, so "2" selects entry 1.
		/// </summary>
		public string NetworkNumber
		{
			get { return _cache.NetworkNumber; }
			private set { SetValue(ref _cache.NetworkNumber, value, "NetworkNumber"); }
		}

		#endregion

		#region Bearer Capabilities

		/// <summary>
		/// When one of these flags is false, the matching IMobileDataManager getters return
		/// ERROR_UNSUPPORTED_BY_DEVICE along with fixed defaults.
		/// </summary>
		public bool IsBearerSelectionSupported
		{
			get { return _cache.IsBearerSelectionSupported; }
			set { SetValue(ref _cache.IsBearerSelectionSupported, value, "IsBearerSelectionSupported"); }
		}

		public bool IsBandSelectionSupported
		{
			get { return _cache.IsBandSelectionSupported; }
			set { SetValue(ref _cache.IsBandSelectionSupported, value, "IsBandSelectionSupported"); }
		}

		public bool IsNetworkScanSupported
		{
			get { return _cache.IsNetworkScanSupported; }
			set { SetValue(ref _cache.IsNetworkScanSupported, value, "IsNetworkScanSupported"); }
		}

		public bool IsApnEditAllowed
		{
			get { return _cache.IsApnEditAllowed; }
			set { SetValue(ref _cache.IsApnEditAllowed, value, "IsApnEditAllowed"); }
		}

		#endregion

		#region Radio Capabilities

		/// <summary>
		/// When false, RequestRadioStatus reports both radios as On, while GetRadioStatusEx still
		/// returns the stored states.
		/// </summary>
		public bool IsRadioControlSupported
		{
			get { return _cache.IsRadioControlSupported; }
			set { SetValue(ref _cache.IsRadioControlSupported, value, "IsRadioControlSupported"); }
		}

		public EnumRadioState HardwareRadioState
		{
			get { return _cache.HardwareRadioState; }
			set { SetValue(ref _cache.HardwareRadioState, value, "HardwareRadioState"); }
		}

		public EnumRadioState SoftwareRadioState
		{
			get { return _cache.SoftwareRadioState; }
			set { SetValue(ref _cache.SoftwareRadioState, value, "SoftwareRadioState"); }
		}
		#endregion

		#region Commands

		public ICommand SendMessageCommand { get; private set; }
		/// <summary>
		/// Injects the composed text as an incoming SMS: it stamps the next index, the local time
		/// as yy/MM/dd HH:mm:ss and the new flag, then appends it to the inbox.
		/// </summary>
		private void OnSendMessageCommand()
		{
			// Increments the field and assigns the result in one step, e.g. 7 becomes 8 for both
			// the field and the message.
			SMSMessage.MessageIndex = _messageIndex += 1;
			SMSMessage.TimeStamp = DateTime.Now.ToString("yy/MM/dd HH:mm:ss");
			SMSMessage.IsNewMessage = true;
			ReadSMSList.Add(SMSMessage);

			// Starting a fresh object matters because the appended one is now owned by the inbox;
			// further edits must not reach it.
			SMSMessage = new CSMSContent();
			NRemainingCharacters = 160;

			// Subscribers learn of the message about three seconds later and fetch it through
			// ReadSMS.
			RequestSMSEvent();
		}

		public ICommand ClearMessageCommand { get; private set; }
		private void OnClearMessageCommand()
		{
			// Discards the editor contents only; neither list is touched.
			SMSMessage = new CSMSContent();
			NRemainingCharacters = 160;
		}

		#endregion

		#endregion
		#region Simulated Operations

		/// <summary>
		/// Shared core of every SIM operation. It succeeds only when the adapter is the simulator
		/// and the supplied code equals correctPin, in which case simState becomes newState and
		/// onSuccess runs. Any failure, including a foreign adapter, increments NumFailures and may
		/// escalate the state. The final SIMState assignment fires the setter's events and resets
		/// the counter when the state changes.
		/// </summary>
		private bool SimulateSIMAction(CDeviceInfo adapter, string pin, out EnumSIMState simState, string correctPin, EnumSIMState newState, Action onSuccess = null)
		{
			var success = adapter.Id.Equals(SimulatorId) && pin == correctPin;

			if (success)
			{
				simState = newState;
				if (onSuccess != null)
					onSuccess();
			}
			else
			{
				NumFailures++;
				simState = SIMState;
				switch(SIMState)
				{
					case EnumSIMState.PukRequired:
						// Because entering PukRequired clears the counter, this means ten wrong
						// PUKs after the state was reached; the SIM then reports SimRemoved.
						if (NumFailures >= 10)
							simState = EnumSIMState.SimRemoved;
						break;
						if (NumFailures >= 5)
							simState = EnumSIMState.PukRequired;
						break;
					default:
						// From any state other than PukRequired, the third failure since the last
						// state change demands the PUK.
						if (NumFailures >= 3)
							simState = EnumSIMState.PukRequired;
						break;
				}
			}

			SIMState = simState;
			return success;
		}

		/// <summary>
		/// Calls are compiled out unless DEBUG is defined. The caller must be on the device
		/// dispatcher or else the MB dispatcher, since VerifyAccess throws
		/// InvalidOperationException on any other thread; the thread is then blocked for the
		/// requested time.
		/// </summary>
		[Conditional("DEBUG")]
		private void SimulateSlowMB(double timeInSeconds = 0.5)
		{
			if (!App.DeviceDispatcher.CheckAccess()) App.MbDispatcher.VerifyAccess();
			Thread.Sleep(TimeSpan.FromSeconds(timeInSeconds));
		}

		/// <summary>
		/// Copies the five message fields into a new object so callers and the editor never share
		/// instances with the inbox.
		/// </summary>
		private CSMSContent CloneSMSMessage(CSMSContent msg)
		{
			return new CSMSContent
				{
					IsNewMessage = msg.IsNewMessage,
					Message = msg.Message,
					MessageIndex = msg.MessageIndex,
					PhoneNumber = msg.PhoneNumber,
					TimeStamp = msg.TimeStamp
				};
		}

		#endregion

		#region Event Handlers

		private void Window_Loaded(object sender, EventArgs e)
		{
			// Uses the same one-second delayed event as the other adapter changes, so subscribers
			// see the adapter shortly after the window appears.
			RequestAdapterEvent(EnumAdapterChangeType.DEVICE_ARRIVED);
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			// Do any remove events as the window is closing
			RequestAdapterEvent(EnumAdapterChangeType.DEVICE_REMOVED);

			// Saves the shared cache on the SDK dispatcher at Send priority, so every change made
			// while the window was open is persisted.
			App.SdkDispatcher.BeginInvoke(DispatcherPriority.Send, _cache.Save);
		}

		private void MessageTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Budget is 160 minus the text length; a 42-character message leaves 118, and 170
			// characters gives -10. When the sender is not a TextBox, the stored message text is
			// measured instead.
			var target = sender as TextBox;
			var chars = 160;
			if (target != null)
				chars = 160 - target.Text.Length;
			else
				chars = 160 - (_message == null ? 0 : _message.Length);
			NRemainingCharacters = chars;
		}

		#endregion

		// this is a helper method that should be used to construct properties;
		// it takes care of INotifyPropertChanged
		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Raises PropertyChanged only for names that TypeDescriptor finds as public properties
			// on this window; any other name is silently dropped.
			if (TypeDescriptor.GetProperties(this)[propertyName] != null)
			{
				var handler = PropertyChanged;
				if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#region INotifyPropertyChange Members

		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Change test: null to non-null and non-null to null count as changes, two nulls do not,
		/// and otherwise IEquatable&lt;T&gt;.Equals is used when available, falling back to
		/// object.Equals. On a change it stores the value and notifies each name; the return value
		/// lets setters run side effects only on real changes, so assigning IsLockEnabled its
		/// current value leaves SIMState alone.
		/// </summary>
		private bool SetValue<T>(ref T field, T value, params string[] propertyNames)
		{
			var hasChanged = false;
			if (field == null)
				hasChanged = value != null;
			else if (value == null)
				hasChanged = true;
			else
			{
				var iface = field as IEquatable<T>;
				hasChanged = iface != null ? !iface.Equals(value) : !field.Equals(value);
			}

			if (hasChanged)
			{
				field = value;
				if (PropertyChanged != null)
					foreach (var propertyName in propertyNames)
						OnPropertyChanged(propertyName);
			}

			return hasChanged;
		}

		#endregion

		#region IDeviceManager Members

		public void SubscribeDeviceUpdates(Action<CDeviceEventArg> handler)
		{
			// No thread check; handlers are invoked later on the device dispatcher.
			_deviceCallback += handler;
		}

		public void UnsubscribeDeviceUpdates(Action<CDeviceEventArg> handler)
		{
			// Removal is deferred by a one-shot one-second timer on the device dispatcher, so the
			// handler stays subscribed briefly and may still receive adapter events queued in that
			// interval.
			EventHandler cleanupCallback = (sender, e) =>
				{
					((DispatcherTimer)sender).Stop();
					_deviceCallback -= handler;
				};
			new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, cleanupCallback, App.DeviceDispatcher).Start();
		}

		private void RequestAdapterEvent(EnumAdapterChangeType changeType)
		{
			// Stopping the timer inside its own tick makes it fire once. The adapter snapshot is
			// built at tick time, so it reflects the SIM state one second after the request rather
			// than at the moment of the request.
			EventHandler callback = (sender, e) =>
			{
				((DispatcherTimer)sender).Stop();
				if (_deviceCallback != null)
					_deviceCallback(new CDeviceEventArg { AdapterChangeType = changeType, AdapterInfo = GetActiveMobileDataAdapter() });
			};
			new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, callback, App.DeviceDispatcher).Start();
		}

		public void RefreshAvailableAdapters()
		{
			_deviceMgr.RefreshAvailableAdapters();
		}

		public bool GetAdapterCount(EnumMediaType mediaType, out int adapterCount)
		{
			var success = _deviceMgr.GetAdapterCount(mediaType, out adapterCount);
			// Counts the simulated adapter on top of the real ones, but only when the real query
			// succeeded; a failed query returns false with no added count.
			if (success && mediaType == EnumMediaType.MobileData)
				adapterCount++;
			return success;
		}

		public bool GetAdaptersByMedia(EnumMediaType mediaType, out List<CDeviceInfo> adapterList)
		{
			// The real query runs first as an argument, and its result and list are then passed on
			// so the simulator can append itself for mobile data.
			return GetSimulatedAdapters(_deviceMgr.GetAdaptersByMedia(mediaType, out adapterList), ref adapterList, mediaType);
		}

		public bool GetAdapterList(out List<CDeviceInfo> adapterList)
		{
			// mediaType defaults to MobileData in GetSimulatedAdapters, so the full list always
			// gains the simulator and is reported as successful.
			return GetSimulatedAdapters(_deviceMgr.GetAdapterList(out adapterList), ref adapterList);
		}

		public bool GetSupportedDeviceList(out List<CDeviceInfo> adapterList)
		{
			return GetSimulatedAdapters(_deviceMgr.GetSupportedDeviceList(out adapterList), ref adapterList);
		}

		public bool GetSupportedMediaList(out List<EnumMediaType> mediaList)
		{
			return _deviceMgr.GetSupportedMediaList(out mediaList);
		}

		public bool GetDialAdapterList(out List<CDialupDeviceInfo> adapterList)
		{
			return _deviceMgr.GetDialAdapterList(out adapterList);
		}

		public bool GetDSLAdapterList(out List<CDSLDeviceInfo> adapterList)
		{
			return _deviceMgr.GetDSLAdapterList(out adapterList);
		}

		public bool GetEthernetAdapterList(out List<CEtherNetDeviceInfo> adapterList)
		{
			return _deviceMgr.GetEthernetAdapterList(out adapterList);
		}

		public bool GetWifiAdapterList(out List<CWifiDeviceInfo> adapterList)
		{
			return _deviceMgr.GetWifiAdapterList(out adapterList);
		}

		public bool GetActiveDSLAdapter(out CDSLDeviceInfo activeAdapter)
		{
			return _deviceMgr.GetActiveDSLAdapter(out activeAdapter);
		}

		public bool GetActiveEthernetAdapter(out CEtherNetDeviceInfo activeAdapter)
		{
			return _deviceMgr.GetActiveEthernetAdapter(out activeAdapter);
		}

		public bool GetActiveMobileDataAdapter(out CMobileBroadbandDeviceInfo activeAdapter)
		{
			// Always succeeds, because the simulated adapter is the one reported as active.
			activeAdapter = GetActiveMobileDataAdapter();
			return true;
		}

		/// <summary>
		/// Builds a fresh description on each call; the identity fields are fixed, while SIMStatus
		/// and SupportsPinLock come from the cache at call time.
		/// </summary>
		private CMobileBroadbandDeviceInfo GetActiveMobileDataAdapter()
		{
			return new CMobileBroadbandDeviceInfo
				{
					AdapterType = EnumMediaType.MobileData,
					DeviceName = SimulatorId,
					FriendlyName = SimulatorId,
					Id = (AdapterId)SimulatorId,
					IMEI = "123456789012345",
					IsActive = true,
					IsAllowed = true,
					IsExternal = true,
					Manufacturer = "sydeTix",
					Model = SimulatorId,
					SIMStatus = SIMState,
					SIMStatusDescription = SIMState.ToString(),
					SubscriberNumber = "5555551212",
					SupportsPinLock = SupportsPinLock
				};
		}

		public bool GetActiveWiFiAdapter(out CWifiDeviceInfo activeAdapter)
		{
			return _deviceMgr.GetActiveWiFiAdapter(out activeAdapter);
		}

		public bool SetActiveDSLAdapter(CDeviceInfo activeAdapter)
		{
			return _deviceMgr.SetActiveDSLAdapter(activeAdapter);
		}

		public bool SetActiveEthernetAdapter(CDeviceInfo activeAdapter)
		{
			return _deviceMgr.SetActiveEthernetAdapter(activeAdapter);
		}

		public bool SetActiveWiFiAdapter(CDeviceInfo activeAdapter)
		{
			return _deviceMgr.SetActiveWiFiAdapter(activeAdapter);
		}

		public bool SetActiveMobileDataAdapter(CDeviceInfo activeAdapter)
		{
			return _deviceMgr.SetActiveMobileDataAdapter(activeAdapter);
		}

		public bool IsMediaInitialized(EnumMediaType mediaType)
		{
			// Mobile data is always reported initialized because the simulator supplies it; other
			// media defer to the real manager.
			return mediaType == EnumMediaType.MobileData || _deviceMgr.IsMediaInitialized(mediaType);
		}

		public void SubscribeNetworkStatisticsUpdates(Action<CNetworkStatisticsEventArg> handler)
		{
			_deviceMgr.SubscribeNetworkStatisticsUpdates(handler);
		}

		public void UnsubscribeNetworkStatisticsUpdates(Action<CNetworkStatisticsEventArg> handler)
		{
			_deviceMgr.UnsubscribeNetworkStatisticsUpdates(handler);
		}

		public void ResetAdapterNetworkStatistics(CDeviceInfo adapter)
		{
			_deviceMgr.ResetAdapterNetworkStatistics(adapter);
		}

		public bool SetRadioStatus(CDeviceInfo adapter, EnumRadioState radioState)
		{
			// For the simulator this returns true without storing radioState; only other adapters
			// reach the real manager.
			return adapter.Id.Equals(SimulatorId) || _deviceMgr.SetRadioStatus(adapter, radioState);
		}

		public bool GetRadioStatus(CDeviceInfo adapter, out EnumRadioState radioState)
		{
			// Passes through unconditionally, including for the simulator's id.
			return _deviceMgr.GetRadioStatus(adapter, out radioState);
		}

		public bool EjectDevice(CDeviceInfo adapter)
		{
			var result = false;
			if (adapter.Id.Equals(SimulatorId))
			{
				result = true;
				// Closes the window synchronously on its own thread, which runs Window_Closed and
				// so queues the removal event and the cache save.
				Dispatcher.Invoke(Close);
			}
			else
			{
				result = _deviceMgr.EjectDevice(adapter);
			}
			return result;
		}

		public bool GetDSLServiceName(out string serviceName)
		{
			return _deviceMgr.GetDSLServiceName(out serviceName);
		}

		public bool SetDSLServiceName(string serviceName)
		{
			return _deviceMgr.SetDSLServiceName(serviceName);
		}

		/// <summary>
		/// For MobileData it forces success, creates the list if the real call left it null, and
		/// appends the simulated adapter; for any other media the real result passes through
		/// untouched.
		/// </summary>
		private bool GetSimulatedAdapters(bool success, ref List<CDeviceInfo> adapterList, EnumMediaType mediaType = EnumMediaType.MobileData)
		{
			if (mediaType == EnumMediaType.MobileData)
			{
				success = true;
				adapterList = adapterList ?? new List<CDeviceInfo>();
				adapterList.Add(GetActiveMobileDataAdapter());
			}
			return success;
		}

		public bool SetNextAdapter(EnumMediaType mediaType)
		{
			return _deviceMgr.SetNextAdapter(mediaType);
		}

		public CAdapterNetworkStatisticsEventArg GetAdapterNetworkStatistics()
		{
			return _deviceMgr.GetAdapterNetworkStatistics();
		}

		#endregion
		#region ISIMManager Members

		public void SubscribeSIMStateUpdates(Action<CSIMEventArg> handler)
		{
			// Throws InvalidOperationException unless called on the MB dispatcher thread.
			App.MbDispatcher.VerifyAccess();
			_simCallback += handler;
		}

		public void UnsubscribeSIMStateUpdates(Action<CSIMEventArg> handler)
		{
			_simCallback -= handler;
		}

		public void RequestSIMStatus()
		{
			if (_simCallback != null)
			{
				// The snapshot is taken now and delivered later through BeginInvoke on the MB
				// dispatcher, passed in as the state argument.
				var response = new CSIMEventArg
					{
						DeviceInfo = GetActiveMobileDataAdapter(),
						IsSIMDevice = SupportsPinLock,
						IsSIMLockEnabled = IsLockEnabled,
						SIMState = SIMState
					};

				App.MbDispatcher.BeginInvoke(o => _simCallback(o), response);
			}
		}

		public bool IsMEPSupported()
		{
			return true;
		}

		public bool UnlockSIM(CCookieInfo cookie, CDeviceInfo adapter, string pin, out EnumSIMState simState)
		{
			// Each SIM operation checks one expected code and lands in Unlocked on success; the
			// lambdas apply the side effect, such as storing a new PIN or toggling the lock. The
			// cookie argument is not used.
			return SimulateSIMAction(adapter, pin, out simState, PIN, EnumSIMState.Unlocked);
		}

		public bool UnPUKSIM(CCookieInfo cookie, CDeviceInfo adapter, string puk, string newpin, out EnumSIMState simState)
		{
			// Checks the PUK rather than the PIN, and installs newpin only after the PUK matches.
			return SimulateSIMAction(adapter, puk, out simState, PUK, EnumSIMState.Unlocked, () => PIN = newpin);
		}

		public bool EnableSIMLock(CCookieInfo cookie, CDeviceInfo adapter, string pin, out EnumSIMState simState)
		{
			return SimulateSIMAction(adapter, pin, out simState, PIN, EnumSIMState.Unlocked, () => IsLockEnabled = true);
		}

		public bool DisableSIMLock(CCookieInfo cookie, CDeviceInfo adapter, string pin, out EnumSIMState simState)
		{
			return SimulateSIMAction(adapter, pin, out simState, PIN, EnumSIMState.Unlocked, () => IsLockEnabled = false);
		}

		public bool ChangeSIMPin(CCookieInfo cookie, CDeviceInfo adapter, string pin, string newpin, out EnumSIMState simState)
		{
			return SimulateSIMAction(adapter, pin, out simState, PIN, EnumSIMState.Unlocked, () => PIN = newpin);
		}

		public bool UnlockMEP(CCookieInfo cookie, CDeviceInfo adapter, string pin, out EnumSIMState simState)
		{
			// Both MEP operations compare against the same MEP code.
			return SimulateSIMAction(adapter, pin, out simState, MEP, EnumSIMState.Unlocked);
		}

		public bool UnPUKMEP(CCookieInfo cookie, CDeviceInfo adapter, string pin, out EnumSIMState simState)
		{
			return SimulateSIMAction(adapter, pin, out simState, MEP, EnumSIMState.Unlocked);
		}

		public bool GetDeviceUsesSIM(CCookieInfo cookie, CDeviceInfo adapter, out bool deviceUsesSIM)
		{
			var success = false;
			deviceUsesSIM = false;
			// Only the simulator is answered; other adapters get false and are not forwarded to
			// the real manager.
			if (adapter.Id.Equals(SimulatorId))
			{
				success = true;
				deviceUsesSIM = SupportsPinLock;
			}
			return success;
		}

		public bool GetSIMStatus(CCookieInfo cookie, CDeviceInfo adapter, out bool isLockEnabled, out EnumSIMState simState)
		{
			var success = false;
			isLockEnabled = false;
			simState = EnumSIMState.Undefined;
			// Other adapters get false, lock disabled and Undefined.
			if (adapter.Id.Equals(SimulatorId))
			{
				isLockEnabled = IsLockEnabled;
				simState = SIMState;
				success = true;
			}
			return success;
		}

		public bool GetSaveSIMPINAllowed(CCookieInfo cookie, CDeviceInfo adapter, out bool saveSIMPINAllowed)
		{
			var success = false;
			saveSIMPINAllowed = false;
			if (adapter.Id.Equals(SimulatorId))
			{
				saveSIMPINAllowed = IsSaveSIMPINAllowed;
				success = true;
			}
			return success;
		}

		public bool GetIsSIMPINSaved(CCookieInfo cookie, CDeviceInfo adapter, out bool isSIMPINSaved)
		{
			var success = false;
			isSIMPINSaved = false;
			if (adapter.Id.Equals(SimulatorId))
			{
				isSIMPINSaved = IsSIMPINSaved;
				success = true;
			}
			return success;
		}

		public bool SaveSIMPIN(CCookieInfo cookie, CDeviceInfo adapter, bool isSIMPINSaved, string pin)
		{
			EnumSIMState simState;
			// Passing the current SIMState as newState means success leaves the state unchanged,
			// yet a wrong PIN still counts as a failure and can escalate to PukRequired.
			return SimulateSIMAction(adapter, pin, out simState, PIN, SIMState, () => IsSIMPINSaved = isSIMPINSaved);
		}

		#endregion
		#region ISMSManager Members

		public bool IsDeviceSMSCapable()
		{
			// SMS methods that verify access throw InvalidOperationException off the MB dispatcher
			// thread.
			App.MbDispatcher.VerifyAccess();
			return IsSMSCapable;
		}

		public bool EnableSMSFeature()
		{
			App.MbDispatcher.VerifyAccess();
			return IsSMSEnabled;
		}

		public void SubscribeSMSNotifications(Action<CSMSEventArg> handler)
		{
			App.MbDispatcher.VerifyAccess();
			_smsCallback += handler;
		}

		public void UnsubscribeSMSNotifications(Action<CSMSEventArg> handler)
		{
			_smsCallback -= handler;
		}

		private void RequestSMSEvent()
		{
			// One-shot timer that fires about three seconds later on the MB dispatcher. The event
			// carries only a name, not message content; subscribers get the content through
			// ReadSMS. Sends in quick succession each start their own timer and so produce one
			// notification apiece.
			EventHandler callback = (sender, e) =>
				{
					((DispatcherTimer)sender).Stop();
					if (_smsCallback != null)
					{
						var eventArg = new CSMSEventArg { SMSEventName = "smsrecieved" };
						_smsCallback(eventArg);
					}
				};
			var timer = new DispatcherTimer(TimeSpan.FromSeconds(3), DispatcherPriority.Background, callback, App.MbDispatcher);
			timer.Start();
		}

		public void GetSMSCapabilities(out bool canReceive, out bool canSend)
		{
			App.MbDispatcher.VerifyAccess();
			canReceive = IsSMSCapable;
			canSend = IsSMSCapable;
		}

		public bool SendSMS(string targetMobileNumber, string smsMessage)
		{
			App.MbDispatcher.VerifyAccess();

			var sms = new CSMSContent
				{
					PhoneNumber = targetMobileNumber,
					Message = smsMessage,
					TimeStamp = DateTime.Now.ToString("yy/MM/dd HH:mm:ss"),
					MessageIndex = (ushort)(SentSMSList.Count+1)
				};
			// The add is marshalled onto the window's thread, where the bound collection lives,
			// and the call blocks until it is done. SendSMS always returns true and is not gated
			// by IsSMSCapable.
			Dispatcher.Invoke(SentSMSList.Add, sms);
			return true;
		}

		public void CancelSMSSend()
		{
			// Only the thread check runs; nothing is pending to cancel.
			App.MbDispatcher.VerifyAccess();
		}

		public bool DeleteSMS(CSMSContent sms)
		{
			App.MbDispatcher.VerifyAccess();
			// Removes the first inbox entry with a matching index; the break ends the loop right
			// after Remove, since continuing a foreach over a modified collection throws. When
			// nothing matches, the list is unchanged and true is still returned.
			Dispatcher.Invoke(() =>
					{ foreach (var s in ReadSMSList) if (s.MessageIndex == sms.MessageIndex) { ReadSMSList.Remove(s); break; } }
				);
				return true;
		}

		public List<CSMSContent> ReadSMS(EnumSMSRetrieveType retrieveType)
		{
			var sms = new List<CSMSContent>();
			// Returns nothing unless SMS is both capable and enabled; retrieveType is ignored.
			if (IsSMSCapable && IsSMSEnabled)
			{
				// The SIM blocks reading only when lock support and the lock are both on and the
				// state is neither Unlocked nor one of the unhandled states; for example, an
				// enabled lock in Locked state yields an empty list.
				if (!SupportsPinLock || !IsLockEnabled || SIMState == EnumSIMState.Unlocked || IsSimStateUnHandled(SIMState))
				{
					foreach (var msg in ReadSMSList)
					{
						// The copy keeps the current new flag and the original is then marked
						// read, so a second call reports IsNewMessage false for the same message.
						sms.Add(CloneSMSMessage(msg));
						msg.IsNewMessage = false;
					}
				}
			}
			return sms;
		}

		#endregion
		#region IMobileDataManager Members

		public EnumMBReturnCodes GetBearerTypeSelection(out EnumBearerType currentBearerType, out List<EnumBearerType> bearerTypes)
		{
			// When bearer selection is unsupported, callers get TYPE_AUTOMATIC, a null list and
			// the unsupported code.
			currentBearerType = IsBearerSelectionSupported ? BearerType : EnumBearerType.TYPE_AUTOMATIC;
			bearerTypes = IsBearerSelectionSupported ? _bearerTypes : null;
			return IsBearerSelectionSupported ? EnumMBReturnCodes.ERROR_SUCCESS : EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
		}

		public EnumMBReturnCodes SetBearerTypeSelection(EnumBearerType bearerType)
		{
			// Stored regardless of support; only the return code reflects the capability.
			BearerType = bearerType;
			return IsBearerSelectionSupported ? EnumMBReturnCodes.ERROR_SUCCESS : EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
		}

		public EnumMBReturnCodes GetBandTypeSelection(out EnumBandType currentBandType, out Dictionary<EnumBandType, EnumBearerType> bandTypes)
		{
			// Unsupported band selection reports RADIOBAND_NONE and a null map.
			currentBandType = IsBandSelectionSupported ? BandType : EnumBandType.RADIOBAND_NONE;
			bandTypes = IsBandSelectionSupported ? _bandTypes : null;
			return IsBandSelectionSupported ? EnumMBReturnCodes.ERROR_SUCCESS : EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
		}

		public EnumMBReturnCodes SetBandTypeSelection(EnumBandType bandType)
		{
			BandType = bandType;
			return IsBandSelectionSupported ? EnumMBReturnCodes.ERROR_SUCCESS : EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
		}

		public EnumMBReturnCodes GetNetworkModeSelection(out EnumMBNetworkScanMode networkScanMode, out string networkNumber, out List<EnumMBNetworkScanType> networkScanTypes)
		{
			// Unsupported scanning reports Manual mode and null for both the number and the types.
			networkScanMode = IsNetworkScanSupported ? ScanMode : EnumMBNetworkScanMode.Manual;
			networkNumber = IsNetworkScanSupported ? NetworkNumber : null;
			networkScanTypes = IsNetworkScanSupported ? _scanTypes : null;
			return IsNetworkScanSupported ? EnumMBReturnCodes.ERROR_SUCCESS : EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
		}

		public EnumMBReturnCodes SetNetworkModeSelection(EnumMBNetworkScanMode networkScanMode, string networkNumber)
		{
			// Both values are stored even when scanning is unsupported.
			ScanMode = networkScanMode;
			NetworkNumber = networkNumber;
			return IsNetworkScanSupported ? EnumMBReturnCodes.ERROR_SUCCESS : EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
		}

		public EnumMBReturnCodes GetScannedMBNetworks(EnumMBNetworkScanType networkType, out List<MBNetworkScanInfo> mbNetworkList)
		{
			// FindAll builds a new list of cached networks whose roaming status compares at or
			// below the ceiling for the scan type, using the enum's underlying order.
			mbNetworkList = IsNetworkScanSupported ? _cache.Networks.FindAll(o => o.RoamingStatus <= GetMaxRoamingType(networkType)) : null;
			return IsNetworkScanSupported ? EnumMBReturnCodes.ERROR_SUCCESS : EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
		}

		public bool IsUserApnEditAllowed()
		{
			return IsApnEditAllowed;
		}

		public bool GetApnInfo(out CApnInfo apnInfo)
		{
			return GetApnInfo(NetworkNumber, out apnInfo);
		}

		public bool GetApnInfo(string networkNumber, out CApnInfo apnInfo)
		{
			// Fills a missing entry lazily with the default and stores it, so later calls return
			// that same object. GetIndex throws for a non-numeric network number.
			apnInfo = _cache.ApnInfo[GetIndex(networkNumber)];
			if (apnInfo == null)
			{
				GetDefaultApnInfo(networkNumber, out apnInfo);
				_cache.ApnInfo[GetIndex(networkNumber)] = apnInfo;
			}
			return true;
		}

		public bool GetDefaultApnInfo(string networkNumber, out CApnInfo apnInfo)
		{
			// IsCDMA is the inverse of SupportsPinLock, matching the GSM/CDMA split in
			// GetMBDiagnostics; the name comes from the cached network at the same index.
			apnInfo = new CApnInfo
				{
					DeviceName = MBSimulator.SimulatorId,
					IsCDMA = !SupportsPinLock,
					NetworkName = _cache.Networks[GetIndex(networkNumber)].NetworkName,
					NetworkNumber = networkNumber
				};
			return true;
		}

		public bool SaveApnInfo(string networkNumber, CApnInfo apnInfo)
		{
			// Saving also renames the cached network, so later default APNs and scans show the new
			// name.
			_cache.ApnInfo[GetIndex(networkNumber)] = apnInfo;
			_cache.Networks[GetIndex(networkNumber)].NetworkName = apnInfo.NetworkName;
			return true;
		}

		public EnumMBReturnCodes UpdateMBConnectionProfile(CApnInfo apnInfo)
		{
			// Accepts any profile and reports success without storing it.
			return EnumMBReturnCodes.ERROR_SUCCESS;
		}

		private static int GetIndex(string networkNumber)
		{
			// Converts the 1-based number text to a 0-based index: "1" gives 0. int.Parse throws
			// FormatException for non-numeric text and ArgumentNullException for null.
			return int.Parse(networkNumber) - 1;
		}

		public EnumErrorCode ImportUserDefinedApnInfo(string importFilePath)
		{
			// Import and export are accepted and reported successful without touching any file.
			return EnumErrorCode.ERROR_SUCCESS;
		}

		public EnumErrorCode ExportUserDefinedApnInfo(string exportFilePath)
		{
			return EnumErrorCode.ERROR_SUCCESS;
		}

		public void SubscribeRadioStatusUpdates(Action<CMBRadioEventArg> handler)
		{
			_radioCallback += handler;
		}

		public void UnsubscribeRadioStatusUpdates(Action<CMBRadioEventArg> handler)
		{
			_radioCallback -= handler;
		}

		public void RequestRadioStatus()
		{
			if (_radioCallback != null)
			{
				// Without radio control support, both radios are reported On regardless of the
				// stored states.
				var response = new CMBRadioEventArg
					{
						DeviceInfo = GetActiveMobileDataAdapter(),
						HWRadioState = IsRadioControlSupported ? HardwareRadioState : EnumRadioState.On,
						SWRadioState = IsRadioControlSupported ? SoftwareRadioState : EnumRadioState.On
					};
				App.MbDispatcher.BeginInvoke(o => _radioCallback(o), response);
			}
		}

		public EnumMBReturnCodes IsExRadioEnableCapable()
		{
			return IsRadioControlSupported ? EnumMBReturnCodes.ERROR_SUCCESS : EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
		}

		public EnumMBReturnCodes GetRadioStatusEx(out EnumRadioState softwareRadioState, out EnumRadioState hardwareRadioState)
		{
			// The stored states are returned even when radio control is unsupported; only the
			// return code differs.
			softwareRadioState = SoftwareRadioState;
			hardwareRadioState = HardwareRadioState;
			return IsRadioControlSupported ? EnumMBReturnCodes.ERROR_SUCCESS : EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
		}

		public EnumMBReturnCodes GetSoftwareRadioStatus(out EnumRadioState softwareRadioState)
		{
			EnumRadioState hwRadioState;
			return GetRadioStatusEx(out softwareRadioState, out hwRadioState);
		}

		public EnumMBReturnCodes SetSoftwareRadioStatus(EnumRadioState softwareRadioState)
		{
			// Stores the state, then queues a status broadcast so subscribers see the change.
			SoftwareRadioState = softwareRadioState;
			RequestRadioStatus();
			return IsRadioControlSupported ? EnumMBReturnCodes.ERROR_SUCCESS : EnumMBReturnCodes.ERROR_UNSUPPORTED_BY_DEVICE;
		}

		public bool IsProfileConfigEnabled()
		{
			return false;
		}

		public void SubscribeToMBSSCallbackUpdates(Action<CMBSSCallbackEventArg> handler)
		{
			_mbssCallback += handler;
		}

		public void UnsubscribeToMBSSCallbackUpdates(Action<CMBSSCallbackEventArg> handler)
		{
			_mbssCallback -= handler;
		}

		public void SubscribeToMBSSProfileCallbackUpdates(Action<CMBSSProfileCallBackArg> handler)
		{
			_mbssProfileCallback += handler;
		}

		public void UnsubscribeToMBSSProfileCallbackUpdates(Action<CMBSSProfileCallBackArg> handler)
		{
			_mbssProfileCallback -= handler;
		}

		/// <summary>
		/// Like the SIM and radio requests, this builds the argument now and invokes subscribers
		/// later on the MB dispatcher, but only when at least one handler is subscribed.
		/// </summary>
		private void RequestMbssEvent(string causeCode, string category)
		{
			if (_mbssCallback != null)
			{
				var response = new CMBSSCallbackEventArg {CauseCode = causeCode, Category = category};
				App.MbDispatcher.BeginInvoke(o => _mbssCallback(o), response);
			}
		}

		private void RequestProfileCallbackEvent(string causeCode, string category)
		{
			if (_mbssProfileCallback != null)
			{
				var response = new CMBSSProfileCallBackArg { CauseCode = causeCode, Category = category };
				App.MbDispatcher.BeginInvoke(o => _mbssProfileCallback(o), response);
			}
		}

		public bool GetMBDiagnostics(out CMBDiagnosticsInfo mbDiagnosticsInfo)
		{
			// Mostly fixed values; only the selection mode, the current network's roaming status
			// and the service type (GSM with PIN lock support, otherwise CDMA) reflect simulator
			// state. GetIndex throws if NetworkNumber is not numeric.
			mbDiagnosticsInfo = new CMBDiagnosticsInfo
				{
					CellID = "11",
					CountryCode = "1123",
					HardwareSerialNumber = "v2.22",
					LocationAreaCode = "1233",
					Manufacturer = "sydeTix",
					Model = MBSimulator.SimulatorId,
					NetworkCode = "12345",
					NetworkSelectionMode = ScanMode.ToString(),
					PreferredPLMNList = "1111,0000",
					PSC = "123",
					RoamingStatus = _cache.Networks[GetIndex(NetworkNumber)].RoamingStatus.ToString(),
					ServiceType = SupportsPinLock ? "GSM" : "CDMA",
					SignalQuality = "11"
				};
			return true;
		}

		public EnumMBReturnCodes GetCurrentMBNetworkRoamingStatus(out EnumMBNetworkRoamingType roamingStatus)
		{
			return GetMBNetworkRoamingStatus(NetworkNumber, out roamingStatus);
		}

		public EnumMBReturnCodes GetMBNetworkRoamingStatus(string networkNumber, out EnumMBNetworkRoamingType roamingStatus)
		{
			// Looks up the cached network by its 1-based number, and always reports success once
			// the lookup returns.
			roamingStatus = _cache.Networks[GetIndex(networkNumber)].RoamingStatus;
			return EnumMBReturnCodes.ERROR_SUCCESS;
		}

		public bool IsRoamingAllowed()
		{
			return true;
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Runs once, before first use of the class, so the lookup tables and the shared cache
		/// exist before any window or manager call touches them.
		/// </summary>
		static MBSimulator()
		{
			_bearerTypes = GetEnumList<EnumBearerType>();
			_bandTypes = GetEnumMap<EnumBandType,EnumBearerType>(GetBearerTypeForBand);
			// Unknown is left out of the offered scan types.
			_scanTypes = GetEnumList<EnumMBNetworkScanType>(EnumMBNetworkScanType.Unknown);
			_cache = MBSimulatorCache.Load();
		}

		private static List<T> GetEnumList<T>(params T[] excludedValues) where T:struct
		{
			// Returns every value of the enum minus the exclusions; Except also drops duplicate
			// values, so enum members that share a value appear once.
			return ((T[])Enum.GetValues(typeof(T))).Except(excludedValues).ToList();
		}

		private static Dictionary<T1,T2> GetEnumMap<T1,T2>(Func<T1,T2> keyToValue) where T1:struct
		{
			var map = new Dictionary<T1, T2>();
			// Maps every enum value to the function's result, so _bandTypes holds an entry for
			// each band type.
			GetEnumList<T1>().ForEach(o => map[o] = keyToValue(o));
			return map;
		}

		private static EnumMBNetworkRoamingType GetMaxRoamingType(EnumMBNetworkScanType scanType)
		{
			// Scan types other than the three listed fall back to Unknown as the roaming ceiling.
			var roamingType = EnumMBNetworkRoamingType.Unknown;
			switch (scanType)
			{
				case EnumMBNetworkScanType.HomeNetworks: roamingType = EnumMBNetworkRoamingType.Home; break;
				case EnumMBNetworkScanType.AllNetworks: roamingType = EnumMBNetworkRoamingType.Roaming; break;
				case EnumMBNetworkScanType.PreferredNetworks: roamingType = EnumMBNetworkRoamingType.PreferredRoaming; break;
			}
			return roamingType;
		}

		private static EnumBearerType GetBearerTypeForBand(EnumBandType band)
		{
			EnumBearerType bearerType;
			// GSM bands and RADIOBAND_NONE map to 2G, WCDMA bands to 3G, and every other band to
			// TYPE_AUTOMATIC.
			switch (band)
			{
				case EnumBandType.RADIOBAND_EGSM_900:
				case EnumBandType.RADIOBAND_GSM_1800:
				case EnumBandType.RADIOBAND_GSM_1900:
				case EnumBandType.RADIOBAND_PGSM_900:
				case EnumBandType.RADIOBAND_GSM_ALL:
				case EnumBandType.RADIOBAND_GSM_850:
				case EnumBandType.RADIOBAND_NONE:
					bearerType = EnumBearerType.TYPE_2G;
					break;
				case EnumBandType.RADIOBAND_WCDMA_2100:
				case EnumBandType.RADIOBAND_WCDMA_ALL:
				case EnumBandType.RADIOBAND_WCDMA_1900:
				case EnumBandType.RADIOBAND_WCDMA_850:
				case EnumBandType.RADIOBAND_WCDMA_800_2100:
				case EnumBandType.RADIOBAND_WCDMA_900:
					bearerType = EnumBearerType.TYPE_3G;
					break;
					bearerType = EnumBearerType.TYPE_3G;
					break;
				default:
					bearerType = EnumBearerType.TYPE_AUTOMATIC;
					break;
			}

			return bearerType;
		}

		#endregion
	}
}
