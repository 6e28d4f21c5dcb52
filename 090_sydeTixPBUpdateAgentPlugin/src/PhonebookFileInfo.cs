/*
 * Describes one phonebook file in a download job. The one-letter XML element names N, U, T, V and
 * P set how each property is serialized.
 */
using System;
using System.Xml.Serialization;

namespace sydeTix.PBUpdateAgent.Plugin
{
	public class PhonebookFileInfo
	{
		[XmlElement("N")]
		public string Name
		{
			get;
			set;
		}

		[XmlElement("U")]
		public string Url
		{
			get;
			set;
		}
		[XmlElement("T")]
		public string Type
		{
			get;
			set;
		}
		[XmlElement("V")]
		public string Version
		{
			get;
			set;
		}
		[XmlElement("P")]
		public string RelativeFolder
		{
			get;
			set;
		}
	}
}
