using System;
using sydeTix.BasicStructs;
using sydeTix.Constants;

namespace sydeTix.AdapterCommon.Events
{
	/// <summary>
	/// <see cref="AbstractLinkEvent"/> adds the network name to the 
	/// <see cref="AbstractAdapterEvent"/> class.
	/// </summary>
	[Serializable]
	public abstract class AbstractLinkEvent : AbstractAdapterEvent
	{
		public string NetworkName { get; set; }

		public AbstractLinkEvent (
			string name, 
			AdapterId adapterId, 
			string adapterName, 
			string networkName
			) : base(name, adapterId, adapterName)
		{
			// The base constructor already set the name and adapter fields; only the linked
			// network's name is added.
			NetworkName = networkName;
		}
	}
}
