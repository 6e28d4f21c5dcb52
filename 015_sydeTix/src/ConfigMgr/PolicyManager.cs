/*
 * Reads the admin policy files listed in ConfigManager's PolicyDictionary into memory and serves
 * the policies in several filtered views, adding user-defined policies that come from
 * UserDefinedUsagePolicy. Initialize or ReInitialize must run first; the getters return empty
 * results until Initialized is true. The classes after PolicyManager describe how usage limits,
 * billing cycles and warnings appear in the admin XML files, so that XmlSerializer can read them.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.EngineConfigData;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;

namespace sydeTix.ConfigMgr
{
    class PolicyManager
    {
        /// <summary>
        /// Holds one deserialized CMPolicy for each file that loaded successfully; Initialize adds
        /// to it and does not clear it.
        /// </summary>
        private ArrayList _cmPolicyList = new ArrayList();
        private static readonly AppLog _log = new AppLog("", true);


        public PolicyManager()
        {
           
        }

        #region EngineOperations

        /// <summary>
        /// Initialized takes the value returned by LoadPolicyFiles.
        /// </summary>
        public bool Initialize()
        {
            Initialized = LoadPolicyFiles();
            return Initialized;
        }

        //refresh the memory object from file.
        public void ReInitialize()
        {
            // The list is cleared before loading again so that the policies from a previous load
            // are not kept twice.
            try
            {
                //clear the policy list
                if(_cmPolicyList != null)
                {
                    _cmPolicyList.Clear();
                }

                //re-initialize List
                Initialize();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }


        /// <summary>
        /// A file that is missing, or whose entry is null, is skipped. A file that fails to load is
        /// logged and also skipped. The method returns true in every case, so Initialized becomes
        /// true even if no file loaded.
        /// </summary>
        private bool LoadPolicyFiles()
        {
            bool status = true;

            foreach (KeyValuePair<int, PolicyProperties> pair in ConfigManager.ConfigManagerInstance.PolicyDictionary)
            {
                try
                {
                    if (pair.Value != null)
                    {
                        XmlSerializer deserializer = new XmlSerializer(typeof(CMPolicy));

                        if (File.Exists(pair.Value.File))
                        {
                            TextReader reader = SecuredXML.ReadXMLWithReader(pair.Value.File, SecuredXML.UnSecureOption.None);

                            CMPolicy policy = (CMPolicy)deserializer.Deserialize(reader);

                            // Files are added in the order the dictionary enumerates them, and
                            // that order carries through to every policy list built below.
                            _cmPolicyList.Add(policy);
                        }
                    }
                }
                catch (Exception e)
                {
                    //this is an error but doesnt necessiate a failure to continue working on the other Policy files.
                    _log.Error("Failed to load policy congifuration file - <{0}>, with Exception - <{1}>", pair.Value.File, e.Message);
                }
            }

            return status;
        }

        #endregion

        #region Properties

        public bool Initialized { get; set; }
        #endregion


        #region PolicyGetOperations

        /// <summary>
        /// Returns true whenever Initialized is set, even if both lists come back empty; the
        /// outputs stay null when not initialized.
        /// </summary>
        public bool GetAllPolicies(out Collection<Policy> adminPolicyList, out Collection<Policy> userPolicyList)
        {
            adminPolicyList = null;
            userPolicyList = null;
            
            if(Initialized)
            {
                GetAdminPolicies(out adminPolicyList);

                GetUserDefinedPolicies(out userPolicyList);

                return true;
            }

            return false;

        }

        
        /// <summary>
        /// Returns true if at least one loaded file has a Policy array, even one with only null
        /// entries; null entries are left out of the list.
        /// </summary>
        public bool GetAdminPolicies(out Collection<Policy> adminPolicyList)
        {
            bool status = false;

            adminPolicyList = new Collection<Policy>();
            if (Initialized)
            {
                foreach (CMPolicy cmPolicy in _cmPolicyList)
                {
                    //create the generic list.
                    if (cmPolicy.Policy != null)
                    {
                        status = true;

                        foreach (Policy element in cmPolicy.Policy)
                        {
                            if (element != null)
                            {
                                adminPolicyList.Add(element);
                            }

                        }
                    }
                }                
            }
            return status;
        }

        /// <summary>
        /// Not gated on Initialized; returns true only when the user-defined source reports at
        /// least one policy.
        /// </summary>
        private bool GetUserDefinedPolicies(out Collection<Policy> userPolicyList)
        {
            bool status = false;

            userPolicyList = new Collection<Policy>();

            // Get user defined policies
            IUsagePolicy usagePolicy = new UserDefinedUsagePolicy();
            usagePolicy.GetConfiguredPolicies(out userPolicyList);


            // Append the user defined policies to admin defined in the PolicyList
            if (null != userPolicyList && userPolicyList.Count > 0)
            {
                status = true;
            }

            return status;
        }
         
        /// <summary>
        /// Admin policies come first and user-defined policies follow. The result depends only on
        /// the admin files: for example, if two user PostConnect policies match but no admin file
        /// has a Policy array, the list holds two entries and the method returns false.
        /// </summary>
        public bool GetPoliciesByEventType(EventType eventType, out Collection<Policy> policyList)
        {
            bool status = false;

            policyList = new Collection<Policy>();
            if (Initialized)
            {
                foreach (CMPolicy cmPolicy in _cmPolicyList)
                {
                    //create the generic list.
                    if (cmPolicy.Policy != null)
                    {
                        status = true;

                        foreach(Policy element in cmPolicy.Policy)
                        {
                            if(element != null && element.Event == eventType)
                            {
                                policyList.Add(element);
                            }
                        }

                    }
                }

                
                // Get user defined policies
                Collection<Policy> userPolicyList = new Collection<Policy>();
                
                // User-defined policies are fetched again on each call and filtered by the same
                // event type as the admin policies.
                IUsagePolicy usagePolicy = new UserDefinedUsagePolicy();
                usagePolicy.GetConfiguredPolicies(out userPolicyList);


                // Append the user defined policies to admin defined in the PolicyList
                if (null != userPolicyList && userPolicyList.Count > 0)
                {
                    foreach (Policy element in userPolicyList)
                    {
                        if (null != element && element.Event == eventType)
                        {
                            policyList.Add(element);
                        }
                    }
                }
            }

            return status;
        }

        /// <summary>
        /// Joins the timeout policies of every loaded file in load order; returns true if any file
        /// has at least one.
        /// </summary>
        public bool GetTimeoutPolicies(out List<Timeout> timeoutPolicyList)
        {
            bool status = false;

            timeoutPolicyList = new List<Timeout>();

            if (Initialized)
            {
                foreach (CMPolicy cmPolicy in _cmPolicyList)
                {
                    //create the generic list.
                    if (cmPolicy.TimeoutPolicy != null && cmPolicy.TimeoutPolicy.Length > 0)
                    {
                        timeoutPolicyList.AddRange(cmPolicy.TimeoutPolicy);
                        status = true;
                    }
                }
            }

            return status;
        }
        #endregion
    }

    /// <summary>
    /// This class maps to the Admin policy files
    /// </summary>
    public class UsageLimits
    {

        /// <summary>
        /// Each repeated UsageLimit element in the XML becomes one entry of this array.
        /// </summary>
        private UsageLimit[] _usageLimitField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("UsageLimit")]
        public UsageLimit[] UsageLimitConfig
        {
            get
            {
                return _usageLimitField;
            }
            set
            {
                this._usageLimitField = value;
            }
        }
    }

    /// <summary>
    /// This class maps to the Admin usage policy files.
    /// </summary>
    public class UsageLimit
    {
        
        /// <summary>
        /// The ID is read from the ID attribute of a UsageLimit element; the other fields map to
        /// its child elements of the same names.
        /// </summary>
        private string _usageLimitId;
        private BillingCycle _billingCycle;
        private Block _block;
        private PostBlockWarning _postBlockWarning;
        private HighUsage _highUsage;
        private Warning _firstWarning;
        private Warning _incrementalWarning;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttribute("ID")]
        public string ID
        {
            get { return this._usageLimitId; }
            set { this._usageLimitId = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElement("BillingCycle")]
        public BillingCycle BillingCycleConfig
        {
            get { return this._billingCycle; }
            set { this._billingCycle = value; }
        }

        /// <summary>
        /// FirstWarning and IncrementalWarning are separate elements but share the Warning type.
        /// </summary>
        [System.Xml.Serialization.XmlElement("FirstWarning")]
        public Warning FirstWarning
        {
            get { return this._firstWarning; }
            set { this._firstWarning = value; }
        }

        [System.Xml.Serialization.XmlElement("IncrementalWarning")]
        public Warning IncrementalWarning
        {
            get { return this._incrementalWarning; }
            set { this._incrementalWarning = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElement("Block")]
        public Block BlockConfig
        {
            get { return this._block; }
            set { this._block = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElement("PostBlockWarning")]
        public PostBlockWarning PostBlockWarningConfig
        {
            get { return this._postBlockWarning; }
            set { this._postBlockWarning = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElement("HighUsage")]
        public HighUsage HighUsageConfig
        {
            get { return this._highUsage; }
            set { this._highUsage = value; }
        }
    }

    /// <summary>
    /// This class maps to the Admin policy billing cycle.
    /// </summary>
    public class BillingCycle
    {
        
        #region Private Variables

        /// <summary>
        /// Length, Unit and Day are kept as the raw attribute text, and no numeric checks happen
        /// here.
        /// </summary>
        private string _length;
        private string _unit;
        private string _day;

        #endregion

        /// <remarks/>
        [System.Xml.Serialization.XmlAttribute("Length")]
        public string Length
        {
            get { return this._length; }
            set { this._length = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttribute("Unit")]
        public string Unit
        {
            get { return this._unit; }
            set { this._unit = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttribute("Day")]
        public string Day
        {
            get { return this._day; }
            set { this._day = value; }
        }
    }



    /// <summary>
    /// This class maps to the Admin policy Warning element.
    /// </summary>

    public class Warning
    {
        
        #region Private Variables

        /// <summary>
        /// Limit and Unit are raw attribute text, and UserMessage and Audit come from child
        /// elements; each stays null when its element or attribute is absent.
        /// </summary>
        private string _limit;
        private string _unit;
        private UserMessage _userMessage;
        private Audit _audit;

        #endregion

        #region Properties

        /// <remarks/>
        [System.Xml.Serialization.XmlAttribute("Limit")]
        public string Limit
        {
            get { return this._limit; }
            set { this._limit = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttribute("Unit")]
        public string Unit
        {
            get { return this._unit; }
            set { this._unit = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElement("UserMessage")]
        public UserMessage UserMsg
        {
            get { return this._userMessage; }
            set { this._userMessage = value; }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElement("Audit")]
        public Audit SendAudit
        {
            get { return this._audit; }
            set { this._audit = value; }
        }

        #endregion
    }



}
