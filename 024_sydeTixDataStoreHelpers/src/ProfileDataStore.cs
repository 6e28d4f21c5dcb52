/*
 * Base for stores that describe a profile data source by name, file name and location. All three
 * stay empty strings until a subclass's InitializeFrom fills them in from a store directory.
 */
namespace sydeTix.DataStoreHelpers
{
    public abstract class ProfileDataStore : IProfileDataStore
    {
        protected string _dataStoreName = "";
        protected string _dataStoreLocation = "";
        protected string _dataStoreFileName = "";

        public string DataStoreName
        {
            get { return _dataStoreName; }
        }

        public string DataStoreFileName
        {
            get { return _dataStoreFileName; }
        }

        public string DataStoreLocation
        {
            get { return _dataStoreLocation; }
        }

        protected ProfileDataStore()
        {
        }

        public abstract bool InitializeFrom(string storePath);
    }
}
