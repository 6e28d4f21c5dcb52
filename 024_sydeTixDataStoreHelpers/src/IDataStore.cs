/*
 * Declares a disposable data store that is opened with an access level and later closed.
 */
using System;

namespace sydeTix.DataStoreHelpers
{
    public interface IDataStore : IDisposable
    {
        bool IsOpen { get; }

        IDatastoreDescriptor DatastoreInfo { get; }

        bool Open(accessType requestedAccess);

        bool Close();
    }
}
