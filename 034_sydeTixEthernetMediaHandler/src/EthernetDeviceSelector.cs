/*
 * Selects Ethernet devices using the base selector behaviour over the given adapter collection.
 */
using sydeTix.AdapterCommon;
using sydeTix.Constants;

using sydeTix.GenericMediaHandler;

namespace sydeTix.EthernetMediaHandler
{
    class EthernetDeviceSelector : AbstractDeviceSelector
    {
        public EthernetDeviceSelector(AdapterCollection enetAdaptersList) :
            base(EnumMediaType.Ethernet, enetAdaptersList)
        {
        }
    }
}
