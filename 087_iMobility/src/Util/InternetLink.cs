/*
 * Describes one link read from XML, with Url as the element text and Name, Icon and IsEnabled as
 * attributes. When UIConfig loads a config, it drops links whose Name or Url is null or empty and
 * resolves each remaining Icon against the active profile directory.
 */
namespace iMobility.Util {
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Customizable Internet Link.
    /// </summary>
    [Serializable]
    public class InternetLink : ICloneable {
        /// <summary>
        /// Name.
        /// </summary>
        [XmlAttribute("Name")]
        public String Name { get; set; }

        /// <summary>
        /// Icon.
        /// </summary>
        [XmlAttribute("Icon")]
        public String Icon { get; set; }

        /// <summary>
        /// IsEnabled.
        /// </summary>
        [XmlAttribute("IsEnabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Url.
        /// </summary>
        [XmlText]
        public String Url { get; set; }

        public override string ToString() {
            return String.Format("InternetLink[IsEnabled={0}; Name=\"{1}\"; Url=\"{2}\"; Icon=\"{3}\"]", new object[] { this.IsEnabled, Name, Url, Icon});
        }

        public object Clone() {
            // Only bools and immutable strings are copied, so the shallow copy is independent of
            // the original.
            return this.MemberwiseClone();
        }
    }
}
