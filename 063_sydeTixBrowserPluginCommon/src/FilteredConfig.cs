/*
 * Describes XML-mapped URL filtering for mobile data, with separate roaming and home settings,
 * each holding a list of filtered URLs and a redirect URL.
 */
using System.Xml.Serialization;
using System.Collections;

namespace sydeTix.BrowserPluginCommon
{
    public class FilteredConfig
    {
        [XmlElement("MobileData")]
        public MBFilterConfig MobileDataConfig
        {
            get;
            set;
        }
    }

    public class MBFilterConfig
    {
        [XmlElement("Roaming")]
        public BaseFilterConfig RoamingConfig
        {
            get;
            set;
        }

        [XmlElement("Home")]
        public BaseFilterConfig HomeConfig
        {
            get;
            set;
        }
    }

    public class BaseFilterConfig
    {
        /// <summary>
        /// Each FilteredURL child is read as a plain string into the untyped list.
        /// </summary>
        [XmlArray("FilteredURLS")]
        [XmlArrayItem("FilteredURL", typeof(string))]
        public ArrayList FilteredURLList
        {
            get;
            set;
        }

        [XmlElement("RedirectURL")]
        public string RedirectURL
        {
            get;
            set;
        }
    }
}
