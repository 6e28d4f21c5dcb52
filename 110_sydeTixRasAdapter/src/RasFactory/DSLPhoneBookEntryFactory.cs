using sydeTix.AdapterCommon;
using sydeTix.RasAdapter.Interop;
using sydeTix.RasAdapter.RasDef;

namespace sydeTix.RasAdapter.RasFactory
{
    /// <summary>
    /// Builds the broadband (PPP over Ethernet) entry of a DSL service: the service name is dialed as
    /// the number on the PPPoE device, over IP, with the default gateway on the remote network.
    /// </summary>
    internal class DSLPhoneBookEntryFactory : IRasPhoneBookEntryFactory
    {
        public AbsRasEntry CreateRasPhoneBookEntry(string entryName, string phoneNumber, RasDevice rasDevice)
        {
            // The Windows 7 adapter writes its entries in the Windows 7 layout
            RasEntry entry = RasStructCommon.IsWindows7OrLater ? new RasEntryW7(entryName) : new RasEntry(entryName);
            entry.PhoneNumber = phoneNumber;
            entry.Device = rasDevice;
            entry.EntryType = RasStructCommon.RasEntryType.Broadband;
            entry.FramingProtocol = RasStructCommon.RasFramingProtocol.Ppp;
            entry.EncryptionType = RasStructCommon.RasEncryptionType.Optional;
            entry.NetworkProtocols.IP = true;
            entry.Options.Flags = RasStructCommon.RASEO.RemoteDefaultGateway | RasStructCommon.RASEO.ModemLights
                | RasStructCommon.RASEO.SwCompression | RasStructCommon.RASEO.PreviewUserPw | RasStructCommon.RASEO.ShowDialingProgress;
            return entry;
        }
    }
}
