/*
 * Maps skin keys to skin DLL filenames as an XML-serializable list of key/value pairs. An indexer
 * handles lookup and update, and helpers serialize to a string and deserialize from a string or a
 * file. The class never fills Items except in Init, whose calls are dropped from builds without
 * DEBUG. Items must therefore come from deserialization or be set before the indexer is used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace iMobility.Util
{
    /// <summary>
    /// Container class for UISkinMap objects
    /// </summary>
    [Serializable]
    public class UISkinMap
    {
        /// <summary>
        /// Key and Value are written as XML attributes on each item element rather than as child
        /// elements.
        /// </summary>
        [XmlAttribute]
        public string Key { get; set; }
        [XmlAttribute]
        public string Value { get; set; }

        public override string ToString() { return Key; }
    }

    /// <summary>
    /// Container class for UISkinMaps objects
    /// </summary>
    [Serializable]
    public class UISkinDictionary
    {
        public List<UISkinMap> Items { get; set; }

        /// <summary>
        /// Init UISkinDictionary. 
        /// WARNING: Just an initial value only, nothing more
        /// </summary>
        [Conditional("DEBUG")]
        public void Init()
        {
            Items =
            new List<UISkinMap>
            {
                new UISkinMap() { Key="ClassicCarrier", Value="sydeTix.OM1.Skin.Carrier.dll" },
                new UISkinMap() { Key="ClassicEnterprise", Value="sydeTix.OM1.Skin.Enterprise.dll" },
                new UISkinMap() { Key="Enterprise", Value="sydeTix.OM2.Skin.Enterprise.dll" },
            };
        }

        private static readonly sydeTix.Logger.IAppLog _log = new sydeTix.Logger.AppLog("", /* isGUIApp_ */ true);

        /// <summary>
        /// Get skin dll filename
        /// </summary>
        public string this[string key]
        {
            get
            {
                // A linear scan returns the first entry with a matching key, so later duplicates
                // cannot be reached. A missing key yields String.Empty, which callers cannot tell
                // apart from an entry whose value is empty.
                UISkinMap map = Items.Find(o => { return o.Key == key; });
                if (map == null)
                    return String.Empty;

                return map.Value;
            }

            set
            {
                // The key must already exist, because the setter never adds entries. For a missing
                // key FindIndex returns -1, and both RemoveAt and Items[idx] then throw
                // ArgumentOutOfRangeException.
                int idx = Items.FindIndex(o => { return o.Key == key; });

                // Assigning null removes the entry instead of storing a null value.
                if (value == null)
                    Items.RemoveAt(idx);
                else
                    Items[idx].Value = value;
            }
        }

        /// <summary>
        /// Serialize UISkinDictionary object
        /// </summary>
        public override string ToString()
        {
            // This empty string is returned only when serialization throws; success returns from
            // inside the using block.
            string src = string.Empty;

            try
            {

                using (StringWriter str = new StringWriter())
                {
                    XmlSerializer x = new XmlSerializer(typeof(UISkinDictionary));
                    x.Serialize(str, this);

                    return str.ToString();
                }
            }
            catch (System.Exception ex)
            {
                _log.Error(ex);
                sydeTix.Logger.Logic.Fail(ex.Message);
                return src;
            }
        }

        /// <summary>
        /// Deserialize UISkinDictionary object
        /// </summary>
        public static UISkinDictionary FromString(string src)
        {
            try
            {
                using (TextReader tr = new StringReader(src))
                {
                    XmlSerializer x = new XmlSerializer(typeof(UISkinDictionary));
                    return (UISkinDictionary)x.Deserialize(tr);
                }
            }
            catch (System.Exception ex)
            {
                _log.Error(ex);
                sydeTix.Logger.Logic.Fail(ex.Message);
                // Malformed or null input is logged, reported through Logic.Fail and, if that
                // returns, answered with null.
                return null;
            }
        }

        /// <summary>
        /// Deserialize UISkinDictionary object
        /// </summary>
        public static UISkinDictionary FromFile(string filename)
        {
            UISkinDictionary dict = null;

            try
            {
                // A missing file returns null without any logging, unlike a parse failure, which
                // is logged and reported.
                if (File.Exists(filename))
                {
                    // The file is read through SecuredXML with UnSecureOption.None before the
                    // XmlSerializer parses the resulting reader.
                    using (TextReader tr = sydeTix.galroLor.SecuredXML.ReadXMLWithReader(filename, sydeTix.galroLor.SecuredXML.UnSecureOption.None))
                    {
                        XmlSerializer x = new XmlSerializer(typeof(UISkinDictionary));
                        dict = (UISkinDictionary)x.Deserialize(tr);
                    }
                }
            }
            catch (System.Exception ex)
            {
                _log.Error(ex);
                sydeTix.Logger.Logic.Fail(ex.Message);
            }

            return dict;
        }
    }
}
