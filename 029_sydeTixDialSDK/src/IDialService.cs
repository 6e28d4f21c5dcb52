using System.ServiceModel;
using System.Collections.Generic;
using System.ServiceModel.Channels;

using sydeTix.Constants;
using sydeTix.ClientDefinitions;

namespace sydeTix.DialSDK
{
    /// <summary>
    /// WCF contract that exposes the IDialMgr operations to other processes. It differs from
    /// IDialMgr in two ways: collections are returned as List&lt;string&gt; rather than
    /// ReadOnlyCollection&lt;string&gt;, and searches return a Guid instead of taking a callback,
    /// because a delegate cannot cross the service boundary. The Namespace and ConfigurationName
    /// values are part of the wire contract and the client configuration, so changing either breaks
    /// existing endpoints and proxies. UninitializeDial, CancelConnection and SetDialProperties are
    /// one-way: the caller gets no reply and does not learn whether they succeeded or threw. They
    /// must stay void, because WCF rejects one-way operations that return a value or have out
    /// parameters. GetRasDevice and GetSelectedDevice use out parameters, which WCF carries back in
    /// the reply message, so those two must remain request-reply. Reordering, renaming or changing
    /// the signature of any operation changes the contract, and deployed clients have to be
    /// regenerated to match.
    /// </summary>
    [ServiceContract(Namespace = "http://sydeTix.WCFDialService", ConfigurationName = "IDialService")]
    public interface IDialService
    {       
        /// <summary>
        /// Initializes the dial_mgr.
        /// </summary>
        [OperationContract]
        bool InitializeDial();

        /// <summary>
        /// Uninitializes the dial_mgr.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UninitializeDial();

        /// <summary>
        /// Starts the dial-up connection
        /// </summary>
        /// <param name="pDetails">CDialConnectionParameters</param>
        /// <param name="encryptUserInfo">CUserInfo</param>
        /// <returns>
        /// true if dial-up connection started.
        ///	false if not.
        /// </returns>
        [OperationContract]
        bool Connect(CDialConnectionParameters pDetails, CUserInfo encryptUserInfo);

        /// <summary>
        /// Cancels the phone number that is not reachable.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CancelConnection();

        /// <summary>
        /// Starts the dial-up disconnect process.
        /// </summary>
        /// <returns>
        /// true if dial-up disconnect process started.
        ///	false if not.
        /// </returns>
        [OperationContract]
        bool Disconnect();

        /// <summary>
        /// Gets the connection property.
        /// </summary>
        /// <param name="popID">string</param>
        /// <returns>Connection parameters for the pop id</returns>
        [OperationContract]
        CDialConnectionParameters GetDialConnectionParameters(string popID);

        /// <summary>
        /// Gets the connection status of the dialer; refreshes the status in the variables.
        /// </summary>
        /// <returns>EnumDialConnectionState</returns>
        [OperationContract]
        EnumDialConnectionState GetDialConnectionStatus();

        /// <summary>
        /// Gets the dial string of the connection parameter and dial properties.
        /// </summary>
        /// <param name="dialProperties">CDialProperties properties and rule set used to build dialstring</param>
        /// <param name="popID">string unique identifier of POP or connection descriptor to be used</param>
        /// <returns>The RAS dial string.</returns>
        [OperationContract]
        string GetDialString(CDialProperties dialProperties, string popID);

        /// <summary>
        /// Gets the dial properties of the connection.
        /// </summary>
        /// <returns>CDialProperties</returns>
        [OperationContract]
        CDialProperties GetDialProperties();

        /// <summary>
        /// Sets the dial properties.
        /// </summary>
        /// <param name="dialProperties">CDialProperties</param>
        [OperationContract(IsOneWay = true)]
        void SetDialProperties(CDialProperties dialProperties);

        /// <summary>
        /// Gets the number of RAS wan device count.
        /// </summary>
        /// <returns>int - Number of RAS wan device</returns>
        [OperationContract]
        int GetDeviceCount();

        /// <summary>
        /// Gets the RAS diceve information.
        /// </summary>
        /// <param name="nIndex">index of device to go syan</param>
        /// <param name="szDevice">string</param>
        /// <param name="szDeviceType">string</param>
        /// <returns>true if given index is valid, false otherwise</returns>
        [OperationContract]
        bool GetRasDevice(int nIndex, out string szDevice, out string szDeviceType);

        /// <summary>
        /// Gets the selected dialup device.
        /// </summary>
        /// <param name="deviceStruct">CDialupDeviceInfo</param>
        /// <returns>true when in NoDeviceforConnection mode false for all other cases</returns>
        [OperationContract]
        bool GetSelectedDevice(out CDialupDeviceInfo deviceStruct);

        /// <summary>
        /// Sets the selected dialup device.
        /// </summary>
        /// <param name="deviceStruct">CDialupDeviceInfo</param>
        /// <returns>
        /// <para>true when </para>
        /// <para>1 -  SUCCESS</para>
        /// <para>2 -  FAILURE</para>
        /// <para>3 -  NOT CONNECTED</para>
        /// <para>4 -  FAILURE When connected and user click on ok without changing device,</para> 
        ///</returns>
        [OperationContract]
        bool SetSelectedDevice(CDialupDeviceInfo deviceStruct);

        /// <summary>
        /// Gets the complete list of SydeTix supported dialcountry codes.
        /// </summary>
        /// <returns>Collection of country codes</returns>
        [OperationContract]
        List<string> GetCountryList();

        /// <summary>
        /// Gets the list of all cities.
        /// </summary>
        /// <returns>Collection of city names</returns>
        [OperationContract]
        List<string> GetCityList();

        /// <summary>
        /// Gets the list of all cities for a specific region.
        /// </summary>
        /// <param name="regionCode">Region for which cities are requested</param>
        /// <returns>Collection of city names</returns>
        [OperationContract]
        List<string> GetCityListForRegion(string regionCode);

        /// <summary>
        /// Gets the list of all cities for a specific country.
        /// </summary>
        /// <param name="countryCode">country for which cities are requested</param>
        /// <returns>Collection of city names</returns>
        [OperationContract]
        List<string> GetCityListForCountry(string countryCode);

        /// <summary>
        /// GetRegionList returns a list of all regions (currently states ).
        /// </summary>
        /// <returns>Collection of region names</returns>
        [OperationContract]
        List<string> GetRegionList();

        /// <summary>
        /// GetRegionList for specific country returns list of all regions (currently states).
        /// </summary>
        /// <param name="countryCode">country for which cities are requested</param>
        /// <returns>Collection of region names</returns>
        [OperationContract]
        List<string> GetRegionListForCountry(string countryCode);

        /// <summary>
        ///  Returns the object of CCountry for a given country code.		
        /// </summary>
        /// <param name="countryCode">string</param>
        /// <returns>CDialCountry</returns>
        [OperationContract]
        CDialCountry GetCountryByCode(string countryCode);

        /// <summary>
        /// Returns the object of CCountry for a given country Name.
        /// </summary>
        /// <param name="name">string</param>
        /// <returns>CDialCountry</returns>
        [OperationContract]
        CDialCountry GetCountryByName(string name);

        /// <summary>
        /// GetRegionByName
        /// </summary>
        /// <param name="name">string</param>
        /// <param name="countryCode">string</param>
        /// <returns>CDialRegion</returns>
        [OperationContract]
        CDialRegion GetRegionByName(string name, string countryCode);

        /// <summary>
        ///  Returns the true if country provides area code rules.
        /// </summary>
        /// <param name="tapiCode">country to be queried</param>
        /// <returns>true or false</returns>
        [OperationContract]
        bool IsAreaCodeRuleSupported(int tapiCode);

        /// <summary>
        /// Returns the tapi code for the given country.
        /// </summary>
        /// <param name="countryCode">country to be queried</param>
        /// <returns>tapi code</returns>
        [OperationContract]
        int GetTapiCode(string countryCode);

        /// <summary>
        /// Searches the pop list with the matching country code
        /// </summary>
        /// <param name="countryCode">string</param>
        /// <returns>Guid</returns>
        [OperationContract]
        System.Guid SearchCountryLevel(string countryCode);

        /// <summary>
        ///  Searches the pop list with the matching country and state
        /// </summary>
        /// <param name="countryCode">string</param>
        /// <param name="regionCode">string</param>
        /// <returns>Guid</returns>
        [OperationContract]
        System.Guid SearchRegionLevel(string countryCode, string regionCode);

        /// <summary>
        ///  Searches the pop list with the matching country, state and city
        /// </summary>
        /// <param name="countryCode">string</param>
        /// <param name="regionCode">string</param>
        /// <param name="city">string</param>
        /// <returns>Guid</returns>
        [OperationContract]
        System.Guid SearchRegionCityLevel(string countryCode, string regionCode, string city);

        /// <summary>
        /// Searches the pop list with the matching country code and city
        /// </summary>
        /// <param name="countryCode">string</param>
        /// <param name="city">string</param>        
        /// <returns>Guid</returns>        
        [OperationContract]
        System.Guid SearchCityLevel(string countryCode, string city);
        
        /// <summary>
        /// Request-reply operation that takes no data. A client can call it to check that the
        /// service still answers and to keep its session or channel from idling out. Because it is
        /// not one-way, a dead channel surfaces as a fault on the caller's side.
        /// </summary>
        [OperationContract]
        bool KeepAlive();
    }
}
