/*
 * Checks whether the host names listed in a venue resource still resolve to the IP addresses set
 * for them. Execute accepts the wireless, ethernet or any adapter type and loads the resource
 * named by inputParams.Data through ResourceManager. It resolves each entry's HostName and returns
 * SUCCEEDED as soon as one resolved address equals that entry's HostAddress. Only the resource
 * datasource is handled; other datasources, unaccepted adapter types, lookup failures and
 * exceptions lead to failure codes.
 */
using System;
using System.Collections.Generic;
using sydeTix.galroLor;
using sydeTix.Logger;
namespace sydeTix.Shared.VenueDiscovery
{
    public class OpcodeDNSHost : IOpcodeInterface
    {
        const string _ANY_ADAPTER = "any";
        const string _WIRELESS_ADAPTER = "wireless";
        const string _ETHERNET_ADAPTER = "ethernet";
        const string _DATASOURCE_RESOURCE = "resource";
        const string _DATASOURCE_STATIC = "static";
	    /// <summary>
	    /// Fixed probe type returned by GetOpcodeProbeType; it is REMOTE here, while the other
	    /// probes in this document report LOCAL.
	    /// </summary>
	    const OpcodeProbeType _PROBETYPE = OpcodeProbeType.REMOTE;
        IAppLog m_log;
        
        public OpcodeDNSHost()
        {
            m_log = new AppLog("", true);
        }

        #region IOpcodeInterface Members

        public OpcodeProbeType GetOpcodeProbeType()
        {            
            return _PROBETYPE;
        }

        public VENUE_DISCOVERY_RETURN_CODES Execute(CONDITION_PARAMS inputParams,bool disableTSLogging)
        {
            try
            {
                // Only the wireless test lowercases AdapterType first; ethernet and any must match
                // exactly. A null AdapterType throws here, and the catch turns that into FAILED.
                // Any other type skips to the final FAILED without logging.
                if ((inputParams.AdapterType.ToLower() == _WIRELESS_ADAPTER) || (inputParams.AdapterType == _ETHERNET_ADAPTER) || (inputParams.AdapterType == _ANY_ADAPTER))
                {
                    NetUtilities netUtil = new NetUtilities();
                    if (inputParams.Datasource == _DATASOURCE_RESOURCE)
                    {
                        Resource resource = new Resource();
                        List<RESOURCE_DATA> resourceData = new List<RESOURCE_DATA>();
                        // Data holds the resource id; a failed lookup returns
                        // ERROR_INVALID_RESOURCE_ID.
                        VENUE_DISCOVERY_RETURN_CODES ret = ResourceManager.ResourceManagerInstance.GetResource(inputParams.Data, ref resource);
                        if (ret != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                        {
                            m_log.Info("OpcodeDNSHost : Resource is is invalid");
                            return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_RESOURCE_ID;
                        }
                        resourceData = resource.GetResourceData();
                        for (int i = 0; i < resourceData.Count; i++)
                        {
                            List<string> ipAddress = new List<string>();
                            NETUTIL_ERROR_CODES retcode = netUtil.GetIPAddressByHostName(resourceData[i].HostName, ref ipAddress);
                            // Entries whose name fails to resolve are skipped without a log entry,
                            // and the next entry is tried.
                            if (retcode == NETUTIL_ERROR_CODES.NETUTIL_ERROR_NONE)
                            {
                                for (int j = 0; j < ipAddress.Count; j++)
                                {
                                    m_log.Info(String.Format("OpcodeDNSHost: Resolved IP Address of Host name : {0} is {1}", resourceData[i].HostName, ipAddress[j]));
                                    m_log.Info(String.Format("OpcodeDNSHost: Configured IP Address is {0}", resourceData[i].HostAddress));
                                    VerboseLogger.Instance.Log(String.Format("Resolved IP Address of Host name : {0} is {1}", resourceData[i].HostName, ipAddress[j]));
                                    VerboseLogger.Instance.Log(String.Format("Configured IP Address is {0}", resourceData[i].HostAddress));

                                    if (resourceData[i].HostAddress == ipAddress[j])
                                    {
                                        if (disableTSLogging == false)
                                        {
                                            TSLogger troubleShootLog = new TSLogger();
                                            troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", "DNS Host", resourceData[i].HostAddress);
                                        }
                                        return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any datasource other than resource, including static, is reported as
                        // ERROR_DATASOURCE_UNAVAILABLE.
                        m_log.Info("OpcodeDNSHost : Invalid datasource");
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_DATASOURCE_UNAVAILABLE;
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.Error("OpcodeDNSHost :Exception {0}", ex.Message);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
            // Reached when no entry resolved to its set address, or when the adapter type was not
            // accepted.
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }
        #endregion
    }
    
}
