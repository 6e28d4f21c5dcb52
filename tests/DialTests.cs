using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using sydeTix.Constants;
using sydeTix.Dial;
using sydeTix.DialAPI;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.galroLor;
using Xunit;
using static sydeTix.EngineDefinitions.DialInfo;

namespace sydeTix.Tests
{
    /// <summary>
    /// The engine's dial-up service over a phonebook in the active dial folder: a modem access point
    /// in San Jose and an ISDN one in Oakland (California), a modem one in New York, and France
    /// listed without access points. Dialing is DialConnMgr.dll's, which is not here.
    /// </summary>
    [Collection("ActiveProfile")]
    public class DialTests : IDisposable
    {
        private readonly string _dialPath = Path.Combine(Path.GetTempPath(), "dial-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldDialPath = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "ActiveDialPath");
        private readonly EngineEventLog _events;

        private static string PopLine(string country, string region, string city, string areaCode, string number, string popId, string media, string accessType, string isdn)
        {
            string[] fields = new string[35];
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = string.Empty;
            }
            fields[0] = country;
            fields[1] = region;
            fields[2] = city;
            fields[3] = areaCode;
            fields[4] = number;
            fields[5] = popId;
            fields[7] = "9";
            fields[15] = "56000";
            fields[16] = isdn;
            fields[19] = "true";
            fields[20] = "10.0.0.53";
            fields[26] = media;
            fields[28] = accessType;
            return string.Join(",", fields);
        }

        public DialTests()
        {
            string directory = Directory.CreateDirectory(Path.Combine(_dialPath, "directory")).FullName;
            File.WriteAllLines(Path.Combine(directory, "pbook.txt"), new[]
            {
                PopLine("US", "CA", "San Jose", "408", "5550100", "POP1", "MODEM", "4", "0"),
                PopLine("US", "CA", "Oakland", "510", "5550111", "POP2", "ISDN", "1", "2"),
                PopLine("US", "NY", "New York", "212", "5550123", "POP3", "MODEM", "4", "0"),
            });
            File.WriteAllLines(Path.Combine(directory, "region.txt"), new[] { "US,CA,California,CA", "US,NY,New York,NY", "FR,75,Paris,PA" });
            File.WriteAllLines(Path.Combine(directory, "country.txt"), new[] { "US,1,United States", "FR,33,France" });
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Consts.LocalMachine_MobilityClientConfigRegistryPath))
            {
                key.SetValue("ActiveDialPath", _dialPath);
            }
            _events = new EngineEventLog();
        }

        public void Dispose()
        {
            _events.Dispose();
            PhonebookMgr.Instance.UnloadPhonebook();
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "ActiveDialPath", _oldDialPath ?? string.Empty);
            Directory.Delete(_dialPath, true);
        }

        private List<T> Events<T>()
        {
            return _events.Events<T>();
        }

        /// <summary>
        /// Plays the dial connection manager reporting a connection change to the callback it was given.
        /// </summary>
        private static void ReportConnection(ConnectionState state, ActType actType)
        {
            object handler = typeof(DialUtility).GetField("_callbackHandler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(DialUtility.Instance);
            ConnectionCallbackData data = new ConnectionCallbackData();
            data.state = state;
            data.actType = actType;
            data.connData.parameters = new string[5];
            typeof(CallbackHandler).GetMethod("ConnectionStatusCallback", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(handler, new object[] { data });
        }

        [Fact]
        public void DialRequestIsBuiltFromThePhonebookAndDialingStopsAtTheDialConnectionManager()
        {
            // The phonebook loads; starting the dial library stops at DialConnMgr.dll
            DialUtility dial = DialUtility.Instance;
            Assert.False(dial.InitializeDial());
            Assert.Equal(EnumDialConnectionState.CONN_STATE_DISCONNECTED, dial.GetDialConnectionStatus());

            ConnectionParameters request;
            Assert.True(dial.GetDialConnectionParameters("POP2", out request));
            Assert.Equal("POP2", request.PopID);
            Assert.Equal("Oakland", request.City);
            Assert.Equal("CA", request.RegionCode);
            Assert.Equal("510", request.AreaCode);
            Assert.Equal("5550111", request.PhoneNumber);
            Assert.Equal("9", request.Prefix);
            Assert.Equal(1, request.TapiCode);
            Assert.Equal(sydeTix.DialPhonebook.DialerDef.MEDIA_ACCTYPE_ISDN1, request.MediaAccType);
            Assert.Equal(2, request.ISDN);
            Assert.Equal(128000, request.ISDNSpeed);
            Assert.True(request.StaticDns);
            Assert.Equal("10.0.0.53", request.DnsIP);
            Assert.True(request.sydeTixPop);

            request.UserName = "user@example.net";
            request.Password = "secret";
            EncryptedUserInfo user = new EncryptedUserInfo();
            user.m_UserName = request.UserName;
            user.m_Password = request.Password;
            Assert.Throws<DllNotFoundException>(() => dial.Connect(request, user));

            // The manager's status reports become the connection state and dial connection events
            ReportConnection(ConnectionState.CONN_STATE_CONNECTED, ActType.PRE_TUNNEL);
            Assert.Equal(EnumDialConnectionState.CONN_STATE_CONNECTED, dial.GetDialConnectionStatus());
            ReportConnection(ConnectionState.CONN_STATE_DISCONNECTED, ActType.POST_DISCONNECT);
            Assert.Equal(EnumDialConnectionState.CONN_STATE_DISCONNECTED, dial.GetDialConnectionStatus());
            Assert.True(AdapterTests.WaitFor(() => 2 == Events<DialConnectionStatusEventArg>().Count));
            Assert.Equal(new[] { ActType.PRE_TUNNEL, ActType.POST_DISCONNECT },
                Events<DialConnectionStatusEventArg>().ConvertAll(e => e.DialConnectionData.actType).ToArray());

            Assert.Throws<DllNotFoundException>(() => dial.UninitializeDial());
            Assert.Null(dial.GetCountryList());
        }

        /// <summary>
        /// Only places with dial-up access points are listed; an unknown access point builds no
        /// request; a search answers with one event carrying its access points under the caller's id.
        /// </summary>
        [Fact]
        public void PhonebookListsDialUpPlacesAndSearchesAnswerWithTheirAccessPoints()
        {
            DialUtility dial = DialUtility.Instance;
            Assert.True(PhonebookMgr.Instance.LoadPhoneBook());

            Assert.Equal(new[] { "United States" }, dial.GetCountryList().ToArray());
            Assert.Equal(new[] { "California", "New York" }, dial.GetRegionListForCountry("US").ToArray());
            Assert.Empty(dial.GetRegionListForCountry("FR"));
            Assert.Equal(new[] { "San Jose", "Oakland" }, dial.GetCityListForRegion("CA").ToArray());
            Assert.Equal(33, dial.GetTapiCode("FR"));
            Assert.Equal("US", dial.GetRegionByName("New York", "US").CountryCode);

            ConnectionParameters request;
            Assert.False(dial.GetDialConnectionParameters("POP9", out request));
            Assert.Equal(string.Empty, dial.GetDialString(new DialProperties(), "POP9"));

            Guid search = Guid.NewGuid();
            dial.SearchRegionLevel(search, "US", "CA");
            Assert.True(AdapterTests.WaitFor(() => Events<DialSearchEventArg>().Exists(e => e.SearchId == search)));
            DialSearchEventArg result = Events<DialSearchEventArg>().Find(e => e.SearchId == search);
            Assert.Equal(1, result.TransactionCount);
            Assert.Equal(0, result.TransactionIndex);
            Assert.Equal(new[] { "POP1", "POP2" }, result.PopList.ConvertAll(p => p.PopID).ToArray());
        }

        [Fact]
        public void AModemAccessPointsSpeedIsItsMaximumSpeed()
        {
            sydeTix.DialPhonebook.Pop pop = new sydeTix.DialPhonebook.Pop(PopLine("US", "CA", "San Jose", "408", "5550100", "POP1", "MODEM", "4", "0"), true);
            Assert.Equal(56000, pop.GetSpeed(0));
        }
    }
}
