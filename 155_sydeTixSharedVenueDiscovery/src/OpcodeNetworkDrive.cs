/*
 * Decides whether a network directory is reachable by checking whether a path exists. The path
 * comes either from each entry of a configured resource or directly from the condition data. The
 * first existing path yields SUCCEEDED and, unless troubleshooting logging is disabled, a pass
 * record. Otherwise the result is FAILED, while a bad resource id or an unsupported datasource
 * gets its own error code.
 */
using System;
using System.Collections.Generic;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace sydeTix.Shared.VenueDiscovery
{
    public class OpcodeNetworkDrive : IOpcodeInterface
    {
        private const string _DATASOURCE_RESOURCE = "resource";
        private const string _DATASOURCE_STATIC = "static";
        private const OpcodeProbeType _PROBETYPE = OpcodeProbeType.REMOTE;
        private sydeTix.Logger.IAppLog m_log;

        /// <summary>
        /// Each instance owns its own application log, and Execute keeps no other state between
        /// calls.
        /// </summary>
        public OpcodeNetworkDrive()
        {
            m_log = new sydeTix.Logger.AppLog("", true);
        }
        public OpcodeProbeType GetOpcodeProbeType()
        {
            return OpcodeProbeType.REMOTE;
        }
        /// <summary>
        /// Exceptions are logged and mapped to FAILED. A missing directory is also FAILED, so the
        /// return code alone does not tell the two apart.
        /// </summary>
        public VENUE_DISCOVERY_RETURN_CODES Execute(sydeTix.Shared.VenueDiscovery.CONDITION_PARAMS inputParams,bool disableTSLogging)
        {
            try
            {
                if (inputParams.Datasource == _DATASOURCE_RESOURCE)
                {
                    Resource resource = new Resource();
                    List<RESOURCE_DATA> resourceData = new List<RESOURCE_DATA>();
                    VENUE_DISCOVERY_RETURN_CODES retStatus = ResourceManager.ResourceManagerInstance.GetResource(inputParams.Data, ref resource);
                    if (retStatus != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        // The resource id is appended without a separator.
                        m_log.Info("OpcodeNetworkDrive :Could not get resource associated to resource id"+ inputParams.Data);
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_RESOURCE_ID;
                    }
                    resourceData = resource.GetResourceData();
                    // Entries are tried in order, and the first existing directory wins. Entries
                    // with an empty URI are skipped, and a resource with no entries falls through
                    // to FAILED.
                    for (int i = 0; i < resourceData.Count; i++)
                    {
                        string paramPath = string.Empty;
                        paramPath = resourceData[i].URI;
                        if (!string.IsNullOrEmpty(paramPath))
                        {
                             // Directory.Exists returns false rather than throwing when the path
                             // is missing, inaccessible or malformed, so an unreachable share just
                             // moves on to the next entry.
                             bool pathExists = System.IO.Directory.Exists(paramPath);
                             if (pathExists)
                             {
                                 if (!disableTSLogging)
                                 {
                                     TSLogger objLogger = new TSLogger();
                                     objLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", new object[] { "Network Directory", paramPath });

                                 }
                                 return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                             }

                        }
                    }
                }
                else if (inputParams.Datasource == _DATASOURCE_STATIC)
                {
                    // In static mode the condition data is itself the directory path, and an empty
                    // value is an input error rather than a failed check.
                    string paramPath = inputParams.Data;
                    if (string.IsNullOrEmpty(paramPath))
                    {
                        m_log.Info("OpcodeNetworkDrive : Data string is Null or empty");
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                    }
                   
                    bool pathExists = System.IO.Directory.Exists(paramPath);
                    if (pathExists)
                    {
                        m_log.Info("OpcodeNetworkDrive: Detected Network Drive " + paramPath);
                        VerboseLogger.Instance.Log("Detected Network Drive " + paramPath);
                        if (!disableTSLogging)
                        {
                            TSLogger objLogger = new TSLogger();
                            objLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", new object[] { "Network Directory", paramPath });

                        }
                        return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                    }
                    else
                    {
                        // There is no return here: control leaves the try block and reaches the
                        // final FAILED.
                        m_log.Info("OpcodeNetworkDrive: Failed to Detect Network Drive " + paramPath);
                        VerboseLogger.Instance.Log("Failed to Detect Network Drive " + paramPath);
                        
                    }
                }
                else
                {
                    // Any datasource other than resource or static, including null, is reported as
                    // invalid input rather than as a failed check.
                    m_log.Info("OpcodeNetworkDrive : Datasource is invalid");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }
            }
            catch (Exception exception)
            {
               m_log.Error("OpcodeNetworkDrive :Exception {0}", exception.Message);
               return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }
    }
}
