/*
 * A command-line tool that reads an encrypted file of EAP user data, checks that it decrypts to
 * XML, and stores that data against a named wireless profile on one wireless interface. Main joins
 * the arguments into one string, passes it to CommandLineParser, and dispatches the first token
 * through ExecuteCommand. The only recognised command is SetUserProfile, which hands the parsed
 * options to a new NativeWifi64Bit. That class reads the Guid, ProfileName and FilePath options,
 * decrypts and validates the file, finds the interface whose Guid matches (impersonating the
 * logged-on user when there is one), and then writes the data. Each step reports an
 * Enum64BitUtilErrorCode, and Main returns it as the process exit code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using sydeTix.Constants;
using sydeTix.galroLor;
using NativeWifi;

namespace elteRix
{
    class elteRix
    {
        /// <summary>
        /// The log file name is passed to AppLog.Initialize at the start of Main.
        /// </summary>
        public const string LOGFILE_NAME = "elteRix.log";
        public const string LOG_TAG = "`elteRix:";     

        /// <summary>
        /// This is static so that ExecuteCommand and its callees can log. It is assigned in Main
        /// right after AppLog.Initialize, so it is null until Main has reached that point.
        /// </summary>
        private static sydeTix.Logger.AppLog _log;
        static int Main(string[] args)
        {
            Enum64BitUtilErrorCode functionReturn = Enum64BitUtilErrorCode.ERROR_SUCCESS;            
            
            // Initialize is called with the file name before either class creates an AppLog
            // instance, and Finish is called once just before Main returns.
            sydeTix.Logger.AppLog.Initialize(LOGFILE_NAME, null);
            _log = new sydeTix.Logger.AppLog(LOG_TAG, true);
                                    
            _log.Info("***** Start *******");

            string cmdLine = string.Empty;
            // If the argument list is empty, the parser and command steps are skipped and the run
            // exits with ERROR_COMMAND_PARSE_FAILED.
            functionReturn = parseCommandLine(args, out cmdLine);
            if (functionReturn == Enum64BitUtilErrorCode.ERROR_SUCCESS)
            {
                _log.Info("Received Commandline string:{0}", cmdLine);
                List<string> cmdAndParams = new List<string>();
                Dictionary<string, string> commandOptions = new Dictionary<string, string>();
                // ParseToDictionary fills the command tokens and the option dictionary. A return
                // of zero or less is treated as a parse failure. Otherwise the first token is
                // taken as the command name.
                if (CommandLineParser.ParseToDictionary(cmdLine, ref cmdAndParams, ref commandOptions, false) <= 0)
                {
                    functionReturn = Enum64BitUtilErrorCode.ERROR_COMMAND_PARSE_FAILED;
                }
                else
                {
                    functionReturn = ExecuteCommand(cmdAndParams[0], commandOptions);
                }
            }

            _log.Info("Exit with code:{0}", functionReturn);            
            _log.Info("***** End *******");

            _log.Finish();

            // The enum value is cast to int and becomes the process exit code, so a caller can
            // read the outcome from the exit status.
            return (int)functionReturn;
        }

        /// <summary>
        /// Joins the arguments with one space between them and none at the end. For example, the
        /// arguments "a" and "b" produce "a b", while an empty array produces "" and a failure
        /// code.
        /// </summary>
        static Enum64BitUtilErrorCode parseCommandLine(string[] args, out string strCommandLine)
        {
            Enum64BitUtilErrorCode funcReturnCode = Enum64BitUtilErrorCode.ERROR_SUCCESS;
            strCommandLine = "";
            if (0 == args.Length)
            {
                Console.WriteLine("Invalid commands");
                funcReturnCode = Enum64BitUtilErrorCode.ERROR_COMMAND_PARSE_FAILED;
            }

            // Concat the parameters together
            for (int i = 0; i < args.Length; i++)
            {
                strCommandLine = strCommandLine + args[i];
                if (i != args.Length - 1)
                {
                    strCommandLine = strCommandLine + " ";
                }

                // Any argument at all resets the code to ERROR_SUCCESS. Only an empty argument list
                // gives ERROR_COMMAND_PARSE_FAILED.
                funcReturnCode = Enum64BitUtilErrorCode.ERROR_SUCCESS;
            }

            return funcReturnCode;
        }

        /// <summary>
        /// The switch compares strings exactly, so the match is case-sensitive and "setuserprofile"
        /// falls to the default branch.
        /// </summary>
        static Enum64BitUtilErrorCode ExecuteCommand(string strCommand, Dictionary<string, string> commandOptions)
        {
            Enum64BitUtilErrorCode functionRetVal = Enum64BitUtilErrorCode.ERROR_SUCCESS;
            switch (strCommand)
            {
                case "SetUserProfile":
                    functionRetVal = SetUserProfile(commandOptions);
                    break;

                default:
                    _log.Info("***** Not supported *******");
                    // Unknown commands return ERROR_COMMAND_NOTSUPPORTED at once.
                    return Enum64BitUtilErrorCode.ERROR_COMMAND_NOTSUPPORTED;
            }

            return functionRetVal;
        }

        /// <summary>
        /// A new wrapper is created for each call, so the attached adapter is never shared between
        /// commands.
        /// </summary>
        static Enum64BitUtilErrorCode SetUserProfile(Dictionary<string, string> commandOptions)
        {
            NativeWifi64Bit wrapper = new NativeWifi64Bit();
            return wrapper.SetUserInformationAsProfile(commandOptions);
        }
    }

    /// <summary>
    /// Holds the WLAN client and the attached adapter between Attach and SetUserProfile. Attach
    /// must succeed first, because SetUserProfile refuses to run while _adapter is null.
    /// </summary>
    class NativeWifi64Bit
    {        
        const string LOG_TAG = "`NativeWifi64Bit:";     
        sydeTix.Logger.IAppLog _log;

        private NativeWifi.WlanClient _wlanClient;
        /// <summary>
        /// This is set only by Attach, when an interface's Guid matches the requested one, and it
        /// stays null otherwise.
        /// </summary>
        private NativeWifi.IWlanInterface _adapter;

        public NativeWifi64Bit()
        {            
            _log = new sydeTix.Logger.AppLog(LOG_TAG, true);
        }

        public Enum64BitUtilErrorCode SetUserInformationAsProfile(Dictionary<string, string> commandOptions)
        {
            Enum64BitUtilErrorCode functionReturn = default(Enum64BitUtilErrorCode);
            
            string xmlProfileFilePath = string.Empty;
            string deviceUUID = string.Empty;
            string networkName = string.Empty;

            if (commandOptions.ContainsKey("Guid"))
            {
                deviceUUID = commandOptions["Guid"];
            }

            if (commandOptions.ContainsKey("ProfileName"))
            {
                networkName = commandOptions["ProfileName"];
            }

            if (commandOptions.ContainsKey("FilePath"))
            {
                xmlProfileFilePath = commandOptions["FilePath"];
            }

            // All three options must be non-empty. The file's existence is checked before
            // decryption, so a missing file gives ERROR_FILENOTFOUND, while a file that fails to
            // decrypt or parse gives ERROR_XML_INVALID.
            if ((string.IsNullOrEmpty(deviceUUID) == false) && (string.IsNullOrEmpty(networkName) == false) && (string.IsNullOrEmpty(xmlProfileFilePath) == false))
            {
                if (File.Exists(xmlProfileFilePath))
                {
                    string UserProfileXml = GetUserDataXml(xmlProfileFilePath);

                    if (string.IsNullOrEmpty(UserProfileXml) == false)
                    {
                        _log.Info("Successfully retrieved userprofilexml from file at :{0}", xmlProfileFilePath);
                        functionReturn = ImpersonateAndSetUserProfile(deviceUUID, networkName, UserProfileXml);
                    }
                    else
                    {
                        _log.Info("Failed to retrieve userprofilexml from file at :{0}", xmlProfileFilePath);
                        functionReturn = Enum64BitUtilErrorCode.ERROR_XML_INVALID;
                    }
                }
                else
                {
                    _log.Info("Failed to retrieve userprofilexml from file at :{0}", xmlProfileFilePath);
                    functionReturn = Enum64BitUtilErrorCode.ERROR_FILENOTFOUND;
                }
            }

            return functionReturn;
        }

        /// <summary>
        /// Creates a new WlanClient on each call and returns ERROR_WLAN_INIT_FAIL before taking the
        /// lock if the client reports that it is not supported. It succeeds only when _adapter ends
        /// up non-null.
        /// </summary>
        private Enum64BitUtilErrorCode Attach(string strGuid)
        {            
            Enum64BitUtilErrorCode ret = Enum64BitUtilErrorCode.ERROR_SUCCESS;

            _wlanClient = new WlanClient(WinVersion.XPOrAbove);
            if (!_wlanClient.IsSupported)
            {
                return Enum64BitUtilErrorCode.ERROR_WLAN_INIT_FAIL;
            }

            lock (this)
            {
                // No wireless interfaces at all is reported as ERROR_NO_MATCHING_DEVICE.
                if (_wlanClient.Interfaces.GetLength(0) > 0)
                {
                    // An empty Guid string skips the search. If no adapter was attached earlier,
                    // the null check below then reports ERROR_NO_MATCHING_DEVICE.
                    if (strGuid.Length > 0)
                    {
                        // A malformed Guid string throws here, outside the inner try. It reaches
                        // the catch in ImpersonateAndSetUserProfile and is returned as
                        // ERROR_WLAN_SETUSERPROFILE_FAILURE.
                        Guid interfaceGuid = new Guid(strGuid);
                        // The loop body runs only while no adapter is attached. The break inside
                        // the foreach leaves only the foreach, and the break after it leaves the
                        // while.
                        while (_adapter == null)
                        {
                            try
                            {
                                foreach (WlanClient.WlanInterface iface in _wlanClient.Interfaces)
                                {
                                    // Guids are compared as values, so two strings that parse to
                                    // the same Guid match even if their letter case differs.
                                    if (iface.InterfaceGuid == interfaceGuid)
                                    {
                                        _adapter = iface;
                                        ret = Enum64BitUtilErrorCode.ERROR_SUCCESS;

                                        _log.Info("Successfully attached to the device");
                                        break;
                                    }
                                }
                                // This leaves the while loop after one full scan even if nothing
                                // matched. _adapter then stays null and the check below reports
                                // ERROR_NO_MATCHING_DEVICE.
                                break;
                            }
                            catch (Exception e)
                            {
                                // If enumerating the interfaces fails, the method returns
                                // ERROR_ATTACH_FAILURE from inside the lock. The lock statement
                                // releases the lock on that return.
                                _log.Info("Failed to attach: {0} {1}", e.Message, e.StackTrace);
                                ret = Enum64BitUtilErrorCode.ERROR_ATTACH_FAILURE;
                                return ret;
                            }
                        }
                    }

                    if (_adapter == null)
                    {
                        _log.Info("Device doesn't exist");
                        ret = Enum64BitUtilErrorCode.ERROR_NO_MATCHING_DEVICE;
                    }
                }
                else
                {//error, no interfaces
                    _log.Info("Device doesn't exist");
                    ret = Enum64BitUtilErrorCode.ERROR_NO_MATCHING_DEVICE;
                }
            }
            return ret;
        }

        /// <summary>
        /// Writes the user data under the given profile name on the adapter found by Attach.
        /// Without a prior successful Attach it returns ERROR_NO_MATCHING_DEVICE and never calls
        /// the adapter.
        /// </summary>
        private Enum64BitUtilErrorCode SetUserProfile(string profileName, string xml)
        {
            Enum64BitUtilErrorCode ret = Enum64BitUtilErrorCode.ERROR_SUCCESS;

            if (_adapter == null)
            {
                _log.Error("NativeWifiUsercontext interface not initialized, cannot set user profile");
                ret = Enum64BitUtilErrorCode.ERROR_NO_MATCHING_DEVICE;
            }
            else
            {
                try
                {
                    // The user data is stored for all users against the named profile on the
                    // attached adapter. Any reason code other than Success maps to
                    // ERROR_WLAN_SETUSERPROFILE_FAILURE.
                    Wlan.WlanReasonCode code = _adapter.SetProfileEapXmlUserData(Wlan.WlanProfileFlags.AllUser, profileName, xml);
                    _log.Info("SetProfileEapXmlUserData returned {0}", code);

                    if (code != Wlan.WlanReasonCode.Success)
                    {
                        //error setting profile via EAP xml user data
                        ret = Enum64BitUtilErrorCode.ERROR_WLAN_SETUSERPROFILE_FAILURE;
                    }
                    else
                    {
                        //success
                        ret = Enum64BitUtilErrorCode.ERROR_SUCCESS;
                    }
                }
                catch (Exception e)
                {
                    _log.Info("SetProfile Exception: {0}; {1}", e.ToString(), e.StackTrace);
                    ret = Enum64BitUtilErrorCode.ERROR_WLAN_SETUSERPROFILE_FAILURE;
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads the whole file as raw bytes, converts them to Base64, and returns the result of
        /// KeyCrypto.Decrypt on that Base64 text. It returns an empty string if an XmlException is
        /// caught.
        /// </summary>
        private string GetDecryptedFileContent(string filePath)
        {
            string finalXML = string.Empty;
            string decryptedXMLString = string.Empty;

            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // The buffer is sized from the file length. Read may return fewer bytes than
                    // requested, so the loop adds up partial reads until the count is reached. If
                    // Read returns 0, the loop stops and the rest of the buffer stays zero.
                    byte[] bytes = new byte[(int)fs.Length];
                    int bytesToRead = (int)fs.Length;
                    int bytesRead = 0;
                    while (bytesToRead > 0)
                    {
                        int n = fs.Read(bytes, bytesRead, bytesToRead);
                        if (n == 0)
                            break;

                        bytesRead += n;
                        bytesToRead -= n;
                    }

                    // The Base64 form grows by four characters for every three bytes, so a 3-byte
                    // file becomes 4 characters and a 4-byte file becomes 8 characters with
                    // padding.
                    finalXML = Convert.ToBase64String(bytes);

                }

                // This method catches only XmlException. Any other failure while opening, reading
                // or decrypting propagates to GetUserDataXml, whose catch leaves its result empty.
                decryptedXMLString = sydeTix.galroLor.KeyCrypto.Decrypt(finalXML, true);
            }
            catch (XmlException e)
            {
                _log.Error(e);
            }

            return decryptedXMLString;
        }

        /// <summary>
        /// The document is loaded only to test whether the text parses, and it is then discarded.
        /// An empty string also throws XmlException and so gives ERROR_XML_INVALID.
        /// </summary>
        private Enum64BitUtilErrorCode IsXmlValid(string xmlContent)
        {
            Enum64BitUtilErrorCode functionReturn = Enum64BitUtilErrorCode.ERROR_SUCCESS;
            
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xmlContent);
                functionReturn = Enum64BitUtilErrorCode.ERROR_SUCCESS;
            }
            catch (XmlException e)
            {
                // A parse failure is reported as ERROR_XML_INVALID, the same code as an empty file.
                _log.Info("GetProfileXMLfromFile Exception: {0}; {1}", e.Message, e.StackTrace);
                functionReturn = Enum64BitUtilErrorCode.ERROR_XML_INVALID;
            }

            return functionReturn;
        }

        /// <summary>
        /// Returns the decrypted text only when it parses as XML. It returns an empty string on any
        /// exception or parse failure.
        /// </summary>
        private string GetUserDataXml(string xmlprofileFilePath)
        {
            string userProfileXml = string.Empty;
            try
            {
                string wpaProfileXml = GetDecryptedFileContent(xmlprofileFilePath);
                // The decrypted text is passed on only if it parses as XML. Otherwise an empty
                // string is returned, and the caller reports that as ERROR_XML_INVALID.
                if (IsXmlValid(wpaProfileXml) == Enum64BitUtilErrorCode.ERROR_SUCCESS)
                {
                    userProfileXml = wpaProfileXml;
                }
            }
            catch (Exception e)
            {
                _log.Info("GetProfileXMLfromFile Exception: {0}; {1}", e.Message, e.StackTrace);
            }
            return userProfileXml;
        }

        /// <summary>
        /// Impersonation is used only when GetCurrentLoggedInUsername returns a non-empty name, and
        /// then only the interface lookup in Attach runs under that identity. The impersonation is
        /// undone before SetUserProfile, so the profile write runs under the process's own
        /// identity.
        /// </summary>
        private Enum64BitUtilErrorCode ImpersonateAndSetUserProfile(string strGuid, string networkName, string userProfileXml)
        {
            Enum64BitUtilErrorCode funcReturn = Enum64BitUtilErrorCode.ERROR_SUCCESS;

            try
            {
                string loggedInUsername = CurrentUserUtils.GetCurrentLoggedInUsername();
                if (!string.IsNullOrEmpty(loggedInUsername))
                {
                    CurrentUserUtils user = new CurrentUserUtils();
                    user.ImpersonateCurrentLoggedOnUser();

                    funcReturn = Attach(strGuid);

                    user.UndoImpersonateCurrentLoggedOnUser();
                }
                else
                {
                    funcReturn = Attach(strGuid);
                }

                // The profile is written only when Attach found the adapter. Any exception from
                // lookup, impersonation or writing becomes ERROR_WLAN_SETUSERPROFILE_FAILURE.
                if (Enum64BitUtilErrorCode.ERROR_SUCCESS == funcReturn)
                {
                    funcReturn = SetUserProfile(networkName, userProfileXml);
                }
            }
            catch (Exception e)
            {
                _log.Info("SetUserProfile Exception: {0}; {1}", e.ToString(), e.StackTrace);
                funcReturn = Enum64BitUtilErrorCode.ERROR_WLAN_SETUSERPROFILE_FAILURE;
            }

            return funcReturn;
        }
    }
}
