/*
 * Enumerates two store kinds with explicit values 0 and 1.
 */
namespace sydeTix.DataStoreHelpers
{
    public enum StoreType
    {
        USER_PREF_STORE = 0,
        USER_USAGELIMITS_STORE = 1,
    }
}
