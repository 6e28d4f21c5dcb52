using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using sydeTix.AdapterCommon;
using sydeTix.RasAdapter.RasDef;

namespace sydeTix.RasAdapter.Interop
{
    /// <summary>
    /// A phonebook entry: the number dialed, the device it is dialed on and how the link is set up.
    /// </summary>
    internal abstract class AbsRasEntry
    {
        protected AbsRasEntry(string name)
        {
            Name = name;
            Options = new RasEntryOptions();
            NetworkProtocols = new RasNetworkProtocols();
        }

        public string Name { get; private set; }
        public string PhoneNumber { get; set; }
        public RasDevice Device { get; set; }
        public RasEntryOptions Options { get; private set; }
        public RasNetworkProtocols NetworkProtocols { get; protected set; }
        public RasStructCommon.RasEntryType EntryType { get; set; }
        public RasStructCommon.RasFramingProtocol FramingProtocol { get; set; }
        public RasStructCommon.RasEncryptionType EncryptionType { get; set; }

        /// <summary>
        /// Writes the entry into the phonebook file, replacing one of the same name.
        /// </summary>
        public abstract void Save(string phoneBookPath);
    }

    /// <summary>
    /// The RASEO options of an entry.
    /// </summary>
    internal class RasEntryOptions
    {
        public RasStructCommon.RASEO Flags { get; set; }

        public bool DisableLcpExtensions
        {
            get { return 0 != (Flags & RasStructCommon.RASEO.DisableLcpExtensions); }
        }

        public bool SoftwareCompression
        {
            get { return 0 != (Flags & RasStructCommon.RASEO.SwCompression); }
        }
    }

    [Serializable]
    internal class RasNetworkProtocols
    {
        public bool NetBeui { get; set; }
        public bool Ipx { get; set; }
        public bool IP { get; set; }
    }

    /// <summary>
    /// An entry in the classic RASENTRY layout.
    /// </summary>
    internal class RasEntry : AbsRasEntry
    {
        public RasEntry(string name)
            : base(name)
        {
        }

        public override void Save(string phoneBookPath)
        {
            RasStruct.RASENTRY entry = new RasStruct.RASENTRY();
            entry.size = Marshal.SizeOf(typeof(RasStruct.RASENTRY));
            entry.options = Options.Flags;
            entry.phoneNumber = PhoneNumber;
            entry.networkProtocols = (NetworkProtocols.IP ? RasStruct.RASNP.IP : RasStruct.RASNP.None)
                | (NetworkProtocols.Ipx ? RasStruct.RASNP.Ipx : RasStruct.RASNP.None)
                | (NetworkProtocols.NetBeui ? RasStruct.RASNP.NetBeui : RasStruct.RASNP.None);
            entry.framingProtocol = FramingProtocol;
            entry.entryType = EntryType;
            entry.encryptionType = EncryptionType;
            if (null != Device)
            {
                entry.deviceType = Device.DeviceType;
                entry.deviceName = Device.DeviceName;
            }
            Check(RasNativeMethods.RasSetEntryProperties(phoneBookPath, Name, ref entry, entry.size, IntPtr.Zero, 0));
        }

        internal static void Check(int result)
        {
            if (0 != result)
            {
                throw new Win32Exception(result, RasDialHelper.Instance.GetRasErrorString(result));
            }
        }
    }

    /// <summary>
    /// An entry in the Windows 7 RASENTRY layout, which can also carry IPv6.
    /// </summary>
    internal class RasEntryW7 : RasEntry
    {
        public RasEntryW7(string name)
            : base(name)
        {
            NetworkProtocols = new RasNetworkProtocolsW7();
        }

        public override void Save(string phoneBookPath)
        {
            RasNetworkProtocolsW7 protocols = NetworkProtocols as RasNetworkProtocolsW7;
            RasStructW7.RASENTRY entry = new RasStructW7.RASENTRY();
            entry.size = Marshal.SizeOf(typeof(RasStructW7.RASENTRY));
            entry.options = Options.Flags;
            entry.phoneNumber = PhoneNumber;
            entry.networkProtocols = (protocols.IP ? RasStructW7.RASNP.IP : RasStructW7.RASNP.None)
                | (protocols.IPv6 ? RasStructW7.RASNP.IPv6 : RasStructW7.RASNP.None)
                | (protocols.Ipx ? RasStructW7.RASNP.Ipx : RasStructW7.RASNP.None)
                | (protocols.NetBeui ? RasStructW7.RASNP.NetBeui : RasStructW7.RASNP.None);
            entry.framingProtocol = FramingProtocol;
            entry.entryType = EntryType;
            entry.encryptionType = EncryptionType;
            if (null != Device)
            {
                entry.deviceType = Device.DeviceType;
                entry.deviceName = Device.DeviceName;
            }
            // The fixed address arrays must hold their full length to be marshalled
            entry.ipv6DnsAddress.addr = new byte[RasStructCommon.IPV6_ADDRESS_LENGTH];
            entry.ipv6DnsAddressAlt.addr = new byte[RasStructCommon.IPV6_ADDRESS_LENGTH];
            entry.ipv6Address.addr = new byte[RasStructCommon.IPV6_ADDRESS_LENGTH];
            Check(RasNativeMethods.RasSetEntryProperties(phoneBookPath, Name, ref entry, entry.size, IntPtr.Zero, 0));
        }
    }

    /// <summary>
    /// The names of the entries of one phonebook, as RAS lists them.
    /// </summary>
    internal class RasEntryCollection
    {
        private readonly RasPhoneBook _phoneBook;
        private readonly List<string> _names = new List<string>();

        public RasEntryCollection(RasPhoneBook phoneBook)
        {
            _phoneBook = phoneBook;
        }

        /// <summary>
        /// Reads the entry names of the phonebook file.
        /// </summary>
        public void Load()
        {
            int size = Marshal.SizeOf(typeof(RasStructCommon.RASENTRYNAME));
            int bufferSize = size;
            int count = 0;
            RasStructCommon.RASENTRYNAME[] names = NewNames(1, size);
            int result = RasNativeMethods.RasEnumEntries(null, _phoneBook.Path, names, ref bufferSize, ref count);
            if (RasStructCommon.ERROR_BUFFER_TOO_SMALL == result)
            {
                names = NewNames(bufferSize / size, size);
                result = RasNativeMethods.RasEnumEntries(null, _phoneBook.Path, names, ref bufferSize, ref count);
            }
            RasEntry.Check(result);
            lock (_names)
            {
                _names.Clear();
                for (int index = 0; index < count; index++)
                {
                    _names.Add(names[index].entryName);
                }
            }
        }

        private static RasStructCommon.RASENTRYNAME[] NewNames(int count, int size)
        {
            RasStructCommon.RASENTRYNAME[] names = new RasStructCommon.RASENTRYNAME[Math.Max(1, count)];
            for (int index = 0; index < names.Length; index++)
            {
                names[index].size = size;
            }
            return names;
        }

        /// <summary>
        /// Entry names are compared without regard to case, as RAS does.
        /// </summary>
        public bool Contains(string entryName)
        {
            lock (_names)
            {
                return _names.Exists(name => string.Equals(name, entryName, StringComparison.OrdinalIgnoreCase));
            }
        }

        public void Add(RasEntry entry)
        {
            entry.Save(_phoneBook.Path);
            lock (_names)
            {
                _names.Add(entry.Name);
            }
        }
    }

    internal class RasEntryCollectionW7 : RasEntryCollection
    {
        public RasEntryCollectionW7(RasPhoneBookW7 phoneBook)
            : base(phoneBook)
        {
        }
    }
}
