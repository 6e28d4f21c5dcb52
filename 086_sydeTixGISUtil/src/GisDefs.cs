/*
 * Collects parameter-name strings as public constants so that code passing these values by name
 * uses one spelling. The class has nothing besides these constants.
 */
using System;

namespace sydeTix.GISUtil
{
    public class GisDefs
    {
        public const String TARGETURL_PARAM = "TargetUrl";
        public const String USERNAME_PARAM = "Username";
        public const String DOMAIN_PARAM = "Domain";
        public const String PASSWORD_PARAM = "Password";
        public const String GISMESSAGE_PARAM = "GisMessage";
        public const String LOGOFFURL_PARAM = "LogoffUrl";
        public const String NETWORKSSID_PARAM = "NetworkSSID";
    }
}
