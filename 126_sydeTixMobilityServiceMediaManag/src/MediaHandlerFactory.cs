/*
 * Builds a fresh, uncached handler instance for a media type. WiFi, MobileData, Ethernet and DSL
 * each get their own handler class, and any other value returns null. No initialization call is
 * made here, so the caller receives the instance as its constructor leaves it.
 */
using sydeTix.GenericMediaHandler;
using sydeTix.WiFiMediaHandler;
using sydeTix.Constants;
using sydeTix.MBMediaHandler;
using sydeTix.EthernetMediaHandler;
using sydeTix.DSLMediaHandler;

namespace sydeTix.MobilityServiceMediaManager
{
	internal class MediaHandlerFactory
	{
		public MediaHandlerFactory()
		{
		}

		/// <summary>
		/// Create and Initialize the Media Handler for the specified media type
		/// </summary>
		/// <param name="mediaType"></param>
		/// <returns></returns>
		public IAbstractMediaHandler CreateMediaHandler( EnumMediaType mediaType )
		{
			// Stays null for media types with no case below, such as any type not listed.
			IAbstractMediaHandler mediaHandler = null;

			switch ( mediaType )
			{
				case EnumMediaType.WiFi:
					// The class shares its name with its namespace, so the name is qualified to
					// reach the type rather than the namespace.
					mediaHandler = new WiFiMediaHandler.WiFiMediaHandler();
					break;

				case EnumMediaType.MobileData:
					mediaHandler = new MBMediaHandler.MBMediaHandler();
					break;

				case EnumMediaType.Ethernet:
					mediaHandler = new EthernetMediaHandler.EthernetMediaHandler();
					break;

                case EnumMediaType.DSL:
                    mediaHandler = new DSLMediaHandler.DSLMediaHandler();
                    break;
			}

			return mediaHandler;
		}
	}
}
