using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using sydeTix.AmIOn;
using sydeTix.Authentication;
using sydeTix.BasicStructs;
using sydeTix.GISTasks;
using sydeTix.GISUtil;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.NetworkStructs;
using sydeTix.RTNProtocolAgent;
using sydeTix.Stubs.HotspotGateway;
using sydeTix.Stubs.RTNServer;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// What an authenticator reports to the connection state machine that runs it.
    /// </summary>
    internal sealed class ProgressRecorder : IAuthenticationProgress
    {
        public readonly List<string> Reports = new List<string>();
        public object LastFailure;
        private readonly AutoResetEvent _reported = new AutoResetEvent(false);

        private void Add(string report)
        {
            lock (Reports) Reports.Add(report);
            _reported.Set();
        }

        public string WaitFor(string prefix, int ms = 30000)
        {
            var until = DateTime.Now.AddMilliseconds(ms);
            while (true)
            {
                lock (Reports)
                {
                    var found = Reports.FirstOrDefault(r => r.StartsWith(prefix));
                    if (found != null) return found;
                }
                if (DateTime.Now > until) return null;
                _reported.WaitOne(200);
            }
        }

        public void ReportBadCredentials(uint sessionId) { Add("BadCredentials"); }
        public void ReportAuthenticationSuccess(uint sessionId, string logonState, string redirectionUrl, int statusCode) { Add("Success " + statusCode); }
        public void ReportAuthenticationFailure(uint sessionId, IAuthenticationFailureObject failure) { LastFailure = failure; Add("Failure " + failure.GetMessage()); }
        public void ReportWaitingForCaptcha(uint sessionId, string captchaUrl) { Add("Captcha " + captchaUrl); }
        public void ReportCaptchaStatus(uint sessionId, ExternalAuthenticationStatus status) { Add("CaptchaStatus " + status); }
        public void ReportClosed(uint sessionId, IAuthenticationCloseResultObject result) { Add("Closed " + result.GetMessage()); }
        public void ReportGISParameters(uint sessionId, string accessLocation, string locationName, string loginURL) { Add("GIS " + locationName); }
        public void ReportDiagnosticRecord(uint sessionId, sydeTix.Constants.AuthenticationMethod authMethod, Dictionary<string, object> diagRecord) { Add("Diag " + authMethod); }
    }

    /// <summary>
    /// The one RTN server of the test run: the key the client agrees with it is kept by the client
    /// (its user preferences) and used again by later reports, as with the real server.
    /// </summary>
    internal static class SharedRtnServer
    {
        public static readonly RTNServer Instance = new RTNServer();

        public static void WriteConfig(string profile)
        {
            File.WriteAllText(Path.Combine(profile, "RTNConfig.xml"), "<RTNConfig><DNSConfig><HostnameSuffix>rtn.test</HostnameSuffix>"
                + "<DNSResponseTimeout>5000</DNSResponseTimeout><DNSServer>" + Instance.DnsServer + "</DNSServer></DNSConfig>"
                + "<TCPConfig><KeyExchange>" + Instance.KeyExchangeUrl + "</KeyExchange></TCPConfig></RTNConfig>");
        }

        public static bool WaitForReport(string report)
        {
            return AdapterTests.WaitFor(() => { lock (Instance.Reports) return Instance.Reports.Exists(r => r.StartsWith(report)); }, 15000);
        }
    }

    /// <summary>
    /// The hotspot gateway stand-in, its HTTPS certificate trusted the way this machine's Mono
    /// trusts a root (its user trust folder, OpenSSL hashed name of CN=localhost).
    /// </summary>
    internal sealed class TrustedGateway : IDisposable
    {
        public readonly HotspotGateway Gateway;
        private readonly string _trustFile;

        public TrustedGateway(string user, string password)
        {
            var pfx = Path.Combine(Path.GetDirectoryName(typeof(TrustedGateway).Assembly.Location), "Data", "gateway.pfx");
            var certificate = new X509Certificate2(pfx, "gateway");
            var trust = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(trust);
            _trustFile = Path.Combine(trust, "ce275665.0");
            File.WriteAllText(_trustFile, "-----BEGIN CERTIFICATE-----\n"
                + Convert.ToBase64String(certificate.RawData, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
            Gateway = new HotspotGateway(user, password, certificate);
        }

        public void Dispose()
        {
            Gateway.Dispose();
            File.Delete(_trustFile);
        }
    }

    /// <summary>
    /// The connections manager's hotspot logins (085 GIS tasks over 086 and 103 Http, 084 events)
    /// against the gateway stand-in, and the gateway reply parsing they rest on.
    /// </summary>
    [Collection("ActiveProfile")]
    public class ConnectionsTests
    {
        internal static NetworkInterface Loopback
        {
            get { return NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback); }
        }

        internal static Dictionary<AuthenticationKey, object> GisArgs(string probeUrl, string user, string password)
        {
            return new Dictionary<AuthenticationKey, object>
            {
                { AuthenticationKey.NetworkName, "StandInHotspot" },
                { AuthenticationKey.UserName, user },
                { AuthenticationKey.DomainName, "" },
                { AuthenticationKey.Password, password },
                { AuthenticationKey.iSEELEnabled, false },
                { AuthenticationKey.NetworkInterface, Loopback },
                { AuthenticationKey.InitialRedirectResponse, "" },
                { AuthenticationKey.InitialRedirectHeader, "HTTP/1.1 302 Found\r\nLocation: " + probeUrl + "\r\n" },
                { AuthenticationKey.UserAgent, "test" },
                { AuthenticationKey.HttpTimeoutMap, null },
            };
        }

        [Fact]
        public void GisLogsInAtTheGatewayAndLogsOff()
        {
            using (var trusted = new TrustedGateway("alice", "secret"))
            {
                var progress = new ProgressRecorder();
                IAuthenticator gis = new GisStateMachine(1, progress);
                gis.Authenticate(GisArgs(trusted.Gateway.ProbeUrl, "alice", "secret"));
                Assert.Equal("Success 17050", progress.WaitFor("Success") ?? string.Join("|", progress.Reports));
                Assert.Equal("GIS Stand-in gateway", progress.WaitFor("GIS"));
                Assert.True(trusted.Gateway.LoggedIn);

                gis.Close(5000);
                Assert.Equal("Closed LogoffSuccess", progress.WaitFor("Closed"));
                Assert.False(trusted.Gateway.LoggedIn);
            }
        }

        [Fact]
        public void GisAsksForNewCredentialsWhenTheGatewayRefusesThem()
        {
            using (var trusted = new TrustedGateway("alice", "secret"))
            {
                var progress = new ProgressRecorder();
                IAuthenticator gis = new GisStateMachine(2, progress);
                gis.Authenticate(GisArgs(trusted.Gateway.ProbeUrl, "alice", "wrong"));
                Assert.NotNull(progress.WaitFor("BadCredentials"));
                Assert.False(trusted.Gateway.LoggedIn);

                var retry = GisArgs(trusted.Gateway.ProbeUrl, "alice", "secret");
                gis.Reauthenticate(retry);
                Assert.Equal("Success 17050", progress.WaitFor("Success"));
                gis.Kill();
            }
        }

        [Fact]
        public void GisWithoutAnyGatewayReplyFailsTheLookup()
        {
            var progress = new ProgressRecorder();
            IAuthenticator gis = new GisStateMachine(3, progress);
            var args = GisArgs("", "alice", "secret");
            args[AuthenticationKey.InitialRedirectHeader] = "HTTP/1.1 200 OK\r\n";
            gis.Authenticate(args);
            Assert.NotNull(progress.WaitFor("Failure"));
            Assert.Equal(GisFailure.NoRedirectUrl, ((GisFailureObject)progress.LastFailure).NativeError);
        }

        [Fact]
        public void CaptchaGisTellsThePassedCaptchaAsConnected()
        {
            using (var server = new LocalWebServer(ctx => LocalWebServer.Reply(ctx, 200, ctx.Request.Url.AbsolutePath == "/results"
                ? "<WISPAccessGatewayParam><PreLoginStatusReply><MessageType>201</MessageType><ResponseCode>50</ResponseCode></PreLoginStatusReply></WISPAccessGatewayParam>"
                : "on the internet")))
            {
                var progress = new ProgressRecorder();
                IAuthenticator gis = StartCaptchaGis(5, progress, server.Url);
                Assert.Equal("Success 17050", progress.WaitFor("Success") ?? string.Join("|", progress.Reports));
                Assert.Equal("CaptchaStatus Connected", progress.WaitFor("CaptchaStatus"));
                gis.Kill();
            }
        }

        /// <summary>
        /// Starts a captcha login whose gateway at url asks for a captcha and serves its results.
        /// </summary>
        private static IAuthenticator StartCaptchaGis(uint session, ProgressRecorder progress, string url)
        {
            IAuthenticator gis = new CaptchaGISStateMachine(session, progress, new AmIOnConfig(new List<AmIOnURL> { new AmIOnURL(url + "probe", "test", "on the internet") }));
            var args = GisArgs(url, "alice", "secret");
            args[AuthenticationKey.InitialRedirectResponse] = "<WISPAccessGatewayParam><PreLogin><MessageType>200</MessageType><ResponseCode>0</ResponseCode>"
                + "<PreLoginURL>" + url + "captcha</PreLoginURL><PreLoginResultsURL>" + url + "results</PreLoginResultsURL></PreLogin></WISPAccessGatewayParam>";
            gis.Authenticate(args);
            return gis;
        }

        private static GISMessage Parse(string page)
        {
            GISMessage message;
            Assert.True(new GISMessageParser().ParseHTTP(page, out message));
            return message;
        }

        [Fact]
        public void GisRepliesAreReadByTheirMessageType()
        {
            var reply = (GISAuthReplyMessage)Parse("<html><!--<WISPAccessGatewayParam><AuthenticationReply><MessageType>120</MessageType>"
                + "<ResponseCode>50</ResponseCode><LogoffURL>https://gw/logoff?a=1&b=2</LogoffURL></AuthenticationReply></WISPAccessGatewayParam>--></html>");
            Assert.Equal((int)GISMessageParser.ResponseCode.LoginSuccess, reply.ResponseCode);
            Assert.Equal("https://gw/logoff?a=1&b=2", reply.LogoffURL);

            var refused = Parse("<WISPAccessGatewayParam><AuthenticationReply><MessageType>120</MessageType><ResponseCode>100</ResponseCode>"
                + "<ReplyMessage>bad password</ReplyMessage></AuthenticationReply></WISPAccessGatewayParam>");
            Assert.IsType<GISAuthReplyMessage>(refused);
            Assert.Equal((int)GISMessageParser.ResponseCode.LoginFailed, refused.ResponseCode);

            var redirect = (GISRedirectMessage)Parse("<WISPAccessGatewayParam xmlns:xsi=\"x\"><Redirect><MessageType>100</MessageType>"
                + "<ResponseCode>0</ResponseCode><LoginURL>https://gw/login</LoginURL></Redirect></WISPAccessGatewayParam>");
            Assert.Equal("https://gw/login", redirect.LoginURL);

            // a page without the gateway block is no message; an unclosed block is malformed
            Assert.Null(Parse("<html>portal</html>"));
            GISMessage none;
            Assert.False(new GISMessageParser().ParseHTTP("<WISPAccessGatewayParam><Redirect>", out none));
        }

        [Fact]
        public void GisMarkupBrokenByHandIsReadByTheLenientParser()
        {
            var reply = (GISAuthPollReplyMessage)Parse("<WISPAccessGatewayParam><AuthenticationPollReply><MessageType>140</MessageType>"
                + "<ResponseCode>201</ResponseCode><Delay>2</Delay><LoginResultsURL>https://gw/poll</LoginResultsURL><Oops>"
                + "</AuthenticationPollReply></WISPAccessGatewayParam>");
            Assert.Equal((int)GISMessageParser.ResponseCode.AuthenticationPending, reply.ResponseCode);
            Assert.Equal("https://gw/poll", reply.LoginResultsURL);
            Assert.Equal(2, reply.Delay);

            // the login URL is not taken from an abort login URL that comes before it
            var redirect = (GISRedirectMessage)Parse("<WISPAccessGatewayParam><Redirect><MessageType>100</MessageType><ResponseCode>0</ResponseCode>"
                + "<AbortLoginURL>https://gw/abort</AbortLoginURL><LoginURL>https://gw/login</LoginURL><Oops></Redirect></WISPAccessGatewayParam>");
            Assert.Equal("https://gw/login", redirect.LoginURL);
        }
    
        [Fact]
        public void RtnReportsAConnectionFailureToTheServerOfTheProfile()
        {
            string profile = Path.Combine(Path.GetTempPath(), "rtn-" + Guid.NewGuid().ToString("N"));
            string oldActive = ActivePath.GetActiveProfileId();
            Directory.CreateDirectory(profile);
            SharedRtnServer.WriteConfig(profile);
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, "9911")))
            {
                key.SetValue("Path", profile);
            }
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", "9911");
            try
            {
                RTNProtocol.RTNProtocolInstance.Initialize();
                var network = new OpenMobileNetwork(new WiFiNetwork { NetworkName = "Cafe|Corner with a long name", MacAddress = "00:11:22:33:44:55" });
                RTNProtocol.RTNProtocolInstance.SendConnectionFailureRTNRequests(network, null, ConnectionFailure.AmIOnFailure);
                Assert.True(SharedRtnServer.WaitForReport("F|AmIOnFailure|WiFi|CafeCorner with a long name|00:11:22:33:44:55||"));
            }
            finally
            {
                RTNProtocol.RTNProtocolInstance.UnInitialize();
                ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", oldActive ?? string.Empty);
                Directory.Delete(profile, true);
            }
        }

        [Fact]
        public void CaptchaGisReportsAFailedCaptchaAtOnce()
        {
            using (var server = new LocalWebServer(ctx => LocalWebServer.Reply(ctx, 200,
                "<WISPAccessGatewayParam><PreLoginStatusReply><MessageType>201</MessageType><ResponseCode>100</ResponseCode></PreLoginStatusReply></WISPAccessGatewayParam>")))
            {
                var progress = new ProgressRecorder();
                IAuthenticator gis = StartCaptchaGis(6, progress, server.Url);
                Assert.NotNull(progress.WaitFor("Failure", 15000));
                Assert.Equal(GisFailure.CaptchaFailure, ((GisFailureObject)progress.LastFailure).NativeError);
                Assert.Equal("CaptchaStatus Close", progress.WaitFor("CaptchaStatus"));
                gis.Kill();
            }
        }
    }
}
