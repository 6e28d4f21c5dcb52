using sydeTix.RasAdapter.Interop;
using sydeTix.RasAdapter.RasDef;
using sydeTix.AdapterCommon;

namespace sydeTix.RasAdapter.RasFactory
{
	/// <summary>
	/// RAS Phone Book Entry Factory  
	/// Delegates the creation of the entry to the DSL phone book entry factory.
	/// </summary>
	internal class RasPhoneBookEntryFactory : IRasPhoneBookEntryFactory
	{
		/// <summary>
		/// Every entry is built as a DSL entry whatever the caller. All three arguments pass
		/// through unchanged, and a new DSL factory is made on each call.
		/// </summary>
		public AbsRasEntry CreateRasPhoneBookEntry(string entryName, string phoneNumber, RasDevice rasDevice)
		{
			IRasPhoneBookEntryFactory factory = new DSLPhoneBookEntryFactory();
			return factory.CreateRasPhoneBookEntry(entryName, phoneNumber, rasDevice);
		}
	}
}
