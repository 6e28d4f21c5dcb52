using System.Collections.Generic;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Base type for helpers that expose one device as several adapters and can stand in temporary
    /// devices for ids not present on the system.
    /// </summary>
    public abstract class GenericDeviceHelper
    {
        /// <summary>
        /// Retrieves multiple adapters that this device represents.
        /// </summary>
        /// <returns>List of GenericDeviceInfo objects representing the adapters.</returns>
        public abstract List<sydeTix.AdapterCommon.GenericDeviceInfo> GetDevices();

        /// <summary>
        /// Creates a "temporary" device based on the id. This is used for
        /// creating devices that don't exit on the system.
        /// </summary>
        /// <param name="id">Id of the device to create</param>
        /// <param name="genDeviceInfo">Device info used to create the temporary device</param>
        /// <returns>True if create device succeeds, False otherwise</returns>
        public abstract bool CreateDevice(sydeTix.BasicStructs.AdapterId id, ref sydeTix.AdapterCommon.GenericDeviceInfo genDeviceInfo);
    }
}
