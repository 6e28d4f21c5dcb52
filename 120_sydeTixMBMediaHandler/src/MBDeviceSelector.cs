/*
 * Device selector for the MobileData media type over a given adapter collection; all selection
 * logic comes from AbstractDeviceSelector.
 */
using sydeTix.AdapterCommon;
using sydeTix.Logger;
using sydeTix.BasicStructs;
using sydeTix.GenericMediaHandler;
using sydeTix.Constants;

namespace sydeTix.MBMediaHandler
{
    class MBDeviceSelector : AbstractDeviceSelector
    {
        public MBDeviceSelector(AdapterCollection mbAdaptersList)
            : base(EnumMediaType.MobileData, mbAdaptersList)
        {
        }
    } 
}
