/*
 * Base type for device enumeration of one media type, plus a small record that ties a device to
 * its media type and an identified flag. The base GetDevices returns null.
 */
using System;
using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.BasicStructs;
using sydeTix.Logger;
using sydeTix.AdapterCommon;
using sydeTix.ConfigMgr;
using sydeTix.EventDispatchAndSink;


namespace sydeTix.GenericMediaHandler
{
    public abstract class AbstractDeviceEnumerator : IAbstractDeviceEnumerator
    {
        protected sydeTix.Logger.IAppLog _log;
        protected EnumMediaType _mediaType;

        public EnumMediaType MediaType
        {
            get { return _mediaType; }
        }

        public AbstractDeviceEnumerator(EnumMediaType mediaType)
        {
            _mediaType = mediaType;
            _log = new AppLog("", true);
        }

        /// <summary>
        /// Returns null here; the method is virtual so that a derived enumerator can return a real
        /// list.
        /// </summary>
        public virtual List<GenericDeviceInfo> GetDevices()
        {
            return null;
        }
    }

    public class DeviceCharacterizationInfo
    {
        public EnumMediaType MediaType { get; private set; }
        public GenericDeviceInfo DeviceInfo { get; private set; }
        public Boolean IsIdentified { get; private set; }

        public DeviceCharacterizationInfo(EnumMediaType media, GenericDeviceInfo deviceInfo, Boolean identified)
        {
            MediaType = media;
            IsIdentified = identified;
            DeviceInfo = deviceInfo;
        }

        /// <summary>
        /// Overwrites all three values in place, so an existing instance can be reused for another
        /// device.
        /// </summary>
        public void Update(EnumMediaType media, GenericDeviceInfo deviceInfo, Boolean identified)
        {
            MediaType = media;
            IsIdentified = identified;
            DeviceInfo = deviceInfo;
        }

    }


}
