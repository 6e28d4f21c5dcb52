namespace iMobility.Util {
    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;
    using System.IO;
    using sydeTix.Logger;
    using sydeTix.galroLor;
    using System.Text;

    /// <summary>
    /// Loads a UIConfig from a XML configuration file.
    /// </summary>
    [Serializable]
    public class UIConfig : ICloneable {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly IAppLog _log    = new AppLog("`UIConfig:", true);

        /// <summary>
        /// Singleton.
        /// </summary>
        private static readonly UIConfig _instance = new UIConfig();

        /// <summary>
        /// Default Ctor.
        /// </summary>
        private UIConfig() {
            // The private constructor keeps Instance the only shared object. XmlSerializer can
            // still create separate instances through it during deserialization.
            this.ProfileID          = String.Empty;
            // The tutorial is on by default. Init turns it off when no tutorial file can be found.
            this.IsTutorialEnabled  = true;
            this.SearchUri          = String.Empty;
        }

        /// <summary>
        /// Access to singleton instance.
        /// </summary>
        public static UIConfig Instance {
            get { return _instance; }
        }

        /// <summary>
        /// ProfileID.
        /// </summary>
        [XmlElement("ProfileID")]
        public string ProfileID { get; set; }

        /// <summary>
        /// IsCarrierLayout.
        /// </summary>
        [XmlElement("IsCarrierLayout")]
        public bool IsCarrierLayout { get; set; }

        /// <summary>
        /// IsTutorialEnabled.
        /// </summary>
        [XmlElement("IsTutorialEnabled")]
        public bool IsTutorialEnabled { get; set; }

        /// <summary>
        /// CustomTutorial.
        /// </summary>
        [XmlElement("CustomTutorial")]
        public string CustomTutorial { get; set; }

        /// <summary>
        /// RSSUri.
        /// </summary>
        [XmlElement("RSSUri")]
        public RSSUriConfig RSSUri { get; set; }

        /// <summary>
        /// SMSPanelConfig.
        /// </summary>
        [XmlElement("SMSPanel")]
        public SMSPanelConfig SMSPanel { get; set; }

        /// <summary>
        /// SearchUri.
        /// </summary>
        [XmlElement("SearchUri")]
        public string SearchUri { get; set; }

        /// <summary>
        /// AppToolbar.
        /// </summary>
        [XmlElement("IsAppToolbarEnabled")]
        public AppToolbarConfig IsAppToolbarEnabled { get; set; }

        /// <summary>
        /// InternetLinks.
        /// </summary>
        [XmlArray("InternetLinks")]
        public List<InternetLink> InternetLinks { get; set; }

        /// <summary>
        /// ReBrand.
        /// </summary>
        [XmlElement("ReBrand")]
        public ReBrandConfig ReBrand { get; set; }

        /// <summary>
        /// SkinType.
        /// </summary>
        [XmlElement("SkinType")]
        public string SkinType { get; set; }

        /// <summary>
        /// Returns true if an RSS URI is defined.
        /// </summary>
        [XmlIgnore]
        public bool HasRSSUri {
            // An RSSUri element with empty text counts as having no feed.
            get { return this.RSSUri != null && !String.IsNullOrEmpty(this.RSSUri.Value); }
        }

        /// <summary>
        /// Returns true if a search URI is defined.
        /// </summary>
        [XmlIgnore]
        public bool HasSearchUri {
            get { return !String.IsNullOrEmpty(this.SearchUri); }
        }

        /// <summary>
        /// App toolbar.
        /// </summary>
        [XmlIgnore]
        public bool HasAppToolbar {
            get {
                // The element must be present and its text must be true. The attributes alone do
                // not enable the toolbar.
                return this.IsAppToolbarEnabled != null && this.IsAppToolbarEnabled.Value;
            }
        }

        /// <summary>
        /// Returns true if custom colors or images are defined.
        /// </summary>
        [XmlIgnore]
        public bool HasRebrand {
            get { return this.ReBrand != null; }
        }

        /// <summary>
        /// Returns true if SMS Panel customization is defined.
        /// </summary>
        [XmlIgnore]
        public bool HasSMSPanelBrand {
            get { return this.SMSPanel != null; }
        }

        /// <summary>
        /// Returns the full path of the video tutorial.
        /// </summary>
        [XmlIgnore]
        public string TutorialFilename {
            get {
                // Lookup order: the locale folder named by the UI language, then the assembly
                // folder. An existing CustomTutorial file overrides both. The returned path may
                // not exist.
                string localeDir    = Path.Combine(App.AssemblyDir, UISettings.Instance.Language);
                string filename     = Path.Combine(localeDir, "Open_Mobile_tutorial.exe");
                if (!File.Exists(filename)) {
                    filename        = Path.Combine(App.AssemblyDir, "Open_Mobile_tutorial.exe");
                }
                // This reads this instance's CustomTutorial, so a freshly deserialized config, as
                // in Init, uses its own override.
                if (!String.IsNullOrEmpty(this.CustomTutorial) && File.Exists(this.CustomTutorial)) {
                    filename        = this.CustomTutorial;
                }
                return filename;
            }
        }
        
        /// <summary>
        /// Converts to a multi-line string.
        /// </summary>
        /// <returns>This instance as a string.</returns>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("UIConfig :\n{");
            sb.AppendLine(String.Format("  ProfileID : {0}",                this.ProfileID));
            sb.AppendLine(String.Format("  IsCarrierLayout : {0}",          this.IsCarrierLayout));
            sb.AppendLine(String.Format("  IsTutorialEnabled : {0}",        this.IsTutorialEnabled));
            sb.AppendLine(String.Format("  CustomTutorial : {0}",           this.CustomTutorial));
            // This calls TutorialFilename, which touches the file system and the language setting.
            sb.AppendLine(String.Format("  TutorialFilename : {0}",         this.TutorialFilename));
            sb.AppendLine(String.Format("  RSSUri : {0}",                   this.RSSUri != null ? this.RSSUri.ToString() : "null"));
            sb.AppendLine(String.Format("  SMSPanel : {0}",                 this.SMSPanel != null ? this.SMSPanel.ToString() : "null"));
            sb.AppendLine(String.Format("  SearchUri : {0}",                this.SearchUri));
            sb.AppendLine(String.Format("  IsAppToolbarEnabled : {0}",      this.IsAppToolbarEnabled != null ? IsAppToolbarEnabled.ToString() : "null"));
            if (this.InternetLinks != null) {
                sb.AppendLine("  InternetLinks :\n  {");
                foreach (InternetLink obj in this.InternetLinks) {
                    sb.AppendFormat("    {0}\n", obj);
                }
                sb.AppendLine("  }");
            }  else {
                sb.AppendLine("  InternetLinks : null");
            }
            sb.AppendLine(String.Format("  SkinType : {0}",                 this.SkinType));
            // Append is used here because ReBrand.ToString already ends with a line break.
            sb.Append(String.Format("  ReBrand : {0}",                       this.ReBrand != null ? this.ReBrand.ToString() : "null"));
            sb.AppendLine("}");
            return sb.ToString();
        }

        /// <summary>
        /// Initializes this instance to default values.
        /// </summary>
        public void Init() {
            // Resets to defaults by running a fresh instance through the same resolve-and-copy
            // path used by a load, so IsTutorialEnabled is also rechecked against the disk.
            Init(new UIConfig());
        }

        /// <summary>
        /// Initializes this instance to default values.
        /// </summary>
        /// <param name="cfg">A UIConfig instance.</param>
        private void Init(UIConfig cfg) {
            // Cleared first, so that CloneFrom below sets the final values.
            this.ProfileID          = String.Empty;
            this.ReBrand            = null;
            if (cfg != null) {
                // Any failure while resolving is logged and the partly prepared cfg is still
                // copied in, so a bad path never blocks loading.
                try {
                    if (cfg.HasRebrand) {
                        // Paths are resolved on the incoming object before copying, so this
                        // instance only ever holds resolved values.
                        cfg.ReBrand.ResolvePaths();
                    }
                    cfg.SearchUri = UIConfigHelper.ResolvePath(cfg.SearchUri);
                    cfg.CustomTutorial = UIConfigHelper.ResolvePath(cfg.CustomTutorial);
                    // A missing InternetLinks element becomes an empty list, so callers after a
                    // load never see null links.
                    if (cfg.InternetLinks == null) {
                        cfg.InternetLinks = new List<InternetLink>();
                    }
                    if (cfg.InternetLinks != null && cfg.InternetLinks.Count > 0) {
                        // Links lacking a Name or Url are dropped. The count is logged, for
                        // example 2 bad of 5 leaves 3.
                        int removed = cfg.InternetLinks.RemoveAll(o => {
                            return String.IsNullOrEmpty(o.Name) || String.IsNullOrEmpty(o.Url);
                        });
                        if (removed > 0) {
                            _log.Error("UIConfig Error: {0} internet links with a Name or Url that is null or empty found.", removed);
                        }
                        foreach (InternetLink link in cfg.InternetLinks) {
                            link.Icon = UIConfigHelper.ResolvePath(link.Icon);
                        }
                    }
                    // TutorialFilename may return a path that does not exist, so the flag is
                    // forced off to stop the UI offering a missing file.
                    if (!File.Exists(cfg.TutorialFilename)) {
                        cfg.IsTutorialEnabled = false;
                    }
                } catch (Exception ex) {
                    _log.Error(ex);
                }
                CloneFrom(cfg);
            }
        }

        /// <summary>
        /// DeSerializes this instance from the specified stream.
        /// </summary>
        /// <param name="stream">Source stream.</param>
        public void DeSerialize(Stream stream) {
            try {
                XmlSerializer serializer = new XmlSerializer(typeof(UIConfig));
                // DTDs are ignored and there is no resolver, so a profile cannot pull in external
                // entities or files.
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (XmlReader xml = XmlReader.Create(stream, settings)) {
                    UIConfig config = (UIConfig)serializer.Deserialize(xml);
                    // The deserialized object is only a source of values. The singleton keeps its
                    // identity and receives copies.
                    this.Init(config);
                }
            } catch (Exception ex) {
                _log.Error(ex);
                // On malformed XML the instance is reset to defaults rather than kept half-loaded.
                this.Init();
            }
        }

        private void DeSerialize(TextReader reader) {
            try {
                XmlSerializer serializer = new XmlSerializer(typeof(UIConfig));
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (XmlReader xml = XmlReader.Create(reader, settings)) {
                    UIConfig config = (UIConfig)serializer.Deserialize(xml);
                    this.Init(config);
                }
            } catch (Exception ex) {
                _log.Error(ex);
                this.Init();
            }
        }

        /// <summary>
        /// Loads this instance from the specified text.
        /// </summary>
        /// <param name="text">UIConfig XML text.</param>
        public void LoadFromString(String text) {
            try {
                using (StringReader reader = new StringReader(text)) {
                    // The text is read as characters, so the encoding named in the XML
                    // declaration does not apply.
                    this.DeSerialize(reader);
                }
            } catch (Exception ex) {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Loads this instance from the specified text.
        /// </summary>
        /// <param name="sb">UIConfig XML text.</param>
        public void LoadFromString(StringBuilder sb) {
            if (sb != null) {
                // A null builder is ignored and leaves the current settings untouched.
                this.LoadFromString(sb.ToString());
            }
        }

        /// <summary>
        /// Loads this instance from the specified document.
        /// </summary>
        /// <param name="filename">UIConfig XML file.</param>
        public void LoadFromFile(string filename) {
            try {
                // Unlike DeSerialize, a failure to open the file is only logged and does not reset
                // to defaults.
                using (TextReader reader = sydeTix.galroLor.SecuredXML.ReadXMLWithReader(filename)) {
                    this.DeSerialize(reader);
                }
            } catch (Exception ex) {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Saves to the specified file.
        /// </summary>
        /// <param name="filename">Output file.</param>
        public void SaveToFile(string filename) {
            // Exceptions are not caught here, so an I/O failure reaches the caller. The file is
            // overwritten.
            XmlSerializer serializer = new XmlSerializer(typeof(UIConfig));
            using (TextWriter writer = new StreamWriter(filename)) {
                serializer.Serialize(writer, this);
            }
        }

        public object Clone() {
            // MemberwiseClone first, then CloneFrom replaces the shared nested objects with
            // copies.
            UIConfig clone = (UIConfig)this.MemberwiseClone();
            clone.CloneFrom(this);
            return clone;
        }

        /// <summary>
        /// Clones from the specified instance.
        /// </summary>
        /// <param name="cfg">Supplies the values for cloning this instance.</param>
        private void CloneFrom(UIConfig cfg) {
            this.ProfileID          = cfg.ProfileID;
            this.IsCarrierLayout    = cfg.IsCarrierLayout;
            this.IsTutorialEnabled  = cfg.IsTutorialEnabled;
            this.CustomTutorial     = cfg.CustomTutorial;
            this.RSSUri             = UIConfigHelper.TryClone<RSSUriConfig>(cfg.RSSUri);
            this.SMSPanel           = UIConfigHelper.TryClone<SMSPanelConfig>(cfg.SMSPanel);
            this.SearchUri          = cfg.SearchUri;
            this.IsAppToolbarEnabled= UIConfigHelper.TryClone<AppToolbarConfig>(cfg.IsAppToolbarEnabled);
            this.ReBrand            = UIConfigHelper.TryClone<ReBrandConfig>(cfg.ReBrand);
            // A new list is made, but the InternetLink items are shared with the source, so
            // editing a link shows through both.
            this.InternetLinks      = cfg.InternetLinks != null ? new List<InternetLink>(cfg.InternetLinks) : null;
            this.SkinType           = cfg.SkinType;
        }
    }
}
