using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.ConfigMgr;
using sydeTix.Logger;
using sydeTix.galroLor;
using System.Text.RegularExpressions;

namespace sydeTix.FHIS
{
    /// <summary>
    /// Looks up stored FHIS networks by SSID and matches page content to pick an action. Not
    /// thread-safe: the network list, the found flag and RegexMatch are per-instance state that
    /// each call reuses.
    /// </summary>
    public class FHDbUtil : IFHDBUtil
    {
        IAppLog _log = new AppLog("`FH: ", true);
        static readonly object _lock = new object();
        IFHDatabase _fhisDB;
        private bool _regexMatch = false;
        private string _selectedTag = "";
        List<FHNetwork> _networks;
        bool _isNetworkFound = false;
        public string SelectedTag
        {
            get { return _selectedTag; }
        }
        public bool RegexMatch
        {
            get { return _regexMatch; }
            
        }
        public FHDbUtil()
        {
            _fhisDB = ConfigManager.ConfigManagerInstance.GetFHDatabase();

        }
        #region Methods
        /// <summary>
        /// Returns whether the SSID is available in the directory.
        /// It looks up the networks stored for the ssid;
        /// if the returned list has an entry the SSID
        /// is reported as available.
        /// </summary>
        /// <param name="ssid"></param>
        /// <returns></returns>
        public FHDBStatus IsFHISDataAvailableInDirectory(string ssid)
        {    
            FHDBStatus status = FHDBStatus.FH_SSID_NOT_AVAILABLE_DB;
            try
            {
                _log.Info("Check if ssid: {0} in fh db", ssid);
                if(_fhisDB != null)
                {
                    // Caches the lookup, so later FindAction or FindResponseAction calls reuse
                    // this network list even if they pass a different SSID.
                    _isNetworkFound = _fhisDB.GetNetwork(ssid, out _networks);
                    if (_networks == null || _networks.Count <= 0)
                    {
                        _log.Info("FHIS network not found in db.");
                        status = FHDBStatus.FH_DB_NOTFOUND;
                    }
                    else
                    {
                        status = FHDBStatus.FH_SSID_AVAILABLE_DB;
                        return status;
                    }
                }
                else
                {
                    _log.Info("FHIS network directory file not found");
                    status = FHDBStatus.FH_DB_NOTFOUND;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            _log.Verbose("Is FHIS as per directory {0}", status);
            return status;
        }

        /// <summary>
        /// For an SSID, iterate the list of FHIS in the directory file
        /// For each FHIS found, check if the page content matches
        /// with any of the  regex specified. Out parameter actionId
        /// will be set wth the actionId corresponding to the matched regular
        /// expression.
        /// Then iterate the array of actions and try to find matching 
        /// actionId. 
        /// </summary>
        /// <param name="ssid">
        /// ssid for which action is to be found
        /// </param>
        /// <param name="pageContent">
        /// page body content wherein the matching has to be carried out
        /// </param>
        /// <param name="config">
        /// the fhis data associated with this action
        /// </param>
        /// <returns>
        /// FHAction object
        /// </returns>
        public FHAction FindAction(string ssid, string pageContent, out string config, out string regex)
        {
            config = regex = "";
            FHAction fhAction = null;
            // The lookup is skipped once a network has been found, so the cached list from an
            // earlier SSID stays in use.
            if (!_isNetworkFound)
            {
                _isNetworkFound = _fhisDB.GetNetwork(ssid, out _networks);
                if (!_isNetworkFound || _networks == null || _networks.Count <= 0)
                {
                    _log.Info("Network: {0} not found in db, No action found.", ssid);
                    return fhAction;
                }
            }

            foreach (FHNetwork network in _networks)
            {
                // The out value ends up as the last network's configuration, not necessarily the
                // one whose footprint matched.
                config = network.Configuration;
                JsonSerializer ser = new JsonSerializer(_log);

                FHData data = (FHData)ser.Deserialize(typeof(FHData), config);
                if (data != null && data.Footprints != null)
                {
                    // Skipped if the config has no footprints array. This loop is outside any try,
                    // so an exception from it reaches the caller.
                    foreach (Footprint fp in data.Footprints)
                    {
                        string actionId = "";
                        if (MatchAvailable(fp, pageContent, out actionId, out regex) && data.Actions != null)
                        {
                            if (!string.IsNullOrEmpty(actionId))
                            {
                                foreach (FHAction action in data.Actions)
                                {
                                    // No break: every match is visited, so the last matching
                                    // action across all footprints and networks wins.
                                    if (!string.IsNullOrEmpty(action.Id) && actionId == action.Id)
                                    {
                                        fhAction = action;
                                    }
                                }
                            }

                        }
                    }
                }
            }
            if (fhAction == null)
            {
                _log.Info("No action found.");
            }
            return fhAction;
        }

        public FHAction FindResponseAction(Response response, string ssid, string pageContent,
           out string config, out string regex)
        {
            _log.Info("Searching for response action for ssid: {0}.", ssid);
            FHAction action = null;
            config = "";
            regex = "";
            if (response == null)
            {
                _log.Info("Response is null or empty, No response action found.");
                return action;
            }
            if (string.IsNullOrEmpty(pageContent))
            {
                _log.Info("Page body is empty. No response action found.");
                return action;
            }
            if (!_isNetworkFound)
            {
                _isNetworkFound = _fhisDB.GetNetwork(ssid, out _networks);
                // Unlike FindAction, an empty list is accepted here. It leads to no iterations and
                // returns null.
                if (!_isNetworkFound || _networks == null)
                {
                    _log.Info("Network not found in db, No response action found.");
                    return action;
                }
            }

            FHData footPrints = null;
            foreach (FHNetwork network in _networks)
            {
                config = network.Configuration;
                JsonSerializer ser = new JsonSerializer(_log);
                footPrints = (FHData)ser.Deserialize(typeof(FHData), config);
                // A null response regex makes Regex.Match throw. That is caught inside
                // MatchAvailable and treated as no match, which sends the search down the failure
                // path.
                regex = response.Regex;
                if (MatchAvailable(response.Regex, pageContent))
                {
                    _log.Info("Searching for success response action.");
                    string successResponse = response.Success;
                    action = FindAction(successResponse, footPrints);
                }
                else
                {
                    _log.Info("Searching for failure response action.");
                    string failureResponse = response.Failure;
                    action = FindAction(failureResponse, footPrints);
                }
                if (action != null)
                {
                    break;
                }
            }

            // The first network that yields an action decides the result.
            return action;
        }

        /// <summary>
        /// Returns the first action whose Id equals actionId. The outer loop repeats the same
        /// search and does not change the result.
        /// </summary>
        private FHAction FindAction(string actionId, FHData footPrints)
        {           
            foreach (FHNetwork network in _networks)
            {
                if (footPrints != null)
                {
                    if (footPrints.Actions != null && !string.IsNullOrEmpty(actionId))
                    {
                        foreach (FHAction action in footPrints.Actions)
                        {
                            if (!string.IsNullOrEmpty(action.Id) && actionId == action.Id)
                            {
                                return action;
                            }
                        }
                    }
                }
            }
            _log.Info("No action could be found for actionid: {0}.",actionId);
            return null;
        }

        /// <summary>
        /// Create a FHAction object with default values.
        /// This is implemented to cater for scenario:
        /// FHIS present in index file but footprints not defined in config file.
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public FHAction CreateDefaultAction(string body)
        {
            // Checks only these two spellings of the word anywhere in the body. Other casings such
            // as "Form" do not count.
            if (body.Contains("form") || body.Contains("FORM"))
            {
                FHAction fhAction = new FHAction
                {
                    Id = "",
                    ActionType = "js",
                    Action = "document.forms[0].submit();"
                };
                _log.Info("Creating default action.");
                return fhAction;
            }
            else
            {
                _log.Info("captive page does not contain form tag.");
                return null;
            }
        }

        #endregion
        /// <summary>
        /// Function checks if the config contains any regular expression 
        /// that matches the captivepage content
        /// </summary>
        /// <param name="fp"></param>
        /// <param name="pageContent"></param>
        /// <returns></returns>
        private bool MatchAvailable(Footprint fp, string pageContent, out string actionId, out string regex)
        {
            actionId = regex = "";
            try
            {
                if (fp.Regex != null)
                {
                    Match match = Regex.Match(pageContent, fp.Regex, RegexOptions.Singleline);
                    if (match.Success)
                    {
                        if (fp.Actionid != null)
                        {
                            actionId = fp.Actionid;
                            // Stays true for the life of the instance; nothing shown resets it.
                            _regexMatch = true;
                            regex = fp.Regex;
                            return true;
                        }
                        else
                        {
                            _log.Info("Action found, but is null or invalid.");
                            return false;
                        }
                    }
                    else
                    {
                        _log.Verbose("No match found for regexp: {0} in page.", fp.Regex);
                    }
                }
                else
                {
                    _log.Info("Footprint regex is null or invalid.");
                }

            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return false;
        }

        /// <summary>
        /// Same matching rules as the footprint overload, but it also sets RegexMatch on a response
        /// match.
        /// </summary>
        private bool MatchAvailable(string regex, string pageContent)
        {
            try
            {
                Match match = Regex.Match(pageContent, regex, RegexOptions.Singleline);
                if (match.Success)
                {
                    _regexMatch = true;
                    return true;
                }
                else
                {
                    _log.Verbose("No match found for reg exp:{0} in page.", regex);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return false;
        }
    }
}
