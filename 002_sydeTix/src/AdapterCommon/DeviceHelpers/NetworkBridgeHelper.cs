/*
 * Gathers information about the machine's network interfaces from two Windows sources. One path
 * creates the shell connection manager through COM, enumerates the connections, records each one's
 * GUID, device name, media type and characteristic flags, and logs whether it is bridged. The
 * other path reads the IP Helper interface table into a dictionary keyed by the upper-case brace
 * GUID, classifying each interface as Ethernet, WiFi or undefined and formatting its MAC address.
 * Both entry methods catch and log their own failures and return null or a partial result instead
 * of throwing. PhysicalAdapter is a separate data holder of similar shape that also carries an
 * adapter id.
 */
namespace sydeTix.AdapterCommon.DeviceHelpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using sydeTix.AdapterCommon.DeviceHelpers;
    using sydeTix.Constants;
    using sydeTix.galroLor;
    using sydeTix.Logger;
    using System.Net.NetworkInformation;

    public class NetworkBridgeHelper
    {
      
        /// <summary>
        /// Shared by every instance; all errors and the per-connection verbose dump are written
        /// here.
        /// </summary>
        private static readonly IAppLog _log = new AppLog("", true);

        #region NetConnection

        /// <summary>
        /// Snapshot of one connection's properties, copied out of native memory so it stays valid
        /// after the native block is freed.
        /// </summary>
        class NetConnectionProperty
        {
            public readonly Guid interfaceGuid;
            public readonly NETCON_MEDIATYPE netconMediaType;
            public readonly uint characterstics;
            public readonly string description;


            public NetConnectionProperty(Guid interfaceGuid, string description, NETCON_MEDIATYPE media, uint characterstics)
            {
                this.interfaceGuid = interfaceGuid;
                this.netconMediaType = media;
                this.characterstics = characterstics;
                this.description = description;
            }
        }

        /// <summary>
        /// Creates the connection manager as an out-of-process COM server with code download
        /// disabled, asks it for the default enumeration, and hands the enumerator to
        /// EnumerateConnections. Returns null when anything throws or no enumerator comes back;
        /// otherwise it returns the list, which may be empty.
        /// </summary>
        private List<NetConnectionProperty> GetConnectionsProperty()
        {
            Object objNetConnection = null;
            IEnumNetConnection enumConnection = null;
            INetConnectionManager connectionManager = null;
            List<NetConnectionProperty> list = null;

            try
            {
                // A failed creation leaves objNetConnection null, so the cast below yields null,
                // EnumConnections throws, and the catch logs it and leaves the result null.
                InterOpMethods.CoCreateInstance(ref NetConGuid.CLSID_ConnectionManager,
                                                             null, InterOpMethods.LOCAL_SERVER | InterOpMethods.CLSCTX_NO_CODE_DOWNLOAD,
                                                             ref NetConGuid.IID_INetConnectionManager, out objNetConnection);


                connectionManager = objNetConnection as INetConnectionManager;

                connectionManager.EnumConnections(NETCONMGR_ENUM_FLAGS.NCME_DEFAULT, out enumConnection);

                if (null != enumConnection)
                {
                    list = this.EnumerateConnections(enumConnection);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            finally
            {
                // Both COM objects are released on every path. FinalReleaseComObject drops all
                // runtime references at once instead of waiting for garbage collection.
                if (null != enumConnection)
                {
                    Marshal.FinalReleaseComObject(enumConnection);
                }
                enumConnection = null;

                if (null != connectionManager)
                {
                    Marshal.FinalReleaseComObject(connectionManager);
                }
                connectionManager = null;
            }

            return list;
        }

        /// <summary>
        /// Enumerates the network connections and collects the properties of each one.
        /// </summary>
        /// <param name="enumerator"></param>
        private List<NetConnectionProperty> EnumerateConnections(IEnumNetConnection enumerator)
        {
            int number = 0;
            uint error;
            NETCON_PROPERTIES properties;
            INetConnection connection = null;
            List<NetConnectionProperty> list = new List<NetConnectionProperty>();


            // Reset starts from the first connection. Each Next asks for one item and returns 0
            // while an item is delivered; once none remain, it returns a nonzero code with number
            // 0, which ends the loop.
            enumerator.Reset();
            do
            {
                object temp;
                error = enumerator.Next(1, out temp, out number);
                if ((0 == error) && (null != temp) && (1 == number))
                {
                    connection = temp as INetConnection;
                    IntPtr ptr = IntPtr.Zero;
                    // GetProperties allocates a native NETCON_PROPERTIES block that this code owns
                    // and must free with NcFreeNetconProperties.
                    error = connection.GetProperties(out ptr);
                    if ((0 == error) && !ptr.Equals(IntPtr.Zero))
                    {
                        // The strings are copied into managed memory before the block is freed
                        // below, because pszwName and pszwDeviceName point into that block.
                        properties = (NETCON_PROPERTIES)Marshal.PtrToStructure(ptr, typeof(NETCON_PROPERTIES));
                        string pszwName = Marshal.PtrToStringAuto(properties.pszwName);
                        string pszwDeviceName = Marshal.PtrToStringAuto(properties.pszwDeviceName);

                        // A connection counts as bridged when the NCCF_BRIDGED_MEDIA bit is set in
                        // the characteristic flags; other bits do not affect this test.
                        bool isBridged = ((properties.dwCharacter & (uint)NETCON_CHARACTERISTIC_TYPE.NCCF_BRIDGED_MEDIA) == (uint)NETCON_CHARACTERISTIC_TYPE.NCCF_BRIDGED_MEDIA);

                        string info = string.Format("** {0} -->\n\t{1}\n\t{2}\n\tCharacter: {3}\n\tMedia: {4}\n\tIsBridged:{5}\n\n",
                            pszwName, pszwDeviceName, properties.guidId, properties.dwCharacter, properties.MediaType, isBridged);


                        // The device name, not the connection name, becomes the stored
                        // description.
                        NetConnectionProperty netCon = new NetConnectionProperty(properties.guidId, pszwDeviceName, properties.MediaType, properties.dwCharacter);
                        list.Add(netCon);
                        _log.Verbose(info);

                        InterOpMethods.NcFreeNetconProperties(ptr);
                    }

                    // Released whether or not its properties could be read, so a connection that
                    // fails GetProperties still gives up its COM object.
                    Marshal.FinalReleaseComObject(connection);
                    connection = null;
                }
            } while ((0 == error) && (1 == number));

            return list;
        }
        #endregion



        /// <summary>
        /// Same members and numbering as Iphlpapi.INTERNAL_IF_OPER_STATUS, which the table reader
        /// casts into this type.
        /// </summary>
        internal enum InterfaceOperationalStatus
        {
            IF_OPER_STATUS_NON_OPERATIONAL = 0,
            IF_OPER_STATUS_UNREACHABLE,
            IF_OPER_STATUS_DISCONNECTED,
            IF_OPER_STATUS_CONNECTING,
            IF_OPER_STATUS_CONNECTED,
            IF_OPER_STATUS_OPERATIONAL
        }
       
        /// <summary>
        /// Per-interface result of the interface table read. MediaType has no setter of its own and
        /// is recomputed whenever Type is assigned.
        /// </summary>
        public class MIBInterfaceInfo
        {
            private uint _type;
            private EnumMediaType _mediaType;
            internal InterfaceOperationalStatus OperationalStatus { get; set; }
            public string Name { get; internal set; }
            public string Description { get; internal set; }
            public string InterfaceGuid { get; internal set; }
            public uint Type 
            { 
                get
                {
                    return _type;
                }
                // Example: assigning 71 sets MediaType to WiFi, assigning 6 sets it to Ethernet,
                // and any other value, such as 24, sets it to Undefined.
                internal set
                {
                    _type = value;
                    switch (_type)
                    {
                        case Iphlpapi.IF_TYPE_ETHERNET_CSMACD:
                            _mediaType = EnumMediaType.Ethernet;
                            break;
                        case Iphlpapi.IF_TYPE_IEEE80211:
                            _mediaType = EnumMediaType.WiFi;
                            break;
                        default:
                            _mediaType = EnumMediaType.Undefined;
                            break;
                    }
                }
            
            }
            public string MacAddress { get; internal set; }

            public EnumMediaType MediaType
            {
                get
                {
                    return _mediaType;
                }
            }
            public override string ToString()
            {
                return Description;
            }
        }

        /// <summary>
        /// Reads the interface table of the system.
        /// </summary>
        /// <returns>Returns a dictionary of connection info based upon unique guid</returns>
        internal Dictionary<string, MIBInterfaceInfo> GetMIBInterfaceInfoTable()
        {
            // Returns null when an allocation or GetIfTable fails; otherwise it returns a
            // dictionary, which is partial if a row throws mid-loop.
            int bufferSize = 0;
            uint retVal = 0;
            IntPtr interfaceTablePtr = IntPtr.Zero;
            Dictionary<string, MIBInterfaceInfo> mibInterfaceList = null;

            try
            {
                //Allocate memory for the table header
                interfaceTablePtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Iphlpapi.MIB_IFTABLE)));
                if (interfaceTablePtr.Equals(IntPtr.Zero))
                {
                    _log.Error("Error allocating memory needed to call GetIfTable");
                    return mibInterfaceList;
                }

                //Make an initial call to GetIfTable to get the necessary size into bufferSize
                bufferSize = Marshal.SizeOf(typeof(Iphlpapi.MIB_IFTABLE));
                // The first call uses a buffer sized only for the header. If that is too small,
                // GetIfTable rewrites bufferSize with the full table size and the buffer is
                // replaced by one of that size; if not, the same buffer is passed to the second
                // call.
                if (Iphlpapi.GetIfTable(interfaceTablePtr, ref bufferSize, false) == Iphlpapi.NativeConstants.ERROR_INSUFFICIENT_BUFFER)
                {
                    Marshal.FreeHGlobal(interfaceTablePtr);
                    //Allocate memory for the buffer required for all of the table entries.
                    interfaceTablePtr = Marshal.AllocHGlobal(bufferSize);
                    if (interfaceTablePtr.Equals(IntPtr.Zero))
                    {
                        _log.Error("Error allocating memory needed to call GetIfTable");
                        return mibInterfaceList;
                    }
                }

                
                // The second call fills the buffer; the result is kept in retVal so the else
                // branch can log it.
                if ((retVal = Iphlpapi.GetIfTable(interfaceTablePtr, ref bufferSize, false)) == Iphlpapi.NativeConstants.NO_ERROR)
                {
                    mibInterfaceList = new Dictionary<string, MIBInterfaceInfo>();

                    //Get the number of entries in the table
                    int numEntries = Marshal.ReadInt32(interfaceTablePtr);
                    //Increment pointer past the table entry count. This points it to the beginning of the row data in the table
                    IntPtr tablePointer = IntPtr.Add(interfaceTablePtr, sizeof(uint));
                    
                    System.Nullable<Iphlpapi.MIB_IFROW> row = null;
                    // Rows are packed right after the 4-byte count, so row i starts at 4 + i *
                    // Marshal.SizeOf(MIB_IFROW) bytes from the buffer start; the loop advances
                    // tablePointer by that stride.
                    for (int i = 0; i < numEntries; i++)
                    {
                        //Read the memory stream from the given index to a MIB_IFROW Structure
                        
                        row = (Iphlpapi.MIB_IFROW)Marshal.PtrToStructure((IntPtr)tablePointer,typeof(Iphlpapi.MIB_IFROW));

                        MIBInterfaceInfo mibInterfaceInfo = new MIBInterfaceInfo();
                        // The key is the brace GUID from the row name, upper-cased, so it can be
                        // matched against other GUID strings regardless of letter case.
                        mibInterfaceInfo.InterfaceGuid = GetNativeGUID(row.Value.wszName);
                        mibInterfaceInfo.Type = row.Value.dwType;
                        // Drops the trailing zero counted in dwDescrLen. A length of 0 gives a
                        // count of -1 and GetString throws; the outer catch logs this, and the
                        // method returns the rows read so far.
                        mibInterfaceInfo.Description = System.Text.Encoding.UTF8.GetString(row.Value.bDescr, 0, (int)(row.Value.dwDescrLen - 1));

                        // Plain numeric cast between the two status enums, which relies on their
                        // matching order.
                        mibInterfaceInfo.OperationalStatus = (InterfaceOperationalStatus)row.Value.dwOperStatus;
                        System.Text.StringBuilder macAddress = new System.Text.StringBuilder();
                        // Example: dwPhysAddrLen 3 with bytes 0x00, 0x1A, 0x2B yields 00-1A-2B; a
                        // length of 0 yields an empty string.
                        for (int j = 0; j < row.Value.dwPhysAddrLen; j++)
                        {
                            macAddress.Append(string.Format("{0}{1}", row.Value.bPhysAddr[j].ToString("X2"), (j < (row.Value.dwPhysAddrLen - 1) ? "-" : "")));
                        }

                        mibInterfaceInfo.MacAddress = macAddress.ToString();

                        // Duplicate GUIDs keep the first row. A null key from GetNativeGUID makes
                        // ContainsKey throw, and this empty catch skips that row while the loop
                        // continues.
                        try
                        {
                            if(!mibInterfaceList.ContainsKey(mibInterfaceInfo.InterfaceGuid))
                            {
                                mibInterfaceList.Add(mibInterfaceInfo.InterfaceGuid, mibInterfaceInfo);
                            }
                        }
                        catch (Exception) {}

                        //Goto next row if any
                        tablePointer = IntPtr.Add(tablePointer, Marshal.SizeOf(typeof(Iphlpapi.MIB_IFROW)));
                    }

                }
                else
                {
                    //Unable to get list of interfaces
                    _log.Error("GetIfTable failed with error: {0}", retVal);

                    //Free local memory allocation
                    if (!interfaceTablePtr.Equals(IntPtr.Zero))
                    {
                        Marshal.FreeHGlobal(interfaceTablePtr);
                        // Zeroing the pointer keeps the finally block from freeing the same memory
                        // a second time.
                        interfaceTablePtr = IntPtr.Zero; //Reset pointer to zero
                    }

                    // Returns null, since the dictionary is created only after a successful call.
                    return mibInterfaceList;
                }

            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            finally
            {
                //Free local memory allocation
                if (!interfaceTablePtr.Equals(IntPtr.Zero))
                {
                    // Frees the table buffer on every exit path, including the early returns
                    // inside the try.
                    Marshal.FreeHGlobal(interfaceTablePtr);
                    interfaceTablePtr = IntPtr.Zero; //Reset pointer to zero
                }
            }

            return mibInterfaceList;
        }

        /// <summary>
        /// Extracts the GUID from an interface name, and returns null for null or empty input. The
        /// pattern takes everything from the first '{' to the last '}' as long as no '*' lies
        /// between them; for example, a name ending in _{ab-cd} gives {AB-CD}. With no match, the
        /// match value is an empty string, which the Contains test accepts, so the result is empty.
        /// </summary>
        private string GetNativeGUID(string guid)
        {
            if (string.IsNullOrEmpty(guid))
            {
                return null; //Return null if we cant a valid guid back
            }

            string nativeGuid = guid;
            try
            {
                Match match = Regex.Match(guid, @"{[^*]+}");
                nativeGuid = match.Value;

                if (!guid.Contains(nativeGuid))
                {
                    nativeGuid = guid;
                }

            }
            catch(Exception) { }

            // Upper-casing makes the key independent of how the name spells its hex digits.
            return nativeGuid.ToUpper();
        }

        /// <summary>
        /// Treats connecting, connected and operational as link up, and non-operational,
        /// unreachable and disconnected as down.
        /// </summary>
        private bool IsInterfaceLinkedUp(InterfaceOperationalStatus status)
        {
            bool bResult = false;

            switch(status)
            {
                case InterfaceOperationalStatus.IF_OPER_STATUS_CONNECTING:
                case InterfaceOperationalStatus.IF_OPER_STATUS_CONNECTED:
                case InterfaceOperationalStatus.IF_OPER_STATUS_OPERATIONAL:
                     bResult = true;
                     break;
                default:
                    break;

            }

            return bResult;
        }

    }

    #region PhysicalAdapter

    /// <summary>
    /// Adapter data plus an adapter id; unlike MIBInterfaceInfo, MediaType is assigned directly
    /// rather than derived from a type code.
    /// </summary>
    public class PhysicalAdapter
    {
      private EnumMediaType _mediaType;
      internal NetworkBridgeHelper.InterfaceOperationalStatus OperationalStatus { get; set; }
      public string Name { get; internal set; }
      public string Description { get; internal set; }
      public string InterfaceGuid { get; internal set; }
      public string MacAddress { get; internal set; }
      public sydeTix.BasicStructs.AdapterId Id { get; internal set; }

        public EnumMediaType MediaType
        {
            get
            {
                return _mediaType;
            }
            internal set
            {
                _mediaType = value;
            }
        }
        public override string ToString()
        {
            return Description;
        }
    }

    #endregion    

}
