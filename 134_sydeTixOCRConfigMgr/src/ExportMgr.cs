using System;
using System.IO;
using sydeTix.Logger;

namespace sydeTix.OCRConfigMgr
{
    /// <summary>
    /// Exports the campus configuration: the user's campus networks file, with its connection
    /// methods and Wi-Fi entries, copied to the export location.
    /// </summary>
    internal class ExportMgr : IExport
    {
        private readonly IAppLog _log = new AppLog("`OCRConfigMgr: ", true);

        public bool ExportCampusConfigData(string exportLocation)
        {
            try
            {
                string campusNetworksFile = XMLFilesPathHelper.GetCampusNetworkStoreFilePath();
                if (string.IsNullOrEmpty(exportLocation) || !File.Exists(campusNetworksFile))
                {
                    _log.Info("Nothing to export to {0}", exportLocation);
                    return false;
                }
                File.Copy(campusNetworksFile, exportLocation, true);
                return true;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return false;
            }
        }
    }
}
