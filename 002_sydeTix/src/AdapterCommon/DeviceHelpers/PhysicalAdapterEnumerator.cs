using System;
using System.Collections.Generic;

using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.BasicStructs;
using sydeTix.Constants;

using NativeWifi;

namespace sydeTix.AdapterCommon.DeviceHelpers
{
    /// <summary>
    /// Class to enumerate the physical adapters. This is to be seperate from the soft adapter enumerator,
    /// so that we can create a physical adapter when we see an interface in the physical section of the 
    /// network bridge.
    /// </summary>
    class PhysicalAdapterEnumerator
    {
        IAppLog _log = new AppLog("PhyAdtrEnum: ", true);

        /// <summary>
        /// Returns every physical wireless and wired adapter found. Any exception stops enumeration
        /// and is only logged, so callers may receive a partial list, never null.
        /// </summary>
        public List<PhysicalAdapter> GetPhysicalAdapters()
        {
            List<PhysicalAdapter> adapters = new List<PhysicalAdapter>();

            try
            {
                _log.Verbose("Fetching Physical Adapters");

                NetworkBridgeHelper brgHelper = new NetworkBridgeHelper();
                // Characteristics are keyed by interface GUID string; an adapter whose GUID is
                // absent from this table is later treated as virtual.
                Dictionary<string, int> deviceTable = NetCfgUtil.GetAdapterCharacteristicsInfoTable();
                Dictionary<string, NetworkBridgeHelper.MIBInterfaceInfo> miscellaneousToPhysicalAdapter = brgHelper.GetMIBInterfaceInfoTable();

                /// GetMIBInterfaceInfo doen not get any information about the WiFi adapters, We have match these interface to the 
                /// PhysicalAdapter and try to find the framework adapter for these physical adapters.
                /// Try to get the Wireless lAN Adapter through WLAN API
                WlanClient.WlanInterface[] wlanAdapters = getWlanAdapters();
                if (wlanAdapters != null) 
                {
                    _log.Info("WLAN interfaces count {0}", wlanAdapters.Length);
                    foreach (var wlan in wlanAdapters)
                    {
                        NetworkBridgeHelper.MIBInterfaceInfo ifmib;

                        // The MIB table is keyed by the braced, upper-case GUID form, for example
                        // "{0A1B...}", so the lookup has to build that exact form.
                        string InterfaceGuid = "{" + wlan.InterfaceGuid.ToString().ToUpper() + "}";
                        if (!miscellaneousToPhysicalAdapter.TryGetValue(InterfaceGuid, out ifmib))
                        {// Didnot find any info about this adapter in the misc-physical table, Create a mibinterfaceinfo object with interface and description
                            ifmib = new NetworkBridgeHelper.MIBInterfaceInfo();
                            ifmib.Description = wlan.InterfaceDescription;
                            ifmib.InterfaceGuid = wlan.InterfaceGuid.ToString();
                            // Type 71 marks the synthesized entry as an IEEE 802.11 interface.
                            ifmib.Type = 71; // IF_TYPE_IEEE80211
                            
                            /// No info about this wifi adapter in ifmib table, Add it to our table so that it is available for the GetAdapterCharacteristics
                            miscellaneousToPhysicalAdapter.Add(wlan.InterfaceGuid.ToString(), ifmib);
                        }

                        // Every WLAN interface becomes an adapter here, whether or not the MIB
                        // table knew it, so wireless adapters skip the virtual-adapter check.
                        _log.Verbose("Creating PhysicalAdapter for WLAN interface: {0} GUID: {1}", wlan.InterfaceDescription, wlan.InterfaceGuid.ToString());

                        PhysicalAdapter adapter = new PhysicalAdapter();
                        adapter.Description = wlan.InterfaceDescription;
                        adapter.InterfaceGuid = wlan.InterfaceGuid.ToString();
                        adapter.MediaType = EnumMediaType.WiFi;
                        adapter.Id = new AdapterId(wlan.InterfaceGuid);
                        adapters.Add(adapter);
                    }
                }
                else
                {
                    _log.Error("Did not find any enumerable WLAN interfaces");
                }

                // Runs after the WLAN pass so that wireless entries already in the list get only
                // their MAC address filled in instead of being added twice.
                foreach (var item in miscellaneousToPhysicalAdapter)
                {

                    {
                        // Select only wlan or wired adapers from this table, everything is not physical adapter.
                        NetworkBridgeHelper.MIBInterfaceInfo mibInterface = item.Value;
                        // Entries of any other media type are not physical adapters and are
                        // ignored.
                        if(mibInterface.MediaType == EnumMediaType.Ethernet || mibInterface.MediaType == EnumMediaType.WiFi)
                        { 
                            // Matches on adapter id against the MIB GUID; a hit means the adapter
                            // came from the WLAN pass.
                            PhysicalAdapter physicalAdapter = adapters.Find(o => o.Id.Equals(mibInterface.InterfaceGuid));
                            if (physicalAdapter != null)
                            {
                                _log.Info("updating WiFi adapter {0} with MAC", physicalAdapter.Description);
                                physicalAdapter.MacAddress = mibInterface.MacAddress;
                            }
                            else if (!IsVirtualAdapter(mibInterface.InterfaceGuid, mibInterface.Description, deviceTable))
                            {
                                PhysicalAdapter adapter = new PhysicalAdapter();
                                adapter.Description = mibInterface.Description;
                                adapter.InterfaceGuid = mibInterface.InterfaceGuid;
                                adapter.MacAddress = mibInterface.MacAddress;
                                adapter.MediaType = mibInterface.MediaType;
                                adapter.Id = new AdapterId(mibInterface.InterfaceGuid);
                                adapters.Add(adapter);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                _log.Error("Exception while enumerating physical adapters");
                _log.Error(ex);
            }
            finally
            {
                // Logs the count even when an exception cut enumeration short.
                _log.Info("total physical adapters={0}", adapters.Count);
            }

            return adapters;
        }
        /// List of wifi adapters.
        WlanClient.WlanInterface[] getWlanAdapters()
        {
            // A new WLAN client is created on each call; if it throws, the caller's catch ends the
            // whole enumeration.
            var wlanClient = new WlanClient(true);
            return wlanClient.Interfaces;
        }

        /// <summary>
        /// Finds if the physical adapter is a virtual one. Returns true or false depending the result.
        /// </summary>
        private bool IsVirtualAdapter(string guid, string desc, Dictionary<string, int> deviceTable)
        {
            bool isVirtual = false;

            int characteristics = 0;
            // A null description throws here, and the caller's catch ends enumeration.
            string lowercaseDesc = desc.ToLower();
            /// Even though "loopback" keyword about there is no guid, to put these adapters on our list we need to ensure that all 
            /// virtual adapters are removed irrespective of their description.

            if(!deviceTable.TryGetValue(guid, out characteristics))
            {
                _log.Verbose("Guid: {0} - virtual adapter (not in the table) {1}", guid, desc);
                isVirtual = true;
            }
            /// Take the info from the registry, to determine whether it is a virtual adapter.
            else if ((characteristics & (uint)NetCfgUtil.NetCfg.EnmAdapterCharacteristics.NCF_VIRTUAL) != 0)
            {
                _log.Verbose("Guid: {0} - virtual adapter {1}", guid, desc);
                isVirtual = true;
            }
            else if (lowercaseDesc.Contains(@"loopback"))
            {
                _log.Verbose("Guid: {0} - virtual adapter (loopback) {1}", guid, desc);
                isVirtual = true;
            }
            else if (lowercaseDesc.Contains(@"virtual"))
            {
                _log.Verbose("Guid: {0} - virtual adapter (virtual) {1}", guid, desc);
                isVirtual = true;
            }
            else if (desc.Contains(@"sydeTixReservedLAN"))
            {
                _log.Verbose("Guid: {0} - virtual adapter (virtual) {1}", guid, desc);
                isVirtual = true;
            }
            else
            {
                _log.Verbose("Guid: {0} - real adapter {1}", guid, desc);
                isVirtual = false;
            }

            return isVirtual;
        }

    }
    
}
