/*
 * Instance wrapper that forwards device listing and device creation directly to the MBHelper
 * singleton, with no checks or state of its own.
 */
using System.Collections.Generic;
using sydeTix.MB;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;

namespace sydeTix.MBMediaHandler
{
    public class MBDeviceHelper
    {
        public List<GenericDeviceInfo> GetDevices()
        {
            return MBHelper.Instance.GetDevices();
        }

        public bool CreateDevice(AdapterId guid, ref GenericDeviceInfo genDeviceInfo)
        {
            return MBHelper.Instance.CreateDevice(guid, ref genDeviceInfo);
        }
    } // class MBDeviceHelper
} // sydeTix.MBMediaHandler
