/*
 * Checks whether any DNS server set on the chosen network adapter matches an expected server, and
 * reports the result as a venue-discovery return code. Execute first collects the adapter's DNS
 * server addresses as strings. It then gets the expected addresses by resolving host addresses,
 * taken either from each entry of a resource fetched through ResourceManager or from the literal
 * in inputParams.Data. It returns SUCCEEDED on the first exact string match. Unknown adapter
 * types, unknown datasources, lookup failures and exceptions each map to a failure code, and a
 * troubleshooting entry is written only on success when disableTSLogging is false.
 */
using System;
using System.Collections.Generic;
using sydeTix.galroLor;
using sydeTix.Logger;
namespace sydeTix.Shared.VenueDiscovery
{
    /// <summary>
    /// Probe for the DNS condition; OpcodeFactory creates one for OPCODE_TYPE.DNS.
    /// </summary>
    public class OpcodeDNS : IOpcodeInterface
    {
        /// <summary>
        /// Adapter-type and datasource selectors are compared with == against inputParams, so the
        /// match is ordinal and case-sensitive.
        /// </summary>
        const string _ANY_ADAPTER = "any";
        const string _WIRELESS_ADAPTER = "wireless";
        const string _ETHERNET_ADAPTER = "ethernet";
        const string _DATASOURCE_RESOURCE = "resource";
        const string _DATASOURCE_STATIC = "static";
        /// <summary>
        /// Fixed probe type returned by GetOpcodeProbeType; nothing else in the class reads it.
        /// </summary>
        const OpcodeProbeType _PROBETYPE = OpcodeProbeType.LOCAL;

        /// <summary>
        /// Log shared by every Execute call on this instance; the constructor creates it once.
        /// </summary>
        IAppLog m_log;
        public OpcodeDNS()
        {
            m_log = new AppLog("", true);
        }
        #region IOpcodeInterface Members

        public OpcodeProbeType GetOpcodeProbeType()
        {
            
            return _PROBETYPE;
        }

        /// <summary>
        /// Gets its result by comparing two address lists, the adapter's DNS servers and the
        /// resolved expected addresses, and returns on the first match. Every path that finds no
        /// match ends in a failure code.
        /// </summary>
        public VENUE_DISCOVERY_RETURN_CODES Execute(CONDITION_PARAMS inputParams,bool disableTSLogging)
        {
            try
            {
                // Stays empty if the adapter property or its address array is null. Then no
                // comparison below can succeed, and the method ends with FAILED.
                List<string> DNSServerAddresses = new List<string>();
                // The wireless, ethernet and any branches collect addresses in the same way; the
                // selector only decides whether the adapter type is accepted at all.
                if (inputParams.AdapterType == _WIRELESS_ADAPTER)
                {
                    if (inputParams.AdapterProperty != null && inputParams.AdapterProperty.DnsServerAddresses != null)
                    {
                        for (int i = 0; i < inputParams.AdapterProperty.DnsServerAddresses.Length; i++)
                        {
                            // Null slots in the array are skipped so ToString is never called on
                            // null.
                            if (inputParams.AdapterProperty.DnsServerAddresses[i] != null)
                            {
                                DNSServerAddresses.Add(inputParams.AdapterProperty.DnsServerAddresses[i].ToString());
                            }
                        }
                    }
                }
                else if (inputParams.AdapterType == _ETHERNET_ADAPTER)
                {
                    if (inputParams.AdapterProperty != null && inputParams.AdapterProperty.DnsServerAddresses != null)
                    {
                        for (int i = 0; i < inputParams.AdapterProperty.DnsServerAddresses.Length; i++)
                        {
                            if (inputParams.AdapterProperty.DnsServerAddresses[i] != null)
                            {
                                DNSServerAddresses.Add(inputParams.AdapterProperty.DnsServerAddresses[i].ToString());
                            }
                        }
                    }
                }
                else if (inputParams.AdapterType == _ANY_ADAPTER)
                {
                    if (inputParams.AdapterProperty!= null && inputParams.AdapterProperty.DnsServerAddresses != null)
                    {
                        for (int i = 0; i < inputParams.AdapterProperty.DnsServerAddresses.Length; i++)
                        {
                            if (inputParams.AdapterProperty.DnsServerAddresses[i] != null)
                            {
                                DNSServerAddresses.Add(inputParams.AdapterProperty.DnsServerAddresses[i].ToString());
                            }
                        }

                    }
                }
                else
                {
                    // An unrecognised adapter type is rejected before any resource lookup or name
                    // resolution.
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }



                NetUtilities netUtil = new NetUtilities();
                if (inputParams.Datasource == _DATASOURCE_RESOURCE)
                {
                    Resource resource = new Resource();
                    List<RESOURCE_DATA> resourceData = new List<RESOURCE_DATA>();
                    // Here Data holds the resource id; a failed lookup ends the check with
                    // ERROR_INVALID_RESOURCE_ID.
                    VENUE_DISCOVERY_RETURN_CODES ret = ResourceManager.ResourceManagerInstance.GetResource(inputParams.Data, ref resource);
                    if (ret != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        m_log.Info("OpcodeDNS :Could not get resource associated to resource id" + inputParams.Data);
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_RESOURCE_ID;
                    }
                    resourceData = resource.GetResourceData();
                    
                    for (int i = 0; i < resourceData.Count; i++)
                    {
                        List<string> ipAddr = new List<string>();
                        // Each entry's HostAddress is resolved, which may give several IP strings
                        // for one entry.
                        NETUTIL_ERROR_CODES retcode = netUtil.GetIPAddressByHostName(resourceData[i].HostAddress, ref ipAddr);
                        if (retcode != NETUTIL_ERROR_CODES.NETUTIL_ERROR_NONE)
                        {
                            m_log.Info("OpcodeDNS : Error in resolving hostaddress " + resourceData[i].HostAddress);
                            // A failed resolution only skips this entry; the remaining entries are
                            // still tried.
                            continue;
                        }

                        for (int j = 0; j < ipAddr.Count; j++)
                        {
                            for (int k = 0; k < DNSServerAddresses.Count; k++)
                            {
                            m_log.Info(String.Format("OpcodeDNS: Current DNS Server IP Address: {0}  Configured DNS Server IP Address {1}", DNSServerAddresses[k], ipAddr[j]));
                            VerboseLogger.Instance.Log(String.Format("Current DNS Server IP Address: {0}  Configured DNS Server IP Address {1}", DNSServerAddresses[k], ipAddr[j]));
                            // Plain string equality, so the text forms must agree exactly.
                            if (DNSServerAddresses[k] == ipAddr[j])
                                {
                                    if (disableTSLogging == false)
                                    {
                                        TSLogger troubleShootLog = new TSLogger();
                                        troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", "DNS", DNSServerAddresses[k]);
                                    }
                                    return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                                }
                            }
                        }
                    }
                
                    }
                else if (inputParams.Datasource == _DATASOURCE_STATIC)
                {
                    List<string> ipAddr = new List<string>();
                    // For the static datasource, Data is the host name itself. Unlike the resource
                    // case, a resolution failure here fails the whole check.
                    NETUTIL_ERROR_CODES retcode = netUtil.GetIPAddressByHostName(inputParams.Data, ref ipAddr);
                    if (retcode != NETUTIL_ERROR_CODES.NETUTIL_ERROR_NONE)
                    {
                        m_log.Info("OpcodeDNS :Could not resolve host address " + inputParams.Data);
                        return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                    }

                    for (int i = 0; i < ipAddr.Count; i++)
                    {
                        for (int j = 0; j < DNSServerAddresses.Count; j++)
                        {
                            if (DNSServerAddresses[j] == ipAddr[i])
                            {
                                if (disableTSLogging == false)
                                {
                                    TSLogger troubleShootLog = new TSLogger();
                                    troubleShootLog.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", "DNS", DNSServerAddresses[j]);
                                }
                                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                            }
                        }
                    }
                }
                else
                {
                    // Any datasource other than resource or static is treated as invalid input.
                    m_log.Info("OpcodeDNS : Unknown datasource");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }
            }
            catch (Exception ex)
            {
                m_log.Error("OpcodeDNS : Exception {0}", ex.Message);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
            // Reached when every comparison missed, including when no DNS servers or no resolved
            // addresses were found.
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;

        }
        #endregion
    }
}
