/*
 * Base class for data stores. It holds a descriptor of the store's medium and location plus a
 * logger, and leaves opening, closing and disposal to subclasses. The constructors either build a
 * descriptor from a location string or take one that is already made, with or without a logger
 * supplied by the caller.
 */
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.DataStoreHelpers
{
    public abstract class AbstractDataStore : IDataStore
    {
        protected IDatastoreDescriptor _datastoreDescriptor;
        protected IAppLog _log;

        public bool IsOpen { get; protected set; }

        public abstract bool Open(accessType requestedAccess);

        public abstract bool Close();

        public abstract void Dispose();

        public IDatastoreDescriptor DatastoreInfo
        {
            get { return _datastoreDescriptor; }
        }

        /// <summary>
        /// Leaves the descriptor null. Because it is private, only code inside this class can call
        /// it.
        /// </summary>
        private AbstractDataStore()
        {
            _log = new AppLog("", true);
        }

        public AbstractDataStore(string datastoreLocation)
        {
            _log = new AppLog("", true);

            _datastoreDescriptor = new DatastoreDescriptor();
            // Only PhysicalResource is set here, so the store name, medium and access keep their
            // default values.
            _datastoreDescriptor.PhysicalResource = datastoreLocation;
        }

        public AbstractDataStore(IDatastoreDescriptor datastoreDescriptor)
        {
            _log = new AppLog("", true);
            _datastoreDescriptor = datastoreDescriptor;
        }

        public AbstractDataStore(IDatastoreDescriptor datastoreDescriptor, IAppLog log)
        {
            // The caller's logger is taken as given, so passing null leaves the log null.
            _log = log;
            _datastoreDescriptor = datastoreDescriptor;
        }

    }
}
