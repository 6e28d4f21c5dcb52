using sydeTix.EngineDefinitions;
using sydeTix.Logger;

namespace sydeTix.NetworkServices
{
    /// <summary>
    /// Selects which fields are used when two networks are compared for a match.
    /// </summary>
    public enum NetworkComparer
    {
        /// <summary>
        /// The network name compare
        /// </summary>
        NetworkName,
        /// <summary>
        /// The network name and signal strength compare
        /// </summary>
        NetworkNameSignalStrength,
        /// <summary>
        /// The directauth networkname and format compare
        /// </summary>
        DirAuthFormat
    }
}
