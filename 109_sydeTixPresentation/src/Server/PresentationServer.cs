/*
 * Runs a named-pipe command server on a background thread and turns each text request from a
 * client into a call on overridable UI hooks, then writes the hook's result back as text.
 * ServerThread keeps one listening pipe instance. When a client connects, it creates the next
 * instance and hands the connected one to the thread pool, where the request is read as UTF-16,
 * dispatched by ExecuteCommand on its first token, and answered. Each hook runs on the Dispatcher
 * that GetDispatcherForCommand returns for its command id, or directly on the pool thread when
 * that is null, which is the default. The _stopThread flag is shared between Stop and the server
 * thread: Stop sets it and then connects a throwaway client so that a blocked WaitForConnection
 * returns and the loop sees the flag.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using sydeTix.EPcmdHelper;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.PluginConstants;
using sydeTix.Presentation.Threading;

namespace sydeTix.Presentation.Server
{
    /// <summary>
    /// Subclasses supply behaviour by overriding the virtual hooks. Every default hook either does
    /// nothing or returns null or false, which the converters at the end of the class turn into
    /// "Error" for the pipe client.
    /// </summary>
    public abstract class PresentationServer : DispatcherObject, IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Creates a thread only when no thread is recorded, so calling Start again while the
        /// server runs does nothing.
        /// </summary>
        public void Start()
        {
            if (_serverThread == null)
            {
                _serverThread = ManagedThread.CreateThread("UIServerThread", ServerThread);
                _serverThread.SetApartmentState(ApartmentState.STA);
                // As a background thread, it does not keep the process alive when the foreground
                // threads exit.
                _serverThread.IsBackground = true;
                _serverThread.Start();
            }
        }

        /// <summary>
        /// Signals the server thread to stop running and waits for it to stop.
        /// </summary>
        public void Stop()
        {
            if (_serverThread != null)
            {
                // The flag is set before the wake-up connection below, so the server loop already
                // sees it when WaitForConnection returns.
                _stopThread = true;
                // Clearing the field is what lets a later Start create a new thread, and it makes
                // a second Stop call do nothing.
                _serverThread = null;

                // The thread thats running ServerThread() might be alone stuck at 
                // pipeServer.WaitForConnection(). Try to open the pipe Write access, that
                // should cause to thread to exit.
                try
                {
                    _log.Info("Opening named pipe {0}", PresentationServerPipe.Name);
                    // The client name must match the one the server passes to
                    // NamedPipeServerStream, or the connection cannot reach the waiting instance.
                    using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(PresentationServerPipe.Name))
                    {
                        // This will open the pipe and cause the ServerThread to wake up and
                        // exit. It will do nothing otherwise.
                        pipeClient.Connect(1000);
                    }
                }
                catch (Exception ex)
                {
                    // A connect that finds no listening instance within 1000 ms throws. It is
                    // logged here and swallowed, so Stop itself does not throw.
                    _log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Only stops the pipe server; the OnDispose hook is reached separately, through the
        /// "dispose" pipe command.
        /// </summary>
        public virtual void Dispose()
        {
            Stop();
        }

        #endregion

        #region Abstract/Virtual Methods

        /// <summary>
        /// 获取异步命令相关的Dispatcher。
        /// </summary>
        protected virtual Dispatcher GetDispatcherForCommand(ServerCommandId id)
        {
            // Null makes Invoke and BeginInvoke call the hook directly on the thread-pool thread
            // that is handling the pipe request.
            return null;
        }

        /// <summary>
        /// A null result reaches the client as "Error" through MessageBoxResultToString;
        /// MessageBoxResult.None reaches it as "Timeout".
        /// </summary>
        protected virtual MessageBoxResult? MessageBoxEx(MessageBoxExArg arg)
        {
            return null;
        }

        protected virtual void ShowInDetailsSection(ShowInDetailsSectionArg arg)
        {
        }

        protected virtual MessageBoxResult? MessageComboBox(MessageComboBoxArg arg)
        {
            return null;
        }

        protected virtual void MessageProgress(MessageProgressArg arg)
        {
        }

        protected virtual void MessageToast(MessageToastArg arg)
        {
        }

        protected virtual void OnAppsChanged()
        {
        }

        protected virtual void OnCblChanged()
        {
        }

        protected virtual void OnCloseApplication()
        {
        }

        protected virtual void OnConflictDetectorChanged()
        {
        }

        protected virtual void OnDialSessionTimeout()
        {
        }

        protected virtual void OnDispose()
        {
        }

        protected virtual void OnEventActionsChanged()
        {
        }

        protected virtual void OnVpnStateChanged()
        {
        }

        /// <summary>
        /// The credentials passed in come from GetAccountCredentials, which never passes null.
        /// </summary>
        protected virtual MessageBoxResult? PromptCredentials(AccountCredentials credentials)
        {
            return null;
        }

        /// <summary>
        /// The result goes through BoolToString(Boolean): true becomes "OK" and this default false
        /// becomes "Error".
        /// </summary>
        protected virtual Boolean ShowDial()
        {
            return false;
        }

        /// <summary>
        /// The result goes through BoolToString(Boolean?): true gives "True", false gives "False",
        /// and this default null gives "Error".
        /// </summary>
        protected virtual Boolean? ShowGenericWindow(GenericWindowArg arg)
        {
            return null;
        }

        protected virtual Boolean ShowHelp()
        {
            return false;
        }

        protected virtual void ShowMainWindow()
        {
        }

        protected virtual void HideMainWindow()
        {
        }

        protected virtual Boolean ShowOptions()
        {
            return false;
        }

        /// <summary>
        /// Converted like ShowGenericWindow, so the default null reaches the client as "Error".
        /// </summary>
        protected virtual Boolean? ShutdownForUpdate()
        {
            return null;
        }

        #endregion

        #region Private: Pipe Server

        private static readonly IAppLog _log = new AppLog("`PresentationServer:", true);

        /// <summary>
        /// Allows as many instances of the same pipe name as the system permits. A connected
        /// instance can then stay busy in the pool while a fresh one listens.
        /// </summary>
        private const Int32 MAX_PIPE_INSTANCE = NamedPipeServerStream.MaxAllowedServerInstances;
        /// <summary>
        /// This is used both as the pipe's input buffer size and as the single read buffer. Because
        /// requests are UTF-16, it holds at most 16,384 characters.
        /// </summary>
        private const Int32 MaxPipeRequestLength = 32 * 1024;
        private const Int32 MaxPipeResponseLength = 32 * 1024;

        private Thread _serverThread;
        /// <summary>
        /// Read by the server loop after each wake-up or sleep; once true, the loop exits at its
        /// next check.
        /// </summary>
        private Boolean _stopThread;

        /// <summary>
        /// Thread-pool entry point. It takes ownership of a connected pipe and always disposes it,
        /// even when reading, executing or writing throws, so each client is served exactly once
        /// per connection.
        /// </summary>
        private void ProcessPipeRequestEntry(Object param)
        {
            _log.Verbose("Entering ProcessPipeRequestEntry");

            NamedPipeServerStream pipeServer = (NamedPipeServerStream)param;
            try
            {
                ProcessPipeRequestFunction(pipeServer);
            }
            catch (Exception ex)
            {
                _log.Error("Failed to process PipeRequestFunction.\r\n{0}", ex);
            }
            finally
            {
                pipeServer.Dispose();
                pipeServer = null;
            }
        }

        /// <summary>
        /// Builds the ACL for every pipe instance. Full control goes to the current account by name
        /// and by owner SID, and read/write goes to the current user SID and to LocalSystem.
        /// </summary>
        private static PipeSecurity InitSecurity()
        {
            PipeSecurity security = new PipeSecurity();
            using (WindowsIdentity wi = WindowsIdentity.GetCurrent())
            {
                string current = wi.Name;
                SecurityIdentifier sid = wi.Owner;
                security.AddAccessRule(new PipeAccessRule(current,
                        PipeAccessRights.FullControl, AccessControlType.Allow));
                security.AddAccessRule(new PipeAccessRule(sid,
                        PipeAccessRights.FullControl, AccessControlType.Allow));

                // Partner client apps connect to the named pipe as this same user
                security.AddAccessRule(new PipeAccessRule(
                                            wi.User,
                                            PipeAccessRights.ReadWrite,
                                            AccessControlType.Allow));
                // Granting access to 'SYSTEM' is needed to work on Windows XP.
                security.AddAccessRule(new PipeAccessRule(
                                            new SecurityIdentifier(
                                                WellKnownSidType.LocalSystemSid, null),
                                            PipeAccessRights.ReadWrite,
                                            AccessControlType.Allow));
            }
            return security;
        }

        private void ProcessPipeRequestFunction(NamedPipeServerStream stream)
        {
            // UnicodeEncoding is UTF-16 little-endian, so clients must send and expect that
            // encoding.
            Encoding encoding = new UnicodeEncoding();

            // The order matters: the reply is written only after the command, including any
            // synchronous UI hook, has finished.
            String command = ReadStreamRequest(stream, encoding);
            String response = ExecuteCommand(command);
            WriteStreamResponse(stream, response, encoding);
        }

        private String ReadStreamRequest(NamedPipeServerStream stream, Encoding encoding)
        {
            Byte[] buffer = new Byte[MaxPipeRequestLength];
            String command;
            try
            {
                // A single Read is taken as the whole request. For example, a client sending
                // "help" writes 8 bytes, byteRead is 8, and the decoded command is "help".
                Int32 byteRead = stream.Read(buffer, 0, buffer.Length);
                command = encoding.GetString(buffer, 0, byteRead);
            }
            finally
            {
                buffer = null;
            }

            return command;
        }

        private void WriteStreamResponse(NamedPipeServerStream stream, String retValue, Encoding encoding)
        {
            // An empty reply from ExecuteCommand produces a zero-length write.
            Byte[] response = encoding.GetBytes(retValue);
            stream.Write(response, 0, response.Length);
        }

        /// <summary>
        /// lastPipeCreated advances only when creation succeeds, so the back-off in ServerThread is
        /// measured from the last instance actually created.
        /// </summary>
        private static NamedPipeServerStream CreateNamedPipeServerStream(ref DateTime lastPipeCreated)
        {
            NamedPipeServerStream stream = CreateNamedPipeServerStream(InitSecurity());
            if (stream != null)
            {
                lastPipeCreated = DateTime.UtcNow;
            }
            return stream;
        }

        private static NamedPipeServerStream CreateNamedPipeServerStream(PipeSecurity security)
        {
            NamedPipeServerStream pipeServer = null;
            try
            {
                // Message mode with InOut direction lets one request and one reply travel on the
                // same connection. The security object built by InitSecurity limits who can open
                // it.
                pipeServer = new NamedPipeServerStream(PresentationServerPipe.Name,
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
                // Failure is logged and reported as null, which ServerThread handles by sleeping
                // and retrying instead of ending the loop.
                _log.Error(ex);
            }

            return pipeServer;
        }

        private void ServerThread()
        {
            // Covers Stop being called before the new thread got to run.
            if (_stopThread) // may stop without really running
            {
                return;
            }

            try
            {
                // Bounds for the wait between failed creation attempts: no less than a quarter
                // second and no more than two minutes.
                TimeSpan minSleep = TimeSpan.FromSeconds(0.25), maxSleep = TimeSpan.FromMinutes(2);
                DateTime lastPipeCreated = DateTime.UtcNow;
                _log.Info("Creating named pipe server stream {0}", PresentationServerPipe.Name);
                NamedPipeServerStream pipeServer = CreateNamedPipeServerStream(ref lastPipeCreated);

                // Loop for all of the pipe instances.
                do
                {
                    if (pipeServer != null)
                    {
                        // Wait for a client to connect
                        IOException ex = null;
                        // Up to five attempts. After an IOException the instance is disconnected
                        // so that it can wait for a client again.
                        for (Int32 i = 0; i < 5; ++i)
                        {
                            ex = null;
                            try
                            {
                                pipeServer.WaitForConnection();
                                break;
                            }
                            catch (IOException e)
                            {
                                ex = e;
                                pipeServer.Disconnect();
                            }
                        }

                        if (ex != null)
                        {
                            _log.Error("pipeServer.WaitForConnection() threw {0} 5 times in a row.\nException : {1}", ex.Message, ex);
                        }

                        // Checked right after a connection arrives, so the wake-up connection from
                        // Stop ends the loop instead of being handed to the pool as a request.
                        if (_stopThread) // time to bail out
                        {
                            break;
                        }

                        // The next listening instance is created before the connected one is
                        // handed off, so a new client can connect while this request is still
                        // being processed.
                        NamedPipeServerStream oldPipe = pipeServer;
                        _log.Verbose("Re-creating named pipe server stream {0}", PresentationServerPipe.Name);
                        pipeServer = CreateNamedPipeServerStream(ref lastPipeCreated);
                        // If the re-creation above returned null, the next iteration takes the
                        // sleep-and-retry branch while the pool still serves oldPipe.
                        ManagedThreadPool.QueueUserWorkItem(ProcessPipeRequestEntry, oldPipe);
                    }
                    else
                    {
                        // We get null and do not want to immediately create a new one as this
                        // might lead to looking a lot while CPU resources are low (stalled
                        // but in fact stuck) or show flashing processes on screen.
                        // Therefore we sleep a bit and create a new pipe as soon as the Grace Period
                        // is elapsed.
                        TimeSpan delay = lastPipeCreated - DateTime.UtcNow;
                        // The delay is clamped to the range 0.25 s to 2 min. For example, if the
                        // last successful creation was 10 s ago, the delay is -10 s, which is
                        // below minSleep, so the thread sleeps 0.25 s.
                        Thread.Sleep(delay < minSleep ? minSleep : delay > maxSleep ? maxSleep : delay);

                        if (_stopThread) // time to bail out
                        {
                            break;
                        }

                        _log.Info("Re-Attempting to Create named pipe server stream {0}", PresentationServerPipe.Name);
                        pipeServer = CreateNamedPipeServerStream(ref lastPipeCreated);
                    }
                } while (!_stopThread);
            }
            catch (Exception ex)
            {
                // Any unexpected exception ends the server thread after being logged; the loop is
                // not restarted.
                _log.Error(ex);
            }
        }

        #endregion

        #region Private: Message Handler

        /// <summary>
        /// Returns the reply text for one request: a hook result, "Error" for an unknown command,
        /// or an empty string for empty input, for fire-and-forget commands, or when an exception
        /// is caught here.
        /// </summary>
        public String ExecuteCommand(String command)
        {
            String retStr = null;
            try
            {
                // The request is parsed like a command line. argv[0] selects the command without
                // regard to case, and the rest are that command's arguments.
                String[] argv = CommandLineParser.ParseToArray(command, false);
                if (argv.Length > 0)
                {
                    switch (argv[0].ToLowerInvariant())
                    {
                        case "showindetailssection":
                            ExecShowInDetailsSection(argv);
                            break;
                        case "messagebox":
                            retStr = ExecMessageBox(argv);
                            break;
                        case "messageboxex":
                            retStr = ExecMessageBoxEX(argv);
                            break;
                        case "messagecombobox":
                            retStr = ExecMessageComboBox(argv);
                            break;
                        case "messagetoast":
                            ExecMessageToast(argv);
                            break;
                        case "messagetoastex":
                            ExecMessageToastEx(argv);
                            break;
                        case "genericdialog":
                            retStr = ExecShowGenericWindow(argv);
                            break;
                        case "credentials":
                        case "credentialsdialog":
                            retStr = ExecPromptCredentials(argv);
                            break;
                        case "progressdialog":
                            ExecMessageProgress(argv);
                            break;
                        case "showmainwindow":
                            // Queued rather than awaited, so the client gets an empty reply at
                            // once whenever a Dispatcher is provided for this id.
                            BeginInvoke(ShowMainWindow, ServerCommandId.ShowMainWindow);
                            break;
                        case "hidemainwindow":
                            BeginInvoke(HideMainWindow, ServerCommandId.HideMainWindow);
                            break;
                        case "shutdownforupdate":
                            retStr = ExecShutdownForUpdate(argv); 
                            break;
                        case "help":
                            retStr = ExecShowHelp(argv); 
                            break;
                        case "dialup":
                            retStr = ExecShowDial(argv);
                            break;
                        case "options":
                            retStr = ExecShowOptions(argv);
                            break;
                        case "closeapplication":
                            BeginInvoke(OnCloseApplication, ServerCommandId.OnCloseApplication);
                            break;
                        case "dispose":
                            BeginInvoke(OnDispose, ServerCommandId.OnDispose);
                            break;
                        // Events
                        case "appschanged":
                            BeginInvoke(OnAppsChanged, ServerCommandId.OnAppsChanged);
                            break;
                        case "cblchanged":
                            BeginInvoke(OnCblChanged, ServerCommandId.OnCblChanged);
                            break;
                        case "conflictdetectorchanged":
                            BeginInvoke(OnConflictDetectorChanged, ServerCommandId.OnConflictDetectorChanged);
                            break;
                        case "dialsessiontimeout":
                            BeginInvoke(OnDialSessionTimeout, ServerCommandId.OnDialSessionTimeout);
                            break;
                        case "eventactionschanged":
                            BeginInvoke(OnEventActionsChanged, ServerCommandId.OnEventActionsChanged);
                            break;
                        case "vpnstatechanged":
                            BeginInvoke(OnVpnStateChanged, ServerCommandId.OnVpnStateChanged);
                            break;
                        default:
                            // Unrecognized names return "Error", while an empty request falls
                            // through with null and becomes an empty string below.
                            retStr = "Error";
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            // Null from any branch becomes an empty string, so the pipe always receives a string.
            return retStr ?? String.Empty;
        }

        private void ExecShowInDetailsSection(String[] argv)
        {
            try
            {
                // Fire-and-forget: nothing from the hook reaches the client, and a parse failure
                // is only logged.
                var arg = MessageArg.FromLegacyArgs<ShowInDetailsSectionArg>(argv);
                BeginInvoke(ShowInDetailsSection, ServerCommandId.ShowInDetailsSection, arg);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// The "messagebox" command uses legacy argument parsing but the same hook as
        /// "messageboxex". It has none of the ShowAgain or result-variable handling.
        /// </summary>
        private String ExecMessageBox(String[] argv)
        {
            String retStr = "Error";
            try
            {
                var arg = MessageArg.FromLegacyArgs<MessageBoxExArg>(argv);
                retStr = Invoke(MessageBoxEx, ServerCommandId.MessageBoxEx,
                                MessageBoxResultToString, arg);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return retStr;
        }

        private String ExecMessageBoxEX(String[] argv)
        {
            String retStr = "Error";
            try
            {
                var arg = MessageArg.FromAdvancedArgs<MessageBoxExArg>(argv);
                retStr = Invoke(MessageBoxEx, ServerCommandId.MessageBoxEx,
                                MessageBoxResultToString, arg);

                // With the show-again check, the reply is wrapped in XML. For example, button "OK"
                // with ShowAgainResult null gives
                // <Result><Button>OK</Button><ShowAgain>True</ShowAgain></Result>.
                if (arg.ShowAgainCheck)
                {
                    retStr = String.Format(@"<Result><Button>{0}</Button><ShowAgain>{1}</ShowAgain></Result>"
                                           , retStr, (arg.ShowAgainResult ?? true));
                }

                // Output the return value to the bus variable, if defined.
                if (!String.IsNullOrEmpty(arg.ResultVar))
                {
                    EPCmdProxy.Instance.SetBusVariable(new BusVariable(arg.ResultVar, retStr), true);
                    retStr = String.Empty;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return retStr;
        }

        private String ExecMessageComboBox(String[] argv)
        {
            String retStr = "Error";
            try
            {
                var arg = MessageArg.FromAdvancedArgs<MessageComboBoxArg>(argv);
                retStr = Invoke(MessageComboBox, ServerCommandId.MessageComboBox,
                                MessageBoxResultToString, arg);
                // A selected option overrides the button result only when it is one of the offered
                // options. For example, with Options {"A","B"}, a selection of "B" replies "B",
                // and a selection of "C" keeps the button text.
                if (!String.IsNullOrEmpty(arg.SelectedOption) && arg.Options.Contains(arg.SelectedOption))
                {
                    retStr = arg.SelectedOption;
                }

                // Output the return value to the bus variable, if defined.
                if (!String.IsNullOrEmpty(arg.ResultVar))
                {
                    EPCmdProxy.Instance.SetBusVariable(new BusVariable(arg.ResultVar, retStr), true);
                    retStr = String.Empty;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return retStr;
        }

        private void ExecMessageProgress(String[] argv)
        {
            try
            {
                var arg = MessageArg.FromAdvancedArgs<MessageProgressArg>(argv);
                BeginInvoke(MessageProgress, ServerCommandId.MessageProgress, arg);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private void ExecMessageToast(String[] argv)
        {
            try
            {
                // "messagetoast" and "messagetoastex" reach the same hook and differ only in how
                // the arguments are parsed.
                var arg = MessageArg.FromLegacyArgs<MessageToastArg>(argv);
                BeginInvoke(MessageToast, ServerCommandId.MessageToast, arg);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private void ExecMessageToastEx(String[] argv)
        {
            try
            {
                // Advanced parsing is used here, whereas "messagetoast" uses legacy parsing for
                // the same hook.
                var arg = MessageArg.FromAdvancedArgs<MessageToastArg>(argv);
                BeginInvoke(MessageToast, ServerCommandId.MessageToast, arg);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private String ExecPromptCredentials(String[] argv)
        {
            String retStr = "Error";
            try
            {
                // argv[1] names the bus variable holding the credentials. Without it, no dialog is
                // shown and the reply stays "Error".
                String varName = argv.Length > 1 ? argv[1] : String.Empty;
                if (!String.IsNullOrEmpty(varName))
                {
                    var credential = GetAccountCredentials(varName);
                    retStr = Invoke(PromptCredentials, ServerCommandId.PromptCredentials,
                                    MessageBoxResultToString, credential);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return retStr;
        }

        private String ExecShowDial(String[] argv)
        {
            String retStr = "Error";
            try
            {
                // With a Boolean callback, this resolves to BoolToString(Boolean), so the reply is
                // "OK" or "Error".
                retStr = Invoke(ShowDial, ServerCommandId.ShowDial, BoolToString);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return retStr;
        }

        private String ExecShowGenericWindow(String[] argv)
        {
            String retStr = "Error";
            try
            {
                // The reply is "True", "False" or "Error", because ShowGenericWindow returns
                // Boolean?.
                GenericWindowArg arg = MessageArg.FromLegacyArgs<GenericWindowArg>(argv);
                retStr = Invoke(ShowGenericWindow, ServerCommandId.ShowGenericWindow, BoolToString, arg);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return retStr;
        }

        private String ExecShowHelp(String[] argv)
        {
            String retStr = "Error";
            try
            {
                // Same "OK"/"Error" reply scheme as ExecShowDial.
                retStr = Invoke(ShowHelp, ServerCommandId.ShowHelp, BoolToString);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return retStr;
        }

        private String ExecShowOptions(String[] argv)
        {
            String retStr = "Error";
            try
            {
                retStr = Invoke(ShowOptions, ServerCommandId.ShowOptions, BoolToString);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return retStr;
        }

        private String ExecShutdownForUpdate(String[] argv)
        {
            String retStr = "Error";
            try
            {
                // Boolean? result, so the reply is "True", "False" or "Error" instead of "OK".
                retStr = Invoke(ShutdownForUpdate, ServerCommandId.ShutdownForUpdate, BoolToString);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return retStr;
        }

        #endregion

        #region 封解包:

        /// <summary>
        /// Synchronous call path: the hook runs either through the command's dispatcher or inline,
        /// and its result is converted to the pipe reply before returning.
        /// </summary>
        private String Invoke<T, TResult>(Func<T, TResult> callback, ServerCommandId id, Func<TResult, String> toString, T arg)
        {
            DispatcherEx dispatcher = (DispatcherEx)GetDispatcherForCommand(id);
            var retVal = dispatcher != null ? dispatcher.Invoke(callback, arg) : callback(arg);

            // Every caller shown passes a converter. Without one, a null result would become null
            // here and an empty string in ExecuteCommand.
            if (toString == null)
            {
                return (retVal != null ? retVal.ToString() : null);
            }
            return toString(retVal);
        }

        /// <summary>
        /// Same as the overload above, for hooks that take no argument.
        /// </summary>
        private String Invoke<TResult>(Func<TResult> callback, ServerCommandId id, Func<TResult, String> toString)
        {
            DispatcherEx dispatcher =(DispatcherEx) GetDispatcherForCommand(id);
            var retVal = dispatcher != null ? dispatcher.Invoke(callback) : callback();

            if (toString == null)
            {
                return (retVal != null ? retVal.ToString() : null);
            }
            return toString(retVal);
        }

        /// <summary>
        /// With a dispatcher, the callback is queued and the pipe reply does not wait for it.
        /// Without one, it runs inline and the reply waits until it returns.
        /// </summary>
        private void BeginInvoke<T>(Action<T> callback, ServerCommandId id, T arg)
        {
            Dispatcher dispatcher = GetDispatcherForCommand(id);
            if (dispatcher != null)
            {
                dispatcher.BeginInvoke(callback, arg);
            }
            else
            {
                callback(arg);
            }
        }

        private void BeginInvoke(Action callback, ServerCommandId id)
        {
            Dispatcher dispatcher = GetDispatcherForCommand(id);
            if (dispatcher != null)
            {
                dispatcher.BeginInvoke(callback);
            }
            else
            {
                callback();
            }
        }

        
        /// <summary>
        /// Always returns credentials. If the bus variable is empty or cannot be parsed, a default
        /// object is built with the variable name as the account name and no prompt items defined.
        /// </summary>
        private static AccountCredentials GetAccountCredentials(String variableName)
        {
            AccountCredentials credentials = null;
            String val = EPCmdProxy.Instance.GetBusVariableValue(variableName, true);
            if (!String.IsNullOrEmpty(val))
            {
                credentials = AccountCredentials.FromString(val);
            }

            // Handle invalid, or no value in the provided variable
            if (credentials == null)
            {
                credentials = new AccountCredentials()
                    {
                        AccountName = variableName,
                        PromptItems = EnumCredentialPromptType.NoneDefined,
                        PromptType = EnumCredentialDialogType.InternetCredentials
                    };
            }
            return credentials;
        }

        /// <summary>
        /// Null maps to "Error" and None to "Timeout"; any other value uses the enum name. For
        /// example, MessageBoxResult.Yes gives "Yes".
        /// </summary>
        private static String MessageBoxResultToString(MessageBoxResult? callbackResult)
        {
            //MessageBox禁用了x按钮且超时为空。
            return !callbackResult.HasValue ? "Error"
                : callbackResult.Value == MessageBoxResult.None ? "Timeout"
                : callbackResult.Value.ToString();
        }
        private static String BoolToString(Boolean? callbackResult)
        {
            //因为加了返回值为true，导致大量不是为true的返回有问题。
            //修改为逻辑通过，但大量处理函数中存在bug，只能修改为手动判断。
            const Boolean verify = true;

            // For example, null gives "Error", false gives "False" and true gives "True". The last
            // "Error" branch is only a fallback for the comparison chain.
            return !callbackResult.HasValue ? "Error" 
                : callbackResult.Value == false  ? Boolean.FalseString
                : callbackResult.Value == verify ? Boolean.TrueString
                : "Error";
        }

        private static String BoolToString(Boolean callbackResult)
        {
            //因为加了返回值为true，导致大量不是为true的返回有问题。
            //修改为逻辑通过，但大量处理函数中存在bug，只能修改为手动判断。
            const Boolean verify = true;

            // Only true produces "OK"; false gives "Error", so clients of help, dialup and options
            // cannot tell a declined action from a failure.
            return callbackResult == verify
                ? "OK"
                : "Error";
        }
        #endregion
    }
}
