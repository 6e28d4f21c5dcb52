/*
 * Manages one lazily created WCF client proxy over a named-pipe binding and replaces it when its
 * channel faults or reports a bad state. The constructor builds one NetNamedPipeBinding, copied
 * from the binding element ProxyHelper read from configuration when there is one, and every proxy
 * the derived class makes in CreateProxyObject reuses it. Callers reach the proxy through
 * ServiceProxy, which creates, checks or rebuilds it under _syncInstance. ResetProxy, the Faulted
 * handler and Dispose tear it down under the same lock, so the next access builds a fresh one.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using sydeTix.Logger;

namespace sydeTix.EventSDK
{
	/// <summary>
	/// TProxy must be a ClientBase over TChannel; the derived class only constructs proxies, and
	/// this class owns the stored proxy's lifetime.
	/// </summary>
	public abstract class BaseProxyFactory<TProxy, TChannel> : IDisposable 
        where TProxy : ClientBase<TChannel>, IDisposable
        where TChannel : class
	{
		private readonly string _endpointAddress;
		private readonly Binding _binding;
	    private TProxy _wcfServiceProxy;
        protected abstract TProxy CreateProxyObject();
        protected abstract TProxy CreateProxyObject(Binding binding, EndpointAddress address);

        /// <summary>
        /// Uses the defaults, one hour for receive and three minutes for send, as upper bounds on
        /// the timeouts.
        /// </summary>
        public BaseProxyFactory(string endpointAddress)
            : this(endpointAddress, _defaultReceiveTimeout, _defaultSendTimeout)
        {
        }

		/// <summary>
		/// Field initializers run before either constructor body, so _log and _syncInstance exist
		/// even though they are declared after the first constructor.
		/// </summary>
		private readonly AppLog _log = new AppLog();
        private readonly object _syncInstance = new object();
        public BaseProxyFactory(string endpointAddress, TimeSpan maxReceiveTimeout, TimeSpan maxSendTimeout)
		{
			_endpointAddress = endpointAddress;
            // Without a configured binding element, only the two timeouts and a 256 KiB message
            // cap (256 × 1024 = 262,144 bytes) are set; all else keeps NetNamedPipeBinding
            // defaults.
            if (_bindingElement == null)
            {
                _binding = new NetNamedPipeBinding
                {
                    ReceiveTimeout = maxReceiveTimeout,
                    SendTimeout = maxSendTimeout,
                    MaxReceivedMessageSize = 256L * 1024L,
                };
            }
            else
            {
                // Copies the configured element but caps both timeouts: the smaller value wins, so
                // a configured receive timeout of 10 minutes against the default of 1 hour gives
                // 10 minutes.
                _binding = new NetNamedPipeBinding
                {
                    CloseTimeout        = _bindingElement.CloseTimeout,
                    OpenTimeout         = _bindingElement.OpenTimeout,
                    ReceiveTimeout      = maxReceiveTimeout  < _bindingElement.ReceiveTimeout ? maxReceiveTimeout : _bindingElement.ReceiveTimeout,
                    SendTimeout         = maxSendTimeout     < _bindingElement.SendTimeout    ? maxSendTimeout    : _bindingElement.SendTimeout,
                    TransactionFlow     = _bindingElement.TransactionFlow,
                    TransferMode        = _bindingElement.TransferMode,
                    TransactionProtocol = _bindingElement.TransactionProtocol,
                    HostNameComparisonMode = _bindingElement.HostNameComparisonMode,
                    MaxBufferPoolSize   = _bindingElement.MaxBufferPoolSize,
                    MaxBufferSize       = _bindingElement.MaxBufferSize,
                    MaxConnections      = _bindingElement.MaxConnections,
                    MaxReceivedMessageSize = _bindingElement.MaxReceivedMessageSize,
                };
            }
		}
		#region public members
		private static readonly TimeSpan _defaultReceiveTimeout = TimeSpan.FromHours(1);
		private static readonly TimeSpan _defaultSendTimeout = TimeSpan.FromMinutes(3);
        /// <summary>
        /// Static fields of a generic class exist once per closed generic type; reading
        /// ProxyHelper.BindingElement runs ProxyHelper's static constructor and may yield null.
        /// </summary>
        private static readonly System.ServiceModel.Configuration.NetNamedPipeBindingElement _bindingElement = ProxyHelper.BindingElement;
		public TProxy ServiceProxy
		{
			get
            {
                Logic.AssertNonUiThread();
                lock (_syncInstance)
                {
                    // The first access, or the first after a reset or fault, creates the proxy;
                    // otherwise the client and inner channel states are checked, and the proxy may
                    // be replaced before it is returned.
                    if (_wcfServiceProxy == null)
                    {
                        InitializeProxy();
                    }
                    else
                    {
                        CheckCommunicationState(
                            _wcfServiceProxy.State,
                            _wcfServiceProxy.InnerChannel.State);
                    }
                    return _wcfServiceProxy;
                }
			}
		}

        /// <summary>
        /// Builds an extra proxy on the shared binding that is neither stored nor hooked to the
        /// Faulted handler, so the caller must close it.
        /// </summary>
        public TProxy CreateServiceProxy()
        {
            return CreateProxyObject(_binding, new EndpointAddress(_endpointAddress));
        }

        /// <summary>
        /// Overwrites _wcfServiceProxy without closing the previous one, so callers reset first;
        /// the Faulted subscription lets a faulted channel drop the proxy on its own.
        /// </summary>
        protected void InitializeProxy()
        {
            _wcfServiceProxy = CreateProxyObject(_binding, new EndpointAddress(_endpointAddress));
            _wcfServiceProxy.InnerChannel.Faulted += InnerChannel_Faulted;
        }

        /// <summary>
        /// Aborts rather than closes, since a faulted channel cannot close gracefully; errors are
        /// swallowed and the field is cleared anyway.
        /// </summary>
        private void InnerChannel_Faulted(object sender, EventArgs e)
        {
            lock (_syncInstance)
            {
                try
                {
                    if (_wcfServiceProxy != null)
                    {
                        _wcfServiceProxy.Abort();
                        _wcfServiceProxy.Dispose();
                    }
                }
                catch { }

                _wcfServiceProxy = null;
            }
        }

        public virtual void ResetProxy()
		{
            lock (_syncInstance)
            {
                try
                {
                    if (_wcfServiceProxy != null)
                    {
                        // If Close throws, the catch skips Abort and Dispose, but the field is
                        // still cleared below.
                        _wcfServiceProxy.Close();
                        _wcfServiceProxy.Abort();
                        _wcfServiceProxy.Dispose();
                    }
                }
                catch { }

                _wcfServiceProxy = null;
            }
		}

        /// <summary>
        /// Logs ex, then resets the proxy and reads ServiceProxy to build a new one at once; a null
        /// ex skips only the logging.
        /// </summary>
        public void HandleCommunicationException(Exception ex)
        {
            if (ex != null)
            {
                var exType = ex.GetType().FullName;
                var clientName = GetType().Name;
                var message = ex.Message;
                if (ex.InnerException != null)
                {
                    // Only one level of inner exception is appended, as "outer message --->
                    // InnerType: inner message".
                    message += " ---> " + string.Format("{0}: {1}", ex.InnerException.GetType().FullName, ex.InnerException.Message);
                }
                // EndpointNotFoundException, raised when nothing listens on the pipe, is logged at
                // info level without a stack trace; every other type is an error with its trace.
                if (ex is EndpointNotFoundException)
                {
                    _log.Info("{0} exception: {1}: {2}", clientName, exType, message);
                }
                else
                {
                    _log.Error("{0} exception: {1}: {2}, {3}", clientName, exType, message, ex.StackTrace);
                }
            }
            ResetProxy();

            Logic.Warning(ServiceProxy != null, "Could not reopen event service channel");
        }

        public bool ReInitializeProxy()
        {
            _log.Info("ReInitializing Proxy...");
            ResetProxy();
            InitializeProxy();
            return true;
        }
        
        /// <summary>
        /// Gets the client state and the inner channel state. Created and Opened pass, and Opening
        /// only spins briefly; any other state in either one rebuilds the proxy. Example: client
        /// Opened with channel Faulted gives a rebuild.
        /// </summary>
        private void CheckCommunicationState(params CommunicationState[] states)
        {
            var isOpening = false;
            var reInitNeeded = false;
            foreach (var state in states)
            {
                switch (state)
                {
                    case CommunicationState.Created:
                    case CommunicationState.Opened:
                        break;
                    case CommunicationState.Opening:
                        isOpening = true;
                        break;
                    default:
                        reInitNeeded = true;
                        break;
                }
            }
            if (reInitNeeded)
            {
                ResetProxy();
                InitializeProxy();
            }
            else if (isOpening)
            {
                // Spins for a few iterations only; it does not wait for Opening to finish.
                Thread.SpinWait(10);
            }
        }

        public void Dispose()
        {
            ResetProxy();
        }
        #endregion
	}
}
