/*
 * Describes the XML layout of adapter filter rules for XmlSerializer: an AdapterFilters root holds
 * AdapterFilter elements, each with a Media attribute and MatchString items that carry an
 * Operation attribute and text content.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    /// AdapterFilter
    /// 
    [Serializable]
    [XmlRoot("AdapterFilters", Namespace = "", IsNullable = false)]
	public class AdapterFiltersConfig
    {
		public AdapterFiltersConfig ()
		{
            AdapterFilters = new List<AdapterFilter> ();
		}

		/// <summary>
		/// XmlElement puts AdapterFilter elements straight under the root with no wrapper element.
		/// </summary>
		[XmlElement("AdapterFilter")]
		public List<AdapterFilter> AdapterFilters{ get; set; }
	}

	public class AdapterFilter
	{
		[XmlAttribute ("Media")]
		public string Media{ get; set; }

		[XmlArray ("MatchStrings")]
		[XmlArrayItem ("MatchString", typeof(MatchString))]
		public List<MatchString> MatchStrings{ get; set; }
	}

	public class MatchString{
		[XmlAttribute ("Operation")]
		public string Operation{ get; set; }

		[XmlText]
		public string Content{ get; set; }
	}
	    

}
