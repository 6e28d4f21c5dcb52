/*
 * Builds the client record for SQM reporting and drops it when its content matches the last one
 * recorded. FormatRecord lets the base record format first. It then gathers client XML fields into
 * a seed keyed by the fixed SIGVERIFY id. IsFingerprintMatched hashes that seed with MD5 and
 * compares the hex digest with the one kept in the machine registry. A match makes FormatRecord
 * report the record as ignored; otherwise the new digest is stored and the same fields are emitted
 * under a timestamped client id.
 */
using System.Security.Cryptography;
using System.Text;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.SQM.SQMRecord;
using sydeTix.galroLor;

namespace sydeTix.SQM.SQMClientRecord
{
    #region Class SQMClientRecord
    public class SQMClientRecord : AbstractSQMRecord
    {
        /// <summary>
        /// Registry value name, under the mobility client path, that holds the hex digest of the
        /// last client record seed that did not match.
        /// </summary>
        private const string FINGERPRINT_KEY = "ClientFingerPrint";
        #region Private data members
        private static readonly IAppLog _log = new AppLog("SQMClient");
        #endregion

        #region ctor
        public SQMClientRecord(string className, string rootElement, string subClass)
        {
            ClassName = className;
            RootElement = rootElement;
            SubClass = subClass;
        }

        /// <summary>
        /// Returns true only when the seed's digest equals the stored one. On a mismatch it also
        /// overwrites the stored digest, so a second call with the same seed returns true. An
        /// exception raised after the flag is set is logged and does not change the returned value.
        /// </summary>
        public bool IsFingerprintMatched(string clientFingerPrintSeed)
        {
            bool fingerprintMatch = false;
            try
            {
                if (string.IsNullOrEmpty(clientFingerPrintSeed))
                    return false;

                string lastMd5 =
                    ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, FINGERPRINT_KEY);
                //MD5 is chosen as it is small in length 16 bytes and its CPU requirement is less compared to SHA1
                //Fingerprint is only used to identify redundant duplicate records and not as security module.
                var md5 = MD5.Create();
                byte[] md5Byte =
                    md5.ComputeHash(
                        Encoding.Default.GetBytes(clientFingerPrintSeed));
                var sb = new StringBuilder();
                for (int i = 0; i < md5Byte.Length; i++)
                {
                    // Each byte becomes two lowercase hex digits; for example 0x0A gives "0a". The
                    // 16-byte digest therefore yields a 32-character string, which is what gets
                    // compared and stored.
                    sb.Append(md5Byte[i].ToString("x2"));
                }
                string newMd5 = sb.ToString();
                // The assignment inside the condition keeps the comparison result as the method's
                // return value.
                if (fingerprintMatch = lastMd5.Equals(newMd5))
                {
                    _log.Info("Client record fingerprint {0} matches previous client record fingerprint {1}",
                                newMd5, lastMd5);
                }
                else
                {
                    _log.Info("Client record fingerprint {0} does not matches previous client record fingerprint {1}",
                              newMd5, lastMd5);
                    ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, FINGERPRINT_KEY, newMd5);
                }
            }
            catch (System.Exception exp)
            {
                _log.Error(exp);
            }
            return fingerprintMatch;
        }

        #endregion

        #region public methods
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            SQM_ERR_CODE erData = base.FormatRecord(ref formattedData);
            if (erData != SQM_ERR_CODE.SQM_ERR_CODE_ALL_SUCCESS)
            {
                return erData;
            }
            string companyId = GetXMLString("companyId", false);
            string environment = GetXMLString("environment", false);
            string installId = GetXMLString("installId", false);
            string products = GetXMLString("products", false);
            string profiles = GetXMLString("profiles", false);
            string networkDirectories = GetXMLString("networkDirectories", false);
            string hostDevice = GetXMLString("hostDevice", false);
            string startupMode = GetXMLString("clientStartupMode", false);

            // The seed uses the fixed SIGVERIFY id rather than a timestamped one, so identical
            // client data gives an identical digest across runs.
            string sigVerify = GetClientIDXMLString("SIGVERIFY");

            string clientRecordSeed = string.Format("<client>{0} {1} {2} {3} {4} {5} {6} {7} {8} {9}</client>", sigVerify,
                                       companyId, environment, installId, products, profiles, networkDirectories, hostDevice, startupMode,
                                       GetVendorAttributeXMLString());
            // The check stores the digest on a mismatch, so calling it again for the same record
            // would report the record as ignored.
            if (IsFingerprintMatched(clientRecordSeed))
            {
                return SQM_ERR_CODE.SQM_ERR_CODE_CLIENT_RECORD_IGNORED;
            }

            var timeStamp = new SQMTimeStamp();
            string newTimeStamp = timeStamp.GenerateNewTimeStamp();
            // The emitted record differs from the seed only in this timestamped client id.
            string currClientID = GetClientIDXMLString(newTimeStamp);

            string data = string.Format("<client>{0} {1} {2} {3} {4} {5} {6} {7} {8} {9}</client>", currClientID,
                                       companyId, environment, installId, products, profiles, networkDirectories, hostDevice, startupMode,
                                       GetVendorAttributeXMLString());

            formattedData = data;

            // Any base failure has already returned above, so this is always the success code.
            return erData;
        }
        #endregion

    }
    #endregion
}
