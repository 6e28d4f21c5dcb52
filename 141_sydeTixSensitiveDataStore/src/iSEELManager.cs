using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using sydeTix.Logger;
using sydeTix.galroLor;
using System.IO;
using System.Reflection;
using sydeTix.ConfigMgr;
using sydeTix.Constants;

namespace sydeTix.SensitiveDataStore
{
    /// <summary>
    /// Singleton around the native SPAP encryption. Caches the two ECC points and the public key,
    /// which are stored encrypted in SPAP.xml.
    /// </summary>
    public class iSEELManager
    {
        private static readonly iSEELManager _instance = new iSEELManager();
        public static iSEELManager Instance
        {
            get
            {
                return _instance;
            }
        }
        private const string ECC_RAND_POINT = "rPoint";
        private const string ECC_ENC_POINT = "ePoint";
        private const string ECC_PUBLIC_KEY = "PublicKey";
        private const string HASH1 = "Hash1";
        private const string HASH2 = "Hash2";

        private const string SPAP_ITEMS_PATH = "SPAP/";

        private const int SPAPENCRYPT_MAXCOUNT = 50;
        private bool _spapIsAvailable = false;
        private IAppLog _log;
        
        private string _strEncPoint;
        private string _strPoint;
        private string _strPublicKey;
        private byte[] _usernamePasswordHash;
        private byte[] _usidEspHash;

        private const string S_ALGORITHM = "S";
        private const string SLASH = "/";
        private const int PASSWORD_LEN = 15;

        /// <summary>
        /// md5
        /// </summary>
        private System.Security.Cryptography.MD5 _md5Hasher;
        /// <summary>
        /// Encoding.Default is the machine's ANSI code page, so the hash of non-ASCII input depends
        /// on system settings. This requires _md5Hasher, which is only created when ip_spap.dll
        /// exists.
        /// </summary>
        private string getMD5Hash(string input)
        {
            byte[] data = _md5Hasher.ComputeHash(System.Text.Encoding.Default.GetBytes(input));
                        
            StringBuilder sBuilder = new StringBuilder();
            
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }

        private bool verifyMD5Hash(string input, string hash)
        {
            string hashOfInput = getMD5Hash(input);
            
            StringComparer comparer = StringComparer.OrdinalIgnoreCase; 
            
            if (0 == comparer.Compare(hashOfInput, hash))
            {
                return true;
            }
            return false;
        }

        private iSEELManager()
        {
            _log = new AppLog("", true);
            _spapIsAvailable = false;
            // The DLL is looked for next to this assembly, not on the DLL search path.
            string curPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // ip_spap.dll has to exist, else iSEEL will not be available
            string corespappath = Path.Combine(curPath, "ip_spap.dll");
            if (!File.Exists(corespappath))
            {
                _log.Info("ip_spap.dll" + "not found on system." + "iSEEL feature is not available.");
                // _spapIsAvailable stays false, so every SPAPTryEncrypt call fails and SPAPEncrypt
                // returns false.
                return;
            }
            _md5Hasher = System.Security.Cryptography.MD5.Create();
            _spapIsAvailable = true;

            // This runs the SPAPUtils startup file check the first time this class is touched.
            LoadSPAPValues();
            // HashSize is in bits, so each array holds 128 bytes.
            _usernamePasswordHash = new byte[_md5Hasher.HashSize];
            _usidEspHash = new byte[_md5Hasher.HashSize];
        }

        /// <summary>
        /// Load SPAP values - Ecc points, public key from SPAP.xml
        /// </summary>
        private void LoadSPAPValues()
        {
            // Read encrypted ECC RAND point from SPAP.xml
            string encryptedSPAPString = SPAPUtils.Instance.ReadValue(SPAP_ITEMS_PATH + ECC_RAND_POINT);
            // If decryption gives an empty result, the cached field keeps its previous value,
            // which is null at construction.
            string decryptedSPAPString = KeyCrypto.Decrypt(encryptedSPAPString, false);

            if (!String.IsNullOrEmpty(decryptedSPAPString))
            {
                _strPoint = decryptedSPAPString;
            }

            // Read encrypted ECC Generator point from SPAP.xml
            encryptedSPAPString = SPAPUtils.Instance.ReadValue(SPAP_ITEMS_PATH + ECC_ENC_POINT);
            decryptedSPAPString = KeyCrypto.Decrypt(encryptedSPAPString, false);

            if (!String.IsNullOrEmpty(decryptedSPAPString))
            {
                _strEncPoint = decryptedSPAPString;
            }

            // Read encrypted ECC Public key from SPAP.xml
            encryptedSPAPString = SPAPUtils.Instance.ReadValue(SPAP_ITEMS_PATH + ECC_PUBLIC_KEY);
            decryptedSPAPString = KeyCrypto.Decrypt(encryptedSPAPString, false);
            
            if (!String.IsNullOrEmpty(decryptedSPAPString))
            {
                _strPublicKey = decryptedSPAPString;
            }
        }

        /// <summary>
        /// Only non-empty values are written. Each WriteValue reloads and saves the file and
        /// refreshes the registry digest.
        /// </summary>
        private void SaveSPAPValues()
        {
            if (!String.IsNullOrEmpty(_strPoint))
            {
                // Save encrypted ECC RAND point to SPAP.xml
                string encryptedSPAPString = KeyCrypto.Encrypt(_strPoint, false);                
                SPAPUtils.Instance.WriteValue(SPAP_ITEMS_PATH + ECC_RAND_POINT, encryptedSPAPString);
            }

            if (!String.IsNullOrEmpty(_strEncPoint))
            {
                // Save encrypted ECC Generator point to SPAP.xml
                string encryptedSPAPString = KeyCrypto.Encrypt(_strEncPoint, false);
                SPAPUtils.Instance.WriteValue(SPAP_ITEMS_PATH + ECC_ENC_POINT, encryptedSPAPString);
            }

            if (!String.IsNullOrEmpty(_strPublicKey))
            {
                // Save encrypted ECC Public key to SPAP.xml
                string encryptedSPAPString = KeyCrypto.Encrypt(_strPublicKey, false);
                SPAPUtils.Instance.WriteValue(SPAP_ITEMS_PATH + ECC_PUBLIC_KEY, encryptedSPAPString);
            }
        }
       
        /// <summary>
        /// Makes up to 50 attempts. It retries when the username contains "/" or the password has
        /// leading or trailing whitespace, and stops at once on a native failure. userName and
        /// FinalECCPwd are set only on success. When all attempts are rejected, the log shows
        /// SPAPCounter=50.
        /// </summary>
        public bool SPAPEncrypt(string currentUserName, string currentPwd, ref string userName, ref string FinalECCPwd, bool bCreateNewPoints)
        {
            bool isEncrypted = false;
            string encryptedPassword = String.Empty;

            int count = 0;
            
            for(count = 0; count < SPAPENCRYPT_MAXCOUNT; count ++)
            {                   
                StringBuilder spapUserNameString = new StringBuilder();
                bool rc = SPAPTryEncrypt(currentUserName, currentPwd, ref spapUserNameString, ref encryptedPassword, bCreateNewPoints);
                if (rc)
                {
                    //Check if encrypted username has '/'. If it has '/', regenerate SPAP encryption call again.
                    //Reason is: server checks if there is '/' in username, if found it stops parsing and does not 
                    //parse SPAP serverside. Since password is SPAP encrypted, it fails. 
                    //To avoid this problem, keep invoking encryption api until we get an username without '/' 
                    string tempEncUsername = spapUserNameString.ToString();
                    if (tempEncUsername.Contains(SLASH))
                    {
                        _log.Info("Generating one more ECCString as ECCUserName contains /. ECCUserName={0}, SPAPCounter={1}", tempEncUsername, count);
                    }
                    else
                    {
                        //At the end of username olways append '/'. This helps us identify SPAP encryption at server-side
                        spapUserNameString.Append(SLASH);
                        userName = spapUserNameString.ToString();
                        // Server does this check. 
                        // If space is at the end then server uses 'trim' to make sure password doesn't have space
                        // if space is at the beginning, then its not handled. So we generate encrypted password again.
                        // Check if encrypted password has spaces. API does not return this error. 
                        // Note: password was trimmed at our side before calling api, so if encrypted password has 
                        // space at the beginning or at the end, then it must be because of 'Point'.
                        // So avoid it by generating encrypted password again.                       
                        string finalEncyPwd = encryptedPassword;
                        string trimmedPwd = encryptedPassword.Trim();
                        // Trim removes any whitespace, not only spaces. For a tab or similar
                        // character, spaceAt is logged empty.
                        if (finalEncyPwd.Equals(trimmedPwd))
                        {
                            FinalECCPwd = finalEncyPwd;
                            // Points are saved only for an accepted result, so SPAP.xml holds the
                            // points matching the password actually returned.
                            SaveSPAPValues();
                            isEncrypted = true;
                            break;
                        }
                        else
                        {
                            string spaceAt = string.Empty;
                            if (finalEncyPwd.StartsWith(" ")) spaceAt = "start";
                            else if (finalEncyPwd.EndsWith(" ")) spaceAt = "End";

                            _log.Info("Generating one more ECCString as Encrypted password has space at {0}, SPAPCounter={1}", spaceAt, count);
                        }
                    }
                }
                else
                {
                    _log.Error("Core spap encryption failed");
                    break;
                }
            }

            _log.Info("SPAPEncrypt returncode={0}, SPAPCounter={1}", isEncrypted, count);

            return isEncrypted;
        }

        //Calls the core api ip_secure_pap_encrypt
        private bool SPAPTryEncrypt(string currentUserName, string currentPwd, ref StringBuilder userNameBuilder, 
                                                                            ref string ECCPwd, bool bCreateNewPoints)
        {
            if (!_spapIsAvailable)
            {
                return false;
            }
            
            int rcode = -1;
            string dialerid = USID.Instance.GetDialerId();
            string dialerCounter = USID.Instance.GetDialerCounter();
            string algorithm = ConfigManager.ConfigManagerInstance.GetISEELAlgorithm();
            string strPoint;
            string strEncPoint;
            string publicKey;

            try
            {
                // Passing null points lets the native call generate new ones, and the public key
                // comes from config with "&amp;" decoded. Otherwise the cached points and key are
                // reused. LoginFormat always passes true.
                if (bCreateNewPoints)
                {
                    strPoint = null;
                    strEncPoint = null;
                    publicKey = ConfigManager.ConfigManagerInstance.GetISEELPublicKey();

                    // decode xml feginereted '&' (&amp;)
                    System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("&amp;");
                    publicKey = reg.Replace(publicKey, "&");
                    _strPublicKey = publicKey;
                }
                else
                {
                    strPoint = _strPoint;
                    strEncPoint = _strEncPoint;
                    publicKey = _strPublicKey;
                }

                // Raw data legth
                int rawUserNameLen = currentPwd.Length;
                _log.Verbose("Raw Password Length = {0}", rawUserNameLen);
                int preferedLength = Math.Max(PASSWORD_LEN, rawUserNameLen);

                // A null string gives IntPtr.Zero.
                IntPtr pRandPoint = Marshal.StringToHGlobalAnsi(strPoint);
                IntPtr pEncPt = Marshal.StringToHGlobalAnsi(strEncPoint);

                // Get SPAP keyversion from config
                string keyVersion = ConfigManager.ConfigManagerInstance.GetISEELKeyVersion();

                _log.Info("iSEEL: Algorithm={0},PublicKey={1},KeyVersion={2},DialerCounter={3}", algorithm, publicKey, keyVersion,dialerCounter);

                // Call SPAP Encryption Functionn                
                IntPtr result = SPAPInterop.ip_secure_pap_encrypt(algorithm,
                                         publicKey, currentPwd, dialerid, dialerCounter, ref pRandPoint, ref pEncPt, ref rcode);

                // Save SPAP points
                _strPoint = Marshal.PtrToStringAnsi(pRandPoint);
                _strEncPoint = Marshal.PtrToStringAnsi(pEncPt);

                // Marshal Encrypted Password                
                string cpwd = Marshal.PtrToStringAnsi(result);
                // PtrToStringAnsi returns null for a zero pointer, which is how a native failure
                // shows here. rcode carries the library's reason.
                if (null == cpwd)
                {
                    SPAPInterop.ip_secure_pap_free(result);
                    SPAPInterop.ip_secure_pap_free(pRandPoint);
                    SPAPInterop.ip_secure_pap_free(pEncPt);

                    _log.Info("Core spap encryption failed with code = {0}", rcode); 
                    return false;
                }

                //Set first 4 - attributes 
                userNameBuilder.Append(keyVersion);
                userNameBuilder.Append(algorithm);
                if (cpwd.Length > preferedLength)
                {   //Set username len if encrypted password len is larger than 15
                    string unameLen = cpwd.Substring(preferedLength);
                    userNameBuilder.Append(unameLen);
                }

                // Add SPAP USID - only for new algorithm
                if (!String.IsNullOrEmpty(dialerid) && algorithm.Equals(S_ALGORITHM))
                {
                    userNameBuilder.Append(dialerid);
                    userNameBuilder.Append(dialerCounter);
                }

                ECCPwd = cpwd.Substring(0, preferedLength);

                // All three buffers are released with the library's own free after their strings
                // have been copied out.
                SPAPInterop.ip_secure_pap_free(result);
                SPAPInterop.ip_secure_pap_free(pRandPoint);
                SPAPInterop.ip_secure_pap_free(pEncPt);

            }
            catch (Exception ex)
            {
                // Returning false makes SPAPEncrypt treat this as a core failure and stop
                // retrying.
                _log.Error("Exception in SPAPEncrpyt :" + ex.Message);
                return false;
            }

            return true;
        }
    }
}
