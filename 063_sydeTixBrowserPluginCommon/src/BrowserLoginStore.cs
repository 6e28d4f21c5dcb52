/*
 * Defines the XML shape of a stored list of per-site login configurations, and converts one
 * WebConfig to and from XML text. Each WebConfig carries the values serialized as its URL,
 * AccessPointMAC and SSID elements, plus the HTML controls recorded for that page as ConfigControl
 * entries. The static helpers use XmlSerializer and return null rather than throwing when reading
 * or writing fails.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace sydeTix.BrowserPluginCommon
{
    /// <summary>
    /// Stores and gives web configs from the saved configs
    /// </summary>
    [Serializable()]
    [XmlRoot("BrowserLoginStore")]
    public class BrowserLoginStore
    {
        /// <summary>
        /// The list is untyped; XmlArrayItem makes each Configuration child a WebConfig.
        /// </summary>
        [XmlArray("Configurations")]
        [XmlArrayItem("Configuration", typeof(WebConfig))]
        public ArrayList WebConfigList
        {
            get;
            set;
        }

        ///<Summary>
        /// Deserialize the specified configuration from an XML string
        ///</Summary>
        public static WebConfig DeserializeWebConfig(string webLogonConfigLog)
        {
            WebConfig webLogonConfig = null;
            try
            {
                // The argument is the XML text itself. A null string, or XML whose root element is
                // not Configuration, throws, and the method returns null.
                StringReader sr = new StringReader(webLogonConfigLog);
                XmlSerializer xSer = new XmlSerializer(typeof(WebConfig));
                webLogonConfig = (WebConfig)xSer.Deserialize(sr);
                sr.Close();
            }
            catch (Exception)
            {
            }
            return webLogonConfig;
        }

        ///<Summary>
        /// Serialize the specified configuration onto an XML string
        ///</Summary>
        public static string SerializeWebConfig(WebConfig logonConfiglog)
        {
            string serializedXMLString = null;
            try
            {
                // The XmlRoot attribute on WebConfig names the root element Configuration, which
                // is what DeserializeWebConfig expects to read.
                XmlSerializer xSer = new XmlSerializer(typeof(WebConfig));
                StringWriter sw = new StringWriter();
                xSer.Serialize(sw, logonConfiglog);
                sw.Close();
                // Closing a StringWriter keeps its buffer, so ToString still yields the XML; on
                // any exception the method returns null.
                serializedXMLString = sw.ToString();
            }
            catch (System.Exception ex)
            {
            }
            return serializedXMLString;
        }
    }

    /// <summary>
    /// This class stores the configuration per URL
    /// </summary>
    [Serializable()]
    [XmlRoot("Configuration")]
    public class WebConfig
    {
        [XmlElement("URL")]
        public String URL
        {
            get;
            set;
        }

        [XmlElement("AccessPointMAC")]
        public String APMAC
        {
            get;
            set;
        }

        [XmlElement("SSID")]
        public String SSID
        {
            get;
            set;
        }

        /// <summary>
        /// Each HTMLControl element becomes a ConfigControl, and all of that class's fields are
        /// stored as XML attributes.
        /// </summary>
        [XmlArray("HTMLControls")]
        [XmlArrayItem("HTMLControl", typeof(ConfigControl))]
        public ArrayList HTMLControlList
        {
            get;
            set;
        }
    }

    /// <summary>
    /// This class stores the typical HTML elements - that will be helpful
    /// in generate a script
    /// </summary>
    [Serializable()]
    public class ConfigControl
    {
        [XmlAttribute("name")]
        public String ElementName
        {
            get;
            set;
        }

        [XmlAttribute("id")]
        public String ElementID
        {
            get;
            set;
        }

        [XmlAttribute("type")]
        public String ElementType
        {
            get;
            set;
        }

        [XmlAttribute("value")]
        public String ElementValue
        {
            get;
            set;
        }

        [XmlAttribute("formName")]
        public String FormName
        {
            get;
            set;
        }

        [XmlAttribute("formID")]
        public String FormID
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Defines the access for all HTML control types.
    /// </summary>
    public enum HTML_INPUT_TYPES
    {
        /// <summary>
        /// The members are lowercase, so their ToString names have the same spelling as HTML input
        /// type values such as "password" and "checkbox".
        /// </summary>
        text,
        password,
        checkbox,
        hidden,
        radio,
        submit,
        script
    }
}
