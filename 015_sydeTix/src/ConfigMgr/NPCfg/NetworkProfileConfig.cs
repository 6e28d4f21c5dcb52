/*
 * Defines the XML shape of the network profile store that XmlSerializer reads and writes. The
 * store holds a default profile name, rules that map a venue or network criterion to a target
 * profile, and the profiles themselves. Each criteria type turns itself into a policy criterion by
 * handing key/value pairs to a delegate from PolicyBuilder, so the builder decides how the
 * CriteriaType is put together. Flags and system settings call back into an INPCfgVisitor through
 * Accept, which lets the visitor choose behaviour for each concrete type. System settings also
 * report which engine events they apply to.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using sydeTix.EngineDefinitions;
using sydeTix.EngineConfigData;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.galroLor;
using static sydeTix.Localizer.Localize;
using sydeTix.SystemSettingsHelper;

namespace sydeTix.ConfigMgr.NPCfg
{
    #region Definition for Network Profile Config
    /// <summary>
    /// This class defines the xml config file that will be used to modify System Settings on profile apply and remove.
    /// </summary>
    [Serializable()]
    [XmlType(AnonymousType = true)]
    [XmlRoot(ElementName = "NetworkProfilesStore", Namespace = "", IsNullable = false)]
    public class NtwkProfsStore
    {
        /// <summary>
        /// Null when the DefaultProfile element is absent from the XML.
        /// </summary>
        [XmlElement(DataType = "string", ElementName = "DefaultProfile")]
        public string DefaultProfileName = null;

        /// <summary>
        /// Serialized as a Rules wrapper element with one Rule child per entry; null entries are
        /// not allowed as items.
        /// </summary>
        [XmlArray()]
        [XmlArrayItem("Rule", IsNullable = false)]
        public RuleCfg[] Rules;

        /// <summary>
        /// Serialized as a Profiles wrapper of Profile elements; null when the wrapper is absent.
        /// </summary>
        [XmlArray()]
        [XmlArrayItem("Profile", IsNullable = false)]
        public NtwkProfConfig[] Profiles;
    }

    /// <summary>
    /// Criteria is filled from whichever of a Venue or Network child element appears, and
    /// XmlSerializer creates a VenueType or NetworkType from that element name.
    /// </summary>
    [Serializable()]
    public class RuleCfg
    {
        IAppLog _log = new AppLog("NtwkProf:");

        // array of two alternate choices, but only one must be present in deserializing
        [XmlElement("Venue", typeof(VenueType))]
        [XmlElement("Network", typeof(NetworkType))]
        public BaseCriteriaType Criteria = null; 

        [XmlElement()]
        public string TargetProfile = null;
    }

    [Serializable()]
    public abstract class BaseCriteriaType
    {
        protected IAppLog _log = new AppLog("NtwkProf:");
        /// <summary>
        /// Each concrete criteria type supplies its own key/value pairs and logical operator, and
        /// the delegate builds the resulting CriteriaType from them.
        /// </summary>
        internal abstract CriteriaType CreatePolicyCriteria(PolicyBuilder.CriteriaCreatorDelegate del);
    }

    [Serializable()]
    public class NetworkType : BaseCriteriaType
    {
        [XmlElement()]
        public string Name = null;

        /// <summary>
        /// Also feeds the Network.Media key, through ToString, in CreatePolicyCriteria.
        /// </summary>
        [XmlElement()]
        public EnumMediaType Media;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances while reading.
        /// </summary>
        public NetworkType()
        {
        }

        public NetworkType(EnumMediaType media, string name)
        {
            Media = media;
            Name = name;
        }

        internal override CriteriaType CreatePolicyCriteria(PolicyBuilder.CriteriaCreatorDelegate del)
        {
            // The delegate is asked to join Network.Media and Network.Name with AND, so both must
            // hold. A null Name is passed through unchanged.
            var p1 = new KeyValuePair<string, string>("Network.Media", Media.ToString());
            var p2 = new KeyValuePair<string, string>("Network.Name", Name);

            return del(p1, p2, LogicalOperatorType.AND);
        }

        public override string ToString()
        {
            // There is no separator between media and name, so media WiFi with name Home prints
            // "Network: WiFiHome".
            return "Network: " + Media.ToString() + Name;
        }
    }

    [Serializable()]
    public class VenueType : BaseCriteriaType
    {
        [XmlElement()]
        public string Id;

        internal override CriteriaType CreatePolicyCriteria(PolicyBuilder.CriteriaCreatorDelegate del)
        {
            var p1 = new KeyValuePair<string, string>("Network.VenueId", Id);
            // A venue is a single condition, so the second pair and the operator are passed as
            // null.
            return del(p1, null, null);
        }

        public override string ToString()
        {
            return "Venue: " + Id;
        }
    }

    /// <summary>
    /// XmlInclude lets XmlSerializer handle the four flag subclasses wherever a Flag is declared,
    /// tagging each one with its xsi:type.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(DisableVPNAutoConnectFlag))]
    [XmlInclude(typeof(PhoneOrMiFiNetworkFlag))]
    [XmlInclude(typeof(DisableAutoConnectFlag))]
    [XmlInclude(typeof(HomeNetworkFlag))]
    public abstract class Flag
    {
        private IAppLog _log = new AppLog("NtwkProf:");

        /// <summary>
        /// Double dispatch: each subclass calls the visitor method for its own type.
        /// </summary>
        public abstract void Accept(INPCfgVisitor visitor);
    }

    [Serializable()]
    public class HomeNetworkFlag : Flag
    {
        public override void Accept(INPCfgVisitor visitor)
        {
            visitor.VisitHomeNetwork(this);
        }
    }

    [Serializable()]
    public class PhoneOrMiFiNetworkFlag : Flag
    {
        public override void Accept(INPCfgVisitor visitor)
        {
            visitor.VisitPhoneOrMiFiNetwork(this);
        }
    }

    [Serializable()]
    public class DisableVPNAutoConnectFlag : Flag
    {
        public override void Accept(INPCfgVisitor visitor)
        {
            visitor.VisitDisableVPNAutoConnect(this);
        }
    }

    [Serializable()]
    public class DisableAutoConnectFlag : Flag
    {
        public override void Accept(INPCfgVisitor visitor)
        {
            visitor.VisitAutoConnect(this);
        }
    }

    /// <summary>
    /// This is the base class of all classes that defines different system settigns that can be
    /// actively handled by networkprofiles based on home/roaming networks.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(ProxySettingCfg))]
    [XmlInclude(typeof(PrinterSettingCfg))]
    public abstract class SystemSettingCfg
    {
        private IAppLog _log = new AppLog("NtwkProf:");

        public abstract void Accept(INPCfgVisitor visitor);

        /// <summary>
        /// By default a setting is applied only at PostConnect; overrides can widen the set of
        /// events.
        /// </summary>
        public virtual bool IsApplicableEvent(EventType e)
        {
            return (e == EventType.PostConnect);
        }
    }

    [Serializable()]
    public class ServerAddressCfg
    {
        [XmlAttribute("Hostname")]
        public string Hostname;

        /// <summary>
        /// Kept as the text it was given, for example by Create, and not parsed into a number.
        /// </summary>
        [XmlAttribute("Port", DataType = "integer")]
        public string Port;

        public ServerAddressCfg() { }
        public ServerAddressCfg(string host, string port)
        {
            Hostname = host;
            Port = port;
        }

        /// <summary>
        /// Splits on ':' and uses only the first two parts. For example, "proxy:8080" gives
        /// Hostname "proxy" and Port "8080", "proxy" alone leaves Port null, and "a:b:c" gives
        /// Hostname "a" and Port "b".
        /// </summary>
        public static ServerAddressCfg Create(string serverAddress)
        {
            ServerAddressCfg srv = new ServerAddressCfg();
            string[] arr = serverAddress.Split(':');
            srv.Hostname = arr[0];
            if (arr.Length > 1)
                srv.Port = arr[1];
            return srv; 
        }

        /// <summary>
        /// Returns "host:port " or "host " with a trailing space, or an empty string when Hostname
        /// is null or empty. A port without a host is ignored.
        /// </summary>
        public override string ToString()
        {
            string svrlist = string.Empty;
            if (!string.IsNullOrEmpty(Hostname))
            {
                if (!string.IsNullOrEmpty(Port))
                {
                    svrlist += string.Format("{0}:{1} ", Hostname, Port);
                }
                else
                {
                    svrlist += string.Format("{0} ", Hostname);
                }
            }
            return svrlist;
        }
    }

    [Serializable()]
    public class ProxySettingCfg : SystemSettingCfg
    {
        [XmlElement()]
        public bool AutoDetect;

        [XmlElement()]
        public string AutoConfigURL;

        /// <summary>
        /// Holds either a single Server address or a ProtocolSpecificServers block, and the element
        /// name read from XML decides which type is created.
        /// </summary>
        [XmlElement(typeof(ServerAddressCfg), ElementName = "Server")]
        [XmlElement(typeof(ProtocolSpecificServersCfg), ElementName = "ProtocolSpecificServers")]
        public object Item;

        [XmlElement()]
        public bool BypassLocalAddresses;

        [XmlElement()]
        public string Exceptions;
        
        /// <summary>
        /// Written as an XML attribute on the setting element rather than as a child element.
        /// </summary>
        [XmlAttribute()]
        public EnumProxyState State;

        public override void Accept(INPCfgVisitor visitor)
        {
            visitor.VisitProxySetting(this);
        }

        public override bool IsApplicableEvent(EventType e)
        {
            // Proxy settings apply at PreAmIOn as well as the PostConnect event that the base
            // class allows.
            return (e == EventType.PreAmIOn || e == EventType.PostConnect);
        }
    }
    #endregion
}
