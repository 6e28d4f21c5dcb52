/*
 * Checks, ignoring case, whether the machine's domain equals an expected domain name. Execute
 * first reads the domain through NetUtilities.GetMachineDomain and fails outright if that call
 * fails. It then compares the domain with the URI of each entry in a resource looked up by id, or,
 * for the static datasource, with inputParams.Data itself. The adapter type is never read, and a
 * troubleshooting entry is logged on a match only when disableTSLogging is false.
 */
using System;
using System.Collections.Generic;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.Shared.VenueDiscovery
{
    public class OpcodeDNSSuffix : IOpcodeInterface
    {

        const string _WIRELESS_ADAPTER = "wireless";
        const string _ETHERNET_ADAPTER = "ethernet";
        const string _ANY_ADAPTER = "any";
        const string _DATASOURCE_RESOURCE = "resource";
        const string _DATASOURCE_STATIC = "static";
        /// <summary>
        /// Fixed probe type returned by GetOpcodeProbeType.
        /// </summary>
        const OpcodeProbeType _PROBETYPE = OpcodeProbeType.LOCAL;
        
        IAppLog m_log;
        
        public OpcodeDNSSuffix()
        {
            m_log = new AppLog("", true);
        }

        #region IOpcodeInterface Members

        public OpcodeProbeType GetOpcodeProbeType()
        {
            return _PROBETYPE;
        }

        public VENUE_DISCOVERY_RETURN_CODES Execute(CONDITION_PARAMS inputParams, bool disableTSLogging)
        {
            try
            {
                string domain = string.Empty;
                NetUtilities netUtil = new NetUtilities();
                // The domain is fetched before the datasource is inspected, so a failed lookup
                // returns FAILED even when the datasource is unknown.
                bool retCode = netUtil.GetMachineDomain(ref domain);
                
                if (retCode == false)
                {
                    m_log.Info("OpcodeDNSSuffix :GetMachineDomain Failed");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }
                m_log.Info("OpcodeDNSSuffix :Current Machine domain is {0}", domain );
                

                if (inputParams.Datasource == _DATASOURCE_RESOURCE)
                {
                    //resource=DataSourceId
                    Resource resource = new Resource();
                    List<RESOURCE_DATA> resourceData = new List<RESOURCE_DATA>();
                    // Data holds the resource id; a failed lookup returns
                    // ERROR_INVALID_RESOURCE_ID.
                    VENUE_DISCOVERY_RETURN_CODES ret = ResourceManager.ResourceManagerInstance.GetResource(inputParams.Data, ref resource);
                    if (ret != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        m_log.Info("OpcodeDNSSuffix :Could not get resource associated to resource id" + inputParams.Data);
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_RESOURCE_ID;
                    }
                    resourceData = resource.GetResourceData();
                    // Entries are tried in order, and the first URI equal to the domain wins.
                    // Example: domain CORP.example and URIs [lab.example, corp.example] match on
                    // the second entry once both sides are lowercased.
                    for (int i = 0; i < resourceData.Count; i++)
                    {
                        VerboseLogger.Instance.Log(String.Format("Current Machine domain is {0} . Configured Domain is {1}", domain, resourceData[i].URI));
                        m_log.Info("OpcodeDNSSuffix :Current Machine domain is {0} . Configured Domain is {1}", domain, resourceData[i].URI);
                        // A null URI throws here, and the catch turns that into FAILED.
                        if (domain.ToLower() == resourceData[i].URI.ToLower())
                        {
                            if (disableTSLogging == false)
                            {
                                TSLogger troubleShootLog = new TSLogger();
                                troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", "Machine Domain", domain);
                            }
                            return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                        }
                    }
                }
                else if (inputParams.Datasource == _DATASOURCE_STATIC)
                {
                    //static= DomainName
                    if (domain.ToLower() == inputParams.Data.ToLower())
                    {
                        if (disableTSLogging == false)
                        {
                            TSLogger troubleShootLog = new TSLogger();
                            troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", "Machine Domain", domain);
                        }
                        return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                    }
                }
                else
                {
                    // Any datasource other than resource or static is treated as invalid input.
                    m_log.Info("OpcodeDNSSuffix : Unknown datasource");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }
            }
            catch (Exception ex)
            {
                m_log.Error("OpcodeDNSSuffix : Exception {0}", ex.Message);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
            // Reached when the domain matched no resource entry or differed from the static name.
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }
        #endregion
    }
}
