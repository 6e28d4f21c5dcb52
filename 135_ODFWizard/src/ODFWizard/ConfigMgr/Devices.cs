using System.Xml.Serialization;

namespace ODFWizard.ConfigMgr.Devices
{
    /// <summary>
    /// AdminWWDevices*.xml: the administrator's list of wireless WAN devices and the modem library
    /// each is driven by (RulesAdminDevicesFile.xsd, namespace http://www.sydetix.com/ns/wwdfdb).
    /// </summary>
    [XmlRoot("DeviceDB")]
    public class DeviceDB
    {
        [XmlAttribute] public string version;
        [XmlAttribute] public string FileVersion;
        [XmlElement("Device")] public Device[] DeviceList;
    }

    public class Device
    {
        [XmlAttribute] public string id;
        public string Model;
        public string Mfg;
        public Bin Bin;
        public ImplType ImplType;
        public Ver Ver;
        public Status Status;
    }

    public enum Bin
    {
        [XmlEnum(@"Application\MBLiteGprs.dll")] ApplicationMBLiteGprsdll,
        [XmlEnum(@"Application\MBLiteCdma.dll")] ApplicationMBLiteCdmadll,
    }

    public enum ImplType
    {
        ImplV2,
    }

    public enum Ver
    {
        [XmlEnum("1001")] Item1001,
    }

    public enum Status
    {
        InUse,
    }
}
