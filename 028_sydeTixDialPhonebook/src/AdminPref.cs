/*
 * Holds fixed preference constants; GetISeelOnly returns false, so the iSEEL filters in CityList
 * and RegionList let every access point through.
 */
namespace sydeTix.DialPhonebook
{
    internal class AdminPref
    {
        private const bool m_bISEELOnly = true;
        public const double ConversionRate = 1d;
        public const bool ApplyConversion = false;
        private const int USID_ESP = 0;
        private const bool UseMixedModeForISeel = false;
        public static bool GetISeelOnly()
        {
            return false;
        }
    }
}
