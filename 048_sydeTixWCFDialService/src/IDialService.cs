/*
 * Declares the WCF contract that DialService implements, fixing which operations clients can call
 * and how each message is exchanged. Most operations are request-reply, so the client waits for a
 * result. UninitializeDial, CancelConnection and SetDialProperties are one-way, so the client gets
 * neither a reply nor a fault from them. The out parameters of GetRasDevice and GetSelectedDevice
 * travel back inside the reply message.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using sydeTix.ClientDefinitions;
using sydeTix.Constants;

namespace sydeTix.WCFDialService
{
    [ServiceContract(Namespace = "http://sydeTix.WCFDialService")]
    interface IDialService
    {
        /// <summary>
        /// This is a request-reply operation, so the caller receives the engine's success flag.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool InitializeDial();

        /// <summary>
        /// One-way: the call returns once the message is sent, so a failure during uninitialization
        /// is not reported back.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void UninitializeDial();

        [OperationContract(IsOneWay = false)]
        bool Connect(CDialConnectionParameters pDetails, CUserInfo encryptUserInfo);

        /// <summary>
        /// One-way: the client neither waits for cancellation to finish nor receives confirmation.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CancelConnection();

        [OperationContract(IsOneWay = false)]
        bool Disconnect();

        [OperationContract(IsOneWay = false)]
        CDialConnectionParameters GetDialConnectionParameters(string popID);

        [OperationContract(IsOneWay = false)]
        EnumDialConnectionState GetDialConnectionStatus();

        [OperationContract(IsOneWay = false)]
        string GetDialString(CDialProperties dialProperties, string popID);

        [OperationContract(IsOneWay = false)]
        CDialProperties GetDialProperties();

        /// <summary>
        /// One-way: the client cannot tell whether the properties were applied, and it would have
        /// to read them back with GetDialProperties to check.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetDialProperties(CDialProperties dialProperties);

        [OperationContract(IsOneWay = false)]
        int GetDeviceCount();

        /// <summary>
        /// Both out strings return with the bool in the reply. They describe the device at position
        /// nIndex.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool GetRasDevice(int nIndex, out string szDevice, out string szDeviceType);

        /// <summary>
        /// When the result is false, the service leaves deviceStruct null.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool GetSelectedDevice(out CDialupDeviceInfo deviceStruct);

        [OperationContract(IsOneWay = false)]
        bool SetSelectedDevice(CDialupDeviceInfo deviceStruct);
        
        //for countries finder
        [OperationContract(IsOneWay = false)]
        List<string> GetCountryList();

        [OperationContract(IsOneWay = false)]
        List<string> GetCityList();

        [OperationContract(IsOneWay = false)]
        List<string> GetCityListForRegion(string regionCode);

        [OperationContract(IsOneWay = false)]
        List<string> GetCityListForCountry(string countryCode);

        [OperationContract(IsOneWay = false)]
        List<string> GetRegionList();

        [OperationContract(IsOneWay = false)]
        List<string> GetRegionListForCountry(string countryCode);

        [OperationContract(IsOneWay = false)]
        CDialCountry GetCountryByCode(string countryCode);

        [OperationContract(IsOneWay = false)]
        CDialCountry GetCountryByName(string name);

        [OperationContract(IsOneWay = false)]
        CDialRegion GetRegionByName(string name, string countryCode);

        [OperationContract(IsOneWay = false)]
        bool IsAreaCodeRuleSupported(int tapiCode);

        [OperationContract(IsOneWay = false)]
        int GetTapiCode(string countryCode);
        
        /// <summary>
        /// Only a transaction ID is returned, and the search may still be running on the service's
        /// thread pool when the reply arrives.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        Guid SearchCountryLevel(string countryCode);

        [OperationContract(IsOneWay = false)]
        Guid SearchRegionLevel(string countryCode, string regionCode);

        [OperationContract(IsOneWay = false)]
        Guid SearchRegionCityLevel(string countryCode, string regionCode, string city);

        [OperationContract(IsOneWay = false)]
        Guid SearchCityLevel(string countryCode, string city);

        /// <summary>
        /// This is a request-reply operation, so each call is a full round trip to the session's
        /// service instance.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool KeepAlive();
    }
}
