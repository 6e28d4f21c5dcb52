/*
 * Turns native WLAN notifications for one interface into WLANEventArg objects and passes them to
 * one callback. RegisterForNotification attaches two handlers to the interface and stores the
 * callback; UnRegisterForNotification detaches them and clears the callback. Each notification is
 * sorted by source (ACM, MSM or OneX) and by code, then mapped to an ENUM_WLAN_EVENT type with an
 * optional payload. DispatchEvent hands the result to the callback on a thread-pool thread.
 * RaiseWifiEvent and SendAdhocNetworkEvent send events from other code through the same path, and
 * Allow8021xNotifications controls whether wrong-credential EAP errors are reported.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using NativeWifi;

using sydeTix.EngineDefinitions;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.galroLor;

namespace sydeTix.WiFi
{
    /// <summary>
    /// Holds one interface and one callback at a time; a new registration replaces the stored
    /// interface and callback.
    /// </summary>
    internal class VistaWLANNotifier : IWLANNotifier
    {
        /// <summary>
        /// Compared with the reason code of an ACM ConnectionAttemptFail notification. On a match,
        /// the failure is reported as a CONNECTING event with a campus-network
        /// authentication-timeout payload instead of CONNECTION_ATTEMPT_FAILED.
        /// </summary>
        private const int EapTimeoutReasonCode = 0x48003;

        /// <summary>
        /// Every handler in this class logs through this logger, including exceptions caught from
        /// notification processing.
        /// </summary>
        private readonly Logger.IAppLog _log = new Logger.AppLog("`telleNix: ", true);
        /// <summary>
        /// Set by RegisterForNotification and never cleared, so later UnRegisterForNotification
        /// calls still reach it. IsAdhocNetworkFormed reads its InterfaceState.
        /// </summary>
        private NativeWifi.IWlanInterface _adapter = null;
        /// <summary>
        /// Read on thread-pool threads and cleared by UnRegisterForNotification on another thread.
        /// It is volatile so each read sees the latest assignment.
        /// </summary>
        private volatile WLANEventTranslator.WLANEventDelegate _callback = null;
        /// <summary>
        /// Starts false and gates only the wrong-credential EAP errors; certificate errors are
        /// dispatched whatever its value.
        /// </summary>
        private bool _allow8021xNotifications = false;

        /// <summary>
        /// Registers for receiving system events based on specific criterias
        /// </summary>
        /// <param name="callback">Delegate for receiving callbacks based on events.</param>
        /// <param name="deviceInfo">Adapter specific object</param>
        /// <returns></returns>
        public EnumErrorCode RegisterForNotification(WLANEventTranslator.WLANEventDelegate callback, object deviceInfo)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;

            // A null callback or device leaves the previous registration untouched and returns
            // ERROR_FAIL.
            if (null != callback && null != deviceInfo)
            {
                // The "as" cast yields null for an object that is not an IWlanInterface, so the
                // subscription below then throws instead of returning ERROR_FAIL.
                _adapter = deviceInfo as IWlanInterface;
                // Both handlers go on the same interface: general notifications reach
                // NotifyCallbackEvents and connection notifications reach
                // NotifyConnectionCallbackEvents.
                _adapter.WlanNotification += new WlanClient.WlanInterface.WlanNotificationEventHandler(NotifyCallbackEvents);
                _adapter.WlanConnectionNotification += new WlanClient.WlanInterface.WlanConnectionNotificationEventHandler(NotifyConnectionCallbackEvents);
                // The callback is stored only after the handlers are attached. A notification
                // arriving in between is dispatched to the previous callback, or dropped if there
                // is none.
                _callback = callback;
                retVal = EnumErrorCode.ERROR_SUCCESS;
            }

            return retVal;
        }

        /// <summary>
        /// Unregisters the notification
        /// </summary>
        /// <returns></returns>
        public EnumErrorCode UnRegisterForNotification()
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;

            if (null != _adapter)
            {
                // Removal with new delegate instances works because delegates compare equal when
                // their target and method match. Removing a handler that is not attached has no
                // effect.
                _adapter.WlanNotification -= new WlanClient.WlanInterface.WlanNotificationEventHandler(NotifyCallbackEvents);
                _adapter.WlanConnectionNotification -= new WlanClient.WlanInterface.WlanConnectionNotificationEventHandler(NotifyConnectionCallbackEvents);
                retVal = EnumErrorCode.ERROR_SUCCESS;
            }

            // Cleared even when no interface was registered. Work items already queued by
            // DispatchEvent read null and skip the call.
            _callback = null;

            return retVal;
        }

        /// <summary>
        /// Routes by notification source. Sources other than ACM, MSM and OneX are ignored. Any
        /// exception from the routed handler is logged here and does not reach the code that raised
        /// the event.
        /// </summary>
        private void NotifyCallbackEvents(NativeWifi.Wlan.WlanNotificationData notifyData)
        {
            try
            {
                if (NativeWifi.Wlan.WlanNotificationSource.ACM == notifyData.notificationSource)
                {
                    ProcessCallbackEvents_acm(notifyData);
                } else if (NativeWifi.Wlan.WlanNotificationSource.MSM == notifyData.notificationSource)
                {
                    ProcessCallbackEvents_msm(notifyData);
                } else if (NativeWifi.Wlan.WlanNotificationSource.OneX ==  notifyData.notificationSource)
                {
                    ProcessCallbackEvents_OneX(notifyData);
                }
            } 
            catch(Exception ex) 
            { 
                _log.Error(ex); 
            }
        }

        /// <summary>
        /// Tests only bit 0 of Flags. For example, Flags 0x3 gives true and Flags 0x2 gives false.
        /// Only a true result is logged.
        /// </summary>
        private bool HasAdhocNetworkFormed(NativeWifi.Wlan.WlanConnectionNotificationData connectionData)
        {
            bool retVal = false;

            if (0x00000001 == (connectionData.Flags & 0x00000001))
            {
                retVal = true;
                _log.Info("HasAdhocNetworkFormed = {0}", retVal);
            }
            return retVal;
        }

        /// <summary>
        /// Returns without waiting for the callback. Events run on pool threads, so the callback
        /// can be called concurrently and may see events in a different order than they were
        /// dispatched.
        /// </summary>
        private void DispatchEvent(WLANEventArg wlanArg)
        {
            if (_callback != null)
            {
                // The event is passed as the work item's state object and cast back inside. The
                // callback is copied to a local so that a concurrent unregistration between the
                // null check and the call cannot cause a null invocation.
                ThreadPool.QueueUserWorkItem(delegate(object o)
                {
                    var callback = _callback;
                    if (callback != null)
                    {
                        callback((WLANEventArg)o);
                    }

                }, wlanArg);
            }
        }

        /// <summary>
        /// Handles ACM connection codes that carry SSID, profile and interface data. MSM
        /// notifications on this path are passed to ProcessCallbackEvents_msm. Unlike
        /// NotifyCallbackEvents, this method has no exception handler.
        /// </summary>
        private void NotifyConnectionCallbackEvents(NativeWifi.Wlan.WlanNotificationData notifyData,
                                                    NativeWifi.Wlan.WlanConnectionNotificationData connNotifyData)
        {
            if (notifyData.notificationSource == NativeWifi.Wlan.WlanNotificationSource.ACM)
            {
                // The code is cast without a defined-value check; values that match no case fall
                // to the default case and are ignored.
                NativeWifi.Wlan.WlanNotificationCodeAcm code = (NativeWifi.Wlan.WlanNotificationCodeAcm)notifyData.notificationCode;

                switch (code)
                {
                    case NativeWifi.Wlan.WlanNotificationCodeAcm.ConnectionStart:
                    {
                        DispatchEvent(new WLANEventArg
                        {
                            eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_CONNECTING,
                            EventPayload = TranslationUtility.ComposeWlanNotificationData(TranslationUtility.GetSSIDString(connNotifyData.dot11Ssid),
                                                                                            connNotifyData.profileName,
                                                                                            notifyData.interfaceGuid)
                        });

                        _log.Info("Dispatched :  Wlan.WlanNotificationCodeAcm.ConnectionStart");
                        break;
                    }
                    case NativeWifi.Wlan.WlanNotificationCodeAcm.ConnectionComplete:
                    {
                        // The ad hoc check and the dispatch run on a pool thread, and
                        // DispatchEvent queues the callback again. A ConnectionComplete event can
                        // therefore reach the callback after events dispatched later on this
                        // thread.
                        ThreadPool.QueueUserWorkItem(delegate(object o)
                        {
                            bool hasAdHOCStatus = HasAdhocNetworkFormed(connNotifyData);

                            // When the ad hoc bit is set, only ADHOC_NETWORK_FORMED is sent,
                            // carrying the profile name as the SSID. No CONNECTED or DISCONNECTED
                            // event follows.
                            if (hasAdHOCStatus == true)
                            {
                                SendAdhocNetworkEvent(ENUM_WLAN_EVENT.WLAN_EVENT_ADHOC_NETWORK_FORMED,
                                                      connNotifyData.profileName);

                                return;
                            }
                            // A Success reason code gives CONNECTED; any other reason code reports
                            // the completed attempt as DISCONNECTED.
                            DispatchEvent(new WLANEventArg
                            {
                                eEventType = (connNotifyData.wlanReasonCode == NativeWifi.Wlan.WlanReasonCode.Success) ? ENUM_WLAN_EVENT.WLAN_EVENT_CONNECTED
                                                                                                                       : ENUM_WLAN_EVENT.WLAN_EVENT_DISCONNECTED,
                                EventPayload = TranslationUtility.ComposeWlanNotificationData(TranslationUtility.GetSSIDString(connNotifyData.dot11Ssid),
                                                                                              connNotifyData.profileName,
                                                                                              notifyData.interfaceGuid)
                            });

                            _log.Info("Dispatched : Wlan.WlanNotificationCodeAcm.ConnectionComplete with reasoncode={0}", connNotifyData.wlanReasonCode);
                        });

                        break;
                    }
                    case NativeWifi.Wlan.WlanNotificationCodeAcm.Disconnecting:
                    {
                        DispatchEvent(new WLANEventArg
                        { 
                            eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_DISCONNECTING,
                            EventPayload = TranslationUtility.ComposeWlanNotificationData(TranslationUtility.GetSSIDString(connNotifyData.dot11Ssid),
                                                                                          connNotifyData.profileName,
                                                                                          notifyData.interfaceGuid)
                        });

                        _log.Info("Dispatched : Wlan.WlanNotificationCodeAcm.Disconnecting");
                        break;
                    }
                    case NativeWifi.Wlan.WlanNotificationCodeAcm.Disconnected:
                    {
                        DispatchEvent(new WLANEventArg
                        {
                            eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_DISCONNECTED,
                            EventPayload = TranslationUtility.ComposeWlanNotificationData(TranslationUtility.GetSSIDString(connNotifyData.dot11Ssid),
                                                                                          connNotifyData.profileName,
                                                                                          notifyData.interfaceGuid)
                        });

                        _log.Info("Dispatched : Wlan.WlanNotificationCodeAcm.Disconnected");
                        break;
                    }
                    case NativeWifi.Wlan.WlanNotificationCodeAcm.ConnectionAttemptFail:
                        {
                            // The enum reason code is compared as an int against the named
                            // constant.
                            if ((int)connNotifyData.wlanReasonCode == EapTimeoutReasonCode)
                            {
                                _log.Info("Received 802.1x timeout errorcode");

                                // This payload carries only the failure reason; it has no SSID,
                                // profile or interface GUID.
                                DispatchEvent(new WLANEventArg
                                                  {
                                                      eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_CONNECTING,
                                                      EventPayload = new WLAN8021xEventData
                                                          {
                                                              ConnectionFailureReason = BasicStructs.ConnectionFailure.CampusNetworkAuthenticationTimeout
                                                          }
                                                  });
                            }
                            else
                            {
                                // A failure with any other reason code is sent with no payload.
                                DispatchEvent(new WLANEventArg
                                              {
                                                  eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_CONNECTION_ATTEMPT_FAILED
                                              });
                            }
                            
                            _log.Info("Dispatched : Wlan.WlanNotificationCodeAcm.ConnectionAttemptFail");
                            break;
                        }

                    default:
                    {
                        // Ignore other events
                        break;
                    }
                }
            }
            else if (notifyData.notificationSource == NativeWifi.Wlan.WlanNotificationSource.MSM)
            {
                ProcessCallbackEvents_msm(notifyData);
            }
        }

        public void SuppressEvents(string ssid)
        {
        }

        public void UnsuppressEvents()
        { 
        }

        /// <summary>
        /// Handles general ACM notifications, which carry no connection data, so every dispatched
        /// event here has only a type. The nullable event type lets codes that map to no event
        /// still be logged.
        /// </summary>
        private void ProcessCallbackEvents_acm(NativeWifi.Wlan.WlanNotificationData notifyData)
        {
            // Codes that EnumUtil.IsDefined rejects for the ACM enum are dropped without an event
            // or a log entry.
            if (EnumUtil.IsDefined<NativeWifi.Wlan.WlanNotificationCodeAcm>(notifyData.notificationCode))
            {
                NativeWifi.Wlan.WlanNotificationCodeAcm code = (NativeWifi.Wlan.WlanNotificationCodeAcm)notifyData.notificationCode;

                ENUM_WLAN_EVENT? eEventType;
                bool bLogError;
                switch (code)
                {
                    case NativeWifi.Wlan.WlanNotificationCodeAcm.ScanComplete:
                        eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_SCAN_COMPLETE;
                        bLogError = false;
                        break;

                    // A failed scan is reported as SCAN_COMPLETE, the same as a successful one.
                    // Only the log entry marks the failure.
                    case NativeWifi.Wlan.WlanNotificationCodeAcm.ScanFail:
                        eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_SCAN_COMPLETE;
                        bLogError = true;
                        break;

                    case NativeWifi.Wlan.WlanNotificationCodeAcm.ProfileChange:
                        eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_PROFILE_CHANGE;
                        bLogError = true;
                        break;

                    case NativeWifi.Wlan.WlanNotificationCodeAcm.NetworkNotAvailable:
                        eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_NETWORKS_NOT_AVAILABLE;
                        bLogError = true;
                        break;

                    case NativeWifi.Wlan.WlanNotificationCodeAcm.NetworkAvailable:
                        eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_NETWORKS_AVAILABLE;
                        bLogError = false;
                        break;

                    default:
                        {
                            // Unmatched codes dispatch nothing; only the log entry below records
                            // them.
                            eEventType = null;
                            bLogError = true;
                        }
                        break;
                }

                if (eEventType.HasValue)
                {
                    DispatchEvent(new WLANEventArg { eEventType = eEventType.Value });
                }

                if (bLogError)
                {
                    // The same argument is printed twice, first as the enum name and then in
                    // decimal through the D format.
                    _log.Info("Wlan.WlanNotificationCodeAcm.{0} {0:D}", code);
                }
            }
        }

        /// <summary>
        /// Handles MSM notifications from both handlers. The RoamingEnd, PeerJoin and PeerLeave
        /// cases read the buffer at dataPtr as WlanMsmNotificationData to get SSID, profile and
        /// reason code.
        /// </summary>
        private void ProcessCallbackEvents_msm(NativeWifi.Wlan.WlanNotificationData notifyData)
        {
            if (EnumUtil.IsDefined<NativeWifi.Wlan.WlanNotificationCodeMsm>(notifyData.notificationCode))
            {
                NativeWifi.Wlan.WlanNotificationCodeMsm code = (NativeWifi.Wlan.WlanNotificationCodeMsm)notifyData.notificationCode;

                bool bLogError;
                switch (code)
                {
                    case NativeWifi.Wlan.WlanNotificationCodeMsm.RoamingEnd:
                        {
                            // The payload is read before the dispatch, so a failed read leaves
                            // ROAMING_END undispatched.
                            var data = (NativeWifi.Wlan.WlanMsmNotificationData)Marshal.PtrToStructure(notifyData.dataPtr,
                                                                                                        typeof (NativeWifi.Wlan.WlanMsmNotificationData));
                            _log.Info("Wlan.WlanNotificationCodeMsm.RoamingEnd {0},reasonCode {1}", notifyData.notificationCode, data.wlanReasonCode);
                            bLogError = false;

                            DispatchEvent(new WLANEventArg
                            {
                                eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_ROAMING_END,
                                EventPayload = TranslationUtility.ComposeWlanNotificationData(TranslationUtility.GetSSIDString(data.dot11Ssid), 
                                                                                              data.profileName,
                                                                                              notifyData.interfaceGuid)
                            });
                        }
                        break;

                    case NativeWifi.Wlan.WlanNotificationCodeMsm.Radio_State_Change:
                        {
                            // The buffer is read only when the pointer is non-null and its size
                            // equals WlanPhyRadioState. Otherwise no event is sent, but the code
                            // is still logged.
                            if (notifyData.dataPtr != IntPtr.Zero
                                && notifyData.dataSize == Marshal.SizeOf(typeof(NativeWifi.Wlan.WlanPhyRadioState)))
                            {
                                var radioState = (NativeWifi.Wlan.WlanPhyRadioState)Marshal.PtrToStructure(notifyData.dataPtr, typeof(NativeWifi.Wlan.WlanPhyRadioState));

                                DispatchEvent(new WLANEventArg
                                                  {
                                                      eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_RADIO_STATE_CHANGE,
                                                      EventPayload = new WLANRadioStateChangeData
                                                                         {
                                                                             RadioState = 
                                                                                ((radioState.hardwareRadioState == NativeWifi.Wlan.Dot11RadioState.On) && (radioState.softwareRadioState == NativeWifi.Wlan.Dot11RadioState.On)) ? EnumRadioState.On : EnumRadioState.Off,
                                                                             DeviceGuid = new AdapterId(notifyData.interfaceGuid)
                                                                         }
                                                  });
                            }

                            bLogError = true;
                        }
                        break;

                    case NativeWifi.Wlan.WlanNotificationCodeMsm.Signal_Quality_Change:
                        {
                            // Signal quality changes are not reported
                            bLogError = false;
                        }
                        break;

                    case NativeWifi.Wlan.WlanNotificationCodeMsm.PeerJoin:
                        {
                            var data = (NativeWifi.Wlan.WlanMsmNotificationData)Marshal.PtrToStructure(notifyData.dataPtr,
                                                                                                        typeof(NativeWifi.Wlan.WlanMsmNotificationData));

                            bLogError = true;
                            // A peer join reports CONNECTED only for a Success reason code; any
                            // other code gives DISCONNECTED.
                            DispatchEvent(new WLANEventArg
                            {
                                eEventType = (data.wlanReasonCode == NativeWifi.Wlan.WlanReasonCode.Success) ? ENUM_WLAN_EVENT.WLAN_EVENT_CONNECTED
                                                                                                             : ENUM_WLAN_EVENT.WLAN_EVENT_DISCONNECTED,
                                EventPayload = TranslationUtility.ComposeWlanNotificationData(TranslationUtility.GetSSIDString(data.dot11Ssid),
                                                                                              data.profileName,
                                                                                              notifyData.interfaceGuid)
                            });
                        }
                        break;

                    case NativeWifi.Wlan.WlanNotificationCodeMsm.PeerLeave:
                        {
                            var data = (NativeWifi.Wlan.WlanMsmNotificationData)Marshal.PtrToStructure(notifyData.dataPtr,
                                                                                                         typeof(NativeWifi.Wlan.WlanMsmNotificationData));

                            bLogError = true;
                            
                            // When the last peer leaves and the interface still reports an ad hoc
                            // network formed, ADHOC_NETWORK_FORMED is sent again instead of a
                            // disconnect.
                            if (data.bLastPeer && IsAdhocNetworkFormed())
                            {
                                SendAdhocNetworkEvent(ENUM_WLAN_EVENT.WLAN_EVENT_ADHOC_NETWORK_FORMED, data.profileName);
                            }
                            else
                            {
                                DispatchEvent(new WLANEventArg
                                {
                                    eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_DISCONNECTED,
                                    EventPayload = TranslationUtility.ComposeWlanNotificationData(data.profileName,
                                                                                              data.profileName,
                                                                                              null)
                                });
                            }
                        }
                        break;
                    
                    default:
                    {
                        bLogError = true;
                    }
                    break;
                }

                if (bLogError)
                {
                    _log.Info("Wlan.WlanNotificationCodeMsm.{0} {0:D}", code);
                }
            }
        }

        /// <summary>
        /// Only ResultUpdate is acted on; any other OneX code passes through unlogged. Exceptions,
        /// including from marshaling the buffer, are caught and logged here.
        /// </summary>
        private void ProcessCallbackEvents_OneX(NativeWifi.Wlan.WlanNotificationData notificationData)
        {
            NativeWifi.OnexNotificationType code = (NativeWifi.OnexNotificationType)notificationData.notificationCode;

            try
            {
                switch (code)
                {
                    case NativeWifi.OnexNotificationType.ResultUpdate:
                        {
                            var onexResultUpdateData =
                                    (NativeWifi.OnexResultUpdateData)Marshal.PtrToStructure(notificationData.dataPtr,
                                                                                            typeof(NativeWifi.OnexResultUpdateData));

                            ProcessOnexResultUpdate(onexResultUpdateData, notificationData);
                            _log.Info("OneX Notification-> Auth Status={0}", onexResultUpdateData.oneXStatus.authStatus);
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Acts only when fEapError equals 1; other result updates produce nothing beyond the
        /// caller's status log line.
        /// </summary>
        private void ProcessOnexResultUpdate(NativeWifi.OnexResultUpdateData onexResultUpdateData, NativeWifi.Wlan.WlanNotificationData notificationData)
        {
            if (1 == onexResultUpdateData.fEapError)
            {
                // The error blob lies inside the notification buffer at dwOffset bytes from
                // dataPtr. For example, dataPtr 0x1000 with offset 0x40 gives 0x1040.
                var eapErrorBlobPtr = new IntPtr(notificationData.dataPtr.ToInt64() + onexResultUpdateData.eapError.dwOffset);

                // The sum is zero only when the pointer and the offset add up to zero, for example
                // when both are zero.
                if (eapErrorBlobPtr == IntPtr.Zero)
                {
                    _log.Info("OneX Notification -> Null EapErrorBlobPtr");
                    return;
                }

                NativeWifi.OneXEapError onexEapError = (NativeWifi.OneXEapError)Marshal.PtrToStructure(eapErrorBlobPtr, typeof(NativeWifi.OneXEapError));

                // One payload and one event object are shared by all cases. Each case sets the
                // type and reason before dispatching, and at most one case dispatches.
                var commonEventData = new WLAN8021xEventData();
                var commonEvent = new WLANEventArg { EventPayload = commonEventData };

                // The Windows error code selects the failure reason. Certificate errors become
                // ONEX_CONNECTION_FAILURE, and credential errors become ONEX_WRONG_CREDENTIALS
                // when allowed.
                switch ((NativeWifi.EapErrorCode)onexEapError.dwWinError)
                {
                    case EapErrorCode.EAP_E_USER_NAME_PASSWORD:
                    case EapErrorCode.EAP_E_USER_NAME_PASSWORD_NO_DOMAIN:
                    case EapErrorCode.EAP_E_AUTHENTICATION_FAILED:
                        {
                            // When 802.1X notifications are not allowed, credential errors are
                            // neither dispatched nor logged.
                            if (_allow8021xNotifications == true)
                            {

                                commonEvent.eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_ONEX_WRONG_CREDENTIALS;
                                commonEventData.ConnectionFailureReason = sydeTix.BasicStructs.ConnectionFailure.WrongCredentials;
                                DispatchEvent(commonEvent);

                                _log.Info("Dispatched : " +
                                    "ENUM_WLAN_EVENT.WLAN_EVENT_ONEX_WRONG_CREDENTIALS ");
                            }
                        }
                        break;

                    case EapErrorCode.EAP_E_SERVER_CERT_EXPIRED:
                        {
                            commonEvent.eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_ONEX_CONNECTION_FAILURE;
                            commonEventData.ConnectionFailureReason = sydeTix.BasicStructs.ConnectionFailure.CampusNetworkRootCAExpired;
                            DispatchEvent(commonEvent);

                            _log.Info("OneX Notification-> EAP_E_SERVER_CERT_EXPIRED:The authentication failed because root CA certificate has expired.");
                        }
                        break;
                    case EapErrorCode.EAP_E_SERVER_CERT_INVALID:
                        {
                            commonEvent.eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_ONEX_CONNECTION_FAILURE;
                            commonEventData.ConnectionFailureReason = sydeTix.BasicStructs.ConnectionFailure.CampusNetworkRootCAInvalid;
                            DispatchEvent(commonEvent);

                            _log.Info("OneX Notification-> :The authentication failed because the root certificate used for this network is not valid.");
                        }
                        break;
                    case EapErrorCode.EAP_E_SERVER_CERT_OTHER_ERROR:
                        {
                            commonEvent.eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_ONEX_CONNECTION_FAILURE;
                            commonEventData.ConnectionFailureReason = sydeTix.BasicStructs.ConnectionFailure.CampusNetworkRootCAOtherError;
                            DispatchEvent(commonEvent);

                            _log.Info("OneX Notification-> EAP_E_SERVER_CERT_OTHER_ERROR:There is problem with root CA required for authentication");

                        }
                        break;
                    case EapErrorCode.EAP_E_SERVER_ROOT_CERT_NOT_FOUND:
                        {
                            commonEvent.eEventType = ENUM_WLAN_EVENT.WLAN_EVENT_ONEX_CONNECTION_FAILURE;
                            commonEventData.ConnectionFailureReason = sydeTix.BasicStructs.ConnectionFailure.CampusNetworkRootCANotFound;
                            DispatchEvent(commonEvent);

                            _log.Info("OneX Notification-> EAP_E_SERVER_ROOT_CERT_NOT_FOUND:The Open Mobile could not find a root CA certificate in the trusted root certificate store for server certificate validation");
                        }
                        break;
                    // Unmatched error codes are logged with their raw value and not dispatched.
                    default: _log.Info("OneX Notification-> onexEapError.dwWinError = {0}", onexEapError.dwWinError);
                        break;
                }
            }
        }

        /// <summary>
        /// Forwards only ONEX_INPUT_REQUIRED; all other event types are ignored. The profile,
        /// network and adapter arguments are not used.
        /// </summary>
        public void RaiseWifiEvent(ENUM_WLAN_EVENT eNumEvent,
                                   string strProfile,
                                   string strNetwork,
                                   AdapterId adapterId,
                                   object info)
        {
            if (ENUM_WLAN_EVENT.WLAN_EVENT_ONEX_INPUT_REQUIRED == eNumEvent)
            {
                DispatchEvent(new WLANEventArg
                                  {
                                      eEventType = eNumEvent,
                                      EventPayload = info as WLANUserInputReqEventData,
                                  });
            }
        }

        /// <summary>
        /// Dispatches only ADHOC_NETWORK_FORMED, wrapping the given string as the SSID. The callers
        /// in this class pass a profile name.
        /// </summary>
        public void SendAdhocNetworkEvent(ENUM_WLAN_EVENT wlanEvent, string ssid)
        {

            switch (wlanEvent)
            {
                case ENUM_WLAN_EVENT.WLAN_EVENT_ADHOC_NETWORK_FORMED:
                    DispatchEvent(new WLANEventArg
                                      {
                                          eEventType = wlanEvent,
                                          EventPayload = new WLANConnectEventData
                                                             {
                                                                 SSID = ssid
                                                             }
                                      });
                    break;


                default:
                    break;
            }
        }

        /// <summary>
        /// Any exception from reading the interface state, including a null interface before
        /// registration, is logged and yields false.
        /// </summary>
        private bool IsAdhocNetworkFormed()
        {
            bool retVal = false;
            try
            {
                if (NativeWifi.Wlan.WlanInterfaceState.AdHocNetworkFormed == _adapter.InterfaceState)
                {
                    retVal = true;
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return retVal;
        }
        
        /// <summary>
        /// Takes effect for the next credential error processed; certificate error handling is
        /// unaffected.
        /// </summary>
        public void Allow8021xNotifications(bool allow8021xNotifications)
        {
            _allow8021xNotifications = allow8021xNotifications;
        }
    }
}
