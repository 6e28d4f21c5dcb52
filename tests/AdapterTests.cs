using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Threading;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.Ethernet;
using sydeTix.EventDispatchAndSink;
using sydeTix.SENSWrapper;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// Adapters: the Ethernet adapter state machine and the session change fan-out.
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

        internal class InlineContext : SynchronizationContext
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

        internal static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition() && DateTime.UtcNow < end)
            {
                Thread.Sleep(20);
            }
            return condition();
        }

        /// The media manager's handler collection, where it registers each media handler it starts
        internal static sydeTix.MobilityServiceMediaManager.MediaHandlerCollection MediaHandlers(sydeTix.MobilityServiceMediaManager.IMSMediaManager media)
        {
            return (sydeTix.MobilityServiceMediaManager.MediaHandlerCollection)typeof(sydeTix.MobilityServiceMediaManager.MSMediaManager)
                .GetField("_mediaHandlers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(media);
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
