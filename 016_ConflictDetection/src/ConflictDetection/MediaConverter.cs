using System;
using ModuleConfig;
using sydeTix.Constants;
using sydeTix.Logger;

namespace ConflictDetection
{
    public class MediaConverter
    {
        /// <summary>
        /// WiFi and any unknown value both map to MEDIA_NW; an unknown value also trips the
        /// assertion.
        /// </summary>
        public static EnumMediaType Convert(MediaType media)
        {
            var res = EnumMediaType.MEDIA_NW;
            switch (media)
            {
                case MediaType.Ethernet: res = EnumMediaType.MEDIA_ETHERNET; break;
                case MediaType.MB:       res = EnumMediaType.MEDIA_MB;       break;
                case MediaType.WiFi:     res = EnumMediaType.MEDIA_NW;       break;
                default: 
                    Logic.Assert(false);  
                    break;
            }
            return res;
        }
    }
}
