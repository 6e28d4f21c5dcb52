/*
 * Serves plugin commands over a message-mode named pipe. The constructor starts a dedicated
 * background thread that accepts one client at a time, opens a fresh pipe instance for the next
 * client at once, and hands the connected stream to the thread pool. Each pool work item reads one
 * UTF-16 request and runs it through the plugin manager while it is listed as pending. It then
 * writes back the return code and output and logs the timing, with sensitive commands masked. The
 * pending list and the work-item counter feed DumpAll, which Dispose and the thread's failure
 * handler write to the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO.Pipes;



namespace sydeTix.Bus
{
    internal class EPHelperCommandPipeServer
    {
        readonly object SyncRoot = new object();

        private const int MAX_THREAD_TERMINATION_TIMEOUT = 30000;  // 30 seconds max for thread termination.
        /// <summary>
        /// Passed as maxNumberOfServerInstances; -1 lets any number of instances of this pipe name
        /// exist at once.
        /// </summary>
        private const int MAX_PIPE_INSTANCE = -1; // -1 for max unlimited
        /// <summary>
        /// Set by Dispose; the accept loop checks it each time a connection wait returns.
        /// </summary>
        private bool ToStopAllThreads;

        private Thread ServerThread;

        /// <summary>
        /// Holds the text of every request now executing, for diagnostics only. Duplicates are
        /// allowed, and each Remove takes out one of them.
        /// </summary>
        private List<string> PendingCommandList = new List<string>(64);
        /// <summary>
        /// Read buffers are 32 KB, the same size as the pipe buffers set below.
        /// </summary>
        private ByteArrayPool BufferPool = new ByteArrayPool(32 * 1024, 2);

        /// <summary>
        /// Incremented once per request read and wraps to 0 past uint.MaxValue; the log uses it as
        /// the request number.
        /// </summary>
        public uint CommandExecutedNumber { get; private set; }

        private bool isListening;

        readonly string CommandPipeName;
        readonly CommandPipeAccessPrivillage AllowedClient;

        /// <summary>
        /// The listening thread starts here, so the pipe may accept clients before the constructor
        /// returns.
        /// </summary>
        public EPHelperCommandPipeServer(string pipeName, CommandPipeAccessPrivillage allowedClient)
        {
            this.CommandPipeName = pipeName;
            this.AllowedClient = allowedClient;
            ToStopAllThreads = false;

            ServerThread = new Thread(this.ServerThreadEntry);
            ServerThread.Name = "EPHelper Command Server Thread";
            ServerThread.Start();

            BusLogger.Instance.Debug("EPHelperCommandPipeServer initialized.");
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~EPHelperCommandPipeServer()
        {
           Dispose(false);
        }

        /// <summary>
        /// Only signals and logs; the stop flag takes effect when the server thread's current wait
        /// for a connection returns.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Disposing)
                return;

            ToStopAllThreads = true;

            BusLogger.Instance.Debug(DumpAll());

            BusLogger.Instance.Debug(string.Format("pipe server thread is listening: {0}", isListening));

            BusLogger.Instance.Debug("EPHelperCommandPipeServer is disposed.");
        }



        private bool Disposing;
        private void ServerThreadEntry()
        {
            BusLogger.Instance.Debug(string.Format("EPHelperCommandPipeServer: thread [{0}] entrance", Thread.CurrentThread.Name));
            // As a background thread it does not keep the process alive while it is blocked
            // waiting for a client.
            Thread.CurrentThread.IsBackground = true;
            try
            {

                this.ServerThreadFunction();
            }
            catch (Exception ex) when (ex is PlatformNotSupportedException || ex is NotImplementedException)
            {
                // No message-mode pipes or pipe ACLs here (Mono): the bus runs without its command pipe.
                BusLogger.Instance.Error("Command pipe is not available on this platform: " + ex.Message);
                return;
            }
            catch (Exception ex)
            {
                BusLogger.Instance.Debug("Server thread failed, exception: " + ex.ToString());
                BusLogger.Instance.Debug("Dump data: \r\n" + DumpAll());
                // Rethrowing leaves the exception unhandled on this dedicated thread, after the
                // pending commands have been logged.
                throw;
            }

            BusLogger.Instance.Debug(string.Format("EPHelperCommandPipeServer: thread [{0}] exit", Thread.CurrentThread.Name));
        }


        /// <summary>
        /// main thread function
        /// </summary>
        private void ServerThreadFunction()
        {
            if (ToStopAllThreads)
                return;

            PipeSecurity ps = null;
            // Only the Everyone setting builds an explicit ACL; otherwise ps stays null and the
            // pipe gets the default security.
            if (this.AllowedClient == CommandPipeAccessPrivillage.Everyone)
            {
                BusLogger.Instance.Debug("Pipe access set to everyone");
                ps = new PipeSecurity();
                ps.AddAccessRule(new PipeAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null), PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
                ps.AddAccessRule(new PipeAccessRule(new System.Security.Principal.SecurityIdentifier("S-1-5-2"), PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Deny)); //Deny Network

                // Full control for the running account and its owner SID keeps this process able
                // to create further instances of a pipe that carries this ACL.
                string name = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                var owner = System.Security.Principal.WindowsIdentity.GetCurrent().Owner;
                ps.AddAccessRule(new PipeAccessRule(name, PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                ps.AddAccessRule(new PipeAccessRule(owner, PipeAccessRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
            }

            uint count = 0;
            // The first instance is created before the loop; each pass waits on it, then replaces
            // it with a new one.
            NamedPipeServerStream pipeServer = new NamedPipeServerStream(CommandPipeName, PipeDirection.InOut, MAX_PIPE_INSTANCE, PipeTransmissionMode.Message,
                PipeOptions.WriteThrough, 32 * 1024, 32 * 1024, ps);
            do
            {
                count++;
                this.isListening = true;

                // Blocks until a client connects; the stop flag is seen only after this returns.
                pipeServer.WaitForConnection();
                this.isListening = false;
                if (this.ToStopAllThreads)
                {
                    return;
                }

                NamedPipeServerStream ConnectedPipeStream = pipeServer;
                // A new instance opens before the connected one is handed off, so the next client
                // can connect while this request runs.
                pipeServer = new NamedPipeServerStream(CommandPipeName, PipeDirection.InOut, MAX_PIPE_INSTANCE, PipeTransmissionMode.Message,
                    PipeOptions.WriteThrough, 32 * 1024, 32 * 1024, ps);

                // From here the pool work item owns the connected stream and disposes it.
                ThreadPool.QueueUserWorkItem(this.ProcessPipeRequestEntry, ConnectedPipeStream);
            }
            while (!this.ToStopAllThreads);
        }

        private string DumpAll()
        {
            var sb = new StringBuilder();

            sb.AppendLine("==== EpCMD server ===");
            sb.AppendLine("Work item count: " + QueuedWorkItemCount);

            // Locking the list itself matches the lock taken around Add and Remove during request
            // handling.
            lock (this.PendingCommandList)
            {
                sb.AppendLine("Pending command count: " + this.PendingCommandList.Count);
                for (int i = 0; i < this.PendingCommandList.Count; i++)
                {
                    sb.AppendLine(string.Format(" [{0}] {1}", i, this.PendingCommandList[i]));
                }
            }
            return sb.ToString();
        }

        private int QueuedWorkItemCount;
        private void ProcessPipeRequestEntry(Object param)
        {
            // Counts work items in progress; the finally block below decrements it whatever the
            // outcome.
            Interlocked.Increment(ref this.QueuedWorkItemCount);

            NamedPipeServerStream stream = (NamedPipeServerStream)param;
            try
            {
                ProcessPipeRequestFunction(stream);
            }
            catch (Exception ex)
            {
                // Exceptions other than CommandNotFoundException end up here and end the request
                // without a reply.
                BusLogger.Instance.Error("Failed to process PipeRequestFunction.\r\n" + ex.ToString());
            }
            finally
            {
                // Disposing closes the client's connection, whether or not a reply was written.
                stream.Dispose();
                stream = null;
                Interlocked.Decrement(ref this.QueuedWorkItemCount);
            }
        }

        private void ProcessPipeRequestFunction(NamedPipeServerStream stream)
        {


            try
            {
                long Begin = DateTime.Now.Ticks;
                var encoding = System.Text.Encoding.Unicode;


                bool bLog = true;
                string full_command;
                var readBuffer = this.BufferPool.Allocate();
                int readed;
                try
                {
                    // A single Read is made; in message mode it returns at most one message, up to
                    // the 32 KB buffer.
                    readed = stream.Read(readBuffer, 0, readBuffer.Length);
                    full_command = encoding.GetString(readBuffer, 0, readed);
                    // A request containing this marker has its command text fully masked in the
                    // completion log below.
                    if (full_command.ToLower().Contains("/donotlog"))
                    {
                        bLog = false;
                        full_command = full_command.Replace("/donotlog", "");
                    }
                }
                finally
                {
                    // The buffer goes back to the pool before execution, so it is not held during
                    // a long-running command.
                    BufferPool.Free(readBuffer);
                    readBuffer = null;
                }
                long t1 = DateTime.Now.Ticks;

                unchecked
                {
                    // unchecked lets the counter wrap instead of throwing in a checked build.
                    ++this.CommandExecutedNumber;
                }
                int ret = 0;
                StringBuilder output_str = new StringBuilder();


                try
                {
                    lock (this.PendingCommandList)
                    {
                        this.PendingCommandList.Add(full_command);
                    }
                    // The request stays in the pending list until execution ends or throws, so
                    // DumpAll shows it while it runs.
                    ret = this.ExecuteCommand(full_command, ref output_str);
                }
                finally
                {
                    lock (this.PendingCommandList)
                    {
                        this.PendingCommandList.Remove(full_command);
                    }
                }
                long t2 = DateTime.Now.Ticks;
                // The reply is the return code, a newline, then the output; for example, ret 0 and
                // output "ok" give "0\nok", sent as UTF-16 like the request.
                output_str.Insert(0, ret.ToString() + '\n');

                string msg = output_str.ToString();
                var outputBuffer = encoding.GetBytes(msg);
                stream.Write(outputBuffer, 0, outputBuffer.Length);
                long End = DateTime.Now.Ticks;
                // 保存原始命令串用于日志输出, 原始命令中的密码参数不能直接出现在记过日志文件中。
                string cmd_for_log = full_command;
                // Only "var /set" requests whose text mentions password or pwd are fully masked;
                // other var sets are logged as sent.
                if (full_command.StartsWith("var /set ", StringComparison.OrdinalIgnoreCase))
                {
                    string tmp = full_command.ToLower();
                    if (tmp.Contains("password") || tmp.Contains("pwd"))
                        cmd_for_log = "******************";
                }

                bool bDisplayCmdResult = true;
                // Results of "var /get" requests are never logged; the completion log line is
                // skipped entirely.
                if (full_command.StartsWith("var /get ", StringComparison.OrdinalIgnoreCase))
                {
                    bDisplayCmdResult = false;
                }
                if (full_command.StartsWith("sydeTix.AccountManager.SetUserCredential", StringComparison.OrdinalIgnoreCase))
                {
                    cmd_for_log = "sydeTix.AccountManager.SetUserCredential ******************";
                }
                else if (full_command.StartsWith("sydeTix.BrowserAssistantPlugin.GetWebAutoLogonConfig", StringComparison.OrdinalIgnoreCase))
                {
                    cmd_for_log = "sydeTix.BrowserAssistantPlugin.GetWebAutoLogonConfig ******************";
                }
                // The marker overrides every masking choice made above.
                if (!bLog)
                {
                    cmd_for_log = "******************";
                }
                if (bDisplayCmdResult)
                {
                    // Ticks are 100 ns, so dividing by 10000 gives milliseconds. The first figure
                    // covers execution only; the second spans the request read through the reply
                    // write.
                    BusLogger.Instance.Debug(string.Format("CMD[{0}] execution completed, took [{1}][{2}] ms, ret: {3}, content: {4}", this.CommandExecutedNumber
                        , ((t2 - t1) / 10000), ((End - Begin) / 10000), ret, cmd_for_log));
                }


            }
            catch (CommandNotFoundException ex)
            {
                // No reply is written here, so the client sees the pipe close without a return
                // code.
                BusLogger.Instance.Error(string.Format("EPCommand [{0}] is unknown, the request will be skipped. Full command: {1}", ex.CommandName, ex.FullCommand));
            }


        }
        private int ExecuteCommand(string full_command, ref StringBuilder outputstr)
        {
            // Every request, including the var commands, is resolved and run by the bus's plugin
            // manager.
            IPluginManagerForHelper pluginMgr = PluginHelper.PluginManager;

            return pluginMgr.ExecuteCommand(full_command, ref outputstr);
        }
    }
}
