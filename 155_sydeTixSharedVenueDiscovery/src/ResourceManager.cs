/*
 * Loads network resource definitions from one XML document into a process-wide dictionary and
 * hands them out by ID. CreateResourceStore reads fourteen fixed sections in a set order and turns
 * each non-comment child of a section into a Resource whose type comes from that section; the
 * first resource seen with an ID keeps it. Initialize must succeed before GetResource returns
 * anything, and it ignores later calls until UnInitialize clears the flag. Reload chains
 * UnInitialize and Initialize, each taking the shared lock on its own. Every method reports
 * outcomes as return codes, catching its own exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Xml;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.Shared.VenueDiscovery
{
    /// <summary>
    /// Process-wide store of network resources parsed from one XML document and keyed by resource
    /// ID. Initialize, UnInitialize and Reload take a shared lock, and GetResource reads the
    /// dictionary while holding it.
    /// </summary>
    public class ResourceManager
    {
        /// <summary>
        /// Absolute XPath paths below a root element named Resources; each selects one section
        /// whose children become resources of the type paired with it in CreateResourceStore.
        /// </summary>
        private const string _RESOURCE_GATEWAY = "/Resources/Gateways";
        private const string _RESOURCE_DNS = "/Resources/DomainNameServers";
        private const string _RESOURCE_DHCP = "/Resources/DHCP";
        private const string _RESOURCE_PRINTER = "/Resources/NetworkPrinters";
        private const string _RESOURCE_NAT = "/Resources/nat";
        private const string _RESOURCE_NETWORKDEVICES = "/Resources/NetworkDevices";
        private const string _RESOURCE_NETWORKDRIVE = "/Resources/NetworkDrives";
        private const string _RESOURCE_DNSSUFFIX = "/Resources/Domains";
        private const string _RESOURCE_URL = "/Resources/URLs";
        private const string _RESOURCE_VIRTUALADAPTERS = "/Resources/VirtualAdapters";
        private const string _RESOURCE_REGISTRY = "/Resources/RegistryEntries";
        private const string _RESOURCE_ASSIGNEDIP = "/Resources/AssignedIP";
        private const string _RESOURCE_CONNECTEDNETWORK = "/Resources/ConnectedNetworks";
        /// <summary>
        /// Read third, right after the DNS section, even though it is declared last; the read order
        /// decides which section wins when IDs repeat.
        /// </summary>
        private const string _RESOURCE_DNSHOST = "/Resources/DNSHost";
        //Logging Instance
        private readonly IAppLog _log = new sydeTix.Logger.AppLog("", true);

        //Lock Object
        private static readonly object _resourceManagerLock = new object();

        //Singleton instance
        private static readonly ResourceManager _instance = new ResourceManager();

        //Dictionary of resources
        private Dictionary<string, Resource> _resourceList;

        //Initialized status
        private bool _initializationDone;

        #region Singleton Implementation

        /// <summary>
        /// Private so that the static _instance is the only object; its dictionary stays null until
        /// the first Initialize.
        /// </summary>
        private ResourceManager()
        {
        }

        /// <summary>
        /// Returns the instance created when the type is initialized; there is no lazy creation or
        /// reset.
        /// </summary>
        public static ResourceManager ResourceManagerInstance
        {
            get
            {
                return _instance;
            }
        }
        #endregion

        #region Interface Functions

        /// <summary>
        /// Builds a new dictionary and fills it from the XML under the lock. Null or empty input
        /// returns ERROR_NULL_OR_INVALID_INPUT_DATA and leaves any earlier state alone.
        /// </summary>
        public VENUE_DISCOVERY_RETURN_CODES Initialize(string xmlResourcesStr)
        {
            try
            {
                lock (_resourceManagerLock)
                {
                    // A store that is already loaded is kept and the new XML is not read, so
                    // changing resources needs Reload, or UnInitialize followed by Initialize.
                    if (_initializationDone)
                    {
                        return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                    }

                    if (string.IsNullOrEmpty(xmlResourcesStr))
                    {
                        _log.Info("ResourceManager : invalid input params");
                        return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                    }

                    string resources = xmlResourcesStr;
                    //Create dictionary of resources
                    _resourceList = new Dictionary<string, Resource>();

                    // On failure the new dictionary keeps whatever entries were added before the
                    // failing child, but the flag stays false, so GetResource rejects every lookup
                    // and the next Initialize replaces the dictionary.
                    VENUE_DISCOVERY_RETURN_CODES ret = CreateResourceStore(resources);
                    if (ret != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                    {
                        _log.Info("ResourceManager : Error in creating resource store");
                        // The specific code from CreateResourceStore, such as the failing
                        // Resource's own code, is replaced here by FAILED and appears only as a
                        // log line.
                        return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                    }

                    // Set last, still under the lock, so GetResource only ever sees a fully built
                    // store.
                    _initializationDone = true;
                }

                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception e)
            {
                _log.Error("ResourceManager : Exception {0}", e);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }

        /// <summary>
        /// Empties the store and clears the flag under the lock; afterwards GetResource returns
        /// ERROR_INITIALIZATION_NOT_DONE until Initialize succeeds again.
        /// </summary>
        public VENUE_DISCOVERY_RETURN_CODES UnInitialize()
        {
            try
            {
                List<string> keys;

                lock (_resourceManagerLock)
                {
                    // Also reached after a failed Initialize; the partly filled dictionary from
                    // that attempt is then left in place until the next Initialize replaces it.
                    if (!_initializationDone)
                    {
                        _log.Info("ResourceManager: already uninitialized");
                        return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                    }

                    _initializationDone = false;

                    // Release the resource objects
                    if (_resourceList.Count > 0)
                    {
                        // Keys are copied first because removing entries while enumerating the
                        // dictionary's own Keys collection throws InvalidOperationException.
                        keys = new List<string>();
                        foreach (string key in _resourceList.Keys)
                        {
                            keys.Add(key);
                        }
                        foreach (string key in keys)
                        {
                            _resourceList.Remove(key);
                        }
                    }
                }

                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception e)
            {
                _log.Error("ResourceManager: Exception {0}", e);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }

        /// <summary>
        /// Each step takes the lock separately, so between them the store is empty and unflagged,
        /// and a GetResource made in that window returns ERROR_INITIALIZATION_NOT_DONE. If the new
        /// XML fails to load, the old resources are already gone and the store stays uninitialized.
        /// </summary>
        public VENUE_DISCOVERY_RETURN_CODES Reload(string xmlResourcesStr)
        {
            try
            {
                //Release old resources from dictionary
                VENUE_DISCOVERY_RETURN_CODES ret = UnInitialize();

                // UnInitialize returns something other than SUCCEEDED only when it caught an
                // exception.
                if (ret != VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                {
                    _log.Info("ResourceManager: Uninitialization unsuccessful");
                    return ret;
                }

                //Add new resources to dictionary
                ret = Initialize(xmlResourcesStr);

                // Carries Initialize's code straight through, so a bad document yields FAILED and
                // empty input yields ERROR_NULL_OR_INVALID_INPUT_DATA.
                return ret;
            }
            catch (Exception e)
            {
                _log.Error("ResourceManager: Exception {0}", e);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }

        /// <summary>
        /// On success the ref argument is replaced by the stored Resource for that exact ID. The
        /// input checks run before the lock is taken; the lookup itself runs under it.
        /// </summary>
        public VENUE_DISCOVERY_RETURN_CODES GetResource(string resourceID, ref Resource resourceObject)
        {
            // The caller has to pass a non-null Resource even though its value is overwritten; a
            // null one is rejected just like an empty ID.
            if (string.IsNullOrEmpty(resourceID) || resourceObject == null)
            {
                _log.Info("ResourceManager: ResourceID string is Empty or NULL");
                return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
            }

            lock (_resourceManagerLock)
            {
                if (!_initializationDone)
                {
                    _log.Info("ResourceManager: Not initialized");
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_INITIALIZATION_NOT_DONE;
                }

                try
                {
                    //Checking if we already have the resource object
                    string resourceName = resourceID;
                    // The dictionary uses the default string comparer, so the match is exact and
                    // case-sensitive.
                    if (_resourceList.ContainsKey(resourceName))
                    {
                        resourceObject = _resourceList[resourceName];

                        return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
                    }
                }
                catch (Exception e)
                {
                    _log.Error("ResourceManager: Exception {0}", e.Message);
                    return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                }

                // An unknown ID returns the same FAILED as an exception, and the caller's
                // resourceObject is left unchanged.
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Sections are read in a fixed order: gateways, DNS, DNS host, DHCP, printers, NAT,
        /// network devices, network drives, domains, URLs, virtual adapters, registry entries,
        /// assigned IP and connected networks. A missing section is skipped. The first child that
        /// Resource.Initialize rejects stops the whole load and returns that child's code.
        /// </summary>
        private VENUE_DISCOVERY_RETURN_CODES CreateResourceStore(string xmlResourcesStr)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the document are not
                // fetched while loading.
                xmlDoc.XmlResolver = null;
                // Malformed XML throws here and the catch at the end returns FAILED with nothing
                // added.
                xmlDoc.LoadXml(xmlResourcesStr);

                // SelectSingleNode returns only the first matching section, so a second Gateways
                // element is never read.
                XmlNode resourceNode = xmlDoc.SelectSingleNode(_RESOURCE_GATEWAY);

                if (resourceNode != null)
                {
                    // Only comment nodes are skipped; any other child, such as a text or CDATA
                    // node, is passed to Resource.Initialize as its OuterXml and may fail the
                    // load.
                    for (int index = 0; index < resourceNode.ChildNodes.Count; index++)
                    {
                        if (resourceNode.ChildNodes[index].NodeType != XmlNodeType.Comment)
                        {
                            Resource resourceObj = new Resource();

                            VENUE_DISCOVERY_RETURN_CODES ret = resourceObj.Initialize(RESOURCE_TYPE.GATEWAY,
                                resourceNode.ChildNodes[index].OuterXml);

                            if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                            {
                                // A repeated ID is dropped silently, keeping the first entry.
                                // Because gateways are read first, a DNS resource that shares an
                                // ID with a gateway never reaches the store.
                                if (!_resourceList.ContainsKey(resourceObj.GetResourceID()))
                                {
                                    _resourceList.Add(resourceObj.GetResourceID(), resourceObj);
                                }
                            }
                            else
                            {
                                // Entries already added from earlier children and sections stay in
                                // the dictionary; Initialize still treats the store as not loaded.
                                return ret;
                            }
                        }
                    }
                }

                // Same pattern as the gateway section: each non-comment child becomes a DNS
                // resource unless its ID is already taken.
                resourceNode = xmlDoc.SelectSingleNode(_RESOURCE_DNS);

                if (resourceNode != null)
                {
                    for (int index = 0; index < resourceNode.ChildNodes.Count; index++)
                    {
                        if (resourceNode.ChildNodes[index].NodeType != XmlNodeType.Comment)
                        {
                            Resource resourceObj = new Resource();

                            VENUE_DISCOVERY_RETURN_CODES ret = resourceObj.Initialize(RESOURCE_TYPE.DNS,
                                resourceNode.ChildNodes[index].OuterXml);

                            if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                            {
                                if (!_resourceList.ContainsKey(resourceObj.GetResourceID()))
                                {
                                    _resourceList.Add(resourceObj.GetResourceID(), resourceObj);
                                }
                            }
                            else
                            {
                                return ret;
                            }
                        }
                    }
                }

                // Read ahead of DHCP and every later section, so a DNS host ID takes precedence
                // over the same ID further down.
                resourceNode = xmlDoc.SelectSingleNode(_RESOURCE_DNSHOST);

                if (resourceNode != null)
                {
                    for (int index = 0; index < resourceNode.ChildNodes.Count; index++)
                    {
                        if (resourceNode.ChildNodes[index].NodeType != XmlNodeType.Comment)
                        {
                            Resource resourceObj = new Resource();

                            VENUE_DISCOVERY_RETURN_CODES ret = resourceObj.Initialize(RESOURCE_TYPE.DNSHOST,
                                resourceNode.ChildNodes[index].OuterXml);

                            if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                            {
                                if (!_resourceList.ContainsKey(resourceObj.GetResourceID()))
                                {
                                    _resourceList.Add(resourceObj.GetResourceID(), resourceObj);
                                }
                            }
                            else
                            {
                                return ret;
                            }
                        }
                    }
                }

                // DHCP children become DHCP resources; any ID already used by a gateway, DNS or
                // DNS host entry is skipped.
                resourceNode = xmlDoc.SelectSingleNode(_RESOURCE_DHCP);

                if (resourceNode != null)
                {
                    for (int index = 0; index < resourceNode.ChildNodes.Count; index++)
                    {
                        if (resourceNode.ChildNodes[index].NodeType != XmlNodeType.Comment)
                        {
                            Resource resourceObj = new Resource();

                            VENUE_DISCOVERY_RETURN_CODES ret = resourceObj.Initialize(RESOURCE_TYPE.DHCP,
                                resourceNode.ChildNodes[index].OuterXml);

                            if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                            {
                                if (!_resourceList.ContainsKey(resourceObj.GetResourceID()))
                                {
                                    _resourceList.Add(resourceObj.GetResourceID(), resourceObj);
                                }
                            }
                            else
                            {
                                return ret;
                            }
                        }
                    }
                }

                // Printer children become PRINTER resources under the same first-ID-wins rule.
                resourceNode = xmlDoc.SelectSingleNode(_RESOURCE_PRINTER);

                if (resourceNode != null)
                {
                    for (int index = 0; index < resourceNode.ChildNodes.Count; index++)
                    {
                        if (resourceNode.ChildNodes[index].NodeType != XmlNodeType.Comment)
                        {
                            Resource resourceObj = new Resource();

                            VENUE_DISCOVERY_RETURN_CODES ret = resourceObj.Initialize(RESOURCE_TYPE.PRINTER,
                                resourceNode.ChildNodes[index].OuterXml);

                            if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                            {
                                if (!_resourceList.ContainsKey(resourceObj.GetResourceID()))
                                {
                                    _resourceList.Add(resourceObj.GetResourceID(), resourceObj);
                                }
                            }
                            else
                            {
                                return ret;
                            }
                        }
                    }
                }

                // The lowercase path is matched as written, since XPath names are case-sensitive.
                resourceNode = xmlDoc.SelectSingleNode(_RESOURCE_NAT);

                if (resourceNode != null)
                {
                    for (int index = 0; index < resourceNode.ChildNodes.Count; index++)
                    {
                        if (resourceNode.ChildNodes[index].NodeType != XmlNodeType.Comment)
                        {
                            Resource resourceObj = new Resource();

                            VENUE_DISCOVERY_RETURN_CODES ret = resourceObj.Initialize(RESOURCE_TYPE.NAT,
                                resourceNode.ChildNodes[index].OuterXml);

                            if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                            {
                                if (!_resourceList.ContainsKey(resourceObj.GetResourceID()))
                                {
                                    _resourceList.Add(resourceObj.GetResourceID(), resourceObj);
                                }
                            }
                            else
                            {
                                return ret;
                            }
                        }
                    }
                }

                // Children of NetworkDevices become NETWORKDEVICE resources.
                resourceNode = xmlDoc.SelectSingleNode(_RESOURCE_NETWORKDEVICES);

                if (resourceNode != null)
                {
                    for (int index = 0; index < resourceNode.ChildNodes.Count; index++)
                    {
                        if (resourceNode.ChildNodes[index].NodeType != XmlNodeType.Comment)
                        {
                            Resource resourceObj = new Resource();

                            VENUE_DISCOVERY_RETURN_CODES ret = resourceObj.Initialize(RESOURCE_TYPE.NETWORKDEVICE,
                                resourceNode.ChildNodes[index].OuterXml);

                            if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                            {
                                if (!_resourceList.ContainsKey(resourceObj.GetResourceID()))
                                {
                                    _resourceList.Add(resourceObj.GetResourceID(), resourceObj);
                                }
                            }
                            else
                            {
                                return ret;
                            }
                        }
                    }
                }

                // Children of NetworkDrives become NETWORKDRIVE resources.
                resourceNode = xmlDoc.SelectSingleNode(_RESOURCE_NETWORKDRIVE);

                if (resourceNode != null)
                {
                    for (int index = 0; index < resourceNode.ChildNodes.Count; index++)
                    {
                        if (resourceNode.ChildNodes[index].NodeType != XmlNodeType.Comment)
                        {
                            Resource resourceObj = new Resource();

                            VENUE_DISCOVERY_RETURN_CODES ret = resourceObj.Initialize(RESOURCE_TYPE.NETWORKDRIVE,
                                resourceNode.ChildNodes[index].OuterXml);

                            if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                            {
                                if (!_resourceList.ContainsKey(resourceObj.GetResourceID()))
                                {
                                    _resourceList.Add(resourceObj.GetResourceID(), resourceObj);
                                }
                            }
                            else
                            {
                                return ret;
                            }
                        }
                    }
                }

                // The Domains section feeds DOMAIN resources even though its constant is named for
                // DNS suffixes.
                resourceNode = xmlDoc.SelectSingleNode(_RESOURCE_DNSSUFFIX);

                if (resourceNode != null)
                {
                    for (int index = 0; index < resourceNode.ChildNodes.Count; index++)
                    {
                        if (resourceNode.ChildNodes[index].NodeType != XmlNodeType.Comment)
                        {
                            Resource resourceObj = new Resource();

                            VENUE_DISCOVERY_RETURN_CODES ret = resourceObj.Initialize(RESOURCE_TYPE.DOMAIN,
                                resourceNode.ChildNodes[index].OuterXml);

                            if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                            {
                                if (!_resourceList.ContainsKey(resourceObj.GetResourceID()))
                                {
                                    _resourceList.Add(resourceObj.GetResourceID(), resourceObj);
                                }
                            }
                            else
                            {
                                return ret;
                            }
                        }
                    }
                }

                // URL children are read after all earlier sections, so they lose any ID clash with
                // those sections.
                resourceNode = xmlDoc.SelectSingleNode(_RESOURCE_URL);

                if (resourceNode != null)
                {
                    for (int index = 0; index < resourceNode.ChildNodes.Count; index++)
                    {
                        if (resourceNode.ChildNodes[index].NodeType != XmlNodeType.Comment)
                        {
                            Resource resourceObj = new Resource();

                            VENUE_DISCOVERY_RETURN_CODES ret = resourceObj.Initialize(RESOURCE_TYPE.URL,
                                resourceNode.ChildNodes[index].OuterXml);

                            if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                            {
                                if (!_resourceList.ContainsKey(resourceObj.GetResourceID()))
                                {
                                    _resourceList.Add(resourceObj.GetResourceID(), resourceObj);
                                }
                            }
                            else
                            {
                                return ret;
                            }
                        }
                    }
                }

                // VirtualAdapters children become VIRTUALADAPTERS resources.
                resourceNode = xmlDoc.SelectSingleNode(_RESOURCE_VIRTUALADAPTERS);

                if (resourceNode != null)
                {
                    for (int index = 0; index < resourceNode.ChildNodes.Count; index++)
                    {
                        if (resourceNode.ChildNodes[index].NodeType != XmlNodeType.Comment)
                        {
                            Resource resourceObj = new Resource();

                            VENUE_DISCOVERY_RETURN_CODES ret = resourceObj.Initialize(RESOURCE_TYPE.VIRTUALADAPTERS,
                                resourceNode.ChildNodes[index].OuterXml);

                            if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                            {
                                if (!_resourceList.ContainsKey(resourceObj.GetResourceID()))
                                {
                                    _resourceList.Add(resourceObj.GetResourceID(), resourceObj);
                                }
                            }
                            else
                            {
                                return ret;
                            }
                        }
                    }
                }

                // RegistryEntries children become REGISTRY resources.
                resourceNode = xmlDoc.SelectSingleNode(_RESOURCE_REGISTRY);

                if (resourceNode != null)
                {
                    for (int index = 0; index < resourceNode.ChildNodes.Count; index++)
                    {
                        if (resourceNode.ChildNodes[index].NodeType != XmlNodeType.Comment)
                        {
                            Resource resourceObj = new Resource();

                            VENUE_DISCOVERY_RETURN_CODES ret = resourceObj.Initialize(RESOURCE_TYPE.REGISTRY,
                                resourceNode.ChildNodes[index].OuterXml);

                            if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                            {
                                if (!_resourceList.ContainsKey(resourceObj.GetResourceID()))
                                {
                                    _resourceList.Add(resourceObj.GetResourceID(), resourceObj);
                                }
                            }
                            else
                            {
                                return ret;
                            }
                        }
                    }
                }

                // AssignedIP children become ASSIGNEDIP resources; as the next to last section,
                // they lose any ID clash with every earlier section.
                resourceNode = xmlDoc.SelectSingleNode(_RESOURCE_ASSIGNEDIP);

                if (resourceNode != null)
                {
                    for (int index = 0; index < resourceNode.ChildNodes.Count; index++)
                    {
                        if (resourceNode.ChildNodes[index].NodeType != XmlNodeType.Comment)
                        {
                            Resource resourceObj = new Resource();

                            VENUE_DISCOVERY_RETURN_CODES ret = resourceObj.Initialize(RESOURCE_TYPE.ASSIGNEDIP,
                                resourceNode.ChildNodes[index].OuterXml);

                            if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                            {
                                if (!_resourceList.ContainsKey(resourceObj.GetResourceID()))
                                {
                                    _resourceList.Add(resourceObj.GetResourceID(), resourceObj);
                                }
                            }
                            else
                            {
                                return ret;
                            }
                        }
                    }
                }

                // Read last, so a connected-network entry is dropped whenever any earlier section
                // already used its ID.
                resourceNode = xmlDoc.SelectSingleNode(_RESOURCE_CONNECTEDNETWORK);

                if (resourceNode != null)
                {
                    for (int index = 0; index < resourceNode.ChildNodes.Count; index++)
                    {
                        if (resourceNode.ChildNodes[index].NodeType != XmlNodeType.Comment)
                        {
                            Resource resourceObj = new Resource();

                            VENUE_DISCOVERY_RETURN_CODES ret = resourceObj.Initialize(RESOURCE_TYPE.CONNECTEDNETWORK,
                                resourceNode.ChildNodes[index].OuterXml);

                            if (ret == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                            {
                                if (!_resourceList.ContainsKey(resourceObj.GetResourceID()))
                                {
                                    _resourceList.Add(resourceObj.GetResourceID(), resourceObj);
                                }
                            }
                            else
                            {
                                return ret;
                            }
                        }
                    }
                }

                // Also returned when the document has none of the sections: the store is then
                // empty, and every GetResource returns FAILED.
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception e)
            {
                // Exceptions from loading the XML or from Resource.Initialize end up here; entries
                // added before the exception remain in the dictionary.
                _log.Error("ResourceManager: Exception {0}", e);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }
        #endregion
    }
}
