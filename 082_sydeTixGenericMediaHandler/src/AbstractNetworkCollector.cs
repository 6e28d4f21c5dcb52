/*
 * Declares the two abstract operations of a network collector: filling a NetworkList and returning
 * a filtered one.
 */
using sydeTix.Constants;
using sydeTix.NetworkStructs;

namespace sydeTix.GenericMediaHandler
{
    public abstract class AbstractNetworkCollector : IAbstractNetworkCollector
    {
        public abstract void CollectNetworks(NetworkList networkList);

        public abstract NetworkList FilterNetworks(NetworkList networkList);
    }
}
