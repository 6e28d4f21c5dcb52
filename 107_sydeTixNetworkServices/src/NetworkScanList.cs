using System;
using sydeTix.Constants;
using sydeTix.Logger;
using System.Collections.Generic;
using sydeTix.MobilityService.Events;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.BasicStructs;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.NetworkServices
{
    /// <summary>
    /// Tracks whether one media type has finished scanning; NetworkScanList keeps at most one entry
    /// per media type.
    /// </summary>
    public class NetworkScan
    {
        #region [public_properties]
        /// <summary>
        /// Gets or sets the type of the media.
        /// </summary>
        /// <value>
        /// The type of the media.
        /// </value>
        public EnumMediaType MediaType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="NetworkScan" /> is scanned.
        /// </summary>
        /// <value>
        ///   <c>true</c> if scanned; otherwise, <c>false</c>.
        /// </value>
        public bool Scanned { get; set; }

        #endregion
    }

    /// <summary>
    /// List of nerworks and their corresponding media types
    /// </summary>
    /// <seealso cref="System.Collections.Generic.List{NetworkScan}" />
    public class NetworkScanList : List<NetworkScan>
    {
        /// <summary>
        /// Lets IsScanningDone report true on an empty list, but only once every supported media
        /// type has been started.
        /// </summary>
        private bool _supportedMediaStarted = false;

        private IAppLog _log;
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkScanList"/> class.
        /// </summary>
        public NetworkScanList()
            : base()
        {
            _log = new AppLog("NSL: ",true);
        }

        /// <summary>
        /// Sets the supported media started.
        /// </summary>
        public void SetSupportedMediaStarted()
        {
            _supportedMediaStarted = true;
        }

        /// <summary>
        /// Gets the network scan.
        /// </summary>
        /// <param name="mediaType">Type of the media.</param>
        /// <returns></returns>
        private NetworkScan GetNetworkScan(EnumMediaType mediaType)
        {
            // Returns null when the media type has no entry.
            return this.Find(ns => { return ns.MediaType == mediaType; });
        }

        /// <summary>
        /// Adds the specified media type.
        /// </summary>
        /// <param name="mediaType">Type of the media.</param>
        public void Add(EnumMediaType mediaType)
        {
            // Adding a media type that is already listed does nothing, so each media type has one
            // entry and its Scanned flag is kept.
            NetworkScan netScan = GetNetworkScan(mediaType);
            if (netScan == null)
            {
                NetworkScan newNetScan = new NetworkScan();
                newNetScan.MediaType = mediaType;
                this.Add(newNetScan);
            }
        }

        /// <summary>
        /// Sets the scanned.
        /// </summary>
        /// <param name="mediaType">Type of the media.</param>
        /// <param name="scanned">if set to <c>true</c> [scanned].</param>
        public void SetScanned(EnumMediaType mediaType, bool scanned)
        {
            // A media type with no entry is ignored rather than added.
            NetworkScan netScan = GetNetworkScan(mediaType);
            if (netScan != null)
                netScan.Scanned = scanned;
        }

        /// <summary>
        /// Removes the specified media type.
        /// </summary>
        /// <param name="mediaType">Type of the media.</param>
        public void Remove(EnumMediaType mediaType)
        {
            // Removes every entry for the media type; does nothing if none exists.
            this.RemoveAll(ns => { return ns.MediaType == mediaType; });
        }
        /// <summary>
        /// Determines whether [is scanning done].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is scanning done]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsScanningDone()
        {
            // With no adapters left to scan after startup, scanning counts as done; before
            // SetSupportedMediaStarted an empty list counts as still scanning.
            if (_supportedMediaStarted && this.Count == 0)
            {
                _log.Verbose("All Supported media started and no adapters found to scan. returning IsScanningDone = true");
                return true;
            }

            int scanFinishedCount = this.FindAll( (ns)=> { return ns.Scanned;  }).Count;
           
            // Done only when every entry is scanned, e.g. 3 entries with 2 scanned gives false; an
            // empty list before startup also gives false.
            bool scanDone = Count > 0 && Count == scanFinishedCount;
            _log.Verbose("MediaType Count = {0} and ScanFinished Count = {1}, ScanDone : {2}", Count, scanFinishedCount, scanDone);
            return scanDone;
        }
    }

}
