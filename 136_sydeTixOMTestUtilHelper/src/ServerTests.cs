/*
 * Checks whether a set of configured servers can be reached over HTTP, optionally through the
 * system proxy, and writes a pass or fail line for each one to a verbose log. Initialize parses a
 * space-separated parameter string into proxy settings and marks the object ready. PerformTest
 * then impersonates the logged-on user and opens the log. It collects URLs from the AmIOn config,
 * the dialer ID setting, the speed-test providers and three XML files, and sends each URL to
 * TestServer. TestServer issues one GET per URL with the stored proxy settings.
 */
using sydeTix.galroLor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.Constants;
using sydeTix.AmIOn;
using sydeTix.ConfigMgr;
using System.Net;
using sydeTix.NetworkConnectionsProfiler;

namespace sydeTix.OMTestUtilHelper
{
    /// <summary>
    /// NONE matches no case in TestUtilHelper.PerformTest, so that call returns "Invalid Test"
    /// without running anything.
    /// </summary>
    public enum TestSuite
    {
        NONE,
        SERVERTESTS
    }

    /// <summary>
    /// Chosen by the second parameter token. OPEN is also the default value when "true" is given
    /// with no second token.
    /// </summary>
    enum ProxyType
    {
        OPEN,
        WINDOWS,
        ACCOUNT
    }

    /// <summary>
    /// Callers must call Initialize and get true before PerformTest. ServerTests.PerformTest
    /// otherwise returns "Not Initialized" without testing.
    /// </summary>
    interface ITest
    {
        bool Initialize(string testParams, bool isSynchronous, out string result);

        void PerformTest(out string result);
    }

    /// <summary>
    /// Maps a root ServiceInterface element holding repeated Service elements, each with a Name
    /// attribute and a URL child element. Both ServiceInterface.xml and ServerDB.xml are read into
    /// this type.
    /// </summary>
    [XmlRootAttribute("ServiceInterface", IsNullable= false)]
    public class UpdateService
    {
        /// <summary>
        /// Each Service element becomes one entry, and PerformTest tests each entry's URL in list
        /// order.
        /// </summary>
        [XmlElementAttribute(ElementName =  "Service", Type = typeof(sydeTixServerURL))]
        public List<sydeTixServerURL> ResourceList { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to build the object while
        /// deserializing.
        /// </summary>
        public UpdateService()
        {
        }
    }

    /// <summary>
    /// Maps a SoftwareImageSpec root whose BinarySource child carries the update URL in its URL
    /// attribute.
    /// </summary>
    [XmlRootAttribute("SoftwareImageSpec", IsNullable = false)]
    public class SoftwareUpdateService
    {
        [XmlElementAttribute("BinarySource")]
        public sydeTixSoftwareServerURL updateURL { get; set; }

        public SoftwareUpdateService()
        {
        }
    }

    public class sydeTixSoftwareServerURL
    {
        [XmlAttribute("URL")]
        public string URL { get; set; }
    }

    public class sydeTixServerURL
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlElementAttribute("URL")]
        public string URL { get; set; }
    }

    class ServerTests : ITest
    {
        /// <summary>
        /// The proxy fields are written by ParseParams and read by TestServer, so Initialize must
        /// run before PerformTest for them to take effect.
        /// </summary>
        bool useProxy = false;
        ProxyType proxTyp;
        string username = string.Empty;
        string password = string.Empty;
        string domain = string.Empty;

        /// <summary>
        /// Set only when ParseParams succeeds; PerformTest checks it before doing any work.
        /// </summary>
        bool isInitialized = false;
        /// <summary>
        /// Stays null until PerformTest creates it after impersonation. TestServer logs through it,
        /// so it must not be called before that.
        /// </summary>
        VerboseLogger vl = null;

        public ServerTests()
        {
        }

        #region ITest Members

        /// <summary>
        /// Token 0 turns the proxy on only when it equals "true", ignoring case. Token 1 picks the
        /// proxy type. For "account", tokens 2 and 3 are the username and password and token 4 is
        /// an optional domain. Returns false with a message in result when a required token is
        /// missing or the type is unknown. For example, "true account user1 pw1 corp" sets ACCOUNT
        /// with domain "corp", and "false" just returns true with no proxy.
        /// </summary>
        bool ParseParams(string testParams, out string result)
        {
            bool lret = false;
            result = string.Empty;
            string[] parts = testParams.Split(' ');
            if (!string.IsNullOrEmpty(parts[0]) && parts[0].ToLower().Equals("true"))
            {
                useProxy = true;
                if (parts.Length > 1 && !string.IsNullOrEmpty(parts[1]))
                {
                    // Unlike token 0, the type token is matched case-sensitively, so "Open" falls
                    // to the default branch.
                    switch (parts[1])
                    {
                        case "open":
                            proxTyp = ProxyType.OPEN;
                            break;
                        case "windows":
                            proxTyp = ProxyType.WINDOWS;
                            break;
                        case "account":
                            proxTyp = ProxyType.ACCOUNT;
                            if (parts.Length > 2 && !string.IsNullOrEmpty(parts[2]))
                                username = parts[2];
                            else
                            {
                                result = "Please provide username for proxy authentication";
                                return lret;
                            }

                            if (parts.Length > 3 && !string.IsNullOrEmpty(parts[3]))
                                password = parts[3];
                            else
                            {
                                result = "Please provide password for proxy authentication";
                                return lret;
                            }

                            // The domain is taken only when there are exactly five tokens, so a
                            // sixth token means the domain stays empty.
                            if (parts.Length == 5 && !string.IsNullOrEmpty(parts[4]))
                                domain = parts[4];

                            break;
                        default:
                            result = "Please provide type information";
                            return lret;
                    }
                }
            }

            // Any token 0 other than "true" reaches here with useProxy left false, which counts as
            // success.
            return true;
        }

        /// <summary>
        /// Sends a single GET to url and logs one result line. A 2xx or 1xx response passes and a
        /// 3xx fails. A WebException whose message mentions 403, 400 or 500 still passes, because
        /// the server did answer. Any other exception fails. Errors are logged and not rethrown, so
        /// one bad URL does not stop the calling loop.
        /// </summary>
        private void TestServer(string url )
        {
            vl.Log(String.Format("Testing  Server: {0}. Requesting a GET", url));

            try
            {
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Accept = null;
                // With redirects off, a redirect comes back as a 3xx status, which the check below
                // logs as a failure.
                request.AllowAutoRedirect = false;
                request.AllowWriteStreamBuffering = true;
                request.AuthenticationLevel = System.Net.Security.AuthenticationLevel.None;
                request.AutomaticDecompression = DecompressionMethods.None;
                // NoCacheNoStore makes each GET go to the server, not to a cached response.
                request.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                request.ConnectionGroupName = null;
                request.ContinueDelegate = null;
                request.CookieContainer = null;
                request.Credentials = null;
                request.Expect = null;
                request.Headers = new WebHeaderCollection();
                request.ImpersonationLevel = TokenImpersonationLevel.None;
                request.KeepAlive = false;
                request.MediaType = null;
                request.Pipelined = false;
                request.PreAuthenticate = false;
                request.ProtocolVersion = HttpVersion.Version11;
                // This sets the process-wide default proxy for WebRequest, not only this request.
                // The Proxy property is set explicitly below in both branches.
                WebRequest.DefaultWebProxy = null;
                // Both timeouts are in milliseconds, so a silent server fails after 20 seconds.
                request.ReadWriteTimeout = 20000;
                request.Referer = null;
                request.SendChunked = false;
                request.Timeout = 20000;
                request.UnsafeAuthenticatedConnectionSharing = false;
                request.UseDefaultCredentials = false;

                if (request == null)
                {
                    throw new WebException("Bad request " + url);
                }

                if (useProxy)
                {
                    // OPEN and WINDOWS both use the system proxy with the current user's default
                    // credentials. Because PerformTest impersonates before calling this, that user
                    // is the impersonated one.
                    request.Proxy = WebRequest.GetSystemWebProxy();
                    request.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                    
                    // ACCOUNT replaces the default credentials with the username, password and
                    // domain parsed from the parameters.
                    if (proxTyp == ProxyType.ACCOUNT)
                    {
                        NetworkCredential netCreds = new NetworkCredential(username, password);
                        netCreds.Domain = domain;
                        request.Proxy.Credentials = netCreds;
                    }
                }
                else
                {
                    request.Proxy = null;
                }

                var httpResponse = (HttpWebResponse)request.GetResponse();
                HttpStatusCode statusCode = httpResponse.StatusCode;
                vl.Log(String.Format("Response recieved from Server: HTTP Status Code : {0} Description : {1}", (int)statusCode, httpResponse.StatusCode.ToString() ) );

                // 3xx is checked by range on the numeric code. For example, 302 fails, while 200
                // and 204 pass.
                if (((int)statusCode >= 300 && (int)statusCode < 400))
                {
                    vl.Log("Test Result = Failed");
                }
                else
                {
                    vl.Log("Test Result = Pass");
                }
            }
            catch (WebException wex)
            {
                vl.Log(String.Format("WebException Status={0} Message={1}", wex.Status, wex.Message));

                // HttpWebRequest throws WebException for 4xx and 5xx responses. The status is
                // found by searching the message text, so statuses other than these three, such as
                // 404, are logged as failures.
                if (wex.Message.Contains("403") || wex.Message.Contains("400") || wex.Message.Contains("500"))
                {
                    vl.Log("Response recieved from Server. Ignore Error");
                    vl.Log("Test Result = Pass");
                }
                else
                {
                    vl.Log("Test Result = Fail");
                }
            }
            catch (System.Exception e)
            {
                vl.Log(String.Format("Exception {0}", e.Message));
                vl.Log("Test Result = Fail");
            }
        }

        /// <summary>
        /// Each step logs a banner, tests its URLs and ends with "Test Completed". The last three
        /// steps each have their own try, so a missing or unreadable XML file only logs its message
        /// and the next step still runs. An exception in the AmIOn, dialer ID or speed-test steps
        /// jumps to the outer catch and skips everything after it, leaving result as "Not
        /// Initialized".
        /// </summary>
        public void PerformTest(out string result)
        {
            result = "Not Initialized";

            if (!isInitialized)
                return;

            string sServerDBPath = string.Empty;
            string sServiceInterfacePath = string.Empty;
            CurrentUserUtils lWrapper = new CurrentUserUtils();

            try
            {
                 // to ensure logging is done after impersonattion
                lWrapper.ImpersonateCurrentLoggedOnUser();

                // We have to recreate the logging object once the user is impersonanted ...
                vl = new VerboseLogger();
                // The logger is created only after impersonation succeeds, so its output is
                // written in the impersonated user's context.
                vl.Start();

                vl.Log("****************************************************************");
                vl.Log("********************* Starting Server Tests  *******************");
                vl.Log("****************************************************************");
                vl.Log("Test Params:");
                vl.Log(string.Format("\t Use Proxy: {0}", useProxy));
                if (useProxy)
                {
                    vl.Log(string.Format("\t Proxy Type: {0}", proxTyp));
                    if ( proxTyp == ProxyType.ACCOUNT)
                    {
                        vl.Log(string.Format("\t Username: {0}", username));
                        vl.Log(string.Format("\t Domain: {0}", domain));
                        // The password itself is never written to the log, only that one was
                        // given.
                        vl.Log(string.Format("\t Password: [Provided]"));
                    }
                }
                vl.Log("****************************************************************");
                vl.Log("");

                vl.Log("****************************************************************");
                vl.Log("***************** Starting AmION Server Tests  *****************");
                vl.Log("****************************************************************");
                AmIOnConfig lconfig = ConfigManager.ConfigManagerInstance.GetAmIOnConfig();
                foreach (AmIOnURL url in lconfig.UrlList)
                {
                    vl.Log("");
                    TestServer( url.Url);
                }
                vl.Log("Test Completed..........");

                vl.Log("");
                vl.Log("****************************************************************");
                vl.Log("***************** Starting DialerID Server Tests ***************");
                vl.Log("****************************************************************");
                string durl = ConfigManager.ConfigManagerInstance.GetDialerIdServerURL();
                vl.Log("");
                TestServer( durl);
                vl.Log("Test Completed..........");

                vl.Log("");
                vl.Log("****************************************************************");
                vl.Log("************** Starting SpeedTest Server Tests *****************");
                vl.Log("****************************************************************");
                // Each level of the speed-test config may be null, so all are checked before the
                // providers are walked. Providers that are not HTTPProvider are skipped.
                ConnectionsProfiler lconfigSpeedTest = ConnectionsProfilerManager.Instance.GetConfig();
                if (lconfigSpeedTest != null && lconfigSpeedTest.ProfilerPropertiesConfig != null && lconfigSpeedTest.ProfilerPropertiesConfig.SpeedTest != null
                    && lconfigSpeedTest.ProfilerPropertiesConfig.SpeedTest.Providers != null)
                {
                    foreach (var prov in lconfigSpeedTest.ProfilerPropertiesConfig.SpeedTest.Providers)
                    {
                        if (prov is HTTPProvider)
                        {
                            HTTPProvider httpProv = prov as HTTPProvider;
                            foreach (var _server in httpProv.DownloadServers)
                            {
                                vl.Log(string.Format("Testing Download server..."));
                                TestServer(_server.URL);
                            }

                            foreach (var _server in httpProv.UploadServers)
                            {
                                vl.Log(string.Format("Testing Upload server... "));
                                TestServer(_server.URL);
                            }
                        }
                    }
                }
                else
                    vl.Log("No SpeedTest Server Config Available");
                vl.Log("Test Completed..........");

                

                try
                {
                    vl.Log("");
                    vl.Log("****************************************************************");
                    vl.Log("*************** Starting SQM, Update server Tests **************");
                    vl.Log("****************************************************************");

                    // Read from the active profile folder. A missing file is logged and the step
                    // is skipped rather than treated as an error.
                    sServiceInterfacePath = Path.Combine(ActivePath.GetActiveProfilePath(), "ServiceInterface.xml");
                    if (File.Exists(sServiceInterfacePath))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(UpdateService));
                        UpdateService eConfig = null;

                        using (XmlReader reader = XmlReader.Create(SecuredXML.ReadXMLWithReader(sServiceInterfacePath,
                                                    SecuredXML.UnSecureOption.None)))
                        {
                            eConfig = (UpdateService)serializer.Deserialize(reader);
                        }
                        foreach (sydeTixServerURL regurl in eConfig.ResourceList)
                        {
                            vl.Log("");
                            vl.Log(string.Format("Testing Service {0}", regurl.Name));
                            TestServer( regurl.URL);
                        }
                    }
                    else
                        vl.Log("No ServiceInterface.xml Config Available");
                }
                catch (System.Exception e)
                {
                    vl.Log(e.Message);
                }
                vl.Log("Test Completed..........");

                
                try
                {
                    vl.Log("");
                    vl.Log("****************************************************************");
                    vl.Log("************ Starting Software Update Server Tests *************");
                    vl.Log("****************************************************************");

                    Profile lprofileProp = ConfigManager.ConfigManagerInstance.GetProfileProperties();
                    // The spec file name comes from the target bundle. For example, name "Bundle"
                    // and version 3 give "Bundle.V3.xml".
                    string fileName = string.Format("{0}.V{1}.xml", lprofileProp.TargetBundle.Name, lprofileProp.TargetBundle.Version);
                    string filePath = Path.Combine(ActivePath.GetActiveProfilePath(), fileName);

                    if (File.Exists(filePath))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(SoftwareUpdateService));
                        SoftwareUpdateService sconfig = null;

                        using (XmlReader reader = XmlReader.Create(SecuredXML.ReadXMLWithReader(filePath,
                                    SecuredXML.UnSecureOption.None)))
                        {
                            sconfig = (SoftwareUpdateService)serializer.Deserialize(reader);
                        }

                        // A spec without a BinarySource element or with an empty URL attribute
                        // produces no test and no log line.
                        if (sconfig != null && sconfig.updateURL != null && !string.IsNullOrEmpty(sconfig.updateURL.URL))
                        {
                            vl.Log("");
                            vl.Log("Testing Software Update Service");
                            TestServer(sconfig.updateURL.URL);
                        }
                    }
                    else
                        vl.Log("No Software Spec file found ");
                }
                catch (System.Exception e)
                {
                    vl.Log(e.Message);
                }
                vl.Log("Test Completed..........");

                
                try
                {
                    vl.Log("");
                    vl.Log("****************************************************************");
                    vl.Log("****************** Starting Misc Servers Tests *****************");
                    vl.Log("****************************************************************");

                    // The install path comes from the registry, and ServerDB.xml is expected in
                    // its bin subfolder.
                    string sinstallPath = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "InstallPath");
                    sServerDBPath = Path.Combine(sinstallPath, @"bin\ServerDB.xml");

                    if (File.Exists(sServerDBPath))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(UpdateService));
                        UpdateService serverConfig = null;

                        using (XmlReader reader = XmlReader.Create(SecuredXML.ReadXMLWithReader(sServerDBPath,
                                    SecuredXML.UnSecureOption.None)))
                        {
                            serverConfig = (UpdateService)serializer.Deserialize(reader);
                        }
                        foreach (sydeTixServerURL serverurl in serverConfig.ResourceList)
                        {
                            vl.Log("");
                            vl.Log(string.Format("Testing Service {0}", serverurl.Name));
                            TestServer( serverurl.URL);
                        }
                    }
                    else
                        vl.Log("No ServerDB.xml Config Available");
                }
                catch (System.Exception e)
                {
                    vl.Log(e.Message);
                }

                // Reached only when no exception escaped to the outer catch. A step that failed
                // inside its own try still counts as completed.
                result = "All Tests Completed";
            }
            catch (System.Exception e)
            {
                vl.Log(e.Message);
            }
            finally
            {
                // Impersonation is undone in finally, so it is reverted even when a step throws.
                lWrapper.UndoImpersonateCurrentLoggedOnUser();

                // This trailer closes the misc-servers step, whose own try block does not log one.
                vl.Log("Test Completed..........");

                vl.Stop();
            }
        }

        /// <summary>
        /// isSynchronous is not read here. result carries ParseParams' message, which is empty on
        /// success.
        /// </summary>
        public bool Initialize(string testParams, bool isSynchronous, out string result)
        {            
            result = string.Empty;

            if  (ParseParams(testParams, out result))
            {
                isInitialized = true;
                return true;
            }

            return false;
        }

        #endregion
    }
}
