/*
 * Wraps a WCF duplex proxy that talks over a local named pipe to a bus service, and registers this
 * process by id and name when constructed. The query and subscription members forward to the proxy
 * and rethrow WCF communication exceptions as RemoteBus exception types. Service callbacks and
 * channel Faulted/Closed events each raise a public event, then set a flag or store the message
 * type, and signal one shared AutoResetEvent that WaitForBusMessage blocks on. Close releases the
 * proxy and closes that wait handle, so waiting after Close or Dispose fails.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace sydeTix.RemoteBus {
	/// <summary>
	/// Event data for BusMessageReceived, carrying the message type string exactly as the service
	/// callback delivered it.
	/// </summary>
	public class BusMessageEventArgs : EventArgs {
		public string MessageType { get; private set; }

		// disable the default constructor
		private BusMessageEventArgs()
			: base() {
		}

		public BusMessageEventArgs(string messageType) {
			MessageType = messageType;
		}
	}

	/// <summary>
	/// RemoteBus client.
	/// * When communicating with the service, all communications exceptions are converted to 
	///   RemoteBusIOException
	/// * The RemoteBusClient.Dispose() method will close communicatione with the service using WCF.
	/// </summary>
	public class RemoteBusClient : IDisposable {
    public delegate void BusMessageHandler(object sender, BusMessageEventArgs e);

    public event BusMessageHandler BusMessageReceived;

    public delegate void BusShutdownHandler(object sender, EventArgs e);
    
    public event BusShutdownHandler BusServiceShutdown;

    public delegate void BusCommunicationClosedHandler(object sender, EventArgs e);

    public event BusCommunicationClosedHandler BusCommunicationClosed;

    public delegate void BusCommunicationFaultedHandler(object sender, EventArgs e);

    public event BusCommunicationFaultedHandler BusCommunicationFaulted;

    private RemoteBusServiceClient proxy;
		private ProxyEvents proxyEvents;
		private ServiceCallbacks serviceCallbacks;
    /// <summary>
    /// Auto-reset, so each Set wakes at most one waiter and several Sets before a wait collapse
    /// into a single wakeup.
    /// </summary>
    private System.Threading.AutoResetEvent waitForBusMessage = new System.Threading.AutoResetEvent(false);
		/// <summary>
		/// Written on WCF callback threads and read by the waiting thread, hence volatile; these
		/// flags are never cleared, so once one is set every later successful wait throws.
		/// </summary>
		private volatile bool busShutdownReceived = false;
		private volatile bool busCommunicationFaultedReceived = false;
		private volatile bool busCommunicationClosedReceived = false;
		/// <summary>
		/// Holds only the latest message type; a second message arriving before the waiter reads it
		/// overwrites the first.
		/// </summary>
		private volatile string waitForBusMessageResult;

		#region dispose boiler plate

		public void Dispose() {
			Dispose(true);
		}

		private bool disposed = false;
		/// <summary>
		/// Calls Close at most once and swallows whatever it throws; a finalizer-style call with
		/// disposing false only marks the object disposed.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (!disposed) {
				if (disposing) {
					try {
						Close();
					} catch {
          }
				}
			}
			disposed = true;
		}

		#endregion dispose boiler plate

    public bool IsSynchronousCallback {
      get {
        // EndpointNotFoundException derives from CommunicationException, so it must be caught
        // first to be reported as not-found.
        try {
          return proxy.IsSynchronousCallback;
        } catch (EndpointNotFoundException notFoundException) {
          throw new RemoteBusNotFoundException(notFoundException.InnerException.Message);
        } catch (CommunicationException commException) {
          throw new RemoteBusCommunicationException(commException.Message, commException);
        }
      }

      set {
        try {
          proxy.IsSynchronousCallback = value;
        } catch (EndpointNotFoundException notFoundException) {
          throw new RemoteBusNotFoundException(notFoundException.InnerException.Message);
        } catch (CommunicationException commException) {
          throw new RemoteBusCommunicationException(commException.Message, commException);
        }
      }
    }

    /// <summary>
    /// Try to connect to the RemoteBusService. If connect is not successful,
    /// then returns false.
    /// </summary>
    public static bool TryConnect(out RemoteBusClient remoteBusClient) {
      // RemoteBusIOException covers both wrapped connect failures; TimeoutException from the
      // five-second open or send limit is not wrapped by the constructor, so it is caught here
      // too.
      try {
        remoteBusClient = new RemoteBusClient();
        return true;
      } catch (RemoteBusIOException) {
      } catch (TimeoutException) {
      }
      remoteBusClient = null;
      return false;
    }

		public RemoteBusClient() {
        var binding = new NetNamedPipeBinding();
        // An unlimited receive timeout keeps the idle duplex channel open to await callbacks,
        // while send, open and close give up after five seconds.
        binding.ReceiveTimeout = TimeSpan.MaxValue;
        binding.SendTimeout = new TimeSpan(0, 0, 0, 5);
        binding.OpenTimeout = new TimeSpan(0, 0, 0, 5);
        binding.CloseTimeout = new TimeSpan(0, 0, 0, 5);

				// The callback object must exist before the proxy, since the InstanceContext wraps
				// it; ProxyEvents must come after, because it hooks the proxy's inner channel.
				serviceCallbacks = new ServiceCallbacks(this);
				proxy = new RemoteBusServiceClient(
					new InstanceContext(serviceCallbacks), binding, new EndpointAddress(@"net.pipe://localhost/sydeTix.RemoteBusService"));
				proxyEvents = new ProxyEvents(this);
				var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
				var processName = currentProcess.ProcessName;
				var processId = currentProcess.Id;
			try {
				// The first call on the proxy opens the channel, so an unreachable service
				// surfaces here.
				proxy.Connect(processId, processName);
			} catch (EndpointNotFoundException e) {
				throw new RemoteBusNotFoundException(e.InnerException.Message);
			} catch (CommunicationException e) {
				throw new RemoteBusCommunicationException(e.Message, e);
			}
		}

		public CommunicationState BusCommunicationState {
			get {
				return proxy.State;
			}
		}

		public bool Subscribe(string messageType) {
			try {
				return proxy.Subscribe(messageType);
			} catch (ProtocolException e) {
				throw new RemoteBusProtocolException(e.Message, e);
			} catch (CommunicationException e) {
				throw new RemoteBusCommunicationException(e.Message, e);
			}
		}

    public string[] GetSubscriptions() {
      try {
        return proxy.GetSubscriptions();
      } catch (ProtocolException e) {
        throw new RemoteBusProtocolException(e.Message, e);
      } catch (CommunicationException e) {
        throw new RemoteBusCommunicationException(e.Message, e);
      }
    }

		public bool Unsubscribe() {
			try {
				return proxy.Unsubscribe();
			} catch (ProtocolException e) {
				throw new RemoteBusProtocolException(e.Message, e);
			} catch (CommunicationException e) {
				throw new RemoteBusCommunicationException(e.Message, e);
			}
		}

		public bool Unsubscribe(string messageType) {
			try {
				return proxy.Unsubscribe(messageType);
			} catch (ProtocolException e) {
				throw new RemoteBusProtocolException(e.Message, e);
			} catch (CommunicationException e) {
				throw new RemoteBusCommunicationException(e.Message, e);
			}
		}

    public bool WaitForBusMessage(int millisecondsTimeout, out string messageType) {
			// Timeout returns false with a null type. On a signal, shutdown is checked before
			// closed and closed before faulted, so a shutdown followed by the channel closing
			// reports the shutdown.
			if (waitForBusMessage.WaitOne(millisecondsTimeout)) {
        if (busShutdownReceived) {
          throw new RemoteBusShutdownException();
        } else if (busCommunicationClosedReceived) {
          throw new RemoteBusCommunicationClosedException();
        } else if (busCommunicationFaultedReceived) {
          throw new RemoteBusCommunicationFaultedException();
        } else {
          messageType = waitForBusMessageResult;
          return true;
        }
			} else {
				messageType = null;
				return false;
			}
		}

    public bool WaitForBusMessage(int millisecondsTimeout) {
      string messageType;
      return WaitForBusMessage(millisecondsTimeout, out messageType);
    }

		public void Close() {
			// An opened channel gets a graceful Close, which fires the Closed handler; any other
			// state is aborted. Communication and timeout failures fall back to Abort silently,
			// other exceptions abort and rethrow, and the wait handle is closed in every case.
			if (proxy.State == CommunicationState.Closed) {
				return;
			}

			try {
				if (proxy.State == CommunicationState.Opened) {
					proxy.Close();
				} else {
					proxy.Abort();
				}
			} catch (CommunicationException) {
				proxy.Abort();
			} catch (TimeoutException) {
				proxy.Abort();
			} catch (Exception) {
				proxy.Abort();
				throw;
			} finally {
				waitForBusMessage.Close();
			}
		}

		/// <summary>
		/// Receives service calls on WCF threads (the proxy's callback behavior disables the
		/// synchronization context); one-way and synchronous deliveries share the same path.
		/// </summary>
		private class ServiceCallbacks : IRemoteBusServiceCallbacks {
			private RemoteBusClient parent;

			public ServiceCallbacks(RemoteBusClient parent) {
				this.parent = parent;
			}

			public void OnBusMessageOneWay(string messageType) {
				OnBusMessage(messageType);
			}

			public void OnBusMessageSync(string messageType) {
				OnBusMessage(messageType);
			}

			private void OnBusMessage(string messageType) {
        // The delegate is copied first so an unsubscribe between the null check and the call
        // cannot null it. Subscribers run before the waiter is signalled, and an exception from
        // them skips the signal.
        var handler = parent.BusMessageReceived;
        if (handler != null) {
					handler(parent, new BusMessageEventArgs(messageType));
				}
				parent.waitForBusMessageResult = messageType;
				parent.waitForBusMessage.Set();
			}

			/// <summary>
			/// The contract marks this call as terminating the session, so after it the waiter sees
			/// a shutdown exception.
			/// </summary>
			public void OnBusServiceShutdown() {
        var handler = parent.BusServiceShutdown;
        if (handler != null) {
          handler(parent, new EventArgs());
				}
				parent.busShutdownReceived = true;
				parent.waitForBusMessage.Set();
			}
		}

		/// <summary>
		/// Turns the inner duplex channel's Faulted and Closed events into public events plus a
		/// flag and a wakeup for WaitForBusMessage.
		/// </summary>
		private class ProxyEvents {
			private RemoteBusClient parent;

			public ProxyEvents(RemoteBusClient parent) {
				this.parent = parent;

				parent.proxy.InnerDuplexChannel.Faulted += new EventHandler(InnerDuplexChannel_Faulted);
				parent.proxy.InnerDuplexChannel.Closed += new EventHandler(InnerDuplexChannel_Closed);
			}

			private void InnerDuplexChannel_Faulted(object sender, EventArgs e) {
        var handler = parent.BusCommunicationFaulted;
        if (handler != null) {
          handler(parent, e);
				}
				parent.busCommunicationFaultedReceived = true;
				parent.waitForBusMessage.Set();
			}

			private void InnerDuplexChannel_Closed(object sender, EventArgs e) {
        var handler = parent.BusCommunicationClosed;
        if (handler != null) {
          handler(parent, e);
				}
				parent.busCommunicationClosedReceived = true;
				parent.waitForBusMessage.Set();
			}
		}
	}
}
