using sydeTix.BasicStructs;
using sydeTix.Constants;

namespace sydeTix.AdapterCommon.Events
{
	/// <summary>
	/// Raised when an adapter is selected as the preferred adapter, so that
	/// other adapters can act on this information.
	/// </summary>
	public class PreferredAdapterSelectedEvent : AbstractAdapterEvent
	{
		public EnumMediaType MediaType { get; set; }

		public PreferredAdapterSelectedEvent
			(
			string name, 
			AdapterId adapterId, 
			string adapterName, 
			EnumMediaType mediaType
			) : base(name, adapterId, adapterName)
		{
			// Other adapters read this media type; unlike link events, no network name is set.
			MediaType = mediaType;
		}
	}
}
