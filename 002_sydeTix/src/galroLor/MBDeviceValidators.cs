using System;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Windows 7 and later: a device is mobile broadband when the system's mobile broadband
    /// interfaces (MbnApi) point to it.
    /// </summary>
    internal class Win7DeviceValidator : MBDeviceValidator
    {
        private readonly Win7MBApiWrapper _mbApi;

        public Win7DeviceValidator()
        {
            _mbApi = new Win7MBApiWrapper(this);
        }

        public override bool IsValidMBDevice(string deviceInfo, bool adapterNamePassed = false)
        {
            return _mbApi.IsValidMBDevice(deviceInfo, adapterNamePassed);
        }

        internal bool SearchWin7MBAdapterNameInRegistry(string adapterName, string pnpEnum)
        {
            return SearchMBAdapterNameInRegistry(adapterName, pnpEnum);
        }
    }

    /// <summary>
    /// Windows XP and Vista have no mobile broadband interfaces: a device is mobile broadband when
    /// it comes from one of the PnP enumerators listed in PnPEnums.xml.
    /// </summary>
    internal class XPVistaValidator : MBDeviceValidator
    {
        private DeviceInfoConfig _pnpEnums;

        /// <summary>
        /// deviceInfo is an adapter name when adapterNamePassed is set (looked up under each
        /// enumerator in the registry), otherwise a PnP device id, which must hold an enumerator
        /// followed by '#'.
        /// </summary>
        public override bool IsValidMBDevice(string deviceInfo, bool adapterNamePassed = false)
        {
            if (string.IsNullOrEmpty(deviceInfo))
            {
                return false;
            }
            if (!_instanceInitialized)
            {
                DeviceConfigStore store = new DeviceConfigStore();
                store.Initialize();
                _pnpEnums = store.Config;
                _instanceInitialized = true;
            }
            if (null == _pnpEnums)
            {
                return false;
            }

            foreach (string pnpEnum in _pnpEnums.PnPEnums)
            {
                if (string.IsNullOrEmpty(pnpEnum))
                {
                    continue;
                }
                bool isMatch = adapterNamePassed
                    ? SearchMBAdapterNameInRegistry(deviceInfo, pnpEnum)
                    : deviceInfo.IndexOf(pnpEnum + "#", StringComparison.OrdinalIgnoreCase) >= 0;
                if (isMatch)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
