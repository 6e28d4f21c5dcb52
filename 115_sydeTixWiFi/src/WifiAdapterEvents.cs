/*
 * Turns adapter-level notifications into engine events and passes each one to the static
 * MobilityEngineEventDispatcher.DispatchEvent. One overload covers device arrival and removal. The
 * other maps WiFi notification codes to link, discovery, campus-network, input-request and ad hoc
 * event types. Both overloads build each event from the device ID, friendly name and SSID. Codes
 * with no mapping are logged and otherwise dropped.
 */
using sydeTix.AdapterCommon;
using sydeTix.Constants;
using sydeTix.Logger;

using sydeTix.AdapterCommon.Events;

using sydeTix.EventDispatchAndSink;

using sydeTix.WiFi.Events;
using sydeTix.BasicStructs;
using sydeTix.EngineDefinitions;

namespace sydeTix.WiFi
{
    /// <summary>
    /// Holds no state other than the logger, so one instance can serve any number of devices.
    /// </summary>
    public class WifiAdapterEvents
    {
        private IAppLog _log;

        /// <summary>
        /// The default constructor creates a logger with an empty prefix. The other constructor
        /// uses the given logger as is.
        /// </summary>
        public WifiAdapterEvents()
        {
            this._log = new AppLog("",true);
        }

        public WifiAdapterEvents(IAppLog log)
        {
            this._log = log;
        }


        /// <summary>
        /// Used by the WiFi overload. The device overload calls the dispatcher directly, with the
        /// same result.
        /// </summary>
        private void SendEvent(AbstractAdapterEvent evt)
        {
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }


        /// <summary>
        /// Only arrival and removal are translated, and both carry the device Id and Description.
        /// Other device events produce nothing and are not logged.
        /// </summary>
        public void DispatchEvents(DeviceEventArg notify, GenericDeviceInfo deviceInfo)
        {
            switch (notify.DeviceEvent)
            {
                case EnumDeviceEvent.DeviceArrived:
                    MobilityEngineEventDispatcher.DispatchEvent(new WiFiNetworkDiscoveryEvent("NetworkDeviceArrived",
                                                                                              deviceInfo.Id,
                                                                                              deviceInfo.Description));
                    break;

                case EnumDeviceEvent.DeviceRemoved:
                    MobilityEngineEventDispatcher.DispatchEvent(new WiFiNetworkDiscoveryEvent("NetworkDeviceRemoved",
                                                                                              deviceInfo.Id,
                                                                                              deviceInfo.Description));
                    break;
            }
        }

        /// <summary>
        /// The ID and SSID come from the notification, and the friendly name comes from the device
        /// info. Each mapped code sends exactly one event, and its name string is the first
        /// argument.
        /// </summary>
        public void DispatchEvents(WiFiNotifyData notify, GenericDeviceInfo deviceInfo)
        {
            AdapterId id = notify.DeviceID;
            string friendlyName = deviceInfo.FriendlyName;
            string ssid = notify.SSID;
            
            // NotifyCode is cast to EnumNetworkEventType. A value without a case reaches the
            // default branch and is logged.
            switch ((EnumNetworkEventType)notify.NotifyCode)
            {
                case EnumNetworkEventType.sydeTix_Media_Connecting:
                    SendEvent(new WiFiLinkConnectingEvent("LinkConnecting",
                                                          id,
                                                          friendlyName,
                                                          ssid));
                    break;

                case EnumNetworkEventType.sydeTix_Media_AcquiringIP:
                    SendEvent(new WiFiAcquireIPEvent("AcquiringIP",
                                                          id,
                                                          friendlyName,
                                                          ssid));
                    break;

                case EnumNetworkEventType.sydeTix_Media_LinkLocal:
                    SendEvent(new WiFiLinkLocalEvent("LinkLocal",
                                                          id,
                                                          friendlyName,
                                                          ssid));
                    break;

                case EnumNetworkEventType.sydeTix_Media_Connected:
                    SendEvent(new WiFiLinkConnectedEvent("LinkConnected",
                                                          id,
                                                          friendlyName,
                                                          ssid));
                    break;

                case EnumNetworkEventType.sydeTix_Media_ConnectionFail:
                    SendEvent(new WiFiLinkConnectionFailedEvent("LinkConnectionFailed",
                                                                  id,
                                                                  friendlyName,
                                                                  ssid));
                    break;

                // Disconnecting and disconnected share one event type; only the name string tells
                // them apart.
                case EnumNetworkEventType.sydeTix_Media_Disconnecting:
                    SendEvent(new WiFiLinkDisconnectedEvent("LinkDisconnecting",
                                                                id,
                                                                friendlyName,
                                                                ssid));
                    break;

                case EnumNetworkEventType.sydeTix_Media_Disconnected:
                    SendEvent(new WiFiLinkDisconnectedEvent("LinkDisconnected",
                                                                id,
                                                                friendlyName,
                                                                ssid));
                    break;

                case EnumNetworkEventType.sydeTix_Media_AuthenticationFail:
                    // An attempt failure is sent as a disconnected event; only its name matches
                    // the sydeTix_Media_ConnectionFail case.
                    SendEvent(new WiFiLinkDisconnectedEvent("LinkConnectionFailed",
                                                                id,
                                                                friendlyName,
                                                                ssid));
                    break;

                // Discovery events carry only the adapter ID and SSID, without the friendly name.
                case EnumNetworkEventType.sydeTix_Media_NetworkAvailable:
                    SendEvent(new WiFiNetworkDiscoveryEvent("NetworkDiscovered",
                                                          id,
                                                          ssid));
                    break;

                case EnumNetworkEventType.sydeTix_Media_ScanComplete:
                    SendEvent(new WiFiNetworkDiscoveryEvent("ScanCompleted",
                                                            id,
                                                            ssid));
                    break;

                case EnumNetworkEventType.sydeTix_Media_NetworkNotAvailable:
                    SendEvent(new WiFiNetworkDiscoveryEvent("NetworkDisappeared",
                                                            id,
                                                            ssid));
                    break;

                // A scan failure is sent as a discovery event named "Error" rather than as a
                // failure type.
                case EnumNetworkEventType.sydeTix_Media_Scanfail:
                    SendEvent(new WiFiNetworkDiscoveryEvent("Error",
                                                            id,
                                                            ssid));
                    break;

                // The campus-network cases all use the name "Error"; the event type tells them
                // apart. Only the connection-failure case also carries notify.ConnectionFailure.
                case EnumNetworkEventType.sydeTix_Media_CampusNetwork_AuthFailure_Event:
                    SendEvent(new CampusNetworkAuthFailureEvent("Error",
                                                                id,
                                                                friendlyName,
                                                                ssid));
                    break;

                case EnumNetworkEventType.sydeTix_Media_CampusNetwork_WrongCredential_Event:
                    SendEvent(new CampusNetworkWrongCredentialEvent("Error",
                                                                    id,
                                                                    friendlyName,
                                                                    ssid));
                    break;
                case EnumNetworkEventType.sydeTix_Media_CampusNetwork_ConnectionFailure_Event:
                    SendEvent(new CampusNetworkConnectionFailureEvent("Error",
                                                                    id,
                                                                    friendlyName,
                                                                    ssid,
                                                                    notify.ConnectionFailure));
                    break;

                case EnumNetworkEventType.sydeTix_Media_CampusNetwork_Input_Req_Event:
                    {
                        // CustomData must be a WLANUserInputReqEventData, because the request type
                        // and extra data are read from it without a null check.
                        var evtData = notify.CustomData as WLANUserInputReqEventData;

                        SendEvent(new _WlanUserInputRequiredEvent("GTCChallengeRequest",
                                                                    id, friendlyName,
                                                                    ssid, evtData.WlanRequestType, evtData.MoreData));
                    }
                    break;

                case EnumNetworkEventType.sydeTix_Media_WiFi_AdhocNetworkFormed_Event:
                    // The SSID comes from the notification, so it holds whatever the sender put
                    // there.
                    SendEvent(new _WlanWifiAdhocNetworkFormedEvent("AdhocNetworkFormed",
                                                                id,
                                                                friendlyName,
                                                                ssid));
                    break;
                default:
                    _log.Info("Event is not handled: {0}", notify.NotifyCode);
                    break;
            }
        }
    }
}
