/*
 * Runs venue discovery through one shared instance. Initialize reads CorpNetworkDetection.xml from
 * the active profile folder, passes the Resources section to ResourceManager and builds one Venue
 * per Venue element. DiscoverVenue then tries those venues in file order for a single adapter and
 * stops at the first match. Initialize, UnInitialize and DiscoverVenue take the same static lock
 * and share the initialization flag, so discovery returns ERROR_INITIALIZATION_NOT_DONE until
 * Initialize succeeds. Reload chains UnInitialize and Initialize, and DiscoverCorporateVenue
 * repeats the search over every interface on the machine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.Shared.VenueDiscovery
{
    //******************************************
    //                VENUE Manager 
    //******************************************
    //
    // Ths class is responsible for loading different resources and venues
    //

    public class VenueManager
    {
        /////////////////////
        // Private Members //
        /////////////////////
        private const string _VENUEDISCOVERY_RESOURCES = "/CorpNetworkDetection/Resources";
        /// <summary>
        /// Absolute path from the root of the blob that GetVenueDiscoveryBlob returns; it selects
        /// only the first Venue, and the parse walks its siblings from there.
        /// </summary>
        private const string _VENUEDISCOVERY_VENUES = "/CorpNetworkDetection/Venues/Venue";

        /// <summary>
        /// The leading backslash is appended straight onto the active profile path.
        /// </summary>
        private const string _NETWORK_DETECTION_FILENAME = "\\CorpNetworkDetection.xml";
        /// <summary>
        /// The double slash finds a CorpNetworkDetection element at any depth; only the first is
        /// used.
        /// </summary>
        private const string _VENUEDISCOVERY_ROOT = "//CorpNetworkDetection";

        //Constants for different adapter types
        public const string EthernetAdapter = "Ethernet";
        /// <summary>
        /// These names are lowercased before lookup, so "WIRELESS" becomes "wireless" and matches
        /// only an adapterType attribute written in lowercase.
        /// </summary>
        public const string WIFIAdapter = "WIRELESS";
        public const string MDAdapter = "3G";
        public const string WiMaxAdapter = "WiMax";
        public const string ModemAdapter = "Modem";

        // VenueManager members
        private static readonly object _venueManagerLock = new object();
        /// <summary>
        /// Created once, when the class is first used; the private constructor prevents any other
        /// instance.
        /// </summary>
        private static readonly VenueManager _instance = new VenueManager();

        // Members variables related to VENUES
        private string _venueDisplay = String.Empty;

        // List of VENUES
        private List<Venue> _venueList;

        // Initialization flag
        private bool _initializationDone;

        // Logger
        private readonly IAppLog _log = new AppLog(LogCategory.TYPE_VENUE, true);
        private readonly TSLogger _tsLog = new TSLogger();

        /// <summary>
        /// Default Constructor
        /// </summary>
        private VenueManager()
        {
        }

        /// <summary>
        /// Converts an adapter type struct enumeration value to string format
        /// </summary>
        /// <param name="adapterType"></param>
        /// <returns></returns>
        private string AdapterType2String(EnumMediaType adapterType)
        {
            string tempAdapterType;
            switch (adapterType)
            {
                case EnumMediaType.Ethernet:
                    tempAdapterType = EthernetAdapter;
                    break;
                case EnumMediaType.MobileData:
                    tempAdapterType = MDAdapter;
                    break;
                case EnumMediaType.Dial:
                    tempAdapterType = ModemAdapter;
                    break;
                case EnumMediaType.WiMax:
                    tempAdapterType = WiMaxAdapter;
                    break;
                case EnumMediaType.WiFi:
                    tempAdapterType = WIFIAdapter;
                    break;

                // Any other media type yields an empty string, which DiscoverVenue rejects with
                // ERROR_NULL_OR_INVALID_INPUT_DATA.
                default:
                    tempAdapterType = "";
                    break;
            }
            return tempAdapterType;
        }

        /// <summary>
        /// Converts a framework network interface type to the adapter constants above
        /// </summary>
        private static string InterfaceType2String(NetworkInterfaceType interfaceType)
        {
            switch (interfaceType)
            {
                case NetworkInterfaceType.Wireless80211:
                    return WIFIAdapter;
                case NetworkInterfaceType.Wwanpp:
                case NetworkInterfaceType.Wwanpp2:
                    return MDAdapter;
                case NetworkInterfaceType.Wman:
                    return WiMaxAdapter;
                case NetworkInterfaceType.GenericModem:
                    return ModemAdapter;
                // Ethernet needs no case of its own because its enum name "Ethernet" already
                // equals EthernetAdapter. A type such as Loopback passes as "Loopback", which
                // finds a rule only through "any" or a rule named after it.
                default:
                    return interfaceType.ToString();
            }
        }

        /// <summary>
        /// Singleton accessor for VenueManager
        /// </summary>
        public static VenueManager VenueManagerInstance
        {
            get
            {
                return _instance;
            }
        }

        //**********************************
        //  INITIALIZE
        //********************************** 

        /// <summary>
        /// Retrieves the corporate network detection blob from the active profile xml
        /// </summary>
        /// <returns>String format of the corporate network discovery xml</returns>
        private string GetVenueDiscoveryBlob()
        {
            // Returns an empty string when the file is missing, is not valid XML, or lacks a
            // CorpNetworkDetection element; Initialize treats all of these as
            // ERROR_NULL_OR_INVALID_INPUT_DATA.
            string xmlVenueDiscoveryNode = String.Empty;
            string activeProfilePath = ActivePath.GetActiveProfilePath();
            string corpNetDiscoveryXmlPath = activeProfilePath + _NETWORK_DETECTION_FILENAME;

            if (File.Exists(corpNetDiscoveryXmlPath) == false)
            {
                _log.Info("VenueManager: File {0} does not exist", new object[] { corpNetDiscoveryXmlPath });
                return String.Empty;
            }

            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc = SecuredXML.ReadXML(corpNetDiscoveryXmlPath, SecuredXML.UnSecureOption.None);
            }
            catch (XmlException)
            {
                return String.Empty;
            }
            catch (IOException)
            {
                // this can happen if the file is opened by another process
                xmlDoc = SecuredXML.ReadXML(corpNetDiscoveryXmlPath, SecuredXML.UnSecureOption.None);
            }

            try
            {
                //Load the configuration into the config xml structure
                XmlNode venueDiscovery = xmlDoc.SelectSingleNode(_VENUEDISCOVERY_ROOT);
                if (venueDiscovery != null)
                {
                    // OuterXml keeps the root element itself, so the absolute paths in
                    // parseVenueDiscoveryNode resolve against it.
                    xmlVenueDiscoveryNode = venueDiscovery.OuterXml;
                }
            }
            catch (Exception)
            {
                return String.Empty;
            }

            return xmlVenueDiscoveryNode;
        }


        /// <summary>
        /// Initializes the Venue manager with the corporate network xml blob
        /// </summary>
        /// <returns>Whether initialization succeed or failed</returns>
        public VENUE_DISCOVERY_RETURN_CODES Initialize()
        {
            String xmlVenueDiscoveryNode = String.Empty;
            VENUE_DISCOVERY_RETURN_CODES retCode;
            String venueDescriptionXml;

            try
            {
                retCode = VENUE_DISCOVERY_RETURN_CODES.FAILED;

                // do not do Initialization multiple times
                lock (_venueManagerLock)
                {

                    if (_initializationDone == true)
                    {
                        return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                    }

                    // Gets the corporate network detection blob from the active profile
                    xmlVenueDiscoveryNode = GetVenueDiscoveryBlob();

                    // Sanity check 
                    if (String.IsNullOrEmpty(xmlVenueDiscoveryNode))
                    {
                        _log.Info("VenueManager : invalid input params");
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                    }
                    


                    // A fresh list on every attempt drops venues left over from an earlier failed
                    // parse.
                    _venueList = new List<Venue>();

                    venueDescriptionXml = xmlVenueDiscoveryNode;
                    retCode = parseVenueDiscoveryNode(venueDescriptionXml);

                    if (retCode == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        // Only a full parse sets the flag. After a failure, discovery keeps
                        // returning ERROR_INITIALIZATION_NOT_DONE, even though ResourceManager may
                        // already hold the newly loaded resources.
                        _initializationDone = true;
                    }
                    else
                    {
                        _log.Info("VenueManager : Error in creating venue store");
                    }
                }
                return retCode;
            }
            catch (Exception Ex)
            {
                _log.Error("VenueManager : Exception {0}", new object[] { Ex.Message });
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }


        ///<summary>
        /// UnInitializes VenueManager
        /// </summary>
        public VENUE_DISCOVERY_RETURN_CODES UnInitialize()
        {
            // This is to ensure that we do not unitnialize the Mgr multiple times
            try
            {
                lock (_venueManagerLock)
                {
                    // Calling this when not initialized does nothing and still reports SUCCEEDED,
                    // so Reload works from either state.
                    if (_initializationDone != true)
                    {
                        return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                    }
                    _initializationDone = false;

                    // The resource store is torn down along with the venues; Initialize loads both
                    // again.
                    ResourceManager.ResourceManagerInstance.UnInitialize();

                    _venueList.Clear();
                }

                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception Ex)
            {
                _log.Error("VenueManager: Exception {0}", new object[] { Ex.Message });
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }

        /// <summary>
        /// Reload's the corporate network store with the current xml blob
        /// </summary>
        /// <returns>Whether reload succeed or failed</returns>
        public VENUE_DISCOVERY_RETURN_CODES Reload()
        {
            try
            {
                // Clearing the flag first keeps Initialize's already-done check from skipping the
                // file read.
                VENUE_DISCOVERY_RETURN_CODES retCode = UnInitialize();
                if (retCode != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                {
                    _log.Info("VenueManager: Uninitialization unsuccessful");
                    return retCode;
                }

                // The file is read again from the active profile path, so an edited file or
                // changed profile takes effect here.
                retCode = Initialize();

                return retCode;
            }
            catch (Exception Ex)
            {
                _log.Error("VenueManager: Exception {0}", new object[] { Ex.Message });
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }

        /// <summary>
        /// Parses the corporate network xml blob and initialized the venues
        /// </summary>
        /// <param name="xmlVenueDiscoveryNode">Corporate network XML in string format</param>
        /// <returns>Whether it succeeded or failed</returns>
        private VENUE_DISCOVERY_RETURN_CODES parseVenueDiscoveryNode(String xmlVenueDiscoveryNode)
        {
            try
            {
                XmlDocument venueDoc = new XmlDocument();
                venueDoc.XmlResolver = null;
                venueDoc.LoadXml(xmlVenueDiscoveryNode);

                XmlNode resourceNode = venueDoc.SelectSingleNode(_VENUEDISCOVERY_RESOURCES);
                // The Resources section is required and must contain some text; if it is missing
                // or empty, the parse fails before any venue is built.
                if (resourceNode != null && resourceNode.InnerText != String.Empty)
                {
                    // Resources are loaded before any Venue is built.
                    ResourceManager.ResourceManagerInstance.Reload(resourceNode.OuterXml);
                }
                else
                {
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                // No Venue element at all gives SUCCEEDED with an empty list; every later
                // discovery then returns FAILED.
                XmlNode venueNode = venueDoc.SelectSingleNode(_VENUEDISCOVERY_VENUES);
                while (venueNode != null)
                {
                    if (venueNode.NodeType != XmlNodeType.Element)
                    {
                        venueNode = venueNode.NextSibling;
                        continue;
                    }
                    // Every following sibling element is treated as a venue whatever its name. One
                    // with another name fails Venue.Initialize because its root is not Venue, and
                    // that code aborts the whole parse.
                    Venue venue = new Venue();
                    VENUE_DISCOVERY_RETURN_CODES retCode = venue.Initialize(venueNode.OuterXml);
                    if (retCode == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        _venueList.Add(venue);
                    }
                    else
                    {
                        _log.Info("VenueManager: Could not create venue object");
                        return retCode;
                    }
                    // NextSibling can also return comment or whitespace nodes, which are skipped
                    // above.
                    venueNode = venueNode.NextSibling;
                }


                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception Ex)
            {
                _log.Error("VenueManager: Exception {0}", new object[] { Ex.Message });
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }

        /// <summary>
        /// Full discovery for a media type, with localLookupOnly false, troubleshooting logging on,
        /// and verbose logging only when requested.
        /// </summary>
        public VENUE_DISCOVERY_RETURN_CODES DiscoverVenue(EnumMediaType adapterType, INETAdapterAddressProperties adapterProperties, string connectedNetwork, out string DisplayMessage, out string venueID, out string venueType, bool verboseMode = false)
        {
            return DiscoverVenue(AdapterType2String(adapterType), adapterProperties, connectedNetwork, false, false, out DisplayMessage, out venueID, out venueType, verboseMode);
        }

        /// <summary>
        /// Same as DiscoverVenue but with localLookupOnly set and verbose mode off.
        /// </summary>
        public VENUE_DISCOVERY_RETURN_CODES DiscoverLocalVenue(EnumMediaType adapterType, INETAdapterAddressProperties adapterProperties, string connectedNetwork, out string DisplayMessage, out string venueID, out string venueType)
        {
            return DiscoverVenue(AdapterType2String(adapterType), adapterProperties, connectedNetwork, true, false, out DisplayMessage, out venueID, out venueType, false);
        }

        //**********************************
        //  DiscoverVenue
        //********************************** 
        /// <summary>
        /// Discovers venue and returns the venue information
        /// </summary>
        /// <param name="adapterType">Adapter type to evaluate</param>
        /// <param name="adapterProperties">Adapter properties</param>
        /// <param name="venueId">Venue ID if venue found</param>
        /// <param name="venueType">Venue Type if venue found</param>
        /// <returns>Whether it succeeded or failed</returns>
        private VENUE_DISCOVERY_RETURN_CODES DiscoverVenue(string adapterType, INETAdapterAddressProperties adapterProperties, string connectedNetwork, bool localLookupOnly, bool disableTroubleshootLogging, out string DisplayMessage, out string venueID, out string venueType, bool verboseMode = false)
        {
            try
            {
                // Cleared on every call, so GetVenueDescription reflects only the latest
                // discovery.
                this._venueDisplay = String.Empty;

                VENUE_DISCOVERY_RETURN_CODES retVal = VENUE_DISCOVERY_RETURN_CODES.FAILED;

                lock (_venueManagerLock)
                {
                    // The verbose logger starts inside the lock and is stopped in finally, after
                    // the lock is released, on every exit path.
                    if (verboseMode)
                    {
                        VerboseLogger.Instance.Start();
                    }

                    venueID = String.Empty;
                    DisplayMessage = String.Empty;
                    venueType = String.Empty;

                    // Make sure that initialization is done
                    if (_initializationDone != true)
                    {
                        _log.Info("VenueManager: Not initialized");
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_INITIALIZATION_NOT_DONE;
                    }

                    // Sanity Check for input data
                    if (String.IsNullOrEmpty(adapterType))
                    {
                        _log.Info("VenueManager: adapterType string is Empty or NULL");
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                    }

                    //Convert the adapter type to lower string for easier comparsion. Hopefull 
                    // the lib call this API after converting adapter type to lower..This check
                    // is redundant.. do it to be safe
                    String lowerAdapterType = adapterType.ToLower();

                    if (_venueList != null)
                    {
                        VerboseLogger.Instance.Log("Starting Corporate Network Detection");

                        // We have a list of venues evaluate all venues one by one until a match is found for the adapter
                        for (int index = 0; index < _venueList.Count; ++index)
                        {
                            Venue venue = _venueList[index];
                            if (venue != null)
                            {
                                // Venues are tried in file order and the first SUCCEEDED wins, so
                                // an earlier venue shadows any later one whose rule would also
                                // match.
                                retVal = venue.EvaluateVenue(lowerAdapterType, adapterProperties, connectedNetwork, localLookupOnly, disableTroubleshootLogging, out DisplayMessage, out venueID, out venueType);
                                if (retVal == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                                {
                                    // Venue was detected extract the details
                                    VerboseLogger.Instance.Log("Venue found. VenueID : " + venueID);
                                    if (disableTroubleshootLogging == false)
                                    {
                                        // Written only when the caller has not disabled
                                        // troubleshooting logging; DiscoverCorporateVenue always
                                        // disables it.
                                        _tsLog.Log(TROUBLESHOOT_LOGLEVEL.VERBOSE, "CND", "CND_VENUE_DISCOVERED", DisplayMessage, venueID, venueType);
                                    }
                                    // A matching venue with an empty ID is reported to
                                    // GetVenueDescription as the fixed text "Office".
                                    if (String.IsNullOrEmpty(venueID) != true)
                                    {
                                        _venueDisplay = venueID;
                                    }
                                    else
                                    {
                                        _venueDisplay = "Office";
                                    }
                                    _log.Info("VenueManager: Venue found. VenueID : " + venueID);
                                    break;
                                }
                                else
                                {
                                    // One entry is logged per non-matching venue, so three misses
                                    // before a match produce three CND_NO_VENUE_DISCOVERED
                                    // entries.
                                    if (disableTroubleshootLogging == false)
                                    {
                                        _tsLog.Log(TROUBLESHOOT_LOGLEVEL.VERBOSE, "CND", "CND_NO_VENUE_DISCOVERED");
                                    }
                                }
                            }
                        }
                    }

                    // With no match, retVal is the code from the last venue tried. For example,
                    // venues returning ERROR_NO_RULE_FOR_ADAPTER and then FAILED give FAILED, and
                    // an empty list keeps the initial FAILED.
                    if (retVal != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        VerboseLogger.Instance.Log("No Venue Detected...............");
                    }
                    return retVal;
                }
            }
            catch (Exception Ex)
            {
                _log.Error("VenueManager: Exception {0}", new object[] { Ex.Message });
                if (disableTroubleshootLogging == false)
                {
                    _tsLog.Log(TROUBLESHOOT_LOGLEVEL.VERBOSE, "CND", "CND_EXCEPTION", Ex.Message);
                }
                // The out parameters must be assigned on this path as well, because the exception
                // may have occurred before they were set.
                venueID = String.Empty;
                DisplayMessage = String.Empty;
                venueType = String.Empty;
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
            finally
            {
                if (verboseMode)
                {
                    VerboseLogger.Instance.Stop();
                }
            }
        }

        public string GetVenueDescription()
        {
            // Returns the matched venue ID, "Office", or an empty string after a call without a
            // match; it reads the field without taking the lock.
            return this._venueDisplay;
        }


        public bool DiscoverCorporateVenue()
        {
            _log.Info("DiscoverCorporateVenue() *******  START *******");
            bool retval = false;
            
            try
            {
                // Interfaces are tried in the order the framework lists them, each with an empty
                // connected network name and localLookupOnly false; the first one that matches any
                // venue ends the scan with true.
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                string DisplayMessage;
                string venueID;
                string venueType;
                NETAdapterAddressProperties netProps;
                foreach (NetworkInterface ni in networkInterfaces)
                {
                    netProps = new NETAdapterAddressProperties(ni);
                    // Maps the framework interface type to the adapter constants above; unmapped
                    // types pass the framework name.
                    if (this.DiscoverVenue(InterfaceType2String(ni.NetworkInterfaceType),
                        netProps, String.Empty, false, true, out DisplayMessage, out venueID, out venueType) == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        retval = true;
                        break;
                    }
                }
            }
            catch (NetworkInformationException Ex)
            {
                // An exception here stops the scan. A match always breaks out at once, so none can
                // come before the exception, and the method returns false.
                _log.Error("VenueManager: Network Information Exception occured while retrievig the Network Interfaces. {0}", new object[] { Ex.Message });
            }
            catch (Exception Ex)
            {
                _log.Error("VenueManager: Exception occured while filling the NetAdapterAddressProperties. {0}", new object[] { Ex.Message });
            }
            _log.Info("DiscoverCorporateVenue() *******  END *******");


            return retval;
        }



    } // class VenueManager
} // namespace
