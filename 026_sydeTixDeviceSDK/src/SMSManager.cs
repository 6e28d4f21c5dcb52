using System;
using System.Collections.Generic;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.DeviceSDK
{
    /// <summary>
    /// SMS Manager implementation for sydeTixConnect Framework.
    /// </summary>
    public class SMSManager : ISMSManager
    {
        /// <summary>
        /// AppLog instance
        /// </summary>
        private readonly IAppLog _log = new AppLog(string.Empty, true);

        /// <summary>
        /// Subscribes to SMS events.
        /// </summary>
        /// <param name="handler">Event handler to be hooked to the SMS events.</param>
        /// <remarks>
        /// This method does not guaranty the same thread context on which the event is raised.
        /// The event raising thread is specific to underlying platform support and may not Synchronize
        /// with calling thread. The user must take this into consideration while writing implementations
        /// for these event handlers.
        /// </remarks>
        /// <example>
        /// 
        /// public void SubscribeSMS()
        /// {
        ///    SMSManager.SubscribeSMSNotifications(OnSMSEvent);
        /// }
        /// public void OnSMSEvent(CSMSEventArg eventArg)
        /// {
        ///  //Use details of the event here.
        /// }
        /// </example>        
        public void SubscribeSMSNotifications(Action<CSMSEventArg> handler)
        {
             // Handlers are registered with the shared dispatcher and may be called on a thread
             // other than the subscriber's.
             MobilityEngineEventDispatcher.RegisterEvent(handler);
        }

        /// <summary>
        /// Unsubscribes to SMS events.
        /// </summary>
        /// <param name="handler">Event handler to be removed from the SMS events notification.</param>  
        /// <example>
        /// 
        /// public void UnSubscribeSMS()
        /// {
        ///    SMSManager.UnsubscribeSMSNotifications(OnSMSEvent);
        /// }
        /// public void OnSMSEvent(CSMSEventArg eventArg)
        /// {
        ///  //Use details of the event here.
        /// }
        /// </example>
        public void UnsubscribeSMSNotifications(Action<CSMSEventArg> handler)
        {
            MobilityEngineEventDispatcher.UnregisterEvent(handler);
        }

        /// <summary>
        /// Gets the cell devices SMS send and receive capabilities.
        /// </summary>
        /// <param name="canReceive">Output true if the cell device has SMS Receive capability.</param>
        /// <param name="canSend">Output true if the cell device has SMS Send capability.</param>
        public void GetSMSCapabilities(out bool canReceive, out bool canSend)
        {
            // Both flags default to false. Since the method returns nothing, a failed query is
            // indistinguishable from a device that can neither send nor receive.
            canReceive = false;
            canSend = false;
            try
            {
                // These are out parameters, so a successful call overwrites both defaults.
                DeviceServiceFactory.Instance.ServiceProxy.GetSMSCapabilities(out canReceive, out canSend);
            }
            catch (Exception)
            {
                // There is one reconnect attempt. If it fails, the false defaults stand and
                // nothing is reported to the caller.
                if (ReInitializeProxy())
                {
                    try
                    {
                        DeviceServiceFactory.Instance.ServiceProxy.GetSMSCapabilities(out canReceive, out canSend);
                    }
                    catch (Exception e)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            
        }

        /// <summary>
        /// Is Device SMS Capable
        /// </summary>
        /// <returns>true if mobile broadband device is sms enabled, else false</returns>
        /// <remarks>here value define whether mobile broad band device is SMS Enabled or not</remarks>
        public bool IsDeviceSMSCapable()
        {
            try
            {
                // The service result is returned directly. Every failure path ends at the false
                // below.
                return DeviceServiceFactory.Instance.ServiceProxy.IsDeviceSMSCapable();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        return DeviceServiceFactory.Instance.ServiceProxy.IsDeviceSMSCapable();
                    }
                    catch (Exception e)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            // False here covers a service that could not be reached as well as a device without
            // SMS support.
            return false;
        }

        /// <summary>
        /// Enables the SMS feature
        /// </summary>
        /// <returns>true if feature enabled, else false</returns>
        public bool EnableSMSFeature()
        {
            try
            {
                return DeviceServiceFactory.Instance.ServiceProxy.EnableSMSFeature();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        // After a reconnect the enable request is sent a second time. A false
                        // result can also mean both attempts failed.
                        return DeviceServiceFactory.Instance.ServiceProxy.EnableSMSFeature();
                    }
                    catch (Exception e)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the specified SMS to target device. 
        /// </summary>
        /// <param name="targetMobileNumber">Target mobile IMSI number</param>
        /// <param name="smsMessage">Actual SMS message that has to be sent.</param>
        /// <returns>true if SMS is sent, else false</returns>
        public bool SendSMS(string targetMobileNumber, string smsMessage)
        {
            // Only a normal return from the service sets this, so false also means the service
            // could not be reached.
            bool result = false;            
            try
            {
                result = DeviceServiceFactory.Instance.ServiceProxy.SendSMS(targetMobileNumber, smsMessage);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        // The retry submits the same number and text again. What the first, failed
                        // attempt did on the device is not known here.
                        result = DeviceServiceFactory.Instance.ServiceProxy.SendSMS(targetMobileNumber, smsMessage);
                    }
                    catch (Exception e)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Cancels the sending of SMS
        /// </summary>
        public void CancelSMSSend()
        {
            try
            {
                // There is no return value, so the caller cannot learn whether the cancel reached
                // the service.
                DeviceServiceFactory.Instance.ServiceProxy.CancelSMSSend();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        DeviceServiceFactory.Instance.ServiceProxy.CancelSMSSend();
                    }
                    catch (Exception e)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the specified SMS.
        /// </summary>
        /// <param name="sms">SMS indentifier to be deleted.</param>
        /// <returns>true on deletion else false</returns>
        public bool DeleteSMS(CSMSContent sms)
        {
            // False covers both a refused delete and a failure to reach the service.
            bool result = false;
            try
            {
                result = DeviceServiceFactory.Instance.ServiceProxy.DeleteSMS(sms);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        result = DeviceServiceFactory.Instance.ServiceProxy.DeleteSMS(sms);
                    }
                    catch (Exception e)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads SMS messages from Inbox / Sim.
        /// </summary>
        /// <param name="retrieveType">Type of SMS messages to be retrieved.</param>
        /// <returns>Collection of available SMS messages.</returns>
        public List<CSMSContent> ReadSMS(EnumSMSRetrieveType retrieveType)
        {
            // The list starts as null and stays null on any failure. Callers must test for null,
            // not only for an empty list.
            List<CSMSContent> smsContentList = null;
            try
            {
                // The returned list is whatever the service hands back. No empty-list substitution
                // is made here.
                smsContentList = DeviceServiceFactory.Instance.ServiceProxy.ReadSMS(retrieveType);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        smsContentList = DeviceServiceFactory.Instance.ServiceProxy.ReadSMS(retrieveType);
                    }
                    catch (Exception e)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }

            return smsContentList;
        }

        #region private methods
        /// <summary>
        /// Reinitializes the V1 WCF proxy if the existing channel is faulted
        /// </summary>
        /// <returns>true if the proxy was reinitialized, false otherwise.</returns>
        private bool ReInitializeProxy()
        {
            // This mirrors SIMManager's helper. It returns false on any exception, which makes the
            // caller skip its retry.
            bool success = false;
            try
            {
                // Callers re-read ServiceProxy after this call because the factory may now hold a
                // new proxy.
                success = DeviceServiceFactory.Instance.ReInitializeProxy();
                _log.Info("ReInitializing SMSManager Proxy. Result : {0}", success);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so a failed reconnect never escapes the
                // public SMS methods.
                _log.Error(ex);
            }
            return success;
        }
        #endregion private methods
    }
}
