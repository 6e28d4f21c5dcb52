using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.Ethernet;
using sydeTix.Ethernet.Events;
using sydeTix.EventDispatchAndSink;
using sydeTix.GenericMediaHandler;
using sydeTix.SENSWrapper;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// Adapters and media handlers: the Ethernet adapter state machine, the Ethernet media handler
    /// and the session change fan-out.
    /// </summary>
    public class AdapterTests : IDisposable
    {
        private readonly List<string> _linkEvents = new List<string>();
        private AdapterId _watchedAdapter;

        public AdapterTests()
        {
            // Delivered on the dispatching thread, so the events keep the order they were sent in
            MobilityEngineEventDispatcher.RegisterEvent(typeof(AbstractLinkEvent), new InlineContext(), new Action<AbstractLinkEvent>(OnLinkEvent));
        }

        private class InlineContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                d(state);
            }
        }

        public void Dispose()
        {
            MobilityEngineEventDispatcher.UnregisterEvent(new Action<AbstractLinkEvent>(OnLinkEvent));
        }

        private void OnLinkEvent(AbstractLinkEvent evt)
        {
            lock (_linkEvents)
            {
                if (evt.AdapterGUID == _watchedAdapter)
                {
                    _linkEvents.Add(evt.Name);
                }
            }
        }

        private static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition() && DateTime.UtcNow < end)
            {
                Thread.Sleep(20);
            }
            return condition();
        }

        /// A wired adapter whose device the system does not list, so its link reads as down
        private ENetAdapter StartUnpluggedAdapter()
        {
            LANDeviceInfo device = new LANDeviceInfo();
            device.Id = new AdapterId(Guid.NewGuid());
            device.FriendlyName = "Test LAN";
            device.Description = "Test Ethernet Controller";
            device.Media = EnumMediaType.Ethernet;
            _watchedAdapter = device.Id;

            ENetAdapter adapter = new ENetAdapter(device);
            adapter.Attach();
            // Startup finds the link down, scans once and settles in Idle
            Assert.True(WaitFor(() => adapter.CurrentState == AdapterState.Idle), "state " + adapter.CurrentState);
            return adapter;
        }

        private static DeviceEventArg LinkEvent(ENetAdapter adapter, EnumDeviceEvent change)
        {
            DeviceEventArg arg = new DeviceEventArg();
            arg.DeviceEvent = change;
            arg.DeviceGUID = adapter.DeviceInfo.Id;
            arg.DeviceInfo = adapter.DeviceInfo;
            return arg;
        }

        [Fact]
        public void EthernetAdapterStateMachineFollowsLinkUpAndDown()
        {
            ENetAdapter adapter = StartUnpluggedAdapter();
            try
            {
                adapter.Notify(LinkEvent(adapter, EnumDeviceEvent.LinkConnected));
                Assert.True(WaitFor(() => adapter.CurrentState == AdapterState.AcquiringIP), "state " + adapter.CurrentState);

                adapter.Notify(LinkEvent(adapter, EnumDeviceEvent.LinkDisconnected));
                Assert.True(WaitFor(() => adapter.CurrentState == AdapterState.Idle), "state " + adapter.CurrentState);
                Assert.True(WaitFor(() => { lock (_linkEvents) { return _linkEvents.Contains("LinkDisconnected"); } }));
                lock (_linkEvents)
                {
                    Assert.Equal(new[] { "LinkSensed", "AcquiringIP", "LinkDisconnected" }, _linkEvents.ToArray());
                }
            }
            finally
            {
                adapter.StopScanning();
                adapter.Detach();
            }
        }

        [Fact]
        public void EthernetAdapterStateMachineRefusesEventsItsTableDoesNotAllow()
        {
            ENetAdapter adapter = StartUnpluggedAdapter();
            try
            {
                // Idle has no transition for a connected link, and another adapter's link sense
                // is not this machine's event
                MobilityEngineEventDispatcher.DispatchEvent(new _EnetAdapterLinkConnectedEvent(adapter.DeviceInfo.Id));
                MobilityEngineEventDispatcher.DispatchEvent(new _EnetAdapterLinkSensedEvent(new AdapterId(Guid.NewGuid())));
                Thread.Sleep(500);

                Assert.Equal(AdapterState.Idle, adapter.CurrentState);
                lock (_linkEvents)
                {
                    Assert.Empty(_linkEvents);
                }
            }
            finally
            {
                adapter.StopScanning();
                adapter.Detach();
            }
        }

        private readonly List<PreferredAdapterSelectedEvent> _preferredEvents = new List<PreferredAdapterSelectedEvent>();

        private void OnPreferredAdapterSelected(PreferredAdapterSelectedEvent evt)
        {
            lock (_preferredEvents)
            {
                _preferredEvents.Add(evt);
            }
        }

        private static ENetAdapter WiredAdapter(string name, bool external, DateTime arrival)
        {
            LANDeviceInfo device = new LANDeviceInfo();
            device.Id = new AdapterId(Guid.NewGuid());
            device.FriendlyName = name;
            device.Description = name;
            device.Media = EnumMediaType.Ethernet;
            device.IsExternal = external;
            device.ArrivalDateTime = arrival;
            return new ENetAdapter(device);
        }

        [Fact]
        public void PreferredAdapterIsAnExternalOrLaterOneAndStaysOnceChosen()
        {
            MobilityEngineEventDispatcher.RegisterEvent(typeof(PreferredAdapterSelectedEvent), new InlineContext(),
                new Action<PreferredAdapterSelectedEvent>(OnPreferredAdapterSelected));
            try
            {
                DateTime t0 = DateTime.Now;
                ENetAdapter builtIn = WiredAdapter("Built-in", false, t0);
                ENetAdapter usb = WiredAdapter("USB", true, t0.AddSeconds(10));
                ENetAdapter laterBuiltIn = WiredAdapter("Docking", false, t0.AddSeconds(20));
                AdapterCollection adapters = new AdapterCollection();
                adapters.AddAdapter(builtIn);
                adapters.AddAdapter(usb);
                adapters.AddAdapter(laterBuiltIn);
                AbstractDeviceSelector selector = new AbstractDeviceSelector(EnumMediaType.Ethernet, adapters);

                // A later built-in adapter does not take over from an external one
                Assert.Same(usb, selector.AutoSelectDevice(adapters.AdapterList));
                Assert.True(usb.IsPreferred);
                Assert.False(builtIn.IsPreferred || laterBuiltIn.IsPreferred);
                Assert.True(WaitFor(() => { lock (_preferredEvents) { return _preferredEvents.Count > 0; } }));
                lock (_preferredEvents)
                {
                    Assert.Single(_preferredEvents);
                    Assert.Equal(usb.DeviceInfo.Id, _preferredEvents[0].AdapterGUID);
                    Assert.Equal(EnumMediaType.Ethernet, _preferredEvents[0].MediaType);
                }

                // A newer external adapter arriving later leaves the chosen one preferred
                ENetAdapter newerUsb = WiredAdapter("USB 2", true, t0.AddSeconds(30));
                adapters.AddAdapter(newerUsb);
                Assert.Same(usb, selector.AutoSelectDevice(adapters.AdapterList));
                Assert.False(newerUsb.IsPreferred);
            }
            finally
            {
                MobilityEngineEventDispatcher.UnregisterEvent(new Action<PreferredAdapterSelectedEvent>(OnPreferredAdapterSelected));
            }
        }

        private readonly ManualResetEvent _sessionChanged = new ManualResetEvent(false);
        private EnumSessionChangeReason _sessionReason;

        private void OnSessionChanged(object sender, SENSEventArgs e)
        {
            _sessionReason = e.Reason;
            _sessionChanged.Set();
        }

        [Fact]
        public void SessionChangeReachesRegisteredListeners()
        {
            SENS.Initialize();
            SENS.Register(OnSessionChanged);
            try
            {
                SENS.NotifySessionChange(SessionChangeReason.SessionLock);
                Assert.True(_sessionChanged.WaitOne(5000));
                Assert.Equal(EnumSessionChangeReason.SessionLock, _sessionReason);
            }
            finally
            {
                SENS.Unregister(OnSessionChanged);
            }
        }
    }
}
