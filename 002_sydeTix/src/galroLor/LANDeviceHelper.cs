/*
 * Builds the list of LAN devices from every .NET network interface, giving each a media type and a
 * colon-separated MAC address. In the first pass, IsVirtualAdapter checks each interface against
 * an INetCfg characteristics table fetched once per call and against its description and name.
 * GetMediaType then picks WiFi, Ethernet or MobileData from the interface type, or on OS major
 * versions below 6 from a device IO control query. After that pass, UpdatePhysicalAdapters merges
 * in adapters from PhysicalAdapterEnumerator, overriding media types or appending missing entries.
 * UpdateNetworkBridgeInfo then adds WiFi bridge entries tied to a virtual interface chosen from
 * NetworkBridge registry settings, which UpdateBridgeInfoToRegistry writes.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Microsoft.Win32;


using sydeTix.Constants;
using sydeTix.AdapterCommon;
using sydeTix.Logger;

using sydeTix.AdapterCommon.DeviceHelpers;
using sydeTix.BasicStructs;


namespace sydeTix.galroLor
{
    /// <summary>
    /// Class that returns a list of LAN ( network / physical ) devices
    /// </summary>
    public class LANDeviceHelper : GenericDeviceHelper
    {
        /// <summary>
        /// Returns the LAN ( both network & physical ) device info
        /// It filters out the virtual network interfaces like 'isatap', Microsoft 6to4 adapter etc
        /// and returns the relevant devices that 
        /// </summary>
        /// <returns></returns>
        override public List<GenericDeviceInfo> GetDevices()
        {
            //get all the network interfaces
            //for WinXP,Vista,Win7 this API returns both physical and network interfaces
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            // Interfaces classified as virtual are collected here so UpdateNetworkBridgeInfo can
            // later attach bridged WiFi adapters to one of them.
            List<NetworkInterface> virtualNetworkInterfaces = new List<NetworkInterface>();
            // The table is read once per call and shared by every IsVirtualAdapter check. If the
            // INetCfg query fails it comes back empty, which makes every interface count as
            // virtual in the first pass until UpdatePhysicalAdapters resets the media of matched
            // adapters.
            Dictionary<string, int> deviceTable = NetCfgUtil.GetAdapterCharacteristicsInfoTable();
                        
            Logic.Track(false, "NetworkInterfaces={0}", networkInterfaces.Length);
            List<GenericDeviceInfo> lanDevices = new List<GenericDeviceInfo>();
            
            if (networkInterfaces.Length > 0)
            {   
                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    log_.Verbose("networkInterface Details:Name={0},Id={1},Description={2}", networkInterface.Name, networkInterface.Id, networkInterface.Description);
                    LANDeviceInfo lanDevice = new LANDeviceInfo();
                    lanDevice.Id = new AdapterId(networkInterface.Id);
                    lanDevice.FriendlyName = networkInterface.Name;
                    lanDevice.Description = networkInterface.Description;
                    // Virtual classification wins outright: such interfaces skip GetMediaType, so
                    // no device IO control query is made for them.
                    if (IsVirtualAdapter(networkInterface,deviceTable))
                    {
                        lanDevice.Media = EnumMediaType.Virtual;
                        //maintaining a list of virtual interface for further use
                        virtualNetworkInterfaces.Add(networkInterface);
                    }
                    else
                    {
                       lanDevice.Media = GetMediaType(networkInterface);

                       if (lanDevice.Media == EnumMediaType.Ethernet && Is3GDualAdapter(networkInterface))
                       {
                           //most of the 3G adapter comes with two adapters 3G and LAN
                           lanDevice.Media = EnumMediaType.Virtual;
                       }
                    }
                    //bypass logging of network
                    if (lanDevice.Media != EnumMediaType.Virtual)
                    {
                        // Only non-virtual devices are logged at Info level; virtual ones appear
                        // only in the Verbose line above.
                        log_.Info("Device Name: {0}, GUID: {1}, Description: {2}", networkInterface.Name, networkInterface.Id, networkInterface.Description);      
                    }                   
                    // Every interface yields one entry, virtual or not, so the Media value, not
                    // list membership, is what tells callers which devices are real.
                    lanDevice.MacAddress = GetPhysicalAddress(networkInterface);
                    lanDevice.NetworkInterface = networkInterface;
                    lanDevices.Add(lanDevice as GenericDeviceInfo);
                }
            }

            // Order matters: physical adapters are merged first, so the bridge pass, which skips
            // adapters whose Id is already in the list, does not add a second entry for an adapter
            // UpdatePhysicalAdapters just inserted.
            UpdatePhysicalAdapters(lanDevices);
            UpdateNetworkBridgeInfo(lanDevices, virtualNetworkInterfaces);
                        
            return lanDevices;
        }

        /// <summary>
        /// Looks the adapter up by re-running the full enumeration, so each call repeats the
        /// INetCfg, physical adapter and registry work. On a match the ref argument is replaced
        /// with the found entry and true is returned; otherwise the argument keeps its passed-in
        /// value and false is returned.
        /// </summary>
        public override bool CreateDevice(AdapterId adapterId,ref GenericDeviceInfo newDeviceInfo)
        {            
            List<GenericDeviceInfo> list = GetDevices();
            bool deviceExists=false;
            foreach (var item in list)
            {                
               if(item.Id == adapterId)
                {
                    //set the info
                    newDeviceInfo = item;
                    deviceExists = true;
                    break;
                }
            }
            return deviceExists;
        }

        /// <summary>
        /// Value names under each per-adapter key beneath the NetworkBridge registry path: Virtual
        /// holds the mapped virtual interface Id and Mode holds Auto or Manual.
        /// </summary>
        const string REGKEY_VIRTUAL = "Virtual";
        const string REGKEY_MEDIATYPE = "MediaType";
        const string REGKEY_MODE = "Mode";

        /// <summary>
        /// Renders each byte as two uppercase hex digits, with a colon after each of the first five
        /// bytes only. A six-byte address 00 1A 2B 3C 4D 5E becomes "00:1A:2B:3C:4D:5E", and an
        /// interface with no address yields an empty string.
        /// </summary>
        public string GetPhysicalAddress(NetworkInterface networkInterface)
        {
            //get the physical address that is unique
            byte[] macAddress = networkInterface.GetPhysicalAddress().GetAddressBytes();
            string mac_Address = "";
            for (int i = 0; i < macAddress.Length; i++)
            {
                mac_Address += String.Format("{0:X2}", macAddress[i]);
                if (i < 5)
                    mac_Address += ":";
            }
            return mac_Address;
        }
       
        /// <summary>
        /// Starts from Ethernet and changes it only on a positive match, so any interface type not
        /// tested below, such as a tunnel or PPP type, is reported as Ethernet.
        /// </summary>
        private EnumMediaType GetMediaType(NetworkInterface networkInterface)
        {
            EnumMediaType mediaType = EnumMediaType.Ethernet;            
            OperatingSystem currentOS = System.Environment.OSVersion;
                        
            if (currentOS.Version.Major >= 6)
            {               
                log_.Info("GetMediaType:description{0} network interface type:{1}", networkInterface.Description, networkInterface.NetworkInterfaceType);          
                //Win7, Win8 Check for the adapter description,inteface type info
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    mediaType = EnumMediaType.WiFi;
                }
                else if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    mediaType = EnumMediaType.Ethernet;
                }
                else if( networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wwanpp ||
                        networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wwanpp2)
                {                    
                    mediaType = EnumMediaType.MobileData;
                }
                return mediaType;
            }
                       
            // Below major version 6 the interface type is not used to detect WiFi; IsWLanAdapter
            // queries the driver directly using the interface Id.
            if (currentOS.Version.Major < 6)
            {
                //WinXP,Vista
                //description does not give any indication if it is a wifi adapter
                //call device io control to figure out if it is wifi adapter
                if(IsWLanAdapter(networkInterface.Id))
                {
                    mediaType = EnumMediaType.WiFi;
                }
                else if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    mediaType = EnumMediaType.Ethernet;
                }
                return mediaType;                
            }

            //in other cases return it as generic
            return mediaType;        
        }
        

        /// <summary>
        /// Function to check if the network interface is a WLAN adapter
        /// It makes a device io control - IOCTL_NDIS_QUERY_GLOBAL_STATS
        /// to identifiy if it is wlan adapter
        /// </summary>
        /// <param name="networkInterface"></param>
        /// <returns></returns>
        private bool IsWLanAdapter(string wlanInterfaceGuid)
        {
            // A successful DeviceIoControl call is the only way to return true. A failed open, a
            // failed call or any exception leaves result false, and the finally block releases the
            // buffer, the pinned handle and the file handle.
            bool result = false;
            int fileHandle = 0;
            IntPtr outBuffer = IntPtr.Zero;
            IntPtr requestId = IntPtr.Zero;
            System.Runtime.InteropServices.GCHandle gch = default(System.Runtime.InteropServices.GCHandle);
            try
            {
                fileHandle = -1;
                //IOCTL_NDIS_QUERY_GLOBAL_STATS requires a OID subrequest - OID_802_11_NETWORK_TYPE_IN_USE
                string adapterNameFile = string.Format(@"\\.\{0}", wlanInterfaceGuid);
                fileHandle = WinDeviceWrapper.CreateFile(
                                adapterNameFile,
                                WinDeviceWrapper.GENERIC_READ | WinDeviceWrapper.GENERIC_WRITE,
                                0,
                                IntPtr.Zero,
                                WinDeviceWrapper.OPEN_EXISTING,
                                0,
                                0);
                // -1 is the invalid handle value CreateFile returns when the \\.\{guid} path does
                // not open, for example when the Id is not a device the driver exposes.
                if (fileHandle == -1)
                {
                    //Failed to get the file handle
                    log_.Info("{0} is not valid device ID", wlanInterfaceGuid);
                    return result;
                }
                else
                {
                    int deviceIO = 0;
                    deviceIO = WinDeviceWrapper.IOCTL_NDIS_QUERY_GLOBAL_STATS();
                    uint inputBufferSize = (uint)4;
                    uint outputBufferSize = (uint)1000;
                    int bytesReturned = 0;
                    // The request code is pinned so its address stays fixed while the driver reads
                    // it; inputBufferSize of 4 matches the size of this uint.
                    gch = System.Runtime.InteropServices.GCHandle.Alloc(0x0D010204u, System.Runtime.InteropServices.GCHandleType.Pinned);
                    requestId = gch.AddrOfPinnedObject();
                    // The 1000-byte output buffer is unmanaged and zeroed before the call, so any
                    // bytes the driver does not write read as zero.
                    outBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)outputBufferSize);
                    WinDeviceWrapper.ZeroMemory(outBuffer, (int)outputBufferSize);
                    if (WinDeviceWrapper.DeviceIoControl(fileHandle, deviceIO, requestId, inputBufferSize, outBuffer, outputBufferSize, out bytesReturned, 0))
                    {
                        int value = (int)System.Runtime.InteropServices.Marshal.PtrToStructure(outBuffer, typeof(int));
                        log_.Info("{0} is wifi adapter", wlanInterfaceGuid);
                        result = true;
                        // Freeing here, resetting outBuffer to zero and letting Free clear the
                        // local handle keeps the finally block from releasing the same resources a
                        // second time.
                        if (outBuffer != IntPtr.Zero)
                        {
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(outBuffer);
                            outBuffer = IntPtr.Zero;
                        }
                        gch.Free();
                    }
                    else
                    {
                        log_.Info("{0} is not wifi adapter", wlanInterfaceGuid);
                    }
                }
            }
            catch (Exception ex)
            {                
                log_.Error("Exception: {0}", ex.Message);
            }            
            finally
            {
                if (outBuffer != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(outBuffer);
                }
                if (gch.IsAllocated)
                {
                    gch.Free();
                }
                WinDeviceWrapper.CloseHandle(fileHandle);
            }

            return result;
        }

        /// <summary>
        /// Checks if a particular network Interface is a virtual
        /// Currently these are determined by the adapter characteristics from the network configuration
        /// (virtual flag, missing entry) and by the adapter description and name.
        /// </summary>
        /// <param name="networkInterface"></param>
        /// <returns></returns>
        private bool IsVirtualAdapter(NetworkInterface networkInterface, Dictionary<string, int> deviceTable)
        {
            // The tests run in a fixed order and the first hit decides: absence from the
            // characteristics table, the low bit of the characteristics value, "loopback" or
            // "virtual" in the description, then the reserved LAN name. The lookup uses
            // NetworkInterface.Id as the key, so the table keys must have the same form as those
            // Ids, or every interface lands in the first branch.
            string guid = networkInterface.Id;
            bool isVirtual = false;
            int mediaSubType = 0;
            // Lower-casing makes the description checks case-insensitive; for example "XYZ
            // Loopback Adapter" matches "loopback".
            string description = networkInterface.Description.ToLower();
            if (!deviceTable.TryGetValue(guid, out mediaSubType))
            {
                log_.Verbose("Guid: {0} - virtual adapter (not in the table) {1}", guid, description);
                isVirtual = true;
            }
            else if ((1 & mediaSubType) != 0)   // NCF_VIRTUAL
            {
                log_.Verbose("Guid: {0} - virtual adapter {1}", guid, description);
                isVirtual = true;
            }
            //Additional check: Check if description contains the world "loopback" or "virtual"
            else if (description.Contains("loopback"))
            {
                log_.Verbose("Guid: {0} - virtual adapter (loopback) {1}", guid, description);
                isVirtual = true;
            }
            else if (description.Contains("virtual"))
            {
                log_.Verbose("Guid: {0} - virtual adapter (virtual) {1}", guid, description);
                isVirtual = true;             
            }
            else if (this.IsiPassReservedLAN(networkInterface))
            {
                log_.Verbose("Guid: {0} - virtual adapter (virtual) {1}", guid, description);
                isVirtual = true; 
            }
            else
            {
                log_.Verbose("Guid: {0} - real adapter {1}", guid, description);
                isVirtual = false;
            }
            return isVirtual;
        }

        /// <summary>
        /// Matches on the interface's Name, not its description, and the match is case-sensitive; a
        /// null interface returns false.
        /// </summary>
        private bool IsiPassReservedLAN(NetworkInterface ni)
        {
            if (ni != null)
            {
                if (ni.Name.Contains("sydeTixReservedLAN"))
                    return true;
            }
            return false;
        }

        private bool Is3GDualAdapter(NetworkInterface networkInterface)
        {
            bool result = false;
            
            if (result)
            {
                log_.Info("Device: {0} - is MobileBroadband device. Filtering out device.", networkInterface.Description);
            }
            return result;
        }
        
        /// <summary>
        /// Linear search by Id that stops at the first match; an empty list returns false. The
        /// foreach casts each element to LANDeviceInfo, so the list must hold only that type, which
        /// the lists built in this class satisfy.
        /// </summary>
        public bool isAdapterAlreadyAvailable(List<GenericDeviceInfo> lanDevices, PhysicalAdapter physicalAdapter)
        {
            bool isAdapterAlreadyPresent = false;
            foreach (LANDeviceInfo lanDevice in lanDevices)
            {
                if (lanDevice.Id == physicalAdapter.Id)
                {
                    isAdapterAlreadyPresent = true;                    
                    break;
                }
            }

            return isAdapterAlreadyPresent;
        }

        /// <summary>
        /// Enumerates physical adapters and pairs each one with a live network interface whose Id
        /// contains the adapter's InterfaceGuid, compared in upper case. Adapters with no matching
        /// interface, or whose interface carries the reserved LAN name, are dropped. Media type and
        /// MAC come from the physical adapter, not from the interface. On an exception, the entries
        /// built so far are returned.
        /// </summary>
        private List<GenericDeviceInfo> GetPhysicalDevices()
        {
            List<GenericDeviceInfo> phyDevices = new List<GenericDeviceInfo>();
            try
            {                                                                
                log_.Info("fetching physical devices");                
                var networkInterfaces = new List<NetworkInterface>(NetworkInterface.GetAllNetworkInterfaces());

                var physicalAdapters = new PhysicalAdapterEnumerator().GetPhysicalAdapters();
                physicalAdapters.ForEach(phyAdapter =>
                {
                    // Find returns the first interface that matches, so a GUID contained in more
                    // than one Id pairs with the earliest in enumeration order.
                    var ni = networkInterfaces.Find(o => o.Id.ToUpper().Contains(phyAdapter.InterfaceGuid.ToUpper()));
                    if (ni != null && !IsiPassReservedLAN(ni))
                    {
                        var ldi = new LANDeviceInfo();
                        ldi.Id = new AdapterId(phyAdapter.InterfaceGuid);
                        ldi.FriendlyName = phyAdapter.Name;
                        ldi.Description = phyAdapter.Description;
                        ldi.Media = phyAdapter.MediaType;
                        ldi.MacAddress = phyAdapter.MacAddress;
                        ldi.NetworkInterface = ni;
                        phyDevices.Add(ldi);
                    }
                });
            }
            catch (Exception ex)
            {
                log_.Error("exception while creating physical LAN devices to physical adapters");
                log_.Error(ex);
            }
            return phyDevices;
        }

        /// <summary>
        /// Treats the physical adapter list as the authority. An entry with an equal Id gets its
        /// Media overwritten with the adapter's reported type, which turns interfaces marked
        /// Virtual in the first pass back into physical types, and an adapter with no entry is
        /// appended. Exceptions are logged and leave the list with whatever changes were already
        /// made.
        /// </summary>
        private void UpdatePhysicalAdapters(List<GenericDeviceInfo> allLanDevices)
        {
            try
            {
                List<GenericDeviceInfo> phyAdapters = GetPhysicalDevices();
                log_.Info("physicalAdapter count={0}; rechecking virtual devices to be categorized as physical device", phyAdapters.Count);
                phyAdapters.ForEach(phyAdapter =>
                {
                    GenericDeviceInfo existingDev = allLanDevices.Find(o => o.Id.Equals(phyAdapter.Id));
                    if (existingDev == null)
                    {
                        log_.Info("adding missing physical adapter: {0}", phyAdapter.Description);
                        allLanDevices.Add(phyAdapter);
                    }
                    else
                    {
                        /* synchronize the media type */
                        log_.Info("updating {0} LAN device {1} to type {2}", existingDev.Media, existingDev.Description, phyAdapter.Media);
                        existingDev.Media = phyAdapter.Media;
                    }
                });
            }
            catch (Exception ex)
            {
                log_.Error("exception while updating virtual LAN devices to physical adapters");
                log_.Error(ex);
            }
        }
        
        /// <summary>
        /// Adds bridge entries only when the registry enables the feature, the list is non-empty
        /// and at least one physical adapter is enumerated. Each WiFi physical adapter whose Id is
        /// not already in the list becomes a new entry flagged IsNetworkBridge. It is bound to the
        /// virtual interface named in the registry or, failing that, to the first virtual interface
        /// GetDevices collected.
        /// </summary>
        private void UpdateNetworkBridgeInfo(List<GenericDeviceInfo> lanDevices, List<NetworkInterface> virtualNetworkInterfaces)
        {
            try
            {
                if (!NetworkBridgeSupported())
                {
                    return;
                }

                if (lanDevices == null || lanDevices.Count == 0)
                {
                    log_.Verbose("LAN devices count is null or empty");
                    return;
                }

                log_.Verbose("Checking for physical adapters mapped to network bridge");

                PhysicalAdapterEnumerator physicalAdapterEnumerator = new PhysicalAdapterEnumerator();
                List<PhysicalAdapter> physicalAdapters = physicalAdapterEnumerator.GetPhysicalAdapters();
                if (physicalAdapters.Count <= 0)
                {
                    log_.Info("No physical adapters enumerated, count = 0");
                    return;
                }


                
                foreach (PhysicalAdapter adapter in physicalAdapters)
                {
                    // Both already-listed adapters and every non-WiFi adapter are skipped here, so
                    // only WiFi adapters can become bridge entries.
                    if (isAdapterAlreadyAvailable(lanDevices, adapter) || adapter.MediaType != EnumMediaType.WiFi)
                    {
                        log_.Info("ignoring probable duplicate physical adapter {0} Media={1}", adapter.Description, adapter.MediaType);
                        continue;
                    }

                    log_.Info("Creating bridged device adapter: desc: {0} GUID: {1}", adapter.Description, adapter.Id.ToString());
                    LANDeviceInfo lanDevice = new LANDeviceInfo();
                    lanDevice.IsNetworkBridge = true;
                    // The bridge entry takes the physical adapter's Id, MAC and media, but its
                    // NetworkInterface is a virtual interface chosen below.
                    lanDevice.Id = new AdapterId(adapter.Id.ToString());
                    lanDevice.FriendlyName = adapter.Description;
                    lanDevice.Description = adapter.Description;
                    lanDevice.Media = adapter.MediaType;
                    lanDevice.MacAddress = adapter.MacAddress;

                    NetworkInterface netInterface = null;
                    string mode = string.Empty;
                    // The mode string only labels the log line, telling whether the mapping came
                    // from the registry or from the fallback.
                    if (GetVirtualInterfaceFromRegistry(adapter.Id.ToString(), virtualNetworkInterfaces, out netInterface))
                    {
                        lanDevice.NetworkInterface = netInterface;
                        mode = "registry";
                    }
                    else
                    {
                        // set the first virtual config if available
                        netInterface = virtualNetworkInterfaces[0];
                        // Falls back to the first collected virtual interface; if none was
                        // collected, the index throws and the outer catch ends the loop, keeping
                        // the entries already added.
                        lanDevice.NetworkInterface = virtualNetworkInterfaces[0];
                        mode = "auto";
                    }
                    log_.Info("Attaching adapter Desc: {0} Id: {1} to interface Desc: {2} Id: {3} Mode: {4}",
                                    adapter.Description, adapter.Id.ToString(), netInterface.Description, netInterface.Id, mode);

                    lanDevices.Add(lanDevice);
                }
            }
            catch (Exception ex)
            {
                log_.Error("exception thrown while updating Network Bridge devices");
                log_.Error(ex);
            }
        }

        /// <summary>
        /// Reads the Supported value under the NetworkBridge key; only the text "True", in any
        /// letter case, enables the feature, and a missing or empty value disables it.
        /// </summary>
        private bool NetworkBridgeSupported()
        {
            bool supported = false;
            string nbHandlerPath = string.Format("{0}\\{1}", Consts.LocalMachine_MobilityClientRegistryPath, "NetworkBridge");
            string supportedValue = ActivePath.GetRegistryValue(nbHandlerPath, "Supported");

            log_.Info("Registry setting for NetworkBridge Supported: {0}", supportedValue);

            if (!string.IsNullOrEmpty(supportedValue) && supportedValue.Equals("True", StringComparison.OrdinalIgnoreCase))
            {
                supported = true;
            }

            return supported;
        }

        /// <summary>
        /// Get virtual interface associated to the physical adapter from registry
        /// </summary>
        /// <param name="physicalAdapterId"></param>
        /// <param name="virtualNetworkInterfaces"></param>
        /// <param name="networkInterface"></param>
        /// <returns></returns>
        private bool GetVirtualInterfaceFromRegistry(string physicalAdapterId, List<NetworkInterface> virtualNetworkInterfaces, out NetworkInterface networkInterface)
        {
            // Reads the Virtual value written by UpdateBridgeInfoToRegistry and picks the first
            // virtual interface whose Id contains it, compared in lower case. A missing value, no
            // matching interface or an exception leaves the out value null and returns false.
            networkInterface = null;
            bool result = false;
            
            try
            {
                string regGUIDPath = string.Format("{0}\\{1}\\{2}", Consts.LocalMachine_MobilityClientRegistryPath, "NetworkBridge", physicalAdapterId);
                string regVirtualId = ActivePath.GetRegistryValue(regGUIDPath, REGKEY_VIRTUAL);

                    if (!string.IsNullOrEmpty(regVirtualId))
                    {
                        networkInterface = virtualNetworkInterfaces.Find(o => o.Id.ToLower().Contains(regVirtualId.ToLower()));
                        if (networkInterface != null)
                        {
                            result = true;
                        }
                    }
            }
            catch (Exception ex)
            {
                log_.Error("exception while updating override setting for network bridge");
                log_.Error(ex);
            }
            
            return result;
        }

        /// <summary>
        /// Writes the physical-to-virtual mapping under NetworkBridge\&lt;physicalDeviceId&gt;,
        /// creating the key when absent. An entry whose Mode is Manual is left untouched, so once a
        /// call passes autoMode false, later calls with autoMode true cannot overwrite that
        /// mapping.
        /// </summary>
        public void UpdateBridgeInfoToRegistry(string physicalDeviceId, string virtualDeviceId, EnumMediaType mediaType, bool autoMode = true)
        {
            try
            {
                string nbHandlerPath = string.Format("{0}\\{1}", Consts.LocalMachine_MobilityClientRegistryPath, "NetworkBridge");
                string regGUIDPath = string.Format("{0}\\{1}", nbHandlerPath, physicalDeviceId);

                string modeValue = ActivePath.GetRegistryValue(regGUIDPath, REGKEY_MODE);

                //Do not update DUT if the entry is marked "Manual"
                if (!string.IsNullOrEmpty(modeValue) && modeValue.Equals("Manual", StringComparison.OrdinalIgnoreCase))
                    return;

                //update all values, even if create new entry, it just mean not exist and create new
                RegistryKey keyGUIDPath = null;
                // Failures opening or writing the key are swallowed here without logging, and the
                // key is closed in every case.
                try
                {
                    keyGUIDPath = Registry.LocalMachine.CreateSubKey(regGUIDPath);
                    if (keyGUIDPath != null)
                    {
                        keyGUIDPath.SetValue(REGKEY_VIRTUAL, virtualDeviceId);
                        keyGUIDPath.SetValue(REGKEY_MODE, (autoMode) ? "Auto" : "Manual");
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (keyGUIDPath != null)
                    {
                        keyGUIDPath.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                log_.Error("exception while updating override setting for adapter: {0}", physicalDeviceId);
                log_.Error(ex);
            }
        }

        IAppLog log_ = new AppLog("", true);
    }
}
