using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading;
using sydeTix.BasicStructs;
using sydeTix.CDRLib;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.NetworkStructs;
using sydeTix.ServiceStatusReporter;
using sydeTix.TranslationBase;
using sydeTix.WCFClientUtilityService;
using sydeTix.WCFEventService;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The engine's WCF services, their APIs and the translators of engine events to SDK events.
    /// </summary>
    public class WCFServiceTests
    {
        private static readonly List<CBaseEventArgs> _translated = new List<CBaseEventArgs>();

        static WCFServiceTests()
        {
            // As the service starts them: the services register their translators, 123 starts the task.
            EventTranslatorTask.Instance.RegisterTranslator(new ClientTranslation.EventTranslator());
            EventTranslatorTask.Instance.RegisterTranslator(new ConnectivityTranslation.EventTranslator());
            EventTranslatorTask.Instance.RegisterTranslator(new DeviceTranslation.EventTranslator());
            EventTranslatorTask.Instance.RegisterTranslator(new DialTranslation.EventTranslator());
            EventTranslatorTask.Instance.RegisterTranslator(new NetworkTranslation.EventTranslator());
            EventTranslatorTask.Instance.RegisterListener(e => { lock (_translated) _translated.Add(e); });
            EventTranslatorTask.Instance.SyncStart();
            Thread.Sleep(300);
        }

        private static T Translated<T>(IMobilityEngineEvent engineEvent, Func<T, bool> match) where T : CBaseEventArgs
        {
            MobilityEngineEventDispatcher.DispatchEvent(engineEvent);
            T found = null;
            Assert.True(SpinWait.SpinUntil(() => { lock (_translated) return (found = _translated.OfType<T>().FirstOrDefault(match)) != null; }, 5000));
            return found;
        }

        private static OpenMobileNetwork WiFi(string ssid, AdapterId adapter)
        {
            return new OpenMobileNetwork(new WiFiNetwork { NetworkName = ssid, DeviceID = adapter, SecurityType = 6 });
        }

        [Fact]
        public void EngineEventsReachTheListenersAsTheSdkEventsOfEachTranslator()
        {
            var update = Translated<CClientUpdateEventArg>(new ClientUpdateEventArg { NotificationMessage = "v2 ready", UpdateProgressState = EnumUpdateProgressState.Done },
                e => e.NotificationMessage == "v2 ready");
            Assert.Equal(EnumUpdateProgressState.Done, update.UpdateProgressState);

            var adapter = new AdapterId(Guid.NewGuid());
            var connectivity = Translated<CConnectivityEventArg>(
                new ConnectivityEventArg(null, new List<OpenMobileNetwork> { WiFi("Cafe", adapter), WiFi("Cafe", adapter), WiFi("Home", adapter) }, DateTime.Now, 7),
                e => e.AvailableNetworks.Any(n => n.NetworkName == "Cafe"));
            Assert.Equal(new[] { "Cafe", "Home" }, connectivity.AvailableNetworks.Select(n => n.NetworkName));
            Assert.Equal(6L, connectivity.AvailableNetworks[0].SecurityType);

            var device = Translated<CDeviceEventArg>(new DeviceEventsArg { AdapterInfo = new DialupDeviceInfo { AdapterType = EnumMediaType.Dial, DeviceName = "Modem 1", DeviceType = "modem" } },
                e => e.AdapterInfo != null && e.AdapterInfo.DeviceName == "Modem 1");
            Assert.Equal("modem", Assert.IsType<CDialupDeviceInfo>(device.AdapterInfo).DeviceType);

            var dial = Translated<CDialConnectionStatusEventArg>(
                new DialConnectionStatusEventArg { DialConnectionData = new DialInfo.ConnectionCallbackData { actType = DialInfo.ActType.MODEM_CONNECTED, state = DialInfo.ConnectionState.CONN_STATE_CONNECTED } },
                e => e.DialConnectionData.ActType == EnumDialActType.MODEM_CONNECTED);
            Assert.Equal(EnumDialConnectionState.CONN_STATE_CONNECTED, dial.DialConnectionData.State);

            var scan = Translated<CScannedNetworkArg>(new ScannedNetworkArg { AvailableNetwork = new List<OpenMobileNetwork> { WiFi("Airport", adapter) }, NewNetworkCount = 1 },
                e => e.AvailableNetwork.Any(n => n.NetworkName == "Airport"));
            Assert.Equal(EnumMediaType.WiFi, scan.AvailableNetwork[0].MediaType);
        }

        private class NullTranslator : ITranslator
        {
            public CPluginPipeArg Convert(PluginPipeArg src) { return null; }
        }

        private class CommandTranslator : ITranslator
        {
            public string Prefix = "first ";
            public CPluginPipeArg Convert(PluginPipeArg src) { return new CPluginPipeArg { Command = Prefix + src.Command }; }
        }

        [Fact]
        public void TranslatorManagerTakesTheFirstResultInRegistrationOrderAndOneTranslatorOfAType()
        {
            var manager = new TranslatorManager();
            manager.RegisterTranslator(new NullTranslator());
            manager.RegisterTranslator(new CommandTranslator());
            manager.RegisterTranslator(new CommandTranslator { Prefix = "second " });
            manager.RegisterTranslator(new ClientTranslation.EventTranslator());
            Assert.Equal("first ping", ((CPluginPipeArg)manager.Convert(new PluginPipeArg { Command = "ping" })).Command);
            Assert.Null(manager.Convert(new SMSEventArg()));
        }
    
        private class Subscriber : IMobilityServiceEvent
        {
            public readonly List<CBaseEventArgs> Events = new List<CBaseEventArgs>();
            public void OnEvent(int processId, CBaseEventArgs eventParam) { lock (Events) Events.Add(eventParam); }
            public string[] Names() { lock (Events) return Events.Select(e => e.GetType().Name).OrderBy(n => n).ToArray(); }
        }

        /// <summary>
        /// Mono's WCF carries no duplex net.pipe channel, so the event service class is hosted on
        /// a local TCP endpoint here, text-encoded (Mono's binary session writer fails under
        /// callbacks sent at once).
        /// </summary>
        [Fact]
        public void EventServicePublishesTranslatedEventsToEachSubscriberByItsFilter()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string address = "net.tcp://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/EventService";
            listener.Stop();
            var binding = new System.ServiceModel.Channels.CustomBinding(new System.ServiceModel.Channels.TextMessageEncodingBindingElement(), new System.ServiceModel.Channels.TcpTransportBindingElement());
            var host = new ServiceHost(typeof(EventService), new Uri[0]);
            host.AddServiceEndpoint(typeof(IMobilityEventService), binding, address);
            host.Open();
            var clients = new List<ICommunicationObject>();
            try
            {
                var dialOnly = new Subscriber();
                var everything = new Subscriber();
                var unknownTypes = new Subscriber();
                Func<Subscriber, IMobilityEventService> connect = s =>
                {
                    var client = new DuplexChannelFactory<IMobilityEventService>(new InstanceContext(s), binding, new EndpointAddress(address)).CreateChannel();
                    clients.Add((ICommunicationObject)client);
                    return client;
                };
                var channels = new[] { connect(dialOnly), connect(everything), connect(unknownTypes) };
                // Subscriptions are one-way: a two-way call after each shows it was taken. Each
                // event is sent once the one before it has arrived, as Mono's callback serializers
                // are made on first use and not safely from two threads at once.
                channels[0].SubscribeSpecificEvents(900001, "CDialConnectionStatusEventArg");
                channels[0].GetRefreshMode();
                // The service sends each event from a thread-pool thread, while the host's accept
                // and each channel's receive loop hold one: the first event goes out once the pool
                // runs work again, which Mono allows a busy pool only after a delay.
                var poolRuns = new ManualResetEvent(false);
                ThreadPool.QueueUserWorkItem(o => poolRuns.Set());
                Assert.True(poolRuns.WaitOne(30000));
                Func<IMobilityEngineEvent> dialEvent = () => new DialConnectionStatusEventArg { DialConnectionData = new DialInfo.ConnectionCallbackData() };
                MobilityEngineEventDispatcher.DispatchEvent(dialEvent());
                Assert.True(SpinWait.SpinUntil(() => dialOnly.Names().Length == 1, 10000));
                channels[1].Subscribe(900002);
                channels[2].SubscribeSpecificEvents(900003, "NoSuchEvent");
                channels[1].GetRefreshMode();
                channels[2].GetRefreshMode();

                MobilityEngineEventDispatcher.DispatchEvent(new ClientUpdateEventArg { NotificationMessage = "filter" });
                SpinWait.SpinUntil(() => everything.Names().Length == 1, 10000);
                MobilityEngineEventDispatcher.DispatchEvent(dialEvent());
                SpinWait.SpinUntil(() => everything.Names().Length == 2 && dialOnly.Names().Length == 2, 10000);
                Thread.Sleep(300);
                Assert.Equal(new[] { "CClientUpdateEventArg", "CDialConnectionStatusEventArg" }, everything.Names());
                Assert.Equal(new[] { "CDialConnectionStatusEventArg", "CDialConnectionStatusEventArg" }, dialOnly.Names());
                Assert.Empty(unknownTypes.Names());
            }
            finally
            {
                // Mono's duplex client receives on an async delegate call that its Close waits for
                // in vain; an abort ends it. The host is closed, not aborted: an abort stops its
                // TCP listener while still open, and the listener's pending accept then throws on
                // a pool thread.
                clients.ForEach(c => c.Abort());
                host.Close();
            }
        }
    
        [Fact]
        public void AWarmNetworksEthernetEnforcementFlagCrossesTheDataContract()
        {
            var sent = new WarmNetworkNotifications { WarmNotifications = new WarmNetworkNotifications.Notifications { IsDisconnectedDueToEthernetEnforcement = true } };
            var serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(WarmNetworkNotifications));
            var stream = new System.IO.MemoryStream();
            serializer.WriteObject(stream, sent);
            stream.Position = 0;
            Assert.True(((WarmNetworkNotifications)serializer.ReadObject(stream)).WarmNotifications.IsDisconnectedDueToEthernetEnforcement);
        }
    
        [Fact]
        public void ASecretEncryptedForThisProcessKeyIsReadBackWithItsOwnKeyOnly()
        {
            var cdr = CDRManager.CDRManagerInstance;
            string sent = cdr.GetRemoteData(cdr.Remote, "p@ss word");
            Assert.NotEqual("p@ss word", sent);
            Assert.Equal("p@ss word", cdr.GetLocalData(sent));
            using (var other = new RSACryptoServiceProvider(2048))
            {
                Assert.ThrowsAny<CryptographicException>(() => cdr.GetLocalData(cdr.GetRemoteData(other.ExportCspBlob(false), "p@ss word")));
            }
        }
    
        [Fact]
        public void ClientServiceAnswersItsVersionAndWritesTheAboutInfo()
        {
            var service = new ClientService();
            Assert.Equal(new Version(1, 0), service.GetServiceVersion());
            var profileInfo = new List<string>();
            service.GetProfileDetails(ref profileInfo, "Brand");
            string file = System.Text.RegularExpressions.Regex.Match(Assert.Single(profileInfo), "filename=\"([^\"]+)\"").Groups[1].Value;
            Assert.StartsWith("Mobility Client", System.IO.File.ReadAllText(file));
        }

        [Fact]
        public void APluginsPipeEventsAreUnsubscribedThoughNoPipeInstanceListens()
        {
            var service = new ClientService();
            int id = System.Diagnostics.Process.GetCurrentProcess().Id;
            Assert.True(service.SubscribePluginPipeEvents(id));
            var unsubscribe = System.Threading.Tasks.Task.Run(() => service.UnsubscribePluginPipeEvents(id));
            Assert.True(unsubscribe.Wait(10000));
            Assert.True(unsubscribe.Result);
        }

        [Fact]
        public void ServiceStatusServiceAnswersTheStatusTheServiceReports()
        {
            var before = ServiceReporter.Instance.ServiceStatus;
            ServiceReporter.Instance.ServiceStatus = EnumServiceStatus.Initializing;
            try
            {
                Assert.Equal(EnumServiceStatus.Initializing, new WCFServiceStatusService.ServiceStatusService().GetServiceStatus());
                Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().Id, new ClientService().GetServiceProcessId());
            }
            finally
            {
                ServiceReporter.Instance.ServiceStatus = before;
            }
        }
    }

    /// <summary>
    /// The services over the engine on an active profile (DialTests' phonebook for the dial
    /// service), so in the active profile's collection.
    /// </summary>
    [Collection("ActiveProfile")]
    public class WCFEngineServiceTests
    {
        private const string EngineXml = "<Engine><Connectivity><SupportedMedia><WiFi /><Ethernet /></SupportedMedia></Connectivity></Engine>";

        private static OpenMobileNetwork WiFi(string ssid)
        {
            return new OpenMobileNetwork(new WiFiNetwork { NetworkName = ssid, DeviceID = new AdapterId(Guid.Empty) });
        }

        [Fact]
        public void ConnectivityServiceAnswersTheEnginesNetworksAsSdkNetworks()
        {
            using (new EngineProfile(EngineXml))
            {
                NetworkServices.NetworkService.Instance.Start();
                try
                {
                    var service = new WCFConnectivityService.ConnectivityService();
                    MobilityEngineEventDispatcher.DispatchEvent(new MobilityService.Events.WiFiNetworksEvent(new List<OpenMobileNetwork> { WiFi("Cafe"), WiFi("Hotel") }));
                    Assert.True(AdapterTests.WaitFor(() => NetworkServices.NetworkService.NetworkReporter.GetAllNetworks().Count == 2));
                    List<CNetwork> networks = null;
                    Assert.True(service.GetAvailableNetworks(ref networks));
                    Assert.Equal(new[] { "Cafe", "Hotel" }, networks.Select(n => n.NetworkName).OrderBy(n => n));
                    Assert.All(networks, n => Assert.Equal(EnumMediaType.WiFi, n.MediaType));
                    CConnectivityEventArg state = null;
                    MobilityEngineEventDispatcher.DispatchEvent(new MobilityService.Events.AvailableNetworksEvent());
                    Assert.True(AdapterTests.WaitFor(() => { service.GetReportableNetworks(out state); return state != null && state.AvailableNetworks.Count == 2; }));
                }
                finally
                {
                    NetworkServices.NetworkService.Instance.Stop(true);
                }
            }
        }

        /// <summary>
        /// AccountTests' profile holds the admin accounts Corp and Guest.
        /// </summary>
        [Fact]
        public void NetworkServiceOffersTheAdminAccountsAsTunnelIdentities()
        {
            using (new AccountTests())
            {
                List<string> names, formats;
                Assert.True(new WCFNetworkService.NetworkService().GetOuterTunnelIdentityList(out names, out formats));
                Assert.Equal(new[] { "Corp", "Guest" }, names.OrderBy(n => n).ToArray());
                Assert.Equal(new[] { "Username@Domain" }, formats.ToArray());
            }
        }

        [Fact]
        public void DeviceServiceAnswersTheProfilesSupportedMediaAndItsMobileDataPolicy()
        {
            using (new EngineProfile(EngineXml))
            {
                var service = new WCFDeviceService.DeviceService();
                List<EnumMediaType> media;
                Assert.True(service.GetSupportedMediaList(out media));
                Assert.Equal(new[] { EnumMediaType.WiFi, EnumMediaType.Ethernet }, media.ToArray());
                // The profile supports no mobile data, so its network selection is not allowed.
                List<EnumMBNetworkScanType> allowed;
                Assert.Equal(EnumMBReturnCodes.ERROR_RESTRICTED_BY_POLICY, service.EnableMBNetworkModeSelection(out allowed));
            }
        }

        [Fact]
        public void DialServiceAnswersAnAccessPointsRequestAndDialsThroughTheDialManager()
        {
            using (new DialTests())
            {
                var service = new WCFDialService.DialService();
                Assert.False(service.InitializeDial());
                CDialConnectionParameters request = service.GetDialConnectionParameters("POP2");
                Assert.Equal("Oakland", request.City);
                Assert.Equal("510", request.AreaCode);
                Assert.Equal(2, request.ISDN);
                Assert.Null(service.GetDialConnectionParameters("POP9"));
                Assert.Equal(33, service.GetCountryByCode("FR").TapiCode);
                Assert.Throws<DllNotFoundException>(() => service.Connect(request, new CUserInfo { UserName = "user@example.net", Password = "secret" }));
            }
        }
    }
}
