/*
 * Result codes where success is 1 and failure is 0, unlike the Win32 convention of ERROR_SUCCESS
 * being 0; a default-initialized value therefore reads as ERROR_FAIL.
 */
namespace sydeTix.Constants
{
    public enum Enum64BitUtilErrorCode
    {
        ERROR_FAIL = 0,
        ERROR_SUCCESS = 1,
        ERROR_ATTACH_FAILURE = 2,
        ERROR_DECRYPT_FAILURE = 3,
        ERROR_FILENOTFOUND = 4,
        ERROR_XML_INVALID = 5,
        ERROR_COMMAND_INVALID = 6,
        ERROR_PARAM_INVALID = 7,
        ERROR_COMMAND_NOTSUPPORTED = 8,
        ERROR_COMMAND_PARSE_FAILED = 9,
        ERROR_WLAN_SETUSERPROFILE_FAILURE = 10,
        ERROR_NO_MATCHING_DEVICE = 11,
        ERROR_WLAN_INIT_FAIL = 12,
        ERROR_IMPERSONATION_FAILURE = 13
    }
}
