using System;
using System.Collections.ObjectModel;

using sydeTix.ClientDefinitions;
using sydeTix.Constants;

namespace sydeTix.DialSDK
{
    /// <summary>
    /// The interface of the IDialMgr.
    /// </summary>
    public interface IDialMgr
    {
        /// <summary>
        /// Initializes the dial_mgr.
        /// </summary>
        bool InitializeDial();

        /// <summary>
        /// Uninitializes the dial_mgr.
        /// </summary>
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
        bool Connect(CDialConnectionParameters pDetails, CUserInfo encryptUserInfo);

        /// <summary>
        /// Cancels the phone number that is not reachable.
        /// </summary>
        void CancelConnection();

        /// <summary>
        /// Starts the dial-up disconnect process.
        /// </summary>
        /// <returns>
        /// true if dial-up disconnect process started.
        ///	false if not.
        /// </returns>
        bool Disconnect();

        /// <summary>
        /// Gets the connection property.
        /// </summary>
        /// <param name="popID">string</param>
        /// <returns>Connection parameters for the pop id</returns>
        CDialConnectionParameters GetDialConnectionParameters(string popID);

        /// <summary>
        /// Gets the connection status of the dialer; refreshes the status in the variables.
        /// </summary>
        /// <returns>EnumDialConnectionState</returns>
        EnumDialConnectionState GetDialConnectionStatus();

        /// <summary>
        /// Gets the dial string of the connection parameter and dial properties.
        /// </summary>
        /// <param name="dialProperties">CDialProperties properties and rule set used to build dialstring</param>
        /// <param name="popID">string unique identifier of POP or connection descriptor to be used</param>
        /// <returns>The RAS dial string.</returns>
        string GetDialString(CDialProperties dialProperties, string popID);

        /// <summary>
        /// Gets the dial properties of the connection.
        /// </summary>
        /// <returns>CDialProperties</returns>
        CDialProperties GetDialProperties();

        /// <summary>
        /// Sets the dial properties.
        /// </summary>
        /// <param name="dialProperties">CDialProperties</param>
        void SetDialProperties(CDialProperties dialProperties);

        /// <summary>
        /// Gets the number of RAS wan device count.
        /// </summary>
        /// <returns>int - Number of RAS wan device</returns>
        int GetDeviceCount();

        /// <summary>
        /// Gets the RAS diceve information.
        /// </summary>
        /// <param name="nIndex">index of device to go syan</param>
        /// <param name="szDevice">string</param>
        /// <param name="szDeviceType">string</param>
        /// <returns>true if given index is valid, false otherwise</returns>
        bool GetRasDevice(int nIndex, out string szDevice, out string szDeviceType);

        /// <summary>
        /// Gets the selected dialup device.
        /// </summary>
        /// <param name="deviceStruct">CDialupDeviceInfo</param>
        /// <returns>true when in NoDeviceforConnection mode false for all other cases</returns>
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
        bool SetSelectedDevice(CDialupDeviceInfo deviceStruct);

        /// <summary>
        /// Gets the complete list of SydeTix supported dialcountry codes.
        /// </summary>
        /// <returns>Collection of country codes</returns>
        ReadOnlyCollection<string> GetCountryList();

        /// <summary>
        /// Gets the list of all cities.
        /// </summary>
        /// <returns>Collection of city names</returns>
        ReadOnlyCollection<string> GetCityList();

        /// <summary>
        /// Gets the list of all cities for a specific region.
        /// </summary>
        /// <param name="regionCode">Region for which cities are requested</param>
        /// <returns>Collection of city names</returns>
        ReadOnlyCollection<string> GetCityListForRegion(string regionCode);

        /// <summary>
        /// Gets the list of all cities for a specific country.
        /// </summary>
        /// <param name="countryCode">country for which cities are requested</param>
        /// <returns>Collection of city names</returns>
        ReadOnlyCollection<string> GetCityListForCountry(string countryCode);

        /// <summary>
        /// GetRegionList returns a list of all regions (currently states ).
        /// </summary>
        /// <returns>Collection of region names</returns>
        ReadOnlyCollection<string> GetRegionList();

        /// <summary>
        /// GetRegionList for specific country returns list of all regions (currently states).
        /// </summary>
        /// <param name="countryCode">country for which cities are requested</param>
        /// <returns>Collection of region names</returns>
        ReadOnlyCollection<string> GetRegionListForCountry(string countryCode);

        /// <summary>
        ///  Returns the object of CCountry for a given country code.		
        /// </summary>
        /// <param name="countryCode">string</param>
        /// <returns>CDialCountry</returns>
        CDialCountry GetCountryByCode(string countryCode);

        /// <summary>
        /// Returns the object of CCountry for a given country Name.
        /// </summary>
        /// <param name="name">string</param>
        /// <returns>CDialCountry</returns>
        CDialCountry GetCountryByName(string name);

        /// <summary>
        /// GetRegionByName
        /// </summary>
        /// <param name="name">string</param>
        /// <param name="countryCode">string</param>
        /// <returns>CDialRegion</returns>
        CDialRegion GetRegionByName(string name, string countryCode);

        /// <summary>
        ///  Returns the true if country provides area code rules.
        /// </summary>
        /// <param name="tapiCode">country to be queried</param>
        /// <returns>true or false</returns>
        bool IsAreaCodeRuleSupported(int tapiCode);

        /// <summary>
        /// Returns the tapi code for the given country.
        /// </summary>
        /// <param name="countryCode">country to be queried</param>
        /// <returns>tapi code</returns>
        int GetTapiCode(string countryCode);

        /// <summary>
        /// Searches the pop list with the matching country code
        /// </summary>
        /// <param name="countryCode">string</param>
        /// <param name="onSearchComplete">Callback method</param>
        /// <returns>bool</returns>
        bool SearchCountryLevel(string countryCode, DialSearchCompleteDelegate onSearchComplete);

        /// <summary>
        ///  Searches the pop list with the matching country and state
        /// </summary>
        /// <param name="countryCode">string</param>
        /// <param name="regionCode">string</param>
        /// <param name="onSearchComplete">Callback method</param>
        /// <returns>bool</returns>
        bool SearchRegionLevel(string countryCode, string regionCode, DialSearchCompleteDelegate onSearchComplete);

        /// <summary>
        ///  Searches the pop list with the matching country, state and city
        /// </summary>
        /// <param name="countryCode">string</param>
        /// <param name="regionCode">string</param>
        /// <param name="city">string</param>
        /// <param name="onSearchComplete">Callback method</param>
        /// <returns>bool</returns>
        bool SearchRegionCityLevel(string countryCode, string regionCode, string city, DialSearchCompleteDelegate onSearchComplete);

        /// <summary>
        /// Searches the pop list with the matching country code and city
        /// </summary>
        /// <param name="countryCode">string</param>
        /// <param name="city">string</param>
        /// <param name="onSearchComplete">Callback method</param>
        /// <returns>bool</returns>
        bool SearchCityLevel(string countryCode, string city, DialSearchCompleteDelegate onSearchComplete);

        /// <summary>
        /// Subscribe to CDialConnectionStatusEventArg from sydeTixConnect
        /// </summary>
        void SubscribeDialEvents(Action<CDialConnectionStatusEventArg> handler);

        /// <summary>
        /// Unsubscribe to CDialConnectionStatusEventArg from sydeTixConnect
        /// </summary>
        void UnsubscribeDialEvents(Action<CDialConnectionStatusEventArg> handler);

    }
}
