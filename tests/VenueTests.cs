using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Http;
using sydeTix.Shared.VenueDiscovery;
using sydeTix.Updater;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// A web server on 127.0.0.1 that answers every request with the given handler.
    /// </summary>
    internal sealed class LocalWebServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly string Url;
        public string LastBody;

        public LocalWebServer(Action<HttpListenerContext> handler)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        var ctx = _listener.GetContext();
                        using (var reader = new StreamReader(ctx.Request.InputStream))
                        {
                            LastBody = reader.ReadToEnd();
                        }
                        handler(ctx);
                        ctx.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public static void Reply(HttpListenerContext ctx, int status, string body)
        {
            Reply(ctx, status, Encoding.UTF8.GetBytes(body));
        }

        public static void Reply(HttpListenerContext ctx, int status, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }

    /// <summary>
    /// 103 Http (one exchange through HttpConnector), 112 Updater (configuration download) and 155
    /// venue discovery (CorpNetworkDetection.xml rules). The venue tests switch the active profile
    /// in the registry for a moment, so tests that read it share this collection.
    /// </summary>
    [Collection("ActiveProfile")]
    public class VenueTests
    {
        [Fact]
        public void HttpGetReturnsStatusBodyAndHeadersOfTheLocalServer()
        {
            using (var server = new LocalWebServer(ctx =>
            {
                ctx.Response.Headers.Add("X-Venue", "HQ");
                LocalWebServer.Reply(ctx, 200, "hello " + ctx.Request.HttpMethod);
            }))
            {
                var http = new HttpConnector(server.Url);
                Assert.True(http.Connect(true));
                Assert.Equal("OK", http.Status);
                Assert.Equal("hello GET", http.ResponseData);
                Assert.Equal("HQ", http.GetResponseHeader("x-VENUE"));
            }
        }

        [Fact]
        public void HttpPostSendsTheFormWithEscapedValues()
        {
            using (var server = new LocalWebServer(ctx => LocalWebServer.Reply(ctx, 200, "ok")))
            {
                var http = new HttpConnector(server.Url, "POST");
                var form = new Dictionary<string, string> { { "a", "x y" }, { "b", "1&2" } };
                Assert.True(http.Connect(form, true));
                Assert.Equal("a=x%20y&b=1%262", server.LastBody);
            }
        }

        [Fact]
        public void HttpFailuresKeepTheErrorPageOrNameTheFailedMethod()
        {
            using (var server = new LocalWebServer(ctx => LocalWebServer.Reply(ctx, 404, "no such page")))
            {
                var http = new HttpConnector(server.Url + "missing");
                Assert.False(http.Connect(true));
                Assert.Equal("NotFound", http.Status);
                Assert.Equal("no such page", http.ResponseData);
            }

            // nothing listens on a port just released
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var refused = new HttpConnector("http://127.0.0.1:" + port + "/");
            Assert.False(refused.Connect(true));
            Assert.Equal(ConnectionErrors.GetFailure.ToString(), refused.Status);
            Assert.False(string.IsNullOrEmpty(refused.StatusMessage));
        }

        private static byte[] Zip(string name, string text)
        {
            using (var ms = new MemoryStream())
            {
                using (var zip = new ZipOutputStream(ms))
                {
                    zip.PutNextEntry(new ZipEntry(name));
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    zip.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }

        [Fact]
        public void ConfigurationUpdateDownloadsAndUnpacksTheServersZip()
        {
            string tempDir = UpdaterHelper.UpdateTempFolderPath;
            string zipPath = Path.Combine(tempDir, "ConfigurationData_test.zip");
            string unpacked = Path.Combine(tempDir, "VenueTestEngine.xml");
            var notices = new List<UpdateNotificationArg>();
            try
            {
                using (var server = new LocalWebServer(ctx =>
                {
                    ctx.Response.Headers.Add("Content-Disposition", "attachment; filename=ConfigurationData_test.zip");
                    LocalWebServer.Reply(ctx, 200, Zip("VenueTestEngine.xml", "<Engine/>"));
                }))
                {
                    List<string> files;
                    Assert.True(new UpdaterHelper().GetConfigurationUpdate(server.Url, out files, notices.Add));
                    Assert.Equal(new[] { Path.GetFullPath(unpacked) }, files);
                }
                Assert.Equal("<Engine/>", File.ReadAllText(unpacked));
                Assert.True(File.Exists(zipPath), "the zip is saved under the name the server gives");
                Assert.Equal(new[] { "Downloading the configuration file from the server...", "Download finished." },
                    notices.Select(n => n.NotificationMessage));
                Assert.All(notices, n => Assert.Equal(EnumUpdateNotificationCode.Info, n.NotificationCode));
            }
            finally
            {
                File.Delete(zipPath);
                File.Delete(unpacked);
            }
        }

        [Fact]
        public void ConfigurationUpdateReportsWhyNothingWasUpdated()
        {
            var notices = new List<UpdateNotificationArg>();
            List<string> files;
            int status = 304;
            using (var server = new LocalWebServer(ctx => LocalWebServer.Reply(ctx, status, status == 304 ? "" : "broken")))
            {
                Assert.False(new UpdaterHelper().GetConfigurationUpdate(server.Url, out files, notices.Add));
                Assert.Equal("No update is available", notices.Last().NotificationMessage);
                Assert.Equal(EnumUpdateNotificationCode.Error, notices.Last().NotificationCode);

                status = 500;
                Assert.False(new UpdaterHelper().GetConfigurationUpdate(server.Url, out files, notices.Add));
                Assert.Equal("Error during download,Please contact helpdesk for help", notices.Last().NotificationMessage);
                Assert.Empty(files);

                // no callback, no request
                int before = notices.Count;
                Assert.False(new UpdaterHelper().GetConfigurationUpdate(server.Url, out files, null));
                Assert.Equal(before, notices.Count);
            }
        }

        private const string CorpNetworkDetection =
            "<CorpNetworkDetection>" +
            "<Resources>" +
            "<URLs><URL name=\"URL.Intranet\"><URI>{0}</URI></URL></URLs>" +
            "<AssignedIP>" +
            "<IPRange name=\"IPRANGE.Lab\"><FromIP>127.0.0.2</FromIP><ToIP>127.0.0.200</ToIP></IPRange>" +
            "<IPRange name=\"IPRANGE.HQ\"><FromIP>127.0.0.0</FromIP><ToIP>127.0.0.1</ToIP></IPRange>" +
            "</AssignedIP>" +
            "</Resources>" +
            "<Venues>" +
            "<Venue type=\"Corporate\" name=\"Lab\">" +
            "<DiscoveryCriteria adapterType=\"any\" name=\"LabRule\"><PassScore>50</PassScore>" +
            "<Condition name=\"LabRange\" score=\"50\"><ResourceType>IPRANGE</ResourceType><ResourceName>IPRANGE.Lab</ResourceName></Condition>" +
            "</DiscoveryCriteria></Venue>" +
            "<Venue type=\"Corporate\" name=\"HQ\"><MessageUponDiscovery>At the office</MessageUponDiscovery>" +
            "<DiscoveryCriteria adapterType=\"any\" name=\"HQRule\"><PassScore>100</PassScore>" +
            "<Condition name=\"HQRange\" score=\"50\"><ResourceType>IPRANGE</ResourceType><ResourceName>IPRANGE.HQ</ResourceName></Condition>" +
            "<Condition name=\"Intranet\" score=\"50\"><ResourceType>URL</ResourceType><ResourceName>URL.Intranet</ResourceName></Condition>" +
            "</DiscoveryCriteria></Venue>" +
            "</Venues>" +
            "</CorpNetworkDetection>";

        /// <summary>
        /// Makes a fresh folder the active profile, runs the test, then puts the old profile back
        /// and reloads the venue store from it.
        /// </summary>
        private static void WithActiveProfile(string corpNetworkDetection, Action test)
        {
            string profile = Path.Combine(Path.GetTempPath(), "venue-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(profile);
            if (corpNetworkDetection != null)
            {
                File.WriteAllText(Path.Combine(profile, "CorpNetworkDetection.xml"), corpNetworkDetection);
            }
            string oldActive = ActivePath.GetActiveProfileId();
            string id = "VenueTest";
            using (var key = Registry.LocalMachine.CreateSubKey(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, id)))
            {
                key.SetValue("Path", profile);
            }
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", id);
            try
            {
                test();
            }
            finally
            {
                ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", oldActive ?? string.Empty);
                Registry.LocalMachine.DeleteSubKeyTree(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, id), false);
                VenueManager.VenueManagerInstance.UnInitialize();
                Directory.Delete(profile, true);
            }
        }

        private static INETAdapterAddressProperties Loopback()
        {
            return new NETAdapterAddressProperties(NetworkInterface.GetAllNetworkInterfaces()
                .First(ni => ni.NetworkInterfaceType == NetworkInterfaceType.Loopback));
        }

        [Fact]
        public void VenueDiscoveryFindsTheCorporateVenueWhoseRulesPass()
        {
            using (var server = new LocalWebServer(ctx => LocalWebServer.Reply(ctx, 200, "intranet")))
            {
                WithActiveProfile(string.Format(CorpNetworkDetection, server.Url), () =>
                {
                    var venues = VenueManager.VenueManagerInstance;
                    Assert.Equal(VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED, venues.Reload());
                    string message, id, type;

                    // 127.0.0.1 is outside the Lab range and inside HQ's; the intranet answers
                    Assert.Equal(VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED,
                        venues.DiscoverVenue(EnumMediaType.Ethernet, Loopback(), "", out message, out id, out type));
                    Assert.Equal(new[] { "HQ", "Corporate", "At the office" }, new[] { id, type, message });
                    Assert.Equal("HQ", venues.GetVenueDescription());

                    // a local-only lookup skips the intranet probe, so HQ scores 50 of 100
                    Assert.Equal(VENUE_DISCOVERY_RETURN_CODES.FAILED,
                        venues.DiscoverLocalVenue(EnumMediaType.WiFi, Loopback(), "", out message, out id, out type));
                    Assert.Equal("", id);
                });
            }
        }

        [Fact]
        public void VenueDiscoveryRefusesAMissingOrBrokenRuleFile()
        {
            string message, id, type;
            WithActiveProfile(null, () =>
            {
                Assert.Equal(VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA, VenueManager.VenueManagerInstance.Reload());
                Assert.Equal(VENUE_DISCOVERY_RETURN_CODES.ERROR_INITIALIZATION_NOT_DONE,
                    VenueManager.VenueManagerInstance.DiscoverVenue(EnumMediaType.Ethernet, Loopback(), "", out message, out id, out type));
            });
            WithActiveProfile(CorpNetworkDetection.Replace("type=\"Corporate\" name=\"HQ\"", "name=\"HQ\""), () =>
                Assert.Equal(VENUE_DISCOVERY_RETURN_CODES.ERROR_UNKNOWN_VENUE_TYPE, VenueManager.VenueManagerInstance.Reload()));
        }

        [Fact]
        public void CommentsBetweenVenuesRulesAndConditionsAreSkipped()
        {
            string commented = CorpNetworkDetection.Replace("</Venue><Venue", "</Venue><!-- head office --><Venue")
                .Replace("</DiscoveryCriteria></Venue></Venues>", "</DiscoveryCriteria><!-- wired --></Venue></Venues>")
                .Replace("</Condition><Condition", "</Condition><!-- intranet --><Condition");
            WithActiveProfile(commented, () =>
                Assert.Equal(VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED, VenueManager.VenueManagerInstance.Reload()));
        }
    }
}
