/*
 * Lists the DSL devices. It asks a RAS device helper for every device and keeps only those whose
 * media type matches the one given to the base constructor, which is DSL.
 */
using sydeTix.AdapterCommon;
using System;
using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.galroLor;

// tabSize=4 indentSize=4
namespace sydeTix.DSLMediaHandler
{
    internal class DSLDeviceEnumerator : sydeTix.GenericMediaHandler.AbstractDeviceEnumerator
    {
        public DSLDeviceEnumerator()
            : base(EnumMediaType.DSL)
        {
        }

        public override List<GenericDeviceInfo> GetDevices() {
            try {
                List<GenericDeviceInfo> result = new List<GenericDeviceInfo>();
                RASDeviceHelper helper = new RASDeviceHelper();
                List<GenericDeviceInfo> devices = helper.GetDevices();
                foreach (GenericDeviceInfo device in devices) {
                    if (_mediaType == device.Media) {
                        result.Add(device);
                    }
                }
                return result;
            }
            catch (Exception e) {
                _log.Error(e);
            }
            // If the helper or the loop throws, the exception is logged and the method returns
            // null instead of an empty list, so callers must check for null.
            return null;
        }
    }
}
