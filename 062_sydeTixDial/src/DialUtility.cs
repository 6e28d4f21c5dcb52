using System;
using System.Collections.Generic;
using System.Text;
using sydeTix.Constants;
using sydeTix.Dial;
using sydeTix.DialPhonebook;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using static sydeTix.EngineDefinitions.DialInfo;

namespace sydeTix.DialAPI
{
    /// <summary>
    /// The engine's dial-up service: locations and access points come from the phonebook, dialing
    /// properties, devices and the dial itself from the dial connection manager (DialConnMgr.dll),
    /// whose status callbacks keep the connection state and are dispatched as dial connection events.
    /// </summary>
    public class DialUtility
    {
        private static readonly DialUtility _instance = new DialUtility();
        private readonly IAppLog _log = new AppLog("DialAPI: ", true);
        private readonly CallbackHandler _callbackHandler = new CallbackHandler();
        private EnumDialConnectionState _connectionState = EnumDialConnectionState.CONN_STATE_DISCONNECTED;

        private DialUtility()
        {
            _callbackHandler.DialConnStatusChanged += OnDialConnStatusChanged;
        }

        public static DialUtility Instance
        {
            get { return _instance; }
        }

        private Phonebook Pb
        {
            get { return PhonebookMgr.Instance.Pb; }
        }

        /// <summary>
        /// Loads the phonebook unless one is loaded, then starts the dial library and hands it the
        /// status callbacks.
        /// </summary>
        public bool InitializeDial()
        {
            if (null == Pb && !PhonebookMgr.Instance.LoadPhoneBook())
            {
                _log.Error("The phonebook could not be loaded");
                return false;
            }
            try
            {
                DialInterop.InitializeLib();
                _callbackHandler.Initialize();
            }
            catch (Exception ex)
            {
                _log.Error(ex, "The dial connection manager could not be started");
                return false;
            }
            return true;
        }

        public void UninitializeDial()
        {
            PhonebookMgr.Instance.UnloadPhonebook();
            DialInterop.UninitializeLib();
        }

        /// <summary>
        /// Starts the dial; its progress comes back through the status callbacks.
        /// </summary>
        public bool Connect(ConnectionParameters pDetails, EncryptedUserInfo encryptUserInfo)
        {
            _log.Info("Dialing access point {0} ({1}, {2})", pDetails.PopID, pDetails.City, pDetails.CountryCode);
            return 0 == DialInterop.Connect(pDetails, encryptUserInfo);
        }

        public void CancelConnection()
        {
            DialInterop.CancelConnection();
        }

        public bool Disconnect()
        {
            return 0 == DialInterop.Disconnect();
        }

        /// <summary>
        /// The state of the last status callback; disconnected before any dial.
        /// </summary>
        public EnumDialConnectionState GetDialConnectionStatus()
        {
            return _connectionState;
        }

        private void OnDialConnStatusChanged(ConnectionCallbackData cbData)
        {
            _connectionState = (EnumDialConnectionState)cbData.state;
            DialConnectionStatusEventArg evt = new DialConnectionStatusEventArg();
            evt.DialConnectionData = cbData;
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        /// <summary>
        /// The dial request of an access point of the phonebook, with the number dialed under the
        /// current dialing properties; the caller adds the credentials. False for an unknown
        /// access point.
        /// </summary>
        public bool GetDialConnectionParameters(string popID, out ConnectionParameters connectStruct)
        {
            Pop pop = (null == Pb) ? null : Pb.PopList.Find(popID);
            if (null == pop)
            {
                _log.Error("No access point {0} in the phonebook", popID);
                connectStruct = new ConnectionParameters();
                return false;
            }
            connectStruct = ToConnectionParameters(pop);
            try
            {
                connectStruct.FullPhoneNumber = GetDialString(GetDialProperties(), popID);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "The dial string of access point {0} could not be formed", popID);
            }
            return true;
        }

        private ConnectionParameters ToConnectionParameters(Pop pop)
        {
            ConnectionParameters parameters = new ConnectionParameters();
            parameters.PopID = pop.PopID;
            parameters.CountryCode = pop.CountryCode;
            parameters.RegionCode = pop.RegionCode;
            parameters.City = pop.City;
            parameters.AreaCode = pop.AreaCode;
            parameters.PhoneNumber = pop.PhoneNumber;
            parameters.Prefix = pop.Prefix;
            parameters.Suffix = pop.Suffix;
            parameters.ScriptFile = pop.ScriptFile;
            parameters.DnsIP = pop.DnsIP;
            parameters.StaticDns = pop.IsStaticDns;
            parameters.sydeTixPop = pop.sydeTixPop;
            parameters.iSEELEnabled = pop.iSEELEnabled;
            parameters.MediaAccType = pop.MediaAccType;
            parameters.ISDN = pop.HasIsdn;
            parameters.ISDNSpeed = pop.ISDNSpeed;
            parameters.ModemSpeed = pop.ModemSpeed;
            parameters.AllCity = pop.AllCity;
            parameters.TapiCode = Pb.GetTapiCode(pop.CountryCode);
            return parameters;
        }

        /// <summary>
        /// The number the modem dials for the access point under these dialing properties; empty
        /// for an unknown access point.
        /// </summary>
        public string GetDialString(DialProperties dialProperties, string popID)
        {
            Pop pop = (null == Pb) ? null : Pb.PopList.Find(popID);
            if (null == pop)
            {
                return string.Empty;
            }
            ConnectionParameters selectedPop = ToConnectionParameters(pop);
            StringBuilder dialString = new StringBuilder(256);
            DialInterop.GetDialString(ref dialProperties, ref selectedPop, dialString);
            return dialString.ToString();
        }

        public DialProperties GetDialProperties()
        {
            DialProperties dialProperties = new DialProperties();
            DialInterop.GetDialProperties(ref dialProperties);
            return dialProperties;
        }

        public void SetDialProperties(DialProperties dialProperties)
        {
            DialInterop.SetDialProperties(dialProperties);
        }

        public bool IsAreaCodeRuleSupported(int tapiCode)
        {
            return DialInterop.IsAreaCodeRuleSupported(tapiCode);
        }

        public int GetDeviceCount()
        {
            return DialInterop.GetDeviceCount();
        }

        public bool GetRasDevice(int nIndex, out string szDevice, out string szDeviceType)
        {
            StringBuilder device = new StringBuilder(256);
            StringBuilder deviceType = new StringBuilder(256);
            bool found = DialInterop.GetRasDevice(nIndex, device, deviceType);
            szDevice = device.ToString();
            szDeviceType = deviceType.ToString();
            return found;
        }

        public DeviceStruct GetSelectedDevice()
        {
            DeviceStruct device = new DeviceStruct();
            DialInterop.GetSelectedDevice(ref device);
            return device;
        }

        public bool SetSelectedDevice(DeviceStruct deviceStruct)
        {
            return DialInterop.SetSelectedDevice(deviceStruct);
        }

        #region Locations of the phonebook

        /// <summary>
        /// The lists hold the names of the places with dial-up access; null while no phonebook is
        /// loaded.
        /// </summary>
        private static bool HasDialUp(int mediaAccType)
        {
            return 0 != (mediaAccType & DialerDef.MEDIA_ACCTYPE_DIALUP);
        }

        public List<string> GetCountryList()
        {
            return (null == Pb) ? null : Pb.CountryList.FindAll(c => HasDialUp(c.MediaAccType)).ConvertAll(c => c.Name);
        }

        public List<string> GetRegionList()
        {
            return (null == Pb) ? null : Pb.RegionList.FindAll(r => HasDialUp(r.MediaAccType)).ConvertAll(r => r.Name);
        }

        public List<string> GetRegionListForCountry(string countryCode)
        {
            return (null == Pb) ? null : Pb.RegionList.FindAll(r => r.CountryCode == countryCode && HasDialUp(r.MediaAccType)).ConvertAll(r => r.Name);
        }

        public List<string> GetCityList()
        {
            return (null == Pb) ? null : Pb.CityList.FindAll(c => HasDialUp(c.MediaAccType)).ConvertAll(c => c.Name);
        }

        public List<string> GetCityListForRegion(string regionCode)
        {
            return (null == Pb) ? null : Pb.CityList.FindAll(c => c.RegionCode == regionCode && HasDialUp(c.MediaAccType)).ConvertAll(c => c.Name);
        }

        public List<string> GetCityListForCountry(string countryCode)
        {
            return (null == Pb) ? null : Pb.CityList.FindAll(c => c.CountryCode == countryCode && HasDialUp(c.MediaAccType)).ConvertAll(c => c.Name);
        }

        public Country GetCountryByCode(string countryCode)
        {
            return (null == Pb) ? null : Pb.CountryList.FindCountryByCode(countryCode);
        }

        public Country GetCountryByName(string name)
        {
            return (null == Pb) ? null : Pb.CountryList.FindCountryByName(name);
        }

        public Region GetRegionByName(string name, string countryCode)
        {
            return (null == Pb) ? null : Pb.RegionList.FindRegionByName(name, countryCode);
        }

        public int GetTapiCode(string countryCode)
        {
            return (null == Pb) ? 0 : Pb.GetTapiCode(countryCode);
        }

        #endregion

        #region Access point searches

        // Each search answers with one search event carrying its access points under the caller's
        // transaction id.
        public void SearchCountryLevel(Guid transactionId, string countryCode)
        {
            SendSearchResult(transactionId, (null == Pb) ? null : Pb.SearchCountryLevel(countryCode));
        }

        public void SearchRegionLevel(Guid transactionId, string countryCode, string regionCode)
        {
            SendSearchResult(transactionId, (null == Pb) ? null : Pb.SearchRegionLevel(countryCode, regionCode));
        }

        public void SearchRegionCityLevel(Guid transactionId, string countryCode, string regionCode, string city)
        {
            SendSearchResult(transactionId, (null == Pb) ? null : Pb.SearchCityLevel(countryCode, regionCode, city));
        }

        public void SearchCityLevel(Guid transactionId, string countryCode, string city)
        {
            SendSearchResult(transactionId, (null == Pb) ? null : Pb.SearchCityLevel(countryCode, city));
        }

        private void SendSearchResult(Guid transactionId, List<Pop> pops)
        {
            DialSearchEventArg evt = new DialSearchEventArg();
            evt.SearchId = transactionId;
            evt.TransactionCount = 1;
            evt.TransactionIndex = 0;
            evt.PopList = pops ?? new List<Pop>();
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        #endregion

        /// <summary>
        /// Answers the client's session keep-alive.
        /// </summary>
        public bool KeepAlive()
        {
            return true;
        }
    }
}
