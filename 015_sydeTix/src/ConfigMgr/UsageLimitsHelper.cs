/*
 * Maps the UsageLimits XML elements for blocks, warnings, user messages and audit flags. The
 * helper loads that file from the active profile folder into memory so entries can be looked up.
 * Initialize must run first: it records in Initialized whether the load succeeded, and both lookup
 * methods return nothing until that is true. Lookups search the loaded UsageLimitConfig entries by
 * ID without regard to case.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.EngineConfigData;

namespace sydeTix.ConfigMgr
{
    #region Usage Limits Xml Elements
    /// <summary>
    /// Every attribute stays as the text read from XML; no parsing or range checks happen here.
    /// </summary>
    public class Block
    {
        private const string DEFAULTGRACEDISCONNECTINTERVAL = "5";
        private string _limit;
        [XmlAttribute("Limit")]
        public string Limit
        {
            set { _limit = value; }
            get { return _limit; }
        }
        private string _unit;
        [XmlAttribute("Unit")]
        public string Unit
        {
            set { _unit = value; }
            get { return _unit; }
        }
        private string _disconnectAfter;
        [XmlAttribute("DisconnectAfter")]
        public string DisconnectAfter
        {
            set { _disconnectAfter = value; }
            // An empty or absent value reads as DEFAULTGRACEDISCONNECTINTERVAL and is stored back
            // into the field. XmlSerializer also calls this getter, so the attribute is always
            // written out, with the default filled in when unset.
            get
            {
                if (string.IsNullOrEmpty(_disconnectAfter))
                {
                    _disconnectAfter = DEFAULTGRACEDISCONNECTINTERVAL;
                }
                return _disconnectAfter;
            }
        }
        private UserMessage _userMessage = null;
        [XmlElement("UserMessage")]
        public UserMessage UserMsg
        {
            set { _userMessage = value; }
            get { return _userMessage; }
        }
        private Audit _audit = null;
        [XmlElement("Audit")]
        public Audit SendAudit
        {
            set { _audit = value; }
            get { return _audit; }
        }
    }

    /// <summary>
    /// Carries only a user message and an audit setting, with no limit of its own.
    /// </summary>
    public class PostBlockWarning
    {
        private UserMessage _userMessage = null;
        [XmlElement("UserMessage")]
        public UserMessage UserMsg
        {
            set { _userMessage = value; }
            get { return _userMessage; }
        }
        private Audit _audit = null;
        [XmlElement("Audit")]
        public Audit SendAudit
        {
            set { _audit = value; }
            get { return _audit; }
        }
    }

    public class HighUsage
    {
        private const string DEFAULTSAMPLEINTERVAL = "5";
        private string _limit;
        [XmlAttribute("Limit")]
        public string Limit
        {
            set { _limit = value; }
            get { return _limit; }
        }
        private string _unit;
        [XmlAttribute("Unit")]
        public string Unit
        {
            set { _unit = value; }
            get { return _unit; }
        }
        private string _sampleInterval;
        [XmlAttribute("SampleInterval")]
        public string SampleInterval
        {
            set { _sampleInterval = value; }
            // Uses the same lazy default as Block.DisconnectAfter: an empty value reads as
            // DEFAULTSAMPLEINTERVAL and is written back to the field.
            get
            {
                if (string.IsNullOrEmpty(_sampleInterval))
                {
                    _sampleInterval = DEFAULTSAMPLEINTERVAL;
                }
                return _sampleInterval;
            }
        }
        private UserMessage _userMessage = null;
        [XmlElement("UserMessage")]
        public UserMessage UserMsg
        {
            set { _userMessage = value; }
            get { return _userMessage; }
        }
        private Audit _audit = null;
        [XmlElement("Audit")]
        public Audit SendAudit
        {
            set { _audit = value; }
            get { return _audit; }
        }
    }

    public class UserMessage
    {
        private string _type;
        [XmlAttribute("Type")]
        public string Type
        {
            set { _type = value; }
            get { return _type; }
        }
        private string _id;
        [XmlAttribute("ID")]
        public string ID
        {
            set { _id = value; }
            get { return _id; }
        }
    }

    public class Audit
    {
        /// <summary>
        /// Kept as a string, so text such as "false" is stored as written and not converted to
        /// bool.
        /// </summary>
        private string _enabled;
        [XmlAttribute("Enabled")]
        public string ENABLED
        {
            set { _enabled = value; }
            get { return _enabled; }
        }
    }
    #endregion

    class UsageLimitsHelper
    {
        #region Constants
        private const string ConnMgrUsageLimitsFileName = "UsageLimits.xml";
        #endregion

        #region Logger
        /// <summary>
        /// A single static logger is shared by all instances of the helper.
        /// </summary>
        static readonly AppLog _log = new AppLog();
        #endregion

        string UsageLimitsFile { get; set; }

        public bool Initialized { get; set; }

        /// <summary>
        /// Relies on ActivePath already pointing at the resolved profile folder. Call this before
        /// either lookup, because both check Initialized.
        /// </summary>
        public bool Initialize()
        {
            // Profile folder will be already in the state either from OS/Inbox/Admin/Config...
            string file = System.IO.Path.Combine(ActivePath.GetActiveProfilePath(), ConnMgrUsageLimitsFileName);
            Initialized = LoadFile(file);
            
            return Initialized;
        }

        /// <summary>
        /// Starts as an empty UsageLimits. It keeps its previous content when the file is missing
        /// or a load fails.
        /// </summary>
        private UsageLimits _usageLimits = new UsageLimits();

        private bool LoadFile(string fileName)
        {
            bool loaded = false;
            try
            {
                // A missing file is not treated as an error: the method returns false without
                // logging anything.
                if (File.Exists(fileName))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(UsageLimits));
                    // The file is read through SecuredXML with the ReSecure option instead of
                    // being opened directly.
                    TextReader reader = SecuredXML.ReadXMLWithReader(fileName, SecuredXML.UnSecureOption.ReSecure);
                    _usageLimits = (UsageLimits)serializer.Deserialize(reader);

                    loaded = true;
                }
            }
            catch (Exception E)
            {
                // Any read or deserialize failure is logged with the path and message and then
                // swallowed, so loaded stays false.
                _log.Error("Failed to usage limits configuration file - <{0}>, with Exception - <{1}>", fileName, E.Message);
            }

            return loaded;
        }

        /// <summary>
        /// Returns false for a null or empty ID, before a successful Initialize, or when no entry
        /// matches. In each of those cases usageLimitConfig is left as the caller passed it.
        /// </summary>
        public bool GetUsageLimitsConfig(string resourceID, ref UsageLimit usageLimitConfig)
        {
            bool returnVal = false;

            if (string.IsNullOrEmpty(resourceID))
            {
                return false;
            }

            // Check if the Usage limits are available.
            if (Initialized &&
                _usageLimits != null &&
                _usageLimits.UsageLimitConfig != null)
            {
                foreach (UsageLimit usageLimit in _usageLimits.UsageLimitConfig)
                {
                    // Both sides are lower-cased for the comparison and entries with an empty ID
                    // are skipped. The first match wins, so with entries "Wifi" then "WIFI", a
                    // lookup for "wifi" returns the first one.
                    if (!string.IsNullOrEmpty(usageLimit.ID) && usageLimit.ID.ToLower().Equals(resourceID.ToLower()))
                    {
                        usageLimitConfig = usageLimit;
                        returnVal = true;
                        break;
                    }
                }
            }

            return returnVal;
        }


        /// <summary>
        /// Returns the loaded array itself. It can be null even after initialization when the file
        /// had no entries, and is always null before initialization.
        /// </summary>
        public UsageLimit[] GetUsageLimitsConfig()
        {
            if (Initialized)
            {
                return _usageLimits.UsageLimitConfig;
            }

            return null;
        }
    }
}
