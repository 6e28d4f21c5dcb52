using System.Collections.Generic;
using System.Xml.Serialization;

namespace ODFWizard.ConfigMgr.MbLiteCdma
{
    /// <summary>
    /// MBLiteCdma.xml: the CDMA devices the client's modem library drives (RulesMBLiteCdma.xsd).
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
        public RegInfo RegInfo;
        public DeviceInfo DeviceInfo;
        public DeviceSettings DeviceSettings;
        public DeviceFunctionality DeviceFunctionality;
    }

    public class RegInfo
    {
        public ModemPort ModemPort;
        public AdditionalPort AdditionalPort;
        public NDISPort NDISPort;
    }

    public class ModemPort
    {
        [XmlAttribute] public bool PrimaryPort;
        [XmlIgnore] public bool PrimaryPortSpecified;
        public string PortName;
        public string PnPEnum;
        public string PnPID;
        public string DeviceClassGUID;
    }

    public class AdditionalPort
    {
        [XmlAttribute] public bool PrimaryPort;
        [XmlIgnore] public bool PrimaryPortSpecified;
        public string PortName;
        public string PnPEnum;
        public string PnPID;
    }

    public class NDISPort
    {
        public string PortName;
        public string PnPEnum;
        public string PnPID;
        public string DeviceClassGUID;
    }

    public class DeviceInfo
    {
        public string Model;
        public string Manufacturer;
    }

    public class DeviceSettings
    {
        public string BaudRate;
        public string PnpIDShared;
        public ResumeDelay ResumeDelay;
        [XmlArrayItem("Flag")] public List<string> DeviceFlags;
    }

    /// <summary>
    /// In milliseconds, for each Windows version.
    /// </summary>
    public class ResumeDelay
    {
        public string WinXP;
        public string Vista;
        public string Win7;
    }

    public class DeviceFunctionality
    {
        public NetworkType NetworkType;
    }

    public class NetworkType
    {
        public string DefaultOutput;
    }
}
