/*
 * Client-side WCF proxy for the dial service. Each method forwards its arguments to the matching
 * operation on ClientBase's Channel and returns what comes back, with no retry, default value or
 * exception handling of its own. Faults and communication errors therefore reach the caller, which
 * in DialMgr triggers the proxy rebuild and single retry. DialServiceFactory creates instances
 * through either the parameterless constructor or the binding-and-address constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;

namespace sydeTix.DialSDK
{
    /// <summary>
    /// Makes the debugger step over these one-line forwards, going from the caller straight into
    /// the channel call.
    /// </summary>
    [DebuggerStepThrough]
    public class DialServiceClient : ClientBase<IDialService>, IDialService
    {
        /// <summary>
        /// Takes its endpoint from the application's configuration for the IDialService contract.
        /// DialServiceFactory's parameterless CreateProxyObject uses this constructor.
        /// </summary>
        public DialServiceClient() {}
        public DialServiceClient(string endpointConfigurationName) : base(endpointConfigurationName) {}
        public DialServiceClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress) {}
        public DialServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress) {}
        /// <summary>
        /// Builds the client from a binding and address supplied in code, with no configuration
        /// lookup. The factory's other CreateProxyObject overload uses this constructor.
        /// </summary>
        public DialServiceClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress) {}

        public bool InitializeDial()
        {
            return Channel.InitializeDial();
        }

        public void UninitializeDial()
        {
            Channel.UninitializeDial();
        }

        public bool Connect(CDialConnectionParameters pDetails, CUserInfo encryptUserInfo)
        {
            return Channel.Connect(pDetails, encryptUserInfo);
        }

        public void CancelConnection()
        {
            Channel.CancelConnection();
        }

        public bool Disconnect()
        {
            return Channel.Disconnect();
        }

        public CDialConnectionParameters GetDialConnectionParameters(string popID)
        {
            return Channel.GetDialConnectionParameters(popID);
        }

        public EnumDialConnectionState GetDialConnectionStatus()
        {
            return Channel.GetDialConnectionStatus();
        }

        public string GetDialString(CDialProperties dialProperties, string popID)
        {
            return Channel.GetDialString(dialProperties, popID);
        }

        public CDialProperties GetDialProperties()
        {
            return Channel.GetDialProperties();
        }

        public void SetDialProperties(CDialProperties dialProperties)
        {
            Channel.SetDialProperties(dialProperties);
        }

        public int GetDeviceCount()
        {
            return Channel.GetDeviceCount();
        }

        /// <summary>
        /// Both out values are filled from the service's reply and passed straight back to the
        /// caller.
        /// </summary>
        public bool GetRasDevice(int nIndex, out string szDevice, out string szDeviceType)
        {
            return Channel.GetRasDevice(nIndex, out szDevice, out szDeviceType);
        }

        public bool GetSelectedDevice(out CDialupDeviceInfo deviceStruct)
        {
            return Channel.GetSelectedDevice(out deviceStruct);
        }

        public bool SetSelectedDevice(CDialupDeviceInfo deviceStruct)
        {
            return Channel.SetSelectedDevice(deviceStruct);
        }

        public List<string> GetCountryList()
        {
            return Channel.GetCountryList();
        }

        public List<string> GetCityList()
        {
            return Channel.GetCityList();
        }

        public List<string> GetCityListForRegion(string regionCode)
        {
            return Channel.GetCityListForRegion(regionCode);
        }

        public List<string> GetCityListForCountry(string countryCode)
        {
            return Channel.GetCityListForCountry(countryCode);
        }

        public List<string> GetRegionList()
        {
            return Channel.GetRegionList();
        }

        public List<string> GetRegionListForCountry(string countryCode)
        {
            return Channel.GetRegionListForCountry(countryCode);
        }

        public CDialCountry GetCountryByCode(string countryCode)
        {
            return Channel.GetCountryByCode(countryCode);
        }

        public CDialCountry GetCountryByName(string name)
        {
            return Channel.GetCountryByName(name);
        }

        public CDialRegion GetRegionByName(string name, string countryCode)
        {
            return Channel.GetRegionByName(name, countryCode);
        }

        public bool IsAreaCodeRuleSupported(int tapiCode)
        {
            return Channel.IsAreaCodeRuleSupported(tapiCode);
        }

        public int GetTapiCode(string countryCode)
        {
            return Channel.GetTapiCode(countryCode);
        }

        /// <summary>
        /// Returns only the search id. The POP results arrive later as search events, which DialMgr
        /// collects by that id.
        /// </summary>
        public Guid SearchCountryLevel(string countryCode)
        {
            return Channel.SearchCountryLevel(countryCode);
        }

        public Guid SearchRegionLevel(string countryCode, string regionCode)
        {
            return Channel.SearchRegionLevel(countryCode, regionCode);
        }

        public Guid SearchRegionCityLevel(string countryCode, string regionCode, string city)
        {
            return Channel.SearchRegionCityLevel(countryCode, regionCode, city);
        }

        public Guid SearchCityLevel(string countryCode, string city)
        {
            return Channel.SearchCityLevel(countryCode, city);
        }

        /// <summary>
        /// Marks this method as external code for the debugger. It is reached through
        /// DialServiceFactory.KeepAlive, which the factory registers with the event manager.
        /// </summary>
        [DebuggerNonUserCode]
        public bool KeepAlive()
        {
            return Channel.KeepAlive();
        }
    }
}
