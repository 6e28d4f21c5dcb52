/*
 * Extends IDataStore with transactions and SQL calls that take params arguments, each reporting
 * success as a bool.
 */
namespace sydeTix.DataStoreHelpers
{
    public interface IRelationalDB : IDataStore
    {
        bool BeginTransaction();
        bool CommitTransaction();
        bool RollbackTransaction();
        /// <summary>
        /// Query results come back through the out parameter.
        /// </summary>
        bool GetView(string sql, out object itemValue, params object[] parameters);
        bool GetSingleItem(string sql, out object itemValue, params object[] parameters);
        bool ExecuteSQL(string sql, params object[] parameters);
        bool ExecuteSQLScript(string scriptFilePath);
    }
}
