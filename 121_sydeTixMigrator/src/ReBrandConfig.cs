using System;
using System.Linq;
using System.Xml.Serialization;

namespace sydeTix.Migrator
{
    /// <summary>
    /// Rebranding configurations
    ///
    /// This allows the caller to specify rebranding information
    /// without any external requirement on such rebranding.
    /// </summary>
    [Serializable]
    public class ReBrandConfig
    {
        /// <summary>
        /// The backing field exists so ResolvePaths can pass it by ref, which a property does not
        /// allow.
        /// </summary>
        [XmlIgnore]
        private string _WindowIcon;

		
		/// <summary>
		/// XmlSerializer runs this constructor, so elements missing from the XML stay empty strings
		/// rather than null.
		/// </summary>
		public ReBrandConfig()
        {
            TitleText = string.Empty;
            WindowIcon = string.Empty;
        }

        /// <summary>
        /// Title of the migration appliction window
        /// </summary>
        [XmlElement("TitleText")]
        public string TitleText
        {
            get;
            set;
        }

        /// <summary>
        /// Window Icon
        /// </summary>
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

        /// <summary>
        /// ToString function override to dump content
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("{");
            sb.AppendLine(string.Format("TitleText : {0}", TitleText));
            sb.AppendLine(string.Format("WindowIcon : {0}", WindowIcon));

            sb.AppendLine("}");

            return sb.ToString();
        }

        /// <summary>
        /// resolve any filepath to be dependent on the active profile
        /// path. This will help handle  icons and other resources
        /// coming from ICS or MCP.
        /// </summary>
        public void ResolvePaths()
        {
            UIConfigHelper.ResolvePath(ref _WindowIcon);
        }
    }
}
