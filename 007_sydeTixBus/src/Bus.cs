/*
 * Exposes one process-wide bus that owns a BusEngine. When the process is started with "/system"
 * as its first argument, the bus runs in System context and serves SystemBusCommandPipeName to
 * everyone, with the user pipe as its peer. Otherwise it runs in User context, restricted to the
 * same user, with the roles of the two pipes swapped. ApplyPolicy loads BusConfig.xml from the
 * assembly's folder with change monitoring on.
 */
using System;
using System.IO;
using System.Reflection;

namespace sydeTix.Bus
{
    public class Bus : IDisposable
    {
        private const string BUS_POLICY_FILENAME = "BusConfig.xml";

        public const string UserBusCommandPipeName = "IPEFPCPIPE";
        public const string SystemBusCommandPipeName = "IPEFSYSPCPIPE";

        #region "Singleton"

        /// <summary>
        /// volatile keeps other threads from seeing the reference before construction has finished.
        /// </summary>
        private static volatile Bus instance;
        private static readonly object syncRoot = new Object();

        public static Bus Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two racing threads from both constructing it.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new Bus();
                    }
                }

                return instance;
            }
        }
        #endregion

        internal BusEngine Engine;

        internal string AppPath;

        bool Disposing = false;

        private Bus()
        {
            AppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Changes the process-wide current directory to the assembly's folder as a side effect
            // of first access to Instance.
            Directory.SetCurrentDirectory(AppPath);

            bool serviceMode = IsInPlatformService;
            if (serviceMode)
            {
                Engine= new BusEngine(AppPath, sydeTix.Bus.Config.PluginCommandContext.System, SystemBusCommandPipeName, CommandPipeAccessPrivillage.Everyone, UserBusCommandPipeName, sydeTix.Bus.Config.PluginCommandContext.User);
            }
            else
            {
                Engine = new BusEngine(AppPath, sydeTix.Bus.Config.PluginCommandContext.User, UserBusCommandPipeName, CommandPipeAccessPrivillage.SameUser, SystemBusCommandPipeName, sydeTix.Bus.Config.PluginCommandContext.System);
            }
            BusLogger.Instance.Debug(String.Format("Bus is initialized, location: {0}.", AppPath));
        }

        public void Dispose() 
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Bus()
        {
            Dispose(false);
        }
      
        protected virtual void Dispose(bool disposing)
        {
            if (Disposing)
                return;
            Disposing = true;
            // Disposing the engine stops plugins, the pipe server and the worker thread; Engine is
            // null afterwards.
            Engine.Dispose(); Engine = null;
            BusLogger.Instance.Debug("Bus is disposed.");
        }

        public void ApplyPolicy()
        {
            // Always enables monitoring, so edits to BusConfig.xml are applied without a restart.
            Engine.ApplyPolicy(Path.Combine(AppPath, BUS_POLICY_FILENAME), true);
        }

        private bool IsInPlatformService
        {
            get
            {
                // args[0] is the executable, so the mode switch is read from args[1] and compared
                // case-insensitively.
                string[] args = Environment.GetCommandLineArgs();
                if (args.Length < 2)
                    return false;
                else if (string.Compare(args[1], "/system", true) == 0)
                    return true;
                else
                    return false;
            }
        }
    }
}
