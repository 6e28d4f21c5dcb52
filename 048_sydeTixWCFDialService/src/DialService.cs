/*
 * Exposes dial-up connection control, modem device selection and a country, region and city lookup
 * as a WCF session service. Each operation forwards to the DialUtility singleton. Client data
 * types are turned into engine types with Convert() on the way in, and results are turned back
 * with Convert() on the way out. Each client session gets its own service instance, but all
 * instances reach the same DialUtility, so any state it holds is shared across sessions. The four
 * search operations queue their work on the thread pool and return a transaction ID at once
 * instead of a result.
 */
using System;
using System.Threading;

using System.ServiceModel;

using sydeTix.ClientDefinitions;

using sydeTix.Logger;
using sydeTix.Constants;

using sydeTix.TranslationBase;
using sydeTix.DialAPI;
using sydeTix.DialTranslation;
using static sydeTix.EngineDefinitions.DialInfo;

namespace sydeTix.WCFDialService
{
    /// <summary>
    /// One instance is created per client session. Reentrant lets a call re-enter the instance
    /// while it is making an outbound call. UseSynchronizationContext = false keeps dispatch off
    /// any captured synchronization context.
    /// </summary>
    [ServiceBehavior(Name = "Dial", Namespace = "http://sydeTix.WCFDialService", ConcurrencyMode = ConcurrencyMode.Reentrant, InstanceContextMode = InstanceContextMode.PerSession, UseSynchronizationContext = false)]
    public class DialService : IDialService
    {
        /// <summary>
        /// Runs once, before the first DialService is used, so the dial event translator is
        /// registered a single time however many sessions open.
        /// </summary>
        static DialService()
        {
            EventTranslatorTask.Instance.RegisterTranslator(new DialTranslation.EventTranslator());
        }

        public bool InitializeDial()
        {
            return DialUtility.Instance.InitializeDial();
        }

        public void UninitializeDial()
        {
            DialUtility.Instance.UninitializeDial();
        }

        /// <summary>
        /// Both arguments are converted to engine types before the call. Because the contract marks
        /// this operation two-way, the client waits until DialUtility.Connect returns its flag.
        /// </summary>
        public bool Connect(CDialConnectionParameters pDetails, CUserInfo encryptUserInfo)
        {
            return DialUtility.Instance.Connect(pDetails.Convert(), encryptUserInfo.Convert());
        }

        public void CancelConnection()
        {
            DialUtility.Instance.CancelConnection();
        }

        public bool Disconnect()
        {
            return DialUtility.Instance.Disconnect();
        }

        public CDialConnectionParameters GetDialConnectionParameters(string popID)
        {
            ConnectionParameters connectStruct;
            // The engine reports failure through its return value. On false the out struct is
            // ignored, and the client gets null rather than a partly filled object.
            bool bRet = DialUtility.Instance.GetDialConnectionParameters(popID, out connectStruct);
            if (!bRet)
                return null;
            else
                return connectStruct.Convert();
        }

        public EnumDialConnectionState GetDialConnectionStatus()
        {
            return DialUtility.Instance.GetDialConnectionStatus();
        }

        public string GetDialString(CDialProperties dialProperties, string popID)
        {
            return DialUtility.Instance.GetDialString(dialProperties.Convert(), popID);
        }

        public CDialProperties GetDialProperties()
        {
            return DialUtility.Instance.GetDialProperties().Convert();
        }

        public void SetDialProperties(CDialProperties dialProperties)
        {
            DialUtility.Instance.SetDialProperties(dialProperties.Convert());
        }

        public int GetDeviceCount()
        {
            return DialUtility.Instance.GetDeviceCount();
        }

        public bool GetRasDevice(int nIndex, out string szDevice, out string szDeviceType)
        {
            return DialUtility.Instance.GetRasDevice(nIndex, out szDevice, out szDeviceType);
        }

        public bool GetSelectedDevice(out CDialupDeviceInfo deviceStruct)
        {
            bool bRet = false;
            // Success is derived from the converted result: true only when Convert() yields a
            // non-null device, otherwise deviceStruct stays null and false is returned.
            deviceStruct = DialUtility.Instance.GetSelectedDevice().Convert();
            if (deviceStruct != null)
                bRet = true;
            return bRet;
        }

        public bool SetSelectedDevice(CDialupDeviceInfo deviceStruct)
        {
            return DialUtility.Instance.SetSelectedDevice(deviceStruct.Convert());
        }
     

        // for countries Finder
        public System.Collections.Generic.List<string> GetCountryList()
        {
            return DialUtility.Instance.GetCountryList();
        }

        public System.Collections.Generic.List<string> GetCityList()
        {
            return DialUtility.Instance.GetCityList();
        }

        public System.Collections.Generic.List<string> GetCityListForRegion(string regionCode)
        {
            return DialUtility.Instance.GetCityListForRegion(regionCode);
        }

        public System.Collections.Generic.List<string> GetCityListForCountry(string countryCode)
        {
            return DialUtility.Instance.GetCityListForCountry(countryCode);
        }

        public System.Collections.Generic.List<string> GetRegionList()
        {
            return DialUtility.Instance.GetRegionList();
        }

        public System.Collections.Generic.List<string> GetRegionListForCountry(string countryCode)
        {
            return DialUtility.Instance.GetRegionListForCountry(countryCode);
        }

        public CDialCountry GetCountryByCode(string countryCode)
        {
            return DialUtility.Instance.GetCountryByCode(countryCode).Convert();
        }

        public CDialCountry GetCountryByName(string name)
        {
            return DialUtility.Instance.GetCountryByName(name).Convert();
        }

        public CDialRegion GetRegionByName(string name, string countryCode)
        {
            return DialUtility.Instance.GetRegionByName(name, countryCode).Convert();
        }

        public bool IsAreaCodeRuleSupported(int tapiCode)
        {
            return DialUtility.Instance.IsAreaCodeRuleSupported(tapiCode);
        }

        public int GetTapiCode(string countryCode)
        {
            return DialUtility.Instance.GetTapiCode(countryCode);
        }

        public Guid SearchCountryLevel(string countryCode)
        {
            // The ID is made before queuing so the same value can be returned at once and also
            // passed into the background search.
            Guid transactionId = Guid.NewGuid();
            // The lambda captures transactionId and countryCode, and the search runs later on a
            // pool thread. The caller therefore gets the ID before the search has finished, and
            // this method reports neither its outcome nor any exception it throws.
            ThreadPool.QueueUserWorkItem( o => {
                DialUtility.Instance.SearchCountryLevel(transactionId, countryCode);
            });
            return transactionId;
        }

        public Guid SearchRegionLevel(string countryCode, string regionCode)
        {
            // Follows the same pattern as SearchCountryLevel: a new ID, a queued region search,
            // and an immediate return.
            Guid transactionId = Guid.NewGuid();
            ThreadPool.QueueUserWorkItem(o => {
                DialUtility.Instance.SearchRegionLevel(transactionId, countryCode, regionCode);
            });
            return transactionId;
        }

        public Guid SearchRegionCityLevel(string countryCode, string regionCode, string city)
        {
            // The city is searched within the given country and region. The work is queued with
            // its own ID, and the method does not wait for it.
            Guid transactionId = Guid.NewGuid();
            ThreadPool.QueueUserWorkItem(o =>
            {
                DialUtility.Instance.SearchRegionCityLevel(transactionId, countryCode, regionCode, city);
            });
            return transactionId;
        }

        public Guid SearchCityLevel(string countryCode, string city)
        {
            // This is the city search without a region. The ID is returned before the pool thread
            // runs the search.
            Guid transactionId = Guid.NewGuid();
            ThreadPool.QueueUserWorkItem(o =>
                {
                    DialUtility.Instance.SearchCityLevel(transactionId, countryCode, city);
                });
            return transactionId;
        }

        public bool KeepAlive()
        {
            // Forwarded as a plain two-way call, so the client receives the engine's flag only
            // after this session's instance has handled the request.
            return DialUtility.Instance.KeepAlive();
        }

        private readonly IAppLog _log = new AppLog("", true);
    }
}
