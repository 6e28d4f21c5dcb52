/*
 * Declares two-way conversion between display and directory forms of auth protocol names, and
 * between display security and encryption strings and an integer directory security code.
 */
namespace sydeTix.OCRConfigMgr
{
    public interface IAuthTypeConvertor
    {
        string ConvertToDirectoryAuthType(string displayAuthProtocol);
        string ConvertToDisplayAuthType(string directotyAuthProtocol);
        void ConvertToDisplaySecurityString(int nSecurityCode, ref string security, ref string encryption);
        int ConvertToDirectorySecurityCode(string securityType, string encryptionType);
    }
}
