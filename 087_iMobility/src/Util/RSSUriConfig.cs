namespace iMobility.Util {
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// URI which defines RSS news tips.
    /// </summary>
    [Serializable]
    public class RSSUriConfig : ICloneable {
        /// <summary>
        /// Default Ctor.
        /// </summary>
        public RSSUriConfig() {
            // Both values start empty, so HasRSSUri is false until the XML supplies the element
            // text.
            this.UpdateInterval = String.Empty;
            this.Value          = String.Empty;
        }

        /// <summary>
        /// UpdateInterval.
        /// </summary>
        [XmlAttribute("UpdateInterval")]
        public string UpdateInterval { get; set; }

        /// <summary>
        /// Value.
        /// </summary>
        [XmlText]
        public string Value { get; set; }

        /// <summary>
        /// The format has no '=' after UpdateInterval, which differs from the Value part.
        /// </summary>
        public override string ToString() {
            return String.Format("RSSUriConfig[UpdateInterval\"{0}\" Value=\"{1}\"]", UpdateInterval, Value);
        }

        /// <summary>
        /// A shallow copy is enough because every member is a string.
        /// </summary>
        public object Clone() {
            return this.MemberwiseClone();
        }
    }
}
