/*
 * Defines the XML object model for application launch settings, read and written by XmlSerializer
 * through the attribute mappings. The root holds an admin-defined and a user-defined section. Both
 * sections have the same shape: a list of applications to launch and a list of named auto events.
 * Each event lists AppID values under a Launch element. Each application carries its type, ID,
 * name and description as attributes, and its program, working directory, arguments, launch
 * condition, icon, account and INI content as child elements. The only logic here is the yes/true
 * parsing of the icon's Pin flag.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Diagnostics.CodeAnalysis;

namespace sydeTix.PluginConstants
{
    [Serializable]
    public class AppLauncher
    {
        [XmlElement("AdminDefined")]
        public AdminDefinedApps AdminDef { get; set; }

        [XmlElement("UserDefined")]
        public UserDefinedApps UserDef { get; set; }
    }

    [Serializable]
    public class BaseDefinedApps
    {
        /// <summary>
        /// Both lists start out empty, so a newly built section has no null lists even before any
        /// applications or events are added.
        /// </summary>
        public BaseDefinedApps()
        {
            AppList = new List<AppToLaunch>();
            EventList = new List<Event>();
        }

        [XmlArray("Applications")]
        [XmlArrayItem("Application", typeof(AppToLaunch))]
        public List<AppToLaunch> AppList
        {
            get;
            set;
        }

        [XmlArray("AutoEvents")]
        [XmlArrayItem("Event", typeof(Event))]
        public List<Event> EventList
        {
            get;
            set;
        }
    }
    [Serializable]
    public class AdminDefinedApps : BaseDefinedApps {}

    [Serializable]
    public class UserDefinedApps : BaseDefinedApps { }

    [Serializable]
    public class AppToLaunch
    {
        [XmlAttribute("Type")]
        public EnumAppType AppType { get; set; }

        [XmlAttribute("ID")]
        public string AppId { get; set; }

        [XmlAttribute("Name")]
        public string AppName { get; set; }

        [XmlAttribute("Description")]
        public string AppDesc { get; set; }

        [XmlElement("Program")]
        public string Location { get; set; }

        [XmlElement("WorkingDirectory")]
        public string WorkingDir { get; set; }

        [XmlElement("Arguments")]
        public string Arguments { get; set; }

        [XmlElement("LaunchCondition")]
        public LaunchCondition LaunchCondition { get; set; }

        [XmlElement("Icon")]
        public ApplicationIcon Icon { get; set; }

        [XmlElement("Account")]
        public ApplicationLoginAccount Account { get; set; }

        [XmlElement("IniFileContent")]
        public string IniFileContent { get; set; }
    }

    [Serializable]
    public class ApplicationIcon
    {
        [XmlAttribute("Pin")]
        public string PinString { get; set; }

        [XmlIgnore]
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        public Boolean Pin
        {
            // True only when the attribute text is "yes" or "true" in any letter case. Any other
            // value, including a missing attribute (null), reads as false.
            get { return String.Equals(this.PinString, "yes", StringComparison.OrdinalIgnoreCase) || String.Equals(this.PinString, "true", StringComparison.OrdinalIgnoreCase); }
            // Writes "True" or "False". The getter reads these back through its case-insensitive
            // comparison, so setting and then getting keeps the value.
            set { this.PinString = value.ToString(); }
        }

        /// <summary>
        /// The icon's inner text, for example &lt;Icon Pin="yes"&gt;text&lt;/Icon&gt;, where Pin
        /// comes from the attribute and Value gets the element text.
        /// </summary>
        [XmlText(typeof(string))]
        public string Value { get; set; }
    }

    [Serializable]
    public class ApplicationLoginAccount
    {
        [XmlAttribute("domainRequired")]
        public Boolean DomainRequired { get; set; }

        /// <summary>
        /// The account name is the element's text, and domainRequired is an XML boolean attribute
        /// on the same element.
        /// </summary>
        [XmlText(typeof(string))]
        public string AccountName { get; set; }
    }

    [Serializable]
    public class LaunchCondition
    {
        [XmlElement("Internet")]
        public string Internet { get; set; }

        [XmlElement("VPN")]
        public string VPN { get; set; }
    }

    [Serializable]
    public class Event
    {
        public Event()
        {
            AppList = new List<AppID>();
        }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        /// <summary>
        /// The Launch element wraps one AppID child per entry. The text of each child is stored in
        /// that AppID's Value.
        /// </summary>
        [XmlArray("Launch")]
        [XmlArrayItem("AppID", typeof(AppID))]
        public List<AppID> AppList
        {
            get;
            set;
        }
    }

    [Serializable]
    public class AppID
    {
        [XmlText(typeof(string))]
        public string Value { get; set; }
    }
}
