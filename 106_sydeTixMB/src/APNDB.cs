/*
 * Loads an XML file of per-network APN data through XmlSerializer and answers lookups against it:
 * per-network connection details, preferred roaming networks, directory details, and the display
 * name for a connected network. ApnXMLFile holds the single deserialized APNDB. It reloads it when
 * a file watcher reports the file created and sets it to null when the file is deleted. Every read
 * and swap of that object happens under one lock. The lookups find the first APNNetwork whose ID
 * attribute equals the given network number. Two of them, if nothing matches a 6-character number,
 * retry once with its first 5 characters.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Net;
using System.Xml.XPath;
using System.Xml;
using sydeTix.galroLor;
using sydeTix.Constants;
using System.Threading;
using System.IO;
using sydeTix.Logger;

namespace sydeTix.MB
{
    /// <summary>
    /// Root of the deserialized document; the XmlElement and XmlArray attributes fix the element
    /// names XmlSerializer expects. The ArrayList members hold APNNetwork or DisplayRule objects as
    /// named by XmlArrayItem, which the lookups below cast back during foreach.
    /// </summary>
    public class APNDB
    {
        [XmlElement("ProfileID")]
        public string ProfileID { get; set; }

        [XmlArray("APNNetworks"), XmlArrayItem("APNNetwork", typeof(APNNetwork))]
        public ArrayList Networks { get; set; }

        [XmlElement("DisplayRules")]
        public MBNetworkDisplayRules NetworkDisplayRules { get; set; }
    }

    /// <summary>
    /// Two separate rule lists; EvaluateDisplayRule picks one by ApnNetworkDisplayParams.IsCDMA and
    /// never falls back to the other.
    /// </summary>
    public class MBNetworkDisplayRules
    {
        [XmlArray("GSM-Networks"), XmlArrayItem("DisplayRule", typeof(DisplayRule))]
        public ArrayList GSMNetworkDisplayRules { get; set; }

        [XmlArray("CDMA-Networks"), XmlArrayItem("DisplayRule", typeof(DisplayRule))]
        public ArrayList CDMANetworkDisplayRules { get; set; }
    }

    /// <summary>
    /// One display rule: up to three operands compared against the live network values, and a
    /// format string with $$var:...$$ tokens used when every operand that applies passes.
    /// </summary>
    public class DisplayRule
    {
        [XmlAttribute("ID")]
        public string DisplayRuleID { get; set; }

        [XmlAttribute("Order")]
        public string ExecutionOrder { get; set; }

        [XmlElement("NetworkName")]
        public Operand NetworkName { get; set; }

        [XmlElement("BearerType")]
        public Operand BearerType { get; set; }

        [XmlElement("NetNumber")]
        public Operand NetNumber { get; set; }

        [XmlElement("DisplayFormat")]
        public string DisplayFormat { get; set; }
    }

    /// <summary>
    /// A comparison read from XML: Operator names the test and Value is the left side, compared
    /// against a runtime string passed to Evaluate.
    /// </summary>
    public class Operand
    {
        [XmlElement("Operator")]
        public string Operator { get; set; }

        [XmlElement("Value")]
        public string Value { get; set; }

        public bool Evaluate(string RHS)
        {
            bool bResult = false;
            // A missing operator, value or input always yields false, so an empty operand element
            // in the file never matches.
            if (string.IsNullOrEmpty(this.Operator) || string.IsNullOrEmpty(RHS) || string.IsNullOrEmpty(this.Value))
            {
                bResult = false;
            }
            else
            {
                // Both tests ignore case; any operator other than eq or contains yields false.
                // Example: Operator "contains", Value "net", RHS "MyNetwork" lowercases to
                // "mynetwork", which contains "net", so the result is true.
                bResult = false;
                //Perform evaluation only for valid left-operands
                if (Operator.ToLower().Equals("eq"))
                {
                    //Perform an exact string match
                    if (this.Value.ToLower().Equals(RHS.ToLower()))
                    {
                        bResult = true;
                    }
                }
                else if (Operator.ToLower().Equals("contains"))
                {
                    //Perform a sub-string search
                    if (RHS.ToLower().Contains(this.Value.ToLower()))
                    {
                        bResult = true;
                    }
                }
            }
            return bResult;
        }
    }

    /// <summary>
    /// One network entry keyed by its ID attribute, the home network number that every ApnXMLFile
    /// lookup compares with Equals, which is exact and case-sensitive. The flag and type settings
    /// stay raw strings and are read through the helper methods below.
    /// </summary>
    public class APNNetwork
    {
        [XmlAttribute("ID")]
        public string HomeNetworkNumber { get; set; }

        [XmlAttribute("AllowRoaming")]
        public string AllowRoaming { get; set; }

        [XmlAttribute("IsPrivate")]
        public string IsPrivate { get; set; }

        [XmlAttribute("UseSydeTixCredentials")]
        public string UseSydeTixCredentialsSetting { get; set; }

        [XmlAttribute("PDPType")]
        public string PDPTypeSetting { get; set; }

        [XmlAttribute("AuthType")]
        public string AuthTypeSetting { get; set; }

        [XmlElement("APNOVERRIDE")]
        public APNOVERRIDE ApnOverRide { get; set; }

        /// <summary>
        /// Preferred roaming networks read by GetPreferredRoamingNetworks; a null or empty list
        /// makes that lookup skip this entry and keep searching.
        /// </summary>
        [XmlArray("PRNS"), XmlArrayItem("PRN", typeof(PRN))]
        public ArrayList RoamingNetworks { get; set; }

        /// <summary>
        /// When present and credentials are enabled, GetDirectoryDetails copies its Prefix and
        /// Suffix out, turning null into an empty string.
        /// </summary>
        [XmlElement("AuthRouting")]
        public AuthRouting AuthRouting { get; set; }

        /// <summary>
        /// True only for the value "yes" in any letter case; a missing attribute, "no" or "true"
        /// all give false.
        /// </summary>
        public bool UseSydeTixCredentials()
        {
            bool bResult = false;

            if (!string.IsNullOrEmpty(UseSydeTixCredentialsSetting) && (UseSydeTixCredentialsSetting.ToLower().Equals("yes")))
            {
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Same "yes"-only rule as UseSydeTixCredentials, applied to the IsPrivate attribute.
        /// </summary>
        public bool IsPrivateAPN()
        {
            bool bResult = false;

            if (!string.IsNullOrEmpty(IsPrivate) && (IsPrivate.ToLower().Equals("yes")))
            {
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Case-insensitive map: "chap" to CHAP and "pap" to PAP; a missing or other value gives
        /// None.
        /// </summary>
        public EnumMBAuthType GetAuthType()
        {
            EnumMBAuthType authType = EnumMBAuthType.None;

            if (!string.IsNullOrEmpty(AuthTypeSetting))
            {
                if (AuthTypeSetting.ToLower().Equals("chap"))
                {
                    authType = EnumMBAuthType.CHAP;
                }

                if (AuthTypeSetting.ToLower().Equals("pap"))
                {
                    authType = EnumMBAuthType.PAP;
                }
            }

            return authType;
        }

        /// <summary>
        /// Case-insensitive map: "ppp" to PPP and "ip" to IP; a missing or other value gives
        /// UNKNOWN.
        /// </summary>
        public EnumMBPDPType GetPDPType()
        {
            EnumMBPDPType pdpType = EnumMBPDPType.UNKNOWN;

            if (!string.IsNullOrEmpty(PDPTypeSetting))
            {
                if (PDPTypeSetting.ToLower().Equals("ppp"))
                {
                    pdpType = EnumMBPDPType.PPP;
                }
                else if (PDPTypeSetting.ToLower().Equals("ip"))
                {
                    pdpType = EnumMBPDPType.IP;
                }
            }

            return pdpType;
        }
    }

    /// <summary>
    /// A preferred roaming network. With the HEN filter, GetPreferredRoamingNetworks keeps it only
    /// when HEN reads "yes" in any case; an entry without NetworkNumber is always ignored.
    /// </summary>
    public class PRN
    {
        [XmlElement("HEN")]
        public string HEN { get; set; }

        [XmlAttribute("NetworkNumber")]
        public string NetworkNumber { get; set; }
    }

    /// <summary>
    /// Fixed connection settings for a network. GetAPNOverride copies them into an
    /// ApnNetworkEntryStruct, and FillAdditionalConnectionAttributes reads only Country.
    /// </summary>
    public class APNOVERRIDE
    {
        [XmlElement("Country")]
        public string Country { get; set; }

        [XmlElement("NetworkName")]
        public string NetworkName { get; set; }

        [XmlElement("APN")]
        public string APN { get; set; }

        [XmlElement("Username")]
        public string Username { get; set; }

        [XmlElement("Password")]
        public string Password { get; set; }

        [XmlElement("IPAddress")]
        public string IPAddress { get; set; }

        [XmlElement("DNS")]
        public DNS DNSAddresses { get; set; }

        [XmlElement("QoS")]
        public string QoS { get; set; }

        [XmlElement("Domain")]
        public string Domain { get; set; }

        [XmlElement("DialString")]
        public string DialString { get; set; }
    }

    /// <summary>
    /// Optional DNS pair; each address that is present must parse as an IP address when
    /// GetAPNOverride reads it.
    /// </summary>
    public class DNS
    {
        [XmlElement("DNS1")]
        public string DNS1 { get; set; }

        [XmlElement("DNS2")]
        public string DNS2 { get; set; }
    }

    /// <summary>
    /// Strings that GetDirectoryDetails hands back as authPrefix and authSuffix.
    /// </summary>
    public class AuthRouting
    {
        [XmlAttribute("Prefix")]
        public string Prefix { get; set; }

        [XmlAttribute("Suffix")]
        public string Suffix { get; set; }
    }

    /// <summary>
    /// Thrown by GetAPNOverride when a matching override has no country, network name or APN.
    /// </summary>
    class ApnNetworkNotFoundException : Exception
    {
        public ApnNetworkNotFoundException(string msg)
            : base(msg)
        {
        }
    }

    /// <summary>
    /// Thrown by the ApnXMLFile constructor when the path is null or empty.
    /// </summary>
    class ApnFileNotFoundException : Exception
    {
        public ApnFileNotFoundException(string msg)
            : base(msg)
        {
        }
    }

    /// <summary>
    /// Live values of the current network that EvaluateDisplayRule matches against rules and
    /// substitutes into the chosen format.
    /// </summary>
    class ApnNetworkDisplayParams
    {
        public bool IsCDMA {get; set;}
        public string NetworkName {get; set;}
        public string BearerType {get; set;}
        public string NetNumber {get; set;}
        public string APN {get; set;}
    }


    /// <summary>
    /// Owns the loaded APN data for one file path, plus the account name, directory ID and
    /// directory icon given at construction. Lookups read under _syncLock, and watcher events
    /// replace or clear the data under the same lock.
    /// </summary>
    class ApnXMLFile
    {
        /// <summary>
        /// Null until a load succeeds and again after the file is deleted. Every lookup checks it
        /// and returns its empty, default or false result while it is null.
        /// </summary>
        APNDB _apnlist = null;
        /// <summary>
        /// Guards _apnlist against watcher callbacks, which arrive on other threads than the
        /// callers of the lookups.
        /// </summary>
        object _syncLock;
        /// <summary>
        /// Watches only creation and deletion of the one file named by _filename.
        /// </summary>
        FileSystemWatcher _configFileWatcher;
        string _filename;
        string _accountName;
        string _directoryID;
        string _directoryIcon;

        /// <summary>
        /// An empty path throws. A path to a missing file leaves _apnlist null until the file is
        /// created, and every lookup meanwhile returns its empty or false result.
        /// </summary>
        public ApnXMLFile(string apn_xml, string accountname, string directoryID, string directoryIcon)
        {
            // Created before the path check so the lock exists whatever happens afterwards.
            _syncLock = new object();

            if (!string.IsNullOrEmpty(apn_xml))
            {
                _filename = apn_xml;
                _accountName = accountname;
                _directoryID = directoryID;
                _directoryIcon = directoryIcon;
            }
            else
            {
                // Thrown before the watcher or the file is touched, so no object exists for an
                // empty path.
                throw new ApnFileNotFoundException(string.Format("renneVio APN file was not found ", new object[] { }));
            }

            // If the watcher cannot be set up, for example because the directory does not exist,
            // construction still succeeds. The data then loads only here and never follows later
            // creation or deletion of the file.
            try
            {
                InitFileWatchers();
            }
            catch (Exception)
            {
            }

            // Loads now if the file is already present; otherwise the Created handler loads it
            // later.
            if (File.Exists(_filename))
            {
                InitFile();
            }
        }

        private void InitFileWatchers()
        {
            // Watches the file's directory, narrowed by Filter to the file's own name.
            _configFileWatcher = new FileSystemWatcher(Path.GetDirectoryName(_filename));
            _configFileWatcher.Filter = Path.GetFileName(_filename);
            _configFileWatcher.Created +=new FileSystemEventHandler(ConfigFileWatcher_Created);
            _configFileWatcher.Deleted +=new FileSystemEventHandler(ConfigFileWatcher_Deleted);
            _configFileWatcher.EnableRaisingEvents = true;
        }

        private void ConfigFileWatcher_Created(object sender, FileSystemEventArgs e)
        {
            // Blocks the watcher's callback thread for three seconds before reading the new file.
            Thread.Sleep(3000);
            InitFile();
        }

        /// <summary>
        /// After a three-second wait, drops the data so lookups behave as if no file were loaded.
        /// </summary>
        private void ConfigFileWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            Thread.Sleep(3000);
            lock (_syncLock)
            {
                _apnlist = null;
            }
        }

        /// <summary>
        /// Parses the whole file into a new APNDB and swaps it in under the lock. Any failure while
        /// reading or parsing is caught, so _apnlist keeps its previous value: null at startup, or
        /// the last good load.
        /// </summary>
        private void InitFile()
        { 
            try
            {
                lock (_syncLock)
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(APNDB));
                    TextReader textReader = SecuredXML.ReadXMLWithReader(this._filename, SecuredXML.UnSecureOption.None);
                    // The assignment happens only after Deserialize returns, so a failed parse
                    // never leaves a half-built object in _apnlist.
                    _apnlist = (APNDB)deserializer.Deserialize(textReader);
                }    
            }
            catch (Exception ex)
            {
                string s = ex.Message;
            }
        }

        /// <summary>
        /// Returns true and sets translatedNetworkName only when a rule from the CDMA or GSM list
        /// matches and has a non-empty DisplayFormat. Otherwise it returns false with an empty
        /// name, including when apnParams is null or no file is loaded.
        /// </summary>
        public bool EvaluateDisplayRule(ApnNetworkDisplayParams apnParams, ref string translatedNetworkName)
        {
            translatedNetworkName = string.Empty;
            if (apnParams == null)
            {
                return false;
            }

            bool bResult = false;
            lock (_syncLock)
            {
                translatedNetworkName = string.Empty;

                if ((null != _apnlist) && (null != _apnlist.NetworkDisplayRules))
                {
                    // Starts empty, so a missing rule list for the chosen family makes the loop
                    // run zero times.
                    ArrayList displayRules = new ArrayList();

                    //determine the list of display rules to iterate through
                    if (apnParams.IsCDMA)
                    {
                        if (null != _apnlist.NetworkDisplayRules.CDMANetworkDisplayRules)
                        {
                            displayRules = _apnlist.NetworkDisplayRules.CDMANetworkDisplayRules;
                        }
                    }
                    else
                    {
                        if (null != _apnlist.NetworkDisplayRules.GSMNetworkDisplayRules)
                        {
                            displayRules = _apnlist.NetworkDisplayRules.GSMNetworkDisplayRules;
                        }
                    }

                    // Rules are tried in list order and the first full match wins. Each operand is
                    // checked only when both the rule has it and the input value is non-empty; a
                    // failing one skips to the next rule.
                    bool bRuleEvaluation = false;
                    foreach (DisplayRule displayRule in displayRules)
                    {
                        bRuleEvaluation = false;
                        //componentwise evaluation of display operands
                        if (!string.IsNullOrEmpty(apnParams.BearerType) && (null != displayRule.BearerType))
                        {
                            bRuleEvaluation = displayRule.BearerType.Evaluate(apnParams.BearerType);
                            if (!bRuleEvaluation)
                            {
                                continue;
                            }
                        }

                        if (!string.IsNullOrEmpty(apnParams.NetNumber) && (null != displayRule.NetNumber))
                        {
                            bRuleEvaluation = displayRule.NetNumber.Evaluate(apnParams.NetNumber);
                            if (!bRuleEvaluation)
                            {
                                continue;
                            }
                        }

                        if (!string.IsNullOrEmpty(apnParams.NetworkName) && (null != displayRule.NetworkName))
                        {
                            bRuleEvaluation = displayRule.NetworkName.Evaluate(apnParams.NetworkName);
                            if (!bRuleEvaluation)
                            {
                                continue;
                            }
                        }
                        // bRuleEvaluation is true only if at least one operand was actually
                        // evaluated and passed. A rule with no applicable operand is never chosen,
                        // and a matching rule with an empty DisplayFormat also falls through to
                        // the next rule.
                        if (bRuleEvaluation && (!string.IsNullOrEmpty(displayRule.DisplayFormat)))
                        {
                            translatedNetworkName = FormatDisplayedNetworkName(apnParams, displayRule.DisplayFormat);
                            bResult = true;
                            break;
                        }
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Replaces four tokens in a fixed order: NetworkNumber, APN, NetworkName, BearerType. Each
        /// step works on the previous result, and a missing value replaces its token with an empty
        /// string. Example: "$$var:NetworkName$$ ($$var:BearerType$$)" with NetworkName "Home" and
        /// BearerType "LTE" gives "Home (LTE)". A format with no tokens comes back unchanged.
        /// </summary>
        private string FormatDisplayedNetworkName(ApnNetworkDisplayParams displayParams, string displayFormat)
        {
            // Starts as the raw format, so the result is correct even when no token is present.
            string translatedNetworkName = displayFormat;

            //Replace Network number
            if (displayFormat.Contains("$$var:NetworkNumber$$"))
            {
                if (!string.IsNullOrEmpty(displayParams.NetNumber))
                {
                    translatedNetworkName = displayFormat.Replace("$$var:NetworkNumber$$", displayParams.NetNumber);
                    displayFormat = translatedNetworkName;
                }
                else
                {
                    translatedNetworkName = displayFormat.Replace("$$var:NetworkNumber$$", string.Empty);
                    displayFormat = translatedNetworkName;
                }
            }

            //Replace APN
            if (displayFormat.Contains("$$var:APN$$"))
            {
                if (!string.IsNullOrEmpty(displayParams.APN))
                {
                    translatedNetworkName = displayFormat.Replace("$$var:APN$$", displayParams.APN);
                    displayFormat = translatedNetworkName;
                }
                else
                {
                    translatedNetworkName = displayFormat.Replace("$$var:APN$$", string.Empty);
                    displayFormat = translatedNetworkName;
                }
            }

            //Replace Network Name
            if (displayFormat.Contains("$$var:NetworkName$$"))
            {
                if (!string.IsNullOrEmpty(displayParams.NetworkName))
                {
                    translatedNetworkName = displayFormat.Replace("$$var:NetworkName$$", displayParams.NetworkName);
                    displayFormat = translatedNetworkName;
                }
                else
                {
                    translatedNetworkName = displayFormat.Replace("$$var:NetworkName$$", string.Empty);
                    displayFormat = translatedNetworkName;
                }
            }

            //Replace BearerType
            if (displayFormat.Contains("$$var:BearerType$$"))
            {
                if (!string.IsNullOrEmpty(displayParams.BearerType))
                {
                    translatedNetworkName = displayFormat.Replace("$$var:BearerType$$", displayParams.BearerType); 
                    displayFormat = translatedNetworkName;
                }
                else
                {
                    translatedNetworkName = displayFormat.Replace("$$var:BearerType$$", string.Empty); 
                    displayFormat = translatedNetworkName;
                }
            }

            return translatedNetworkName;
        }

        /// <summary>
        /// Returns the distinct NetworkNumber values of the first matching network's PRN list, in
        /// file order. With the HEN filter, only PRNs whose HEN is "yes" are kept. The result is
        /// empty when nothing matches or no file is loaded.
        /// </summary>
        public List<string> GetPreferredRoamingNetworks(string homeNetworkNumber, ApnRoamingNetworkPreference filter)
        {
            List<string> roamingNetworks = new List<string>();
            lock (_syncLock)
            {
                // Stays inside the lock while recursing below; C# lock is re-entrant for the same
                // thread, so the nested call does not block.
                if ((_apnlist != null) && (_apnlist.Networks != null) && (_apnlist.Networks.Count > 0))
                {
                    //find the node that matches this network
                    foreach (APNNetwork network in _apnlist.Networks)
                    {
                        if ((network.HomeNetworkNumber != null) && network.HomeNetworkNumber.Equals(homeNetworkNumber) 
                            && (network.RoamingNetworks != null) && (network.RoamingNetworks.Count > 0))
                        {
                            //found match
                            //get the preferred networks for this node

                            foreach(PRN prn in network.RoamingNetworks)
                            {
                                // PRNs without a NetworkNumber are skipped under either filter.
                                if (!String.IsNullOrEmpty(prn.NetworkNumber))
                                {
                                    if (filter == ApnRoamingNetworkPreference.HEN)
                                    {
                                        if ((prn.HEN != null) && (prn.HEN == null || (prn.HEN.ToLower().Equals("yes"))))
                                        {
                                            if (!roamingNetworks.Contains(prn.NetworkNumber))
                                            {
                                                roamingNetworks.Add(prn.NetworkNumber);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (!roamingNetworks.Contains(prn.NetworkNumber))
                                        {
                                            roamingNetworks.Add(prn.NetworkNumber);
                                        }
                                    }
                                }
                            }

                            // Returns as soon as one network matches. It can return an empty list
                            // when the filter removes every PRN, without trying the 5-character
                            // fallback.
                            return roamingNetworks;
                        }
                    }
                    //did not find a matching parent network, iterate the parent's parent network
                    if (homeNetworkNumber.Length == 6)
                    {
                        // Example: no entry for "310410" leads to one retry with "31041". A
                        // 5-character number does not recurse again, so there is at most one
                        // retry.
                        return this.GetPreferredRoamingNetworks(homeNetworkNumber.Substring(0, homeNetworkNumber.Length - 1), filter);
                    }
                }
            }
            return roamingNetworks;
        }

        /// <summary>
        /// The out values change only on a match, and directoryIcon is set for any match.
        /// Directory, account and auth routing are set only when UseSydeTixCredentials is yes.
        /// Unlike the other lookups, this one has no 6-to-5-digit fallback.
        /// </summary>
        public bool GetDirectoryDetails(string homeNetworkNumber, ref string directoryID, ref string accountName, ref string directoryIcon, ref string authPrefix, ref string authSuffix, ref bool isPrivateAPN)
        {
            // Only the first exact match is used; a miss leaves every ref argument untouched and
            // returns false.
            bool bResult = false; 

            lock (_syncLock)
            {
                if ((_apnlist != null) && (_apnlist.Networks != null) && (_apnlist.Networks.Count > 0))
                {
                    //find the node that matches this network
                    foreach (APNNetwork network in _apnlist.Networks)
                    {
                        if ((null != network.HomeNetworkNumber) && (network.HomeNetworkNumber.Equals(homeNetworkNumber)))
                        {
                            //found match
                            isPrivateAPN = network.IsPrivateAPN();

                            //get the attributes
                            //1. UseSydeTixCredentials - Y
                            if (network.UseSydeTixCredentials())
                            {
                                //2. Directory ID
                                directoryID = this._directoryID;

                                //3. Account Name
                                accountName = this._accountName;

                                // Without an AuthRouting element, authPrefix and authSuffix keep
                                // whatever the caller passed in.
                                if (null != network.AuthRouting)
                                {
                                    string prefix = network.AuthRouting.Prefix;
                                    string suffix = network.AuthRouting.Suffix;

                                    authPrefix = string.IsNullOrEmpty(prefix) ? string.Empty : prefix;
                                    authSuffix = string.IsNullOrEmpty(suffix) ? string.Empty : suffix;
                                }
                            }

                            //4. Directory Icon
                            directoryIcon = this._directoryIcon;

                            bResult = true;
                            return bResult;
                        }
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Fills the connection fields of apnDetails from the first network whose ID equals
        /// homeNetworkNumber. It returns true on a match and false when the number is empty, no
        /// file is loaded, or neither the number nor its 5-character fallback matches.
        /// </summary>
        public bool FillAdditionalConnectionAttributes(string homeNetworkNumber, ref ApnNetworkEntryStruct apnDetails)
        {
            lock (_syncLock)
            {
                if ((_apnlist != null) && !string.IsNullOrEmpty(homeNetworkNumber) && (_apnlist.Networks != null) && (_apnlist.Networks.Count > 0))
                {
                    //find the node that matches this network
                    foreach (APNNetwork network in _apnlist.Networks)
                    {
                        if ((null != network.HomeNetworkNumber) && network.HomeNetworkNumber.Equals(homeNetworkNumber))
                        {
                            // fill the 'additoinal' deatils which are not available in MBNetwork class

                            //1. Account Name
                            apnDetails.AccountName = _accountName;

                            //2. PDPType
                            apnDetails.PDPTypeSetting = network.GetPDPType();

                            //3. Authentication Type
                            apnDetails.AuthenticationType = network.GetAuthType();

                            //4. Use Sydetix Credentials
                            apnDetails.UseSydeTixCredentials = network.UseSydeTixCredentials();

                            //Get Country from the APN file, if not available from MBAdapter
                            if (string.IsNullOrEmpty(apnDetails.Country) && (null != network.ApnOverRide) && (!string.IsNullOrEmpty(network.ApnOverRide.Country)))
                            {
                                // Country from the file is used only when the caller's entry has
                                // none, so a country the caller already set is kept.
                                apnDetails.Country = network.ApnOverRide.Country;
                            }

                            return true;
                        }
                    }

                    //did not find a matching parent network, iterate the parent's parent network
                    if (homeNetworkNumber.Length == 6)
                    {
                        // Same 6-to-5-character fallback as GetPreferredRoamingNetworks;
                        // apnDetails is passed on by ref so the nested call fills the caller's
                        // entry.
                        return this.FillAdditionalConnectionAttributes(homeNetworkNumber.Substring(0, homeNetworkNumber.Length - 1), ref apnDetails);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds an entry from the first network with this exact number that has an APNOVERRIDE
        /// element; entries without one are skipped. With no such entry, the freshly constructed
        /// apnEntry is returned as is.
        /// </summary>
        public ApnNetworkEntryStruct GetAPNOverride(string networkNumber)
        {
            // This default is what the caller gets back when no network in the file matches.
            ApnNetworkEntryStruct apnEntry = new ApnNetworkEntryStruct();
            lock (_syncLock)
            {
                string s;

                if ((_apnlist != null) && (_apnlist.Networks != null) && (_apnlist.Networks.Count > 0))
                {
                    //find the node that matches this network
                    foreach (APNNetwork network in _apnlist.Networks)
                    {
                        if (network.HomeNetworkNumber != null && network.HomeNetworkNumber.Equals(networkNumber) 
                            && network.ApnOverRide != null)
                        {
                            //use this override to populate the entry

                            //1. Network Number
                            apnEntry.NetworkNumber = networkNumber;
                            
                            //2. Country
                            apnEntry.Country = string.Empty;
                            if (!string.IsNullOrEmpty(network.ApnOverRide.Country))
                            {
                                apnEntry.Country = network.ApnOverRide.Country;
                            }

                            //3. Network Name
                            apnEntry.NetworkName = string.Empty;
                            if (!string.IsNullOrEmpty(network.ApnOverRide.NetworkName))
                            {
                                apnEntry.NetworkName = network.ApnOverRide.NetworkName;
                            }

                            //4. APN
                            apnEntry.APN = string.Empty;
                            if (!string.IsNullOrEmpty(network.ApnOverRide.APN))
                            {
                                apnEntry.APN = network.ApnOverRide.APN;
                            }
                            // An override with no country, name or APN counts as no network and
                            // throws instead of returning a blank entry. The later fields are then
                            // never read.
                            if (string.IsNullOrEmpty(apnEntry.Country) && string.IsNullOrEmpty(apnEntry.NetworkName) && string.IsNullOrEmpty(apnEntry.APN))
                            {
                                throw new ApnNetworkNotFoundException(string.Format("Network {0} was not found.", networkNumber));
                            }

                            //5. Username
                            apnEntry.UserName = string.Empty; 
                            if (!string.IsNullOrEmpty(network.ApnOverRide.Username))
                            {
                                apnEntry.UserName = network.ApnOverRide.Username;
                            }

                            //6. Password
                            apnEntry.Password = string.Empty; 
                            if (!string.IsNullOrEmpty(network.ApnOverRide.Password))
                            {
                                apnEntry.Password = network.ApnOverRide.Password;
                            }

                            //7. IPAddress
                            apnEntry.IPAddress = apnEntry.DNS1 = apnEntry.DNS2 = IPAddress.Parse("0.0.0.0");
                            s = network.ApnOverRide.IPAddress;
                            if (!string.IsNullOrEmpty(s))
                            {
                                apnEntry.IPAddress = IPAddress.Parse(s);
                            }

                            //8. DNS
                            if (network.ApnOverRide.DNSAddresses != null)
                            {
                                s = network.ApnOverRide.DNSAddresses.DNS1; 
                                if (!string.IsNullOrEmpty(s))
                                {
                                    apnEntry.DNS1 = IPAddress.Parse(s);
                                }
                                s = network.ApnOverRide.DNSAddresses.DNS2;
                                if (!string.IsNullOrEmpty(s))
                                {
                                    apnEntry.DNS2 = IPAddress.Parse(s);
                                }
                            }

                            //9. QOS
                            apnEntry.QOS = 0;

                            //10. Domain
                            apnEntry.Domain = string.Empty;
                            if (!string.IsNullOrEmpty(network.ApnOverRide.Domain))
                            {
                                apnEntry.Domain = network.ApnOverRide.Domain; 
                            }

                            //11. DialString
                            apnEntry.DialString = string.Empty;
                            if (!string.IsNullOrEmpty(network.ApnOverRide.DialString))
                            {
                                apnEntry.DialString = network.ApnOverRide.DialString;
                            }

                            //12. Username Type
                            apnEntry.UserNameType = ApnUserNameType.NOT_DEFINED;

                            //13. Password Type
                            apnEntry.PasswordType = ApnPasswordType.NOT_DEFINED;

                            // Stops at the first usable override even if later entries share the
                            // number.
                            break;
                        }
                    }
                }
            }
            return apnEntry;
        }
        
    }
}
