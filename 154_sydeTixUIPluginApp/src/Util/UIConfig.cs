/*
 * Loads the UI configuration from XML into a single shared instance: a profile id and an optional
 * rebranding section with a window title and an icon file. DeSerialize parses into a temporary
 * object, and Init resets the shared instance, resolves the icon path against the active profile
 * folder and copies the parsed values in. Any parse failure leaves the defaults: an empty
 * ProfileID and no ReBrand.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.UIPluginApp.Util
{
    [Serializable]
    public class ReBrandConfig
    {
        public ReBrandConfig()
        {
            TitleText = string.Empty;
            WindowIcon = string.Empty;
        }

        // Title text for main window
        [XmlElement("TitleText")]
        public string TitleText { get; set; }

        /// <summary>
        /// Kept as a field so ResolvePaths can pass it by ref, which a property cannot be.
        /// </summary>
        [XmlIgnore]
        private string _WindowIcon;

        [XmlElement("WindowIcon")]
        public string WindowIcon
        {
            get
            {
                return _WindowIcon;
            }
            set
            {
                _WindowIcon = value;
            }
        }

        // produces a string representation of current value.
        public override string ToString()
        {
            System.Text.StringBuilder buf = new System.Text.StringBuilder();
            buf.AppendLine("{");
            buf.AppendLine(String.Format("TitleText : {0}", TitleText));
            buf.AppendLine(String.Format("WindowIcon : {0}", WindowIcon));
            buf.AppendLine("}");

            return buf.ToString();
        }

        /// <summary>
        /// Rewrites WindowIcon in place to a full path when the file exists under the active
        /// profile; otherwise it keeps the value as read.
        /// </summary>
        public void ResolvePaths()
        {
            UIConfigHelper.ResolvePath(ref _WindowIcon);
        }
    }

    [Serializable]
    public class UIConfig
    {
        /// <summary>
        /// The shared instance is only ever refilled by Init and never replaced, so references to
        /// Instance stay valid across reloads.
        /// </summary>
        static private readonly UIConfig _instance = new UIConfig();
        private UIConfig()
        {
            ProfileID = String.Empty;
            ReBrand = null;
        }

        /// <summary>
        /// ReBrand is copied by reference, so the shared instance holds the very ReBrandConfig
        /// parsed from XML.
        /// </summary>
        private void CloneFrom(UIConfig cfg)
        {
            ProfileID = cfg.ProfileID;
            ReBrand = cfg.ReBrand;
        }

        // Singleton instance of the Configuration
        public static UIConfig Instance { get { return _instance; } }
        // profile id
        [XmlElement("ProfileID")]
        public string ProfileID { get; set; }
        [XmlElement("ReBrand")]
        public ReBrandConfig ReBrand { get; set; }
        [XmlIgnore]
        public bool HasRebrand { get { return ReBrand != null; } }

        // produces a string representation of current value.
        public override string ToString()
        {
            System.Text.StringBuilder buf = new System.Text.StringBuilder();
            buf.AppendLine(String.Format("ProfileID : {0}", ProfileID));

            if (ReBrand != null)
            {
                buf.AppendFormat("ReBrand : {0}", ReBrand);
            }

            return buf.ToString();
        }

        /// <summary>
        /// When called with null, the fresh default object gives an empty ProfileID and a null
        /// ReBrand.
        /// </summary>
        private void Init(UIConfig cfg = null)
        {
            ProfileID = String.Empty;
            ReBrand = null;

            if (cfg == null)
            {
                cfg = new UIConfig();
            }

            if (cfg != null)
            {
                //resolve path if any
                if (cfg.HasRebrand)
                {
                    cfg.ReBrand.ResolvePaths();
                }
                CloneFrom(cfg);
            }
        }

        // deserialize a stream to this
        public void DeSerialize(Stream stream)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(UIConfig));
                UIConfig cfg = (UIConfig)serializer.Deserialize(stream);
                Init(cfg);
            }
            catch (Exception)
            {
                // Any failure during parsing, including bad XML, resets to the defaults rather
                // than keeping the previous values.
                Init();
            }
        }

        public void DeSerialize(TextReader reader)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(UIConfig));
                UIConfig cfg = (UIConfig)serializer.Deserialize(reader);
                Init(cfg);
            }
            catch (Exception)
            {
                Init();
            }
        }

        // load from file
        public void LoadFromFile(string filename)
        {
            try
            {
                // Errors from opening the file are swallowed and leave the current settings
                // untouched; parse errors are handled inside DeSerialize.
                using (TextReader reader = SecuredXML.ReadXMLWithReader(filename))
                {
                    this.DeSerialize(reader);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    class UIConfigHelper
    {
        /// <summary>
        /// Joins the name onto the active profile path and keeps the result only if that file
        /// exists; for example, logo.ico becomes the profile folder's logo.ico when present, and an
        /// empty name or a missing file leaves the value unchanged.
        /// </summary>
        public static void ResolvePath(ref string filename)
        {
            if (!string.IsNullOrEmpty(filename))
            {
                string tmpPath = Path.Combine(ActivePath.GetActiveProfilePath(), filename);
                if (File.Exists(tmpPath))
                {
                    filename = tmpPath;
                }
            }
        }
    }
}
