namespace sydeTix.AdapterCommon
{
    using System;
    using sydeTix.BasicStructs;
    using sydeTix.EngineDefinitions;

    /// Default adapter statistics: simply reports the attributes common to all adapters
    public class DefaultAdapterStatistics : IAdapterStatistics
    {
        #region Constructor

        /// <summary>
        /// Statistics start at zero; only the owning adapter's identity is fixed at construction.
        /// </summary>
        public DefaultAdapterStatistics(AdapterId parentID)
        {
            ParentID = parentID;
        }

        #endregion

        #region IAdapterStatistics Members

        /// Number of bytes sent since the last call to ResetStatistics
        public Int64 BytesSent 
        {
            get; set;
        }
        
        /// Number of bytes received since the last call to ResetStatistics
        public Int64 BytesReceived
        {
            get; set;
        }

        /// Current data rate (bytes/sec) averaged over the past few seconds
        public Int64 Speed
        {
            get; set;
        }

        /// Adapter Id of the owning adapter
        public AdapterId ParentID
        {
            // Set once by the constructor, so the statistics can't be reassigned to another
            // adapter.
            get;
            private set;
        }

        #endregion
    }
}
