/*
 * Declares one method that returns a store path as a string.
 */
namespace sydeTix.DataStoreHelpers
{
    public interface IDataStorePath
    {
        string GetStorePath();
    }
}
