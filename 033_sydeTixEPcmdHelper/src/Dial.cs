using System;
using System.Collections;
using System.Xml.Serialization;


namespace sydeTix.EPcmdHelper
{
	[Serializable]
	public class Dial
	{
		/// <summary>
		/// Collections of Dial Adapters
		/// </summary>
		[XmlArrayItem("DialAdapter", typeof(EpDialAdapter))]
		public ArrayList DialAdapters {get; set;}

		public Dial()
		{
			// Starts empty so IsAnyConnected can read Count without a null check.
			DialAdapters = new ArrayList();
		}

		/// <summary>
		/// Check if any connection is Connected
		/// </summary>
		/// <returns></returns>
		public bool IsAnyConnected()
		{
			if (DialAdapters.Count > 0)
			{
				foreach (var adapter in DialAdapters)
				{
					// The match is exact and case-sensitive; a null status counts as not
					// connected.
					if (((EpAdapter)adapter).ConnectionStatus == "Connected")
					{
						return true;
					}
				}
			}
			else
				return false;

			return false;
		}

	}
}
