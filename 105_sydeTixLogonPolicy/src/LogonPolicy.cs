using System.Xml.Serialization;
using System.Collections;

namespace sydeTix.LogonPolicy
{
    /// <summary>
    /// Logon policy static definition class
    /// </summary>
    public class LogonPolicy : ILogonPolicyData
    {
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        [XmlElementAttribute("PasswordExpiration")]
        public PasswordExpiration PasswordExpiration { get; set; }        

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        [XmlElementAttribute("LogonScript")]
        public LogonScriptData LogonScriptData { get; set; }
        /// <summary>
        /// Gets or sets the GP update.
        /// </summary>
        /// <value>The GP update.</value>
        [XmlElementAttribute("GPUpdate")]
        public GPUpdate GPUpdate { get; set; }
        /// <summary>
        /// Gets or sets the profile ID.
        /// </summary>
        /// <value>The profile ID.</value>
        [XmlElementAttribute("ProfileID")]
        public int ProfileID { get; set; }     
    }

    /// <summary>
    /// Password expiration class
    /// </summary>
    public class PasswordExpiration
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PasswordExpiration"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        [XmlAttribute("Enabled")]
        public bool Enabled { get; set; }
        /// <summary>
        /// Gets or sets the notify days.
        /// </summary>
        /// <value>The notify days.</value>
        [XmlElementAttribute("NotifyDays")]
        public uint NotifyDays { get; set; }
        /// <summary>
        /// Gets or sets the notify message.
        /// </summary>
        /// <value>The notify message.</value>
        [XmlElementAttribute("NotifyMessage")]
        public string NotifyMessage { get; set; }
        /// <summary>
        /// Notify Window Title
        /// </summary>
        /// <value>Title of the notify Window.</value>
        [XmlElementAttribute("NotifyWindowTitle")]
        public string NotifyWindowTitle { get; set; }        
    }

    /// <summary>
    /// Logon script data class
    /// </summary>
    public class LogonScriptData : ILogonScriptData
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="LogonScriptData"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        [XmlAttribute("Enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the preffered media list.
        /// </summary>
        /// <value>The preffered media list.</value>
        [XmlArrayItem("MediaType", typeof(string))]
        [XmlArray("PreferredMedia")]
        public ArrayList PreferredMediaList
        {
            set { _prefferedMediaList = value; }
            get { return _prefferedMediaList; }
        }
        /// <summary>
        /// Starts empty rather than null, so reading it without XML data needs no null check.
        /// </summary>
        private ArrayList _prefferedMediaList = new ArrayList();

        /// <summary>
        /// Gets or sets the type of the script.
        /// </summary>
        /// <value>The type of the script.</value>
        [XmlElement("ScriptType")]
        public string ScriptType { get; set; }

        /// <summary>
        /// Gets or sets the alternate path.
        /// </summary>
        /// <value>The alternate path.</value>
        [XmlElement("AlternatePath")]
        public string AlternatePath { get; set; }
    }

    /// <summary>
    /// GP update class
    /// </summary>
    public class GPUpdate : IGPUpdate
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="GPUpdate"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        [XmlAttribute("Enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the preffered media list.
        /// </summary>
        /// <value>The preffered media list.</value>
        [XmlArrayItem("MediaType", typeof(string))]
        [XmlArray("PreferredMedia")]
        public ArrayList PreferredMediaList
        {
            set { _prefferedMediaList = value; }
            get { return _prefferedMediaList; }
        }
        /// <summary>
        /// Starts empty rather than null, for the same reason as the list in LogonScriptData.
        /// </summary>
        private ArrayList _prefferedMediaList = new ArrayList();
    }
}
