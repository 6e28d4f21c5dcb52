/*
 * Models a list of feeds plus a selected feed as XML, and stores or restores it through a string,
 * a file, or a value under the current user's registry key. Every save and load path goes through
 * the private Serialize and DeSerialize methods, which use XmlSerializer. The registry methods
 * store and parse that same string form. Errors are logged and reported as a false result (or an
 * empty string) instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using sydeTix.Logger;
using Microsoft.Win32;

namespace iMobility.ViewModel
{
    /// <summary>
    /// Serializes with the URL as element text and the name as an attribute; inside the Items
    /// array, each entry is written as an RSSFeed element.
    /// </summary>
    [Serializable]
    [XmlRoot("RSSFeed")]
    public class RSSFeed
    {
        [XmlText]
        public String Url { get; set; }
        [XmlAttribute("Name")]
        public String Name { get; set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public RSSFeed() { }

        /// <summary>
        /// Convenience ctor.
        /// </summary>
        /// <param name="url">URI.</param>
        public RSSFeed(string url) { Url = url;}

        /// <summary>
        /// Convenience ctor.
        /// </summary>
        /// <param name="url">URI.</param>
        /// <param name="name">Name.</param>
        public RSSFeed(string url, string name) { Url = url; Name = name; }
    }

    [Serializable]
    [XmlRoot("RSSFeeds")]
    public class RSSFeeds
    {
        private static readonly IAppLog _log = new AppLog("", true);

        /// <summary>
        /// Written as its own element, not as a reference into Items, so after loading it is a
        /// separate object even when its values match an entry.
        /// </summary>
        [XmlElement("SelectedItem")]
        public RSSFeed SelectedItem { get; set; }

        /// <summary>
        /// Null until it is set or loaded; XmlArray wraps the entries in an Items element.
        /// </summary>
        [XmlArray("Items")]
        public List<RSSFeed> Items { get; set; }

        #region Serialize/DeSerialize

        /// <summary>
        /// Deserializes into a new instance and copies both properties only on success, so a failed
        /// load leaves this object unchanged.
        /// </summary>
        private bool DeSerialize(System.IO.TextReader reader)
        {
            RSSFeeds instance = null;
            try
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(RSSFeeds));
                instance = (RSSFeeds)serializer.Deserialize(reader);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            if (null != instance)
            {
                this.SelectedItem = instance.SelectedItem;
                this.Items = instance.Items;
                return true;
            }

            return false;
        }

        private bool Serialize(System.IO.TextWriter writer)
        {
            bool retVal = false;
            try
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(RSSFeeds));
                serializer.Serialize(writer, this);
                retVal = true;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Returns String.Empty when serialization fails.
        /// </summary>
        public String SaveToString()
        {
            var retVal = String.Empty;
            try
            {
                using (System.IO.StringWriter writer = new System.IO.StringWriter())
                {
                    if (Serialize(writer))
                    {
                        retVal = writer.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Null text makes the StringReader constructor throw ArgumentNullException, which is
        /// caught and returned as false.
        /// </summary>
        public bool LoadFromString(String text)
        {
            bool retVal = false;
            try
            {
                using (System.IO.StringReader reader = new System.IO.StringReader(text))
                {
                    retVal = DeSerialize(reader);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return retVal;
        }

        /// <summary>
        /// StreamWriter replaces any existing file, and disposing it flushes the XML to disk.
        /// </summary>
        public bool SaveToFile(String filename)
        {
            bool retVal = false;
            try
            {
                using (System.IO.TextWriter writer = new System.IO.StreamWriter(filename))
                {
                    retVal = Serialize(writer);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return retVal;
        }

        public bool LoadFromFile(String filename)
        {
            bool retVal = false;
            try
            {
                using (System.IO.TextReader reader = new System.IO.StreamReader(filename))
                {
                    retVal = DeSerialize(reader);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return retVal;
        }

        /// <summary>
        /// CreateSubKey opens the subkey for writing under the current user's hive, creating it if
        /// it is absent, and the value is stored as the XML string.
        /// </summary>
        public bool SaveToRegistry(String subKey, String name)
        {
            bool retVal = false;
            try
            {
                using (var regKey = Registry.CurrentUser.CreateSubKey(subKey))
                {
                    if (null != regKey)
                    {
                        string buffer = SaveToString();
                        regKey.SetValue(name, buffer);
                        retVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return retVal;
        }

        /// <summary>
        /// A missing subkey returns false; a missing value defaults to an empty string, which fails
        /// to deserialize and also gives false, and a value that is not a string makes the cast
        /// throw, which is caught.
        /// </summary>
        public bool LoadFromRegistry(String subKey, String name)
        {
            bool retVal = false;
            try
            {
                using (var regKey = Registry.CurrentUser.OpenSubKey(subKey))
                {
                    if (null != regKey)
                    {
                        var buffer = (string)regKey.GetValue(name, "");
                        retVal = LoadFromString(buffer);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return retVal;
        }

        #endregion
    }
}
