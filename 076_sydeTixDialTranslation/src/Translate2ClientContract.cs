/*
 * Maps engine dial settings and phonebook records into client-contract objects by copying fields
 * one to one into a newly created instance. Every method is an extension overload named Convert,
 * so the source's static type selects the mapping, and src.Convert() and
 * Translate2ClientContract.Convert(src) mean the same call. Only the Country and Region mappers
 * test their source for null; the others read from src directly. EventTranslator uses the Pop and
 * ConnectionCallbackData mappers when it builds client event arguments.
 */
using System;
using System.Collections.Generic;

namespace sydeTix.DialTranslation
{
    public static class Translate2ClientContract
    {
        /// <summary>
        /// Copies the ten dialing-location settings. A field added to DialProperties is not carried
        /// across unless it is listed here and in the reverse mapper in Translate2EngineData.
        /// </summary>
        public static ClientDefinitions.CDialProperties Convert(this EngineDefinitions.DialInfo.DialProperties src)
        {
            ClientDefinitions.CDialProperties o = new ClientDefinitions.CDialProperties();
            o.Access = src.Access;
            o.AreaCode = src.AreaCode;
            o.AreaCodeRule = src.AreaCodeRule;
            o.CallWaiting = src.CallWaiting;
            o.Country = src.Country;
            o.DialTonePulse = src.DialTonePulse;
            o.DisableCallWaiting = src.DisableCallWaiting;
            o.SameLocation = src.SameLocation;
            o.strAreaCode = src.strAreaCode;
            o.TapiCode = src.TapiCode;
            return o;
            
        }

        /// <summary>
        /// Copies all 27 connection fields unchanged, credentials included. The list mirrors the
        /// object initializer in Translate2EngineData, so both must change together for a round
        /// trip to keep every field.
        /// </summary>
        public static ClientDefinitions.CDialConnectionParameters Convert(this EngineDefinitions.DialInfo.ConnectionParameters src)
        {
            ClientDefinitions.CDialConnectionParameters o = new ClientDefinitions.CDialConnectionParameters();
            o.AllCity = src.AllCity;
            o.AreaCode = src.AreaCode;
            o.City = src.City;
            o.CountryCode = src.CountryCode;
            o.DialAttempts = src.DialAttempts;
            o.DnsIP = src.DnsIP;
            o.Domain = src.Domain;
            o.FilMediaType = src.FilMediaType;
            o.FullPhoneNumber = src.FullPhoneNumber;
            o.sydeTixPop = src.sydeTixPop;
            o.ISDN = src.ISDN;
            o.ISDNSpeed = src.ISDNSpeed;
            o.iSEELEnabled = src.iSEELEnabled;
            o.MediaAccType = src.MediaAccType;
            o.ModemSpeed = src.ModemSpeed;
            o.Password = src.Password;
            o.PhoneNumber = src.PhoneNumber;
            o.PopID = src.PopID;
            o.PopType = src.PopType;
            o.Prefix = src.Prefix;
            o.RegionCode = src.RegionCode;
            o.ScriptFile = src.ScriptFile;
            o.SessionID = src.SessionID;
            o.StaticDns = src.StaticDns;
            o.Suffix = src.Suffix;
            o.TapiCode = src.TapiCode;
            o.UserName = src.UserName;
            return o;
        }

        public static ClientDefinitions.CDialupDeviceInfo Convert(this EngineDefinitions.DialInfo.DeviceStruct src)
        {
            ClientDefinitions.CDialupDeviceInfo o = new ClientDefinitions.CDialupDeviceInfo();
            o.DeviceName = src.DeviceName;
            o.DeviceType = src.DeviceType;
            return o;
        }

        /// <summary>
        /// The m_UserName and m_Password values are assigned as they are; this mapper does no
        /// encoding or decoding.
        /// </summary>
        public static ClientDefinitions.CUserInfo Convert(this EngineDefinitions.DialInfo.EncryptedUserInfo src)
        {
            ClientDefinitions.CUserInfo o = new ClientDefinitions.CUserInfo();
            o.UserName = src.m_UserName;
            o.Password = src.m_Password;
            return o;
        }

        public static sydeTix.ClientDefinitions.CDialCountry Convert(this sydeTix.DialPhonebook.Country src)
        {
            sydeTix.ClientDefinitions.CDialCountry o = null;
            // Null in gives null out, unlike the mappers above, which build an object from src
            // unconditionally.
            if (null != src)
            {
                o = new ClientDefinitions.CDialCountry();

                o.AllCitySort = src.AllCitySort;
                o.Code = src.Code;
                o.InUse = src.InUse;
                o.MediaAccType = src.MediaAccType;
                o.Name = src.Name;
                o.TapiCode = src.TapiCode;
            }            
            return o;
        }

        public static sydeTix.ClientDefinitions.CDialRegion Convert(this sydeTix.DialPhonebook.Region src)
        {
            sydeTix.ClientDefinitions.CDialRegion o = null;
            if (null != src)
            {
                o = new ClientDefinitions.CDialRegion();

                o.Abbr = src.Abbr;
                o.Code = src.Code;
                o.CountryCode = src.CountryCode;
                o.MediaAccType = src.MediaAccType;
                o.Name = src.Name;
            }
            return o;
        }

        public static sydeTix.ClientDefinitions.CDialConnectionData Convert(this EngineDefinitions.DialInfo.ConnectionCallbackData src)
        {
            ClientDefinitions.CDialConnectionData o = new ClientDefinitions.CDialConnectionData();
            // The raw actType and state values are cast numerically with no range check. A number
            // that has no matching member in the client enum passes through as that number instead
            // of failing.
            o.ActType = (Constants.EnumDialActType)src.actType;
            o.Error = src.connData.nError;
            // Error, message id and parameter fields are lifted out of the nested connData record
            // into the flat client object.
            o.InfoMessageId = src.connData.strInfoMessageId;
            o.NParameters = src.connData.nParameters;
            o.Parameters = src.connData.parameters;
            o.State = (Constants.EnumDialConnectionState)src.state;
            return o;
        }

        public static sydeTix.ClientDefinitions.CDialPop Convert(this sydeTix.DialPhonebook.Pop src)
        {
            ClientDefinitions.CDialPop o = new ClientDefinitions.CDialPop();

            o.AreaCode = src.AreaCode;
            o.City = src.City;
            o.CountryCode = src.CountryCode;
            o.MediaAccType = src.MediaAccType;
            o.PhoneNumber = src.PhoneNumber;
            o.PopID = src.PopID;
            o.RegionCode = src.RegionCode;
            return o;
        }

        /// <summary>
        /// Returns a new list in the same order, and an empty source gives an empty list.
        /// EventTranslator reaches the same per-item mapping through List.ConvertAll instead of
        /// this overload.
        /// </summary>
        public static List<sydeTix.ClientDefinitions.CDialPop> Convert(this List<sydeTix.DialPhonebook.Pop> src)
        {
            List<sydeTix.ClientDefinitions.CDialPop> l
                = new List<ClientDefinitions.CDialPop>();

            foreach (sydeTix.DialPhonebook.Pop pop in src)
            {
                // Overload resolution on the Pop argument picks the single-item mapper, not this
                // list overload again.
                l.Add(Convert(pop));
            }

            return l;
        }
    }
}
