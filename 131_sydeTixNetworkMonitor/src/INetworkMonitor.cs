/*
 * Defines an adapter-bound monitor exposing network and adapter statistics with Read, Store,
 * Refresh and ResetTotals.
 */
using sydeTix.AdapterCommon;
using sydeTix.EngineDefinitions;

namespace sydeTix.NetworkMonitor
{
    public interface INetworkMonitor : INetworkStatistics, IAdapterStatistics
    {

        GenericAdapter Adapter
        {
            get;
        }

        void Read();
        void Store();
        void Refresh();
        void ResetTotals();
    }
}
