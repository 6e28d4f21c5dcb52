/*
 * The contract an application uses to read and toggle media, connect to or disconnect from
 * networks, list them, and register one callback for network changes.
 */
using sydeTix.Constants;

namespace ConflictDetection.Shared
{
	public interface IAppFramework 
	{
                bool CheckRegistryChanges();
                string Connect(NetworkInfo network);
                void Disconnect(NetworkInfo network);
                void EnableMedia(EnumMediaType media, bool enable);
                bool IsMediaEnabled(EnumMediaType media);
                NetworkInfo[] GetNetworks();
                void RegisterNetworksUpdate(OnNetworksUpdateDelegate onNetworksUpdate);
	}
}
