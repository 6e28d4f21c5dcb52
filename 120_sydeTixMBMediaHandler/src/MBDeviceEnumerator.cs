/*
 * Lists mobile-data devices by asking the MBHelper singleton; any exception is logged and turns
 * into a null return, which CreateAdapters treats the same as an empty list.
 */
using System;
using System.Collections.Generic;
using sydeTix.GenericMediaHandler;
using sydeTix.AdapterCommon;
using sydeTix.MB;
using sydeTix.Constants;

namespace sydeTix.MBMediaHandler
{
    class MBDeviceEnumerator : AbstractDeviceEnumerator
    {
        public MBDeviceEnumerator()
            : base(EnumMediaType.MobileData)
        {
        }

        public override List<GenericDeviceInfo> GetDevices()
        {
            List<GenericDeviceInfo> genericDeviceInfoList = null;
            try
            {
                genericDeviceInfoList = MBHelper.Instance.GetDevices();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return genericDeviceInfoList;
        }
    }
}
