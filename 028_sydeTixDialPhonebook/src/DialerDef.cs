/*
 * Defines the expected comma-token counts of an access-point line and the media bit flags;
 * composite masks are ORs of single bits, tested with bitwise AND against an access point's media
 * value.
 */
namespace sydeTix.DialPhonebook {
    /// <summary>
    /// Definitions for the Dialer PC application.
    /// </summary>
    public static class DialerDef {
        // POP tokens that are used for 2.5.0 and future
        public const int POP_TOKENS = 35;
        public const int POP_TOKENS_OLDFORMAT = 28;

        // Bit mask media types from 2.5.0 onwards
        public const int MEDIA_ACCTYPE_NONE = 0;
        public const int MEDIA_ACCTYPE_ISDN1 = 1;
        public const int MEDIA_ACCTYPE_ISDN2 = 2;
        /// <summary>
        /// 1 | 2 = 3, so this mask matches either ISDN bit.
        /// </summary>
        public const int MEDIA_ACCTYPE_ISDN = 3;
        public const int MEDIA_ACCTYPE_MODEM = 4;
        public const int MEDIA_ACCTYPE_ENET = 8;
        public const int MEDIA_ACCTYPE_WIFI = 16;
        public const int MEDIA_ACCTYPE_OPENAIR = 32;
        public const int MEDIA_ACCTYPE_BLUETOOTH = 64;
        public const int MEDIA_ACCTYPE_PHS20 = 128;
        public const int MEDIA_ACCTYPE_PHS21 = 256;
        /// <summary>
        /// 128 | 256 = 384.
        /// </summary>
        public const int MEDIA_ACCTYPE_PHS = (MEDIA_ACCTYPE_PHS20 | MEDIA_ACCTYPE_PHS21);
        /// <summary>
        /// 8 | 16 | 32 | 64 = 120.
        /// </summary>
        public const int MEDIA_ACCTYPE_BB = (MEDIA_ACCTYPE_ENET | MEDIA_ACCTYPE_WIFI | MEDIA_ACCTYPE_OPENAIR | MEDIA_ACCTYPE_BLUETOOTH);
        /// <summary>
        /// 3 | 4 | 384 = 391; PopList keeps only lines whose media value shares a bit with this
        /// set.
        /// </summary>
        public const int MEDIA_ACCTYPE_DIALUP = (MEDIA_ACCTYPE_ISDN | MEDIA_ACCTYPE_MODEM | MEDIA_ACCTYPE_PHS);
    }
}
