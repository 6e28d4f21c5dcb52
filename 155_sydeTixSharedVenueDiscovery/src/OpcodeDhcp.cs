/*
 * Checks whether the DHCP server of the chosen adapter is one of the expected DHCP servers for a
 * venue. Execute reads a single DHCP server address from the adapter properties as a string. It
 * then resolves expected host addresses, from each entry of a resource fetched by id or from
 * inputParams.Data directly. It returns SUCCEEDED when a resolved address equals the adapter's
 * string exactly. Missing adapter data does not stop the check; unknown adapter types, unknown
 * datasources, lookup failures and exceptions lead to failure codes.
 */
using System;
using System.Collections.Generic;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.Shared.VenueDiscovery
{
    /// <summary>
    /// Probe for OPCODE_TYPE.DHCPSERVER; OpcodeFactory creates one.
    /// </summary>
    public class OpcodeDHCP : IOpcodeInterface
    {
        const string _ANY_ADAPTER = "any";
        const string _WIRELESS_ADAPTER = "wireless";
        const string _ETHERNET_ADAPTER = "ethernet";
        const string _DATASOURCE_RESOURCE = "resource";
        const string _DATASOURCE_STATIC = "static";
        /// <summary>
        /// Fixed probe type returned by GetOpcodeProbeType.
        /// </summary>
        const OpcodeProbeType _PROBETYPE = OpcodeProbeType.LOCAL;
        IAppLog m_log;
        
        public OpcodeDHCP()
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
                m_log.Verbose("OpcodeDHCP check - start");

                // Holds a single address string. It stays string.Empty when the adapter supplies
                // none, and the check still goes on.
                string dhcpServerAddresses = string.Empty;

                // Wireless leaves the address empty without a log entry when data is missing,
                // while ethernet and any log an error first. In all three cases, resolution and
                // comparison still run.
                if (inputParams.AdapterType == _WIRELESS_ADAPTER)
                {
                    if (inputParams.AdapterProperty != null && inputParams.AdapterProperty.DhcpServerAddress != null )
                    {
                        dhcpServerAddresses = inputParams.AdapterProperty.DhcpServerAddress.ToString();
                    }
                }
                else if (inputParams.AdapterType == _ETHERNET_ADAPTER)
                {
                    if (inputParams.AdapterProperty != null )
                    {
                        if(inputParams.AdapterProperty.DhcpServerAddress != null)
                        { 
                        dhcpServerAddresses = inputParams.AdapterProperty.DhcpServerAddress.ToString();
                        }
                        else
                        {
                            m_log.Error("DhcpServerAddress is null for ethernet. Venue detection will fail");
                        }
                    }
                    else
                    {
                        m_log.Error("AdapterProperty is null for ethernet. Venue detection will fail");
                    }
                }
                else if (inputParams.AdapterType == _ANY_ADAPTER)
                {
                    if (inputParams.AdapterProperty!=null)
                    {
                       if(inputParams.AdapterProperty.DhcpServerAddress != null)
                       {
                        dhcpServerAddresses = inputParams.AdapterProperty.DhcpServerAddress.ToString();
                       }
                        else
                       {
                         m_log.Error("DhcpServerAddress is null. Venue detection will fail");
                       }
                }
                else
                {
                     m_log.Error("AdapterProperty is null. Venue detection will fail");
                }
                }
                else
                {
                    // Other adapter types return FAILED before any resource lookup.
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                NetUtilities netUtil = new NetUtilities();
                if (inputParams.Datasource == _DATASOURCE_RESOURCE)
                {
                    Resource resource = new Resource();
                    List<RESOURCE_DATA> resourceData = new List<RESOURCE_DATA>();
                    // Data holds the resource id here; a failed lookup returns
                    // ERROR_INVALID_RESOURCE_ID.
                    VENUE_DISCOVERY_RETURN_CODES ret = ResourceManager.ResourceManagerInstance.GetResource(inputParams.Data, ref resource);
                    if (ret != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        m_log.Info("OpcodeDHCP :Could not get resource associated to resource id" + inputParams.Data);
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_RESOURCE_ID;
                    }
                    resourceData = resource.GetResourceData();
                    
                    for (int i = 0; i < resourceData.Count; i++)
                    {
                        List<string> ipAddr = new List<string>();
                        // Each entry's HostAddress is resolved; an entry that fails is logged and
                        // skipped, so later entries are still tried.
                        NETUTIL_ERROR_CODES retcode = netUtil.GetIPAddressByHostName(resourceData[i].HostAddress, ref ipAddr);
                        if (retcode != NETUTIL_ERROR_CODES.NETUTIL_ERROR_NONE)
                        {
                            m_log.Info("OpcodeDHCP : Error in resolving hostaddress " + resourceData[i].HostAddress);
                            continue;
                        }

                        for (int j = 0; j < ipAddr.Count; j++)
                        {
                            m_log.Info(String.Format("OpcodeDHCP: Current DHCP server IP Address: {0}   Configured DHCP Server IP Address: {1}", dhcpServerAddresses, ipAddr[j]));
                            VerboseLogger.Instance.Log(String.Format("Current DHCP server IP Address: {0}   Configured DHCP Server IP Address: {1}", dhcpServerAddresses, ipAddr[j]));
                            if (dhcpServerAddresses == ipAddr[j])
                            {
                                if (disableTSLogging == false)
                                {
                                    TSLogger troubleShootLog = new TSLogger();
                                    troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", "DHCP", dhcpServerAddresses);
                                }
                                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                            }
                        }
                    }
                    // Logs the datasource kind, not the resource id, then falls through to the
                    // final FAILED.
                    m_log.Info("Detection failed for resource {0} ", OpcodeDHCP._DATASOURCE_RESOURCE);
                }
                else if (inputParams.Datasource == _DATASOURCE_STATIC)
                {
                    List<string> ipAddr = new List<string>();
                    // For the static datasource, Data is the host name, and a resolution failure
                    // fails the whole check with FAILED.
                    NETUTIL_ERROR_CODES retcode = netUtil.GetIPAddressByHostName(inputParams.Data, ref ipAddr);
                    if (retcode != NETUTIL_ERROR_CODES.NETUTIL_ERROR_NONE)
                    {
                        m_log.Info("OpcodeDHCP :Could not resolve host address " + inputParams.Data);
                        return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                    }
                   
                    //compare IP address of hostname to current dhcp server IP address
                    for (int i = 0; i < ipAddr.Count; i++)
                    {
                        // Exact string comparison against the single adapter address.
                        if (dhcpServerAddresses == ipAddr[i])
                        {
                            if (disableTSLogging == false)
                            {
                                TSLogger troubleShootLog = new TSLogger();
                                troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", "DHCP", dhcpServerAddresses);
                            }
                            return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                        }
                    }
                    m_log.Info("Detection failed for resource {0} ", OpcodeDHCP._DATASOURCE_STATIC);
                }
                else
                {
                    // Any datasource other than resource or static is treated as invalid input.
                    m_log.Info("OpcodeDHCP : Unknown datasource");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }
            }
            catch (Exception ex)
            {
                m_log.Error("OpcodeDHCP :Exception {0}", ex.Message);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
            // Reached after every comparison misses.
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }
        #endregion
    }
}
