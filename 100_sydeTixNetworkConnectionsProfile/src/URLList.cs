/*
 * Classes that XmlSerializer fills from a server entry's URLs and Files elements. URL carries a
 * direction attribute and its address as element text. FileList holds one TestFiles set for
 * automatic runs and one for manual runs, each naming an initial and a final test file.
 * InitialTest also converts its time-limit attributes into seconds.
 */
using System;
using System.Xml.Serialization;

/**
 * XML snippet for Server - Files:
 *<server hostname = "server2.contoso.com">
 *  <Files>
 *      <AutoTest>
 *          <InitialTest maxdownloadtime="15" maxuploadtime="15" unit="Seconds">bigfile_1.1</InitialTest>
 *          <FinalTest>marginfile_2.5</FinalTest>
 *      </AutoTest>
 *      <ManualTest>
 *          <InitialTest maxdownloadtime="15" unit="Seconds">bigfile_20.0</InitialTest>
 *          <FinalTest>marginfile_1.1</FinalTest>
 *      </ManualTest>
 *  </Files>
 *</server>
 * 
 */


 /**
 * XML snippet for Server - URLs:
 * <server hostname="ookla2.contoso.com" isManaged="true">
 *      <URLs>
 *		    <URL direction="both">http://ookla2.contoso.com:8080/speedTest/upload.php</URL>
 *	    </URLs>
 *  </server>
 */

namespace sydeTix.NetworkConnectionsProfiler
{
    /// <summary>
    /// AbstractServer.GetURLs matches Direction case-insensitively against both, upload and
    /// download, and skips any other value or an empty Value.
    /// </summary>
    public class URL 
    {
        [XmlAttribute("Direction")]
        public string Direction { get; set; }

        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>
    /// NativeServer picks ManualTestFiles or AutoTestFiles by test mode, and a missing section
    /// means no test is started.
    /// </summary>
    public class FileList
    {
        [XmlElement("AutoTest")]
        public TestFiles AutoTestFiles { get; set; }
        [XmlElement("ManualTest")]
        public TestFiles ManualTestFiles { get; set; }
    }

    public class TestFiles
    {
        [XmlElement("InitialTest")]
        public InitialTest InitialTest{ get;set;}
        [XmlElement("FinalTest")]
        public FinalTest FinalTest { get; set; }
    }

    public class InitialTest
    {
        /// <summary>
        /// Limit used when the matching attribute is absent or empty.
        /// </summary>
        internal const int DEFAULT_MAX_TIME_SECONDS = 15;
        private const string TIME_UNIT_MINUTES = "Minutes";
        private const string TIME_UNIT_SECONDS = "Seconds";

        /**
         * Initial download should be done within "maxdownloadtime" if specified:
         * <InitialTest maxdownloadtime="15" unit="Seconds">bigfile_20.0</InitialTest>
         */
        [XmlAttribute("MaxDownloadTime")]
        public string MaxDownloadTimeStr { get; set; }

        /**
         * Initial upload should be done within "maxuploadtime" if specified:
         * <InitialTest maxuploadtime="15" unit="Seconds">bigfile_20.0</InitialTest>
         */
        [XmlAttribute("MaxUploadTime")]
        public string MaxUploadTimeStr { get; set; }

        [XmlAttribute("Unit")]
        public string UnitsStr { get; set; }
        /// <summary>
        /// Computed from MaxDownloadTimeStr and UnitsStr; with no attribute the result is
        /// DEFAULT_MAX_TIME_SECONDS. A missing or unrecognized unit counts as minutes, and the
        /// match is case-sensitive, so "seconds" is also read as minutes. For example,
        /// maxdownloadtime="15" with unit="Seconds" gives 15, while "2" with no unit gives 120.
        /// </summary>
        public  int MaxDownloadTimeInSeconds
        {
            get
            {
                int retVal = DEFAULT_MAX_TIME_SECONDS;
                if (!string.IsNullOrEmpty(MaxDownloadTimeStr))
                {
                    int factor = 60;
                    if (!string.IsNullOrEmpty(UnitsStr))
                    {
                        if (UnitsStr.Equals(TIME_UNIT_MINUTES))
                        {
                            factor = 60;
                        }
                        else if (UnitsStr.Equals(TIME_UNIT_SECONDS))
                        {
                            factor = 1;
                        }
                    }


                    if (Int32.TryParse(MaxDownloadTimeStr, out retVal))
                    {
                        retVal = retVal * factor;
                    }
                }
                return retVal;
            }
            // Assignments are discarded, and the value always comes from the string attributes.
            set{}
        }

        /// <summary>
        /// Follows the same rules as MaxDownloadTimeInSeconds, applied to MaxUploadTimeStr, so the
        /// one UnitsStr attribute governs both limits.
        /// </summary>
        public int MaxUploadTimeInSeconds
        {
            get
            {
                int retVal = DEFAULT_MAX_TIME_SECONDS;
                if (!string.IsNullOrEmpty(MaxUploadTimeStr))
                {
                    int factor = 60;
                    if (!string.IsNullOrEmpty(UnitsStr))
                    {
                        if (UnitsStr.Equals(TIME_UNIT_MINUTES))
                        {
                            factor = 60;
                        }
                        else if (UnitsStr.Equals(TIME_UNIT_SECONDS))
                        {
                            factor = 1;
                        }
                    }


                    if (Int32.TryParse(MaxUploadTimeStr, out retVal))
                    {
                        retVal = retVal * factor;
                    }
                }
                return retVal;
            }
            // Assignments are discarded here too.
            set { }
        }

        /// <summary>
        /// Name of the file for the initial test, taken from the element text.
        /// </summary>
        [XmlText]
        public string FileName { get; set; }
    }

    public class FinalTest
    {
        /// <summary>
        /// Name of the file for the final test, taken from the element text.
        /// </summary>
        [XmlText]
        public string FileName { get; set; }
    }
}
