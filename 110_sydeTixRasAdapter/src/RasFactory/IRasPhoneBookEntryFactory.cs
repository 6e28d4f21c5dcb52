/*
 * Declares a contract that builds an AbsRasEntry from an entry name, a phone number and a
 * RasDevice.
 */
using sydeTix.AdapterCommon;
using sydeTix.RasAdapter.Interop;

namespace sydeTix.RasAdapter.RasFactory
{
    internal interface IRasPhoneBookEntryFactory
    {
        AbsRasEntry CreateRasPhoneBookEntry(string entryName, string phoneNumber, RasDevice rasDevice);
    }
}
