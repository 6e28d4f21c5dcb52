/*
 * Declares a contract that builds an IRasAdapter from device info and DSL network settings.
 */
using sydeTix.AdapterCommon;
using sydeTix.NetworkStructs;

namespace sydeTix.RasAdapter.RasFactory
{
    internal interface IRasAdapterFactory
    {
        IRasAdapter CreateRasAdapter(GenericDeviceInfo deviceInfo, DSLNetwork dslNetwork);
    }
}
