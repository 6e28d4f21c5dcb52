/*
 * Decides whether the adapter's IPv4 address matches configured addresses or ranges, acting as a
 * LOCAL probe. Execute takes the first IPv4 address from the adapter properties in
 * CONDITION_PARAMS. Depending on Datasource, it then either walks the entries of the resource
 * named by Data or reads a range straight from Data. A single address must match as exact text,
 * and a start-end range is checked through IPList. The first match returns SUCCEEDED; if nothing
 * matches, control falls through to the final FAILED.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
namespace sydeTix.Shared.VenueDiscovery
{
    public class OpcodeAssignedIP :IOpcodeInterface
    {
        const string _ANY_ADAPTER = "any";
        const string _WIRELESS_ADAPTER = "wireless";
        const string _ETHERNET_ADAPTER = "ethernet";

        const string _DATASOURCE_RESOURCE = "resource";
        const string _DATASOURCE_STATIC = "static";

        /// <summary>
        /// LOCAL lets Condition still evaluate this handler when only local lookups are allowed.
        /// </summary>
        const OpcodeProbeType _PROBETYPE = OpcodeProbeType.LOCAL;
        sydeTix.Logger.IAppLog m_log;

        public OpcodeAssignedIP()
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
                String locIpAddress = string.Empty;

                List<IPAddress> ipList = inputParams.AdapterProperty.IPAddressList;
                // Only the first IPv4 address in list order is tested; IPv6 entries are skipped
                // and any further IPv4 addresses are ignored.
                foreach(IPAddress ip in ipList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        locIpAddress = ip.ToString();
                        break;
                    }
                }
                
                
                // An adapter with no IPv4 address cannot match anything, so the check fails before
                // the data source is read.
                if (string.IsNullOrEmpty(locIpAddress))
                {
                    m_log.Info("OpcodeAssignedIP : Could not obtain IP V4 address");
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                if (inputParams.Datasource == _DATASOURCE_RESOURCE)
                {
                    // Placeholder objects: GetResource fills resourceData through ref, and the
                    // list is replaced by the result of GetResourceData.
                    Resource resourceData = new Resource();
                    List<RESOURCE_DATA> lstResourceData= new List<RESOURCE_DATA>();

                    // Data holds the resource ID taken from the condition's ResourceName; an
                    // unknown ID is reported as ERROR_INVALID_RESOURCE_ID rather than as a plain
                    // fail.
                    VENUE_DISCOVERY_RETURN_CODES ret = ResourceManager.ResourceManagerInstance.GetResource(inputParams.Data, ref resourceData);

                    if (ret != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        m_log.Info("OpcodeAssignedIP :Could not get resource associated to resource id" + inputParams.Data);
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_RESOURCE_ID;
                    }
                    lstResourceData = resourceData.GetResourceData();

                    for (int i = 0; i < lstResourceData.Count; i++)
                    {

                        string locStartIPRange=string.Empty;
                        string locEndIPRange=string.Empty;
                        string locIPRange = lstResourceData[i].HostAddress;

                        sydeTix.galroLor.VerboseLogger.Instance.Log(string.Format("Current IPv4 address of adapter: {0}  Configured IP range: {1}", locIpAddress, locIPRange));

                        // Splitting on '-' gives one part for a single address and two for a
                        // range; three or more parts are only logged, and the loop moves on to the
                        // next entry.
                        String[] splitVal = locIPRange.Split(new char[] { '-' });
                        if (splitVal.Length != 2)
                        {
                            if (splitVal.Length == 1)
                            {
                                // Single addresses match by string equality, so the same address
                                // written in another form does not match.
                                if (locIpAddress.Equals(splitVal[0]))
                                {
                                    if (disableTSLogging == false)
                                    {
                                        // The troubleshooting entry is written only when the
                                        // caller has not disabled it, and it records the matched
                                        // address.
                                        sydeTix.galroLor.TSLogger tslogger = new sydeTix.galroLor.TSLogger();
                                        tslogger.Log(sydeTix.galroLor.TROUBLESHOOT_LOGLEVEL.OFF, "CND", "CND_EVALUATION_PASSED", "AssignedIP", locIpAddress);
                                    }
                                    return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                                }
                            }
                            else
                            {
                                m_log.Info("OpcodeAssignedIP : Unknown IP range specified {0}", locIPRange);
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(splitVal[0]))
                            {
                                locStartIPRange = splitVal[0];
                            }
                            else
                            {
                                m_log.Info ("OpcodeAssignedIP : Unknown Start IP range specified {0}", locIPRange);
                                continue;
                            }
                            if (!string.IsNullOrEmpty(splitVal[1]))
                            {
                                locEndIPRange = splitVal[1];
                            }
                            else
                            {
                                m_log.Info("OpcodeAssignedIP : Unknown End IP range specified {0}", locIPRange);
                                continue;
                            }

                            // A fresh one-range IPList is built for each entry and CheckNumber
                            // decides membership; a miss is only logged, so the loop goes on to
                            // try later entries.
                            IPList ipRange = new IPList();
                            ipRange.AddRange(locStartIPRange, locEndIPRange);

                            if (ipRange.CheckNumber(locIpAddress))
                            {
                                // Unlike the single-address match above, a range match here writes
                                // no troubleshooting entry.
                                m_log.Info("OpcodeAssignedIP : Adapter ip address {0} is within specified range {1}", locIpAddress, locIPRange);
                                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                            }
                            else
                            {
                                m_log.Info("OpcodeAssignedIP : Adapter ip address {0} is not within specified range {1}", locIpAddress, locIPRange);
                            }
                        }
                    }

                }
                else if (inputParams.Datasource == _DATASOURCE_STATIC)
                {
                    // Static data is one range written directly in Data; unlike the resource
                    // branch, it must have exactly two non-empty parts, and a single address or a
                    // malformed range fails at once.
                    string locStartIPRange = string.Empty;
                    string locEndIPRange = string.Empty;
                    string locIPRange = inputParams.Data;

                    if (string.IsNullOrEmpty(locIPRange))
                    {
                        m_log.Info( "OpcodeAssignedIP : Unknown Static data for IP range specified ");
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                    }

                    String[] splitVal = locIPRange.Split(new char[] { '-' });
                    if (splitVal.Length != 2)
                    {
                        m_log.Info("OpcodeAssignedIP : Unknown IP range specified {0}", locIPRange);
                        return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(splitVal[0]))
                        {
                            locStartIPRange = splitVal[0];
                        }
                        else
                        {
                            m_log.Info("OpcodeAssignedIP : Unknown Start IP range specified {0}", locIPRange);
                            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                        }
                        if (!string.IsNullOrEmpty(splitVal[1]))
                        {
                            locEndIPRange = splitVal[1];
                        }
                        else
                        {
                            m_log.Info("OpcodeAssignedIP : Unknown End IP range specified {0}", locIPRange);
                            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                        }

                        IPList ipRange = new IPList();
                        ipRange.AddRange(locStartIPRange, locEndIPRange);
                        // An address outside the range leaves this branch without a return and
                        // reaches the final FAILED.
                        if (ipRange.CheckNumber(locIpAddress))
                        {
                            if (disableTSLogging == false)
                            {
                                sydeTix.galroLor.TSLogger tslogger = new sydeTix.galroLor.TSLogger();
                                tslogger.Log(sydeTix.galroLor.TROUBLESHOOT_LOGLEVEL.OFF, "CND", "CND_EVALUATION_PASSED", "AssignedIP", locIpAddress);
                            }
                            return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                        }
                    }
                }
                else
                {
                    // Any Datasource other than resource or static is treated as invalid input.
                    m_log.Info("OpcodeAssignedIP : Unknown datasource");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }
            }
            catch (Exception e)
            {
                // Exceptions, such as those from missing adapter properties, are logged and turned
                // into FAILED.
                m_log.Error("OpcodeAssignedIP :Exception {0}", e.Message);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
            // Reached when no configured entry matched, including when the resource has no
            // entries.
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }
    }
}
