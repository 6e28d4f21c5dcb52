using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.BasicStructs;
using sydeTix.EPcmdHelper;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;

using sydeTix.Logger;

using sydeTix.NetworkServices;
using sydeTix.Constants;
using sydeTix.MobilityService.Events;



namespace sydeTix.ConnectionsManager
{
    internal class ConnectActions
    {

        static ConnectActions()
        {
            Instance = new ConnectActions();
        }

        /// <summary>
        /// Maps network name to the URL last reported for it by a launch-URL request, with at most
        /// one entry per name. It is read only when the network's DirLocalContentURL is
        /// "UseGatewayReturned".
        /// </summary>
        private readonly Dictionary<string, string> _localContentURL = new Dictionary<string, string>();

        private readonly IAppLog _log = new AppLog("CM: ", true);

        /// <summary>
        /// CTOR
        /// </summary>
        private ConnectActions() { }

        /// <summary>
        /// Instance of this COnnectActions 
        /// </summary>
        public static ConnectActions Instance { get; private set; }

        /// <summary>
        /// Initialize ConnectActions
        /// </summary>
        public void Initialize()
        {
            // Handlers are live only after this call; until then no URL is recorded or launched.
            RegisterForEvents();
        }

        /// <summary>
        /// UnInitialize ConnectActions
        /// </summary>
        public void UnInitialize()
        {
            UnRegisterForEvents();
        }

        /// <summary>
        /// Register for required events
        /// </summary>
        private void RegisterForEvents()
        {
            var theHandler = new HandleConnStatusReportEventDelegate(ProcessStatusReportEvents);
            MobilityEngineEventDispatcher.RegisterEvent(theHandler);

            var theConnectionHandler = new ConnectionEventsDelegate(HandleConnectionEvents);
            MobilityEngineEventDispatcher.RegisterEvent(theConnectionHandler);
        }

        /// <summary>
        /// Unregister for events
        /// </summary>
        private void UnRegisterForEvents()
        {
            // The fresh delegates compare equal to the registered ones under delegate equality,
            // since each wraps the same method on this same instance.
            var theHandler = new HandleConnStatusReportEventDelegate(ProcessStatusReportEvents);
            MobilityEngineEventDispatcher.UnregisterEvent(theHandler);

            var theConnectionHandler = new ConnectionEventsDelegate(HandleConnectionEvents);
            MobilityEngineEventDispatcher.UnregisterEvent(theConnectionHandler);

            // Dropping the stored URLs means a later Initialize starts with none, so a gateway URL
            // from before cannot be launched after registering again.
            _localContentURL.Clear();
        }

        /// <summary>
        /// Process status report events
        /// </summary>
        /// <param name="evt"></param>
        private void ProcessStatusReportEvents(LaunchUrlRequestEvent evt)
        {
            if(null == evt)
                return;

            var url = evt.LaunchUrl;

            var omn = GetOpenMobileNetwork(evt.UniqueNetworkId);

            if(null != omn)
            {
                // A network with no directory URL setting launches nothing, so the reported URL is
                // not worth keeping.
                if(string.IsNullOrEmpty(omn.DirLocalContentURL))
                    return;

                // This is a case-insensitive match on the marker value. Any other non-empty
                // setting is itself the URL, so the reported one is ignored.
                if(string.Compare(omn.DirLocalContentURL, "UseGatewayReturned", true) == 0)
                {
                    // Removing and then adding overwrites the entry, so the most recent report for
                    // a network name wins.
                    if(_localContentURL.ContainsKey(omn.NetworkName))
                    {
                        _localContentURL.Remove(omn.NetworkName);
                    }

                    _localContentURL.Add(omn.NetworkName, url);
                }
            }
        }

        /// <summary>
        /// Handle Connection Events for connect and disconnect
        /// </summary>
        /// <param name="evt"></param>
        private void HandleConnectionEvents(ConnectionEvent evt)
        {
            if(null == evt)
                return;

            var omn = GetOpenMobileNetwork(evt.NetworkId);

            if(null == omn)
                return;

            // Pre-connect clears the entry so that a URL from an earlier session is not launched.
            // Only a report that arrives after this point is used at Connected.
            if(evt is PreConnectEvent)
            {
                _localContentURL.Remove(omn.NetworkName);
                return;
            }

            if(evt is ConnectedEvent)
                ProcessConnected(omn);
            else if(evt is DisconnectedEvent)
                _localContentURL.Remove(omn.NetworkName);

        }

        /// <summary>
        /// On connected, need to handle it
        /// </summary>
        /// <param name="ntwk">Network</param>
        private void ProcessConnected(OpenMobileNetwork ntwk)
        {

            // Without a directory setting nothing is launched. With "UseGatewayReturned" and no
            // stored entry, url stays empty, which is logged and ends the method; any other
            // setting text is used as the URL directly.
            if(string.IsNullOrEmpty(ntwk.DirLocalContentURL))
                return;


            var url = string.Empty;

            if(string.Compare(ntwk.DirLocalContentURL, "UseGatewayReturned", true) == 0)
            {
                if(_localContentURL.ContainsKey(ntwk.NetworkName))
                    url = _localContentURL[ntwk.NetworkName];

                _log.Info("Gateway returned url configured: {0}", url);
            }
            else
            {
                url = ntwk.DirLocalContentURL;

                _log.Info("URL configured in directory: {0}", url);
            }

            if(string.IsNullOrEmpty(url))
            {
                _log.Info("URL is empty");
                return;
            }



            // Failures from formatting or from running the command are logged and not rethrown, so
            // they do not leave this event handler.
            try
            {
                url = FormatUrl(url);

                // The URL is spliced unquoted into the command text after /url. A space, quote or
                // control character would split it into extra arguments, so such values are logged
                // and skipped.
                if(!IsSingleUrlArgument(url))
                {
                    _log.Info("URL is not a single argument: {0}", url);
                    return;
                }

                string strMessage;

                EPCmdProxy.Instance.ExecuteEPCmd(string.Format("sydeTix.AppLauncher.LaunchApp /url {0}", url), out strMessage);

            }
            catch(Exception execpt)
            {
                _log.Error(execpt);
            }

        }

        /// <summary>
        /// Get Open Mobile Network from local dictionary
        /// </summary>
        /// <param name="uniqueNetworkId">Network id</param>
        /// <returns>iFass Open Mobile Network object for network id</returns>
        private OpenMobileNetwork GetOpenMobileNetwork(UniqueNetworkId uniqueNetworkId)
        {
            // Returns null when the id is null, when the network list is null or empty, or when no
            // network's id compares equal with ==.
            OpenMobileNetwork ret = null;

            if(uniqueNetworkId != null)
            {
                var networksList = NetworkService.NetworkReporter.GetAllNetworks();

                if(networksList != null && networksList.Count > 0)
                    ret = networksList.Find(om => om.GetUniqueNetworkId() == uniqueNetworkId);
            }

            return ret;
        }

        /// <summary>
        /// Format url for empty strings (or) starting ww/http
        /// </summary>
        /// <param name="url">URL user configured</param>
        /// <returns>Formatted URL or <paramref name="url"/> as it is </returns>
        private string FormatUrl(string url)
        {
            const string NAME_TO_FORM_URL = "http://";
            var formattedUrl = "";
            var http_url = url;

            if(!string.IsNullOrEmpty(url))
            {
                formattedUrl = url.Trim();

                if(formattedUrl.StartsWith("http") || formattedUrl.StartsWith("www"))
                {
                    http_url = url;
                }
                else
                {
                    http_url = NAME_TO_FORM_URL + formattedUrl;
                }
            }

            return http_url;
        }

        /// <summary>
        /// Check that the url forms one argument of the launch command
        /// </summary>
        /// <param name="url">Formatted URL</param>
        /// <returns>true if the url holds no whitespace, quote or control character</returns>
        private static bool IsSingleUrlArgument(string url)
        {
            if(string.IsNullOrEmpty(url))
                return false;

            // Empty input returns false. Otherwise every character of the trimmed text is checked,
            // so leading or trailing whitespace on its own does not fail the check.
            foreach(var c in url.Trim())
            {
                if(char.IsWhiteSpace(c) || char.IsControl(c) || c == '"')
                    return false;
            }

            return true;
        }

        private delegate void HandleConnStatusReportEventDelegate(LaunchUrlRequestEvent evt);

        private delegate void ConnectionEventsDelegate(ConnectionEvent evt);

    }
}
