/*
 * Wraps one shared MobilityServiceSDK object behind the iMobilityService interface and turns its
 * exceptions into false results. Instance lazily creates, under a lock, both the static wrapper
 * and the static SDK object it forwards to. Each forwarding method catches any exception and logs
 * message, stack trace and type name. It then returns false, or returns nothing in UnInitialize,
 * so callers get a boolean instead of an exception.
 */
#region Using directives

using System;
using System.Collections.Generic;
using sydeTix.Logger;

#endregion
namespace iMobilityPulse
{
    /// <summary>
    /// Class that represents MobilityService
    /// </summary>
    public class MobilityService : iMobilityService
    {
        #region Memeber functions
        /// <summary>
        /// Singleton object
        /// </summary>
        public static MobilityService Instance
        {
           get
            {
                // Double-checked locking keyed on _MobilityService: the unlocked test skips the
                // lock once it is set, and the test inside the lock keeps two threads from both
                // creating objects. _instance is assigned first, so a thread that sees
                // _MobilityService set also gets a non-null _instance.
                if (_MobilityService == null)
                {
                    lock (_syncRoot)
                    {
                        if (_MobilityService == null)
                        {
                            _instance = new MobilityService();
                            _MobilityService = new MobilityServiceSDK();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Gets whether the resource is intialized.
        /// </summary>
       public static bool Initialized
        {
            get
            {
                // True once Instance has been read; UnInitialize does not clear the field, so this
                // stays true afterwards.
                return (_MobilityService != null) ? true : false;
            }
        }

        /// <summary>
        /// To represent Uninintialize of resource.
        /// </summary>
        public void UnInitialize()
        {
            try
            {
                // Failures here are only logged, and the singleton fields are kept.
                _MobilityService.UnInitialize();
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    // The type name fills {2}, so each entry shows the class first, then message
                    // and stack trace.
                    _log.Error("{2} exception: {0}, {1}", ex.Message, ex.StackTrace, GetType().Name);
                }
            }
        }
        
        /// <summary>
        /// Calls to invoke options
        /// </summary>
        public bool OnOptions()
        {
            // The result only says whether the SDK call threw: true when it returned normally,
            // false after a logged exception.
            bool retval = false;
            try
            {
                _MobilityService.OnOptions();
                retval = true;
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    _log.Error("{2} exception: {0}, {1}", ex.Message, ex.StackTrace, GetType().Name);
                }
                   retval = false;  
            }

            return retval;
        }

        /// <summary>
        /// Invokes help
        /// </summary>
        public bool OnHelp()
        {
            bool retval = false;
            try
            {
                // Same exception-to-false pattern as OnOptions, for the help dialog.
                _MobilityService.OnHelp();
                retval = true;
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    _log.Error("{2} exception: {0}, {1}", ex.Message, ex.StackTrace, GetType().Name);
                }
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Calls for dialup dialog
        /// </summary>
        public bool OnDialup()
        {
            bool retval = false;
            try
            {
                // Same exception-to-false pattern as OnOptions, for the dialup dialog.
                _MobilityService.OnDialup();
                retval = true;
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    _log.Error("{2} exception: {0}, {1}", ex.Message, ex.StackTrace, GetType().Name);
                }
                retval = false;
            }

            return retval;
        }

       /// <summary>
       /// Calls to connect to the specified network
       /// </summary>
        public bool Connect(JunoNetwork network)
        {
            // True means Connect returned without throwing, not that a connection exists; the
            // network object is passed through unchanged.
            bool retval = false;

            try
            {
                _MobilityService.Connect(network);
                retval = true;
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    _log.Error("{2} exception: {0}, {1}", ex.Message, ex.StackTrace, GetType().Name);
                }
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Calls to disconnect the specified network.
        /// </summary>
        public bool Disconnect(JunoNetwork network)
        {
            // As with Connect, true only means the call did not throw.
            bool retval = false;
            try
            {
                _MobilityService.Disconnect(network);
                retval = true;
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    _log.Error("{2} exception: {0}, {1}", ex.Message, ex.StackTrace, GetType().Name);
                }
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Calls to Cancel the specified network
        /// </summary>
        public bool Cancel(JunoNetwork network)
        {
            bool retval = false;
            try
            {
                _MobilityService.Cancel(network);
                retval = true;
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    _log.Error("{2} exception: {0}, {1}", ex.Message, ex.StackTrace, GetType().Name);
                }
                retval = false;
            }

            return retval;
        }
        /// <summary>
        /// Calls to get available networks
        /// </summary>
        public bool GetAvailableNetworks(ref List<JunoNetwork> networkList)
        {
            // Here the SDK's own boolean is returned. The list is passed by reference so the SDK
            // can fill or replace it, and after an exception it holds whatever the SDK left.
            bool retval = false;
            try
            {
                retval = _MobilityService.GetAvailableNetworks(ref networkList);
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    _log.Error("{2} exception: {0}, {1}", ex.Message, ex.StackTrace, GetType().Name);
                }
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Calls for AutoConnect
        /// </summary>
        public bool AutoConnect()
        {
            bool isAutoConnectAvailable = false;
            try
            {
                // False can mean either a negative answer from the SDK or a logged exception.
                isAutoConnectAvailable = _MobilityService.AutoConnect();
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    _log.Error("{2} exception: {0}, {1}", ex.Message, ex.StackTrace, GetType().Name);
                }
                isAutoConnectAvailable = false;
            }

            return isAutoConnectAvailable;
        }

        /// <summary>
        /// Calls for force AutoConnect
        /// </summary>
        public bool ForceAutoConnect()
        {
            bool isAutoConnectAvailable = false;
            try
            {
                // Same as AutoConnect: false covers both a negative answer and a failure.
                isAutoConnectAvailable = _MobilityService.ForceAutoConnect();
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    _log.Error("{2} exception: {0}, {1}",ex.Message, ex.StackTrace, GetType().Name);
                }
                isAutoConnectAvailable =  false;
            }

            return isAutoConnectAvailable;
        }

        /// <summary>
        /// Calls for AutoDisconnect
        /// </summary>
        public bool AutoDisconnect()
        {
            bool isAutoDisconnectAvailable = false;
            try
            {
                // Same as AutoConnect: false covers both a negative answer and a failure.
                isAutoDisconnectAvailable = _MobilityService.AutoDisconnect();
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    _log.Error("{2} exception: {0}, {1}", ex.Message, ex.StackTrace, GetType().Name);
                }
                isAutoDisconnectAvailable = false;
            }

            return isAutoDisconnectAvailable;
        }
        #endregion //Memeber functions

        #region Member variables
        private readonly AppLog _log = new AppLog();
        /// <summary>
        /// Shared SDK object that every call forwards to; only Instance creates it, and it is never
        /// cleared.
        /// </summary>
        private static volatile iMobilityService _MobilityService = null;
        /// <summary>
        /// The wrapper handed out by Instance, assigned before _MobilityService inside the lock.
        /// </summary>
        private static volatile MobilityService _instance = null;
        /// <summary>
        /// Guards the one-time creation in Instance.
        /// </summary>
        private static readonly Object _syncRoot = new Object();
        #endregion //Member variables
    }
}
