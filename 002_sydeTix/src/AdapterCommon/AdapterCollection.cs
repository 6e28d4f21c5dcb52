namespace sydeTix.AdapterCommon
{
    using System.Collections.Generic;
    using sydeTix.BasicStructs;
    using sydeTix.Logger;

    /// <summary>
    /// The adapters of one media handler, in the order they were added. AdapterList is the live
    /// list; the selector and the adapter manager walk it and mark the preferred adapter on it.
    /// </summary>
    public class AdapterCollection
    {
        private static readonly IAppLog _log = new AppLog("AdapterColl: ", true);
        private readonly object _lock = new object();

        public AdapterCollection()
        {
            AdapterList = new List<GenericAdapter>();
        }

        public List<GenericAdapter> AdapterList { get; private set; }

        /// An adapter whose device is already in the collection is not added again.
        public void AddAdapter(GenericAdapter adapter)
        {
            lock (_lock)
            {
                GenericAdapter existing;
                if (null != adapter && !GetAdapterByID(adapter.DeviceInfo.Id, out existing))
                {
                    AdapterList.Add(adapter);
                }
            }
        }

        public void RemoveAdapter(GenericAdapter adapter)
        {
            lock (_lock)
            {
                AdapterList.Remove(adapter);
            }
        }

        /// <summary>
        /// Finds the adapter of the device with this id; false with a null adapter when there is
        /// none.
        /// </summary>
        public bool GetAdapterByID(AdapterId adapterId, out GenericAdapter adapter)
        {
            adapter = null;
            if (null == adapterId)
            {
                return false;
            }
            lock (_lock)
            {
                adapter = AdapterList.Find(o => o.DeviceInfo.Id == adapterId);
            }
            return null != adapter;
        }

        /// <summary>
        /// Stops every adapter and empties the collection. Adapters are detached from their
        /// devices (which may drop their links) only when disconnectNetworks is set; when the
        /// service stops the links are left as they are.
        /// </summary>
        public void RemoveAllGenericAdapter(bool disconnectNetworks)
        {
            List<GenericAdapter> adapters;
            lock (_lock)
            {
                adapters = new List<GenericAdapter>(AdapterList);
                AdapterList.Clear();
            }
            foreach (GenericAdapter adapter in adapters)
            {
                try
                {
                    adapter.StopScanning();
                    if (disconnectNetworks)
                    {
                        adapter.Detach();
                    }
                }
                catch (System.Exception ex)
                {
                    _log.Error(ex, "Failed to remove adapter {0}", adapter.DeviceInfo.Id);
                }
            }
        }
    }
}
