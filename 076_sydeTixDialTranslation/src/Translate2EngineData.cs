/*
 * Maps four client-contract types back into the engine's DialInfo structures, the reverse of
 * Translate2ClientContract, copying each field unchanged. The methods are Convert extension
 * overloads chosen by source type. Only the DialProperties mapper tests its source for null. No
 * phonebook or event types are mapped in this direction, so Pop, Country and Region data only ever
 * flow toward the client.
 */
using System;

namespace sydeTix.DialTranslation
{
    public static class Translate2EngineData
    {
        public static EngineDefinitions.DialInfo.DialProperties Convert(this ClientDefinitions.CDialProperties src)
        {
            EngineDefinitions.DialInfo.DialProperties o;
            // The result is created before the null test. A null src therefore yields a
            // default-constructed DialProperties rather than null, and a caller cannot tell a
            // missing source from the return value.
            o = new EngineDefinitions.DialInfo.DialProperties();
            if (null != src)
            {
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
            }
            return o;
        }

        public static EngineDefinitions.DialInfo.ConnectionParameters Convert(this ClientDefinitions.CDialConnectionParameters src)
        {
            // The object initializer lists the same 27 fields as the client-side mapper. A field
            // left out here keeps the engine type's default value with no error.
            EngineDefinitions.DialInfo.ConnectionParameters o
                = new EngineDefinitions.DialInfo.ConnectionParameters()
                {
                    AllCity = src.AllCity,
                    AreaCode = src.AreaCode,
                    City = src.City,
                    CountryCode = src.CountryCode,
                    DialAttempts = src.DialAttempts,
                    DnsIP = src.DnsIP,
                    Domain = src.Domain,
                    FilMediaType = src.FilMediaType,
                    FullPhoneNumber = src.FullPhoneNumber,
                    sydeTixPop = src.sydeTixPop,
                    ISDN = src.ISDN,
                    ISDNSpeed = src.ISDNSpeed,
                    iSEELEnabled = src.iSEELEnabled,
                    MediaAccType = src.MediaAccType,
                    ModemSpeed = src.ModemSpeed,
                    Password = src.Password,
                    PhoneNumber = src.PhoneNumber,
                    PopID = src.PopID,
                    PopType = src.PopType,
                    Prefix = src.Prefix,
                    RegionCode = src.RegionCode,
                    ScriptFile = src.ScriptFile,
                    SessionID = src.SessionID,
                    StaticDns = src.StaticDns,
                    Suffix = src.Suffix,
                    TapiCode = src.TapiCode,
                    UserName = src.UserName
                };
            return o;
        }

        public static EngineDefinitions.DialInfo.DeviceStruct Convert(this ClientDefinitions.CDialupDeviceInfo src)
        {
            // Only the device name and type exist on either side, so the mapping is complete.
            EngineDefinitions.DialInfo.DeviceStruct o
                = new EngineDefinitions.DialInfo.DeviceStruct()
                {
                    DeviceName = src.DeviceName,
                    DeviceType = src.DeviceType
                };
            return o;
        }

        public static EngineDefinitions.DialInfo.EncryptedUserInfo Convert(this ClientDefinitions.CUserInfo src)
        {
            // The client UserName and Password land in m_UserName and m_Password exactly as given;
            // nothing is transformed here.
            EngineDefinitions.DialInfo.EncryptedUserInfo o
                = new EngineDefinitions.DialInfo.EncryptedUserInfo()
                {
                    m_UserName = src.UserName,
                    m_Password = src.Password
                };
            return o;
        }
    }
}
