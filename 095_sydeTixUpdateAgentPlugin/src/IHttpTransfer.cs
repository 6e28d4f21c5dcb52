/*
 * Defines the int codes that the service's command handlers return, and the contract for string,
 * whole-file and byte-range chunk HTTP transfers.
 */
using sydeTix.UpdateAgent.Plugin.ClientTransactions;
using sydeTix.Logger;
using sydeTix.Constants;

namespace sydeTix.UpdateAgent.Plugin
{
    /// <summary>
    /// UpdateAgentService casts these to int, so callers see 0 for success and 1 for failure.
    /// </summary>
    enum RetCodes
    {
        Success = 0,
        Failed = 1,
        AuthRequired = 2
    }

    interface IHttpTransfer 
    {
        string DownloadString(string url);

        string UploadString(string url,string buffer);

        bool DownloadFile(string url, string fileLoc, out string filename, bool allowDirect = true);

        bool UploadFile(string url, string fileLoc);       

        bool DownloadFileChunck(string url, FileManifest fileManifest, int startByte, int chunkSize, out byte[] data);
    }
}
