using System;
using System.Collections.Generic;

using sydeTix.Constants;

namespace sydeTix.MobilityServiceDataAccess
{
    /// <summary>
    /// Encapsulates the attributes of a provider from NEP files
    /// </summary>
    public class NepInfo
    {
        private int  _nepID;
        private string	_dirID;           
        private string	_networkName;     
        private EnumMediaType	_mediaType;       
        private int	_dirPriority;     
        private string	_dirAccount;      
        private int		_keyindex;        
        private string	_keyvalue;        
        private bool	    _iseelEnabled;    
        private string	_authMethod;      
        private string	_prefix;          
        private string	_suffix;          
        private int		_security;
        private int		_dirBroadcast;
        private string	_dirIcon;
        private string	_dirAuthFormat;
        private string	_dirLocalContentURL;
        private int		_INPR;

        /// <summary>
        /// Nep Constructor
        /// </summary>
        /// <param name="nepID"></param>
        /// <param name="dirID"></param>
        /// <param name="networkName"></param>
        /// <param name="mediaType"></param>
        /// <param name="dirPriority"></param>
        /// <param name="dirAccount"></param>
        /// <param name="keyindex"></param>
        /// <param name="keyvalue"></param>
        /// <param name="iseelEnabled"></param>
        /// <param name="authMethod"></param>
        /// <param name="prefix"></param>
        /// <param name="suffix"></param>
        /// <param name="dirSecurity"></param>
        /// <param name="dirBroadcast"></param>
        /// <param name="dirIcon"></param>
        /// <param name="dirAuthFormat"></param>
        /// <param name="dirLocalContentURL"></param>
        /// <param name="dirINPR"></param>
        public NepInfo(
            int nepID,
            string dirID,
            string networkName,
            EnumMediaType mediaType,
            int dirPriority,
            string dirAccount,
            int keyindex,
            string keyvalue,
            bool iseelEnabled,
            string authMethod,
            string prefix,
            string suffix,
            int dirSecurity,
            int dirBroadcast,
            string dirIcon,
            string dirAuthFormat, 
            string dirLocalContentURL,
            int dirINPR)
        {
            this._nepID              =  nepID;        
            this._dirID              =  dirID;        
            this._networkName        =  networkName;  
            this._mediaType          =  mediaType;    
            this._dirPriority        =  dirPriority;  
            this._dirAccount         =  dirAccount;   
            this._keyindex           =  keyindex;     
            this._keyvalue           =  keyvalue;     
            this._iseelEnabled       =  iseelEnabled; 
            this._authMethod         =  authMethod;   
            this._prefix             =  prefix;       
            this._suffix             =  suffix;       
            this._security           =  dirSecurity;
            this._dirBroadcast       =  dirBroadcast;  
            this._dirIcon            =  dirIcon;
            this._dirAuthFormat      =  dirAuthFormat;
            this._dirLocalContentURL =	dirLocalContentURL;

            this._INPR				 =	dirINPR;
        }


        /// <summary>
        /// The unique id of the provider
        /// </summary>
        /// <value></value>
        public int NepID
        {
            get
            {
                return this._nepID;
            }
        }

        /// <summary>
        /// The directory id of the provider
        /// </summary>
        /// <value></value>
        public string DirID
        {
            get
            {
                return this._dirID;
            }
        }

        /// <summary>
        /// The network name of the provider
        /// </summary>
        /// <value></value>
        public string DirNetworkName
        {
            get
            {
                return this._networkName;
            }
        }
        
        /// <summary>
        /// Gets the directory account.
        /// </summary>
        /// <value>The directory account.</value>
        public string DirAccount
        {
            get
            {
                return _dirAccount;
            }
        }

        /// <summary>
        /// Key index
        /// </summary>
        /// <value></value>
        public int DirKeyIndex
        {
            get
            {
                return this._keyindex;
            }
        }

        /// <summary>
        /// Key value
        /// </summary>
        /// <value></value>
        public string DirKeyValue
        {
            get
            {
                return this._keyvalue;
            }
        }

        /// <summary>
        /// Whether ISeel is enabled
        /// </summary>
        /// <value></value>
        public bool DirISeelEnabled
        {
            get
            {
                return this._iseelEnabled;
            }
        }

        /// <summary>
        /// Authentication method 
        /// </summary>
        /// <value></value>
        public string DirAuthMethod
        {
            get
            {
                return this._authMethod;
            }
        }

        /// <summary>
        /// Prefix
        /// </summary>
        /// <value></value>
        public string DirPrefix
        {
            get
            {
                return this._prefix;
            }
        }

        /// <summary>
        /// Suffix
        /// </summary>
        /// <value></value>
        public string DirSuffix
        {
            get
            {
                return this._suffix;
            }
        }

        /// <summary>
        /// Security
        /// </summary>
        /// <value></value>
        public int DirSecurity
        {
            get
            {
                return this._security;
            }
        }

        /// <summary>
        /// Gets the directory priority.
        /// </summary>
        /// <value>The directory priority.</value>
        public int DirectoryPriority
        {
            get
            {
                return _dirPriority;
            }
        }

        /// <summary>
        /// Gets the dir broadcast.
        /// </summary>
        /// <value>The dir broadcast.</value>
        public int DirBroadcast
        {
            get
            {
                return _dirBroadcast;
            }
        }

        /// <summary>
        /// Gets the dir icon.
        /// </summary>
        /// <value>The dir icon.</value>
        public string DirIcon
        {
            get
            {
                return _dirIcon;
            }
        }

        /// <summary>
        /// Gets the dir auth format.
        /// </summary>
        /// <value>The dir auth format.</value>
        public string DirAuthFormat
        {
            get
            {
                return _dirAuthFormat;
            }
        }

        /// <summary>
        /// Gets the directory key a composition of nep attributes, .
        /// </summary>
        /// <value>The directory key.</value>
        public string DirectoryKey
        {
            get
            {
                // The key concatenates the fields with no separators, so different field values
                // can give the same key, for example account "a1" with index 2 and account "a"
                // with index 12. A bool adds "True" or "False", and a null string adds nothing.
                return this._dirAccount + Convert.ToString ( this._keyindex ) + this._keyvalue + this._iseelEnabled + this._authMethod +
                    this._prefix + this._suffix + this._INPR;
            }
        }

        /// <summary>
        /// Identification keys - composition of nepID, networkName and media
        /// </summary>
        /// <value></value>
        public string Key
        {
            get
            {
                // The nep id, network name and media text are joined with no separator, so the key
                // is only unique while these parts cannot run into each other.
                return Convert.ToString(this._nepID) + Convert.ToString(this._networkName) + Convert.ToString(this._mediaType);
            }
        }

        /// <summary>
        /// Gets the local content URL.
        /// </summary>
        /// <value>The NEP's local content URL.</value>
        public string DirLocalContentURL
        {
            get
            {
                return _dirLocalContentURL;
            }
        }

        /// <summary>
        /// MediaType
        /// </summary>
        /// <value></value>
        public EnumMediaType MediaType
        {
            get
            {
                return this._mediaType;
            }
        }

        /// <summary>
        /// Gets the directory INPR.
        /// </summary>
        /// <value>The directory INPR.</value>
        public int DirINPR
        {
            get
            {
                return _INPR;
            }
        }
    }

    /// <summary>
    /// Dictionary of Nep's
    /// </summary>
    public class NepDictionary : Dictionary<string, NepInfo>
    {
        /// <summary>
        /// Gets the matching neps.
        /// </summary>
        /// <param name="networkName">Name of the network.</param>
        /// <param name="mediaType">Type of the media.</param>
        /// <returns></returns>
        public List<NepInfo> GetMatchingNeps(string networkName, EnumMediaType mediaType)
        {
            // Returns null, not an empty list, when the dictionary is empty; with entries but no
            // match it returns an empty list.
            List<NepInfo> nepInfoList = null;

            List<string> keyList = new List<string>(this.Keys);

            if (keyList != null && keyList.Count > 0)
            {
                nepInfoList = new List<NepInfo>();

                NepInfo nepInfo;

                foreach (string key in keyList)
                {
                    nepInfo = null;

                    if (this.TryGetValue(key, out nepInfo))
                    {
                        // Network names are compared exactly and are case-sensitive.
                        if ((nepInfo.DirNetworkName == networkName) && (mediaType == nepInfo.MediaType))
                        {
                            nepInfoList.Add(nepInfo);
                        }
                    }
                }
            }

            return nepInfoList;
        }
    }
}
