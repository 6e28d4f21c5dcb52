/*
 * Checks whether a virtual network adapter on this machine matches a configured name, is in a
 * configured operational state and has a usable IP address. Execute first collects the
 * NetworkInterface objects whose ids match devices that LANDeviceHelper marks as Virtual. It then
 * reads the named resource from the shared ResourceManager: each entry's URI is text to find in an
 * adapter description, and its Value is the expected status name. The first adapter matching name
 * and status that also has an acceptable unicast address gives SUCCEEDED; otherwise an error code
 * or FAILED is returned, and exceptions are logged.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.Shared.VenueDiscovery
{
    public class OpcodeVirtualAdapter : IOpcodeInterface
    {
        private const string _DATASOURCE_RESOURCE = "resource";
        private const string _DATASOURCE_STATIC = "static";
        /// <summary>
        /// LOCAL because the check reads only this machine's adapters and makes no network request.
        /// </summary>
        private const OpcodeProbeType _PROBETYPE = OpcodeProbeType.LOCAL;

        private IAppLog m_log;

        public OpcodeVirtualAdapter()
        {
            m_log = new AppLog("", true);
        }
    
        public OpcodeProbeType GetOpcodeProbeType()
        {
            return _PROBETYPE;
        }

        public VENUE_DISCOVERY_RETURN_CODES Execute(CONDITION_PARAMS inputParams, bool disableTSLogging)
        {
            try
            {
                // The virtual-adapter list is built before the datasource is checked, so even an
                // invalid datasource pays for enumerating interfaces and devices.
                NetworkInterface[] networkAdapters = NetworkInterface.GetAllNetworkInterfaces();

                LANDeviceHelper landeviceHelper = new LANDeviceHelper();
                List<GenericDeviceInfo> list =  landeviceHelper.GetDevices();
                List<NetworkInterface> nics = new List<NetworkInterface>();
                m_log.Info("Creating virtual adapters list");
                // Every Virtual device is compared with every NIC; with 3 virtual devices and 5
                // NICs that is 15 comparisons. A NIC is added once per matching device, so two
                // devices sharing an id would add it twice.
                foreach (GenericDeviceInfo device in list)
                {
                    if (device.Media == EnumMediaType.Virtual)
                    {
                        foreach (NetworkInterface nic in networkAdapters)
                        {

                            // The NIC id is wrapped in AdapterId so it can be compared with
                            // device.Id through that type's equality.
                            AdapterId nicId = new AdapterId(nic.Id);
                            if (nicId == device.Id)
                            {
                                nics.Add(nic);
                            }

                        }
                    }
                }

                // Only "resource" is accepted, compared case-sensitively; "static" or any other
                // value returns ERROR_NULL_OR_INVALID_INPUT_DATA.
                if (inputParams.Datasource == _DATASOURCE_RESOURCE)
                {
                    Resource resource = new Resource();
                    List<RESOURCE_DATA> resources = new List<RESOURCE_DATA>();

                    VENUE_DISCOVERY_RETURN_CODES ret = ResourceManager.ResourceManagerInstance.GetResource(inputParams.Data, ref resource);

                    if (ret != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        m_log.Info("OpcodeVirtualAdapter :Could not get resource associated to resource id" + inputParams.Data);
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_RESOURCE_ID;
                    }

                    resources = resource.GetResourceData();
                    m_log.Info("Iterating through all configured resources");
                    // Each resource entry is tested against every virtual NIC. Entries with an
                    // empty URI are skipped with a log line, and entries with an empty Value are
                    // passed over silently.
                    for (int i = 0; i < resources.Count; i++)
                    {
                        string uri = string.Empty;

                        uri = resources[i].URI;
                        if (string.IsNullOrEmpty(uri))
                        {
                            m_log.Info("Resource with empty or null URI");
                            continue;
                        }
                        m_log.Info("Resource with URI {0}", uri.ToLower());
                        string adapterOperationalStatus = resources[i].Value;
                        if (!string.IsNullOrEmpty(adapterOperationalStatus))
                        {
                            foreach (NetworkInterface nic in nics)
                            {
                                VerboseLogger.Instance.Log(String.Format("Comparing Configured Virtual adapter: {0} with Detected Virtual Adapter: {1}", uri, nic.Description));
                                m_log.Info("Checking if NetworkInterface description - {0} - contains URI", nic.Description.ToLower());
                                // This is a case-insensitive substring test on the description, so
                                // a URI of "vpn" matches an adapter described as "Example VPN
                                // Adapter". The first adapter that passes, across all entries,
                                // decides the result.
                                if (nic.Description.ToLower().Contains(uri.ToLower()))
                                {
                                    VerboseLogger.Instance.Log(String.Format("Detected Configured Virtual Adapter.  Current Status:{0}  Configured Status: {1}",nic.OperationalStatus.ToString(),adapterOperationalStatus));
                                    m_log.Info("NetworkInterface description contains URI, virtual adapter status is {0}", nic.OperationalStatus.ToString());
                                    // Status is compared by enum name, lowercased on both sides,
                                    // so a Value of "Up" or "up" matches OperationalStatus.Up;
                                    // text that is not an enum member name never matches.
                                    if (nic.OperationalStatus.ToString().ToLower().Equals(adapterOperationalStatus.ToLower()))
                                    {
                                        IPInterfaceProperties properties = nic.GetIPProperties();
                                        // A missing or empty address collection skips the adapter
                                        // without a log line.
                                        if ((properties != null) && (properties.UnicastAddresses != null) && (properties.UnicastAddresses.Count > 0))
                                        {
                                            foreach (UnicastIPAddressInformation ipAdddressInfo in properties.UnicastAddresses)
                                            {
                                                if ((ipAdddressInfo.Address != null) &&
                                                    !ipAdddressInfo.Address.IsIPv6LinkLocal &&
                                                    !ipAdddressInfo.Address.ToString().Equals("0.0.0.0") &&
                                                    !ipAdddressInfo.Address.ToString().StartsWith("169.254"))
                                                {
                                                    if (!disableTSLogging)
                                                    {
                                                        TSLogger tsLogger = new TSLogger();
                                                        tsLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "CND_EVALUATION_PASSED", "Virtual Adapter", nic.Description);
                                                    }
                                                    m_log.Info("CND_EVALUATION_PASSED");
                                                    return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                                                }
                                            }
                                            // Logged once all addresses of a status-matching
                                            // adapter have been rejected; the scan then moves to
                                            // the next NIC.
                                            m_log.Info("Though adapter status is {0} its IPAddress is invalid", nic.OperationalStatus.ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    m_log.Info("OpcodeVirtualAdapter : Datasource is invalid");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }
            }
            catch (Exception excp)
            {
                m_log.Error("OpcodeVirtualAdapter :Exception {0}", excp.Message);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }

            // Reached when no resource entry matched a virtual adapter with the right status and
            // an acceptable address, including when no virtual adapters were found.
            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
        }
    }
}
