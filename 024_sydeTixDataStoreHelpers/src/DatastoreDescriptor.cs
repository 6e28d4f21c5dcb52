/*
 * Mutable holder describing a data store: its name, storage medium, allowed access and the
 * physical resource it lives at. The backing fields are protected, so subclasses can set them
 * directly without going through the properties.
 */
namespace sydeTix.DataStoreHelpers
{
    public class DatastoreDescriptor : IDatastoreDescriptor
    {
        protected string storeName;
        protected storageType storageMedia;
        protected accessType access;
        protected string physicalResource;

        public string StoreName
        {
            get { return storeName; }
            set { storeName = value; }
        }

        public storageType StorageMedia
        {
            get { return storageMedia; }
            set { storageMedia = value; }
        }

        public accessType AllowedAccess
        {
            get { return access; }
            set { access = value; }
        }

        public string PhysicalResource
        {
            get
            {
                return physicalResource;
            }
            set { physicalResource = value; }
        }
    }
}
