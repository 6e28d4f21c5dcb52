using sydeTix.BasicStructs;
using sydeTix.NetworkServices;
using sydeTix.EngineDefinitions;
using sydeTix.Utils;
using sydeTix.Ethernet.Events;
using sydeTix.Constants;
using sydeTix.MB;
using sydeTix.WiFi;
using sydeTix.RasAdapter;
using sydeTix.ConfigMgr;


namespace sydeTix.ConnectionsManager
{
    /// <summary>
    /// Media control on the engine. Enabling a media starts scanning and adapter reporting.
    /// Shutting one down removes that media's adapters and networks, and the warm networks of every
    /// media.
    /// </summary>
    public partial interface IConnectionStateReporting
    {
        #region Network status reporting

        /// <summary>
        /// Enable a media on engine which will 
        ///  1. kick off corresponding adapter to scan for visible networks
        ///  2. Engine tasks report all detected adapters/networks to EM and EM will re-calculate available networks
        /// </summary>
        void EnableMedia(EnumMediaType media);

        /// <summary>
        /// Shutdown a media on engine which will 
        /// 1. kick off corresponding adapter to stop scanning for visible networks
        /// 2. Engine tasks remove all adapters/networks on this media + all warm networks on all medias and report to EM
        /// </summary>
        void ShutdownMedia(EnumMediaType media);

        #endregion
    }
}
