/*
 * Enums for transfer direction, file format and resource status used by file manifests.
 */
namespace sydeTix.UpdateAgent.Plugin.ClientTransactions
{
    public enum Direction { Upload, Download}
    public enum Format { Zip, Msi, SQLite, SQL, Other }
    public enum ResourceStatus { Pending, Transfering, Transferred, Processing, Processed, Failed, NeedSoftwareUpdate, Unknown };

}
