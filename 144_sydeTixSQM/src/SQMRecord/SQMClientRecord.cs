namespace sydeTix.SQM.SQMRecord
{
    #region Directives
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using sydeTix.galroLor;
    using sydeTix.Logger;
    using sydeTix.Constants;
    #endregion

    /// <summary>
    /// SQM Client Record
    /// </summary>
    public class SQMClientRecord : AbstractSQMRecord
    {
        #region Fields 
        private static readonly IAppLog _log = new AppLog("SQMClient", true);
	private const string FINGERPRINT_KEY = "ClientFingerPrint";
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SQMClientRecord"/> class.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <param name="rootElement">The root element.</param>
        /// <param name="subClass">The sub class.</param>
        public SQMClientRecord(string className, string rootElement, string subClass)
        {
                    base.ClassName = className;
                    base.RootElement = rootElement;
            base.SubClass = subClass;
        }
        #endregion
	
	/// <summary>
	/// Returns false for a null or empty seed without reading or writing the stored fingerprint.
	/// </summary>
	public bool IsFingerprintMatched(string clientFingerPrintSeed)
	{
		bool isMatched = false;
		try
		{
			// Check fingerprint to see if the last record and current record are same
			if(!string.IsNullOrEmpty(clientFingerPrintSeed))
			{
				// Get the fingerprint from registry
				string lastFingerPrint = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, FINGERPRINT_KEY);
			
				// Calculate the md5 check sum for current client record
				MD5 md5 = MD5.Create();   
				// Encoding.Default follows the system code page, so the same seed can hash
				// differently on machines with different code pages.
				byte[] md5data = md5.ComputeHash(Encoding.Default.GetBytes(clientFingerPrintSeed));
			
				StringBuilder newFingerPrint = new StringBuilder();
				for (int i = 0; i < md5data.Length; i++)
				{
					// Lowercase two-digit hex, so the 16-byte MD5 digest always gives a
					// 32-character string.
					newFingerPrint.Append(md5data[i].ToString("x2"));
				}

				// Do we got the same fingerprint?
				string newFingerPrintString = newFingerPrint.ToString();

				// Case-sensitive comparison, so the hex format written here must stay the same as
				// the one already stored. Only a mismatch updates the stored value, so the next
				// identical record is reported as a duplicate.
				if( (isMatched = lastFingerPrint.Equals(newFingerPrintString)) == true)
				{
					_log.Info("Client record fingerprint {0} matches previous client record fingerprint {1}", newFingerPrintString ,lastFingerPrint);
				}
				else
				{
					_log.Info("Client record fingerprint {0} does not matches previous client record fingerprint {1}", newFingerPrintString ,lastFingerPrint);
					ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, FINGERPRINT_KEY, newFingerPrintString);
				}
			}
		}
		catch(Exception ex)
		{
			// Any failure, including a read or write of the registry value, leaves the result
			// false, so the record is treated as new.
			_log.Error(ex);
		}

		return isMatched;
	}
	

        /// <summary>
        /// Formats the client record.
        /// </summary>
        /// <param name="formattedData">The formatted record data.</param>
        public override SQM_ERR_CODE FormatRecord(ref string formattedData)
        {
            // add the common values for the records
            SQM_ERR_CODE errCode = base.FormatRecord(ref formattedData);

            // Format the Record 
            if( errCode == SQM_ERR_CODE.ERR_SUCCESS)
            {
                string customerId = String.Empty;
                string environment = String.Empty;
                string installId = String.Empty;
                string product = String.Empty;
                string profiles = String.Empty;
                string networkDirectories = String.Empty;
                string hostDevice = String.Empty;
                string clientStartupMode = String.Empty;

                // Extract parameters from
                customerId = base.GetXMLString("companyId", false);
                environment = base.GetXMLString("environment", false);
                installId = base.GetXMLString("installId", false);
                product = base.GetXMLString("products", false);
                profiles = base.GetXMLString("profiles", false);
                networkDirectories = base.GetXMLString("networkDirectories", false);
                hostDevice = base.GetXMLString("hostDevice", false);
                clientStartupMode = base.GetXMLString("clientStartupMode", false);

                // The signature verification status is the client id
       		string verSigned = GetClientIDXMLString("SIGVERIFY");
		// SIGVERIFY stands in for the timestamp-based client id so the seed depends only on the
		// record data. With the fresh timestamp, no two seeds would ever match.
		string tempString = string.Format("<client>{0} {1} {2} {3} {4} {5} {6} {7} {8} {9}</client>",
			verSigned, customerId, environment, installId, product, 
			profiles, networkDirectories, hostDevice, clientStartupMode, base.GetVendorAttributeXMLString());

		// Check fingerprint		
		if(IsFingerprintMatched(tempString))
		{
			// Returns before formattedData is rewritten, so it still holds the base output.
			return SQM_ERR_CODE.ERR_DUPLICATE_RECORD;
		}

		// Rewrite the Finger Print ID
               	SQMTimeStamp sqmTimeStamp = new SQMTimeStamp();
                string clientID= sqmTimeStamp.GenerateNewTimeStamp();
		string sigChecksum = GetClientIDXMLString(clientID);
                formattedData = string.Format("<client>{0} {1} {2} {3} {4} {5} {6} {7} {8} {9}</client>",
                    sigChecksum, customerId, environment, installId, product, 
                    profiles, networkDirectories, hostDevice, clientStartupMode, base.GetVendorAttributeXMLString());
            }
            // A base error is returned unchanged, and no fingerprint check is made.
            return errCode;
        }
    }
}
