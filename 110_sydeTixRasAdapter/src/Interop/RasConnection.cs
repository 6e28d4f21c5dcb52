using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using sydeTix.RasAdapter.RasDef;

namespace sydeTix.RasAdapter.Interop
{
    /// <summary>
    /// An active RAS connection, as RasEnumConnections lists it.
    /// </summary>
    internal class RasConnection
    {
        private RasConnection(RasStruct.RASCONN connection)
        {
            Handle = new RasHandle(connection.handle);
            EntryName = connection.entryName;
            PhoneBookPath = connection.phoneBook;
        }

        public RasHandle Handle { get; private set; }
        public string EntryName { get; private set; }
        public string PhoneBookPath { get; private set; }

        /// <summary>
        /// The active connection of that handle, or null for none or an invalid handle.
        /// </summary>
        public static RasConnection GetActiveConnectionByHandle(RasHandle handle)
        {
            if (sydeTix.Utils.CommonInteropUtil.IsHandleInvalidOrClosed(handle))
            {
                return null;
            }
            return GetActiveConnections().Find(conn => conn.Handle.DangerousGetHandle() == handle.DangerousGetHandle());
        }

        /// <summary>
        /// The active connection dialed from that entry of that phonebook, or null.
        /// </summary>
        public static RasConnection GetActiveConnectionByName(string entryName, string phoneBookPath)
        {
            return GetActiveConnections().Find(conn =>
                string.Equals(conn.EntryName, entryName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(conn.PhoneBookPath, phoneBookPath, StringComparison.OrdinalIgnoreCase));
        }

        private static List<RasConnection> GetActiveConnections()
        {
            int size = Marshal.SizeOf(typeof(RasStruct.RASCONN));
            int bufferSize = size;
            int count = 0;
            RasStruct.RASCONN[] connections = NewConnections(1, size);
            int result = RasNativeMethods.RasEnumConnections(connections, ref bufferSize, ref count);
            if (RasStructCommon.ERROR_BUFFER_TOO_SMALL == result)
            {
                connections = NewConnections(bufferSize / size, size);
                result = RasNativeMethods.RasEnumConnections(connections, ref bufferSize, ref count);
            }
            Check(result);

            List<RasConnection> active = new List<RasConnection>();
            for (int index = 0; index < count; index++)
            {
                active.Add(new RasConnection(connections[index]));
            }
            return active;
        }

        private static RasStruct.RASCONN[] NewConnections(int count, int size)
        {
            RasStruct.RASCONN[] connections = new RasStruct.RASCONN[Math.Max(1, count)];
            for (int index = 0; index < connections.Length; index++)
            {
                connections[index].size = size;
            }
            return connections;
        }

        public RasConnectionStatus GetConnectionStatus()
        {
            RasStruct.RASCONNSTATUS status = new RasStruct.RASCONNSTATUS();
            status.size = Marshal.SizeOf(typeof(RasStruct.RASCONNSTATUS));
            Check(RasNativeMethods.RasGetConnectStatus(Handle.DangerousGetHandle(), ref status));

            RasConnectionStatus connectionStatus = new RasConnectionStatus();
            connectionStatus.ConnectionState = status.connectionState;
            connectionStatus.PhoneNumber = status.phoneNumber;
            return connectionStatus;
        }

        public RasLinkStatistics GetConnectionStatistics()
        {
            RasStructCommon.RAS_STATS stats = new RasStructCommon.RAS_STATS();
            stats.size = Marshal.SizeOf(typeof(RasStructCommon.RAS_STATS));
            Check(RasNativeMethods.RasGetConnectionStatistics(Handle.DangerousGetHandle(), ref stats));

            RasLinkStatistics statistics = new RasLinkStatistics();
            statistics.BytesTransmitted = stats.bytesXmited;
            statistics.BytesReceived = stats.bytesRcved;
            statistics.LinkSpeed = stats.bps;
            return statistics;
        }

        private static void Check(int result)
        {
            if (0 != result)
            {
                throw new Win32Exception(result, RasDialHelper.Instance.GetRasErrorString(result));
            }
        }
    }

    [Serializable]
    [System.Diagnostics.DebuggerDisplay("PhoneNumber = {PhoneNumber}, ConnectionState = {ConnectionState}")]
    internal class RasConnectionStatus
    {
        public RasConnectionState ConnectionState { get; internal set; }
        public string PhoneNumber { get; internal set; }
    }

    /// <summary>
    /// Byte counters and the speed (bits per second) of a connection.
    /// </summary>
    internal class RasLinkStatistics
    {
        public long BytesTransmitted { get; internal set; }
        public long BytesReceived { get; internal set; }
        public long LinkSpeed { get; internal set; }
    }
}
