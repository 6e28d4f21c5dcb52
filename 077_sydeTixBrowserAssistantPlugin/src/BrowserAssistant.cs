/*
 * Provides command-bus handlers for a browser helper: auto-logon configuration lookup,
 * blocked-site redirects, and remembering portal logins per Wi-Fi network. Constructing an
 * instance subscribes to profile-reload and connect/disconnect messages, loads the per-user login
 * store and the per-profile auto-logon config, and registers the browser helper DLL. Dispose
 * unregisters it. All state is static, so the handlers, which the bus calls by name, see what the
 * instance loaded. Most handlers return 0 for success and 1 for failure or "not found", and write
 * results into outputstr. A login is persisted only after both CreateConfig and the pair
 * RememberLogin/OnInternetConnected have run; OnInternetDisconnected discards it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using sydeTix.Logger;
using System.Xml.Serialization;
using System.Xml;
using sydeTix.EPcmdHelper;
using System.Security.Cryptography;
using sydeTix.galroLor;
using sydeTix.BrowserPluginCommon;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using sydeTix.Shared.MultiUserAccount;



namespace sydeTix.BrowserAssistantPlugin
{
    /// <summary>
    /// The constructor does the one-time setup and Dispose undoes the registration; everything else
    /// is static so that handlers invoked without this instance work on the same data.
    /// </summary>
    public class BrowserAssistant : IDisposable
    {
        const string AUTO_LOGON_CONFIG_DB = "AutoLogon.xml";
        const string BL_CONFIG_STORE = "BrowserLoginStore.xml";
        const string BL_FOLDER = "BrowserLogin";


        /// <summary>
        /// Stays null until LoadAutoLogonConfig deserializes the profile file; while it is null,
        /// BHO registration at startup, blocked-site checks and auto-logon lookups all do nothing.
        /// </summary>
        private static AutoLogonConfigDB autoLogonConfigDB = null;
        
        /// <summary>
        /// Starts as an empty store so the lookup handlers work even when the per-user file cannot
        /// be read; a failed load leaves the previous value in place.
        /// </summary>
        private static BrowserLoginStore blsDB=new BrowserLoginStore();

        /// <summary>
        /// The login captured by CreateConfig for the current network; it is held in memory until
        /// both remember flags allow writing it.
        /// </summary>
        private static WebConfig recordedConfig = null;
        
        /// <summary>
        /// Set by RememberLogin and cleared by ForgetLogin or a disconnect; a save happens only
        /// when this and successfullyConnected are both true.
        /// </summary>
        private static bool rememberThisLogin = false;
        
        private static bool successfullyConnected = false;

        private static readonly AppLog _log;

        /// <summary>
        /// The static constructor sets up logging before any static handler can run, even when the
        /// bus calls a handler before any instance exists.
        /// </summary>
        static BrowserAssistant()
        {
            AppLog.Initialize("BusPlugins.log", null);
            _log = new AppLog("`BLA:", true);
        }

        public BrowserAssistant()
        {
            Init();
        }



        /// <summary>
        /// Takes an object parameter so it can run as a ParameterizedThreadStart. It asks the
        /// command bus to invoke the RegisterBHO(string, ref StringBuilder) handler by name and
        /// ignores that command's output.
        /// </summary>
        private static void InstallBHO(object message)
        {
            try
            {
                string outputstr = string.Empty;
                string cmdStr = string.Format(@"sydeTix.BrowserAssistantPlugin.RegisterBHO");
                EPCmdProxy.Instance.ExecuteEPCmdWithoutLog(cmdStr, out outputstr);
            }
            catch (Exception ex)
            {
                _log.Info("Exception at InstallBHO {0}", ex.Message);
            }

        }

        /// <summary>
        /// The uninstall counterpart of InstallBHO; Dispose calls it directly on the current thread
        /// rather than on a new thread.
        /// </summary>
        private void UnInstallBHO(object message)
        {
            try
            {
                string outputstr = string.Empty;
                string cmdStr = string.Format(@"sydeTix.BrowserAssistantPlugin.UnRegisterBHO");
                EPCmdProxy.Instance.ExecuteEPCmdWithoutLog(cmdStr, out outputstr);
            }
            catch (Exception ex)
            {
                _log.Info("Exception at UnInstallBHO {0}", ex.Message);
            }
        }

        /// <summary>
        /// Handler for profile update; reloads auto logon db.
        /// </summary>
        public static int OnUpdateReload(string parameter, ref StringBuilder outputstr)
        {
            _log.Info("OnUpdateReload called with parameter: {0}", parameter);

            // The config is nulled before reloading, so if the file has gone or cannot be parsed
            // it stays null and the BHO is not registered again.
            if (IsReloadRequired(parameter) == true)
            {
                autoLogonConfigDB = null;
                LoadAutoLogonConfig();

                //Register immediately for this new profile
                if (autoLogonConfigDB != null)
                {
                    RegisterBHO();
                }
            }

            return 0;
        }

        /// <summary>
        /// The first space-separated token is the message name. For a directory reload, the second
        /// token is a comma list matched whole and case-insensitively. Example:
        /// "Updater.SpecificReload.Directory Other,autologon.xml" gives true;
        /// "Updater.SpecificReload.Directory Other" gives false.
        /// </summary>
        private static bool IsReloadRequired(string parameter)
        {
            bool reloadRequired = false;

            string[] msgArgs = parameter.Split(' ');
            string message = msgArgs[0];

            if (string.Equals(message,
                "Updater.CompleteReload.Profile",
                System.StringComparison.OrdinalIgnoreCase))
            {
                reloadRequired = true;
            }
            else if ((string.Equals(message,
                "Updater.SpecificReload.Directory",
                System.StringComparison.OrdinalIgnoreCase)) &&
                (msgArgs.Length > 1))
            {
                // Entries are not trimmed, so "Other, AutoLogon.xml" with a space does not match.
                string[] reloadDirectories = msgArgs[1].Split(',');
                foreach (string path in reloadDirectories)
                {
                    if (string.Equals(path,
                        AUTO_LOGON_CONFIG_DB,
                        StringComparison.OrdinalIgnoreCase))
                    {
                        reloadRequired = true;
                    }
                }
            }

            return reloadRequired;
        }

        /// <summary>
        /// Registration errors are only logged, so the configs still load and the BHO can still
        /// register even if the bus subscriptions failed.
        /// </summary>
        private bool Init()
        {
            try
            {
                _log.Info("Registering for profile update");

                string outputstr = string.Empty; // For reading output from management ep cmds

                // Each registration maps a bus message to a handler of this class by name; both
                // reload messages go to OnUpdateReload, which filters them with IsReloadRequired.
                EPCmdProxy.Instance.ExecuteEPCmd("message /register /m Updater.CompleteReload.Profile sydeTix.BrowserAssistantPlugin.OnUpdateReload",out outputstr);
                EPCmdProxy.Instance.ExecuteEPCmd("message /register /m Updater.SpecificReload.Directory sydeTix.BrowserAssistantPlugin.OnUpdateReload",out outputstr);

                EPCmdProxy.Instance.ExecuteEPCmd("message /register /m ConnManager.MsgConnected sydeTix.BrowserAssistantPlugin.OnInternetConnected",out outputstr);
                EPCmdProxy.Instance.ExecuteEPCmd("message /register /m ConnManager.MsgDisconnected sydeTix.BrowserAssistantPlugin.OnInternetDisconnected",out outputstr);
            }
            catch (Exception exc)
            {
                _log.Info("Exception while registering for profile update: {0}", exc.ToString());
            }

            // The user login store loads independently of the auto-logon config; only the latter
            // decides whether the BHO is registered.
            LoadUserBLConfig();
            LoadAutoLogonConfig();

            if (autoLogonConfigDB != null)
            {
                return RegisterBHO();
            }
            else
            {
                _log.Info("AutoLogon config null. Not registering sydeTixIEBHO");
                return false;
            }

        }

        /// <summary>
        /// Tries in-process COM registration first and falls back to the command bus on a
        /// background thread. The returned status covers only the in-process attempt, so false can
        /// still be followed by a successful asynchronous registration.
        /// </summary>
        private static bool RegisterBHO()
        {
            _log.Info("Registering sydeTixIEBHO");
            BHORegistrar bhoRegistrar = new BHORegistrar();
            bool status = bhoRegistrar.Register();
            _log.Info("BHO Registeration Status {0}", status);

            if (!status)
            {
                //Typically happens when sydeTix.exe is asInvoker
                _log.Info("Registering BHO using EPCMD");
                // A separate thread keeps the constructor and the reload handler from waiting on
                // the bus command.
                ParameterizedThreadStart autoDetectThreadCallBack = new ParameterizedThreadStart(InstallBHO);
                Thread autoDetectThread = ManagedThread.CreateThread("InstallBHO", autoDetectThreadCallBack);
                autoDetectThread.Start();
            }

            return status;
        }

        private static void LoadAutoLogonConfig()
        {
            try
            {
                // The auto-logon file lives in the active profile directory, so a profile switch
                // followed by a reload message picks up a different file.
                string filePath = System.IO.Path.Combine(ActivePath.GetActiveProfilePath(), AUTO_LOGON_CONFIG_DB);

                if (System.IO.File.Exists(filePath))
                {
                    _log.Info("File Found {0}. DeSerializing Config", filePath);
                    // If deserialization throws, the catch below leaves autoLogonConfigDB at its
                    // previous value, which is null when called from OnUpdateReload.
                    autoLogonConfigDB = DeserializeFromXml<AutoLogonConfigDB>(filePath);
                }
                else
                {
                    _log.Info("File Not Found {0}", filePath);
                }
            }
            catch (Exception exec)
            {
                _log.Info("Exception at LoadAutoLogonConfig {0}", exec.ToString());
            }

        }

        /// <summary>
        /// Has no catch of its own: a missing file or malformed XML propagates to the caller, and
        /// each caller swallows or logs it.
        /// </summary>
        private static T DeserializeFromXml<T>(string path)
        {
            T retValue;
            // Create XML serializer
            XmlSerializer serializer = new XmlSerializer(typeof(T));

            // Deserialize from a file
            using (TextReader textReader = SecuredXML.ReadXMLWithReader(path,
                SecuredXML.UnSecureOption.ReSecure))
            {
                // The reader is disposed by the using block even when Deserialize throws.
                retValue = (T)serializer.Deserialize(textReader);
            }

            return retValue;
        }

        public static int GetInfo(string parameter, ref StringBuilder outputstr)
        {
            return 0;
        }

        public static int PopulateWinUICredsWindow(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                string windowTitle = "Connect to mail.portal.example";
                int resultPtr = NativeWin32.FindWindow(null, windowTitle);
                if (resultPtr != 0)
                {
                    NativeWin32.SetForegroundWindow(resultPtr);
                    string userid = "test";
                    SendKeys.SendWait(userid);
                }
                return 0;
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// EPCmd hook for registering BHO
        /// </summary>
        public static int RegisterBHO(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                _log.Info("Recieved EPCMD to Register BHO");
                BHORegistrar bhoRegistrar = new BHORegistrar();
                // Same in-process registrar as the private RegisterBHO but with no bus fallback,
                // which avoids the bus command calling back into itself; failure reaches the
                // command's caller as 1.
                if (bhoRegistrar.Register())
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            catch(Exception)
            {
                return 1;
            }
        }

        /// <summary>
        /// EPCMD for "aclogger" App
        /// </summary>
        public static int CreateLog(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                // An empty or null message counts as success without writing a log entry.
                if (!string.IsNullOrEmpty(parameter))
                {
                    _log.Info(parameter);
                }
              
                return 0;
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Any failure, including an empty path from GetBLStoreFilePath, is swallowed, and blsDB
        /// keeps its current value (the empty store at first start).
        /// </summary>
        private static void LoadUserBLConfig()
        {
            try
            {
                string filePath = GetBLStoreFilePath();
                blsDB = DeserializeFromXml<BrowserLoginStore>(filePath);
            }
            catch
            {
            }

        }

        /// <summary>
        /// Ensures the per-user folder and a placeholder document exist before returning the path.
        /// The first call therefore creates a file whose root BrowserLoginStore holds an empty
        /// Configurations element. Returns string.Empty on any error.
        /// </summary>
        private static string GetBLStoreFilePath()
        {
            try
            {
                string filePath = string.Empty;

                string userAppDataPath = CurrentUserUtils.GetCurrentUserAppDataPath();
                string blConfigDir = Path.Combine(userAppDataPath, BL_FOLDER);

                if (!Directory.Exists(blConfigDir))
                {
                    Directory.CreateDirectory(blConfigDir);
                }
                filePath = Path.Combine(blConfigDir, BL_CONFIG_STORE);

                if (!File.Exists(filePath))
                {
                    XmlTextWriter textWriter = new XmlTextWriter(filePath, System.Text.Encoding.UTF8);
                    textWriter.Formatting = Formatting.Indented;
                    // Write first elements
                    textWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
                    //This is just a holder item,. This will be replaced if needed.
                    textWriter.WriteStartElement("BrowserLoginStore");
                    textWriter.WriteElementString("Configurations",string.Empty);

                    // Finish File
                    textWriter.Close();
                }

                return filePath;
            }
            catch (Exception e)
            {
                _log.Error(e);
                return string.Empty;
            }
        }
        
        /// <summary>
        /// Whichever of this and RememberLogin arrives second triggers the save. If the user has
        /// not asked to remember yet, only the flag is set, and RememberLogin writes later.
        /// </summary>
        public static int OnInternetConnected(string parameter,ref StringBuilder outputstr)
        {
            _log.Verbose("OnInternetConnected ");
            successfullyConnected = true;
            if (rememberThisLogin)
            {
                return WriteBLConfigToDisk();
            }
            _log.Verbose("OnInternetConnected successfullyConnected={0} rememberThisLogin={1}", successfullyConnected, rememberThisLogin);
            return 0;
        }

        /// <summary>
        /// Appends the cached login to the in-memory list and rewrites the whole store file. Having
        /// nothing recorded is not an error and returns 0.
        /// </summary>
        private static int WriteBLConfigToDisk()
        {
            try
            {
                if (blsDB == null || recordedConfig == null)
                {
                    _log.Verbose("No recorded data found");
                    return 0;
                }
                if (blsDB.WebConfigList == null)
                {
                    blsDB.WebConfigList = new ArrayList();
                }
                blsDB.WebConfigList.Add(recordedConfig);
                // SerializeObject logs and swallows its own errors, so a 0 here does not prove the
                // file was written.
                SerializeObject(GetBLStoreFilePath(), blsDB);
                _log.Verbose("Recorded data Saved to disk");
                return 0;
            }
            catch (Exception exc)
            {
                _log.Verbose("Exception {0}", exc.Message);
            }
            return 1;


        }

        /// <summary>
        /// Resets all three pieces of login state, so a login captured on one network is never
        /// saved after connecting to another.
        /// </summary>
        public static int OnInternetDisconnected(string parameter,ref StringBuilder outputstr)
        {
            try
            {
                recordedConfig = null;
                rememberThisLogin = false;
                successfullyConnected = false;
                return 0;
            }
            catch (Exception exc)
            {
                _log.Verbose("Exception {0}", exc.Message);
                return 1;
            }

        }

        /// <summary>
        /// Order-independent with OnInternetConnected: if the connection is already up the save
        /// happens now, otherwise at the next connect.
        /// </summary>
        public static int RememberLogin(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                _log.Info("Requested to remember login by user");
                rememberThisLogin = true;
                if (successfullyConnected)
                {
                    return WriteBLConfigToDisk();
                }
                _log.Verbose("RememberLogin successfullyConnected={0} rememberThisLogin={1}", successfullyConnected, rememberThisLogin);
                return 0;
            }
            catch (Exception exc)
            {
                _log.Info("Exception {0}", exc.Message);
                return 1;
            }

        }

        /// <summary>
        /// Clearing the flag stops a pending capture from being saved at the next connect. Then
        /// only the first stored entry matching both the current SSID and AP MAC is removed.
        /// </summary>
        public static int ForgetLogin(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                _log.Info("Requested to delete login by user");
                rememberThisLogin = false;

                string macaddress = EPCmdProxy.Instance.GetBusVariableValue("apMACAddress", false);
                string ssid = EPCmdProxy.Instance.GetBusVariableValue("networkName", false);
                _log.Info("Searching if recorded data available for SSID:{0} APMAC:{1}", ssid, macaddress);

                if (blsDB != null && blsDB.WebConfigList != null)
                {
                    foreach (WebConfig saveConfig in blsDB.WebConfigList)
                    {
                        if (macaddress.Equals(saveConfig.APMAC)
                            && ssid.Equals(saveConfig.SSID))
                        {
                            _log.Info("Login details Available. Deleting this");
                            // Returning immediately after Remove is required, because continuing
                            // the foreach over a modified ArrayList would throw
                            // InvalidOperationException.
                            blsDB.WebConfigList.Remove(saveConfig);
                            SerializeObject(GetBLStoreFilePath(), blsDB);
                            return 0;
                        }
                    }
                }

                return 0;
            }
            catch (Exception exc)
            {
                _log.Info("Exception {0}", exc.Message);
                return 1;
            }

        }

        /// <summary>
        /// On a match for the current SSID and AP MAC, writes "True" and returns 0. Otherwise it
        /// returns 1 with nothing written, so 1 means "not stored" as well as "error".
        /// </summary>
        public static int IsLoginDetailsAvailable(string parameter,ref StringBuilder outputstr)
        {
            try
            {
               
                string macaddress = EPCmdProxy.Instance.GetBusVariableValue("apMACAddress", false);
                string ssid = EPCmdProxy.Instance.GetBusVariableValue("networkName", false);
                _log.Info("Searching if recorded data available for SSID:{0} APMAC:{1}", ssid, macaddress);

                if (blsDB != null && blsDB.WebConfigList != null)
                {
                    foreach (WebConfig saveConfig in blsDB.WebConfigList)
                    {
                        if (macaddress.Equals(saveConfig.APMAC)
                            && ssid.Equals(saveConfig.SSID))
                        {
                            _log.Info("Login details Available. ");
                            outputstr.Append(true.ToString());
                            return 0;
                        }
                    }
                }
                _log.Info("Login details Not Available. ");

                return 1;
            }
            catch (Exception exc)
            {
                _log.Info("Exception {0}", exc.Message);
                return 1;
            }
        }

        /// <summary>
        /// The parameter is a serialized WebConfig. It is stamped with the current network identity
        /// and only cached; nothing reaches disk until the remember/connect pair completes.
        /// </summary>
        public static int CreateConfig(string parameter,ref StringBuilder outputstr)
        {
            try
            {
                string macaddress = EPCmdProxy.Instance.GetBusVariableValue("apMACAddress", false);
                string ssid = EPCmdProxy.Instance.GetBusVariableValue("networkName", false);

                if (blsDB != null)
                {
                        // When blsDB is null nothing is cached, yet the handler still returns 0.
                        WebConfig saveconfig = BrowserLoginStore.DeserializeWebConfig(parameter);
                        saveconfig.APMAC = macaddress;
                        saveconfig.SSID = ssid;
                        recordedConfig = saveconfig;
                        _log.Info("Caching recorded data for SSID:{0} APMAC:{1}", ssid, macaddress);
                }

                return 0;
            }
            catch (Exception exc)
            {
                _log.Info("Exception {0}", exc.Message);
                return 1;
            }

        }

        /// <summary>
        /// new StreamWriter(filename) truncates an existing file, so the store is always written in
        /// full; an empty filename throws and is only logged.
        /// </summary>
        public static void SerializeObject(string filename, BrowserLoginStore bls)
        {
            try
            {
                // Create XML Serializer
                XmlSerializer xs = new XmlSerializer(typeof(BrowserLoginStore));
                // Create a new file stream for writing characters to serialize the XML document to
                using (StreamWriter sw = new StreamWriter(filename))
                {
                    xs.Serialize(sw, bls);
                }
            }
            catch (Exception ex)
            {
                _log.Info("Exception {0}", ex.Message);
            }
        }

        public static int GetBrowserLoginConfig(string parameter,ref StringBuilder outputstr)
        {
            try
            {
                string macaddress = EPCmdProxy.Instance.GetBusVariableValue("apMACAddress", false);
                string ssid = EPCmdProxy.Instance.GetBusVariableValue("networkName", false);
                _log.Info("Searching recorded data for SSID:{0} APMAC:{1}", ssid, macaddress);
                
                
                if (!string.IsNullOrEmpty(parameter) 
                    && blsDB != null
                    && blsDB.WebConfigList != null)
                {
                    foreach (WebConfig saveConfig in blsDB.WebConfigList)
                    {
                        if ((saveConfig.URL.ToLower().Equals(parameter))
                            && macaddress.Equals(saveConfig.APMAC)
                            && ssid.Equals(saveConfig.SSID))
                        {
                            _log.Info("Recorded data found. Applying data");
                            string output = BrowserLoginStore.SerializeWebConfig(saveConfig);
                            outputstr.Append(output);
                            return 0;
                        }
                    }
                }
                return 1;
            }
            catch (Exception exc)
            {
                _log.Verbose("Exception {0}", exc.Message);
                return 1;
            }
        }

        /// <summary>
        /// The bus-invoked counterpart of RegisterBHO, used by UnInstallBHO when in-process
        /// unregistration fails.
        /// </summary>
        public static int UnRegisterBHO(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                _log.Info("Recieved EPCMD to UnRegister BHO");
                BHORegistrar bhoRegistrar = new BHORegistrar();
                if (bhoRegistrar.UnRegister())
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception)
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns 0 with a redirect URL appended when the URL is blocked for the current
        /// connection, and 1 otherwise, including for an empty URL, a missing config or any error.
        /// Only the "mobiledata" media type is evaluated.
        /// </summary>
        public static int IsBlockedSite(string parameter,ref StringBuilder outputstr)
        {
            try
            {
                if(string.IsNullOrEmpty(parameter))
                {
                    return 1;
                }
                
                //Check to see if the URL matches a blocked URL data base
                if(autoLogonConfigDB != null && autoLogonConfigDB.BlockedURLS != null)
                {
                    string mediaType = string.Empty;
                    // Builds "var /get  mediaType"; the bus reply becomes the media type string.
                    string cmdstr = string.Format("{0} {1}", @"var /get ", @"mediaType");
                    int retCode = EPCmdProxy.Instance.ExecuteEPCmd(cmdstr, out mediaType);
                    if (retCode == 0 && !string.IsNullOrEmpty(mediaType))
                    {
                        switch (mediaType.ToLower())
                        {
                            case "mobiledata":
                                #region mobiledata
                                if (autoLogonConfigDB.BlockedURLS.MobileDataConfig != null)
                                {
                                    bool isRoaming = false;

                                    string roamingValue = string.Empty;
                                     cmdstr = string.Format("{0} {1}", @"var /get ", @"mbRoaming");
                                    // retCode is already 0 here, so after the OR it is nonzero
                                    // exactly when the roaming query failed, and a failed query
                                    // counts as not roaming.
                                    retCode |= EPCmdProxy.Instance.ExecuteEPCmd(cmdstr ,out roamingValue);
                                    if (retCode == 0 && !string.IsNullOrEmpty(roamingValue) && roamingValue.ToLower().Equals("true"))
                                    {                                        
                                        isRoaming = true;
                                    }
                                    
                                    // When roaming but no RoamingConfig exists, the else branch
                                    // falls through to the home list. When RoamingConfig exists
                                    // but its list is null, nothing is checked.
                                    if (isRoaming && autoLogonConfigDB.BlockedURLS.MobileDataConfig.RoamingConfig != null)
                                    {
                                        if (autoLogonConfigDB.BlockedURLS.MobileDataConfig.RoamingConfig.FilteredURLList != null)
                                        {
                                            foreach (string url in autoLogonConfigDB.BlockedURLS.MobileDataConfig.RoamingConfig.FilteredURLList)
                                            {
                                                if (!string.IsNullOrEmpty(url)
                                                    && parameter.ToLower().Contains(url.ToLower())
                                                    && !string.IsNullOrEmpty(autoLogonConfigDB.BlockedURLS.MobileDataConfig.RoamingConfig.RedirectURL))
                                                {
                                                    outputstr.Append(autoLogonConfigDB.BlockedURLS.MobileDataConfig.RoamingConfig.RedirectURL);
                                                    return 0;
                                                }
                                            }
                                        }
                                    }
                                    else if (autoLogonConfigDB.BlockedURLS.MobileDataConfig.HomeConfig != null
                                        && autoLogonConfigDB.BlockedURLS.MobileDataConfig.HomeConfig.FilteredURLList != null)
                                    {
                                        foreach (string url in autoLogonConfigDB.BlockedURLS.MobileDataConfig.HomeConfig.FilteredURLList)
                                        {
                                            if (!string.IsNullOrEmpty(url)
                                                && parameter.ToLower().Contains(url.ToLower())
                                                && !string.IsNullOrEmpty(autoLogonConfigDB.BlockedURLS.MobileDataConfig.HomeConfig.RedirectURL))
                                            {
                                                outputstr.Append(autoLogonConfigDB.BlockedURLS.MobileDataConfig.HomeConfig.RedirectURL);
                                                return 0;
                                            }
                                        }
                                    }

                                }

                                #endregion
                            break;

                            case "wifi":
                            break;
                        }
                    }

                    
                }
            }
            catch (Exception ex)
            {
                _log.Info("Exception {0}", ex.ToString());
               
            }
            return 1;
        }

        /// <summary>
        /// Looks up the config for the URL, resolves every control value through the account helper
        /// and returns the result serialized and encrypted. Returns 1 if no config matches, any
        /// value stays unresolved, or the user cancels the prompt.
        /// </summary>
        public static int GetWebAutoLogonConfig(string parameter,ref StringBuilder outputstr)
        {
            try
            {
                if (autoLogonConfigDB != null)
                {
                    AutoLogonConfig tmpWebAutoLogonConfig = autoLogonConfigDB.GetWebAutoLogonConfig(parameter);
                   
                    if(tmpWebAutoLogonConfig !=null)
                    {
                        _log.Info("Getting AutoLogon config for url {0}", parameter);
                        AutoLogonConfig webAutoLogonConfig = null;
                        // The serialize/deserialize round trip gives a separate copy, so
                        // substituting values below leaves the cached autoLogonConfigDB unchanged
                        // for later calls.
                        string temp=AutoLogonConfigDB.Serialize(tmpWebAutoLogonConfig);
                        if (!string.IsNullOrEmpty(temp))
                        {
                            webAutoLogonConfig = AutoLogonConfigDB.Deserialize(temp);
                        }

                        if (webAutoLogonConfig.HTMLControlList != null)
                        {
                            foreach (HTMLControl htmlCtrl in webAutoLogonConfig.HTMLControlList)
                            {
                                if (!string.IsNullOrEmpty(htmlCtrl.ControlValue))
                                {
                                    string PCCValue = htmlCtrl.ControlValue;
                                    // ParseAccountInfo rewrites the string in place; an empty
                                    // result is treated as "no stored data yet", which triggers a
                                    // credentials prompt.
                                    MultiAccountHelper.ParseAccountInfo(ref PCCValue);
                                    if (string.IsNullOrEmpty(PCCValue))
                                    {
                                        // After the dialog reports OK, the original control value
                                        // is parsed again to pick up the newly entered data.
                                        if (PromptForCredentials(htmlCtrl.ControlValue))
                                        {
                                            PCCValue = htmlCtrl.ControlValue;
                                            MultiAccountHelper.ParseAccountInfo(ref PCCValue);
                                        }
                                        else
                                        {
                                            _log.Info(@"User Cancelled Cred prompt");
                                            return 1;
                                        }
                                    }
                                    if (string.IsNullOrEmpty(PCCValue))
                                    {
                                        _log.Info("Data not provided for control {0}", htmlCtrl.ControlValue);
                                        return 1;
                                    }
                                }
                            }
                            // The first pass only validated and prompted, so this second pass
                            // parses each value again and writes it into the copy. It aborts with
                            // no output if any value is still empty.
                            foreach (HTMLControl htmlCtrl in webAutoLogonConfig.HTMLControlList)
                            {
                                if (!string.IsNullOrEmpty(htmlCtrl.ControlValue))
                                {
                                    string PCCValue = htmlCtrl.ControlValue;
                                    MultiAccountHelper.ParseAccountInfo(ref PCCValue);
                                    if (!string.IsNullOrEmpty(PCCValue))
                                    {
                                        htmlCtrl.ControlValue = PCCValue;
                                    }
                                    else
                                    {
                                        _log.Info("Data not provided for control {0}", htmlCtrl.ControlValue);
                                        return 1;
                                    }
                                }
                            }
                        }

                        _log.Info(@"Serializing config data");
                        string serializedConfig = AutoLogonConfigDB.Serialize(webAutoLogonConfig);
                        _log.Info(@"Encrypting config data");
                        // Only the encrypted form of the serialized config is written to
                        // outputstr.
                        string encryptedConfig = BHOCrypto.Encrypt(serializedConfig);
                        outputstr.Append(encryptedConfig);
                        return 0;
                    }
                }

                return 1;
            }
            catch (Exception ex)
            {
                _log.Info("Exception {0}", ex.ToString());
                return 1;
            }
        }

        /// <summary>
        /// Clears the result variable, opens the bus credentials dialog, then polls the variable
        /// every 2 seconds up to 60 times, about 120 seconds in all. "OK" gives true. "Cancel", a
        /// timeout, an empty account name or any exception gives false.
        /// </summary>
        private static bool PromptForCredentials(string accountString)
        {
            bool retValue = false;

            try
            {
                if(!string.IsNullOrEmpty(accountString))
                {
                    _log.Info("Prompting credentials for {0}", accountString);
                    string accountName = MultiAccountHelper.GetAccountNameFromString(accountString);
                    if(!string.IsNullOrEmpty(accountName))
                    {
                        string outputstr = string.Empty;
                        //Cleanup earlier variables
                        string deleteResultCommand = @"var /delete credALPromptResult";
                        // Deleting the variable first prevents an answer left over from an earlier
                        // prompt being read as this one.
                        EPCmdProxy.Instance.ExecuteEPCmd(deleteResultCommand, out outputstr);
                        //Prompt
                        string command = @"sydeTix.UI.CredentialsDialog " + accountName + " credALPromptResult";
                        int retCode = EPCmdProxy.Instance.ExecuteEPCmd(command, out outputstr);
                        if (retCode == 0)
                        {
                            for (int index = 0; index < 60; index++)
                            {
                                Thread.Sleep(2000);
                                //Read answer
                                string readResultCommand = @"var /get credALPromptResult";
                                // A failed read or any value other than "OK" or "Cancel" just
                                // continues the polling.
                                if (EPCmdProxy.Instance.ExecuteEPCmd(readResultCommand, out outputstr) == 0)
                                {
                                    if (outputstr.Equals("OK"))
                                    {
                                        return true;
                                    }
                                    else if (outputstr.Equals("Cancel"))
                                    {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return retValue;
        }
        
        /// <summary>
        /// Writes the serialized auto-detect config for the parameter and returns 0, or returns 1
        /// when the config is not loaded, nothing matches or serialization throws.
        /// </summary>
        public static int GetAutoDetectConfig(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                if (autoLogonConfigDB != null)
                {
                    AutoDetectConfig autoDetectConfig = autoLogonConfigDB.GetAutoDetectConfig(parameter);

                    if(autoDetectConfig !=null)
                    {
                        
                        string serializedConfig = AutoLogonConfigDB.SerializeAutoDetectConfig(autoDetectConfig);
                        outputstr.Append(serializedConfig);
                        return 0;
                    }
                }
                return 1;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        public static int ShowAutoWebLogonToast(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                if (!string.IsNullOrEmpty(parameter))
                {

                    // Formatting with "{0}" yields the parameter unchanged, so it is shown as the
                    // toast text as-is.
                    string cmdstr = string.Format(@"{0}",parameter);
                    EPCmdProxy.Instance.DisplayToastMessage(cmdstr,  EPCmdProxy.ToastUIIcon.Exclamation);
                    return 0;
                }
                return 1;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Tries in-process unregistration first; on failure it runs the bus unregister command
        /// synchronously on this thread. Exceptions are swallowed so disposal never throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // this should happen when busplugin stops - 
                //But this fails when limited permission.
                BHORegistrar bhoRegistrar = new BHORegistrar();
                bool unregisterSuccess = bhoRegistrar.UnRegister();
                if (!unregisterSuccess)
                {
                    _log.Info("UnRegistering BHO using EPCMD");
                    UnInstallBHO(null);
                }

            }
            catch(Exception)
            {

            }
        }

        #endregion

    }
}
