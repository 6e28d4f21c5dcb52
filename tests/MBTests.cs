using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.MB;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// Mobile broadband (106) above TWWA.dll: APN database lookups and network filtering, and the
    /// adapter state machine's table.
    /// </summary>
    public class MBTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mbtests_" + Guid.NewGuid().ToString("N"));

        public MBTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ApnIniFileRefusesAMissingFile()
        {
            Assert.Throws<ApnFileNotFoundException>(() => new ApnIniFile(Path.Combine(_dir, "APN.INI")));
        }

        [Fact]
        public void ScannedNetworksAreFilteredByTheHomeNetworksRoamingPartners()
        {
            string xml = Path.Combine(_dir, "Directory.xml");
            File.WriteAllText(xml,
                "<APNDB><APNNetworks>" +
                "<APNNetwork ID=\"31041\"><PRNS>" +
                "<PRN NetworkNumber=\"31026\"><HEN>yes</HEN></PRN>" +
                "<PRN NetworkNumber=\"23415\" />" +
                "</PRNS></APNNetwork>" +
                "</APNNetworks></APNDB>");
            LoadDirectory(xml);

            Dictionary<string, string> scanned = new Dictionary<string, string>
            {
                { "310410", "Home" }, { "31026", "Partner" }, { "23415", "Roaming" }, { "20801", "Other" }
            };

            // The six digit home number finds its entry by its first five digits; the home
            // network itself is always kept
            Dictionary<string, string> equivalents = MBHelper.Instance.FilterPreferredNetwork(EnumMBNetworkScanType.HomeNetworks, "310410", scanned);
            Assert.Equal(new[] { "31026", "310410" }, Sorted(equivalents.Keys));

            Dictionary<string, string> partners = MBHelper.Instance.FilterPreferredNetwork(EnumMBNetworkScanType.AllNetworks, "310410", scanned);
            Assert.Equal(new[] { "23415", "31026", "310410" }, Sorted(partners.Keys));
        }

        [Fact]
        public void ADirectoryFileCreatedAfterLoadingIsRead()
        {
            string xml = Path.Combine(_dir, "Later.xml");
            LoadDirectory(xml);

            File.WriteAllText(xml,
                "<APNDB><APNNetworks><APNNetwork ID=\"31041\"><PRNS>" +
                "<PRN NetworkNumber=\"31026\"><HEN>yes</HEN></PRN>" +
                "</PRNS></APNNetwork></APNNetworks></APNDB>");
            Dictionary<string, string> scanned = new Dictionary<string, string> { { "310410", "Home" }, { "31026", "Partner" } };

            // The file is read once its creation is seen, after a pause for the writer
            Assert.True(AdapterTests.WaitFor(() => MBHelper.Instance.FilterPreferredNetwork(EnumMBNetworkScanType.HomeNetworks, "310410", scanned).ContainsKey("31026"), 15000));
        }

        private static void LoadDirectory(string xml)
        {
            MBConfigInfo config = new MBConfigInfo();
            MBNetworkDirectory directory = new MBNetworkDirectory();
            directory.DirectoryFileName = xml;
            config.SetAPNDirectories(new Dictionary<string, MBNetworkDirectory> { { "1", directory } });
            MBHelper.SetMBConfigurationParams(config);
            MBHelper.Instance.ReloadMBConfig();
        }

        private static string[] Sorted(IEnumerable<string> keys)
        {
            List<string> list = new List<string>(keys);
            list.Sort(StringComparer.Ordinal);
            return list.ToArray();
        }

        [Fact]
        public void AMessageBodyNamingASubjectMarkerKeepsItsSenderAndText()
        {
            MBDeviceInfo device = new MBDeviceInfo();
            device.Id = new AdapterId(Guid.NewGuid());
            MBAdapter adapter = new MBAdapter(device);
            GC.SuppressFinalize(adapter);
            SMSContent sms = new SMSContent { Message = "frm:ann@example.com msg:the subj: is lunch" };

            typeof(MBAdapter).GetMethod("ProcessMessage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(adapter, new object[] { sms });

            Assert.Equal("ann@example.com", sms.PhoneNumber);
            Assert.Equal("the subj: is lunch", sms.Message);
        }

        [Fact]
        public void AdapterStateMachineLeavesInitializedOnStartupAndRefusesAConnectBeforeIdle()
        {
            MBDeviceInfo device = new MBDeviceInfo();
            device.Id = new AdapterId(Guid.NewGuid());
            device.FriendlyName = "Test Modem";
            device.Media = EnumMediaType.MobileData;
            MBAdapter adapter = new MBAdapter(device);
            // Its finalizer cancels TWWA.dll operations; no device was opened here
            GC.SuppressFinalize(adapter);

            MBAdapterStateMachine machine = new MBAdapterStateMachine("MBAdapterStateMachine", typeof(MBAdapterStateMachine.MBAdapterState));
            machine.Initialize(adapter);
            machine.SyncStart();
            // SyncStart returns before the machine's thread registers its events (Initialize); a
            // callback sent to that thread returns once they are registered
            machine.SendCallback(o => { });
            try
            {
                MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterStartupRequestEvent());
                machine.WaitForState(MBAdapterStateMachine.MBAdapterState.PreScanCheck, 3000);
                Assert.Equal(MBAdapterStateMachine.MBAdapterState.PreScanCheck, machine.CurrentState);

                // Connecting is only taken from Idle or Scanning
                MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterConnectRequestEvent());
                Thread.Sleep(300);
                Assert.Equal(MBAdapterStateMachine.MBAdapterState.PreScanCheck, machine.CurrentState);
            }
            finally
            {
                machine.Cancel();
                machine.Stop();
            }
        }

        [Fact]
        public void SettingAnotherMobileDataAdapterActiveReportsSuccess()
        {
            MBDeviceInfo device = new MBDeviceInfo();
            device.Id = new AdapterId(Guid.NewGuid());
            device.Media = EnumMediaType.MobileData;
            MBAdapter adapter = new MBAdapter(device);
            GC.SuppressFinalize(adapter);
            var handler = new sydeTix.MBMediaHandler.MBMediaHandler();
            ((sydeTix.GenericMediaHandler.AbstractAdapterManager)handler.AdapterManager).AvailableAdapters.AddAdapter(adapter);
            var handlers = AdapterTests.MediaHandlers(sydeTix.MobilityServiceMediaManager.MSMediaManager.GetInstance);
            handlers.Add(EnumMediaType.MobileData, handler);
            // the helper's list of opened devices, made by its start, which stops here at the service list Mono lacks
            FieldInfo opened = typeof(MBHelper).GetField("adaptersOpened", BindingFlags.NonPublic | BindingFlags.Instance);
            if (null == opened.GetValue(MBHelper.Instance)) opened.SetValue(MBHelper.Instance, new Dictionary<AdapterId, MBAdapter>());
            try
            {
                Assert.True(new sydeTix.DeviceAPI.DeviceUtility().SetActiveMobileDataAdapter(new DeviceInfo { Id = device.Id }));
                Assert.True(device.IsPreferred);
            }
            finally
            {
                handlers.Remove(EnumMediaType.MobileData);
            }
        }
    }
}
