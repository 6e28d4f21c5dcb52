/*
 * XML-serializable model of saved browser-login settings. The store holds a list of per-site
 * configurations; each one has a URL, an access point MAC and an SSID, and lists HTML form
 * controls with their values. The static helpers turn one WebConfig into an XML string and back
 * with XmlSerializer, and they return null instead of throwing when anything fails.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Security.Cryptography;
using System.Collections;

namespace iMobility.View.BrowserLogin
{
    [Serializable]
    [XmlRoot("BrowserLoginStore")]
    public class BrowserLoginStore
    {
        public BrowserLoginStore() { }

        /// <summary>
        /// Because the list is an ArrayList, XmlArrayItem names WebConfig as the element type;
        /// items of other types would make serialization fail.
        /// </summary>
        [XmlArray("Configurations")]
        [XmlArrayItem("Configuration", typeof(WebConfig))]
        public ArrayList WebConfigList { get; set; }

        public static WebConfig DeserializeWebConfig(string s)
        {
            // Any parse failure, including malformed XML or a null string, which StringReader
            // rejects, is caught and leaves the result null, so callers must check it.
            WebConfig config = null;
            try
            {
                System.IO.StringReader stringreader = new System.IO.StringReader(s);
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(WebConfig));
                config = (WebConfig)xmlSerializer.Deserialize(stringreader);
                stringreader.Close();
            }
            catch (Exception) { }
            return config;

        }


        public static string SerializeWebConfig(WebConfig logonConfiglog)
        {
            // A null return means serialization threw; reading the StringWriter after Close still
            // returns its text.
            string sout = null;
            try
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(WebConfig));
                StringWriter stringWriter = new StringWriter();
                xmlSerializer.Serialize(stringWriter, logonConfiglog);
                stringWriter.Close();
                sout = stringWriter.ToString();
            }
            catch (Exception) { }
            return sout;
        }
    }

    [Serializable]
    [XmlRoot("Configuration")]
    public class WebConfig
    {
        [XmlElement("URL")]
        public string URL { get; set; }

        [XmlElement("AccessPointMAC")]
        public string APMAC { get; set; }
        
        [XmlElement("SSID")]
        public string SSID { get; set; }
        
        /// <summary>
        /// Each HTMLControl element holds one form field's name, id, type and value, plus its
        /// form's name and id, all as XML attributes.
        /// </summary>
        [XmlArray("HTMLControls")]
        [XmlArrayItem("HTMLControl", typeof(ConfigControl))]
        public ArrayList HTMLControlList { get; set; }

        public WebConfig() { }
    }

    [Serializable]
    public class ConfigControl
    {
        [XmlAttribute("name")]
        public string ElementName { get; set; }

        [XmlAttribute("id")]
        public string ElementID { get; set; }

        [XmlAttribute("type")]
        public string ElementType { get; set; }

        [XmlAttribute("value")]
        public string ElementValue { get; set; }

        [XmlAttribute("formName")]
        public string FormName { get; set; }

        [XmlAttribute("formID")]
        public string FormID { get; set; }

        public ConfigControl() { }
    }        
} 
