/*
 * Checks whether a network adapter can really reach the internet. AmIOnInputParams turns the
 * adapter's media type, connection state, authentication method and tunnel status into three
 * switches (CND, configured URLs, proxy), and AmIOnHelper copies them into fields at construction.
 * TestAmIOn then applies a policy bypass, a link check, a registry bypass, venue discovery and
 * finally parallel HTTP probes run by AmIOnWorker threads. The helper polls each worker's
 * RequestState until a response body holds the expected substring, every worker has answered, or a
 * timeout passes. The probe URL list is static and shared by all helpers, and PerformInternetTest
 * reads the list that the static Configure sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;

using sydeTix.Constants;
using sydeTix.EPcmdHelper;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.Shared.VenueDiscovery;

namespace sydeTix.AmIOn
{
    /// <summary>
    /// Holds the probe URL list. CheckConfig edits the list passed in directly, removing or
    /// replacing entries by index.
    /// </summary>
    public class AmIOnConfig
    {
        public readonly IList<AmIOnURL> UrlList;

        public AmIOnConfig(IList<AmIOnURL> urlList)
        {
            UrlList = urlList;
        }
    }

    /// <summary>
    /// One probe target. A worker requests Url with UserAgent, and the probe passes only if the
    /// response body contains ResponseSubstring.
    /// </summary>
    public class AmIOnURL
    {
        public readonly string Url;
        public readonly string UserAgent;
        public readonly string ResponseSubstring;

        public AmIOnURL(string url, string userAgent, string responseSubstring)
        {
            Url = url;
            UserAgent = userAgent;
            ResponseSubstring = responseSubstring;
        }
    }

    /// <summary>
    /// Derives the CND, configured-URL and proxy switches from the adapter description. All setters
    /// except IsMediaConnected are private, so the switches are fixed once the constructor returns.
    /// </summary>
    public class AmIOnInputParams
    {

        private AmIOnInputParams()
        {
        }

        public AmIOnInputParams(bool useAnyInterface, EnumMediaType mediaType,
            NetworkInterface networkInterface, string networkName, string dirAuthMethod, bool isPrivateAPN, bool ignoreAmIOnByPolicy = false, bool isMediaConnected = false)
        {          
            UseAnyInterface = useAnyInterface;
            NetworkName = networkName;
            AdapterMediaType = mediaType;
            AdapterInterface = networkInterface;
            IgnoreAmIOnByPolicy = ignoreAmIOnByPolicy;
            // IsMediaConnected must be assigned before Init runs, because Init reads it first to
            // choose the connected path. Swapping these two lines would always send construction
            // through the media-type switch.
            IsMediaConnected = isMediaConnected;
            Init(mediaType, dirAuthMethod, isPrivateAPN);
        }


        /// <summary>
        /// Initializes AmIOn Parameters
        /// </summary>
        /// <remarks>
        /// Private APN: AmION should use CND + Internet check ON LAN like parameters even if the LAN adapter is
        /// not connected. When UseCND=true , AmIOnHelper with CND discovery will result in use of NoNetworkVenue
        /// module in CND discovery to determine if there is any network connection. CND determines whether there
        /// is port 53/67 connection. Since private APN is also network at port 53/67 , CND=true will  set
        /// correct venue as NoNetworkVenue.
        /// </remarks>
        private void Init(EnumMediaType mediaType, string dirAuthMethod, bool isPrivateAPN)
        {
            // When the media is already connected, the authentication method and the tunnel state
            // are never consulted. Only mobile data without a private APN turns CND off, and the
            // URL and proxy switches are always on.
            if (IsMediaConnected)
            {
                InitConnected(mediaType, isPrivateAPN);
                return;
            }
            switch (mediaType)
            {
                // Undefined and unrecognised media get all three switches off. In TestAmIOn this
                // means no venue discovery and a direct-only probe of the built-in default URL.
                case EnumMediaType.Undefined:
                    UseCND = false;
                    UseConfiguredURL = false;
                    UseProxy = false;
                    break;

                case EnumMediaType.WiFi:
                    UseCND = true;
                    UseConfiguredURL = true;
                    UseProxy = true;
                    break;

                // Mobile data always probes the configured URLs both directly and through a proxy.
                // Only the CND switch depends on the APN type here.
                case EnumMediaType.MobileData:
                    if (isPrivateAPN)
                        UseCND = true;
                    else
                        UseCND = false;
                    UseConfiguredURL = true;
                    UseProxy = true;
                    break;

                case EnumMediaType.Ethernet:
                    // A null or empty method gives the same result as the final else branch:
                    // everything on.
                    if (string.IsNullOrEmpty(dirAuthMethod))
                    {
                        UseCND = true;
                        UseConfiguredURL = true;
                        UseProxy = true;
                    }
                    else if (dirAuthMethod.StartsWith("GI") || dirAuthMethod.StartsWith("GC") || dirAuthMethod.StartsWith("CG"))
                    {
                        //Only use CND and Proxy if VPN is connected
                        if (IsVPNConnected())
                        {
                            UseCND = true;
                            UseConfiguredURL = true;
                            UseProxy = true;
                        }
                        else
                        {
                            UseCND = false;
                            UseConfiguredURL = false;
                            UseProxy = false;
                        }

                    }
                    else
                    {
                        UseCND = true;
                        UseConfiguredURL = true;
                        UseProxy = true;
                    }
                    break;

                default:
                    UseCND = false;
                    UseConfiguredURL = false;
                    UseProxy = false;
                    break;
            }
        }

        private void InitConnected(EnumMediaType mediaType, bool isPrivateAPN)
        {
            // Follows the same mobile-data rule as Init. Every other media type, including
            // Undefined, gets CND on in the connected path.
            if (mediaType == EnumMediaType.MobileData)
            {
                if (isPrivateAPN)
                    UseCND = true;
                else
                    UseCND = false;
            }
            else
                UseCND = true;

            UseConfiguredURL = true;
            UseProxy = true;
        }

        /// <summary>
        /// Gets the tunnel status through the endpoint command proxy. A zero return with the status
        /// exactly "Connected" or "Connecting" gives true, and any other status or a non-zero
        /// return gives false. An exception from the call gives true, so all three switches stay
        /// on.
        /// </summary>
        private bool IsVPNConnected()
        {
            bool vpnConnected = false;
            try
            {
                string status = string.Empty;
                string cmd = "var /get tunnelStatus";
                int iRet = EPCmdProxy.Instance.ExecuteEPCmd(cmd, out status);
                if (iRet == 0)
                {
                    if (status == "Connected" || status == "Connecting")
                        vpnConnected = true;
                }
            }
            catch(Exception)
            {
                vpnConnected = true;
            }
            return vpnConnected;
        }

        public bool UseProxy { get; private set; }
        public bool UseAnyInterface { get; private set; }
        public bool UseConfiguredURL { get; private set; }
        public bool UseCND { get; private set; }
        public string NetworkName { get; private set; }
        public EnumMediaType AdapterMediaType { get; private set; }
        public NetworkInterface AdapterInterface { get; private set; }
        public bool IgnoreAmIOnByPolicy { get; private set; }
        /// <summary>
        /// Has a public setter, but Init has already run inside the constructor. Changing the value
        /// afterwards does not recompute the switches.
        /// </summary>
        public bool IsMediaConnected {get; set;}
    }

    /// <summary>
    /// Each instance runs connectivity tests with the switches captured at construction. It tags
    /// its log lines with its own sequence number so that concurrent helpers can be told apart.
    /// </summary>
    public class AmIOnHelper
    {
        private const string _tag = "`AmIOn";

        // AmIOn-worker threads, during their shutdown phase after returning results to the
        // AmIOn requester (WaitHandles are triggered at this point), may spend some time
        // closing their respective stream and request objects. The extra time needed for this
        // is expected to be negligible. However, because this time is both needed and non-zero,
        // we will add some amount of grace-period time to the thread-timeout period on our
        // AmIOn requester. This grace period will be added (multiple times) for every
        // Worker thread that is created for a given end-to-end request to get AmIOn status.
        private const int WORKER_THREAD_TIMEOUT_GRACEPERIOD = 2000;  // in msec

        /// <summary>
        /// Base wait for one probe round. PerformInternetTest adds one grace period per worker on
        /// top of it.
        /// </summary>
        private const int AMION_DEFAULT_TIMEOUT = 60000; //in msec

        /// <summary>
        ///  A continuous integer which is incremented when a new AmIOnHelper is created
        ///  with user consideration. This number is used in the Log messages of an instance
        ///  to identify its own logs from other ongoing AmIOnHelper
        /// </summary>
        private static int _amIOnGlobalIx = 0;
        private System.Net.NetworkInformation.NetworkInterface _networkInterface;
        private bool _useConfiguredURLOnly;
        private bool _useCND;
        private bool _useProxy;
        /// <summary>
        /// Stays null until Configure runs. PerformInternetTest reads it whenever the
        /// configured-URL switch is on.
        /// </summary>
        private static AmIOnConfig _config = null;
        /// <summary>
        /// A single-entry list built once in the static constructor. It is used when Configure gets
        /// no usable list and whenever the configured-URL switch is off.
        /// </summary>
        private static AmIOnConfig _defaultConfig = null;
        private EnumMediaType _networkInterfaceMedia;
        private IAppLog _log;
        private static readonly IAppLog _staticLog = new AppLog(_tag + ": ", true);
        private sydeTix.TroubleshootLogger.ITroubleShootLog _troubleShootLog;
        //Used by CND API as parameter
        private bool _useAnyInterface = true;
        private string _networkName = string.Empty;
        private bool _ignoreAmIOnByPolicy = false;

        /// <summary>
        /// Runs before any static or instance member is used, so the default list exists before
        /// Configure can fall back to it.
        /// </summary>
        static AmIOnHelper()
        {
            _config = null;
            _defaultConfig = null;

            _defaultConfig = new AmIOnConfig(new List<AmIOnURL> { 
                new AmIOnURL("http://sniff.connectivity.example/", "sydeTixConnect_OM_1_0", "57656C636F6D6520746F206950617373")
            });
        }

        /// <summary>
        /// Replaces the static URL list for every helper in the process. A null config or one with
        /// zero URLs selects the default list instead of being normalized.
        /// </summary>
        public static void Configure(AmIOnConfig config)
        {
            if (config != null && config.UrlList.Count > 0)
            {
                _config = config;
                CheckConfig(_config);
            }
            else
                _config = _defaultConfig;
        }

        /// <summary>
        /// Copies the switches out of the params object, so later changes to that object do not
        /// affect this helper. The connection limit set here is the process-wide
        /// ServicePointManager default, not a per-helper setting.
        /// </summary>
        public AmIOnHelper(AmIOnInputParams amIOnParams)
        {
            _networkName = string.Empty;

            if (amIOnParams != null)
            {
                _networkInterface = amIOnParams.AdapterInterface;
                _useCND = amIOnParams.UseCND;
                _useConfiguredURLOnly = amIOnParams.UseConfiguredURL;
                _useAnyInterface = amIOnParams.UseAnyInterface;
                _useProxy = amIOnParams.UseProxy;
                _networkInterfaceMedia = amIOnParams.AdapterMediaType;
                _networkName = amIOnParams.NetworkName;
                _ignoreAmIOnByPolicy = amIOnParams.IgnoreAmIOnByPolicy;

                // limit outstanding connections to 2;
                // all other connections will be queued because of a rate-limit on the outstanding
                // connections
                ServicePointManager.DefaultConnectionLimit = 2;
                InitLog();
                
            }
       
        }

        /// <summary>
        /// Gives a helper that probes the configured URLs directly, with no venue discovery and no
        /// proxy workers. It has no adapter, which IsLinkedUp treats as linked up.
        /// </summary>
        public AmIOnHelper()
        {
            _networkInterface = null;
            _useCND = false;
            _useConfiguredURLOnly = true;
            _useAnyInterface = true;
            _useProxy = false;
            _networkInterfaceMedia = EnumMediaType.Undefined;
            _networkName = string.Empty;
            _ignoreAmIOnByPolicy = false;
            InitLog();
        }

        private void InitLog()
        {
            // Interlocked.Increment gives each instance a distinct number even when helpers are
            // created on several threads at once; the first instance gets 1.
            int i = Interlocked.Increment(ref _amIOnGlobalIx);
            string amionLogTag = String.Format("{0}#{1}: ", _tag, i);
            _log = new AppLog(amionLogTag, true);
            _troubleShootLog = new sydeTix.TroubleshootLogger.TroubleshootLog();

        }

        /// <summary>
        /// Performs a Comprehensive network test using Active AmION + CND if selected
        /// </summary>
        /// <returns></returns>
        public bool TestAmIOn(bool verboseMode = false)
        {
            string restrictedHeader;
            string restrictedBody;
            string userAgent;
            return this.TestAmIOn(out restrictedHeader, out restrictedBody, out userAgent, verboseMode);
        }

        /// <summary>
        /// Checks if user is connected to internet.
        /// </summary>
        /// <param name="useAmIOn"></param>
        /// <returns></returns>
        public bool IsInternetAvailable(bool useAmIOn)
        {
            bool amIOnTest = false;
            // The OS connected-state check acts as a gate: when it fails, the method returns false
            // without probing. With useAmIOn false, it returns true on that check alone and skips
            // the link check, venue discovery and both bypasses that TestAmIOn applies.
            if (!AmIOnUtils.IsDeviceConnected())
            {
                return amIOnTest;
            }
            amIOnTest = true;
            string body = "";
            string header = "";
            string userAgent = string.Empty;

            //True internet check
            if (useAmIOn)
                amIOnTest = PerformInternetTest(out header, out body, out userAgent);
         
            return amIOnTest;
        }


        public bool TestAmIOn(out string header, out string body, out string userAgent, bool verboseMode = false)
        {
            bool corpTest = false;
  
            header = "";
            body = "";
            userAgent = string.Empty;

            // Verbose logging started here is stopped on each of the four return paths below. Any
            // new early return has to do the same.
            if (verboseMode)
            {
                VerboseLogger.Instance.Start();
            }
            _troubleShootLog.TroubleshootInfo("AMION_START");
            VerboseLogger.Instance.Log("Starting AmION Tests");
            VerboseLogger.Instance.Log("========================================================================================");
            VerboseLogger.Instance.Log(string.Format("AmIOn Test Params:"));
            VerboseLogger.Instance.Log(string.Format("Parallel AmIOn={0}, UseCND={1}, InterfaceMedia={2}", _useConfiguredURLOnly, _useCND, _networkInterfaceMedia));
            VerboseLogger.Instance.Log(string.Format("NetworkName={0} , UseAnyInterface ={1} , UseProxy={2}", _networkName, _useAnyInterface, _useProxy));
            VerboseLogger.Instance.Log("========================================================================================");
            _log.Info("AmIOn Params: (Parallel AmIOn={0}, UseCND={1}, InterfaceMedia={2}, NetworkName={3} , UseAnyInterface ={4} , UseProxy={5}, IgnoreAmIOnByPolicy = {6}", _useConfiguredURLOnly, _useCND, _networkInterfaceMedia, _networkName, _useAnyInterface, _useProxy, _ignoreAmIOnByPolicy);
            _troubleShootLog.TroubleshootInfo("AMION_PARAMS", _useConfiguredURLOnly, _useCND, _networkInterfaceMedia, _networkName, _useAnyInterface, _useProxy);
            //Reg Key Check
            if (_ignoreAmIOnByPolicy)
            {
                // The policy bypass comes before the link check, so the result is true even when
                // the adapter is down.
                _log.Info("Ignore AmIOn is set. No need to check internet.");
                _troubleShootLog.TroubleshootInfo("AMION_STOP");
                if (verboseMode)
                {
                    VerboseLogger.Instance.Stop();
                }

                //returning true to the caller to consider that AmIOn is online.
                return true;
            }

            // The link check runs before the registry bypass, so a down adapter gives false even
            // if the registry value says to ignore the test.
            if (!IsLinkedUp())
            {
                _log.Error("Not linked-up. AmIOn is false");
                _troubleShootLog.TroubleshootInfo("AMION_STOP");
                if (verboseMode)
                {
                    VerboseLogger.Instance.Stop();
                }
                return false;
            }
            // The registry value is consulted only when all three switches are on. Any other
            // combination always runs the real tests.
            if (_useCND && _useConfiguredURLOnly && _useProxy)
            {
                bool ignoreAmIon = IgnoreAmIon();
                _log.Verbose("Ignore AmIOn : {0}", ignoreAmIon);
                if (ignoreAmIon)
                {
                    _log.Verbose("Returning AmIOn as TRUE without performing the real test.");
                    _troubleShootLog.TroubleshootInfo("AMION_STOP");
                    if (verboseMode)
                    {
                        VerboseLogger.Instance.Stop();
                    }
                    return true;
                }
            }
            if (_useCND)
            {
                VerboseLogger.Instance.Log("Performing CND test ...");
                _log.Info("Performing CND test ...");
                _troubleShootLog.TroubleshootInfo("AMION_CND_START");
                // A passing venue discovery is enough on its own. The HTTP probe is then skipped,
                // and header, body and userAgent stay empty strings.
                corpTest = TestIsCorporateVenue();
                if (corpTest == false)
                {
                    VerboseLogger.Instance.Log("------------------- CND test FAILED -------------------");
                    _log.Info("CND test FAILED.");
                    _troubleShootLog.TroubleshootInfo("AMION_CND_FAILED");
                }
                else
                {
                    VerboseLogger.Instance.Log("------------------- CND test PASSED -------------------");
                    _log.Info("CND test PASSED.");
                    _troubleShootLog.TroubleshootInfo("AMION_CND_PASSED");
                }
                _troubleShootLog.TroubleshootInfo("AMION_CND_STOP");
            }

            if (corpTest == false) //To be performed when CND test is OFF or CND test has failed
            {
                VerboseLogger.Instance.Log("Performing Internet detection test ...");
                _log.Info("Performing Internet detection test ...");
                _troubleShootLog.TroubleshootInfo("AMION_INTERNET_DETECTION_START");
                // Overwrites the out values. They end up holding the header and body of the last
                // successful response examined, or empty strings if no worker succeeded.
                corpTest = PerformInternetTest(out header, out body, out userAgent);
                if (corpTest == false)
                {
                    VerboseLogger.Instance.Log("------------------- Internet detection test FAILED -------------------");
                    _log.Info("Internet detection test FAILED.");
                    _log.Info("Received Header : {0}" , header);
                    _log.Info("Received Body : {0}" , body);
                    _troubleShootLog.TroubleshootInfo("AMION_INTERNET_DETECTION_FAILED", header, body);
                }

                else
                {
                    VerboseLogger.Instance.Log("------------------- Internet detection test PASSED -------------------");
                    _troubleShootLog.TroubleshootInfo("AMION_INTERNET_DETECTION_PASSED");
                    _log.Info("Internet detection test PASSED.");
                }
                _troubleShootLog.TroubleshootInfo("AMION_INTERNET_DETECTION_STOP");
            }

            if (verboseMode)
            {
                VerboseLogger.Instance.Stop();
            }
            _troubleShootLog.TroubleshootInfo("AMION_STOP");
            return corpTest;
        }

        private bool IgnoreAmIon()
        {
            bool ignore = false;
            // A missing value (null) or anything other than "true" in any letter case leaves
            // ignore false.
            string ignoreAmionStr = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "IgnoreAmIOn");

            if (string.Equals(ignoreAmionStr, Boolean.TrueString, StringComparison.OrdinalIgnoreCase))
            {
                ignore = true;
            }

            return ignore;
        }

        // assumes Configure is called exactly once
        private bool PerformInternetTest(out string header, out string body, out string userAgent)
        {
            bool corpTest = false;

            header = "";
            body = "";
            userAgent = string.Empty;
            AmIOnConfig currentConfig = _config;
            // With configured URLs switched off, only the built-in default URL is probed, whatever
            // Configure was given.
            if (!_useConfiguredURLOnly)
            {
                VerboseLogger.Instance.Log("Using default URL");
                _log.Info("Using default URL");
                currentConfig = _defaultConfig;
            }
            else
            {
                VerboseLogger.Instance.Log("Using configured URLs");
                _log.Info("Using configured URLs");
            } 

            LogConfig(currentConfig);

            // create the caller's Manual Reset Event, signalled by the AmIOnWorker threads
            ManualResetEvent callersHandle = new ManualResetEvent(false);
            // WaitHandle.WaitAny needs an array. The event is its only element, so any non-timeout
            // return means a worker signalled.
            ManualResetEvent[] events = { callersHandle };

            // The event is registered before any worker is created or run, so every worker's
            // completion signal reaches this handle.
            AmIOnWorker.SetCallersSignal(callersHandle);
            // Impersonation applies only when running in the system context with proxy workers
            // enabled. In that case the probes go out under the logged-on user's identity.
            if (CurrentUserUtils.IsSystemContext() && _useProxy)
            {
                _log.Info("Impersonating logged-in user ...");
                CurrentUserUtils currentUserUtils = new CurrentUserUtils();
                try
                {
                    // In VPN context Send the test from logged in user's account
                    currentUserUtils.ImpersonateCurrentLoggedOnUser();
                    try
                    {
                        corpTest = PerformInternetTest(currentConfig, events, out header, out body, out userAgent);
                    }
                    finally
                    {
                        // Impersonation is undone whether or not the test throws.
                        _log.Info("Undo Impersonating logged-in user.");
                        currentUserUtils.UndoImpersonateCurrentLoggedOnUser();
                    }
                }
                catch (Exception )
                {
                }
            }
            else
                corpTest = PerformInternetTest(currentConfig, events, out header, out body, out userAgent);

            return corpTest;
        }

        /// <summary>
        /// Builds the workers, starts them, polls their RequestState about once a second, and
        /// repeats the whole round when the failures were connection or name-resolution errors.
        /// </summary>
        private bool PerformInternetTest(AmIOnConfig currentConfig, ManualResetEvent [] events, out string header, out string body, out string userAgent)
        {
            bool internetAvailable = false;
            header = string.Empty;
            body = string.Empty;
            userAgent = string.Empty;
            // add workers as appropriate
            int workerId = 0;
            List<AmIOnWorker> workerList = new List<AmIOnWorker>();

            //Create AmIOnWorker for real request, if there are configured AmIOn URLs
            foreach (AmIOnURL url in currentConfig.UrlList)
            {
                // Worker ids start at 1 and rise in list order. For example, two URLs with proxy
                // on give 1 = first URL direct, 2 = first URL via proxy, 3 = second URL direct and
                // 4 = second URL via proxy.
                workerList.Add(new AmIOnWorker(++workerId, url, false, _networkInterface, _useAnyInterface));
                if (_useProxy)
                    workerList.Add(new AmIOnWorker(++workerId, url, true, _networkInterface, _useAnyInterface));
            }

            bool retry = true;
            int retryCount = 1;

            while (retry)
            {
                retry = false;
                // The same worker objects are run again on each retry round, so the state polled
                // below comes from the newest run.
                workerList.ForEach(o => o.Run());
                DateTime startTime = DateTime.UtcNow;
                // Example: four workers give 60000 + 4 * 2000 = 68000 ms before polling gives up
                // on the round.
                int timeout = AMION_DEFAULT_TIMEOUT + (workerList.Count*WORKER_THREAD_TIMEOUT_GRACEPERIOD); //in msec

                while (true)
                {
                    foreach (AmIOnWorker worker in workerList)
                    {
                        // Every worker in the Success state has its header and body copied out,
                        // even when the substring is missing. The outputs therefore end up holding
                        // the last successful response examined.
                        if (worker.AmIOnRequestState != null && worker.AmIOnRequestState.ResponseState == ResponseState.Success )
                        {
                            RequestState rs = worker.AmIOnRequestState;
                            header = rs.Headers;
                            body = rs.ResponseBody.ToString();

                            if(rs.Request != null)
                                userAgent = rs.Request.UserAgent;
                            // string.Contains is an ordinal, case-sensitive match, so the
                            // configured substring must appear in the body exactly as written.
                            internetAvailable = body.Contains(rs.ExpectedResponseSubstring);

                            if (internetAvailable)
                            {
                                VerboseLogger.Instance.Log(
                                    string.Format("Expected response substring found in response from AmIONWorker#{0} . AmIOn is TRUE",
                                    rs.Id));
                                _troubleShootLog.TroubleshootInfo("AMION_INTERNET_RESPONSE_SUBSTRING_FOUND", rs.Url, rs.UseProxy);

                                _log.Info("Expected response substring found in response#{0} (URL={1}, UseProxy={2}) . AmIOn is TRUE",
                                    rs.Id, rs.Url, rs.UseProxy);
                                // Once one response matches, every other worker is aborted so that
                                // no outstanding requests are left running.
                                foreach (AmIOnWorker abortedWorker in workerList)
                                {
                                    if (abortedWorker.WorkerId != worker.WorkerId)
                                    {
                                        _log.Info("Aborting request#{0}", abortedWorker.WorkerId);
                                        abortedWorker.AbortRequest();
                                    }
                                }
                                // Ends only the foreach loop; the check below then ends the
                                // polling loop.
                                break;
                            }
                            else
                                VerboseLogger.Instance.Log(
                                        string.Format("Expected response substring NOT found in response#{0} (URL={1}, UseProxy={2})",
                                        rs.Id, rs.Url, rs.UseProxy));
                        }
                    }
                    if (internetAvailable)
                        break;

                    //Check if all WorkerThreads have returned response objects. This must imply Internet is unavailable . Break off now without waiting for all threads to timeout
                    int noRequestCount = 0, respondedCount = 0;
                    // A worker counts as finished if it never created a request or its state has
                    // moved past UnKnown. For example, with four workers, one without a request
                    // and three in Exception give 1 + 3 = 4, so polling stops early as offline.
                    foreach (AmIOnWorker worker in workerList)
                    {
                        //Check if request has been created
                        if (!worker.IsRequestCreated)
                            noRequestCount++;

                        //Check if RequestState is not null and ResponseState is not UnKnown which implies state response has been received(could be Exception or Timeout)
                        if (worker.AmIOnRequestState != null && worker.AmIOnRequestState.ResponseState != ResponseState.UnKnown)
                            respondedCount++;
                    }
                    if ((noRequestCount + respondedCount) == workerList.Count)
                    {
                        VerboseLogger.Instance.Log(string.Format("Received Responses for all requests made. AmIOn is {0}" , internetAvailable ? "TRUE" : "FALSE"));
                        _log.Info("Received Responses for all requests made. AmIOn is {0}" , internetAvailable ? "TRUE" : "FALSE");
                        break;
                    }

                    DateTime endTime = DateTime.UtcNow;
                    TimeSpan diff = endTime - startTime;
                    // Polling gives up at the computed timeout even if some workers are still
                    // pending.
                    if (diff.TotalMilliseconds >= timeout)
                    {
                        _log.Info("PerformInternetTest starttime {0}  endtime {1} calculated timeout {2}", startTime.ToString("u"), endTime.ToString("u"), timeout);
                        _log.Info("Aborting PerformInternetTest: Could not get response from some AmIOnWorker Threads");
                        break;
                    }
                    // Waits up to one second for a worker signal, then polls again either way. The
                    // manual event stays signalled until it is reset, so without the Reset every
                    // later wait would return at once.
                    int whichEvent = WaitHandle.WaitAny(events, 1000);
                    if (whichEvent != WaitHandle.WaitTimeout)
                    {
                        events[0].Reset();
                    }
                }

                //Count the worker threads that have received a successful response
                int nSuccess = 0;
                foreach (AmIOnWorker worker in workerList)
                {
                    if (worker.AmIOnRequestState != null && worker.AmIOnRequestState.ResponseState == ResponseState.Success)
                    {
                        nSuccess++;
                    }
                }
                // A retry is considered only when no worker got any Success response. A Success
                // whose body lacks the substring means the network answered, so no retry follows.
                if (!internetAvailable && nSuccess == 0)
                {
                    //Determine if the exception received is a Connect Failure or Name Resolution Failure

                    bool exceptionIsConnectNameResolutionFailure = false;
                    foreach (AmIOnWorker worker in workerList)
                    {
                        if (worker.AmIOnRequestState != null && (worker.AmIOnRequestState.ResponseState == ResponseState.Exception))
                        {
                            // Only connection and name-resolution failures trigger a retry.
                            // Timeouts and other web exception statuses end the test as offline.
                            if ((worker.AmIOnRequestState.ResponseExceptionStatus == WebExceptionStatus.ConnectFailure) ||
                               (worker.AmIOnRequestState.ResponseExceptionStatus == WebExceptionStatus.NameResolutionFailure))
                            {
                                exceptionIsConnectNameResolutionFailure = true;
                                break;
                            }
                        }
                    }
                    if (exceptionIsConnectNameResolutionFailure)
                    {
                        // retryCount counts attempts starting at 1, so at most four rounds run,
                        // with 5 s pauses between them. Rounds 1 to 3 may retry, and at 4 the
                        // limit is logged instead.
                        if (retryCount < 4)
                        {
                            retryCount++;
                            Thread.Sleep(5 * 1000);
                            retry = true;
                            VerboseLogger.Instance.Log(string.Format("PerformInternetTest. Attempt Count {0} . Retry {1}" , retryCount , retry));
                            _log.Info("PerformInternetTest. Attempt Count {0} . Retry {1}" , retryCount , retry);
                        }
                        else
                        {
                            VerboseLogger.Instance.Log(string.Format("PerformInternetTest. Max AmIOn attempts {0} reached." , retryCount));
                            retry = false;
                            _log.Info("PerformInternetTest. Max AmIOn attempts {0} reached." , retryCount);
                        }
                    }
                }
            }
            return internetAvailable;
        }

        /// <summary>
        /// Normalizes every URL in place: malformed ones are fixed when prepending a scheme makes
        /// them well formed and are removed otherwise. The normalized list is then logged.
        /// </summary>
        private static void CheckConfig(AmIOnConfig config)
        {
            int i = 0;
            while (i < config.UrlList.Count)
            {
                AmIOnURL amIOnURL = config.UrlList[i];
                string origUrl = amIOnURL.Url;
                string url = AmIOnUtils.NormalizeUrl(origUrl);
                if (url == null)
                {
                    _staticLog.Error("CheckConfig: Removing malformed url '{0}'", origUrl);
                    // i is not advanced after RemoveAt because the next entry shifts into slot i.
                    // For example, [a, bad, c] becomes [a, c] and c is checked at index 1.
                    config.UrlList.RemoveAt(i);
                }
                else if (url != origUrl)
                {
                    _staticLog.Error("CheckConfig: Replacing malformed url '{0}' with '{1}'", origUrl, url);
                    // A new AmIOnURL is needed because its fields are readonly. The user agent and
                    // substring are carried over unchanged.
                    config.UrlList[i++] = new AmIOnURL(url, amIOnURL.UserAgent, amIOnURL.ResponseSubstring);
                }
                else
                {
                    ++i;
                }
            }
            LogConfig(config);
        }


        /// <summary>
        /// Logs through the shared static log rather than the per-instance tagged one, so these
        /// lines carry no instance number.
        /// </summary>
        private static void LogConfig(AmIOnConfig config)
        {
            _staticLog.Info("URL Configuration");
            _staticLog.Info("===================================================================");
            foreach (AmIOnURL amIOnURL in config.UrlList)
            {
                _staticLog.Info("URL='{0}', UserAgent='{1}', ResponseSubstring='{2}'", 
                    amIOnURL.Url, amIOnURL.UserAgent, amIOnURL.ResponseSubstring);
            }
            _staticLog.Info("===================================================================");
        }

        /// <summary>
        /// Treats only a successful venue discovery as a pass. The media type, adapter addresses
        /// and network name are passed to the shared VenueManager instance.
        /// </summary>
        private bool TestIsCorporateVenue()
        {
            if (_useCND)
            {
                // With no adapter, discovery is called with null address properties; the media
                // type and network name are still passed.
                NETAdapterAddressProperties netAdapterAddressProperties = null;
                if (_networkInterface != null)
                    netAdapterAddressProperties = new NETAdapterAddressProperties(_networkInterface);

                VenueManager mobilityVenueManager = VenueManager.VenueManagerInstance;
                string SSID = string.Empty;
                string BSSID = string.Empty;
                string gateWay = string.Empty;
                // Only SUCCEEDED counts as corporate; every other return code falls
                // through to false.
                VENUE_DISCOVERY_RETURN_CODES bRetCode = mobilityVenueManager.DiscoverLocalVenue(_networkInterfaceMedia, netAdapterAddressProperties, _networkName, out SSID, out gateWay, out BSSID);
                if (bRetCode == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                {
                    _troubleShootLog.TroubleshootInfo("AMION_CND_VENUE", SSID, gateWay);
                    return true;
                }    
            }
          
            return false;
        }

        private bool IsLinkedUp()
        {
             bool linkedUp = false;

             // A null adapter, as in any-interface mode or from the default constructor, counts as
             // linked up, so the test goes on to the probes.
             if (_networkInterface == null)
                 linkedUp = true;
             else
             {
                 AmILinkedUp IsLinkedUp = new AmILinkedUp();
                 if (IsLinkedUp.AmILinked(_networkInterface))
                     linkedUp = true;
             }

             return linkedUp; 
        }
    }

    public class AmIOnUtils
    {
        /// <summary>
        /// Win32 wininet call returning whether the system reports a connection. IsDeviceConnected
        /// passes 0 for the reserved argument and does not use the returned description flags.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

        public static bool IsDeviceConnected()
        {
            int Desc;
            return InternetGetConnectedState(out Desc, 0);
        }


        // returns the url if already wellformed; returns a wellformed url or null;
        public static string NormalizeUrl(string url)
        {
            // A string that is already a well-formed absolute URI is returned unchanged, so
            // CheckConfig keeps the entry as it is.
            if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
                return url;

            if (!url.StartsWith("http"))
            {
                url = "http://" + url; // try prepending the scheme
                if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
                    return url;
            }
            return null; // null-out all other malformed urls
        }

        public static string Truncate(string s, int maxLength)
        {
            // Strings shorter than maxLength come back unchanged. For example,
            // Truncate("abcdefgh", 5) returns "abcde ...", which is longer than maxLength because
            // of the suffix.
            if(s.Length < maxLength)
            {
                return s;
            }

            return s.Substring(0, maxLength) + " ...";
        }
    }

    /// <summary>
    /// Shared between a worker and the polling loop in PerformInternetTest: the worker fills in the
    /// response fields, and the loop reads ResponseState, Headers, ResponseBody, Request and
    /// ResponseExceptionStatus.
    /// </summary>
    public class RequestState
    {
        private const int BUFFER_SIZE = 1024;

        public readonly int Id;
        public readonly string Url;
        public readonly bool UseProxy;
        public readonly string ExpectedResponseSubstring;
        public readonly HttpWebRequest Request;
        public HttpWebResponse Response;
        public Stream StreamResponse;
        public Encoding Encoding;
        public StringBuilder ResponseBody;
        public string Headers;
        public byte[] BufferRead;
        public ResponseState ResponseState;
        public WebExceptionStatus ResponseExceptionStatus;

        public RequestState(int id, string url, bool useProxy, HttpWebRequest request, string expectedResponseSubstring)
        {
            Id = id;
            Url = url;
            UseProxy = useProxy;
            Request = request;
            ExpectedResponseSubstring = expectedResponseSubstring;
            // Each request gets its own 1024-byte read buffer and an empty body builder, so state
            // from one request does not leak into another.
            BufferRead = new byte[BUFFER_SIZE];
            ResponseBody = new StringBuilder("");
            StreamResponse = null;
            // UnKnown means no answer yet. The polling loop counts the worker as finished only
            // once this value changes.
            ResponseState = ResponseState.UnKnown;
        }
    }
}
