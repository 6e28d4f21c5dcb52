/*
 * Wraps the dial service proxy with a rebuild-and-retry rule, and turns the service's asynchronous
 * POP searches into one callback per search. Most public methods call the same-named method on
 * DialServiceFactory.Instance.ServiceProxy. If that call throws and ReInitializeProxy manages to
 * rebuild the proxy, the call is made once more; a second failure goes to
 * HandleCommunicationException and a default value is returned. Searches go through BeginSearch,
 * which stores a SearchTransaction in _pendingSearches under the id the service returns.
 * OnSearchEvent gathers the partial results for each id, and once all have arrived
 * OnSearchComplete merges them, splits POPs into modem and ISDN lists and calls the caller's
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;

namespace sydeTix.DialSDK
{
    /// <summary>
    /// Receives the merged result of one search as two lists built fresh by OnSearchComplete: POPs
    /// whose MediaAccType has the modem bit, and POPs that have either ISDN bit. A POP that carries
    /// both kinds of bit appears in both lists. It runs on the thread that delivered the last
    /// search event, not the thread that started the search.
    /// </summary>
    public delegate void DialSearchCompleteDelegate(List<CDialPop> modemPops, List<CDialPop> isdnPops);

    /// <summary>
    /// Keeps no proxy of its own, so every instance shares the factory singleton's connection. Each
    /// instance has its own pending-search map and its own search-event subscription.
    /// </summary>
    public class DialMgr : IDialMgr
    {
        /// <summary>
        /// Shared by all instances. Only ReInitializeProxy writes to it here, logging each rebuild
        /// result and any exception the rebuild throws.
        /// </summary>
        static readonly AppLog _log = new AppLog("", true);

        /*
         * 
         * Constants
         * 
         */
        private const Int32 MEDIA_ACCTYPE_ISDN1 = 0x1;
        /// <summary>
        /// Bit flags tested against CDialPop.MediaAccType in OnSearchComplete. The ISDN value 0x3
        /// is the OR of the two ISDN bits, and the modem bit 0x4 does not overlap them.
        /// </summary>
        private const Int32 MEDIA_ACCTYPE_ISDN2 = 0x2;
        private const Int32 MEDIA_ACCTYPE_ISDN = 0x3;
        private const Int32 MEDIA_ACCTYPE_MODEM = 0x4;

        //Holds the search which are awaiting replies from the Service.
        private readonly Dictionary<Guid, SearchTransaction> _pendingSearches = new Dictionary<Guid, SearchTransaction>();
        /// <summary>
        /// True while OnSearchEvent is registered with the dispatcher. Both of its writers run with
        /// _pendingSearches locked, so that lock guards the flag as well as the map.
        /// </summary>
        bool _isSearchSubscribed;

        #region Reset
        /// <summary>
        /// Asks the factory singleton to rebuild its proxy and reports whether that worked. An
        /// exception from the rebuild is logged and turned into false, so callers skip their retry
        /// instead of facing a second kind of exception.
        /// </summary>
        private bool ReInitializeProxy()
        {
            bool bResult = false;

            try
            {
                bResult = DialServiceFactory.Instance.ReInitializeProxy();
                _log.Info("ReInitializing DialSDK Proxy. Result : {0}", bResult);
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return bResult;
        }
        #endregion

        #region Dial Connections

        /// <summary>
        /// initializes dial, creating necessary resources
        /// </summary>
        public bool InitializeDial()
        {
            bool bResult = false;
            try
            {
                bResult = DialServiceFactory.Instance.ServiceProxy.InitializeDial();
            }
            catch (Exception ex)
            {
                // The first exception is not inspected: any failure, whether a service fault or a
                // dropped pipe, leads to one rebuild and at most one retry. If the rebuild returns
                // false there is no retry, and the method returns false.
                if (ReInitializeProxy())
                {
                    try
                    {
                        bResult = DialServiceFactory.Instance.ServiceProxy.InitializeDial();
                    }
                    catch (Exception e)
                    {
                        bResult = false;
                        // The second failure is handed to the factory instead of being rethrown
                        // here, and the method goes on to return false.
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Uninitializes Dial and destroys any resources that were created
        /// </summary>
        public void UninitializeDial()
        {
            try
            {
                DialServiceFactory.Instance.ServiceProxy.UninitializeDial();
            }
            catch (Exception ex)
            {
                // Same rebuild-and-retry rule as InitializeDial. With no return value, a caller
                // gets no sign that both attempts failed.
                if (ReInitializeProxy())
                {
                    try
                    {
                        DialServiceFactory.Instance.ServiceProxy.UninitializeDial();
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a dial connection with the given connection parameters and user info.
        /// </summary>
        public bool Connect(CDialConnectionParameters pDetails, CUserInfo encryptUserInfo)
        {
            bool bResult = false;
            try
            {
                bResult = DialServiceFactory.Instance.ServiceProxy.Connect(pDetails, encryptUserInfo);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        // The retry sends the same pDetails and encryptUserInfo again, so the
                        // whole connect request is repeated against the rebuilt proxy.
                        bResult = DialServiceFactory.Instance.ServiceProxy.Connect(pDetails, encryptUserInfo);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// cancels a connection that may be in progress
        /// </summary>
        public void CancelConnection()
        {
            try
            {
                DialServiceFactory.Instance.ServiceProxy.CancelConnection();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        // Cancellation follows the same single-retry rule and reports nothing
                        // back. A failed cancel is visible only through later connection status or
                        // events.
                        DialServiceFactory.Instance.ServiceProxy.CancelConnection();
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Disconnects the current connection
        /// </summary>
        public bool Disconnect()
        {
            bool bResult = false;
            try
            {
                // Returns false when both attempts fail, which looks the same to the caller as the
                // service refusing to disconnect.
                bResult = DialServiceFactory.Instance.ServiceProxy.Disconnect();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        bResult = DialServiceFactory.Instance.ServiceProxy.Disconnect();
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        ///  Gets the dial connection paramaters
        /// </summary>
        public CDialConnectionParameters GetDialConnectionParameters(string popID)
        {
            // Stays null when the first call fails and the rebuild or the retry also fails, so
            // callers check for null before using it.
            CDialConnectionParameters dialConnParameters = null;
            try
            {
                dialConnParameters = DialServiceFactory.Instance.ServiceProxy.GetDialConnectionParameters(popID);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        dialConnParameters = DialServiceFactory.Instance.ServiceProxy.GetDialConnectionParameters(popID);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }

            return dialConnParameters;
        }

        public EnumDialConnectionState GetDialConnectionStatus()
        {
            // Starts as disconnected. If the service can't be reached, the caller is told the link
            // is down rather than receiving an exception.
            EnumDialConnectionState dialConnectionState = EnumDialConnectionState.CONN_STATE_DISCONNECTED;
            try
            {
                dialConnectionState = DialServiceFactory.Instance.ServiceProxy.GetDialConnectionStatus();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        dialConnectionState = DialServiceFactory.Instance.ServiceProxy.GetDialConnectionStatus();
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }

            return dialConnectionState;
        }

        public string GetDialString(CDialProperties dialProperties, string popID)
        {
            // Falls back to an empty string when no attempt succeeds. Both tries pass the same
            // dialProperties and popID.
            String strDialString = string.Empty;
            try
            {
                strDialString = DialServiceFactory.Instance.ServiceProxy.GetDialString(dialProperties, popID);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        strDialString = DialServiceFactory.Instance.ServiceProxy.GetDialString(dialProperties, popID);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }

            return strDialString;
        }

        public CDialProperties GetDialProperties()
        {
            // A default-constructed CDialProperties is what comes back when no attempt succeeds.
            // Any successful call replaces it with the service's object.
            CDialProperties dialProperties = new CDialProperties();
            try
            {
                dialProperties = DialServiceFactory.Instance.ServiceProxy.GetDialProperties();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        dialProperties = DialServiceFactory.Instance.ServiceProxy.GetDialProperties();
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return dialProperties;
        }

        public void SetDialProperties(CDialProperties dialProperties)
        {
            try
            {
                // The same dialProperties object is sent on the retry. There is no result, so a
                // failed save is silent to the caller.
                DialServiceFactory.Instance.ServiceProxy.SetDialProperties(dialProperties);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        DialServiceFactory.Instance.ServiceProxy.SetDialProperties(dialProperties);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the number of dialup devices.
        /// </summary>
        /// <returns>returns the number of devices.</returns>
        public int GetDeviceCount()
        {
            // Falls back to 0 on failure. A caller that walks device indexes from 0 to count-1
            // with GetRasDevice then makes no calls at all.
            int nRetVal = 0;
            try
            {
                nRetVal = DialServiceFactory.Instance.ServiceProxy.GetDeviceCount();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        nRetVal = DialServiceFactory.Instance.ServiceProxy.GetDeviceCount();
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return nRetVal;
        }

        /// <summary>
        /// Returns the available devices to user.
        /// </summary>
        /// <param name="nIndex">Requested device index number</param>
        /// <param name="szDevice">Device name</param>
        /// <param name="szDeviceType">Device Type</param>
        /// <returns>Returns true if the requested device and its details were retrieved.</returns>
        public bool GetRasDevice(int nIndex, out string szDevice, out string szDeviceType)
        {
            bool bRetVal = false;
            // C# requires out parameters to be assigned on every path, including when both
            // attempts throw, so both start out empty. A successful call overwrites them with the
            // service's values.
            szDevice = string.Empty;
            szDeviceType = string.Empty;

            try
            {
                bRetVal = DialServiceFactory.Instance.ServiceProxy.GetRasDevice(nIndex, out szDevice, out szDeviceType);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        bRetVal = DialServiceFactory.Instance.ServiceProxy.GetRasDevice(nIndex, out szDevice, out szDeviceType);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Returns the selected device from the exisiting dialupdevices.
        /// </summary>
        /// <param name="deviceStruct">Requested device and its details to user.</param>
        /// <returns>Returns true on success, false otherwise.</returns>
        public bool GetSelectedDevice(out CDialupDeviceInfo deviceStruct)
        {
            bool bRetVal = false;
            // Preset for the same reason as in GetRasDevice: the caller always receives a non-null
            // CDialupDeviceInfo, even when the result is false.
            deviceStruct = new CDialupDeviceInfo();

            try
            {
                bRetVal = DialServiceFactory.Instance.ServiceProxy.GetSelectedDevice(out deviceStruct);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        bRetVal = DialServiceFactory.Instance.ServiceProxy.GetSelectedDevice(out deviceStruct);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return bRetVal;

        }

        /// <summary>
        /// Sets the selected device to user passed on the exisiting dialupdevices.
        /// </summary>
        /// <param name="deviceStruct">Details of the device to be set.</param>
        /// <returns>Returns true if the device was set.</returns>
        public bool SetSelectedDevice(CDialupDeviceInfo deviceStruct)
        {
            bool bRetVal = false;

            try
            {
                // Returns false both when the service rejects the device and when it can't be
                // reached. The two cases are not distinguished.
                bRetVal = DialServiceFactory.Instance.ServiceProxy.SetSelectedDevice(deviceStruct);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        bRetVal = DialServiceFactory.Instance.ServiceProxy.SetSelectedDevice(deviceStruct);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return bRetVal;
        }

        #endregion

        #region Geography
        /**
        *   Returns the full country list.
        */
        public ReadOnlyCollection<string> GetCountryList()
        {
            // The empty list is the fallback, so a failure produces an empty collection rather
            // than null. AsReadOnly wraps the list so callers cannot add or remove entries.
            List<string> countryList = new List<string>();
            try
            {
                countryList = DialServiceFactory.Instance.ServiceProxy.GetCountryList();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        countryList = DialServiceFactory.Instance.ServiceProxy.GetCountryList();
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return countryList.AsReadOnly();
        }

        /**
         *   Returns the full city list.
         */
        public ReadOnlyCollection<string> GetCityList()
        {
            // Same pattern as GetCountryList: the list is empty unless the service answers, and it
            // is returned wrapped read-only.
            List<string> cityList = new List<string>();
            try
            {
                cityList = DialServiceFactory.Instance.ServiceProxy.GetCityList();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        cityList = DialServiceFactory.Instance.ServiceProxy.GetCityList();
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return cityList.AsReadOnly();
        }

        /// <param name="regionCode">Fetches city from db for the passed region code.</param>
        public ReadOnlyCollection<string> GetCityListForRegion(string regionCode)
        {
            // regionCode is passed to the service unchanged on both attempts. A failure yields an
            // empty read-only list.
            List<string> cityList = new List<string>();
            try
            {
                cityList = DialServiceFactory.Instance.ServiceProxy.GetCityListForRegion(regionCode);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        cityList = DialServiceFactory.Instance.ServiceProxy.GetCityListForRegion(regionCode);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return cityList.AsReadOnly();
        }

        /// <param name="countryCode">Fetches cities from db for the passed country code.</param>
        public ReadOnlyCollection<string> GetCityListForCountry(string countryCode)
        {
            // countryCode is forwarded unchanged on both attempts. A failure yields an empty
            // read-only list.
            List<string> cityList = new List<string>();
            try
            {
                cityList = DialServiceFactory.Instance.ServiceProxy.GetCityListForCountry(countryCode);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        cityList = DialServiceFactory.Instance.ServiceProxy.GetCityListForCountry(countryCode);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return cityList.AsReadOnly();
        }

        //**********************REGIONS

        /**
         *   Returns the full Region list.
         */
        public ReadOnlyCollection<string> GetRegionList()
        {
            // Same empty-list fallback and read-only wrapping as the country and city lists.
            List<string> regionList = new List<string>();
            try
            {
                regionList = DialServiceFactory.Instance.ServiceProxy.GetRegionList();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        regionList = DialServiceFactory.Instance.ServiceProxy.GetRegionList();
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return regionList.AsReadOnly(); ;
        }

        /// <param name="countryCode">Fetches Regions from db for the passed country code.</param>
        public ReadOnlyCollection<string> GetRegionListForCountry(string countryCode)
        {
            // countryCode is forwarded unchanged on both attempts. A failure yields an empty
            // read-only list.
            List<string> regionList = new List<string>();
            try
            {
                regionList = DialServiceFactory.Instance.ServiceProxy.GetRegionListForCountry(countryCode);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        regionList = DialServiceFactory.Instance.ServiceProxy.GetRegionListForCountry(countryCode);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return regionList.AsReadOnly();
        }

        /// <param name="countryCode">Fetches a single country from db for the passed country code.</param>
        public CDialCountry GetCountryByCode(string countryCode)
        {
            // On failure the result is a default-constructed CDialCountry, not null. Callers
            // cannot tell a failure from an empty entry by reference alone.
            CDialCountry dialCountry = new CDialCountry();
            try
            {
                dialCountry = DialServiceFactory.Instance.ServiceProxy.GetCountryByCode(countryCode);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        dialCountry = DialServiceFactory.Instance.ServiceProxy.GetCountryByCode(countryCode);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return dialCountry;
        }

        public CDialCountry GetCountryByName(string name)
        {
            // Same default-object fallback as GetCountryByCode, with the lookup keyed by name.
            CDialCountry dialCountry = new CDialCountry();
            try
            {
                dialCountry = DialServiceFactory.Instance.ServiceProxy.GetCountryByName(name);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        dialCountry = DialServiceFactory.Instance.ServiceProxy.GetCountryByName(name);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return dialCountry;
        }

        public CDialRegion GetRegionByName(string name, string countryCode)
        {
            // Both name and countryCode go to the service. A failure returns a default-constructed
            // CDialRegion.
            CDialRegion region = new CDialRegion();
            try
            {
                region = DialServiceFactory.Instance.ServiceProxy.GetRegionByName(name, countryCode);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        region = DialServiceFactory.Instance.ServiceProxy.GetRegionByName(name, countryCode);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return region;
        }

        public bool IsAreaCodeRuleSupported(int tapiCode)
        {
            // Returns false when the service can't be reached, the same answer as an unsupported
            // rule.
            bool isAreaCodeRuleSupported = false;
            try
            {
                isAreaCodeRuleSupported = DialServiceFactory.Instance.ServiceProxy.IsAreaCodeRuleSupported(tapiCode);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        isAreaCodeRuleSupported = DialServiceFactory.Instance.ServiceProxy.IsAreaCodeRuleSupported(tapiCode);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return isAreaCodeRuleSupported;
        }

        /// <summary>
        /// Method to obtain Tapi code for a country.
        /// </summary>
        /// <param name="countryCode">Code of the Country</param>
        /// <returns>Returns TAPI code for the country.</returns>
        public int GetTapiCode(string countryCode)
        {
            // Falls back to 0 when no attempt succeeds. The value comes straight from the service;
            // nothing here checks or converts it.
            int nTapCode = 0;
            try
            {
                nTapCode = DialServiceFactory.Instance.ServiceProxy.GetTapiCode(countryCode);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        nTapCode = DialServiceFactory.Instance.ServiceProxy.GetTapiCode(countryCode);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }

            return nTapCode;

        }
        #endregion

        #region Discovery

        /// <summary> Invoked when a search event occurs. </summary>
        /// <remarks> Called from the event-managing thread. </remarks>
        private void OnSearchEvent(CDialSearchEventArg arg)
        {
            bool searchComplete = false;
            SearchTransaction transaction;
            // BeginSearch holds this same lock while it issues a search and stores its
            // transaction. An event for a just-issued id therefore waits until the entry exists
            // instead of being missed by TryGetValue.
            lock (_pendingSearches)
            {
                // Events whose id has no pending transaction are dropped without effect.
                if (_pendingSearches.TryGetValue(arg.SearchId, out transaction))
                {
                    transaction.Args.Add(arg);
                    // Completion is counted, not ordered. With TransactionCount 3, the first two
                    // events only append, and the third finishes the search whatever its
                    // TransactionIndex.
                    if (transaction.Args.Count == arg.TransactionCount)
                    {
                        // The entry is removed before CheckSearchSubscription runs, so the map can
                        // reach zero and the handler can be unregistered if this was the last
                        // pending search.
                        _pendingSearches.Remove(arg.SearchId);
                        CheckSearchSubscription();
                        searchComplete = true;
                    }
                }
            }

            // The merge and the caller's callback run after the lock is released, so a slow
            // callback doesn't hold up BeginSearch on other threads. transaction is only used here
            // when it was found above.
            if (searchComplete)
                OnSearchComplete(transaction);
        }

        /// <summary> Invoked when all search events have occured for a given search. </summary>
        private void OnSearchComplete(SearchTransaction transaction)
        {
            // Events can arrive in any order, so they are sorted by TransactionIndex before
            // merging. The assert then expects indexes 0 to Count-1 with no gaps or repeats, for
            // example 0, 1, 2 for three events.
            transaction.Args.Sort((x, y) => x.TransactionIndex.CompareTo(y.TransactionIndex));

            List<CDialPop> modemPops = new List<CDialPop>();
            List<CDialPop> isdnPops = new List<CDialPop>();

            List<CDialSearchEventArg> asyncResults = transaction.Args;
            for (int transactionIndex = 0; transactionIndex < asyncResults.Count; ++transactionIndex)
            {
                CDialSearchEventArg result = transaction.Args[transactionIndex];
                Logic.Assert(result.TransactionIndex == transactionIndex, "Bad TransactionIndex ({0} != {1})", result.TransactionIndex, transactionIndex);

                // Extract all modem & ISDN POP's.
                foreach (CDialPop pop in result.PopList)
                {
                    // Each POP is tested against both kinds separately. MediaAccType 0x5 (modem
                    // plus ISDN1) lands in both lists, 0x2 only in isdnPops, and a value with none
                    // of the three low bits, such as 0x8, lands in neither.
                    if ((pop.MediaAccType & MEDIA_ACCTYPE_MODEM) != 0)
                        modemPops.Add(pop);

                    if ((pop.MediaAccType & (MEDIA_ACCTYPE_ISDN1 | MEDIA_ACCTYPE_ISDN2)) != 0)
                        isdnPops.Add(pop);
                }
            }

            // Both lists follow event order, and within each event they follow PopList order.
            transaction.Callback(modemPops, isdnPops);
        }

        /// <summary> Subscribes to search events if not yet subscribed. </summary>
        void EnsureSearchSubscribed()
        {
            // Its only caller holds the _pendingSearches lock. The flag keeps a single
            // registration per instance however many searches are pending.
            if (!_isSearchSubscribed)
            {
                SubscribeDialSearchEvents(OnSearchEvent);
                _isSearchSubscribed = true;
            }
        }

        /// <summary> Unsubscribes from search events when no searches are pending. </summary>
        void CheckSearchSubscription()
        {
            // Called with the lock held, from OnSearchEvent after a search completes and from
            // BeginSearch when a search didn't start. It unregisters only when nothing is left
            // pending.
            if (_isSearchSubscribed && _pendingSearches.Count == 0)
            {
                UnsubscribeDialSearchEvents(OnSearchEvent);
                _isSearchSubscribed = false;
            }
        }


        /// <summary>
        /// Method to subscribe for the dial connection events.
        /// </summary>
        /// <param name="handler">Event handler to be registered.</param>
        public void SubscribeDialEvents(Action<CDialConnectionStatusEventArg> handler)
        {
            // Unlike the search handler, these registrations are not tracked here. A caller passes
            // the same delegate to UnsubscribeDialEvents to remove it.
            MobilityEngineEventDispatcher.RegisterEvent(handler);
        }

        /// <summary>
        /// Method to unsubscribe for the dial connection events.
        /// </summary>
        /// <param name="handler">Event handler to be unregistered.</param>
        public void UnsubscribeDialEvents(Action<CDialConnectionStatusEventArg> handler)
        {
            MobilityEngineEventDispatcher.UnregisterEvent(handler);
        }

        /// <summary>
        /// Method to subscribe for the search events.
        /// </summary>
        /// <param name="handler">Handle to register for the event.</param>
        void SubscribeDialSearchEvents(Action<CDialSearchEventArg> handler)
        {
            // Used only by EnsureSearchSubscribed, always with OnSearchEvent.
            MobilityEngineEventDispatcher.RegisterEvent(handler);
        }

        /// <summary>
        /// Method to unsubscribe for the search events.
        /// </summary>
        /// <param name="handler">Handle to unregister for the event.</param>
        void UnsubscribeDialSearchEvents(Action<CDialSearchEventArg> handler)
        {
            // Used only by CheckSearchSubscription to remove the OnSearchEvent registration.
            MobilityEngineEventDispatcher.UnregisterEvent(handler);
        }
        #endregion

        #region Keep Alive
        /// <summary>
        /// Checks that the dial service is alive.
        /// </summary>
        public bool KeepAlive()
        {
            try
            {
                // DialServiceFactory.KeepAlive catches its own proxy failures, resets the proxy
                // and returns false. A dead service therefore usually shows up here as false
                // rather than as an exception.
                return DialServiceFactory.Instance.KeepAlive();
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return DialServiceFactory.Instance.KeepAlive();
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            // Reached when the rebuild fails or the retry throws.
            return false;
        }
        #endregion
        
        /// <summary>
        /// State for one in-flight search. Args collects that id's events until their number equals
        /// the TransactionCount they carry, and Callback receives the merged result.
        /// </summary>
        class SearchTransaction
        {
            public SearchTransaction(DialSearchCompleteDelegate callback)
            {
                Args = new List<CDialSearchEventArg>();
                Callback = callback;
            }
            public List<CDialSearchEventArg> Args { get; private set; }
            public DialSearchCompleteDelegate Callback { get; private set; }
        }

        #region Search
        public bool SearchCountryLevel(string countryCode, DialSearchCompleteDelegate onSearchComplete)
        {
            // The lambda calls the private Guid-returning overload, chosen by its parameter list,
            // so BeginSearch can make the service call while holding the pending-search lock.
            // Returns false when onSearchComplete is null or no id came back.
            return BeginSearch(() => SearchCountryLevel(countryCode), onSearchComplete);
        }

        public bool SearchRegionLevel(string countryCode, string regionCode, DialSearchCompleteDelegate onSearchComplete)
        {
            return BeginSearch(() => SearchRegionLevel(countryCode, regionCode), onSearchComplete);
        }

        public bool SearchRegionCityLevel(string countryCode, string regionCode, string city, DialSearchCompleteDelegate onSearchComplete)
        {
            return BeginSearch(() => SearchRegionCityLevel(countryCode, regionCode, city), onSearchComplete);
        }

        public bool SearchCityLevel(string countryCode, string city, DialSearchCompleteDelegate onSearchComplete)
        {
            return BeginSearch(() => SearchCityLevel(countryCode, city), onSearchComplete);
        }
        #endregion

        #region Top Level Search
        /// <summary>
        /// Method to Serach Country Level.
        /// </summary>
        /// <param name="countryCode">code of the country to be searched.</param>
        /// <returns>Returns guid as the search identitfier.If no guid retuns empty.</returns>
        private Guid SearchCountryLevel(string countryCode)
        {
            // Returns new Guid() when the first call fails and the rebuild or the retry also
            // fails. BeginSearch reads that value as "search not started".
            Guid guidResql = new Guid();
            try
            {
                guidResql = DialServiceFactory.Instance.ServiceProxy.SearchCountryLevel(countryCode);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        guidResql = DialServiceFactory.Instance.ServiceProxy.SearchCountryLevel(countryCode);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return guidResql;
        }

        /// <summary>
        /// Method to Serach Region Level.
        /// </summary>
        /// <param name="countryCode">code of the country to be searched.</param>
        /// <param name="regionCode">region code of the country to be searched.</param>
        /// <returns>Returns guid as the search identitfier.If no guid returns empty.</returns>
        private Guid SearchRegionLevel(string countryCode, string regionCode)
        {
            // Same fallback id as SearchCountryLevel, which BeginSearch treats as a search that
            // never started.
            Guid guidResql = new Guid();
            try
            {
                guidResql = DialServiceFactory.Instance.ServiceProxy.SearchRegionLevel(countryCode, regionCode);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        guidResql = DialServiceFactory.Instance.ServiceProxy.SearchRegionLevel(countryCode, regionCode);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return guidResql;
        }

        /// <summary>
        /// Method to Serach Region City Level.
        /// </summary>
        /// <param name="countryCode">code of the country to be searched.</param>
        /// <param name="regionCode">region code of the country to be searched.</param>
        /// <param name="city">city of the region</param>
        /// <returns>Returns guid as the search identitfier.If no guid returns empty.</returns>
        private Guid SearchRegionCityLevel(string countryCode, string regionCode, string city)
        {
            // Same fallback id and retry rule as the other search helpers.
            Guid guidResql = new Guid();
            try
            {
                guidResql = DialServiceFactory.Instance.ServiceProxy.SearchRegionCityLevel(countryCode, regionCode, city);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        guidResql = DialServiceFactory.Instance.ServiceProxy.SearchRegionCityLevel(countryCode, regionCode, city);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return guidResql;
        }

        /// <summary>
        /// Method to Serach City Level.
        /// </summary>
        /// <param name="countryCode">code of the country to be searched.</param>
        /// <param name="city">city of the region</param>
        /// <returns>Returns guid as the search identitfier.If no guid returns empty.</returns>
        private Guid SearchCityLevel(string countryCode, string city)
        {
            // Same fallback id and retry rule as the other search helpers.
            Guid guidResql = new Guid();
            try
            {
                guidResql = DialServiceFactory.Instance.ServiceProxy.SearchCityLevel(countryCode, city);
            }
            catch (Exception ex)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        guidResql = DialServiceFactory.Instance.ServiceProxy.SearchCityLevel(countryCode, city);
                    }
                    catch (Exception e)
                    {
                        DialServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return guidResql;
        }


        private bool BeginSearch(Func<Guid> searchCallback, DialSearchCompleteDelegate onSearchComplete)
        {
            bool searchStarted = false;
            // A null delegate means nothing could receive the result, so no service search is
            // issued and false is returned.
            if (onSearchComplete != null)
            {
                lock (_pendingSearches)
                {
                    // Subscribing first, inside the lock, puts the handler in place before the
                    // service can raise any event for the new id.
                    EnsureSearchSubscribed();
                    Guid searchId = searchCallback();
                    // With no id, the subscription is dropped again if no other search is pending,
                    // and false is returned.
                    if (searchId.Equals(new Guid()))
                        CheckSearchSubscription();
                    else
                    {
                        // The indexer overwrites instead of throwing if the service returns an id
                        // that is still pending, which replaces that search's callback.
                        _pendingSearches[searchId] = new SearchTransaction(onSearchComplete);
                        searchStarted = true;
                    }
                }
            }
            return searchStarted;
        }
        #endregion
    }
}
