using sydeTix.Logger;

namespace iMobility.Model
{
    /// <summary>
    /// Modem is 0, so a default EnumPopType means Modem.
    /// </summary>
    public enum EnumPopType
    {
        /// <summary>
        /// This is a value telling us this is a Modem Pop type
        /// </summary>
        Modem = 0,

        /// <summary>
        /// This is a value telling us this is an ISDN Pop type
        /// </summary>
        Isdn = 1,
    }
}
