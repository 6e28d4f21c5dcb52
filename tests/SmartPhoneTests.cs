using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Xml.Serialization;
using sydeTix.galroLor;
using sydeTix.SmartPhoneAgent;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The smartphone agent with the active profile's portable device list. Plugged-in phones are
    /// listed through setupapi, which only Windows has; tethered phones are found among the
    /// machine's network interfaces.
    /// </summary>
    [Collection("ActiveProfile")]
    public class SmartPhoneTests : IDisposable
    {
        private const string EngineXml =
            "<Engine><NetworkDirectory /><PolicyList /><Platforms><Windows /></Platforms>" +
            "<Connectivity><SupportedMedia /><AutoConnect /><NetworkDetection /></Connectivity>" +
            "<Authentication /><TokenAuthentication Enabled=\"no\" /><sydeTixServerInterface /><Filters /></Engine>";

        private readonly EngineProfile _profile = new EngineProfile(EngineXml);

        public void Dispose()
        {
            SmartPhoneHelper.SmartPhoneHelperInstance.UnInitialize();
            _profile.Dispose();
        }

        private static string DeviceDB(string usbTetheringLiteral)
        {
            return "<PortableDeviceDB><Platforms>" +
                "<Platform type=\"Android\"><Tethering>" +
                "<HotSpotTethering><ConnectedNetworks><SearchString value=\"AndroidAP\" /></ConnectedNetworks>" +
                "<OUIS><SearchString value=\"A1:B2:C3\" /></OUIS></HotSpotTethering>" +
                "<USBTethering><SearchString value=\"" + usbTetheringLiteral + "\" /></USBTethering></Tethering>" +
                "<DeviceProperties><SearchString value=\"Android Composite ADB\" /></DeviceProperties></Platform>" +
                "<Platform type=\"iOS\"><Tethering><HotSpotTethering><ConnectedNetworks><SearchString value=\"iPhone\" /></ConnectedNetworks></HotSpotTethering></Tethering>" +
                "<DeviceProperties><SearchString value=\"Apple Mobile Device\" /></DeviceProperties></Platform>" +
                "<Platform type=\"Symbian\"><DeviceProperties><SearchString value=\"Nokia\" /></DeviceProperties></Platform>" +
                "</Platforms></PortableDeviceDB>";
        }

        [Fact]
        public void AgentFindsThePhoneTetheredAsANetworkInterfaceAtStartup()
        {
            // A phone shared over USB shows as one of the machine's network interfaces
            NetworkInterface tethered = NetworkInterface.GetAllNetworkInterfaces()[0];
            File.WriteAllText(Path.Combine(ActivePath.GetActiveProfilePath(), "PortableDeviceDB.xml"), DeviceDB(tethered.Name));

            SmartPhoneHelper agent = SmartPhoneHelper.SmartPhoneHelperInstance;
            agent.Initialize();

            List<string> detected = (List<string>)typeof(SmartPhoneHelper)
                .GetField("_detectedDevicePlatformList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(agent);
            Assert.Equal(new[] { "android" }, detected.ToArray());
            SMARTPHONEPLATFORM platform;
            Assert.True(agent.IsUSBTethered(out platform));
            Assert.Equal(SMARTPHONEPLATFORM.ANDROID, platform);

            // Without the list nothing is recognised
            agent.UnInitialize();
            Assert.False(agent.IsUSBTethered(out platform));
        }

        /// <summary>
        /// Device properties and network names match a listed literal anywhere, whatever the case,
        /// the first listed platform winning; an access point matches by its OUI whatever the
        /// separators; a listed platform of an unknown type is detected as UNKNOWN.
        /// </summary>
        [Fact]
        public void PortableDevicesAreRecognisedByTheirListedLiterals()
        {
            PortableDeviceDB db;
            using (StringReader reader = new StringReader(DeviceDB("Remote NDIS")))
            {
                db = (PortableDeviceDB)new XmlSerializer(typeof(PortableDeviceDB)).Deserialize(reader);
            }
            SMARTPHONEPLATFORM platform;

            Assert.True(db.DetectPlatformFromDevicePropertyString("usb\\apple mobile device (recovery mode)", out platform));
            Assert.Equal(SMARTPHONEPLATFORM.IOS, platform);
            Assert.True(db.DetectPlatformFromDevicePropertyString("nokia n8", out platform));
            Assert.Equal(SMARTPHONEPLATFORM.UNKNOWN, platform);
            Assert.False(db.DetectPlatformFromDevicePropertyString("generic usb hub", out platform));

            Assert.True(db.DetectPlatformFromNetworkInterfaceString("Remote NDIS based Internet Sharing Device", "Ethernet 3", out platform));
            Assert.Equal(SMARTPHONEPLATFORM.ANDROID, platform);

            Assert.True(db.DetectPlatformFromWiFiHotspot("Ana's iPhone", "00:11:22:33:44:55", out platform));
            Assert.Equal(SMARTPHONEPLATFORM.IOS, platform);
            Assert.True(db.DetectPlatformFromWiFiHotspot("", "a1-b2-c3-d4-e5-f6", out platform));
            Assert.Equal(SMARTPHONEPLATFORM.ANDROID, platform);
            Assert.False(db.DetectPlatformFromWiFiHotspot("Cafe", "a1:b2:c4:d4:e5:f6", out platform));
        }
    }
}
