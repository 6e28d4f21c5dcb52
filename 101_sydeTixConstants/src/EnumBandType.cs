/*
 * Radio band choices for data-contract serialization, numbered contiguously from 0 to 32. Unlike
 * most enums here, each wire string is a readable label rather than the member name, so
 * RADIOBAND_WCDMA_2100 (12) is written as "3G 2100" and is read back only from that exact text.
 * RADIOBAND_NONE, at 0, is the default.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
    [DataContract(Namespace = "http://sydeTix.MobilityService"), Serializable]
    public enum EnumBandType
    {
        /// <summary>
        /// Only the Value text reaches the wire, so renaming a member leaves serialized data
        /// intact, while editing a Value changes what peers must send and accept.
        /// </summary>
        [EnumMember(Value = "None")]
        RADIOBAND_NONE = 0,

        [EnumMember(Value = "900MHz")]
        RADIOBAND_PGSM_900 = 1,

        [EnumMember(Value = "extended 900MHz")]
        RADIOBAND_EGSM_900 = 2,

        [EnumMember(Value = "2G 1800")]
        RADIOBAND_GSM_1800 = 3,

        [EnumMember(Value = "2G 900MHz and 1800MHz")]
        RADIOBAND_EGSM_900_1800 = 4,

        [EnumMember(Value = "2G Extended 900MHz and 1800MHz")]
        RADIOBAND_PGSM_900_1800 = 5,

        [EnumMember(Value = "2G 1900")]
        RADIOBAND_GSM_1900 = 6,

        [EnumMember(Value = "2G 900/1900")]
        RADIOBAND_PGSM_900_1900 = 7,

        [EnumMember(Value = "2G Extended 900/1900")]
        RADIOBAND_EGSM_900_1900 = 8,

        [EnumMember(Value = "2G 850")]
        RADIOBAND_GSM_850 = 9,

        [EnumMember(Value = "2G 850/1900")]
        RADIOBAND_GSM_850_1900 = 10,

        [EnumMember(Value = "2G all")]
        RADIOBAND_GSM_ALL = 11,

        /// <summary>
        /// The 3G entries run from 12 to 25, but combined WCDMA-and-GSM entries such as 14, 15, 19
        /// and 22 sit among them, so a numeric range does not select single-technology bands.
        /// </summary>
        [EnumMember(Value = "3G 2100")]
        RADIOBAND_WCDMA_2100 = 12,

        [EnumMember(Value = "3G 850/1900")]
        RADIOBAND_WCDMA_850_1900 = 13,

        [EnumMember(Value = "WDMA 850/1900 & GSM 850/1900")]
        RADIOBAND_WCDMA_850_1900_GSM_850_1900 = 14,

        [EnumMember(Value = "WCDMA 2100 & GSM 900/1800")]
        RADIOBAND_WCDMA_2100_GSM_900_1800 = 15,

        [EnumMember(Value = "3G All")]
        RADIOBAND_WCDMA_ALL = 16,

        [EnumMember(Value = "3G 2100/850")]
        RADIOBAND_WCDMA_850_2100 = 17,

        [EnumMember(Value = "3G 2100/800")]
        RADIOBAND_WCDMA_800_2100 = 18,

        [EnumMember(Value = "WCDMA 2100/850 & GSM 900/1800")]
        RADIOBAND_WCDMA_850_2100_GSM_900_1800 = 19,

        [EnumMember(Value = "WCDMA 850 & GSM 900/1800")]
        RADIOBAND_WCDMA_850_GSM_900_1800 = 20,

        [EnumMember(Value = "WCDMA 850")]
        RADIOBAND_WCDMA_850 = 21,

        [EnumMember(Value = "WCDMA 2100/900 & GSM 900/1800")]
        RADIOBAND_WCDMA_900_2100_GSM_900_1800 = 22,

        [EnumMember(Value = "WCDMA 900")]
        RADIOBAND_WCDMA_900 = 23,

        [EnumMember(Value = "WCDMA 1900")]
        RADIOBAND_WCDMA_1900 = 24,

        [EnumMember(Value = "WCDMA 2100/900")]
        RADIOBAND_WCDMA_900_2100 = 25,

        /// <summary>
        /// RADIOBAND_AUTO (26) falls between the last WCDMA entry and the LTE entries (27 to 30),
        /// which are followed by RADIOBAND_All_Bands at 31.
        /// </summary>
        [EnumMember(Value = "Automatic")]
        RADIOBAND_AUTO = 26,

        [EnumMember(Value = "LTE 1800, WCDMA 850/2100")]
        RADIOBAND_LTE_1800_WCDMA_850_2100 = 27,

        [EnumMember(Value = "LTE 1800")]
        RADIOBAND_LTE_1800 = 28,

        [EnumMember(Value = "LTE 1800, LTE 2600")]
        RADIOBAND_LTE_1800_2600 = 29,

        [EnumMember(Value = "LTE ALL")]
        RADIOBAND_LTE_ALL = 30,

        [EnumMember(Value = "All Bands")]
        RADIOBAND_All_Bands = 31,

        /// <summary>
        /// No user choice: the profile's band setting applies.
        /// </summary>
        [EnumMember(Value = "Profile Controller")]
        ProfileController = 32,
    };
}
