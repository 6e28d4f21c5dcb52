/*
 * The operating-system layer that the framework drives: it switches media on or off and connects,
 * disconnects and lists networks. The parameterless callback type for network updates is declared
 * alongside it.
 */
using sydeTix.Constants;

namespace ConflictDetection.Shared
{
	public delegate void OnNetworksUpdateDelegate();
	
	public interface IOpSys
	{
                void UseMedia(EnumMediaType media, bool enable);
                bool IsMediaInUse(EnumMediaType media);
                string Connect(NetworkInfo network);
                void Disconnect(NetworkInfo network);
                NetworkInfo GetConnectedNetwork();
                void RefreshNetworks();
                NetworkInfo[] GetNetworks();
	}
}
