/*
 * Runs a named-pipe server for each subscribed process. It reads text commands from plug-ins,
 * raises each one as a PluginPipeArg event through MobilityEngineEventDispatcher, and later writes
 * the reply back on the same connection. Listeners live in a static map keyed by process id:
 * SubscribePluginPipeEvents adds them, and the process's Exited event or
 * UnsubscribePluginPipeEvents disposes them. A background thread accepts connections and hands
 * each one to the thread pool. The pool thread reads the request and parks the still-open stream
 * in _pendingResponses under the event's CommandTransactionId. SetPluginPipeCommandResponse must
 * then be called with that id to write the reply and close the stream.
 */
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.galroLor;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.IO.Pipes;
using System.Threading;

namespace sydeTix.ClientUtilityAPI
{
    public class PluginPipeListener : IDisposable
    {
        /// <summary>
        /// Passed as maxNumberOfServerInstances; for NamedPipeServerStream, -1 means no limit on
        /// the number of instances, so a new instance can be opened for each connection.
        /// </summary>
        private const int MAX_PIPE_INSTANCE = -1;
        /// <summary>
        /// Used both as the pipe's in-buffer size and as the read buffer. Only one Read is made per
        /// request, so at most 32768 bytes (16384 UTF-16 characters) of a command are taken.
        /// </summary>
        private const int MaxPipeRequestLength = 32768;
        private const int MaxPipeResponseLength = 32768;

        private readonly Process _process;
        private readonly Thread _serverThread;
        /// <summary>
        /// Starts at 0 and is set to 1 by Dispose through Interlocked.Exchange; it is an int so
        /// Interlocked can be used on it.
        /// </summary>
        private int _isDisposed;

        /// <summary>
        /// Shared by every listener and locked on itself; a process id maps to at most one
        /// listener.
        /// </summary>
        private static readonly Dictionary<int, PluginPipeListener> _pipeListeners = new Dictionary<int, PluginPipeListener>();
        /// <summary>
        /// Connected streams still waiting for a reply, keyed by transaction id. This listener owns
        /// them and disposes any left when it is disposed.
        /// </summary>
        private readonly Dictionary<int, NamedPipeServerStream> _pendingResponses = new Dictionary<int, NamedPipeServerStream>();

        private static readonly IAppLog _log = new AppLog("", true);
        private static readonly object _serverThreadLock = new object();

        private PluginPipeListener(Process process)
        {
            if (process == null)
            {
                throw new ArgumentNullException("process");
            }

            _process = process;
            // The handler takes effect only once EnableRaisingEvents is set; when the process
            // exits, it disposes this listener, which also removes it from the registry.
            _process.Exited += (sender, e) =>
                {
                    Dispose();
                };
            _process.EnableRaisingEvents = true;

            lock (_pipeListeners)
            {
                // The indexer overwrites any listener already stored under this id instead of
                // throwing.
                _pipeListeners[process.Id] = this;
            }

            _serverThread = ManagedThread.CreateThread("PluginPipeServer", ServerThreadProc);
            _serverThread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the host process alive while it is blocked in
            // WaitForConnection.
            _serverThread.IsBackground = true;
            _serverThread.Start();
        }

        /// <summary>
        /// Recomputed on every read, so the server instances and the wake-up client in Dispose use
        /// the name that matches the current login at that moment.
        /// </summary>
        private static string PipeName
        {
            get
            {
                string pipeName;
                string loggedInUser = CurrentUserUtils.GetCurrentLoggedInUsername();
                if (loggedInUser == "SYSTEM" || string.IsNullOrEmpty(loggedInUser))
                {
                    pipeName = "iMobility-UIPlugin-{5E088AC0-48D8-4f99-9545-A26F3447E4F5}_SYSTEM";
                }
                else
                {
                    pipeName = "iMobility-UIPlugin-{5E088AC0-48D8-4f99-9545-A26F3447E4F5}";
                }

                return pipeName;
            }
        }

        private bool IsDisposed
        {
            get
            {
                return _isDisposed != 0;
            }
        }

        /// <summary>
        /// Returns true when a listener already exists or one is created. Returns false when
        /// creation throws; for example, GetProcessById throws ArgumentException for an id with no
        /// running process.
        /// </summary>
        public static bool SubscribePluginPipeEvents(int processId)
        {
            bool succeeded = false;
            try
            {
                lock (_pipeListeners)
                {
                    succeeded = _pipeListeners.ContainsKey(processId);
                }

                if (!succeeded)
                {
                    Process process = Process.GetProcessById(processId);
                    if (process != null)
                    {
                        // The constructor registers the new instance itself, so the reference is
                        // not kept here.
                        new PluginPipeListener(process);
                        succeeded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return succeeded;
        }

        /// <summary>
        /// Returns false when no listener is registered for the id.
        /// </summary>
        public static bool UnsubscribePluginPipeEvents(int processId)
        {
            bool succeeded = false;
            PluginPipeListener listener;
            lock (_pipeListeners)
            {
                _pipeListeners.TryGetValue(processId, out listener);
            }

            if (listener != null)
            {
                listener.Dispose();
                succeeded = true;
            }

            return succeeded;
        }

        /// <summary>
        /// Does nothing when no listener is registered for the process id.
        /// </summary>
        public static void SetPluginPipeCommandResponse(int processId, int commandTransactionId, string response)
        {
            PluginPipeListener listener;
            lock (_pipeListeners)
            {
                _pipeListeners.TryGetValue(processId, out listener);
            }

            if (listener != null)
            {
                listener.SetPluginPipeCommandResponse(commandTransactionId, response);
            }
        }

        public void Dispose()
        {
            // Only the first caller, whether from Exited, UnsubscribePluginPipeEvents or
            // elsewhere, gets 0 back and runs the cleanup; later calls do nothing.
            bool isFirstTime = Interlocked.Exchange(ref _isDisposed, 1) == 0;
            if (isFirstTime)
            {
                lock (_pipeListeners)
                {
                    _pipeListeners.Remove(_process.Id);
                }

                // Try to unblock the server thread running WaitForConnection
                try
                {
                    // Connect only succeeds if an instance of the pipe is available now, and
                    // otherwise throws instead of blocking.
                    using (NamedPipeClientStream client = new NamedPipeClientStream(PipeName))
                    {
                        client.Connect(0);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }

                // Closing parked streams ends connections whose plug-ins still wait for a reply. A
                // later response for those ids finds nothing and writes nothing.
                lock (_pendingResponses)
                {
                    if (_pendingResponses.Count > 0)
                    {
                        foreach (NamedPipeServerStream stream in _pendingResponses.Values)
                        {
                            stream.Dispose();
                        }
                        _pendingResponses.Clear();
                    }
                }
            }
        }

        private void ServerThreadProc()
        {
            // Covers a Dispose that happens before this thread starts running.
            if (IsDisposed)
            {
                return;
            }
            
            try
            {
                PipeSecurity pipeSecurity = new PipeSecurity();
                // The logged-on user, for whom PipeName is chosen, may read and write, which
                // lets that user's plug-ins connect. The current account gets full control and
                // LocalSystem gets read/write.
                string loggedOnUserSid = CurrentUserUtils.GetLoggedOnUserSID();
                if (!string.IsNullOrEmpty(loggedOnUserSid))
                {
                    pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(loggedOnUserSid), PipeAccessRights.ReadWrite, AccessControlType.Allow));
                }
                using (WindowsIdentity currentUser = WindowsIdentity.GetCurrent())
                {
                    pipeSecurity.AddAccessRule(new PipeAccessRule(currentUser.Name, PipeAccessRights.FullControl, AccessControlType.Allow));
                    pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
                }

                // A null result means creation failed; the loop then sleeps 0.25 s and tries again
                // until it succeeds or the listener is disposed.
                NamedPipeServerStream serverStream = CreateNamedPipeServerStream(pipeSecurity);
                do
                {
                    if (serverStream != null)
                    {
                        // Blocks until a client connects; the client connection made in Dispose is
                        // what wakes it up during shutdown.
                        serverStream.WaitForConnection();
                        if (IsDisposed)
                        {
                            break;
                        }

                        // The next instance is created before the connected one is handed off, so
                        // a new client can connect while the pool thread reads this request.
                        NamedPipeServerStream serverStreamTmp = serverStream;
                        serverStream = CreateNamedPipeServerStream(pipeSecurity);
                        ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessPipeRequestEntry), serverStreamTmp);
                    }
                    else
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(0.25));

                        if (IsDisposed)
                        {
                            break;
                        }

                        serverStream = CreateNamedPipeServerStream(pipeSecurity);
                    }

                } while (!IsDisposed);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private void ProcessPipeRequestEntry(object param)
        {
            NamedPipeServerStream pluginPipe = (NamedPipeServerStream)param;

            try
            {
                string command;
                byte[] buffer = new byte[MaxPipeRequestLength];
                try
                {
                    // In message mode one Read returns at most one message, up to the buffer
                    // length.
                    int readCount = pluginPipe.Read(buffer, 0, buffer.Length);
                    // Requests are decoded as UTF-16 (Encoding.Unicode), so 10 bytes read become 5
                    // characters.
                    command = Encoding.Unicode.GetString(buffer, 0, readCount);
                }
                finally
                {
                    buffer = null;
                }

                var arg = new PluginPipeArg
                              {
                                  Command = command,
                                  TargetProcessId = _process.Id
                              };

                lock (_pendingResponses)
                {
                    // The stream is stored before the event is dispatched, so a handler that
                    // replies during DispatchEvent still finds it.
                    _pendingResponses[arg.CommandTransactionId] = pluginPipe;
                }

                MobilityEngineEventDispatcher.DispatchEvent(arg);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to process PipeRequestFunction.\r\n" + ex);
            }
        }

        /// <summary>
        /// Removing the entry under the lock means each transaction gets at most one reply; an
        /// unknown or already answered id writes nothing.
        /// </summary>
        private void SetPluginPipeCommandResponse(int commandTransactionId, string response)
        {
            try
            {
                NamedPipeServerStream pluginPipe;
                lock (_pendingResponses)
                {
                    if (_pendingResponses.TryGetValue(commandTransactionId, out pluginPipe))
                    {
                        _pendingResponses.Remove(commandTransactionId);
                    }
                }

                if (pluginPipe != null)
                {
                    // A null response is sent as an empty string, which is a zero-byte message.
                    byte[] buffer = Encoding.Unicode.GetBytes(response ?? string.Empty);

                    pluginPipe.Write(buffer, 0, buffer.Length);
                    // Disposing closes this connection, which ends the request/response exchange
                    // for the plug-in.
                    pluginPipe.Dispose();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Logs the error and returns null instead of throwing, which lets the server loop retry.
        /// The two size arguments are the in and out buffer sizes.
        /// </summary>
        private static NamedPipeServerStream CreateNamedPipeServerStream(PipeSecurity security)
        {
            NamedPipeServerStream serverStream = null;
            try
            {
                serverStream = new NamedPipeServerStream(
                    PipeName,
                    PipeDirection.InOut,
                    MAX_PIPE_INSTANCE,
                    PipeTransmissionMode.Message,
                    PipeOptions.WriteThrough,
                    MaxPipeRequestLength,
                    MaxPipeResponseLength,
                    security);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return serverStream;
        }
    }
}
