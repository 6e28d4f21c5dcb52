/*
 * Groups the three brushes that color the SMS panel; no constructor sets them, so any element
 * missing from the XML leaves its brush null. UIConfig treats SMS panel branding as present
 * whenever the SMSPanel element exists, even with no brushes inside.
 */
namespace iMobility.Util {
    using System;
    using System.Xml.Serialization;
    using System.Text;

    /// <summary>
    /// SMSPanel.
    /// </summary>
    [Serializable]
    public class SMSPanelConfig : ICloneable {
        /// <summary>
        /// NotificationBarColor.
        /// </summary>
        [XmlElement("NotificationBarColor")]
        public UIConfigBrush NotificationBarColor { get; set; }

        /// <summary>
        /// BackgroundColor.
        /// </summary>
        [XmlElement("BackgroundColor")]
        public UIConfigBrush BackgroundColor { get; set; }
      
        /// <summary>
        /// TextColor.
        /// </summary>
        [XmlElement("TextColor")]
        public UIConfigBrush TextColor { get; set; }

        /// <summary>
        /// Converts to a multi-line string.
        /// </summary>
        /// <returns>This instance as a string.</returns>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("\n  {");
            // BrushToString prints an empty value for a null brush instead of throwing.
            sb.AppendLine(String.Format("    NotificationBarColor : {0}", UIConfigHelper.BrushToString(this.NotificationBarColor)));
            sb.AppendLine(String.Format("    BackgroundColor : {0}", UIConfigHelper.BrushToString(this.BackgroundColor)));
            sb.AppendLine(String.Format("    TextColor : {0}", UIConfigHelper.BrushToString(this.TextColor)));
            // The closing brace gets no trailing newline; UIConfig.ToString embeds this text in
            // its own AppendLine, which supplies one.
            sb.Append("  }");
            return sb.ToString();
        }

        public object Clone() {
            // A shallow copy would share the brush objects, so each of the three is replaced by
            // its own clone, with a null brush staying null through TryClone.
            SMSPanelConfig clone = (SMSPanelConfig)this.MemberwiseClone();
            clone.NotificationBarColor  = UIConfigHelper.TryClone<UIConfigBrush>(this.NotificationBarColor);
            clone.BackgroundColor       = UIConfigHelper.TryClone<UIConfigBrush>(this.BackgroundColor);
            clone.TextColor             = UIConfigHelper.TryClone<UIConfigBrush>(this.TextColor);
            return clone;
        }
    }
}
