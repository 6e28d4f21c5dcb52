using sydeTix.BasicStructs;

namespace sydeTix.MobilityServiceDataAccess
{
    /// <summary>
    /// A network adapter statistical interface.
    /// </summary>
    public interface IAdapterStatisticData : INetworkStatisticData
    {
        /// <summary>
        /// Gets or sets the adapter GUID.
        /// </summary>
        /// <value>The adapter GUID.</value>
        AdapterId AdapterGUID
        {
            // Identifies the adapter by AdapterId rather than by name, so a renamed adapter keeps
            // its statistics.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the adapter name.
        /// </summary>
        /// <value>The friendly name.</value>
        string FriendlyName
        {
            // Display name only; not a key for the adapter.
            get;
            set;
        }
    }
}
