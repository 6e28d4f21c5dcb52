/*
 * Runs as a single shared instance that loads ConnectionsProfiler.xml from the active profile,
 * registers connection and quality handlers with the mobility engine dispatcher, and reacts to the
 * events they receive. On connect it skips adapters that are not auto-tested, records the
 * adapter's properties in ConnectedAdaptersCache and starts a background ConnectionQualityMonitor
 * thread for it. On disconnect it drops that adapter's cache entries; once no adapter remains it
 * detaches any manual test and deletes downloaded speed-test files. Quality results from the
 * monitors come back as events and are passed on to the engine under a static lock that also
 * guards configuration reloads. The classes at the end give the XmlSerializer shape of the
 * configuration file.
 */
using System;
using System.Reflection;
using sydeTix.Logger;
using sydeTix.EventDispatchAndSink;
using sydeTix.SystemSettingsHelper;
using sydeTix.NetworkStructs;
using System.Net;
using sydeTix.MobilityService.Events;
using sydeTix.AdapterCommon;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using sydeTix.BasicStructs;
using sydeTix.EPcmdHelper;
using sydeTix.Constants;
using System.IO;
using sydeTix.galroLor;
using System.Xml.Serialization;
using System.Threading;
using System.Collections.Generic;
using sydeTix.EngineDefinitions;
using sydeTix.ConfigMgr;
namespace sydeTix.NetworkConnectionsProfiler
{

	public sealed class ConnectionsProfilerManager
	{
		private delegate void ConnectionEventsDelegate(ConnectionEvent evt);
		private delegate void ConnectionQualityEventDelegate(ConnectionQualityEvent evt);
		private delegate void TestConnectionQualityEventDelegate(TestConnectionQualityEvent evt);

		private const string CONNECTIONS_PROFILER_CONFIG = "ConnectionsProfiler.xml";
		private const string LOGTAG = "ConnectionsProfiler:";
		/// <summary>
		/// Static lock shared by the update handler and both quality event handlers, so a
		/// configuration reload and a result dispatch never run at the same time.
		/// </summary>
		private static readonly object _lockObj = new Object();
		/// <summary>
		/// Set only after the configuration has loaded and all three handlers are registered;
		/// AsyncTestConnectionQuality and AsyncTriggerAutoTest refuse to run while it is false.
		/// </summary>
		private bool _isInitialized;
		/// <summary>
		/// Created when the type initializes; the private constructor keeps this the only instance.
		/// </summary>
		private static readonly ConnectionsProfilerManager  _instance = new ConnectionsProfilerManager();
		private readonly AppLog _log = new AppLog("ConnectionsProfiler:", true);
		/// <summary>
		/// Null until InitRoutingPolicies loads the file, and null again after UnInitialize; a
		/// reload that throws keeps the previous value because the field is assigned only after
		/// deserializing.
		/// </summary>
		private ConnectionsProfiler _connectionsProfilerConfig;
		/// <summary>
		/// Exit signal handed to the sampler thread; replaced on each StartQualitySampler call.
		/// </summary>
		private AutoResetEvent _exitQualitySampling;
		/// <summary>
		/// The one manual test in progress, or null; it is swapped through Interlocked so that
		/// starting, completing and detaching a test do not overwrite each other.
		/// </summary>
		private ConnectionQualityMonitor _manualTest = null;
		/// <summary>
		/// Time of the last accepted auto-test trigger, starting at construction, so a trigger
		/// within three minutes of the instance being created is ignored.
		/// </summary>
		private DateTime _lastRefreshTime = DateTime.Now;
		/// <summary>
		/// Connected events kept so that a configuration reload can replay them; filled and trimmed
		/// through the three methods below.
		/// </summary>
		private readonly List<ConnectedEvent> _listOfConnectedEvent = new List<ConnectedEvent>();


		public static ConnectionsProfilerManager Instance
		{
			get
			{
				return _instance;
			}
		}

		private ConnectionsProfilerManager()
		{
		}

		public void AddConnectedEvent(ConnectedEvent c)
		{
			_listOfConnectedEvent.Add(c);
		}

		/// <summary>
		/// Returns the live list itself, not a copy, so callers see later additions and removals.
		/// </summary>
		public List<ConnectedEvent> GetConnectedEventList()
		{
			return _listOfConnectedEvent;
		}

		public void RemoveConnectedEvent(AdapterId id)
		{
			// An event on a network the service does not list has no network id; its adapter names it.
			_listOfConnectedEvent.RemoveAll(elem => (elem.NetworkId?.AdapterId ?? elem.ConnectedAdapter?.DeviceInfo?.Id) == id);
		}

		/// <summary>
		/// Asks the adapter for its address first; only when that fails on a mobile-data adapter
		/// does it scan the system's WWAN and modem interfaces for an IPv4 unicast address. The
		/// break leaves just the inner loop, so the scan goes on over later interfaces and a later
		/// match replaces an earlier one. Any exception is swallowed, and whatever ip holds at that
		/// point, possibly null, is returned.
		/// </summary>
		private IPAddress GetConnectedIPAddress(GenericAdapter adapter)
		{
			IPAddress ip = null;
			try
			{
				if (adapter.GetCurrentIPAddress(ref ip))
				{
					return ip;
				}

				if (adapter.DeviceInfo.Media == Constants.EnumMediaType.MobileData)
				{
					NetworkInterface[] nicInterfaces = NetworkInterface.GetAllNetworkInterfaces();
					foreach (NetworkInterface nicInnterface in nicInterfaces)
					{
						if (nicInnterface.NetworkInterfaceType == NetworkInterfaceType.Wwanpp ||
							nicInnterface.NetworkInterfaceType == NetworkInterfaceType.Wwanpp2 ||
							nicInnterface.NetworkInterfaceType == NetworkInterfaceType.GenericModem)
						{
							IPInterfaceProperties ipProps = nicInnterface.GetIPProperties();
							UnicastIPAddressInformationCollection unicastAddresses = ipProps.UnicastAddresses;
							foreach (UnicastIPAddressInformation info in unicastAddresses)
							{
								if (info.Address.AddressFamily == AddressFamily.InterNetwork)
								{
									ip = info.Address;
									break;
								}
							}
						}
					}
				}

			}
			catch (Exception)
			{
			}
			return ip;
		}

		/// <summary>
		/// Ethernet, mobile data on a network whose roaming status is neither home nor preferred,
		/// and an inherited WiFi connection return early with nothing cached or monitored; other
		/// adapters go on to be cached and monitored.
		/// </summary>
		private void ProcessConnectedEvent(ConnectionEvent evt)
		{
			try
			{
				_log.Info("Processing ConnectedEvent");
				ConnectedEvent connectedEvent = evt as ConnectedEvent;

				if (connectedEvent.ConnectedAdapter != null && connectedEvent.ConnectedAdapter.DeviceInfo != null)
				{
					//Not Autotesting of Ethernet Adapters
					if (connectedEvent.ConnectedAdapter.DeviceInfo.Media == EnumMediaType.Ethernet)
					{
						_log.Info("Connected Adapter is Ethernet. Not launching Auto connection quality test");
						return;
					}
					//Not Autotesting of Roaming MobileData
					else if (connectedEvent.ConnectedAdapter.DeviceInfo.Media == EnumMediaType.MobileData)
					{
						if (connectedEvent.OpenMobileNetwork != null)
						{
							sydeTix.NetworkStructs.MBNetwork network = connectedEvent.OpenMobileNetwork.Network as sydeTix.NetworkStructs.MBNetwork;
							if (network.RoamingStatus != Constants.EnumMBNetworkRoamingType.Home &&
								network.RoamingStatus != Constants.EnumMBNetworkRoamingType.PreferredRoaming)
							{
								_log.Info("Connected to Roaming MobileData network. Not launching Auto connection quality test");
								return;
							}
						}
					}
					//Not Autotesting of Inherited Connections
					else if (connectedEvent.ConnectedAdapter.DeviceInfo.Media == EnumMediaType.WiFi)
					{
						if (EPCmdConnStatusHelper.Instance.IsWifiConnectionInherited())
						{
							_log.Info("Connected Adapter is Wifi. Not launching Auto connection quality test on Inherited connection");
							return;
						}
					}
				}

				// Properties carried both by the cache entry and by the monitor thread: the
				// adapter, its mobile network if any, and its current address.
				ConnectedAdapterProperties cap = new ConnectedAdapterProperties();
				cap.Adapter = connectedEvent.ConnectedAdapter;
				cap.Network = connectedEvent.OpenMobileNetwork;
				cap.ConnectedIP = GetConnectedIPAddress(connectedEvent.ConnectedAdapter);


				if (_connectionsProfilerConfig.MonitorQualityEnabled)
				{
					cap.MonitorQuality = true;
				}
				else
				{
					cap.MonitorQuality = false;
				}

				// Route monitoring is decided per adapter by the RoutePreference rules, which
				// receive the properties by reference.
				if (_connectionsProfilerConfig.ManageRouteEnabled)
				{
					cap.MonitorRoute = _connectionsProfilerConfig.ManageRoutesConfig.IsManaged(ref cap);
				}
				else
				{
					cap.MonitorRoute = false;
				}

				// The first adapter into an empty cache becomes MASTER and each later one SLAVE;
				// e.g. with WiFi already cached, a mobile connection gets SLAVE. The count is read
				// before Save, so the new adapter is not yet counted.
				if (ConnectedAdaptersCache.Instance.Count() == 0)
				{
					cap.CurrentRole = MONITORROLE.MASTER;
				}
				else
				{
					cap.CurrentRole = MONITORROLE.SLAVE;
				}

				_log.Info("Adding Connected Adapter {0} to Cache. Monitor details: Quality {1} Route{2}. Current Role {3}", cap.Adapter.DeviceInfo.Id, cap.MonitorQuality, cap.MonitorRoute, cap.CurrentRole);
				// Keyed by adapter id, the same key ProcessDisconnectedEvent deletes by.
				ConnectedAdaptersCache.Instance.Save(cap.Adapter.DeviceInfo.Id, cap);
				StartConnectionQualityMonitoring(cap);
			}
			catch (Exception e)
			{
				_log.Error(e);
			}
		}

		/// <summary>
		/// Clears the cache entry and the stored quality samples for the adapter named in the
		/// event's network id.
		/// </summary>
		private void ProcessDisconnectedEvent(ConnectionEvent evt)
		{
			try
			{
				_log.Info("Processing DisconnectedEvent");
				DisconnectedEvent disEvent = evt as DisconnectedEvent;
				ConnectedAdaptersCache.Instance.Delete(disEvent.NetworkId.AdapterId);
				//Delete all the sample cases
				QualitySampleCache.Instance.Delete(disEvent.NetworkId.AdapterId);
				// Only when the last adapter is gone: the manual test is taken out of the field
				// with Exchange and its completion handler unhooked, so a new manual test can
				// start while the old one finishes on its own, and speed-test files under
				// CommonApplicationData are removed.
				if (ConnectedAdaptersCache.Instance.Count() == 0)
				{
					var testObj = Interlocked.Exchange(ref _manualTest, null);
					if (testObj != null)
					{
						testObj.TestCompleted -= OnManualTestCompleted;
					}

					//cleanup left over downloaded test file
					string systemdatapath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
					string sTempFilePath = Path.Combine(systemdatapath, "NGC\\TempSpeedTest\\");

					if (Directory.Exists(sTempFilePath))
					{
						string[] filesToDelete = Directory.GetFiles(sTempFilePath);
						foreach (string file in filesToDelete)
						{
							try
							{
								//let OS Clean up what we cannot delete
								File.Delete(file);
							}
							catch (Exception)
							{
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				_log.Error(e);
			}
		}


		//Handle Re-Config Event
		private void OnClientUpdateEvent(ClientUpdateEventArg updateEventArg)
		{
			try
			{
				if (updateEventArg != null)
				{
					//Most Brittle condition. updateEventArg.UpdateNotificationCode should have the required enum but it not publicly available.
					//SInce this condition can cost severely, go for multiple condition check
					if (updateEventArg.UpdateNotificationCode == EnumUpdateNotificationCode.Info &&
						updateEventArg.NotificationMessage == "Configuration file was successfully updated." &&
						updateEventArg.UpdateProgressState == EnumUpdateProgressState.Done &&
						updateEventArg.PartialUpdate == false)
					{
						// Under the shared lock, the configuration file is read again and the
						// adapter cache emptied; if the read succeeded, each stored connected
						// event is replayed as a new ConnectedEvent, so each adapter is filtered,
						// cached and monitored under the new settings. When the file is missing or
						// unreadable, the cache stays empty.
						lock (ConnectionsProfilerManager._lockObj)
						{
							_log.Info("Processing ClientUpdateEventArg");
							List<ConnectedEvent> listConnectedEvents = GetConnectedEventList();

							bool isRouteMgmtEnabled = InitRoutingPolicies();
							ConnectedAdaptersCache.Instance.ClearCache();
							if (isRouteMgmtEnabled)
							{
								foreach (ConnectedEvent c in listConnectedEvents)
								{
									ProcessConnectedEvent(new ConnectedEvent(c.OpenMobileNetwork, c.ConnectedAdapter, c.UserConnect,
										c.ConnectionState.Value, c.FinalState.Value, c.VenueId, c.VenueDescription, c.VenueType));
								}
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				_log.Error(e);
			}
		}


		/// <summary>
		/// Routes events by runtime type; any other ConnectionEvent type is ignored.
		/// </summary>
		private void HandleConnectionEvents(ConnectionEvent evt)
		{
			if (evt == null)
			{
				return;
			}

			try
			{
				if (evt is ConnectedEvent)
				{
					ProcessConnectedEvent(evt);
				}
				else if (evt is DisconnectedEvent)
				{
					ProcessDisconnectedEvent(evt);
				}
			}
			catch (Exception e)
			{
				_log.Error(e);
			}

		}

		/// <summary>
		/// Copies a monitor's result into a ConnQualityEvent for the engine. In the log line a
		/// missing rate shows as 0, a missing latency as -1 and a missing packet loss as 1, which
		/// the P format prints as a full hundred percent.
		/// </summary>
		private void HandleConnectionQualityEvent(ConnectionQualityEvent evt)
		{
			if (evt == null)
			{
				return;
			}

			lock (ConnectionsProfilerManager._lockObj)
			{
				try
				{
					_log.Info("Connection Quality Details Adapter:{0} Role:{1} DownloadRate:{2} UploadRate:{3} Latency:{4} PacketLoss{5:P} Quality:{6}", evt.AdapterID, evt.CurrentRole, evt.DownloadDataRate ?? 0, evt.UploadDataRate ?? 0, evt.Latency ?? -1, evt.PacketLoss ?? 1, evt.Quality);
					MobilityEngineEventDispatcher.DispatchEvent(new sydeTix.MobilityService.Events.ConnQualityEvent(evt.ID, evt.NetworkID, evt.TimeStamp, evt.TestStatus, evt.DownloadDataRate, evt.UploadDataRate, evt.Latency, evt.PacketLoss, evt.Quality,
					evt.Email, evt.WebBrowsing, evt.Voice, evt.Video, evt.UploadServerURL, evt.DownloadServerURL));
				}
				catch (Exception e)
				{
					_log.Error(e);
				}

			}
		}


		/// <summary>
		/// Forwards every manual-test update, including those still running, as a
		/// ConnQualityTestResult; only statuses ordered at or after Complete are logged.
		/// </summary>
		private void HandleTestConnectionQualityEvent(TestConnectionQualityEvent evt)
		{
			if (evt == null)
			{
				return;
			}
			lock (ConnectionsProfilerManager._lockObj)
			{
				try
				{
					if (evt.TestStatus >= EnumConnectionQualityTestStatus.Complete)
					{
						_log.Info("Connection Test Quality Details- Status:{0} DownloadRate:{1} UploadRate:{2} Latency:{3} PacketLoss:{4:P} Quality:{5}", evt.TestStatus, evt.DownloadDataRate ?? 0, evt.UploadDataRate ?? 0, evt.Latency ?? -1, evt.PacketLoss ?? 1, evt.Quality);
					}
					MobilityEngineEventDispatcher.DispatchEvent(new ConnQualityTestResult(evt.ID, evt.TimeStamp, evt.TestStatus, evt.DownloadDataRate, evt.UploadDataRate, evt.Latency, evt.PacketLoss, evt.Quality,
					evt.Email, evt.WebBrowsing, evt.Voice, evt.Video, evt.UploadServerURL, evt.DownloadServerURL));
				}
				catch (Exception e)
				{
					_log.Error(e);
				}

			}

		}

		/// <summary>
		/// Reads the file through SecuredXML with no unsecure option and deserializes it as T;
		/// exceptions propagate to the caller.
		/// </summary>
		private T DeserializeFromXml<T>(string path)
		{
			T obj;

			XmlSerializer serializer = new XmlSerializer(typeof(T));

			using (TextReader reader = SecuredXML.ReadXMLWithReader(path, SecuredXML.UnSecureOption.None))
			{
				obj = (T)serializer.Deserialize(reader);
			}

			return obj;
		}

		/// <summary>
		/// The client-update subscription is made before the initialized check. Returns false
		/// without registering any handler when the configuration file is missing or cannot be
		/// read, so a later call tries the load again.
		/// </summary>
		public bool Initialize()
		{
			try
			{
				ConfigManager.ConfigManagerInstance.SubcribeClientUpdateProgressEvent(OnClientUpdateEvent);
				if (_isInitialized)
				{
					return true;
				}

				if (!InitRoutingPolicies())
				{
					return false;
				}

				MobilityEngineEventDispatcher.RegisterEvent(new ConnectionEventsDelegate(HandleConnectionEvents));
				MobilityEngineEventDispatcher.RegisterEvent(new ConnectionQualityEventDelegate(HandleConnectionQualityEvent));
				MobilityEngineEventDispatcher.RegisterEvent(new TestConnectionQualityEventDelegate(HandleTestConnectionQualityEvent));

				_isInitialized = true;

				return true;
			}
			catch (Exception e)
			{
				_log.Error(e);
			}

			return false;
		}

		/// <summary>
		/// The initialized flag is cleared even when unregistering throws, so a later Initialize
		/// loads the configuration and registers again.
		/// </summary>
		public void UnInitialize()
		{
			try
			{
				ConfigManager.ConfigManagerInstance.UnSubcribeClientUpdateProgressEvent(OnClientUpdateEvent);
				if (!_isInitialized)
				{
					return;
				}


				MobilityEngineEventDispatcher.UnregisterEvent(new ConnectionEventsDelegate(HandleConnectionEvents));
				MobilityEngineEventDispatcher.UnregisterEvent(new ConnectionQualityEventDelegate(HandleConnectionQualityEvent));
				MobilityEngineEventDispatcher.UnregisterEvent(new TestConnectionQualityEventDelegate(HandleTestConnectionQualityEvent));

				ConnectedAdaptersCache.Instance.ClearCache();
				_connectionsProfilerConfig = null;

			}
			catch (Exception e)
			{
				_log.Error(e);
			}

			_isInitialized = false;
		}

		public ConnectionsProfiler GetConfig()
		{
			return _connectionsProfilerConfig;
		}

		/// <summary>
		/// Returns true only when the file exists under the active profile path and deserializes to
		/// a non-null object; a missing file is logged at info level and a read error as an error.
		/// </summary>
		private bool InitRoutingPolicies()
		{
			try
			{
				string filePath = System.IO.Path.Combine(ActivePath.GetActiveProfilePath(), CONNECTIONS_PROFILER_CONFIG);

				if (System.IO.File.Exists(filePath))
				{
					_connectionsProfilerConfig = DeserializeFromXml<ConnectionsProfiler>(filePath);
					if (_connectionsProfilerConfig != null)
					{
						return true;
					}
				}
				else
				{
					_log.Info("File {0} does not exist", filePath);
				}
			}
			catch (Exception e)
			{
				_log.Error(e);
			}
			return false;
		}

		/// <summary>
		/// Size goes to QualitySampleCache.Initialize and Interval to the sampler along with the
		/// exit event. If the configuration or its Sampling section is absent, the resulting
		/// exception is logged and no thread starts.
		/// </summary>
		public void StartQualitySampler()
		{
			try
			{
				int samples = _connectionsProfilerConfig.ManageRoutesConfig.SamplingConfig.Size;
				QualitySampleCache.Instance.Initialize(samples);

				_exitQualitySampling = new AutoResetEvent(false);

				QSParam param = new QSParam();
				param.Exit = _exitQualitySampling;
				param.SampleInterval = _connectionsProfilerConfig.ManageRoutesConfig.SamplingConfig.Interval;
				param.ThreadName = "QualitySampler";

				_log.Info("Starting QualitySampler Thread: SampleSize {0} SampleInterval {1}", samples, param.SampleInterval);
				Thread t = ManagedThread.CreateThread(param.ThreadName, QSamplerThreadStart);
				t.IsBackground = true;
				t.Start(param);
			}
			catch (Exception e)
			{
				_log.Error(e);
			}
		}

		/// <summary>
		/// Thread entry: unpacks the parameters and runs the sampler on this thread.
		/// </summary>
		public void QSamplerThreadStart(Object Params) // thread delegate signature
		{
			QSParam param = Params as QSParam;
			QualitySampler sampler = new QualitySampler(param);
			sampler.Execute();
		}

		/// <summary>
		/// Starts one background monitor thread for each connected adapter; nothing starts while no
		/// configuration is loaded, and a missing route or profiler section leaves the matching
		/// parameters unset.
		/// </summary>
		private void StartConnectionQualityMonitoring(ConnectedAdapterProperties cap)
		{
			try
			{
				CQMParam param = new CQMParam();
				param.CAP = cap;

				if (_connectionsProfilerConfig != null)
				{
					if (_connectionsProfilerConfig.ManageRoutesConfig != null)
					{
						param.MonitorOverrides = _connectionsProfilerConfig.ManageRoutesConfig.OverridesConfig;
					}

					if (_connectionsProfilerConfig.ProfilerPropertiesConfig != null)
					{
						param.SpeedTestParams = _connectionsProfilerConfig.ProfilerPropertiesConfig.SpeedTest;
						param.QualityConfig = _connectionsProfilerConfig.ProfilerPropertiesConfig.QualityConfig;
					}

					// The tick count keeps names distinct across reconnects, e.g. CQM_WiFi_
					// followed by the ticks at start.
					string threadName = string.Format("CQM_{0}_{1}", cap.Adapter.DeviceInfo.Media, DateTime.Now.Ticks);
					param.ThreadName = threadName;
					Thread monitor = ManagedThread.CreateThread(threadName, ConnectionQualityMonitorThreadStart);
					monitor.IsBackground = true;
					monitor.Start(param);

					_log.Info("Started Connection Quality Monitoring for Adapter: {0} ,  Thread ID: {1}", cap.Adapter.DeviceInfo.Id, threadName);
				}
			}
			catch (Exception e)
			{
				_log.Error(e);
			}
		}

		private void ConnectionQualityMonitorThreadStart(Object monParams) // thread delegate signature
		{
			CQMParam param = monParams as CQMParam;
			ConnectionQualityMonitor monitor = new ConnectionQualityMonitor(param);
			monitor.StartMonitor();
		}

		/// <summary>
		/// Both checks return false while no configuration is loaded.
		/// </summary>
		public bool IsAutoConnectionQualityTestEnabled()
		{
			if (_connectionsProfilerConfig != null && _connectionsProfilerConfig.MonitorQualityEnabled)
			{
				return true;
			}
			return false;
		}

		public bool IsManualConnectionQualityTestEnabled()
		{
			if (_connectionsProfilerConfig != null && _connectionsProfilerConfig.ManualTestEnabled)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Runs the manual test on its own background thread so the caller returns at once;
		/// TestConnectionQuality itself refuses to start a second test.
		/// </summary>
		public void AsyncTestConnectionQuality()
		{
			if (!_isInitialized)
			{
				_log.Info("Module no initialized. Cannot test connection Quality.");
				return;
			}

			Thread t = ManagedThread.CreateThread("TestConnectionQuality", TestConnectionQuality);
			t.IsBackground = true;
			t.Start();
			_log.Info("Started Connection Quality Test");
		}

		/// <summary>
		/// Throttled to one trigger per three minutes: with the last accepted trigger at minute 0,
		/// a call at minute 2 returns silently, while one at minute 3 starts a thread and moves the
		/// mark there.
		/// </summary>
		public void AsyncTriggerAutoTest()
		{
			if (!_isInitialized)
			{
				_log.Info("Module no initialized. Cannot test connection Quality.");
				return;
			}
			DateTime now = DateTime.Now;
			TimeSpan diff = now.Subtract(_lastRefreshTime);
			if (diff.TotalMinutes < 3)
			{
				return;
			}

			_log.Verbose("Triggering Auto connection quality test as last trigger time was more than 3 minutes before");

			_lastRefreshTime = now;

			{
				Thread t = ManagedThread.CreateThread("ReTestConnectionQuality", TriggerAutoTest);
				t.IsBackground = true;
				t.Start();
				_log.Info("Started Auto Connection Quality Test");
			}
		}

		/// <summary>
		/// Signals the ReTest event of each adapter currently in the cache.
		/// </summary>
		private void TriggerAutoTest()
		{
			List<ConnectedAdapterProperties> caps = ConnectedAdaptersCache.Instance.GetAllAdapters();
			foreach (ConnectedAdapterProperties cap in caps)
			{
				_log.Info("Triggering auto connection  quality test for adapter {0}", cap.Adapter.DeviceInfo.Id);
				cap.ReTest.Set();
			}
		}

		/// <summary>
		/// The test monitor gets properties with no adapter set; MonitorQuality is true only when
		/// the manual test is enabled in the configuration. The test then runs synchronously on
		/// this thread.
		/// </summary>
		private void TestConnectionQuality()
		{

			if (_manualTest == null)
			{
				ConnectedAdapterProperties cap = new ConnectedAdapterProperties();
				ConnectionsProfiler config = _connectionsProfilerConfig;
				// UnInitialize may have dropped the config since this thread started: no test then.
				if (config == null)
				{
					return;
				}

				if (config.ManualTestEnabled)
				{
					cap.MonitorQuality = true;
				}
				CQMParam param = new CQMParam();
				param.CAP = cap;

				if (config != null)
				{
					if (config.ManageRoutesConfig != null)
					{
						param.MonitorOverrides = config.ManageRoutesConfig.OverridesConfig;
					}

					if (config.ProfilerPropertiesConfig != null)
					{
						param.SpeedTestParams = config.ProfilerPropertiesConfig.SpeedTest;
						param.QualityConfig = config.ProfilerPropertiesConfig.QualityConfig;
					}
				}


				ConnectionQualityMonitor obj = new ConnectionQualityMonitor(param);

				// Publishes this monitor only if no other thread took the field meanwhile; a
				// losing thread drops its monitor without running it.
				if (Interlocked.CompareExchange(ref _manualTest, obj, null) == null)
				{
					obj.TestCompleted += OnManualTestCompleted;
					obj.TestConnectionQuality();
				}
			}
		}

		/// <summary>
		/// Unhooks itself and clears the field only if it still holds this monitor, so a test
		/// detached on disconnect cannot clear a newer one.
		/// </summary>
		private void OnManualTestCompleted(object sender, EventArgs e)
		{
			var manualTest = (ConnectionQualityMonitor)sender;
			manualTest.TestCompleted -= OnManualTestCompleted;

			Interlocked.CompareExchange(ref _manualTest, null, manualTest);
			_log.Info("Finished Connection Quality Test");
		}

		/// <summary>
		/// Reads the field once into a local, so a completion clearing it at the same time cannot
		/// leave null between the check and the call.
		/// </summary>
		public void CancelConnectionQualityTest()
		{
			var manualTest = _manualTest;
			if (manualTest != null)
			{
				_log.Info("Canceling Connection Quality Test");
				manualTest.CancelTest();
			}
			else
			{
				_log.Info("Cancel Connection Quality Test failed, no test found");
			}
		}
	}

	/// <summary>
	/// XML shape of ConnectionsProfiler.xml with MonitorQuality, ManageRoutes and
	/// ProfilerProperties child elements; each of the three flags is false when its section is
	/// absent.
	/// </summary>
	public class ConnectionsProfiler
	{
		[XmlElement("MonitorQuality")]
		public MonitorQuality MonitorQualityConfig { get; set; }
		[XmlElement("ManageRoutes")]
		public ManageRoutes ManageRoutesConfig { get; set; }
		[XmlElement("ProfilerProperties")]
		public ProfilerProperties ProfilerPropertiesConfig { get; set; }

		public bool MonitorQualityEnabled
		{
			get
			{
				return MonitorQualityConfig != null && MonitorQualityConfig.IsFeatureEnabled;
			}
		}

		public bool ManualTestEnabled
		{
			get
			{
				return MonitorQualityConfig != null && MonitorQualityConfig.IsManualTestEnabled;
			}
		}

		public bool ManageRouteEnabled
		{
			get
			{
				return ManageRoutesConfig != null && ManageRoutesConfig.IsFeatureEnabled;
			}
		}
	}


	/// <summary>
	/// Base for sections switched by an Enabled attribute: only "yes" in any letter case turns the
	/// feature on, and a missing attribute or any other text leaves it off. The setter discards
	/// values, so the state comes only from the attribute.
	/// </summary>
	public abstract class FeatureEnabled
	{
		[XmlAttribute("Enabled")]
		public string Enable { get; set; }

		public bool IsFeatureEnabled
		{
			get
			{
				return String.Equals(Enable, "yes", StringComparison.OrdinalIgnoreCase);
			}
			set
			{
			}
		}
	}

	/// <summary>
	/// Adds the EnableManualTest attribute, read with the same "yes" rule.
	/// </summary>
	public class MonitorQuality : FeatureEnabled
	{
		[XmlAttribute("EnableManualTest")]
		public string EnableManualTest { get; set; }

		public bool IsManualTestEnabled
		{
			get
			{
				return String.Equals(EnableManualTest, "yes", StringComparison.OrdinalIgnoreCase);
			}
		}
	}

	public class ManageRoutes : FeatureEnabled
	{
		[XmlElement("RoutePreference")]
		public RoutePreference RoutePref { get; set; }
		[XmlElement("Overrides")]
		public Overrides OverridesConfig { get; set; }
		[XmlElement("Sampling")]
		public Sampling SamplingConfig { get; set; }

		/// <summary>
		/// False when no RoutePreference element was given; otherwise the decision is left to
		/// RoutePreference, which gets the adapter properties by reference.
		/// </summary>
		public bool IsManaged(ref ConnectedAdapterProperties cap)
		{
			return RoutePref != null && RoutePref.IsManaged(ref cap);
		}
	}
}
