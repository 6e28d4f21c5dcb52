/*
 * Deserializes the profile's Engine.xml through a type tree that mirrors the element path Engine,
 * Connectivity, SupportedMedia, MobileBroadband, SMS and its Enabled attribute.
 * SMSEngineSettingHelper reads the file and reports the computed SMSEnabled flag. Its return value
 * separates a failed read from a setting that is simply off.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace iMobility.Util
{
    [Serializable]
    public class SMSClass
    {
        /// <summary>
        /// Maps the Enabled attribute as raw text, which SMSEnabled interprets.
        /// </summary>
        [XmlAttribute("Enabled")]
        public string Enabled { get; set; }
    }

    [Serializable]
    public struct MobileBroadbandClass
    {
        [XmlElement("SMS")]
        public SMSClass SMS { get; set; }
    }

    [Serializable]
    public struct SupportedMediaClass
    {
        [XmlElement("MobileBroadband")]
        public MobileBroadbandClass MobileBroadband { get; set; }
    }

    [Serializable]
    public struct ConnectivityClass
    {
        [XmlElement("SupportedMedia")]
        public SupportedMediaClass SupportedMedia { get; set; }
    }

    [Serializable]
    public class Engine
    {
        [XmlElement("Connectivity")]
        public ConnectivityClass Connectivity { get; set; }

        /// <summary>
        /// Only "yes" in any letter case counts: "YES" gives true, while "true" or a missing
        /// attribute gives false. A file without the SMS element leaves SMS null, so this getter
        /// throws, and ReadEngineSMSValue catches that as a failure.
        /// </summary>
        [XmlIgnore]
        public bool SMSEnabled
        {
            get
            {
                return
                    string.Equals(Connectivity.SupportedMedia.MobileBroadband.SMS.Enabled, "yes",
                                    StringComparison.OrdinalIgnoreCase);
            }
        }
    }


    public static class SMSEngineSettingHelper
    {
        private static readonly AppLog _log = new AppLog();

        /// <summary>
        /// On success it returns true with the flag in enabled. Any exception, such as a missing
        /// file or malformed XML, is logged and yields false with enabled false.
        /// </summary>
        public static bool ReadEngineSMSValue(out bool enabled)
        {
            try
            {
                var filePath = Path.Combine(Utils.GetActiveProfilePath(), "Engine.xml");
                using (var streamReader = SecuredXML.ReadXMLWithReader(filePath))
                {
                    var xmls = new XmlSerializer(typeof(Engine));
                    var engine = (Engine)xmls.Deserialize(streamReader);
                    enabled = engine.SMSEnabled;
                }   
                return true;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                enabled = false;
                return false;
            }
        }
    }

}
