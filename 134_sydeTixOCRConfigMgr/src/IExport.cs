using sydeTix.EngineDefinitions;
using sydeTix.DataStoreHelpers;
using sydeTix.Constants;

namespace sydeTix.OCRConfigMgr
{
     /// <summary>
    /// Exports the campus configuration data 
    /// </summary>
    internal interface IExport
    {
        /// <summary>
        /// Writes the campus configuration to exportLocation; returns success.
        /// </summary>
        bool ExportCampusConfigData(string exportLocation);
    }
}
