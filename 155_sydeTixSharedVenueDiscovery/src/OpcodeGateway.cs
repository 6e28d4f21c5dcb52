/*
 * Checks whether the machine's current default gateway matches a gateway configured in a resource,
 * and reports the outcome as a venue discovery return code. Execute reads the gateway address from
 * the adapter properties in the condition parameters, resolves it to a MAC address through
 * NetUtilities, and only then loads the resource named by the condition data. Each resource
 * entry's host name is resolved to IP addresses, and the first address equal to the current
 * gateway decides the result, with an optional MAC check. Any exception is logged and becomes
 * FAILED.
 */
using System;
using System.Collections.Generic;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace sydeTix.Shared.VenueDiscovery
{
    public class OpcodeGateway : IOpcodeInterface
    {
        /// <summary>
        /// These are the adapter type names Execute accepts; any other value returns FAILED before
        /// any network lookup.
        /// </summary>
        private const string _WIRELESS_ADAPTER = "wifi";
        private const string _ETHERNET_ADAPTER = "ethernet";
        private const string _ANY_ADAPTER = "any"; 
        private const string _DATASOURCE_RESOURCE = "resource";
        private const OpcodeProbeType _PROBETYPE = OpcodeProbeType.REMOTE;
        private sydeTix.Logger.IAppLog m_log;
        /// <summary>
        /// Each instance owns its own application log, and Execute keeps no other state between
        /// calls.
        /// </summary>
        public OpcodeGateway()
        {
            m_log = new sydeTix.Logger.AppLog("", true);
        }
        public OpcodeProbeType GetOpcodeProbeType()
        {
            return OpcodeProbeType.REMOTE;
        }
        /// <summary>
        /// SUCCEEDED means a configured entry matched. FAILED covers an unknown adapter, a failed
        /// MAC lookup, a MAC mismatch, no matching entry and any exception.
        /// ERROR_INVALID_RESOURCE_ID and ERROR_DATASOURCE_UNAVAILABLE report bad configuration.
        /// disableTSLogging only suppresses the troubleshooting record written on success.
        /// </summary>
        public VENUE_DISCOVERY_RETURN_CODES Execute(sydeTix.Shared.VenueDiscovery.CONDITION_PARAMS inputParams,bool disableTSLogging)
        {
            try
            {
                String strGatewayAdd = string.Empty;
                String strGatewayMacAdd = string.Empty;
                // Only this comparison lower-cases AdapterType, so "WiFi" matches here while
                // "Ethernet" or "Any" reach the unknown branch. A null AdapterType throws and ends
                // in the catch block as FAILED.
                if (inputParams.AdapterType.ToLower().Equals(_WIRELESS_ADAPTER))
                {
                    if (inputParams.AdapterProperty != null && inputParams.AdapterProperty.DefaultGatewayAddress != null)
                    {
                        strGatewayAdd = inputParams.AdapterProperty.DefaultGatewayAddress.ToString();
                        m_log.Info("OpcodeGateway : Current Gateway address is " + strGatewayAdd);
                    }
                }
                else if (inputParams.AdapterType.Equals(_ETHERNET_ADAPTER))
                {
                    if (inputParams.AdapterProperty != null && inputParams.AdapterProperty.DefaultGatewayAddress != null)
                    {
                        strGatewayAdd = inputParams.AdapterProperty.DefaultGatewayAddress.ToString();
                        m_log.Info("OpcodeGateway : Current Gateway address is " + strGatewayAdd);
                    }
                }
                else if (inputParams.AdapterType.Equals(_ANY_ADAPTER))
                {
                    m_log.Info("OpcodeGateway : Any Adapter");
                    // With no adapter properties or no gateway, the address stays empty and is
                    // still passed to the MAC lookup below.
                    if (inputParams.AdapterProperty != null)
                    {
                        if (inputParams.AdapterProperty.DefaultGatewayAddress != null)
                        {
                            strGatewayAdd = inputParams.AdapterProperty.DefaultGatewayAddress.ToString();
                        }
                        m_log.Info("OpcodeGateway : Current Gateway address is " + strGatewayAdd);
                    }
                }
                else
                {
                    m_log.Info("OpcodeGateway : Unknown Adapter");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                // Get current gateway MAC address
                NetUtilities objNetUtil = new NetUtilities();
                // The MAC is resolved before the datasource is checked, so a lookup failure
                // returns FAILED even when the datasource is invalid. A zero result code means
                // success.
                NETUTIL_ERROR_CODES retVal = objNetUtil.GetMACAddressByIPAddress(strGatewayAdd, ref strGatewayMacAdd);
                if (retVal != 0)
                {
                    m_log.Info("OpcodeGateway : Unable to get Gateway MAC address");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }
                m_log.Info("OpcodeGateway : Gateway MAC address = " + strGatewayMacAdd);

                // Only the resource datasource is supported; any other value, including null,
                // returns ERROR_DATASOURCE_UNAVAILABLE.
                if (inputParams.Datasource == _DATASOURCE_RESOURCE)
                {
                    Resource resource = new Resource();
                    List<RESOURCE_DATA> resourceData = new List<RESOURCE_DATA>();                    
                    VENUE_DISCOVERY_RETURN_CODES retStatus = ResourceManager.ResourceManagerInstance.GetResource(inputParams.Data, ref resource);
                    if (retStatus != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_RESOURCE_ID;
                    }
                    resourceData = resource.GetResourceData();
                    for (int i = 0; i < resourceData.Count; i++)
                    {
                        List<string> lstGatewayIPAddresses = new List<string>();
                        // A configured HostAddress may resolve to several addresses. An entry
                        // whose name does not resolve is skipped without failing the whole check.
                        retVal = objNetUtil.GetIPAddressByHostName(resourceData[i].HostAddress, ref lstGatewayIPAddresses);
                        if (retVal == 0)
                        {
                            for (int j = 0; j < lstGatewayIPAddresses.Count; j++)
                            {
                                m_log.Info(string.Format("OpcodeGateway: Current Gateway IP Address: {0}  Configured Gateway IP Address: {1}", strGatewayAdd, lstGatewayIPAddresses[j])); 
                                VerboseLogger.Instance.Log(string.Format("Current Gateway IP Address: {0}  Configured Gateway IP Address: {1}", strGatewayAdd, lstGatewayIPAddresses[j])); 
                                // This is an exact ordinal string comparison, so the configured
                                // host must resolve to the same textual form as the current
                                // gateway address.
                                if (strGatewayAdd == lstGatewayIPAddresses[j])
                                {
                                    // An entry with no configured MAC is satisfied by the address
                                    // match alone. When a MAC is configured, case is ignored, but
                                    // a mismatch returns FAILED at once without trying later
                                    // entries.
                                    if (!string.IsNullOrEmpty(resourceData[i].HostMacAddress))
                                    {
                                        m_log.Info(string.Format("OpcodeGateway: Current Gateway MAC Address: {0}  Configured Gateway MAC Address: {1}", strGatewayMacAdd, resourceData[i].HostMacAddress));
                                        VerboseLogger.Instance.Log(string.Format("Current Gateway MAC Address: {0}  Configured Gateway MAC Address: {1}", strGatewayMacAdd, resourceData[i].HostMacAddress));

                                        if (strGatewayMacAdd.ToLower() != resourceData[i].HostMacAddress.ToLower())
                                            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                                    }

                                    if (!disableTSLogging)
                                    {
                                        TSLogger objLogger = new TSLogger();
                                        objLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", new object[] { "Gateway", strGatewayAdd });
                                    }
                                    return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                                }
                            }
                        }
                    }
                }
                else
                {
                    m_log.Info("OpcodeGateway : Invalid datasource");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_DATASOURCE_UNAVAILABLE;
                }
            }
            catch(Exception e)
            {
                m_log.Error("OpcodeGateway :Exception {0}", e.Message);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
            // This is reached when the resource has no entries or none of them resolves to the
            // current gateway address.
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }
    }
}
