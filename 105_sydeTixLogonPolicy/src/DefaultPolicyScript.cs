using System;
using System.Collections;
using System.IO;
using System.Linq;

using sydeTix.Logger;

namespace sydeTix.LogonPolicy
{   

    /// <summary>
    /// Default group policies
    /// </summary>
    class DefaultPolicyScript : IPolicyScript
    {

        private IAppLog _log;
        private IADHelper _adHelp;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultPolicyScript"/> class.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="adHelper">The ad helper.</param>
        public DefaultPolicyScript(IAppLog log, IADHelper adHelper)
        {
            _log = log;
            _adHelp = adHelper;
        }

        /// <summary>
        /// get script information from the scrip.ini file
        /// </summary>
        /// <param name="scriptPath"></param>
        /// <returns></returns>
        public ArrayList GetscriptListFromINI(string scriptPath)
        {
            string commandLine = string.Empty;
            ArrayList commandList = new ArrayList();
            FileInfo fileInfo = new FileInfo(scriptPath);
            if (fileInfo.Exists)
            {
                using (StreamReader iniReader = new StreamReader(fileInfo.FullName))
                {
                    string line = string.Empty;
                    int index = 0;
                    while ((line = iniReader.ReadLine()) != null)
                    {                         
                        //parse for command line
                        string cmdPrefix = index + "CmdLine=";
                        if (line.StartsWith(cmdPrefix))
                        {
                            int linePos = line.IndexOf("=");
                            // Lower-cased so that duplicates differing only in case are merged,
                            // and only the first is kept.
                            commandLine = line.Substring(linePos + 1).ToLower();
                            index++;
                            if (!commandList.Contains(commandLine))
                            {
                                commandList.Add(commandLine);
                            }
                        }
                    }
                }//end of using
            }
            // A missing ini file gives an empty list, so no scripts run for that GPO.
            return commandList;
        }

        /// <summary>
        /// Gets the policy script list.
        /// </summary>
        /// <returns></returns>
        public ArrayList GetScriptList()
        {
            ArrayList scripts = new ArrayList();
            try
            {
                ArrayList ouLinkList = new ArrayList();
                ArrayList ouList = _adHelp.EnumeratePolicyLinks();
                // Once set, it stays set for all later entries, so each entry after a blocking one
                // keeps only enforced links.
                bool bGPOOptSet = false;
                for (int i = 0; i < ouList.Count; i++)
                {
                    OUInfo ouInfo = (OUInfo)ouList[i];
                    //Policy with in an OU
                    ArrayList masterGPOList = new ArrayList();                    
                    //Gets policy for a gpLink value
                    GetPolicyInfo(ouInfo.GPLink, ref masterGPOList);
                    //Apply filters for GPO
                    GetEnabledGPO(bGPOOptSet, ref ouLinkList, masterGPOList);

                    // The flag is checked after this entry's own GPOs are filtered, so a blocking
                    // OU's own links are not restricted by its own block.
                    if (ouInfo.GPOption == 1)
                    {
                        //Remaining policies for lower level GPO 's are not to processed.
                        bGPOOptSet = true;
                    }
                }

                //Prepare the script list
                scripts = PrepareScriptList(ouLinkList);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                // null, not an empty list, signals failure to the caller.
                return null;
            }
            return scripts;
        }

        /// <summary>
        /// Gets all the policies (GPO) linked to an OU
        /// </summary>
        /// <param name="gpLink">The gp link.</param>
        /// <param name="masterGPOList">The master GPO list.</param>
        private void GetPolicyInfo(string gpLink, ref ArrayList masterGPOList)
        {
            try
            {
                char[] del = new char[] {']'};
                string[] splitCol = gpLink.Split(del);
                for (int i = 0; i < splitCol.Count(); i++)
                {
                    string portion = splitCol[i];
                    int index = portion.IndexOf("LDAP");
                    if (index >= 0)
                    {
                        //Got the LDAP entry
                        //Now extract the GPO path and status
                        int semiColonIndex = portion.IndexOf(";");
                        if (semiColonIndex >= 0)
                        {
                            //Get the flag. This should be intelligent
                            string status = portion.Substring((semiColonIndex + 1), 1);
                            if (string.IsNullOrEmpty(status))
                            {
                                //Default policy
                                //Confirmation flag taken care by GPO
                                status = "0";
                            }
                            // The path runs from "LDAP" up to ';', excluding the leading '['.
                            string gpoPath = portion.Substring(index, semiColonIndex - index);
                            int gpoPosOpen = portion.IndexOf("{");
                            if (gpoPosOpen >= 0)
                            {
                                int gpoPosClose = portion.IndexOf("}");
                                if ((gpoPosClose >= 0) && (gpoPosOpen < gpoPosClose))
                                {
                                    //Policy name
                                    string policynName = string.Empty;
                                    string flag = string.Empty;
                                    // The range includes both braces.
                                    string guid = portion.Substring(gpoPosOpen, gpoPosClose - gpoPosOpen + 1);
                                    if (!string.IsNullOrEmpty(guid))
                                    {
                                        _adHelp.GetGPOAttrib(gpoPath, ref policynName, ref flag);
                                        GPOInfo info = new GPOInfo();
                                        info.GUID = guid;
                                        info.GPOPath = gpoPath;
                                        info.Name = policynName;
                                        info.Status = (Consts.GPOStatus)(Convert.ToInt32(status));
                                        // A flag that is not numeric throws here, and all later
                                        // entries in this gpLink are lost through the catch.
                                        info.Flag = (Consts.GPOFlag)(Convert.ToInt32(flag));
                                        masterGPOList.Add(info);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }           
        }

        /// <summary>
        /// Gets the enabled GPO.
        /// </summary>
        /// <param name="blockInherit">if set to <c>true</c> [block inherit].</param>
        /// <param name="dest">The dest.</param>
        /// <param name="src">The SRC.</param>
        /// <returns></returns>
        private bool GetEnabledGPO(bool blockInherit, ref ArrayList dest, ArrayList src)
        {
            for (int i = 0; i < src.Count; i++)
            {
                GPOInfo info = (GPOInfo)src[i];
                //Valid GPO must have the flags safe as 0
                if (info.Flag == Consts.GPOFlag.GpoEnabled)
                {
                    if (!blockInherit)
                    {
                        //we are confortable to use GPO only in enabled status
                        if ((info.Status == Consts.GPOStatus.GpoEnabled)
                           || (info.Status == Consts.GPOStatus.GpoEnabled_enforced))
                        {
                            dest.Add(src[i]);
                        }
                    }
                    else
                    {
                        //Blocked inheritance
                        if (info.Status == Consts.GPOStatus.GpoEnabled_enforced)
                        {
                            dest.Add(src[i]);
                        }
                    }
                }
                //For tracking
                LogGPOInfo(info);
            }
            return true;
        }

        /// <summary>
        /// Logs the GPO info.
        /// </summary>
        /// <param name="gpoInfo">The gpo info.</param>
        private void LogGPOInfo(GPOInfo gpoInfo)
        {
            switch (gpoInfo.Status)
            {
                case Consts.GPOStatus.GpoEnabled:
                    {
                        // Flag 0 is shown as enabled; any other value is shown as disabled.
                        _log.Info("Name: {0}  GPO Status: {1}  Link Status: {2}   Guid: {3} ", gpoInfo.Name, ((int)gpoInfo.Flag == 0) ? "Enabled" : "Disabled", "Link Enabled",
                            gpoInfo.GUID);                        
                    }
                    break;
                case Consts.GPOStatus.GpoDisabled:
                    {
                        _log.Info("Name: {0}  GPO Status: {1}  Link Status: {2}   Guid: {3} ", gpoInfo.Name, ((int)gpoInfo.Flag == 0) ? "Enabled" : "Disabled", "Link Disabled",
                            gpoInfo.GUID);                        
                    }
                    break;
                case Consts.GPOStatus.GpoEnabled_enforced:
                    {
                        _log.Info("Name: {0}  GPO Status: {1}  Link Status: {2}   Guid: {3} ", gpoInfo.Name, ((int)gpoInfo.Flag == 0) ? "Enabled" : "Disabled", "Link Enabled and enforced",
                            gpoInfo.GUID);                        
                    }
                    break;
                case Consts.GPOStatus.GpoDisabled_enforced:
                    {
                        _log.Info("Name: {0}  GPO Status: {1}  Link Status: {2}   Guid: {3} ", gpoInfo.Name, ((int)gpoInfo.Flag == 0) ? "Enabled" : "Disabled", "Link Disabled and enforced",
                            gpoInfo.GUID);                        
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Prepares the script list.
        /// </summary>
        /// <param name="gpoList">The gpo list.</param>
        /// <returns>Script List</returns>
        private ArrayList PrepareScriptList(ArrayList gpoList)
        {
            ArrayList scripts = new ArrayList();
            try
            {
                // Computed once for all GPOs, so the domain name is read only once.
                string policyPath = GetPolicyPath();
                foreach (GPOInfo info in gpoList)
                {
                    string scriptFullPath = GetFullScriptPath(policyPath, info.GUID);
                    string iniFullPath = GetFullScriptPathINI(policyPath, info.GUID);
                    ArrayList scriptFromIni = GetscriptListFromINI(iniFullPath);
                    // Scripts accumulate in GPO order, and within each GPO in the order of the ini
                    // file.
                    GetScriptFileNames(scriptFullPath, ref scripts, scriptFromIni);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return null;
            }
            return scripts;
        }

        /// <summary>
        /// Gets the policy path.
        /// </summary>
        /// <returns></returns>
        public string GetPolicyPath()
        {
            string value = @"\\";
            string domainName = _adHelp.CurrentDomainName;
            // The literal doubles the separator, e.g. "\\dom\\sysvol\dom\\policies\"; Windows
            // accepts the repeated backslashes.
            value = value + domainName + @"\\sysvol\" + domainName + @"\\policies\";
            return value;
        }

        /// <summary>
        /// Gets the full script path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="guid">The GUID.</param>
        /// <returns></returns>
        private string GetFullScriptPathINI(string path, string guid)
        {
            string fullpath = path;
            fullpath = fullpath + guid;
            fullpath = fullpath + @"\\USER\\Scripts\\Scripts.ini";
            return fullpath;
        }

        /// <summary>
        /// Gets the full script path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="guid">The GUID.</param>
        /// <returns></returns>
        private string GetFullScriptPath(string path, string guid)
        {
            string fullpath = path;
            fullpath = fullpath + guid;
            //User logon script path
            fullpath = fullpath + @"\\USER\\Scripts\\Logon\\";
            return fullpath;
        }

        /// <summary>
        /// Gets the script file names.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        private void GetScriptFileNames(string path, ref ArrayList masterFiles, ArrayList scriptFromIni)
        {
            try
            {
                // A missing Logon folder skips the GPO silently; ini entries are used only when
                // the file exists in that folder.
                if (Directory.Exists(path))
                {
                    foreach (string scriptName in scriptFromIni)
                    {
                        bool isexist = false;
                        if (IsFileExist(scriptName, path))
                        {
                            ScriptInfo info = new ScriptInfo();
                            info.Name = scriptName;
                            info.Path = path;
                            masterFiles.Add(info);
                            isexist = true;
                        }
                        _log.Info("Policy Script available: {0}, Policy Script name: {1}  Path: {2} ", isexist.ToString(), scriptName, path);
                    }
                }//end of if
            }            
            catch (Exception ex)
            {
                _log.Info(ex);
            }
        }

        /// <summary>
        /// Gets the name of the file.
        /// </summary>
        /// <param name="fullpath">The fullpath.</param>
        /// <param name="folderpath">The folderpath.</param>
        /// <returns></returns>
        private string GetFileName(string fullpath, string folderpath)
        {
            string filename = string.Empty;
            try
            {
                int index = fullpath.IndexOf(folderpath);
                if (index < 0)
                {
                    return fullpath;
                }
                filename = fullpath.Substring(folderpath.Length);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return filename;
        }

        /// <summary>
        /// Files exist.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        private bool IsFileExist(string filename, string path)
        {
            // Path.Combine returns the second argument unchanged if it is rooted, so an absolute
            // CmdLine entry is checked as given.
            string fileWithPath = Path.Combine(path, filename);
            if (File.Exists(fileWithPath))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
