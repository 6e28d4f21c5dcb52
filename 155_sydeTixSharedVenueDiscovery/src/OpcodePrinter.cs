/*
 * Checks whether a network printer is available and maps the outcome to a venue discovery return
 * code. Printer paths come either from each entry of a configured resource or directly from the
 * condition data. Each path is handed to NetUtilities.TestNetworkPrinterAvailability. The first
 * path that returns code zero produces SUCCEEDED and, unless troubleshooting logging is disabled,
 * a pass record. Otherwise the result is FAILED.
 */
using System;
using sydeTix.galroLor;
using sydeTix.Logger;
using System.Collections.Generic;

namespace sydeTix.Shared.VenueDiscovery
{
    public class OpcodePrinter : IOpcodeInterface
    {
        private const string _DATASOURCE_RESOURCE = "resource";
        private const string _DATASOURCE_STATIC = "static";
        private const OpcodeProbeType _PROBETYPE = OpcodeProbeType.REMOTE;
        private sydeTix.Logger.IAppLog m_log;
        /// <summary>
        /// Each instance owns its own application log, and Execute keeps no other state between
        /// calls.
        /// </summary>
        public OpcodePrinter()
        {
            m_log = new sydeTix.Logger.AppLog("", true);
        }
        public OpcodeProbeType GetOpcodeProbeType()
        {
            return OpcodeProbeType.REMOTE;
        }
        public VENUE_DISCOVERY_RETURN_CODES Execute(sydeTix.Shared.VenueDiscovery.CONDITION_PARAMS inputParams,bool disableTSLogging)
        {
            try
            {
                NetUtilities objNetUtilities = new NetUtilities();

                if (inputParams.Datasource == _DATASOURCE_RESOURCE)
                {
                    Resource resource = new Resource();
                    List<RESOURCE_DATA> resourceData = new List<RESOURCE_DATA>();
                    // An unknown resource id returns ERROR_INVALID_RESOURCE_ID rather than FAILED,
                    // so configuration errors stay distinguishable from an unavailable printer.
                    VENUE_DISCOVERY_RETURN_CODES retStatus = ResourceManager.ResourceManagerInstance.GetResource(inputParams.Data, ref resource);
                    if (retStatus != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        m_log.Info("OpcodePrinter :Could not get resource associated to resource id" + inputParams.Data);
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_RESOURCE_ID;
                    }
                    resourceData = resource.GetResourceData();
                    // Entries are tried in order, and an empty URI is skipped. The search ends at
                    // the first available printer, and a resource with no entries falls through to
                    // FAILED.
                    for (int i = 0; i < resourceData.Count; i++)
                    {
                        string printerPath = resourceData[i].URI;
                        
                        if (!string.IsNullOrEmpty(printerPath))
                        {
                            // A zero result code counts as available; any other code moves on
                            // silently to the next entry.
                            NETUTIL_ERROR_CODES retVal = objNetUtilities.TestNetworkPrinterAvailability(printerPath);
                            if (retVal == 0)
                            {
                                if (!disableTSLogging)
                                {
								    TSLogger objLogger=new TSLogger();
                                    objLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", new object[] { "Printer", printerPath });

                                }
                                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                            }
                        }
                    }
                }
                else if (inputParams.Datasource == _DATASOURCE_STATIC)
                {
                    // In static mode the condition data is itself the printer path, and an empty
                    // value is an input error rather than a failed check.
                    string printerPath = inputParams.Data;
                    if (string.IsNullOrEmpty(printerPath))
                    {
                        m_log.Info("OpcodePrinter : Data string is Null or empty");
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                    }
                    VerboseLogger.Instance.Log(string.Format("Detecting Network Printer {0}",printerPath)); 
                    
                    NETUTIL_ERROR_CODES retVal = objNetUtilities.TestNetworkPrinterAvailability(printerPath);
                    if (retVal == 0)
                    {
                        VerboseLogger.Instance.Log(string.Format("Printer Detected "));
                        if (!disableTSLogging)
                        {
                            TSLogger objLogger = new TSLogger();
                            objLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", new object[] { "Printer", printerPath });

                        }
                        return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                    }
                    // There is no return here: control leaves the try block and reaches the final
                    // FAILED.
                    VerboseLogger.Instance.Log(string.Format("Failed to Detect Printer"));
                    
                }
                else
                {
                    // An unknown or null datasource is reported as invalid input.
                    m_log.Info("OpcodePrinter : Datasource is invalid");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }
            }
            catch (Exception exception)
            {
               // Exceptions from the availability test or the resource lookup are logged and
               // become FAILED.
               m_log.Error("OpcodePrinter :Exception {0}", exception.Message);
               return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }
    }
}
