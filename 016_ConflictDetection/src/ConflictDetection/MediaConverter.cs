using System;
using ModuleConfig;
using sydeTix.Constants;
using sydeTix.Logger;

namespace ConflictDetection
{
    public class MediaConverter
    {
        /// <summary>
        /// WiFi and any unknown value both map to EnumMediaType.WiFi; an unknown value also trips the
        /// assertion.
        /// </summary>
        public static EnumMediaType Convert(MediaType media)
        {
            var res = EnumMediaType.WiFi;
            switch (media)
            {
                case MediaType.Ethernet: res = EnumMediaType.Ethernet; break;
                case MediaType.MB:       res = EnumMediaType.MobileData;       break;
                case MediaType.WiFi:     res = EnumMediaType.WiFi;       break;
                default: 
                    Logic.Assert(false);  
                    break;
            }
            return res;
        }
    }
}
