using sydeTix.Logger;

namespace iMobility.Model
{
    /// <summary>
    /// Undefined is 0, the value of an unset field; MB is 1 and GB is 2.
    /// </summary>
    enum EnumUnitMode
    {
        /// <summary>
        /// This is to indicate that the value is undefined.
        /// </summary>
        Undefined,
        /// <summary>
        /// This is to indicate the speed results are shown in Mega Bytes.
        /// </summary>
        MB,
        /// <summary>
        /// This is to indicate the speed results are shown in Giga Bytes.
        /// </summary>
        GB
    }
}
