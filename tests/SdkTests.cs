using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using sydeTix.ClientDefinitions;
using sydeTix.ClientUtilitySDK;
using sydeTix.Constants;
using sydeTix.ConnectivitySDK;
using sydeTix.DeviceSDK;
using sydeTix.DialSDK;
using sydeTix.EventSDK;
using sydeTix.galroLor;
using sydeTix.NetworkSDK;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The SDK clients of the engine's WCF services with no service hosted: each proxy, the answers
    /// when the service cannot be reached, the service's events to the SDK's subscribers, and the
    /// watch on the service process.
    /// </summary>
    public class SdkTests
    {
        private class NoCallback : IMobilityEventServiceCallback
        {
            public void OnEvent(int processId, CBaseEventArgs eventParam)
            {
            }
        }

        /// <summary>
        /// The device SDK's factory sets the operation timeout on the new proxy's channel, which
        /// Mono's net.pipe client cannot make, so its proxy is not made here.
        /// </summary>
        [Fact]
        public void EachSdkMakesItsProxyForTheServiceAddress()
        {
            var endpoints = new Dictionary<string, ServiceEndpoint>
            {
                { Consts.ClientUtilityServiceEndpointAddress, ClientUtilityFactory.Instance.CreateServiceProxy().Endpoint },
                { Consts.ServiceStatusServiceEndpointAddress, ServiceStatusServiceFactory.Instance.CreateServiceProxy().Endpoint },
                { Consts.ConnectivityServiceEndpointAddress, NetworkConnectionFactory.Instance.CreateServiceProxy().Endpoint },
                { Consts.DialServiceEndpointAddress, DialServiceFactory.Instance.CreateServiceProxy().Endpoint },
                { Consts.EventServiceEndpointAddress, new EventServiceFactory(new NoCallback()).CreateServiceProxy().Endpoint },
                { Consts.NetworkProviderEndpointAddress, NetworkProviderFactory.Instance.CreateServiceProxy().Endpoint },
            };
            foreach (var endpoint in endpoints)
            {
                Assert.Equal(new Uri(endpoint.Key), endpoint.Value.Address.Uri);
                Assert.IsType<NetNamedPipeBinding>(endpoint.Value.Binding);
            }
        }

        /// <summary>
        /// No service is hosted: under Mono the buffered net.pipe client cannot even make its
        /// channel, elsewhere the pipe is not found; each SDK retries once on a new proxy and then
        /// answers its default. (The event SDK's GetRefreshMode rebuilds its proxy while handling
        /// the failure, which throws again here.)
        /// </summary>
        [Fact]
        public void EachSdkAnswersItsDefaultWhenTheServiceIsDown()
        {
            Assert.Equal(EnumServiceStatus.UnKnown, new ServiceStatusMgr().GetServiceStatus());
            Assert.Null(new ClientUtilityMgr().GetServiceVersion());
            Assert.Equal(EnumCampusNetworksPermissionLevel.None, new ConnectivityManager().GetCampusNetworksPermissionLevel());
            EnumBearerType bearer;
            List<EnumBearerType> bearers;
            Assert.Equal(EnumMBReturnCodes.ERROR_FAIL, new MobileDataManager().GetBearerTypeSelection(out bearer, out bearers));
            Assert.Equal(EnumBearerType.TYPE_AUTOMATIC, bearer);
            Assert.Null(bearers);
            Assert.Equal(EnumDialConnectionState.CONN_STATE_DISCONNECTED, new DialMgr().GetDialConnectionStatus());
            List<string> profiles;
            Assert.False(new NetworkProvider().GetProfiles(out profiles));
            Assert.Null(profiles);
        }

        [Fact]
        public void ServiceEventsReachTheSdkSubscribersOfThisProcessOnly()
        {
            var received = new List<CDialConnectionStatusEventArg>();
            var arrived = new ManualResetEvent(false);
            Action<CDialConnectionStatusEventArg> handler = e => { lock (received) received.Add(e); arrived.Set(); };
            var dial = new DialMgr();
            dial.SubscribeDialEvents(handler);
            try
            {
                var other = new CDialConnectionStatusEventArg { DialConnectionData = new CDialConnectionData { State = EnumDialConnectionState.CONN_STATE_CONNECTING } };
                var mine = new CDialConnectionStatusEventArg { DialConnectionData = new CDialConnectionData { State = EnumDialConnectionState.CONN_STATE_CONNECTED } };
                EventManager.Instance.OnEvent(Process.GetCurrentProcess().Id + 1, other);
                EventManager.Instance.OnEvent(Process.GetCurrentProcess().Id, mine);
                Assert.True(arrived.WaitOne(5000));
                Thread.Sleep(300);
                lock (received)
                {
                    Assert.Equal(new[] { mine }, received);
                }
            }
            finally
            {
                dial.UnsubscribeDialEvents(handler);
            }
        }

        [Fact]
        public void ProcessWatcherReportsAProcessByNameAndByIdUntilItExits()
        {
            string name = "pwtest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string program = Path.Combine(Path.GetTempPath(), name);
            File.Copy("/bin/sleep", program);
            var process = Process.Start(program, "30");
            try
            {
                var byName = new ProcessWatcher(name, 100);
                var byId = new ProcessWatcher(process.Id, 100);
                var states = new List<string>();
                byName.ProcessWatcherEvent += (s, e) => { lock (states) states.Add("name " + e.ProcessState); };
                byId.ProcessWatcherEvent += (s, e) => { lock (states) states.Add("id " + e.ProcessState); };
                byName.Start();
                byId.Start();
                Assert.True(SpinWait.SpinUntil(() => { lock (states) return states.Count == 2; }, 5000));
                Assert.Equal(process.Id, byName.ProcessID);
                process.Kill();
                process.WaitForExit();
                Assert.True(SpinWait.SpinUntil(() => { lock (states) return states.Count == 4; }, 5000));
                lock (states)
                {
                    states.Sort(StringComparer.Ordinal);
                    Assert.Equal(new[] { "id Exited", "id Running", "name Exited", "name Running" }, states);
                }
                Assert.Equal(process.Id, byName.ProcessID);
                byName.Suspend();
                byId.Suspend();
            }
            finally
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }
                File.Delete(program);
            }
        }

        /// <summary>
        /// No iMobilityService process runs here, so the monitor's first look reports the service
        /// stopped to the client utility SDK's subscribers.
        /// </summary>
        [Fact]
        public void ClientUtilityReportsTheServiceStoppedWhenItsProcessIsNotRunning()
        {
            var events = new List<EnumServiceEvent>();
            var mgr = new ClientUtilityMgr();
            mgr.SubscribeServiceEvents(e => { lock (events) events.Add(e.Message); });
            Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 5000));
            Assert.Equal(EnumServiceEvent.SERVICE_STOPPED, events[0]);
            Assert.False(mgr.IsServiceAvailable());
        }

        [Fact]
        public void AddingAUserNetworkProfileFailsWhenTheServiceIsDown()
        {
            Assert.Equal(EnumErrorCode.ERROR_FAIL, new NetworkProvider().AddUserNtwkProf(new CUserNtwkProf()));
        }

        [Fact]
        public void DeletingAUserNetworkProfileFailsWhenTheServiceIsDown()
        {
            Assert.Equal(EnumErrorCode.ERROR_FAIL, new NetworkProvider().DeleteUserNtwkProf("Home"));
        }
    }
}
