/*
 * Keeps lists of lowercase DBCC strings to discard, one set each for mobile broadband, WiFi and
 * Ethernet, and persists them in an XML file under the common user app-data LOGS folder.
 * Initialize sets the file path, empties all six lists and loads the file into the previous lists
 * through XmlSerializer and the DiscardableDBCCList, MediaTypeDBCCFilters and DBCC classes, which
 * describe the same layout that Save builds by hand. AddDBCCToCache and RemoveDBCCFromCache change
 * the current lists, and Contains checks current and previous together. Save writes the union of
 * both back and then empties every list. One shared instance, reached through GetInstance, holds
 * all this state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.Constants;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Root of the XML read by LoadCacheFile; XmlSerializer takes the root element name from the
    /// class name, which matches the DiscardableDBCCList element that Save writes.
    /// </summary>
    [Serializable]
    public class DiscardableDBCCList
    {
        /// <summary>
        /// Maps to a DBCCFilters wrapper element holding one MediaTypeDBCCFilters element per media
        /// type; the constructor sets an empty list, so the load loop has a list to walk even when
        /// the file has no sections.
        /// </summary>
        [XmlArray("DBCCFilters"), XmlArrayItem("MediaTypeDBCCFilters", typeof(MediaTypeDBCCFilters))]
        public List<MediaTypeDBCCFilters> MediaTypeDBCCFilters { get; set; }

        public DiscardableDBCCList()
        {
            this.MediaTypeDBCCFilters = new List<MediaTypeDBCCFilters>();
        }
    }

    /// <summary>
    /// One media type's section; LoadCacheFile matches MediaType case-insensitively against
    /// mobilebroadband, wifi and enet and skips any other value.
    /// </summary>
    [Serializable]
    public class MediaTypeDBCCFilters
    {
        [XmlAttribute("MediaType")]
        public string MediaType { get; set; }

        /// <summary>
        /// Kept as text rather than bool, so any value deserializes; only False in any letter case
        /// disables the filter, and a missing or other value leaves it enabled.
        /// </summary>
        [XmlAttribute("EnableFilter")]
        public string EnableFilter { get; set; }

        /// <summary>
        /// DBCCStrings wrapper whose DBCC child elements carry the strings; the constructor creates
        /// it empty.
        /// </summary>
        [XmlArray("DBCCStrings"), XmlArrayItem("DBCC", typeof(DBCC))]
        public List<DBCC> DBCCList { get; set; }

        public MediaTypeDBCCFilters()
        {
            DBCCList = new List<DBCC>();
        }
    }

    [Serializable]
    public class DBCC
    {
        /// <summary>
        /// Element text of a DBCC node, the same text Save writes through InnerText.
        /// </summary>
        [XmlText()]
        public string Value { get; set; }
    }

    public class DBCCDiscardList : IDBCCDiscardList
    {
        # region variables
        /// <summary>
        /// Single shared instance built when the class is first used; the constructor is private,
        /// so GetInstance is the only way to reach it.
        /// </summary>
        private static readonly IDBCCDiscardList _instance = new DBCCDiscardList();
        /// <summary>
        /// Set by Initialize; until then it is null, and both loading and saving fail inside their
        /// try blocks and only log.
        /// </summary>
        private string _configFileFullPath;
        /// <summary>
        /// Current lists, filled by AddDBCCToCache while running; entries are lowercased and never
        /// added twice.
        /// </summary>
        private readonly List<string> _mbCache = new List<string>();
        private readonly List<string> _wifiCache = new List<string>();
        private readonly List<string> _enetCache = new List<string>();
        /// <summary>
        /// Previous lists, filled by LoadCacheFile from the saved file, and only for media types
        /// whose filter is enabled at load time.
        /// </summary>
        private readonly List<string> _previousMBCache = new List<string>();
        private readonly List<string> _previousWiFiCache = new List<string>();
        private readonly List<string> _previousEnetCache = new List<string>();

        private readonly IAppLog _log = new AppLog("DBCCDiscardList: ", true);

        /// <summary>
        /// Start as true; only LoadCacheFile sets them to false and nothing in this class sets them
        /// back, so ClearCache and a later Initialize keep a disabled filter disabled.
        /// </summary>
        private bool _enableMBFilter = true;
        private bool _enableWiFiFilter = true;
        private bool _enableEnetFilter = true;
        # endregion

        # region constructor
        private DBCCDiscardList()
        {
        }
        # endregion

        # region properties
        public static IDBCCDiscardList GetInstance
        {
            get { return _instance; }
        }
        # endregion

        # region public methods
        /// <summary>
        /// Needs to run before Save, Contains, or the add and remove calls give meaningful results:
        /// it fixes the file path, drops all six lists and reloads the previous lists from disk.
        /// </summary>
        public void Initialize()
        {
            // Plain string concatenation with a backslash separator, giving the app-data path
            // followed by \LOGS\DBCCDiscardList.xml.
            _configFileFullPath = CurrentUserUtils.GetCommonUserAppDataPath() + @"\LOGS\DBCCDiscardList.xml";

            // Cleared before loading, so a second Initialize does not append the file's entries
            // onto lists left from an earlier load.
            ClearCache();
            LoadCacheFile();
        }

        private void ClearCache()
        {
            _mbCache.Clear();
            _wifiCache.Clear();
            _enetCache.Clear();
            _previousMBCache.Clear();
            _previousWiFiCache.Clear();
            _previousEnetCache.Clear();
        }

        /// <summary>
        /// Builds the XML by hand in the layout LoadCacheFile expects and overwrites the file.
        /// Afterwards it empties all lists even if writing failed, so Contains returns false for
        /// everything until Initialize loads the file again.
        /// </summary>
        public void Save()
        {
            try
            {
                # region construct xmldocument
                XmlDocument writer = new XmlDocument();

                //Create and Append XmlRoot
                XmlNode discardableDBCCList = writer.CreateElement("DiscardableDBCCList");

                //Create and Append XmlDBCCFilters
                XmlNode filters = writer.CreateElement("DBCCFilters");

                // The root is attached to the document before the filter sections are added under
                // it; an XmlDocument allows only one root element.
                writer.AppendChild(discardableDBCCList);
                discardableDBCCList.AppendChild(filters);

                XmlNode mbFilter = writer.CreateElement("MediaTypeDBCCFilters");

                XmlAttribute mbMediaTypeAttr = writer.CreateAttribute("MediaType");
                mbMediaTypeAttr.Value = "MobileBroadband";
                mbFilter.Attributes.Append(mbMediaTypeAttr);

                XmlAttribute mbEnableFilterAttr = writer.CreateAttribute("EnableFilter");

                // Written as lowercase true or false; LoadCacheFile acts only on false, compared
                // without regard to case.
                if (_enableMBFilter)
                {
                    mbEnableFilterAttr.Value = "true";
                }
                else
                {
                    mbEnableFilterAttr.Value = "false";
                }

                mbFilter.Attributes.Append(mbEnableFilterAttr);

                filters.AppendChild(mbFilter);

                XmlNode mbDBCCList = writer.CreateElement("DBCCStrings");
                mbFilter.AppendChild(mbDBCCList);

                // Previous entries go first in their loaded order, then current entries not
                // already among them, so the file holds the union without repeating a string found
                // in both lists. Example: previous [a, b] and current [b, c] write a, b, c.
                foreach (string mbStr in _previousMBCache)
                {
                    XmlNode mbDBCC = writer.CreateElement("DBCC");
                    mbDBCC.InnerText = mbStr;
                    mbDBCCList.AppendChild(mbDBCC);
                }

                foreach (string mbStr in _mbCache)
                {
                    if (!_previousMBCache.Contains(mbStr))
                    {
                        XmlNode mbDBCC = writer.CreateElement("DBCC");
                        mbDBCC.InnerText = mbStr;
                        mbDBCCList.AppendChild(mbDBCC);
                    }
                }


                XmlNode wifiFilter = writer.CreateElement("MediaTypeDBCCFilters");

                XmlAttribute wifiMediaTypeAttr = writer.CreateAttribute("MediaType");
                wifiMediaTypeAttr.Value = "WiFi";
                wifiFilter.Attributes.Append(wifiMediaTypeAttr);


                XmlAttribute wifiEnableFilterAttr = writer.CreateAttribute("EnableFilter");

                if (_enableWiFiFilter)
                {
                    wifiEnableFilterAttr.Value = "true";
                }
                else
                {
                    wifiEnableFilterAttr.Value = "false";
                }

                wifiFilter.Attributes.Append(wifiEnableFilterAttr);

                filters.AppendChild(wifiFilter);

                XmlNode wifiDBCCList = writer.CreateElement("DBCCStrings");
                wifiFilter.AppendChild(wifiDBCCList);

                // Same union as the mobile broadband section: previous WiFi entries first, then
                // current ones not already written.
                foreach (string wifiString in _previousWiFiCache)
                {
                    XmlNode wifiDBCC = writer.CreateElement("DBCC");
                    wifiDBCC.InnerText = wifiString;
                    wifiDBCCList.AppendChild(wifiDBCC);
                }

                foreach (string wifiString in _wifiCache)
                {
                    if (!_previousWiFiCache.Contains(wifiString))
                    {
                        XmlNode wifiDBCC = writer.CreateElement("DBCC");
                        wifiDBCC.InnerText = wifiString;
                        wifiDBCCList.AppendChild(wifiDBCC);
                    }
                }            


                XmlNode enetFilter = writer.CreateElement("MediaTypeDBCCFilters");

                XmlAttribute enetMediaTypeAttr = writer.CreateAttribute("MediaType");
                enetMediaTypeAttr.Value = "Enet";
                enetFilter.Attributes.Append(enetMediaTypeAttr);


                XmlAttribute enetEnableFilterAttr = writer.CreateAttribute("EnableFilter");

                if (_enableEnetFilter)
                {
                    enetEnableFilterAttr.Value = "true";
                }
                else
                {
                    enetEnableFilterAttr.Value = "false";
                }

                enetFilter.Attributes.Append(enetEnableFilterAttr);

                filters.AppendChild(enetFilter);

                XmlNode enetDBCCList = writer.CreateElement("DBCCStrings");
                enetFilter.AppendChild(enetDBCCList);

                // Same union again for Ethernet: previous entries, then current ones not already
                // written.
                foreach (string enetString in _previousEnetCache)
                {
                    XmlNode enetDBCC = writer.CreateElement("DBCC");
                    enetDBCC.InnerText = enetString;
                    enetDBCCList.AppendChild(enetDBCC);
                }

                foreach (string enetString in _enetCache)
                {
                    if (!_previousEnetCache.Contains(enetString))
                    {
                        XmlNode enetDBCC = writer.CreateElement("DBCC");
                        enetDBCC.InnerText = enetString;
                        enetDBCCList.AppendChild(enetDBCC);
                    }
                }
                # endregion

                // append is false, so each save overwrites the file with UTF-8 text; a missing
                // LOGS folder or a null path raises an exception that is only logged below.
                using (TextWriter textWriter = new StreamWriter(_configFileFullPath, false, Encoding.UTF8))
                {
                    writer.Save(textWriter);
                }
            }
            catch (Exception ex)
            {
                _log.Info("Exception while saving data. Details: {0}", ex.Message);
            }
            finally
            {
                // Runs on success and failure alike, leaving all six lists empty while the enable
                // flags keep their values.
                ClearCache();
            }
        }

        /// <summary>
        /// Reads the file written by Save and fills only the previous lists; a missing or malformed
        /// file throws inside the try, is logged, and leaves the lists as ClearCache left them.
        /// </summary>
        private void LoadCacheFile()
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(DiscardableDBCCList));
            FileStream fileStream = null;

            try
            {
                // FileShare.ReadWrite lets the file open even while another handle has it open for
                // writing.
                fileStream = new FileStream(_configFileFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                // A root element other than DiscardableDBCCList makes Deserialize throw
                // InvalidOperationException, which the catch below handles.
                DiscardableDBCCList list = (DiscardableDBCCList)xmlSerializer.Deserialize(fileStream);

                if (list != null)
                {
                    foreach (MediaTypeDBCCFilters mediaTypeFilter in list.MediaTypeDBCCFilters)
                    {
                        // A section with no MediaType attribute makes this Equals call throw,
                        // which ends the whole load; entries already added from earlier sections
                        // stay.
                        if (mediaTypeFilter.MediaType.Equals("mobilebroadband", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.Equals(mediaTypeFilter.EnableFilter, bool.FalseString, StringComparison.OrdinalIgnoreCase))
                            {
                                _enableMBFilter = false;
                            }

                            // When the filter is disabled its saved strings are not loaded, so
                            // Contains and AddDBCCToCache ignore that media type, and the next
                            // Save writes an empty list for it.
                            if (_enableMBFilter)
                            {
                                foreach (DBCC mbList in mediaTypeFilter.DBCCList)
                                {
                                    // Values are stored as read, without lowercasing; Contains
                                    // lowercases its argument before comparing, so a saved string
                                    // matches only if the file holds it in lowercase, as Save
                                    // writes it.
                                    _previousMBCache.Add(mbList.Value.ToString());
                                }
                            }
                        }
                        else if (mediaTypeFilter.MediaType.Equals("wifi", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.Equals(mediaTypeFilter.EnableFilter, bool.FalseString, StringComparison.OrdinalIgnoreCase))
                            {
                                _enableWiFiFilter = false;
                            }

                            if (_enableWiFiFilter)
                            {
                                foreach (DBCC wifiList in mediaTypeFilter.DBCCList)
                                {
                                    _previousWiFiCache.Add(wifiList.Value.ToString());
                                }
                            }
                        }
                        else if (mediaTypeFilter.MediaType.Equals("enet", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.Equals(mediaTypeFilter.EnableFilter, bool.FalseString, StringComparison.OrdinalIgnoreCase))
                            {
                                _enableEnetFilter = false;
                            }

                            if (_enableEnetFilter)
                            {
                                foreach (DBCC enetList in mediaTypeFilter.DBCCList)
                                {
                                    _previousEnetCache.Add(enetList.Value.ToString());
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _log.Info("Exception while loading data. Details: {0}", ex.Message);
            }
            finally
            {
                // Closes the stream on every path, including a failed deserialization.
                if (fileStream != null)
                {
                    fileStream.Close();
                    fileStream = null;
                }
            }
        }

        /// <summary>
        /// Removes the lowercased string from both the current and the previous list of the given
        /// media type, so it no longer matches and is not written by the next Save. A null dbcc
        /// throws at ToLower and is only logged; an unknown media type does nothing.
        /// </summary>
        public void RemoveDBCCFromCache(EnumMediaType mediatype, string dbcc)
        {
            try
            {
                dbcc = dbcc.ToLower();
                
                if (EnumMediaType.MobileData == mediatype)
                {
                    if (_mbCache.Contains(dbcc))
                    {
                        _log.Info("Removing following DBCC from MB ignore cache: {0}", dbcc);
                        lock (_mbCache)
                        {
                            // Remove deletes only the first match; the checks in AddDBCCToCache
                            // keep the current list free of duplicates.
                            _mbCache.Remove(dbcc);
                        }
                    }

                    if (_previousMBCache.Contains(dbcc))
                    {
                        _log.Info("Removing following DBCC from Previous MB ignore cache: {0}", dbcc);
                        _previousMBCache.Remove(dbcc);
                    }
                }
                else if (EnumMediaType.WiFi == mediatype)
                {
                    if (_wifiCache.Contains(dbcc))
                    {
                        _log.Info("Removing following DBCC from WiFi ignore cache: {0}", dbcc);
                        lock (_wifiCache)
                        {
                            _wifiCache.Remove(dbcc);
                        }
                    }

                    if (_previousWiFiCache.Contains(dbcc))
                    {
                        _log.Info("Removing following DBCC from Previous WiFi ignore cache: {0}", dbcc);
                        _previousWiFiCache.Remove(dbcc);
                    }
                }
                else if (EnumMediaType.Ethernet == mediatype)
                {
                    if (_enetCache.Contains(dbcc))
                    {
                        _log.Info("Removing following DBCC from Ethernet ignore cache: {0}", dbcc);
                        lock (_enetCache)
                        {
                            _enetCache.Remove(dbcc);
                        }
                    }

                    if (_previousEnetCache.Contains(dbcc))
                    {
                        _log.Info("Removing following DBCC from Previous Ethernet ignore cache: {0}", dbcc);
                        _previousEnetCache.Remove(dbcc);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info("Exception while removing from cache. Details: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Adds the lowercased string to the current list of the given media type, unless that
        /// type's filter is disabled or the string is already there. Example: adding ABC and then
        /// abc to WiFi stores abc once.
        /// </summary>
        public void AddDBCCToCache(EnumMediaType mediatype, string dbcc)
        {
            try
            {
                dbcc = dbcc.ToLower();

                if (EnumMediaType.MobileData == mediatype)
                {
                    if (_enableMBFilter && !_mbCache.Contains(dbcc))
                    {
                        _log.Info("Adding following DBCC to MB ignore cache: {0}", dbcc);
                        lock (_mbCache)
                        {
                            _mbCache.Add(dbcc);
                        }
                    }
                }
                else if (EnumMediaType.WiFi == mediatype)
                {
                    if (_enableWiFiFilter && !_wifiCache.Contains(dbcc))
                    {
                        _log.Info("Adding following DBCC to WiFi ignore cache: {0}", dbcc);
                        lock (_wifiCache)
                        {
                            _wifiCache.Add(dbcc);
                        }
                    }
                }
                else if (EnumMediaType.Ethernet == mediatype)
                {
                    if (_enableEnetFilter && !_enetCache.Contains(dbcc))
                    {
                        _log.Info("Adding following DBCC to Ethernet ignore cache: {0}", dbcc);
                        lock (_enetCache)
                        {
                            _enetCache.Add(dbcc);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info("Exception while adding to cache. Details: {0}", ex.Message);
            }
        }

        /// <summary>
        /// True only when the media type's filter is enabled and the lowercased string is in its
        /// current or previous list; a null string, an unknown media type or a disabled filter all
        /// give false.
        /// </summary>
        public bool Contains(EnumMediaType mediatype, string dbcc)
        {
            try
            {
                dbcc = dbcc.ToLower();

                if (EnumMediaType.MobileData == mediatype)
                {
                    if (_enableMBFilter && (_mbCache.Contains(dbcc) || _previousMBCache.Contains(dbcc)))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (EnumMediaType.WiFi == mediatype)
                {
                    if (_enableWiFiFilter && (_wifiCache.Contains(dbcc) || _previousWiFiCache.Contains(dbcc)))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (EnumMediaType.Ethernet == mediatype)
                {
                    if (_enableEnetFilter && (_enetCache.Contains(dbcc) || _previousEnetCache.Contains(dbcc)))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

                // Reached only for a media type other than the three handled above.
                return false;
            }
            catch (Exception ex)
            {
                _log.Info("Exception in Contains(). Details: {0}", ex.Message);
                // Any error is reported the same way as a string that is not in the list.
                return false;
            }
        }
        # endregion
    }

}
