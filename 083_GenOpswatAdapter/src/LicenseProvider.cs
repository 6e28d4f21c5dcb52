/*
 * Finds the OESIS license file and returns its data text, or the literal TRIAL when no file is
 * found. It checks four locations in order and deserializes the first one that exists into
 * LicenseInfo. OesisManager passes the result to OESIS_SetLicense.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using sydeTix.EPcmdHelper;

namespace GenOpswatAdapter
{
    public class LicenseProvider
    {
        private const string NewLicenseFileName = @"\Plug-ins\Common\opswatlic.xml";
        private const string OldLicenseFileName = @"\Plug-ins\sydeTix.VPNAssistantPlugin\opswatlic.xml"; 
        private const string LicenseFileName = "opswatlic.xml";

        private LicenseInfo _licenseInfo;

        public LicenseProvider()
        {}

        public string GetLicenseKey()
        {
            const string key = "TRIAL";

            string customPath = EPCmdProxy.Instance.GetBusVariableValue("CustomDir", true);
            string customPath1 = string.Empty;
            if (!string.IsNullOrEmpty(customPath))
            {
                // The parent folder is the custom path cut at its last backslash, e.g.
                // C:\App\Custom gives C:\App. With no backslash it stays empty, and the second
                // lookup becomes a bare file name resolved against the current directory.
                int lastIndexOf = customPath.LastIndexOf('\\');
                if (lastIndexOf != -1)
                    customPath1 = customPath.Substring(0, lastIndexOf);
            }
            // Look for the license in the custom folder, its parent,
            // then the new and the old plug-in locations
            string liPath = "";
            liPath = Path.Combine(
                customPath, 
                LicenseFileName);
            if (!File.Exists(liPath))
            {
                liPath = Path.Combine(
               customPath1,
               LicenseFileName);
                if (!File.Exists(liPath))
                {
                    liPath = Environment.CurrentDirectory + NewLicenseFileName;
                    if (!File.Exists(liPath))
                    {
                        liPath = string.Empty;
                        // The old plug-in path is taken without an existence check; the
                        // File.Exists test below decides whether anything is read.
                        liPath = Environment.CurrentDirectory + OldLicenseFileName;
                    }
                }
            }
            

            //If the file exists we grab the value
            if ( File.Exists(liPath) )
            {
                XmlSerializer serializer = new XmlSerializer(typeof(LicenseInfo));
                FileStream _fs = new FileStream(liPath, FileMode.Open, FileAccess.Read);
                // DTDs are skipped and no external resources are resolved while the license XML is
                // read.
                XmlReader reader = XmlReader.Create(_fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null });
                _licenseInfo = (LicenseInfo)serializer.Deserialize(reader);
                _fs.Close();
                // A null deserialization result falls through to the trial key.
                if (_licenseInfo != null)
                {
                    return _licenseInfo.License;
                }
            }
            //If we haven't found a license file we assume it's a TRIAL 
            //and our software will start the trial mode.
            return key;
        }
    }
}
