/*
 * Keeps an in-memory map from MAC address to SSID, loaded from an XML file under the common
 * app-data path and written back only after a new entry has been added. Initialize must run first
 * so the file's entries are in the map. AddNetworkToCache adds entries and marks the store as
 * changed, and Save then rewrites the whole file with one AccessPointInfo element per entry.
 * GetMacSSIDCache hands out the live dictionary, so edits made through it do not mark the store as
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using sydeTix.Logger;
using sydeTix.XMLConfig.WiFiLocalConfig;
using sydeTix.galroLor;

namespace sydeTix.WiFi
{
    class LocalConfigStore
    {
        /// <summary>
        /// The file name is a constant, so it is already set when this instance field initializer
        /// runs, even though it is declared below.
        /// </summary>
        private readonly string _configFileFullPath = Path.Combine(CurrentUserUtils.GetCommonUserAppDataPath(), _configFileName);
        private const string _configFileName = "telleNix-Dat.xml";
        private Dictionary<string, string> _cache = new Dictionary<string, string>();
        /// <summary>
        /// Set only by a successful AddNetworkToCache and never cleared, so once one entry is added
        /// every later Save rewrites the file.
        /// </summary>
        private bool _saveToConfigFile = false;
        private readonly IAppLog _log;

        public LocalConfigStore(IAppLog log)
        {
            _log = log;
        }

        public void Initialize()
        {
            LoadCacheFile();
        }

        public void Save()
        {
            if (_saveToConfigFile == false)
            {
                return;
            }

            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            System.Xml.XmlNode root = xmlDoc.CreateElement("telleNixLocalConfig");
            System.Xml.XmlNode cacheNode = xmlDoc.CreateElement("NBCache");

            xmlDoc.AppendChild(root);
            root.AppendChild(cacheNode);

            try
            {
                foreach (KeyValuePair<string, string> kvp in _cache)
                {
                    System.Xml.XmlNode APNode = xmlDoc.CreateElement("AccessPointInfo");
                    System.Xml.XmlAttribute macAttribute = xmlDoc.CreateAttribute("MAC");
                    System.Xml.XmlAttribute SSIDAttribute = xmlDoc.CreateAttribute("SSID");
                    macAttribute.Value = kvp.Key;
                    SSIDAttribute.Value = kvp.Value;
                    APNode.Attributes.Append(macAttribute);
                    APNode.Attributes.Append(SSIDAttribute);
                    cacheNode.AppendChild(APNode);
                }
                // Opened with append set to false, so the file is replaced rather than extended; a
                // failure while building nodes or writing is logged and the in-memory cache stays
                // unchanged.
                using (TextWriter writer = new StreamWriter(_configFileFullPath, false, Encoding.UTF8))
                {
                    xmlDoc.Save(writer);
                    writer.Close();
                }
            }
            catch (Exception e)
            {
                _log.Error("Error saving MAC-SSID cache to file...");
                _log.Error(e);
            }
        }


        private void LoadCacheFile()
        {
            try
            {
                // Any exception from reading the file or from Add is swallowed; a duplicate MAC in
                // the file makes Add throw, which ends the load at that entry but keeps the
                // entries read before it.
                telleNixLocalConfig telleNixLocalConfig = WiFiLocalConfig.GetCacheConfig(_configFileFullPath);
                if (telleNixLocalConfig != null)
                {
                    foreach (AccessPointInfo apInfo in telleNixLocalConfig.AccessPointList)
                    {
                        _cache.Add(apInfo.MAC, apInfo.SSID);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the dictionary itself, not a copy, so changes made through it reach the file
        /// only if a later AddNetworkToCache sets the change flag.
        /// </summary>
        public Dictionary<string, string> GetMacSSIDCache()
        {
            return _cache;
        }

        public void AddNetworkToCache(string macAddress, string ssid)
        {
            try
            {
                // Dictionary.Add throws on a key that is already present, so a known MAC keeps its
                // first SSID and the store is not marked as changed.
                _cache.Add(macAddress, ssid);
                _saveToConfigFile = true;
            }
            catch (Exception)
            {
            }
        }
    }
}
