/*
 * Carries the toolbar setting read from one XML element: its text becomes the boolean Value, and
 * its attributes give ImageSize and the two user permission flags. UIConfig counts the toolbar as
 * enabled only when the element exists and Value is true.
 */
namespace iMobility.Util {
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Is AppToolbar Enabled ?
    /// </summary>
    [Serializable]
    public class AppToolbarConfig : ICloneable {
        /// <summary>
        /// Default Ctor.
        /// </summary>
        public AppToolbarConfig() {
            // When the ImageSize attribute is absent, this stays an empty string rather than null.
            this.ImageSize = String.Empty;       
        }

        /// <summary>
        /// ImageSize.
        /// </summary>
        [XmlAttribute("ImageSize")]
        public string ImageSize { get; set; }

        /// <summary>
        /// UserCanHide.
        /// </summary>
        [XmlAttribute("UserCanHide")]
        public bool UserCanHide { get; set; }

        /// <summary>
        /// UserCanEdit.
        /// </summary>
        [XmlAttribute("UserCanEdit")]
        public bool UserCanEdit { get; set; }

        /// <summary>
        /// Value.
        /// </summary>
        [XmlText]
        public bool Value { get; set; }

        public override string ToString() {
            return String.Format("AppToolbarConfig[ImageSize\"{0}\" Value={1}]", ImageSize, Value);
        }

        public object Clone() {
            // Every member is a bool or an immutable string, so this shallow copy shares nothing
            // mutable.
            return this.MemberwiseClone();
        }

    }
}
