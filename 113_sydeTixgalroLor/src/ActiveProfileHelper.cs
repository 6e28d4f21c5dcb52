/*
 * Builds the full path of the software spec file for the active profile from the name and version
 * stored in that profile's Profile.xml. It resolves the profile folder through ActivePath, reads
 * the XML through SecuredXML and takes both values from the TargetBundle element. A missing file,
 * a missing element or an exception each yield an empty string.
 */
using System;
using System.IO;
using System.Xml;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    /// <summary>
    /// ActiveProfileHelper: helper class to keep re-usable code.
    /// </summary>
    public static class ActiveProfileHelper
    {
        
        private static readonly AppLog _log = new AppLog("", true);

        private const string ProfileFile = "Profile.xml";
        private const string ProfileName = "//TargetBundle/Name";
        private const string ProfileVersion = "//TargetBundle/Version";


        public static string GetSoftwareSpecFileName()
        {
            string softwareSpecFile = string.Empty;

            try
            {
                string activeProfilePath = ActivePath.GetActiveProfilePath();
                // If no active profile path is found, the combine yields just "Profile.xml", which
                // File.Exists resolves against the working directory.
                string profileXmlPath = Path.Combine(activeProfilePath, ProfileFile);

                if (!File.Exists(profileXmlPath))
                    return string.Empty;


                XmlDocument xmlDoc = SecuredXML.ReadXML(profileXmlPath, SecuredXML.UnSecureOption.None);
                
                var nav = xmlDoc.DocumentElement;
                if (nav != null)
                {
                    XmlNode node = nav.SelectSingleNode(ProfileName);
                    if (node != null)
                    {
                        // Without a Name element the result stays empty. With a Name but no
                        // Version, it is reset to empty below.
                        softwareSpecFile = node.InnerText;

                        node = nav.SelectSingleNode(ProfileVersion);
                        if (node != null)
                        {
                            // For Name "Base" and Version "3", the file name is Base.V3.xml,
                            // placed in the active profile folder.
                            softwareSpecFile = softwareSpecFile + ".V" + node.InnerText + ".xml";
                            softwareSpecFile = Path.Combine(activeProfilePath, softwareSpecFile);
                        }
                        else
                        {
                            softwareSpecFile = string.Empty;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                softwareSpecFile = string.Empty;
            }

            return softwareSpecFile;
        }
    }
}
