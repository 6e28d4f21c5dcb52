/*
 * Bridges a WPF application's network list to an external Pulse connection service through a
 * lazily created singleton. Initialize registers a dispatch callback, which fixes the client
 * context. The service then calls JunoDispatch with reasons that are routed to OnPulseDispatch*
 * handlers. At the end of client enumeration, CompleteInitialization creates one connection
 * context and one network context per available network, and it installs the UI event handlers.
 * Later refreshes create, update or delete network contexts so that they match a new list, using
 * the _networksByUid map guarded by _lockNetworks. Connect, disconnect, options, help, dial-up and
 * shutdown requests from the service are queued to the WPF dispatcher, and MobilityService acts on
 * them there.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using sydeTix.BasicStructs;
using sydeTix.Logger;

namespace iMobilityPulse
{
    /// <summary>
    /// One instance, reached through Instance, owns the registration handle, the connection handle
    /// and the map of known networks. Static entry points all go through that instance.
    /// </summary>
    public class iJunoContext
    {
        #region Populated from external
        /// <summary>
        /// Delegate types for the six UI requests. Connect and disconnect carry a PulseEventArgs
        /// whose network is null when the request targets the whole connection rather than one
        /// network.
        /// </summary>
        public delegate void OnPulseConnectEvent(object sender, PulseEventArgs e);
        public delegate void OnPulseDisConnectEvent(object sender, PulseEventArgs e);
        public delegate void OnPulseOptionsEvent(object sender);
        public delegate void OnPulseHelpEvent(object sender);
        public delegate void OnPulseDialupEvent(object sender);

        public delegate void OnPulseShutdownEvent(object sender);
        #endregion Populated from external

        #region Populate Internal
        /// <summary>
        /// Each field holds a single handler, set by InitializeEventHandlers. A null field makes
        /// the matching OnPulseDispatch* or Issue* method answer PulseFail instead of raising
        /// anything.
        /// </summary>
        OnPulseConnectEvent _eventConnect;
        OnPulseDisConnectEvent _eventDisConnect;
        OnPulseOptionsEvent _eventOptions;
        OnPulseHelpEvent _eventHelp;
        OnPulseDialupEvent _eventDialup;
        OnPulseShutdownEvent _eventShutdown;
        #endregion Populate Internal

        private readonly AppLog _log;
        /// <summary>
        /// Client context returned by PulseRegister. It is 0 before registration and after
        /// UnInitialize, and UnInitialize tests it for 0 to decide whether to unregister.
        /// </summary>
        uint _pulseContext;
        /// <summary>
        /// Connection context that every network context is created under. PulseDeleteiPassNetworks
        /// sets it to 0 and recreates it, and dispatch handlers compare incoming contexts against
        /// it.
        /// </summary>
        uint _pulseConContext;

        /// <summary>
        /// Keyed by UniqueNetworkId, and each value carries its own PulseNetwork context. A lookup
        /// by context therefore has to scan the values, as FindNetwork(uint) does.
        /// </summary>
        private Dictionary<UniqueNetworkId, JunoNetwork> _networksByUid = new Dictionary<UniqueNetworkId, JunoNetwork>();
        /// <summary>
        /// Guards _networksByUid. C# locks are re-entrant, so methods that already hold it can
        /// still call FindNetwork and InsertNetwork, which lock it again.
        /// </summary>
        private readonly object _lockNetworks = new object();

        #region Pulse Helper Functions
        /// <summary>
        /// The delete result is only written to the log. success is never reassigned, so callers
        /// get true whatever the service reports.
        /// </summary>
        private bool PulseDeleteContext(uint pulseNetwork)
        {
            bool success = true;
            iPulseWrapper.PulseResult result = iPulseWrapper.PulseContextDelete(pulseNetwork);
            _log.Info("PulseContextDelete: {0} result: {1}", pulseNetwork, result);
            return success;
        }

        /// <summary>
        /// Sends the network's current NetworkPriority as an integer attribute of its own network
        /// context.
        /// </summary>
        private bool SetPulseAttributePriority(JunoNetwork network)
        {
            bool success;
            success = SetPulseAttributeInteger(network.PulseNetwork,
                                iPulseWrapper.PulseAttribute.PulseAttributeNetworkPriority,
                                network.NetworkPriority);
            return success;
        }

        /// <summary>
        /// Every integer setter funnels through here. It logs context, attribute, value and result,
        /// and turns the service result into a plain bool that is true only for PulseSuccess.
        /// </summary>
        private bool SetPulseAttributeInteger(uint networkContext,
                                iPulseWrapper.PulseAttribute attribute,
                                uint value)
        {
            iPulseWrapper.PulseResult result =
                iPulseWrapper.PulseContextAttributeSetInteger(networkContext, attribute, value);
            _log.Info("networkContext:{0} attribute:{1} value:{2} result:{3}", networkContext, attribute, value, result);
            return iPulseWrapper.PulseResult.PulseSuccess == result;
        }

        /// <summary>
        /// The length passed is the character count of value. A null value therefore throws before
        /// the service is called, and an empty string is sent with length 0.
        /// </summary>
        private bool SetPulseAttributeString(uint networkContext,
                               iPulseWrapper.PulseAttribute attribute,
                               string value)
        {
            iPulseWrapper.PulseResult result =
                    iPulseWrapper.PulseContextAttributeSetString(networkContext,
                                           attribute,
                                           value,
                                           (uint)value.Length);
            // The format indices are reordered so that the context prints first even though it is
            // the last argument.
            _log.Info("networkContext:{3} attribute:{0} value:{1} result:{2}", attribute, value, result, networkContext);
            return iPulseWrapper.PulseResult.PulseSuccess == result;
        }

        /// <summary>
        /// The enum value of NetworkType is cast to uint. The service therefore receives the enum's
        /// numeric value, not its name.
        /// </summary>
        private bool SetPulseAttributeNetworkType(JunoNetwork network)
        {
            var success = SetPulseAttributeInteger(network.PulseNetwork,
                iPulseWrapper.PulseAttribute.PulseAttributeNetworkType,
                (uint)network.NetworkType);
            _log.Info("NetworkType: network{0} value:{1} result:{2}", network.PulseNetwork, network.NetworkType, success);
            return success;
        }

        private bool SetPulseAttributeNetworkName(JunoNetwork network)
        {
            return SetPulseAttributeString(network.PulseNetwork,
                                iPulseWrapper.PulseAttribute.PulseAttributeGenericName,
                                network.DisplayName);
        }

        /// <summary>
        /// The result of the call decides only the return value. value is written on every path, so
        /// callers must check the bool before trusting it.
        /// </summary>
        private bool GetPulseAttributeInteger(uint networkContext,
                                             iPulseWrapper.PulseAttribute attribute,
                                             ref uint value)
        {
            uint attributeValue = 0;

            iPulseWrapper.PulseResult result =
                iPulseWrapper.PulseContextAttributeGetInteger(networkContext, attribute, ref attributeValue);
            // value is written even on failure, receiving the 0 that attributeValue was initialised with
            // unless the call changed it.
            _log.Info("networkContext:{0} attribute:{1} value:{2} result:{3}", networkContext, attribute, attributeValue, result);
            value = attributeValue;
            return iPulseWrapper.PulseResult.PulseSuccess == result;
        }

        /// <summary>
        /// Reads a string attribute into a 1024-character buffer. length enters as the buffer
        /// capacity, and on success the value the service leaves in it sets how many characters are
        /// copied out. Any failure result is logged together with that length, and null is
        /// returned.
        /// </summary>
        private string GetPulseAttributeString(uint networkContext,
                                        iPulseWrapper.PulseAttribute attribute)
        {
            System.Text.StringBuilder Value = new System.Text.StringBuilder("\0");
            uint length = 1024;
            // The capacity is set twice so that the buffer handed to the service really has room
            // for length characters, as the length argument claims.
            Value.EnsureCapacity((int)length);
            Value.Capacity = (int)length;

            string retVal = null;
            iPulseWrapper.PulseResult result = iPulseWrapper.PulseContextAttributeGetString(networkContext,
                                                                                            attribute,
                                                                                            Value,
                                                                                            ref length);

            if (result == iPulseWrapper.PulseResult.PulseSuccess)
            {
                // This uses the length written back by the service, not the full capacity. For
                // example, a name of 12 characters reported as length 12 yields exactly those 12
                // characters.
                retVal = Value.ToString(0, (int)length);
                _log.Info("networkContext: {0} attribute: {1} value: {2}  result = {3}",
                    networkContext, attribute, retVal, result);
            }
            else
            {
                _log.Error("networkContext: {0} attribute: {1} capacity: {2} result = {3}",
                    networkContext, attribute, length, result);
            }


            return retVal;
        }

        /// <summary>
        /// The bool from GetPulseAttributeInteger is dropped. A failed read therefore gives the
        /// enum value for whatever results holds, which is 0 unless the call wrote to it. Dispatch
        /// handlers branch on this type to tell network contexts from connection and client
        /// contexts.
        /// </summary>
        private iPulseWrapper.PulseContextType GetPulseContextType(uint Context)
        {
            uint results = 0;

            GetPulseAttributeInteger(Context,
                            iPulseWrapper.PulseAttribute.PulseAttributeGenericContextType,
                            ref results);

            return (iPulseWrapper.PulseContextType)results;
        }

        /// <summary>
        /// Used only by the connect and disconnect dispatch handlers, and only to build a log line.
        /// </summary>
        private bool GetPulseAttributeNetworkType(uint networkContext, ref uint value)
        {
            return GetPulseAttributeInteger(networkContext,
                                             iPulseWrapper.PulseAttribute.PulseAttributeNetworkType,
                                             ref value);
        }

        private string GetPulseAttributeNetworkName(uint networkContext)
        {
            string retVal = GetPulseAttributeString(networkContext,
                                        iPulseWrapper.PulseAttribute.PulseAttributeGenericName);
            return retVal;
        }

        /// <summary>
        /// Reads the adapter GUID string back. The value was stored by SetPulseAttributeAdapterGUID
        /// as the text form of AdapterId.
        /// </summary>
        private string GetPulseAttributeAdapterGUID(uint networkContext)
        {
            string retVal = GetPulseAttributeString(networkContext,
                                        iPulseWrapper.PulseAttribute.PulseAttributeNetworkAdapterGuid);

            return retVal;
        }

        /// <summary>
        /// AdapterId is sent in its ToString form, so the service receives text rather than a
        /// binary GUID.
        /// </summary>
        private bool SetPulseAttributeAdapterGUID(JunoNetwork network)
        {
            bool success = SetPulseAttributeString(network.PulseNetwork,
                                        iPulseWrapper.PulseAttribute.PulseAttributeNetworkAdapterGuid,
                                        network.AdapterId.ToString());

            return success;
        }

        /// <summary>
        /// SignalStrength is passed through unchanged as a uint. Any scaling has to happen before
        /// it reaches here.
        /// </summary>
        private bool SetPulseAttributeSignalStrength(JunoNetwork network)
        {
            bool success = SetPulseAttributeInteger(network.PulseNetwork,
                                 iPulseWrapper.PulseAttribute.PulseAttributeNetworkSignal,
                                 network.SignalStrength);

            return success;
        }

        private bool SetPulseAttributeNetworkState(JunoNetwork network)
        {
            bool success = SetPulseAttributeInteger(network.PulseNetwork,
                                    iPulseWrapper.PulseAttribute.PulseAttributeNetworkState,
                                    (uint)network.NetworkState);

            return success;
        }

        /// <summary>
        /// This overload sends the status stored on the network. The overload at 235 sends a
        /// caller-supplied status without changing the network object.
        /// </summary>
        private bool SetPulseAttributeNetworkStatus(JunoNetwork network)
        {
            bool success = SetPulseAttributeInteger(network.PulseNetwork,
                                    iPulseWrapper.PulseAttribute.PulseAttributeNetworkStatus,
                                    (uint)network.NetworkStatus);

            return success;
        }

        /// <summary>
        /// NetworkLocked, NetworkSecure and NetworkPreferred are passed straight through as integer
        /// attributes.
        /// </summary>
        private bool SetPulseAttributeNetworkLocked(JunoNetwork network)
        {
            bool success = SetPulseAttributeInteger(network.PulseNetwork,
                                iPulseWrapper.PulseAttribute.PulseAttributeNetworkLocked,
                                network.NetworkLocked);
            return success;
        }

        private bool SetPulseAttributeNetworkSecure(JunoNetwork network)
        {
            bool success = SetPulseAttributeInteger(network.PulseNetwork,
                                iPulseWrapper.PulseAttribute.PulseAttributeNetworkSecure,
                                network.NetworkSecure);

            return success;
        }
        private bool SetPulseAttributeNetworkPreferred(JunoNetwork network)
        {
            bool success = SetPulseAttributeInteger(network.PulseNetwork,
                                iPulseWrapper.PulseAttribute.PulseAttributeNetworkPreferred,
                                network.NetworkPreferred);

            return success;
        }

        /// <summary>
        /// Lets callers report a status to the service without touching JunoNetwork.NetworkStatus.
        /// The stored object can therefore differ from what the service shows until the next
        /// refresh compares them.
        /// </summary>
        private bool SetPulseAttributeNetworkStatus(JunoNetwork network, iPulseWrapper.PulseNetworkStatus networkStatus)
        {
            bool success = SetPulseAttributeInteger(network.PulseNetwork,
                                    iPulseWrapper.PulseAttribute.PulseAttributeNetworkStatus,
                                    (uint)networkStatus);
            _log.Info("SetPulseAttributeInteger: network:{0} attribute:{1} status:{2} result:{3}",
                network.PulseNetwork, iPulseWrapper.PulseAttribute.PulseAttributeNetworkStatus, networkStatus, success);
            return success;
        }

        /// <summary>
        /// This is public, unlike the other setters. PulseUpdateiPassNetwork calls it and then
        /// commits the network context right away, so a change in internet connectivity takes
        /// effect without waiting for the connection commit.
        /// </summary>
        public bool SetPulseAttributeNetworkInternet(JunoNetwork network)
        {
            bool success = SetPulseAttributeInteger(network.PulseNetwork,
                                    iPulseWrapper.PulseAttribute.PulseAttributeNetworkInternet,
                                    (uint)network.InternetConnectivity);
            _log.Info("SetPulseAttributeInteger: network:{0} attribute:{1} Internet:{2} result:{3}",
                network.PulseNetwork, iPulseWrapper.PulseAttribute.PulseAttributeNetworkInternet, network.InternetConnectivity, success);
            return success;

        }


        #endregion Pulse Helper Functions
        #region Pulse Interaction Methods

        /// <summary>
        /// Asks the service to enumerate connection contexts under the client context. Only
        /// PulsePending counts as success, so an immediate PulseSuccess still returns false. The
        /// actual enumeration arrives later as PulseDispatchEnumerate callbacks.
        /// </summary>
        public Boolean PulseEnumerateConnection()
        {
            iPulseWrapper.PulseResult result = iPulseWrapper.PulseContextEnumerate(_pulseContext,
                                     iPulseWrapper.PulseContextType.PulseContextConnection);

            _log.Info("PulseContextEnumerate: result = " + result);
            return ((result == iPulseWrapper.PulseResult.PulsePending));
        }

        /// <summary>
        /// Same as above for the network contexts under a connection context. It is called from
        /// OnPulseDispatchEnumerate whenever a connection context is reported.
        /// </summary>
        public Boolean PulseEnumerateNetworks(uint Context)
        {
            iPulseWrapper.PulseResult result = iPulseWrapper.PulseContextEnumerate(Context,
                                     iPulseWrapper.PulseContextType.PulseContextNetwork);

            _log.Info("PulseContextEnumerate: result = " + result);
            return ((result == iPulseWrapper.PulseResult.PulsePending));
        }

        /// <summary>
        /// Both PulseSuccess and PulsePending count as success. A commit the service finishes later
        /// is therefore not treated as a failure.
        /// </summary>
        public Boolean PulseCommitContext(uint Context)
        {
            bool retVal = false;
            iPulseWrapper.PulseResult result;
            result = iPulseWrapper.PulseContextCommit(Context);
            _log.Info("PulseCommit: connection:" + Context + " result:" + result);
            if ((result == iPulseWrapper.PulseResult.PulseSuccess) || (result == iPulseWrapper.PulseResult.PulsePending))
                retVal = true;

            return retVal;
        }

        /// <summary>
        /// Lock-free accessors: each loop builds a new combined delegate from the value last read,
        /// and stores it only if the field still holds that value. A concurrent add or remove makes
        /// CompareExchange return a different delegate, and the loop retries with it, so neither
        /// change is lost.
        /// </summary>
        event OnPulseConnectEvent _eventPulseConnect
        {
            add
            {
                OnPulseConnectEvent handler = _eventConnect;
                OnPulseConnectEvent comparand;
                do
                {
                    comparand = handler;
                    OnPulseConnectEvent newHandler = (OnPulseConnectEvent)Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref _eventConnect, newHandler,
                                                          comparand);
                } while ((object)handler != (object)comparand);
            }
            // Delegate.Remove returns null once the last handler is removed. The field then reads
            // as null, and the dispatch methods reply PulseFail.
            remove
            {
                OnPulseConnectEvent handler = _eventConnect;
                OnPulseConnectEvent comparand;
                do
                {
                    comparand = handler;
                    OnPulseConnectEvent newHandler = (OnPulseConnectEvent)Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref _eventConnect,
                                                          newHandler, comparand);
                } while ((object)handler != (object)comparand);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern as _eventPulseConnect, applied to _eventDisConnect.
        /// </summary>
        event OnPulseDisConnectEvent _eventPulseDisConnect
        {
            add
            {
                OnPulseDisConnectEvent handler = _eventDisConnect;
                OnPulseDisConnectEvent comparand;
                do
                {
                    comparand = handler;
                    OnPulseDisConnectEvent newHandler = (OnPulseDisConnectEvent)Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref _eventDisConnect, newHandler,
                                                          comparand);
                } while ((object)handler != (object)comparand);
            }
            remove
            {
                OnPulseDisConnectEvent handler = _eventDisConnect;
                OnPulseDisConnectEvent comparand;
                do
                {
                    comparand = handler;
                    OnPulseDisConnectEvent newHandler = (OnPulseDisConnectEvent)Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref _eventDisConnect,
                                                          newHandler, comparand);
                } while ((object)handler != (object)comparand);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, applied to _eventOptions.
        /// </summary>
        event OnPulseOptionsEvent _eventPulseOptions
        {
            add
            {
                OnPulseOptionsEvent handler = _eventOptions;
                OnPulseOptionsEvent comparand;
                do
                {
                    comparand = handler;
                    OnPulseOptionsEvent newHandler = (OnPulseOptionsEvent)Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref _eventOptions, newHandler,
                                                          comparand);
                } while ((object)handler != (object)comparand);
            }
            remove
            {
                OnPulseOptionsEvent handler = _eventOptions;
                OnPulseOptionsEvent comparand;
                do
                {
                    comparand = handler;
                    OnPulseOptionsEvent newHandler = (OnPulseOptionsEvent)Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref _eventOptions,
                                                          newHandler, comparand);
                } while ((object)handler != (object)comparand);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, applied to _eventHelp.
        /// </summary>
        event OnPulseHelpEvent _eventPulseHelp
        {
            add
            {
                OnPulseHelpEvent handler = _eventHelp;
                OnPulseHelpEvent comparand;
                do
                {
                    comparand = handler;
                    OnPulseHelpEvent newHandler = (OnPulseHelpEvent)Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref _eventHelp, newHandler,
                                                          comparand);
                } while ((object)handler != (object)comparand);
            }
            remove
            {
                OnPulseHelpEvent handler = _eventHelp;
                OnPulseHelpEvent comparand;
                do
                {
                    comparand = handler;
                    OnPulseHelpEvent newHandler = (OnPulseHelpEvent)Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref _eventHelp,
                                                          newHandler, comparand);
                } while ((object)handler != (object)comparand);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern, applied to _eventDialup.
        /// </summary>
        event OnPulseDialupEvent _eventPulseDialup
        {
            add
            {
                OnPulseDialupEvent handler = _eventDialup;
                OnPulseDialupEvent comparand;
                do
                {
                    comparand = handler;
                    OnPulseDialupEvent newHandler = (OnPulseDialupEvent)Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref _eventDialup, newHandler,
                                                          comparand);
                } while ((object)handler != (object)comparand);
            }
            remove
            {
                OnPulseDialupEvent handler = _eventDialup;
                OnPulseDialupEvent comparand;
                do
                {
                    comparand = handler;
                    OnPulseDialupEvent newHandler = (OnPulseDialupEvent)Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref _eventDialup,
                                                          newHandler, comparand);
                } while ((object)handler != (object)comparand);
            }
        }



        /// <summary>
        /// Same compare-and-swap pattern, applied to _eventShutdown.
        /// </summary>
        event OnPulseShutdownEvent _eventPulseShutdown
        {
            add
            {
                OnPulseShutdownEvent handler = _eventShutdown;
                OnPulseShutdownEvent comparand;
                do
                {
                    comparand = handler;
                    OnPulseShutdownEvent newHandler = (OnPulseShutdownEvent)Delegate.Combine(comparand, value);
                    handler = Interlocked.CompareExchange(ref _eventShutdown, newHandler,
                                                          comparand);
                } while ((object)handler != (object)comparand);
            }
            remove
            {
                OnPulseShutdownEvent handler = _eventShutdown;
                OnPulseShutdownEvent comparand;
                do
                {
                    comparand = handler;
                    OnPulseShutdownEvent newHandler = (OnPulseShutdownEvent)Delegate.Remove(comparand, value);
                    handler = Interlocked.CompareExchange(ref _eventShutdown,
                                                          newHandler, comparand);
                } while ((object)handler != (object)comparand);
            }
        }

        /// <summary>
        /// Set to true by OnPulseDispatchClientShutdown. UnInitialize then skips deleting contexts
        /// and unregistering, since the service has already announced that the client is shutting
        /// down.
        /// </summary>
        private bool _clientShutdown { get; set; }
        #endregion Pulse Interaction Methods

        /// <summary>
        /// Plain assignment replaces any handlers already held in the fields, leaving one handler
        /// per request. It runs at the end of CompleteInitialization, so dispatched requests that
        /// arrive earlier find null fields and get PulseFail.
        /// </summary>
        void InitializeEventHandlers()
        {
            _eventConnect = new OnPulseConnectEvent(OnPulseConnect);
            _eventDisConnect = new OnPulseDisConnectEvent(OnPulseDisConnect);
            _eventOptions = new OnPulseOptionsEvent(OnPulseOptions);
            _eventHelp = new OnPulseHelpEvent(OnPulseHelp);
            _eventDialup = new OnPulseDialupEvent(OnPulseDialup);
            _eventShutdown = new OnPulseShutdownEvent(OnPulseShutdown);
        }

        #region UI Handlers, which will eventually lead to the following track
        /// <summary>
        /// Runs on the UI thread through RaisePulseShutdownEvent and hands the shutdown to the
        /// application.
        /// </summary>
        void OnPulseShutdown(object sender)
        {
            App.PulseShutdown();
        }
        /// <summary>
        /// A null network means the disconnect was dispatched on the connection context, so
        /// MobilityService.AutoDisconnect is asked to handle it. Otherwise only the given network
        /// is disconnected.
        /// </summary>
        void OnPulseDisConnect(object sender, PulseEventArgs args)
        {
            if (args.network != null)
            {
                _log.Info("Hmm! Got the OnPulseDisConnect Event in the handler for network: {0}",
                    args.network.UniqueNetworkId.ToString() );
                MobilityService.Instance.Disconnect(args.network);
            }
            else
            {
                _log.Info("Hmm! Got the OnPulseDisConnect Event in the handler without network context, doing auto disconnect.");
                MobilityService.Instance.AutoDisconnect();
            }
        }
        void OnPulseOptions(object sender)
        {
            //Internal event for Options, will be handled by UI
            _log.Info("Hmm! Got the OnPulseOptions Event in the handler");
            MobilityService.Instance.OnOptions();
        }
        void OnPulseHelp(object sender)
        {
            //Internal event for Help, will be handled by UI
            _log.Info("Hmm! Got the OnPulseHelp Event in the handler");
            MobilityService.Instance.OnHelp();
        }
        void OnPulseDialup(object sender)
        {
            //Internal event for Dialup, will be handled by UI
            _log.Info("Hmm! Got the OnPulseDialup Event in the handler");
            MobilityService.Instance.OnDialup();
        }

        /// <summary>
        /// Mirrors OnPulseDisConnect. A network means a targeted connect, while null, from a
        /// connect on the connection context, triggers AutoConnect.
        /// </summary>
        void OnPulseConnect(object sender, PulseEventArgs args)
        {
            if (args.network != null)
            {
                _log.Info("Hmm! Got the OnPulseConnect Event in the handler for network: {0}",
                    args.network.UniqueNetworkId.ToString());
                //Internal event for Connect, will be handled by UI
                MobilityService.Instance.Connect(args.network);
            }
            else
            {
                _log.Info("Hmm! Got the OnPulseConnect Event in the handler without network context, doing auto connect.");
                MobilityService.Instance.AutoConnect();
            }
        }
        #endregion UI Handlers, which will eventually lead to the above

        #region async event callback handling
        /// <summary>
        /// Completion routine for an asynchronous delegate call. The cast to AsyncResult holds only
        /// for results produced by a delegate's own BeginInvoke. EndInvoke rethrows any exception
        /// the handler raised, and that exception is logged here instead of escaping.
        /// </summary>
        void EndAsyncEventConnect(IAsyncResult iar)
        {
            var ar = (System.Runtime.Remoting.Messaging.AsyncResult)iar;
            var invokedMethod = (OnPulseConnectEvent)ar.AsyncDelegate;

            try
            {
                invokedMethod.EndInvoke(iar);
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    _log.Info(ex);
                }
            }
        }

        /// <summary>
        /// Same as EndAsyncEventConnect for the disconnect delegate type.
        /// </summary>
        void EndAsyncEventDisConnect(IAsyncResult iar)
        {
            var ar = (System.Runtime.Remoting.Messaging.AsyncResult)iar;
            var invokedMethod = (OnPulseDisConnectEvent)ar.AsyncDelegate;

            try
            {
                invokedMethod.EndInvoke(iar);
            }
            catch (Exception ex)
            {
                if (ex != null)
                {
                    _log.Info(ex);
                }
            }
        }

        /// <summary>
        /// Queues the handler on the WPF application's dispatcher and returns at once. The Pulse
        /// callback thread never waits for MobilityService, and the result it sends back only says
        /// the request was queued. This needs Application.Current to exist.
        /// </summary>
        private void RaisePulseConnectEvent(PulseEventArgs args)
        {
            System.Windows.Threading.Dispatcher dispatcher = Application.Current.Dispatcher;
            dispatcher.BeginInvoke( _eventConnect , this, args);
        }

        /// <summary>
        /// Same queuing as RaisePulseConnectEvent. Callers check that _eventDisConnect is non-null
        /// before calling.
        /// </summary>
        private void RaisePulseDisConnectEvent(PulseEventArgs args)
        {
            System.Windows.Threading.Dispatcher dispatcher = Application.Current.Dispatcher;
            dispatcher.BeginInvoke( _eventDisConnect, this, args);
        }
        /// <summary>
        /// The three parameterless events pass only the sender, matching their one-argument
        /// delegate types.
        /// </summary>
        private void RaisePulseOptionsEvent()
        {
            System.Windows.Threading.Dispatcher dispatcher = Application.Current.Dispatcher;
            dispatcher.BeginInvoke(_eventOptions,this);
        }

        private void RaisePulseHelpEvent()
        {
            var dispatcher = Application.Current.Dispatcher;
            dispatcher.BeginInvoke(_eventHelp, this);
        }
        private void RaisePulseDialupEvent()
        {
            var dispatcher = Application.Current.Dispatcher;
            dispatcher.BeginInvoke(_eventDialup,this);
        }

        /// <summary>
        /// Queued like the others, so App.PulseShutdown runs later on the UI thread, after the
        /// dispatch callback has already returned PulseSuccess.
        /// </summary>
        private void RaisePulseShutdownEvent()
        {
            System.Windows.Threading.Dispatcher dispatcher = Application.Current.Dispatcher;
            dispatcher.BeginInvoke(_eventShutdown, this);
        }
        #endregion async handling

        #region Constructor + Singleton
        /// <summary>
        /// Double-checked locking: volatile makes a fully constructed instance visible to threads
        /// that skip the lock. The second null test inside the lock stops two threads from both
        /// constructing.
        /// </summary>
        static volatile iJunoContext _instance = null;
        static readonly object _syncRoot = new object();
        /// <summary>
        /// The getter creates the instance on first use, so it never returns null. Static dispatch
        /// methods can use it even when no other code has touched the class yet.
        /// </summary>
        public static iJunoContext Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                            _instance = new iJunoContext();
                    }
                }

                return _instance;
            }
        }
        /// <summary>
        /// The private constructor means Instance is the only way to get an object. No Pulse calls
        /// happen here, and registration waits for Initialize.
        /// </summary>
        iJunoContext()
        {
            _log = new AppLog();
            _networksByUid.Clear();
            _clientShutdown = false;
        }
        #endregion Constructor + Singleton

        #region CompletePulseInitialization
        /// <summary>
        /// Runs from OnPulseDispatchEnumerateEnd once client enumeration ends. Networks are
        /// published only if the connection context was created and named. Handlers are installed
        /// in every case, and the result reflects network creation only.
        /// </summary>
        public bool CompleteInitialization()
        {
            bool retVal = false;
            _log.Info("CompleteInitialization");
            if (PulseCreateiPassConnection())
                retVal = PulseCreateiPassNetworks();
            InitializeEventHandlers();
            return retVal;
        }
        #endregion


        #region PulseSetup

        //Step1
        public Boolean Initialize()
        {
            bool retVal = false;
            try
            {
                _log.Info("Initialize iJunoContext");
                iPulseWrapper.PulseResult result;

                // On a new registration the client announces itself through the service log and
                // starts connection enumeration. Its return depends on that enumeration being
                // pending.
                if (PulseRegister(out result))
                {
                    string logMsg = "Registered for sydeTix Pulse Integration";
                    iPulseWrapper.PulseLogMessage(_pulseContext, iPulseWrapper.PulseLogLevel.Info, logMsg, (uint)logMsg.Length);
                    retVal = PulseEnumerateConnection();
                }
                else if (result == iPulseWrapper.PulseResult.PulseErrorAlreadyExists)
                {
                    retVal = true;
                }

            }
            catch (DllNotFoundException)
            {
                _log.Error("Unable to find Pulse DLL!");
                retVal = false;
            }
            return retVal;
        }


        /// <summary>
        /// Teardown order: MobilityService first, then the Pulse contexts, then the local map.
        /// Every exception is logged and swallowed, so callers cannot see a partial teardown.
        /// </summary>
        public void UnInitialize()
        {
            _log.Info("UnInitializing iJunoContext!");

            try
            {
                if (MobilityService.Initialized)
                {
                    MobilityService.Instance.UnInitialize();

                }

                // Skipped when never registered, when already uninitialized, or after the service
                // announced client shutdown. In all three cases _pulseContext is no longer a
                // handle the client should free.
                if ((0 != _pulseContext) && (!_clientShutdown))
                {
                    // PulseDeleteiPassNetworks deletes the connection context and creates a fresh
                    // one. The next line therefore deletes that new context before unregistering.
                    PulseDeleteiPassNetworks();
                    iPulseWrapper.PulseResult result;
                    result = iPulseWrapper.PulseContextDelete(_pulseConContext);
                    uint pulseContext = _pulseContext;
                    result = iPulseWrapper.PulseUnregister(pulseContext);
                    _log.Info("PulseUnregister pulseContext: {0} result:{1}", pulseContext, result);

                    // Zeroing the handle makes a second UnInitialize skip this block.
                    _pulseContext = 0;
                }

                // The map is cleared even when the Pulse calls were skipped, so no stale
                // JunoNetwork survives into a later session.
                _networksByUid.Clear();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Deleting the connection context is how all published networks are withdrawn together.
        /// The map is not touched. After a 2-second pause a new, empty, committed connection
        /// context is created, and the result of that creation is what is returned.
        /// </summary>
        public bool PulseDeleteiPassNetworks()
        {
            bool retVal = false;
            lock (_lockNetworks)
            {
                _log.Info("PulseDeleteiPassNetworks");
                if (_pulseConContext != 0)
                {
                    // The delete happens inside the lock, so no refresh can create network
                    // contexts under the old connection context while it is being removed.
                    retVal = PulseDeleteContext(_pulseConContext);
                    _pulseConContext = 0;
                }
            }

            Thread.Sleep(2000);
            retVal = PulseCreateiPassConnection();
            return retVal;
        }

        /// <summary>
        /// Creates the connection context under the client context and names it. The commit runs
        /// whether or not creation succeeded, using whatever _pulseConContext holds at that point.
        /// The return is true only when creation and naming both succeed.
        /// </summary>
        bool PulseCreateiPassConnection()
        {
            bool retVal = false;
            iPulseWrapper.PulseResult result;
            uint tempContext = 0;

            _log.Info("PulseCreateiPassConnection");

            result = iPulseWrapper.PulseContextCreate(
                _pulseContext,
                iPulseWrapper.PulseContextType.PulseContextConnection, ref tempContext);

            _log.Info("PulseContextCreate:connection:" + tempContext + " result:" + result);
            if (result == iPulseWrapper.PulseResult.PulseSuccess)
            {
                // The connection handle is stored before naming it, so a naming failure still
                // leaves a usable _pulseConContext.
                _pulseConContext = tempContext;
                string connName = "sydeTix Networks";
                retVal = SetPulseAttributeString(tempContext,
                                    iPulseWrapper.PulseAttribute.PulseAttributeGenericName,
                                    connName);
                _log.Info("SettingConName:Connection:" + tempContext + " gen name:" + connName + " result:" + result);
            }

            PulseConnectionCommit();

            return retVal;
        }

        /// <summary>
        /// Publishes all eleven attributes of a new network. Each call runs even if an earlier one
        /// failed, because retVal is overwritten every time. The return therefore reports only the
        /// last call, the adapter GUID.
        /// </summary>
        private bool PulseSetNetworkAttributes(JunoNetwork netInfo)
        {
            bool retVal = false;

            _log.Info("PulseSetNetworkAttributes");

            retVal = SetPulseAttributeNetworkName(netInfo);
            retVal = SetPulseAttributeNetworkState(netInfo);
            retVal = SetPulseAttributeNetworkStatus(netInfo);
            retVal = SetPulseAttributeNetworkInternet(netInfo);
            retVal = SetPulseAttributeNetworkSecure(netInfo);
            retVal = SetPulseAttributeNetworkPreferred(netInfo);
            retVal = SetPulseAttributeNetworkLocked(netInfo);
            retVal = SetPulseAttributeNetworkType(netInfo);
            retVal = SetPulseAttributeSignalStrength(netInfo);
            retVal = SetPulseAttributePriority(netInfo);
            retVal = SetPulseAttributeAdapterGUID(netInfo);

            return retVal;
        }

        /// <summary>
        /// Network contexts are children of _pulseConContext, so the connection context must
        /// already exist. On success the new handle is stored on netInfo before the attributes are
        /// set, because every setter reads network.PulseNetwork.
        /// </summary>
        private bool PulseCreateiPassNetwork(JunoNetwork netInfo)
        {
            bool retVal = false;
            iPulseWrapper.PulseResult result;
            UInt32 tempContext = 0;

            _log.Info("PulseCreateiPassNetwork");

            result = iPulseWrapper.PulseContextCreate(
                _pulseConContext,
                iPulseWrapper.PulseContextType.PulseContextNetwork, ref tempContext);

            if (result == iPulseWrapper.PulseResult.PulseSuccess)
            {
                _log.Info("Created Network Context: {0} for network:{1}", tempContext, netInfo.UniqueNetworkId.ToString());
                netInfo.PulseNetwork = tempContext;
                retVal = PulseSetNetworkAttributes(netInfo);
            }

            return retVal;
        }

        /// <summary>
        /// Static shortcut for code that holds a network id but no instance.
        /// </summary>
        public static JunoNetwork FindNetworkByUNID(UniqueNetworkId uniqueNetworkId)
        {
            if (Instance != null)
                return Instance.FindNetwork(uniqueNetworkId);
            return null;
        }

        /// <summary>
        /// Constant-time lookup under the lock. It returns null when the id is unknown.
        /// </summary>
        public JunoNetwork FindNetwork(UniqueNetworkId uniqueNetworkId)
        {
            JunoNetwork retVal = null;

            lock (_lockNetworks)
            {
                _networksByUid.TryGetValue(uniqueNetworkId, out retVal);
            }

            return (retVal);
        }

        /// <summary>
        /// Linear scan used by the dispatch handlers, which receive only a context handle. It
        /// returns the first match or null.
        /// </summary>
        public JunoNetwork FindNetwork(uint PulseNetworkContext)
        {
            JunoNetwork retVal = null;

            lock (_lockNetworks)
            {
                foreach (JunoNetwork onet in _networksByUid.Values)
                {
                    if (onet.PulseNetwork == PulseNetworkContext)
                    {
                        retVal = onet;
                        break;
                    }
                }
            }

            return (retVal);
        }

        /// <summary>
        /// The indexer adds a new entry or replaces an existing one. Inserting the same id twice
        /// therefore keeps only the latest object.
        /// </summary>
        public void InsertNetwork(JunoNetwork netInfo)
        {
            lock (_lockNetworks)
            {
                _log.Info("InsertNetwork: {0}", netInfo.UniqueNetworkId.Key);
                _networksByUid[netInfo.UniqueNetworkId] = netInfo;
            }
        }

        /// <summary>
        /// Copies each changed field from inNetwork onto the stored outNetwork and pushes only
        /// those fields to the service. retVal keeps only the result of the last set made. The
        /// return is true only when that set succeeded and priority, signal, state or locked
        /// changed. For example, a change to status alone still sends it but returns false. A
        /// change to signal alone, sent with PulseSuccess, returns true.
        /// </summary>
        private bool PulseUpdateiPassNetwork(JunoNetwork outNetwork, JunoNetwork inNetwork)
        {
            bool retVal = false;
            bool bPriorityChanged = (inNetwork.NetworkPriority != outNetwork.NetworkPriority);
            bool bSignalStrengthChanged = (inNetwork.SignalStrength != outNetwork.SignalStrength);
            bool bStateChanged = inNetwork.NetworkState != outNetwork.NetworkState;
            bool bStatusChanged = inNetwork.NetworkStatus != outNetwork.NetworkStatus;
            bool bLockedChanged = inNetwork.NetworkLocked != outNetwork.NetworkLocked;
            bool bInternetChanged = inNetwork.InternetConnectivity != outNetwork.InternetConnectivity;

            if (bPriorityChanged)
            {
                outNetwork.NetworkPriority = inNetwork.NetworkPriority;
                retVal = SetPulseAttributePriority(outNetwork);
            }

            if (bSignalStrengthChanged)
            {
                outNetwork.SignalStrength = inNetwork.SignalStrength;
                retVal = SetPulseAttributeSignalStrength(outNetwork);
            }

            if (bStateChanged)
            {
                outNetwork.NetworkState = inNetwork.NetworkState;
                retVal = SetPulseAttributeNetworkState(outNetwork);
            }

            if (bStatusChanged)
            {
                outNetwork.NetworkStatus = inNetwork.NetworkStatus;
                retVal = SetPulseAttributeNetworkStatus(outNetwork);
            }

            if (bLockedChanged)
            {
                outNetwork.NetworkLocked = inNetwork.NetworkLocked;
                retVal = SetPulseAttributeNetworkLocked(outNetwork);
            }

            // An internet change is committed on the network context at once, because it does not
            // count toward the return value that triggers the connection commit.
            if (bInternetChanged)
            {
                outNetwork.InternetConnectivity = inNetwork.InternetConnectivity;
                retVal = SetPulseAttributeNetworkInternet(outNetwork);
                PulseCommitContext(outNetwork.PulseNetwork);

            }

            // Connection details are copied on every update, even when no attribute changed.
            outNetwork.UpdateConnectionStateFromNetwork(inNetwork);
            return (retVal &&
                    (bPriorityChanged || bSignalStrengthChanged || bStateChanged || bLockedChanged));
        }

        /// <summary>
        /// Marks every currently known id as a removal candidate. ProcessAvailableNetworks then
        /// removes the ids it still sees, and whatever is left was not in the new list.
        /// </summary>
        private void GetNetworksToBeRemoved(ref Dictionary<UniqueNetworkId, bool> networksToBeRemoved)
        {
            lock (_lockNetworks)
            {
                foreach (var netKey in _networksByUid.Keys)
                {
                    networksToBeRemoved[netKey] = true;
                }
            }
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for an unknown id. Callers pass only ids taken
        /// from the map. The Pulse context is deleted before the entry is dropped.
        /// </summary>
        private void RemoveNetwork(UniqueNetworkId netId)
        {
            JunoNetwork network = _networksByUid[netId];
            PulseDeleteContext(network.PulseNetwork);
            lock (_lockNetworks)
            {
                _networksByUid.Remove(netId);
            }
        }

        /// <summary>
        /// Iterates the candidate dictionary, not _networksByUid, so removing map entries does not
        /// change the collection being enumerated.
        /// </summary>
        private void RemoveNetworks(Dictionary<UniqueNetworkId, bool> networksToBeRemoved)
        {
            foreach (UniqueNetworkId netId in networksToBeRemoved.Keys)
            {
                RemoveNetwork(netId);
            }
        }

        /// <summary>
        /// Makes the map and the service match networkList. For example, with A and B known and a
        /// list of B and C, C gets a new context and is inserted, B is updated in place, and A's
        /// context is deleted and A dropped from the map.
        /// </summary>
        private bool ProcessAvailableNetworks(ref List<JunoNetwork> networkList)
        {
            bool retVal = false;
            var networksToBeRemoved = new Dictionary<UniqueNetworkId, bool>();

            GetNetworksToBeRemoved(ref networksToBeRemoved);

            foreach (JunoNetwork availNet in networkList)
            {
                var existingNet = FindNetwork(availNet.UniqueNetworkId);
                if (existingNet == null)
                {
                    // Creation is attempted before the OR, so it is never short-circuited. The
                    // network is inserted even if creation failed.
                    retVal = PulseCreateiPassNetwork(availNet) || retVal;
                    InsertNetwork(availNet);
                }
                else
                {
                    // The stored object, not the incoming one, is kept and updated, so its
                    // PulseNetwork handle survives the refresh.
                    if (PulseUpdateiPassNetwork(existingNet, availNet))
                    {
                        retVal = true;
                        InsertNetwork(existingNet);
                    }
                }

                // A duplicate id in networkList finds its candidate already removed, so the second
                // pass only logs. The same happens for an id that was not in the map before this
                // call.
                if (!networksToBeRemoved.Remove(availNet.UniqueNetworkId))
                {
                    _log.Info("Unable to remove network: {0} from netowrksToBeRemoved", availNet.UniqueNetworkId);
                }
            }
            RemoveNetworks(networksToBeRemoved);
            // retVal is true when any network in the list was created or updated, and an empty
            // list gives false, so no commit happens.
            return retVal;
        }

        /// <summary>
        /// Public entry for pushing a fresh network list. It forwards to the instance, which
        /// commits only when something was created or updated.
        /// </summary>
        public static void RefreshiPassNetworks(ref List<JunoNetwork> networkList)
        {
            if (Instance != null)
            {
                Instance.PulseRefreshiPassNetworks(ref networkList);
            }
        }

        /// <summary>
        /// The service is told first. The map copy of the network gets the new state only when that
        /// succeeds, so both change or neither does. UpdateJunoNetworkState throws if the id is not
        /// in the map.
        /// </summary>
        public static bool SetPulseNetworkState(JunoNetwork network)
        {
            if (Instance.SetPulseAttributeNetworkState(network))
            {
                Instance.UpdateJunoNetworkState(network);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends a status without storing it. The next refresh can therefore resend the stored
        /// status if it differs from the incoming one.
        /// </summary>
        public static bool SetPulseNetworkStatus(JunoNetwork junoNetwork, iPulseWrapper.PulseNetworkStatus networkStatus)
        {
            return Instance.SetPulseAttributeNetworkStatus(junoNetwork, networkStatus);
        }


        /// <summary>
        /// The whole process-and-commit runs under _lockNetworks, so refreshes are serialized
        /// against each other and against PulseDeleteiPassNetworks. The connection context is
        /// committed only when ProcessAvailableNetworks reports a change.
        /// </summary>
        bool PulseRefreshiPassNetworks(ref List<JunoNetwork> networkList)
        {
            bool retVal = false;

            lock (_lockNetworks)
            {
                if (ProcessAvailableNetworks(ref networkList))
                    retVal = PulseConnectionCommit();
            }

            return retVal;

        }

        /// <summary>
        /// Initial publish. The list from MobilityService is refreshed even if fetching it failed,
        /// and the method returns only the refresh result.
        /// </summary>
        bool PulseCreateiPassNetworks()
        {
            bool retVal = false;
            var networkList = new List<JunoNetwork>();

            retVal = MobilityService.Instance.GetAvailableNetworks(ref networkList);

            retVal = PulseRefreshiPassNetworks(ref networkList);

            return retVal;
        }

        /// <summary>
        /// Commits the shared connection context, which makes pending network additions and
        /// removals visible to the service.
        /// </summary>
        public bool PulseConnectionCommit()
        {
            return PulseCommitContext(this._pulseConContext);
        }
        /// <summary>
        /// result is always written. It carries either the version-build failure or the register
        /// result, which Initialize inspects for PulseErrorAlreadyExists.
        /// </summary>
        public bool PulseRegister(out iPulseWrapper.PulseResult result)
        {
            uint Version = 0;
            bool bOk = false;
            // Packs version 2.0.0 into Version, which is then handed to PulseRegister by
            // reference.
            result = iPulseWrapper.PulseVersionBuild(2, 0, 0, ref Version);

            if (result == iPulseWrapper.PulseResult.PulseSuccess)
            {
                //use dispatch function, version, and assign client context
                uint pulseContext = 0;
                // Registers fnJunodispatch as the callback. Version is passed by reference, so
                // after the call it holds the value that PulseVersionParse decodes for the log.
                result = iPulseWrapper.PulseRegister("sydeTix", 1, fnJunodispatch, ref Version, ref pulseContext);

                if (result == iPulseWrapper.PulseResult.PulseSuccess)
                {
                    // The client context is stored only on success. Log and
                    // PulseEnumerateConnection both use it afterwards.
                    _pulseContext = pulseContext;
                    _log.Info("PulseRegister(1.0.1): result: {0} pulseContext: {1}", result, pulseContext);

                    bOk = true;

                    //Get the version number of the PULSE service
                    Byte Major = 0, Minor = 0, Release = 0;
                    UInt16 Build = 0;
                    // A failed parse is ignored and registration still counts as successful. The
                    // parsed version is only logged.
                    result = iPulseWrapper.PulseVersionParse(Version, ref Major, ref Minor, ref Release, ref Build);
                    if (result == iPulseWrapper.PulseResult.PulseSuccess)
                    {
                        _log.Info("PulseVersionParse: major={0} minor={1} release={2} build={3}",
                                Major, Minor, Release, Build);
                    }
                }
                else
                {
                    _log.Error("PulseRegister Failure: result: {0} pulseContext: {1}", result, pulseContext);
                    bOk = false;
                }
            }
            return bOk;
        }

        /// <summary>
        /// Copies only NetworkState onto the stored object for the same id. The indexer throws
        /// KeyNotFoundException when the id is not in the map.
        /// </summary>
        void UpdateJunoNetworkState(JunoNetwork network)
        {
            lock (_lockNetworks)
            {
                if (_networksByUid != null)
                {
                    _networksByUid[network.UniqueNetworkId].NetworkState = network.NetworkState;
                }
            }
        }
        #endregion PulseSetup

        #region Pulse Callback


        /// <summary>
        /// The callback delegate given to PulseRegister is kept in a static field. It stays
        /// reachable, so the garbage collector cannot reclaim it while the service may still call
        /// it.
        /// </summary>
        private static iPulseWrapper.PulseDispatch fnJunodispatch = new iPulseWrapper.PulseDispatch(JunoDispatch);

        /// <summary>
        /// Network contexts map to a targeted connect, and our own connection context maps to an
        /// auto connect. A connection context that is not ours, or an unknown network context,
        /// returns PulseFail. Any other context type returns PulseErrorInvalidContext.
        /// </summary>
        public static iPulseWrapper.PulseResult OnPulseDispatchNetworkConnect(uint Context)
        {
            iPulseWrapper.PulseResult retVal = iPulseWrapper.PulseResult.PulseFail;
            var contextType = Instance.GetPulseContextType(Context);
            //Network
            if (contextType == iPulseWrapper.PulseContextType.PulseContextNetwork)
            {
                // Name, adapter and type are read only to build the log line below. A failed read
                // changes nothing except whether the line is written.
                string networkName = Instance.GetPulseAttributeNetworkName(Context);
                string adapterGUID = Instance.GetPulseAttributeAdapterGUID(Context);
                uint networkType = 0;

                if (Instance.GetPulseAttributeNetworkType( Context, ref networkType ) &&
                    ( (networkName != null) && (adapterGUID != null)))
                {
                    Instance._log.Info("Connect requrest for: network: {0} networkType: {1} adapter {2}",
                                networkName, networkType, adapterGUID);
                }
                JunoNetwork junoNetwork = Instance.FindNetwork(Context);
                if (junoNetwork != null)
                {
                    Instance._log.Info("Found the network: networkContext:{0} UniqueNetworkId:{1}",
                        Context, junoNetwork.UniqueNetworkId.ToString());
                    // A network already connecting or connected gets PulsePending and no new
                    // event, so repeated connect requests do not pile up connect calls.
                    if (junoNetwork.NetworkState == iPulseWrapper.PulseNetworkState.PulseNetworkStateConnecting ||
                        junoNetwork.NetworkState == iPulseWrapper.PulseNetworkState.PulseNetworkStateConnected)
                    {
                        Instance._log.Info("Already connecting to this network, will ignore this request.");
                        return iPulseWrapper.PulseResult.PulsePending;
                    }
                    retVal = IssueNetworkConnect(junoNetwork);
                }
            }
            //Connection
            else if (contextType == iPulseWrapper.PulseContextType.PulseContextConnection)
            {
                if (Instance._pulseConContext == Context)
                {
                    Instance._log.Info("Received a Connect on connection context");
                    retVal = IssueNetworkConnect(null);
                }
            }
            else
                retVal = iPulseWrapper.PulseResult.PulseErrorInvalidContext;
            return retVal;
        }

        /// <summary>
        /// Success means only that the connect request was queued on the UI dispatcher. It returns
        /// PulseFail when no connect handler is installed yet, which is the case before
        /// CompleteInitialization.
        /// </summary>
        private static iPulseWrapper.PulseResult IssueNetworkConnect(JunoNetwork junoNetwork)
        {
            iPulseWrapper.PulseResult retVal;
            if (Instance._eventConnect != null)
            {
                PulseEventArgs args = new PulseEventArgs();
                args.network = junoNetwork;
                Instance.RaisePulseConnectEvent(args);
                retVal = iPulseWrapper.PulseResult.PulseSuccess;
            }
            else
                retVal = iPulseWrapper.PulseResult.PulseFail;
            return retVal;
        }

        /// <summary>
        /// Same structure as the connect handler. Networks already disconnecting or in error are
        /// answered with PulsePending, and a disconnect on our connection context disconnects
        /// everything.
        /// </summary>
        public static iPulseWrapper.PulseResult OnPulseDispatchNetworkDisconnect(uint Context)
        {
            iPulseWrapper.PulseResult retVal = iPulseWrapper.PulseResult.PulseFail;
            var contextType = Instance.GetPulseContextType(Context);
            //Network
            if (contextType == iPulseWrapper.PulseContextType.PulseContextNetwork)
            {
                string networkName = Instance.GetPulseAttributeNetworkName(Context);
                string adapterGUID = Instance.GetPulseAttributeAdapterGUID(Context);
                uint networkType = 0;

                if (Instance.GetPulseAttributeNetworkType(Context, ref networkType) &&
                    ((networkName != null) && (adapterGUID != null)))
                {
                    Instance._log.Info("Connect requrest for: network: {0} networkType: {1} adapter {2}",
                                networkName, networkType, adapterGUID);
                }

                JunoNetwork junoNetwork = Instance.FindNetwork(Context);
                if (junoNetwork != null)
                {
                    Instance._log.Info("Found the network: networkContext:{0} UniqueNetworkId:{1}",
                        Context, junoNetwork.UniqueNetworkId.ToString());

                    if(( junoNetwork.NetworkState == iPulseWrapper.PulseNetworkState.PulseNetworkStateDisconnecting) ||
                        (junoNetwork.NetworkState == iPulseWrapper.PulseNetworkState.PulseNetworkStateError))
                    {
                        Instance._log.Info("Already disconnecting to this network, will ignore this request.");
                        return iPulseWrapper.PulseResult.PulsePending;
                    }

                    retVal = IssueNetworkDisconnect(junoNetwork);
                }
            }
            //Connection
            else if (contextType == iPulseWrapper.PulseContextType.PulseContextConnection)
            {
                if (Instance._pulseConContext == Context)
                {
                    Instance._log.Info("Received a Disconnect on connection context");
                    retVal = IssueNetworkDisconnect(null);//Disconnect all the networks!

                }
            }
            else
                retVal = iPulseWrapper.PulseResult.PulseErrorInvalidContext;
            return retVal;
        }

        /// <summary>
        /// Unlike IssueNetworkConnect, this reports PulsePending once the event is queued. It
        /// returns PulseFail when no disconnect handler is installed.
        /// </summary>
        private static iPulseWrapper.PulseResult IssueNetworkDisconnect(JunoNetwork junoNetwork)
        {
            iPulseWrapper.PulseResult retVal;
            if (Instance._eventDisConnect != null)
            {
                PulseEventArgs args = new PulseEventArgs();
                args.network = junoNetwork;
                Instance.RaisePulseDisConnectEvent(args);
                retVal = iPulseWrapper.PulseResult.PulsePending;
            }
            else
                retVal = iPulseWrapper.PulseResult.PulseFail;
            return retVal;
        }

        /// <summary>
        /// Dial, help and options all follow one shape: raise the queued UI event when a handler is
        /// installed, otherwise reply PulseFail.
        /// </summary>
        public static iPulseWrapper.PulseResult OnPulseDispatchDial()
        {
            iPulseWrapper.PulseResult retVal = iPulseWrapper.PulseResult.PulseFail;
            if (Instance._eventDialup != null)
            {
                Instance.RaisePulseDialupEvent();
                retVal = iPulseWrapper.PulseResult.PulseSuccess;
            }
            else
                retVal = iPulseWrapper.PulseResult.PulseFail;
            return retVal;
        }

        public static iPulseWrapper.PulseResult OnPulseDispatchHelp()
        {
            iPulseWrapper.PulseResult retVal = iPulseWrapper.PulseResult.PulseFail;
            if (Instance._eventHelp != null)
            {
                Instance.RaisePulseHelpEvent();
                retVal = iPulseWrapper.PulseResult.PulseSuccess;
            }
            else
                retVal = iPulseWrapper.PulseResult.PulseFail;
            return retVal;
        }


        public static iPulseWrapper.PulseResult OnPulseDispatchOptions()
        {
            iPulseWrapper.PulseResult retVal = iPulseWrapper.PulseResult.PulseFail;
            if (Instance._eventOptions != null)
            {
                Instance.RaisePulseOptionsEvent();
                retVal = iPulseWrapper.PulseResult.PulseSuccess;
            }
            else
                retVal = iPulseWrapper.PulseResult.PulseFail;
            return retVal;
        }

        /// <summary>
        /// During enumeration, a connection context triggers enumeration of its networks. Any
        /// network context reported back is deleted, so networks enumerated from the service are
        /// not kept. The reply is PulseSuccess whatever the type.
        /// </summary>
        public static iPulseWrapper.PulseResult OnPulseDispatchEnumerate(uint Context)
        {
            var ctxType = Instance.GetPulseContextType(Context);

            Instance._log.Info("OnPulseDispatchEnumerate: Context:{0} Type:{1}", Context, ctxType);
            if (ctxType == iPulseWrapper.PulseContextType.PulseContextConnection)
            {
                Instance.PulseEnumerateNetworks(Context);
            }
           else if (ctxType == iPulseWrapper.PulseContextType.PulseContextNetwork)
            {
                Instance.PulseDeleteContext(Context);
            }
            return iPulseWrapper.PulseResult.PulseSuccess;
        }

        /// <summary>
        /// The end of a connection enumeration commits and then deletes that context. The end of
        /// the client enumeration completes setup by creating this client's own connection and
        /// networks. Any other type just returns PulseSuccess.
        /// </summary>
        public static iPulseWrapper.PulseResult OnPulseDispatchEnumerateEnd(uint Context)
        {
            iPulseWrapper.PulseResult result = iPulseWrapper.PulseResult.PulseSuccess;
            var ctxType = Instance.GetPulseContextType(Context);
            Instance._log.Info("OnPulseDispatchEnumerateEnd: Context:{0} Type:{1}", Context, ctxType);
            if (ctxType == iPulseWrapper.PulseContextType.PulseContextConnection)
            {
                Instance.PulseCommitContext(Context);
                result = iPulseWrapper.PulseContextDelete(Context);
            }
            else if (ctxType == iPulseWrapper.PulseContextType.PulseContextClient)
            {
                if (!Instance.CompleteInitialization())
                    result = iPulseWrapper.PulseResult.PulseFail;
            }

            return result;
        }

        /// <summary>
        /// The flag is set before the shutdown event is queued. A later UnInitialize therefore
        /// already knows not to unregister.
        /// </summary>
        public static iPulseWrapper.PulseResult OnPulseDispatchClientShutdown()
        {
            var result = iPulseWrapper.PulseResult.PulseSuccess;
            Instance._log.Info("DispatchClientShutdown Arrived");
            Instance._clientShutdown = true;
            Instance.RaisePulseShutdownEvent();
            return result;
        }

        /// <summary>
        /// Single entry point the service calls for every request. It routes by Reason to the
        /// handlers above and returns their result. Any reason not listed falls through with
        /// PulseSuccess.
        /// </summary>
        public static iPulseWrapper.PulseResult JunoDispatch(iPulseWrapper.PulseDispatchReason Reason, uint Client, uint Context, IntPtr Parameters)
        {
            Instance._log.Info("JunoDispatch: Reason:" + Reason + " Client:" + Client + " Context:" + Context);

            iPulseWrapper.PulseResult result = iPulseWrapper.PulseResult.PulseSuccess;
            switch (Reason)
            {
                case iPulseWrapper.PulseDispatchReason.PulseDispatchConnect:
                    result = OnPulseDispatchNetworkConnect(Context);
                    break;
                case iPulseWrapper.PulseDispatchReason.PulseDispatchDisconnect:
                    result = OnPulseDispatchNetworkDisconnect(Context);
                    break;
                case iPulseWrapper.PulseDispatchReason.PulseDispatchDial:
                    result = OnPulseDispatchDial();
                    break;
                case iPulseWrapper.PulseDispatchReason.PulseDispatchProperties:
                    result = OnPulseDispatchOptions();
                    break;
                case iPulseWrapper.PulseDispatchReason.PulseDispatchHelp:
                    result = OnPulseDispatchHelp();
                    break;
                case iPulseWrapper.PulseDispatchReason.PulseDispatchEnumerate:
                    result = OnPulseDispatchEnumerate(Context);
                    break;
                case iPulseWrapper.PulseDispatchReason.PulseDispatchEnumerateEnd:
                    result = OnPulseDispatchEnumerateEnd(Context);
                    break;
                case iPulseWrapper.PulseDispatchReason.PulseDispatchClientShutdown:
                    result = OnPulseDispatchClientShutdown();
                    break;
                default:
                    break;
            }

            return result;
        }
        #endregion Pulse Callback

        #region helpers
        /// <summary>
        /// Writes to the service log under the current client context, with length taken as the
        /// character count of Message. A null Message throws before the call.
        /// </summary>
        public void Log(iPulseWrapper.PulseLogLevel level, string Message)
        {
            uint length = (uint)Message.Length;

            iPulseWrapper.PulseLogMessage(_pulseContext, level, Message, length);
        }

        public void LogInfo(string Message)
        {
            Log(iPulseWrapper.PulseLogLevel.Info, Message);
        }
        #endregion helpers
    }
}
