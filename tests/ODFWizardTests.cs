using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ODFWizard;
using ODFWizard.ViewModel;
using sydeTix.galroLor;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// ODFWizardTool.exe's settings page as the wizard runs it: the chosen settings go into the
    /// device files, which are checked against the shipped schemas and written, one admin file for
    /// each Windows version chosen. The option lists are the shipped ODFWzdConfig.xml, put where the
    /// tool reads it.
    /// </summary>
    public class ODFWizardTests
    {
        static readonly string Bin = Path.GetDirectoryName(typeof(ODFWizardHelper).Assembly.Location);

        static ODFWizardTests()
        {
            Directory.CreateDirectory(CurrentUserUtils.GetCommonUserAppDataPath());
            File.Copy(Path.Combine(Bin, "ODFWzdConfig.xml"), Path.Combine(CurrentUserUtils.GetCommonUserAppDataPath(), "ODFWzdConfig.xml"), true);
        }

        static ODFWizardDeviceSettingsVM SettingsFor(DeviceTypeEnum type, string model)
        {
            var device = new DetectedDevice { manufacturer = "Acme", model = model };
            device.modemport = new PortInfo { deviceDesc = "Acme Modem", pnPEnum = "USB", PnPID = @"USB\VID_1234&PID_0001\1", deviceClassGUID = "{4D36E96D-E325-11CE-BFC1-08002BE10318}", portResponse = true };
            SelectedDeviceInfo.Instance.Select(device);
            SelectedDeviceInfo.Instance.DeviceType = type;
            return new ODFWizardDeviceSettingsVM();
        }

        [Fact]
        public void GsmSettingsAreValidatedAndWrittenWithAnAdminFileForEachWindows()
        {
            ODFWizardDeviceSettingsVM settings = SettingsFor(DeviceTypeEnum.GSM, "M1");
            settings.SelectedFlags.Add("No signal strength query");
            settings.ResumeDelay = "12";
            settings.IsXPOSChecked = true;
            settings.IsWin7OSChecked = true;
            settings.UpdateDeviceSettigInfo();
            settings.ValidateXML();
            Assert.True(settings.IsValidXMlData, settings.DetailsMsg);

            string dir = Path.Combine(Path.GetTempPath(), "odf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                Assert.True(ODFWizardXMLStore.SaveXMLFiles(dir));
                Assert.Equal(new[] { "AdminWWDevices.xml", "AdminWWDevicesWin7.xml", "MBLiteGprs.xml" },
                    Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n).ToArray());

                XElement gprs = XDocument.Load(Path.Combine(dir, "MBLiteGprs.xml")).Root;
                XElement deviceSettings = gprs.Element("Device").Element("DeviceSettings");
                Assert.Equal("115200", deviceSettings.Element("BaudRate").Value);
                Assert.Equal("30000", deviceSettings.Element("ResumeDelay").Element("Win7").Value);
                Assert.Equal(new[] { "2" }, deviceSettings.Element("DeviceFlags").Elements("Flag").Select(f => f.Value).ToArray());
                Assert.Equal("GPRS", gprs.Element("Device").Element("DeviceFunctionality").Element("GetNetworkType").Element("DefaultOutput").Value);

                XNamespace wwdfdb = "http://www.sydetix.com/ns/wwdfdb";
                XElement admin = XDocument.Load(Path.Combine(dir, "AdminWWDevicesWin7.xml")).Root.Element(wwdfdb + "Device");
                Assert.Equal(@"Application\MBLiteGprs.dll", admin.Element(wwdfdb + "Bin").Value);
                Assert.Equal("M1", admin.Element(wwdfdb + "Model").Value);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void ACdmaDeviceWithoutAModelFailsItsSchema()
        {
            ODFWizardDeviceSettingsVM settings = SettingsFor(DeviceTypeEnum.CDMA, null);
            settings.IsVistaOSChecked = true;
            settings.UpdateDeviceSettigInfo();
            settings.ValidateXML();
            Assert.False(settings.IsValidXMlData);
            Assert.StartsWith("CDMA:", settings.DetailsMsg);
            Assert.Equal("1xRTT", settings.selectedDefaultNetworkType);
        }

        [Fact]
        public void AResumeDelayTooLongForANumberTakesTheDefault()
        {
            ODFWizardDeviceSettingsVM settings = SettingsFor(DeviceTypeEnum.GSM, "M2");
            settings.ResumeDelay = "99999999999";
            settings.UpdateDeviceSettigInfo();
            Assert.Equal("30000", SelectedDeviceInfo.Instance.ResumeDelay);
        }
    }
}
