using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.Logger;


namespace sydeTix.Migrator
{
    /// <summary>
    /// UIConfig class. This is a Singleton
    /// It provides:
    /// 
    /// - management of rebranding functionality
    /// </summary>
    [Serializable]
    public class UIConfig
    {
        /// <summary>
        /// Created lazily on first access to Instance.
        /// </summary>
        private static UIConfig _instance = null;

        // Singleton should have private constructor
        private UIConfig()
        {
            //start off with an empty ReBrand
            ReBrand = null;
        }

        /// <summary>
        /// Takes over cfg's ReBrand object itself, not a copy.
        /// </summary>
        private void CloneFrom(UIConfig cfg)
        {
            //update our ReBrand 
            ReBrand = cfg.ReBrand;
        }

        /// <summary>
        /// Property to get the singleton for the UIConfig
        /// This should be carefully used since most operations
        /// will end up being performed on owned profile directories
        /// </summary>
        public static UIConfig Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UIConfig();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Contains the "optional" co-brand information for the App
        /// </summary>
        [XmlElement("ReBrand")]
        public ReBrandConfig ReBrand
        {
            get;
            set;
        }

        /// <summary>
        /// does this UIConfig contain a re-brand specification?
        /// </summary>
        [XmlIgnore]
        public bool HasRebrand
        {
            get { return (ReBrand != null); }
        }

        /// <summary>
        /// ToString function override to dump content
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            if (ReBrand != null)
            {
                sb.Append(string.Format("ReBrand : {0}", ReBrand.ToString()));
            }
            return sb.ToString();
        }

        /// <summary>
        /// A null cfg becomes a fresh instance, so ReBrand ends up null and HasRebrand false. Icon
        /// paths are resolved against the active profile at load time, before they are taken over.
        /// </summary>
        private void Init(UIConfig cfg = null)
        {
            if (cfg == null)
            {
                cfg = new UIConfig();
            }

            if (cfg != null)
            {
                // resolve any paths to Icons
                if (cfg.HasRebrand)
                {
                    cfg.ReBrand.ResolvePaths();
                }
                CloneFrom(cfg);
            }
        }

        /// <summary>
        /// Deserialize the input stream into a UIConfig instance. If there
        /// is an issue during deserialization, we need to honor the prior values and
        /// keep foward progress.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public void DeSerialize(Stream stream)
        {
            try
            {
                //If the xml fails to deserialize, don't toss the old profile (don't toss the family baby with the bathwater)
                XmlSerializer serializer = new XmlSerializer(typeof(UIConfig));
                var deserializedProfile = serializer.Deserialize(stream) as UIConfig;
                Init(deserializedProfile);
            }
            catch (Exception)
            {
                Init();
            }
        }

        /// <summary>
        /// Same as the Stream overload, but reads from text.
        /// </summary>
        public void DeSerialize(TextReader reader)
        {
            try
            {
                //If the xml fails to deserialize, don't toss the old profile (don't toss the family baby with the bathwater)
                XmlSerializer serializer = new XmlSerializer(typeof(UIConfig));
                var deserializedProfile = serializer.Deserialize(reader) as UIConfig;
                Init(deserializedProfile);
            }
            catch (Exception)
            {
                Init();
            }
        }

        #region from xmlstring
        private void LoadFromString(string text)
        {
            //If we fail to load a valid profile from the string, keep the long-standing old profile vs loading a crappy, incomplete new one
            try
            {
                //deserialize the profile from the memory buffer
                byte[] headerByteArray = null;
                // The string is written as UTF-8 and rewound so the serializer starts at the first
                // byte.
                MemoryStream ms = new MemoryStream();
                headerByteArray = Encoding.UTF8.GetBytes(text);
                ms.Write(headerByteArray, 0, headerByteArray.Length);
                ms.Seek(0, SeekOrigin.Begin);

                //Init using this deserialized memory buffer
                DeSerialize(ms);

                //Cleanup
                ms.Close();
            }
            catch (Exception)
            {
            }
        }
        private void LoadFromString(System.Text.StringBuilder sb)
        {
            if (sb == null)
            {
                return;
            }

            //If we fail to load a valid profile from the string, keep the long-standing old profile vs loading a crappy, incomplete new one
            LoadFromString(sb.ToString());
        }
        #endregion

        #region from a file on disk
        /// <summary>
        /// Attempts to Load the profile from a file on disk and Init this instance
        /// </summary>
        /// <param name="filename"></param>
        public void LoadFromFile(string filename)
        {
            // If the reader cannot be created, the error is swallowed and DeSerialize is never
            // reached, so the current ReBrand stays unchanged.
            try
            {
                using (var reader = sydeTix.galroLor.SecuredXML.ReadXMLWithReader(filename, default(sydeTix.galroLor.SecuredXML.UnSecureOption)))
                {
                    DeSerialize(reader);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Write the file back down to disk
        /// </summary>
        /// <param name="filename"></param>
        public void SaveToFile(string filename)
        {
            // Unlike the load methods, errors here reach the caller. StreamWriter overwrites an
            // existing file. HasRebrand is not written.
            XmlSerializer serializer = new XmlSerializer(typeof(UIConfig));
            TextWriter textWriter = new StreamWriter(filename);
            serializer.Serialize(textWriter, this);
            textWriter.Close();
        }
        #endregion
    }

    /// <summary>
    /// Helper class for UIConfig
    /// </summary>
    internal class UIConfigHelper
    {
        /// <summary>
        /// resolve the filename to be relevant to the active profile directory.
        /// This will help handle any icon coming from ics, or an MCP.
        /// </summary>
        /// <param name="filename"></param>
        public static void ResolvePath(ref string filename)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                string sProfileDir = sydeTix.galroLor.ActivePath.GetActiveProfilePath();
                string fname = System.IO.Path.Combine(sProfileDir, filename);
                if (File.Exists(fname))
                {
                    filename = fname;
                }
            }
        }
    }
}
