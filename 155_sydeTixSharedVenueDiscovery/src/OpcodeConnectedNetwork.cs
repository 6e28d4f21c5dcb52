/*
 * Decides whether the network the adapter is currently connected to matches a configured network
 * name, acting as a LOCAL probe. Execute first requires a non-empty ConnectedNetwork. It then
 * compares that name case-insensitively, depending on Datasource, either against each entry of the
 * resource named by Data or against Data itself. The first match returns SUCCEEDED and, unless
 * disabled, writes a troubleshooting entry; no match falls through to FAILED.
 */
using System;
using System.Collections.Generic;

namespace sydeTix.Shared.VenueDiscovery
{
    public  class OpcodeConnectedNetwork :IOpcodeInterface
    {
        const string _ANY_ADAPTER = "any";
        const string _WIRELESS_ADAPTER = "wireless";
        const string _ETHERNET_ADAPTER = "ethernet";

        const string _DATASOURCE_RESOURCE = "resource";
        const string _DATASOURCE_STATIC = "static";

        /// <summary>
        /// LOCAL lets Condition still run this check when only local lookups are allowed.
        /// </summary>
        const OpcodeProbeType _PROBETYPE = OpcodeProbeType.LOCAL;
        sydeTix.Logger.IAppLog m_log;

        public OpcodeConnectedNetwork()
        {
            m_log = new sydeTix.Logger.AppLog("", true);
        }

        public OpcodeProbeType GetOpcodeProbeType()
        {
            return _PROBETYPE;
        }

        public VENUE_DISCOVERY_RETURN_CODES Execute(CONDITION_PARAMS inputParams, bool disableTSLogging)
        {
            try
            {
                string locConnectedNetwork = string.Empty;
                // Null and empty network names are both rejected before any data source is read,
                // so no configured entry can ever match an empty name.
                if (!string.IsNullOrEmpty(inputParams.ConnectedNetwork))
                {
                    locConnectedNetwork = inputParams.ConnectedNetwork;
                }
                if (string.IsNullOrEmpty(locConnectedNetwork))
                {
                    m_log.Info("OpcodeConnectedNetwork : connected network name not specified");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }

                if (inputParams.Datasource == _DATASOURCE_RESOURCE)
                {
                    Resource resourceData = new Resource();
                    List<RESOURCE_DATA> lstResourceData = new List<RESOURCE_DATA>();

                    // Data is the resource ID from the condition's ResourceName; a lookup failure
                    // is reported as ERROR_INVALID_RESOURCE_ID.
                    VENUE_DISCOVERY_RETURN_CODES ret = ResourceManager.ResourceManagerInstance.GetResource(inputParams.Data, ref resourceData);

                    if (ret != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        m_log.Info("OpcodeConnectedNetwork :Could not get resource associated to resource id" + inputParams.Data);
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_RESOURCE_ID;
                    }
                    lstResourceData = resourceData.GetResourceData();

                    for (int i = 0; i < lstResourceData.Count; i++)
                    {

                        string locNetworkName = lstResourceData[i].Value;
                        // Entries with an empty Value are skipped silently rather than failing the
                        // condition.
                        if (!string.IsNullOrEmpty(locNetworkName))
                        {
                            m_log.Info(string.Format("OpcodeConnectedNetwork: Current Connected network: {0}  Configured Network: {1}", locConnectedNetwork, locNetworkName));
                            sydeTix.galroLor.VerboseLogger.Instance.Log(string.Format("Current Connected network: {0}  Configured Network: {1}", locConnectedNetwork, locNetworkName));

                            // Both sides are lowercased before comparing, so GuestNet matches
                            // guestnet; no trimming is done, so surrounding spaces still make the
                            // names differ.
                            if (locNetworkName.ToLower().Equals(locConnectedNetwork.ToLower()))
                            {
                                if (disableTSLogging == false)
                                {
                                    sydeTix.galroLor.TSLogger tslogger = new sydeTix.galroLor.TSLogger();
                                    tslogger.Log(sydeTix.galroLor.TROUBLESHOOT_LOGLEVEL.OFF, "CND", "CND_EVALUATION_PASSED", "ConnectedNetwork", locNetworkName);
                                }
                                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                            }
                        }
                    }
                }
                else if (inputParams.Datasource == _DATASOURCE_STATIC)
                {
                    // Static data is a single network name taken directly from Data; an empty name
                    // is treated as invalid input.
                    string locNetworkName = inputParams.Data;
                    if (string.IsNullOrEmpty(locNetworkName))
                    {
                        m_log.Info("OpcodeConnectedNetwork : Invalid network name specified ");
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                    }

                    // A mismatch leaves this branch without returning and ends at the final
                    // FAILED.
                    if (locNetworkName.ToLower().Equals(locConnectedNetwork.ToLower()))
                    {
                        if (disableTSLogging == false)
                        {
                            sydeTix.galroLor.TSLogger tslogger = new sydeTix.galroLor.TSLogger();
                            tslogger.Log(sydeTix.galroLor.TROUBLESHOOT_LOGLEVEL.OFF, "CND", "CND_EVALUATION_PASSED", "ConnectedNetwork", locNetworkName);
                        }
                        return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                    }
                }
                else
                {
                    // Datasource values other than resource or static count as invalid input.
                    m_log.Info("OpcodeConnectedNetwork : Unknown datasource");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }
            }
            catch (Exception e)
            {
                m_log.Error("OpcodeConnectedNetwork :Exception {0}", e.Message);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
            // Reached when no configured name matched, including when the resource has no entries.
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }
    }
}
