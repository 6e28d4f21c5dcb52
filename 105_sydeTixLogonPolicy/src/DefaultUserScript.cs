using System;
using System.Collections;
using System.IO;

using sydeTix.Logger;

namespace sydeTix.LogonPolicy
{
    /// <summary>
    /// Mandatory user script
    /// </summary>
    class DefaultUserScript : IPolicyScript
    {
        private IAppLog _log;
        private IADHelper _adHelp;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultUserScript"/> class.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="adHelper">The ad helper.</param>
        public DefaultUserScript(IAppLog log, IADHelper adHelper)
        {
            _log = log;
            _adHelp = adHelper;
        }

        /// <summary>
        /// Gets the script list.
        /// </summary>
        /// <returns></returns>
        public ArrayList GetScriptList()
        {
            string script;
            string scriptpath = string.Empty;
            ArrayList scripts = new ArrayList();
            try
            {
                // Empty when the user has no scriptPath or IsUserExists was not called, which
                // gives an empty list.
                script = _adHelp.UserScriptName;
                if (!string.IsNullOrEmpty(script))
                {
                    if (IsUserScriptAvailable(script, ref scriptpath))
                    {
                        ScriptInfo info = new ScriptInfo();
                        info.Name = script;
                        info.Path = scriptpath;
                        scripts.Add(info);
                        _log.Info("User script: {0}  Path: {1}", script, scriptpath);
                    }
                    else
                    {
                        _log.Info("Script {0} NOT available in path {1}", script, scriptpath);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return scripts;
        }

        /// <summary>
        /// Determines whether [is user script available] [the specified script].
        /// </summary>
        /// <param name="script">The script.</param>
        /// <param name="path"></param>
        /// <returns>
        ///   <c>true</c> if [is user script available] [the specified script]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsUserScriptAvailable(string script, ref string path)
        {
            try
            {                
                string filepath = @"\\";                
                string domainName = _adHelp.CurrentDomainName;
                if (string.IsNullOrEmpty(domainName))
                {                    
                    // Without a domain name no UNC path can be built.
                    return false;
                }

                // The user script is resolved relative to the domain's NETLOGON share, e.g.
                // "\\dom\NETLOGON\" + scriptPath.
                filepath = filepath + domainName + @"\NETLOGON";
                path = filepath + @"\";

                string fullpath = path + script;
                if (!File.Exists(fullpath))
                {
                    _log.Error("Script {0} is not available in path {1}", script, path);
                    // path is cleared on failure, so the log line in the caller shows an empty
                    // path.
                    path = string.Empty;
                    return false;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return false;
            }
            return true;
        }
    }
}
