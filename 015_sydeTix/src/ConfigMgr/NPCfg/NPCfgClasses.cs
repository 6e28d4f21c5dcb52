/*
 * Defines XML-serializable network profile settings: a named profile holds an array of flag
 * elements and an array of system settings, and printer settings take part in a visitor so callers
 * can handle each setting type without type checks. Serialization maps each array entry to an
 * element name by its runtime type, so the attribute lists below decide which subclasses can
 * appear.
 */
using System;
using System.Xml;
using System.Xml.Serialization;


namespace sydeTix.ConfigMgr.NPCfg
{
    /// <summary>
    /// ProtocolSpecificServersCfg
    /// </summary>
    [Serializable]
    public class ProtocolSpecificServersCfg
    {
        [XmlElement]
        public ServerAddressCfg HttpServer;
        [XmlElement]
        public ServerAddressCfg HttpsServer;
        [XmlElement]
        public ServerAddressCfg FtpServer;
        [XmlElement]
        public ServerAddressCfg SocksServer;
    }

    /// <summary>
    /// PrinterSettingCfg
    /// </summary>
    [Serializable]
    public class PrinterSettingCfg : SystemSettingCfg
    {
        [XmlElement]
        public string DefaultPrinterPath;
        /// <summary>
        /// XmlSerializer uses the parameterless constructor when reading; the path is then filled
        /// from the DefaultPrinterPath element.
        /// </summary>
        public PrinterSettingCfg()
        {
        }

        public PrinterSettingCfg(string path)
        {
            DefaultPrinterPath = path;
        }

        /// <summary>
        /// Double dispatch: the visitor's printer-specific method receives this object.
        /// </summary>
        public override void Accept(INPCfgVisitor visitor)
        {
            visitor.VisitPrinterSetting(this);
        }
    }

    /// <summary>
    /// NtwkProfConfig
    /// </summary>
    [Serializable]
    public class NtwkProfConfig
    {
        [XmlAttribute]
        public string Name;
        /// <summary>
        /// Each Flag subclass is written under its own element name; a subclass not listed here has
        /// no mapping.
        /// </summary>
        [XmlArrayItem(ElementName = "DisableAutoConnect", Type = typeof(DisableAutoConnectFlag))]
        [XmlArrayItem(ElementName = "PhoneOrMiFiNetwork", Type = typeof(PhoneOrMiFiNetworkFlag))]
        [XmlArrayItem(ElementName = "HomeNetwork", Type = typeof(HomeNetworkFlag))]
        [XmlArray]
        [XmlArrayItem(ElementName = "DisableVPNAutoConnect", Type = typeof(DisableVPNAutoConnectFlag))]
        public Flag[] Flags;
        [XmlArray]
        [XmlArrayItem(ElementName = "ProxySetting", Type = typeof(ProxySettingCfg))]
        [XmlArrayItem(ElementName = "PrinterSetting", Type = typeof(PrinterSettingCfg))]
        public SystemSettingCfg[] SystemSettings;

        public NtwkProfConfig()
        {
        }

        public NtwkProfConfig(string name, Flag[] flags, SystemSettingCfg[] systemSettings)
        {
            Name = name;
            Flags = flags;
            SystemSettings = systemSettings;
        }
    }
}
