/*
 * Translates between display names and directory values for EAP auth types, and for security and
 * encryption pairs, using fixed tables of constants. Each direction is a chain of exact,
 * case-sensitive string or integer comparisons. Input that matches no entry gives an empty string
 * or zero, or leaves the ref outputs untouched.
 */
using System;
using sydeTix.EngineDefinitions;

namespace sydeTix.OCRConfigMgr
{
    public class AuthTypeConvertor : IAuthTypeConvertor
    {
        public const string _8021x_PEAP_MSCHAPV2 = "8021X-PEAP-MSCHAPV2";
        public const string _8021x_TLS = "8021X-TLS";
        public const string _8021x_PEAP_TLS = "8021X-PEAP-TLS";
        public const int _8021x_WPA2_AES = 2048;
        public const int _8021x_WPA2_TKIP = 1024;
        public const int _8021x_WPA_AES = 128;
        public const int _8021x_WPA_TKIP = 64;
        public const int _8021x_OPEN_WEP = 8;

        /// <summary>
        /// Maps a display name to its directory string, for example "PEAP-TLS" to "8021X-PEAP-TLS".
        /// "peap-tls" or any unknown name returns String.Empty.
        /// </summary>
        public string ConvertToDirectoryAuthType(string displayAuthProtocol)
        {
            string eapmode = String.Empty;
            if (displayAuthProtocol == "PEAP-MSCHAPV2")
            {
                eapmode = _8021x_PEAP_MSCHAPV2;
            }
            else if (displayAuthProtocol == "PEAP-TLS")
            {
                eapmode = _8021x_PEAP_TLS;
            }
            else if (displayAuthProtocol == "TLS")
            {
                eapmode = _8021x_TLS;
            }
            return eapmode;
        }

        /// <summary>
        /// Inverse of ConvertToDirectoryAuthType for the same three protocols, so converting one
        /// way and back returns the input for those names; anything else returns String.Empty.
        /// </summary>
        public string ConvertToDisplayAuthType(string directotyAuthProtocol)
        {
            string eapmode = String.Empty;
            if (_8021x_PEAP_MSCHAPV2 == directotyAuthProtocol)
            {
                eapmode = "PEAP-MSCHAPV2";
            }
            else if (_8021x_TLS == directotyAuthProtocol)
            {
                eapmode = "TLS";
            }
            else if (_8021x_PEAP_TLS == directotyAuthProtocol)
            {
                eapmode = "PEAP-TLS";
            }
            return eapmode;
        }

        /// <summary>
        /// Both strings must match exactly. "WPA2" with "AES" gives _8021x_WPA2_AES, while an
        /// unlisted pair such as "WPA2" with "WEP" returns 0.
        /// </summary>
        public int ConvertToDirectorySecurityCode(string securityType, string encryptionType)
        {
            int securityCode = 0;

            if ("WPA2" == securityType && "AES" == encryptionType)
            {
                securityCode = _8021x_WPA2_AES;
            }
            else if ("WPA2" == securityType && "TKIP" == encryptionType)
            {
                securityCode = _8021x_WPA2_TKIP;
            }
            else if ("WPA" == securityType && "AES" == encryptionType)
            {
                securityCode = _8021x_WPA_AES;
            }
            else if ("WPA" == securityType && "TKIP" == encryptionType)
            {
                securityCode = _8021x_WPA_TKIP;
            }
            else if ("OPEN" == securityType && "WEP" == encryptionType)
            {
                securityCode = _8021x_OPEN_WEP;
            }

            return securityCode;
        }

        /// <summary>
        /// Reverse lookup of ConvertToDirectorySecurityCode. The code must equal one constant
        /// exactly; for any other value, including 0, security and encryption keep the values the
        /// caller passed in.
        /// </summary>
        public void ConvertToDisplaySecurityString(int nSecurityCode, ref string security, ref string encryption)
        {
            if (_8021x_WPA2_AES == nSecurityCode)
            {
                security = "WPA2";
                encryption = "AES";
            }
            else if (_8021x_WPA2_TKIP == nSecurityCode)
            {
                security = "WPA2";
                encryption = "TKIP";
            }
            else if (_8021x_WPA_AES == nSecurityCode)
            {
                security = "WPA";
                encryption = "AES";
            }
            else if (_8021x_WPA_TKIP == nSecurityCode)
            {
                security = "WPA";
                encryption = "TKIP";
            }
            else if (_8021x_OPEN_WEP == nSecurityCode)
            {
                security = "OPEN";
                encryption = "WEP";
            }
        }
    }
}
