using System;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.Logger;

using sydeTix.EventDispatchAndSink;

namespace sydeTix.DeviceSDK
{
    /// <summary>
    /// SIM Manager implementation for sydeTixOnline Framework.
    /// </summary>
    public class SIMManager : ISIMManager
    {
        /// <summary>
        /// AppLog instance
        /// </summary>
        readonly IAppLog _log = new AppLog(string.Empty, true);

        /// <summary>
        /// Subscribes to SIM state notification.
        /// </summary>
        /// <param name="handler">Event delegate to receive events.</param>
        /// <example>
        /// 
        /// public void StartListenForEvents()
        /// {
        ///       //Subscribe to receive SIM state updates.
        ///       mSIMManager.SubscribeSIMStateUpdates(OnSim);
        /// }
        /// 
        /// void OnSim(CSIMEventArg eventArg)
        /// {
        ///     switch (eventArg.StateEvent)
        ///     {
        ///        case EnumSIMStateEvent.ENM_SIMEVENT_READY:
        ///         // Cannot do anything as it is part of SIM state machine events
        ///         break;
        ///      case EnumSIMStateEvent.ENM_SIMEVENT_LOCKED:
        ///         StateFlag |= (uint) SIMSTATEFLAG.SIM_FLAGSIMLOCKED;
        ///         break;
        ///     case EnumSIMStateEvent.ENM_SIMEVENT_NOTLOCKED:
        ///         StateFlag &= ~ ((uint) SIMSTATEFLAG.SIM_FLAGSIMLOCKED);
        ///         break;
        ///     case EnumSIMStateEvent.ENM_SIMEVENT_PINBLOCKED:
        ///         StateFlag |= (uint)SIMSTATEFLAG.SIM_FLAGPINBLOCKED;
        ///         break;
        ///     case EnumSIMStateEvent.ENM_SIMEVENT_NOTPINBLOCKED:
        ///         StateFlag &= ~((uint)SIMSTATEFLAG.SIM_FLAGPINBLOCKED);
        ///         break;
        ///     case EnumSIMStateEvent.ENM_SIMEVENT_FCCLOCKED:
        ///         StateFlag |= (uint)SIMSTATEFLAG.SIM_FLAGFCCCODELOCKED;
        ///         break;
        ///     case EnumSIMStateEvent.ENM_SIMEVENT_NOTFCCLOCKED:
        ///         StateFlag &= ~((uint)SIMSTATEFLAG.SIM_FLAGFCCCODELOCKED);
        ///         break;
        ///      }
        ///      InvokeCommandOnUIThread(new SimpleDelegate(OnSIMState));
        ///  }
        ///
        /// </example>
        /// <remarks>
        /// This method does not guaranty the same thread context on which the event is raised.
        /// The event raising thread is specific to underlying platform support and may not Synchronize
        /// with calling thread. The user must take this into consideration while writing implementations
        /// for these event handlers.
        /// </remarks>
        public void SubscribeSIMStateUpdates(Action<CSIMEventArg> handler)
        {
             // Registration goes through the shared dispatcher, so the handler is called on
             // whatever thread raises the event. Callers must marshal to their own UI thread, as
             // the example above does.
             MobilityEngineEventDispatcher.RegisterEvent(handler);
        }

        /// <summary>
        /// Unsubscribes from the SIM state notification.
        /// </summary>
        /// <param name="handler">Event delegate to be Un-Subscribed.</param>
        /// <example>
        /// 
        /// public void StartListenForEvents()
        /// {
        ///       //Un-Subscribe
        ///       mSIMManager.UnsubscribeSIMStateUpdates(OnSim);
        /// }
        /// 
        /// </example>
        public void UnsubscribeSIMStateUpdates(Action<CSIMEventArg> handler)
        {
            // The handler must be the same delegate that was subscribed, or it stays registered
            // with the dispatcher.
            MobilityEngineEventDispatcher.UnregisterEvent(handler);
        }

        /// <summary>
        /// Requests the status update for the SIM (irrespective of whether SIM is currently inserted with power ON or OFF).
        /// Event SIM state events need to be subscribed before requesting SIM status.
        /// <see cref="sydeTix.DeviceSDK.SIMManager.SubscribeSIMStateUpdates"/>.
        /// The Status will be sent as events to the subscribers.
        /// <see cref="sydeTix.ClientDefinitions.CSIMEventArg"/>
        /// </summary>
        /// <example>
        /// 
        /// public void StartListenForEvents()
        /// {
        ///       //Subscribe to receive SIM events from the UEM.
        ///       mSIMManager.SubscribeSIMStateUpdates(OnSim);
        ///       mSIMManager.RequestSIMStatus();
        ///
        /// }
        /// 
        /// </example>
        /// <remarks>
        /// This method does not guaranty the same thread context on which the event is raised.
        /// The event raising thread is specific to underlying platform support and may not Synchronize
        /// with calling thread. The user must take this into consideration while writing implementation
        /// for event handler OnSim.
        /// </remarks>
        public void RequestSIMStatus()
        {
            // This method has no return value, so a failure that survives the retry shows up only
            // through the communication exception handler, never to the caller.
            try
            {
                // The status arrives later as a SIM state event, not as a return value. A handler
                // must already be subscribed, or the answer is lost.
                DeviceServiceFactory.Instance.ServiceProxy.CheckSIMStatus();
            }
            catch (Exception)
            {
                // The first exception is dropped without logging. Only a failure after a
                // successful proxy rebuild reaches HandleCommunicationException. If the rebuild
                // itself fails, the call ends silently.
                if (ReInitializeProxy())
                {
                    try
                    {
                        // This is the only retry. A second failure is handed to the factory and
                        // not retried again.
                        DeviceServiceFactory.Instance.ServiceProxy.CheckSIMStatus();
                    }
                    catch (Exception e)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }            
        }

        /// <summary>
        /// Unlocks the SIM using PIN code provided by the user
        /// </summary>
        /// <param name="cookie">Cookie received from the logon response.</param>
        /// <param name="adapter">Currently under use Device</param>
        /// <param name="pin">SIM pin code given by the user</param>
        /// <param name="simState">Returns the new state of the SIM post operation.</param>
        /// <returns>true on success, false otherwise.</returns>
        public bool UnlockSIM(CCookieInfo cookie, CDeviceInfo adapter, string pin, out EnumSIMState simState)
        {            
            // Every operation in this class follows the same rule. The result stays false unless a
            // service call returns normally, so false means either the device refused the
            // operation or the service could not be reached, and callers cannot tell these apart.
            bool result = false;
            // The cast of -1 is a sentinel that need not match any defined member of EnumSIMState.
            // Callers should check the returned bool before trusting simState, because on any
            // failure path simState is left at this value.
            simState =(EnumSIMState) (-1);
            try
            {
               // simState is passed by ref, so the service both receives the sentinel and writes
               // the new state back into it.
               result = DeviceServiceFactory.Instance.ServiceProxy.UnLockSIM(cookie, adapter, pin,ref simState);                    
            }
           catch (Exception)
           {
               // The proxy is rebuilt only once per call. If ReInitializeProxy returns false, the
               // retry is skipped and the sentinel state and false are returned.
               if (ReInitializeProxy())
               {
                   try
                   {
                       // The retry sends the same PIN again. It reuses simState as it stands after
                       // the failed first attempt.
                       result = DeviceServiceFactory.Instance.ServiceProxy.UnLockSIM(cookie, adapter, pin,ref simState);                  
                   }
                   catch (Exception e)
                   {
                       DeviceServiceFactory.Instance.HandleCommunicationException(e);
                   }
               }
           }
            // This is reached on success and on every failure path alike. The bool is the only
            // reliable signal.
            return result;
        }

        /// <summary>
        /// Is Mobile Extension pack Supported
        /// </summary>
        /// <returns>true if the MEP unlock feature is enabled, false otherwise.</returns>
        public bool IsMEPSupported()
        {
            // A false result here covers both "feature disabled" and "service unreachable after
            // one retry".
            try
            {
                return DeviceServiceFactory.Instance.ServiceProxy.EnableMEPUnlockFeature();
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        // The value from the retried call is returned directly. Only the path
                        // where both attempts fail falls through to the false at the end.
                        return DeviceServiceFactory.Instance.ServiceProxy.EnableMEPUnlockFeature();
                    }
                    catch (Exception e)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            // This default is reached when the reconnect fails or the retried call throws.
            return false;
        }

        /// <summary>
        /// Unblocks the PUK locked SIM using PUK and issues new SIM PIN. 
        /// </summary>
        /// <param name="cookie">Cookie received from the logon response.</param>
        /// <param name="adapter">Currently under use Device</param>
        /// <param name="puk">Code given by the user</param>
        /// <param name="newpin">New SIM pin code given by the user</param>
        /// <param name="simState">Returns the new state of the SIM post unblock operation.</param>
        /// <returns>true on success, false otherwise.</returns>
        public bool UnPUKSIM(CCookieInfo cookie, CDeviceInfo adapter, string puk, string newpin, out EnumSIMState simState)
        {           
            // As in UnlockSIM, false together with the -1 state means the outcome is unknown, not
            // that the PUK was rejected.
            bool result = false;
            simState = (EnumSIMState)(-1);
            try
            {
                // The PUK and the new PIN travel together in one call. If the first call fails,
                // the retry submits both again unchanged.
                result = DeviceServiceFactory.Instance.ServiceProxy.UnPUKSIM(cookie, adapter, puk, newpin, ref simState);
            }
            catch (Exception)
            {
                // The first exception is discarded. Only the retry's failure goes to the factory
                // handler.
                if (ReInitializeProxy())
                {
                    try
                    {
                        result = DeviceServiceFactory.Instance.ServiceProxy.UnPUKSIM( cookie,  adapter,  puk,  newpin, ref simState);           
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
        /// Enables SIM Lock function for SIM.
        /// </summary>
        /// <param name="cookie">Cookie received from the logon response.</param>
        /// <param name="adapter">Currently under use Device.</param>
        /// <param name="pin">SIM pin code given by the users.</param>
        /// <param name="simState">Returns the new state of the SIM post enable operation.</param>
        /// <returns>true on success, false otherwise.</returns>
        public bool EnableSIMLock(CCookieInfo cookie, CDeviceInfo adapter, string pin, out EnumSIMState simState)
        {
            // This and the following lock methods share the sentinel and single-retry rules
            // described in UnlockSIM.
            bool result = false;
            simState = (EnumSIMState)(-1);
            try
            {
                // The service updates simState by ref. Once the call returns, the value reflects
                // whether the lock was enabled.
                result = DeviceServiceFactory.Instance.ServiceProxy.EnableSIMLock(cookie, adapter, pin, ref simState);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        result = DeviceServiceFactory.Instance.ServiceProxy.EnableSIMLock(cookie, adapter, pin, ref simState);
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
        /// Disables SIM Lock function for SIM.
        /// </summary>
        /// <param name="cookie">Cookie received from the logon response.</param>
        /// <param name="adapter">Currently under use Device.</param>
        /// <param name="pin">SIM pin code given by the users.</param>
        /// <param name="simState">Returns the new state of the SIM post disable operation.</param>
        /// <returns>true on success, false otherwise.</returns>
        public bool DisableSIMLock(CCookieInfo cookie, CDeviceInfo adapter, string pin, out EnumSIMState simState)
        {
            // The state starts as the -1 sentinel, so a failed disable never reports a
            // valid-looking SIM state.
            bool result = false;            
            simState = (EnumSIMState)(-1);
            try
            {
                result = DeviceServiceFactory.Instance.ServiceProxy.DisableSIMLock(cookie, adapter, pin, ref simState);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        result = DeviceServiceFactory.Instance.ServiceProxy.DisableSIMLock(cookie, adapter, pin, ref simState);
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
        /// Change the current SIM PIN passed by the user.
        /// </summary>
        /// <param name="cookie">Cookie received from the logon response.</param>
        /// <param name="adapter">Currently under use Device.</param>
        /// <param name="pin">Pin number given by the user</param>
        /// <param name="newpin">New pin number given by the user</param>
        /// <param name="simState">Returns the new state of the SIM post change operation.</param>
        /// <returns>true on success; false, otherwise..</returns>        
        public bool ChangeSIMPin(CCookieInfo cookie, CDeviceInfo adapter, string pin, string newpin, out EnumSIMState simState)
        {            
            // The old and new PIN are both resent on retry. A failure is reported only as false
            // with the sentinel state.
            bool result = false;
            simState = (EnumSIMState)(-1);
            try
            {
                // simState carries the SIM state after the PIN change. It is meaningful only when
                // the call returns true.
                result = DeviceServiceFactory.Instance.ServiceProxy.ChangeSIMPin(cookie, adapter, pin, newpin, ref simState);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        result = DeviceServiceFactory.Instance.ServiceProxy.ChangeSIMPin(cookie, adapter, pin, newpin, ref simState);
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
        /// Unlocks Mobile Extension Pack (MEP) by supplying the code.
        /// </summary>
        /// <param name="cookie">Cookie received from the logon response.</param>
        /// <param name="adapter">Currently under use Device.</param>
        /// <param name="pin">MEP code given by the user</param>
        /// <param name="simState">Returns the new state of the SIM post unlock operation.</param>
        /// <returns>true on success, false otherwise.</returns>
        public bool UnlockMEP(CCookieInfo cookie, CDeviceInfo adapter, string pin, out EnumSIMState simState)
        {           
            // This follows the same sentinel and retry pattern as UnlockSIM, but calls the MEP
            // unlock service method instead.
            bool result = false;
            simState = (EnumSIMState)(-1);
            try
            {
                result = DeviceServiceFactory.Instance.ServiceProxy.UnLockMEP(cookie, adapter, pin, ref simState);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        result = DeviceServiceFactory.Instance.ServiceProxy.UnLockMEP(cookie, adapter, pin, ref simState);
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
        /// Unlocks PUK locked MEP by supplying the PUK.
        /// </summary>
        /// <param name="cookie">Cookie received from the logon response.</param>
        /// <param name="adapter">Currently under use Device.</param>
        /// <param name="pin">PUK given by the user</param>
        /// <param name="simState">Returns the new state of the SIM post unlock operation.</param>
        /// <returns>true on success, false otherwise.</returns>
        public bool UnPUKMEP(CCookieInfo cookie, CDeviceInfo adapter, string pin, out EnumSIMState simState)
        {            
            // The parameter named pin carries the PUK here and is passed to UnLockMEPPUK.
            bool result = false;
            simState = (EnumSIMState)(-1);
            try
            {
                result = DeviceServiceFactory.Instance.ServiceProxy.UnLockMEPPUK(cookie, adapter, pin, ref simState);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        result = DeviceServiceFactory.Instance.ServiceProxy.UnLockMEPPUK(cookie, adapter, pin, ref simState);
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
        /// Returns whether the device uses SIM or not
        /// </summary>
        /// <param name="cookie">Cookie received from the logon response.</param>
        /// <param name="adapter">Currently under use Device.</param>
        /// <param name="deviceUsesSIM">Returns whether device uses SIM or not</param>
        /// <returns>true on successful operation, false otherwise.</returns>        
        public bool GetDeviceUsesSIM(CCookieInfo cookie, CDeviceInfo adapter, out bool deviceUsesSIM)
        {
            // deviceUsesSIM defaults to false. A failed query therefore looks like a device
            // without a SIM unless the returned bool is checked.
            bool result = false;
            deviceUsesSIM = false;
            try
            {
                result = DeviceServiceFactory.Instance.ServiceProxy.GetDeviceUsesSIM(cookie, adapter, ref deviceUsesSIM);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        result = DeviceServiceFactory.Instance.ServiceProxy.GetDeviceUsesSIM(cookie, adapter, ref deviceUsesSIM);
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
        /// Gets the current SIM status.
        /// </summary>
        /// <param name="cookie">Cookie received from the logon response.</param>
        /// <param name="adapter">Currently under use Device</param>
        /// <param name="isLockEnabled">isLockEnabled Output - true when SIM Pin lock is active, false when disabled.</param>
        /// <param name="simState">Returns the state of the SIM.</param>
        /// <returns>true on success, false otherwise.</returns>
        public bool GetSIMStatus(CCookieInfo cookie, CDeviceInfo adapter, out bool isLockEnabled, out EnumSIMState simState)
        {            
            // Both outputs get defaults before the call. On failure isLockEnabled reads false and
            // simState holds the -1 sentinel.
            bool result = false;
            isLockEnabled = false;            
            simState = (EnumSIMState)(-1);
            try
            {
                // Both values are filled in by ref by the service in a single call, so they
                // describe the same moment.
                result = DeviceServiceFactory.Instance.ServiceProxy.GetSIMStatus(cookie, adapter, ref isLockEnabled, ref simState);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        result = DeviceServiceFactory.Instance.ServiceProxy.GetSIMStatus(cookie, adapter, ref isLockEnabled, ref simState);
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
        /// Gets a value indicating if SaveSIMPIN option is allowed.
        /// </summary>
        /// <param name="cookie">Cookie received from the logon response.</param>
        /// <param name="adapter">Currently under use Device</param>
        /// <param name="saveSIMPINAllowed">Returns a value indicating if SaveSIMPIN option is allowed</param>
        /// <returns>true on success, false otherwise.</returns>
        public bool GetSaveSIMPINAllowed(CCookieInfo cookie, CDeviceInfo adapter, out bool saveSIMPINAllowed)
        {
            // A communication failure leaves saveSIMPINAllowed false, the same as a refusal.
            // Callers need the returned bool to tell the two apart.
            bool result = false;
            saveSIMPINAllowed = false;
            try
            {
                result = DeviceServiceFactory.Instance.ServiceProxy.GetSaveSIMPINAllowed(cookie, adapter, ref saveSIMPINAllowed);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        result = DeviceServiceFactory.Instance.ServiceProxy.GetSaveSIMPINAllowed(cookie, adapter, ref saveSIMPINAllowed);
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
        /// Gets a value indicating if SIM PIN has been saved.
        /// </summary>
        /// <param name="cookie">Cookie received from the logon response.</param>
        /// <param name="adapter">Currently under use Device.</param>
        /// <param name="isSIMPINSaved">Returns a value indicating if SIM PIN has been saved</param>
        /// <returns>true on success, false otherwise.</returns>
        public bool GetIsSIMPINSaved(CCookieInfo cookie, CDeviceInfo adapter, out bool isSIMPINSaved)
        {            
            // isSIMPINSaved defaults to false, so on failure it reports "not saved" even if a PIN
            // is stored.
            bool result = false;
            isSIMPINSaved = false;
            try
            {
                result = DeviceServiceFactory.Instance.ServiceProxy.GetIsSIMPINSaved(cookie, adapter, ref isSIMPINSaved);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        result = DeviceServiceFactory.Instance.ServiceProxy.GetIsSIMPINSaved(cookie, adapter, ref isSIMPINSaved);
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
        /// Saves the SIM PIN.
        /// </summary>
        /// <param name="cookie">Cookie received from the logon response.</param>
        /// <param name="adapter">Currently under use Device.</param>
        /// <param name="isSIMPINSaved">Set true to save, false to delete the stored PIN.</param>
        /// <param name="pin">Pin to store</param>
        /// <returns>true on success, false otherwise.</returns>
        public bool SaveSIMPIN(CCookieInfo cookie, CDeviceInfo adapter, bool isSIMPINSaved, string pin)
        {            
            // There is no out value here. The bool alone reports whether the save or delete took
            // effect.
            bool result = false;
            try
            {
                // The flag decides whether the service saves or deletes the stored PIN. The pin
                // argument is passed through in both cases.
                result = DeviceServiceFactory.Instance.ServiceProxy.SaveSIMPIN(cookie, adapter, isSIMPINSaved, pin);
            }
            catch (Exception)
            {
                if (ReInitializeProxy())
                {
                    try
                    {
                        result = DeviceServiceFactory.Instance.ServiceProxy.SaveSIMPIN(cookie, adapter, isSIMPINSaved, pin);
                    }
                    catch (Exception e)
                    {
                        DeviceServiceFactory.Instance.HandleCommunicationException(e);
                    }
                }
            }
            return result;
        }

        #region private methods

        /// <summary>
        /// Reinitializes the V1 WCF proxy if the existing channel is faulted
        /// </summary>
        /// <returns>true if the proxy was reinitialized, false otherwise.</returns>
        private bool ReInitializeProxy()
        {
            // The method returns false if the factory throws, so the callers skip their retry.
            bool success = false;
            try
            {
                // Rebuilding replaces the factory's ServiceProxy instance. That is why callers
                // read DeviceServiceFactory.Instance.ServiceProxy again for the retry instead of
                // keeping a reference.
                success = DeviceServiceFactory.Instance.ReInitializeProxy();
                // The outcome is logged whether or not it succeeded. This is the only trace left
                // of the first exception, which the callers discard.
                _log.Info("ReInitializing SIMManager Proxy. Result : {0}", success);
            }
            catch (Exception ex)
            {
                // Exceptions from the rebuild are logged here and not rethrown, so no public
                // method in this class propagates them.
                _log.Error(ex);
            }
            return success;
        }
        #endregion private methods
    }
}
