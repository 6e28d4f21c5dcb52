/*
 * Hosts the bus engine, which loads a bus policy from XML and starts plugins according to it. The
 * constructor sets up the plugin manager and an idle worker thread. ApplyPolicy then reads the
 * policy file, or the embedded default when the file is missing or fails signature checks. It
 * feeds the plugin filter and security settings to the plugin manager, opens the command pipe
 * server and loads plugins. A file watcher can re-run the same load whenever the policy file
 * changes. SyncRoot serializes policy loads, watcher reloads and the start of disposal.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.Bus.Config;
using sydeTix.Util;
using System.Collections.Generic;

namespace sydeTix.Bus
{
    internal class BusEngine : IDisposable
    {
        private const string EMBEDDED_BUS_CONFIG_FILENAME = "DefaultBusConfig.xml";
        private const string PlUGIN_DIR_NAME = "Plug-ins";
        /// <summary>
        /// Used both as the join limit in Dispose and, divided by 10, as the worker's wait slice:
        /// 30000 / 10 = 3000 ms.
        /// </summary>
        private const int MAX_WORKER_THREAD_TERMINATION_TIMEOUT = 30000;

        /// <summary>
        /// Guards Disposing, ConfigFileWatcher and every policy load, so a watcher-triggered reload
        /// can't overlap an explicit ApplyPolicy or the start of Dispose.
        /// </summary>
        private readonly object SyncRoot = new object();

        private readonly string PipeName;
        private readonly CommandPipeAccessPrivillage PipeAccess;
        
        private string AppPath;

        internal PluginManager PluginManager;

        private EPHelperCommandPipeServer CmdPipeServer;

        private string ConfigFileName;
        private FileSystemWatcher ConfigFileWatcher;
        private sydeTix.Bus.Config.BusConfig Config;

        /// <summary>
        /// Set once in Dispose; the worker thread polls it to know when to exit.
        /// </summary>
        private ManualResetEvent ToStopAllThreads;
        private Thread BusWorkerThread;

        /// <summary>
        /// Set under SyncRoot on the first Dispose call; later calls and pending watcher events see
        /// it and return.
        /// </summary>
        bool Disposing = false;

      
        /// <summary>
        /// The constructor creates the plugin manager for the "Plug-ins" folder under app_path and
        /// starts the worker thread. It loads no plugins and opens no pipe; ApplyPolicy must be
        /// called for that.
        /// </summary>
        public BusEngine(
            string app_path,
            sydeTix.Bus.Config.PluginCommandContext currentContext,
            string pipeName, CommandPipeAccessPrivillage pipeAccess,
            string peerBusPipeName, sydeTix.Bus.Config.PluginCommandContext peerBusContext )
        {
            BusLogger.Instance.Debug("**************** BusEngine initialization *********************");
            BusLogger.Instance.Debug(String.Format("appPath: {0}", app_path));
            BusLogger.Instance.Debug(String.Format("tempPath: {0}", Path.GetTempPath()));
            BusLogger.Instance.Debug(String.Format("ExecutionContext: {0}", currentContext));

            PipeName = pipeName;
            PipeAccess = pipeAccess;

            AppPath = app_path;

            // initialize the plugin manager.
            PluginManager = new PluginManager
                (
                    Path.Combine(AppPath, PlUGIN_DIR_NAME),
                    currentContext,
                    peerBusPipeName, peerBusContext
                );

            // start the BusWorker thread.
            ToStopAllThreads = new ManualResetEvent(false);
            BusWorkerThread = new Thread(new ThreadStart(BusWorkerThreadEntry));
            BusWorkerThread.Name = "Bus Worker Thread";
            BusWorkerThread.Start();

            BusLogger.Instance.Debug("BusEngine initialized.");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~BusEngine()
        {
            Dispose(false);
        }

        /// <summary>
        /// Teardown order: the watcher is stopped under the lock first, so no reload can start.
        /// Then services are unloaded before the pipe server and plugin manager are disposed, and
        /// the worker thread is stopped last.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (SyncRoot)
            {
                if (Disposing)
                    return;
                Disposing = true;

                // Disabling events before Dispose stops further Changed callbacks from queuing a
                // reload during teardown.
                if (ConfigFileWatcher != null)
                {
                    ConfigFileWatcher.EnableRaisingEvents = false;
                    ConfigFileWatcher.Dispose();
                    ConfigFileWatcher = null;
                }
            }

            PluginManager.UnloadAllServices();

            if (CmdPipeServer != null)
            {
                CmdPipeServer.Dispose();
                CmdPipeServer = null;
            }

            PluginManager.Dispose();
            PluginManager = null;

            // The worker checks the event every 3000 ms, so Join normally returns within about 3
            // s; after 30 s a timeout is only logged.
            ToStopAllThreads.Set();
            if (!BusWorkerThread.Join(MAX_WORKER_THREAD_TERMINATION_TIMEOUT))
            {
                PluginHelper.Logger.Error("stopping Bus Worker thread timeout.");
            }
            BusWorkerThread = null;

            BusLogger.Instance.Debug("BusEngine is disposed.");
        }

        /// <exception cref="XmlException">
        /// Thrown when the policy_file is unable to be parsed.
        /// </exception>
        protected void ApplyPolicyInternal(string policy_file)
        {
            TextReader preader = null;
            List<FileStream> fileLocks = null;

            if (File.Exists(policy_file))
            {
                FilePack signer = new FilePack();
                FilePack.Reason reason;
                // Verifies the whole folder holding the policy file. With FileProtection.Lock the
                // verified files stay locked through fileLocks until the finally block, so the
                // file read below is the one that was checked.
                bool valid = signer.VerifyDirectory(Path.GetDirectoryName(policy_file), out reason, FilePack.FileProtection.Lock, out fileLocks);
                if (valid)
                {
                    BusLogger.Instance.Debug("Bus Configuration is validated. ");
                    preader = new StreamReader(policy_file);
                }
                else
                {
                    BusLogger.Instance.Debug("Warning: Bus Configuration signature is invalid, file: " + policy_file);
                }
            }
            else
            {
                BusLogger.Instance.Error("Bus Configuration File does not exist at: " + policy_file);
            }

            // Reached when the file is missing or its signature fails: the embedded
            // "sydeTix.Bus.DefaultBusConfig.xml" is used instead.
            if (preader == null)
            {
            	// use default policy, installed with this assembly.
                BusLogger.Instance.Debug("Load default Bus Configuration.");
                string myName = Assembly.GetExecutingAssembly().GetName().Name;
                string[] resNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                Stream sxml = Assembly.GetExecutingAssembly().GetManifestResourceStream("sydeTix.Bus."+ EMBEDDED_BUS_CONFIG_FILENAME);
                preader = new StreamReader(sxml);
            }
            
            // Deserialization errors propagate to the caller, and Config is left unchanged in that
            // case.
            try
            {
                // if parsing file/resource failed, XmlException will be raised.
                XmlSerializer mySerializer = new XmlSerializer(typeof(sydeTix.Bus.Config.BusConfig));
                Config = (sydeTix.Bus.Config.BusConfig)mySerializer.Deserialize(preader);
            }
            finally
            {
                // Runs whether or not parsing succeeded: the reader is closed and any file locks
                // taken during verification are released.
                preader.Close(); preader = null;

                if (fileLocks != null)
                {
                    FilePack.UnlockAndClearFileList(ref fileLocks);
                    fileLocks = null;
                }
            }
            
            
            // With no Load elements the array stays null. The filter and security settings are
            // then not touched, and the plugin manager keeps whatever it had before. Example:
            // entries Plugin="A" and Plugin="B" give the filter ["A", "B"].
            if (Config.Load != null)
            {
                string[] filter = new string[Config.Load.Length];
                int count = 0;
                foreach (BusConfigLoad load in Config.Load)
                {
                    filter[count++] = load.Plugin;
                }

                PluginManager.SetFilter(filter);
                PluginManager.SetSecurity(Config.Security);
            }

			// The pipe server is created only on the first successful load; later reloads reuse
			// it.
			if( CmdPipeServer == null)
				CmdPipeServer = new EPHelperCommandPipeServer(PipeName,PipeAccess);

            // Runs after SetFilter and SetSecurity, so plugins are loaded under the settings just
            // read.
            PluginManager.LoadPlugins();

            // Remembered so the watcher handler can reload the same path.
            ConfigFileName = policy_file;

            OSUtil.TrimWorkingSet();
        }


        /// <summary>
        /// Loads the policy while holding SyncRoot, then turns file monitoring on or off. With
        /// monitor_changes true, a change to the file later triggers ConfigFileWatcher_Changed.
        /// </summary>
        public void ApplyPolicy(string policy_file, bool monitor_changes)
        {
            lock (SyncRoot)
            {
                ApplyPolicyInternal(policy_file);

                if (!monitor_changes)
                {
                    if (ConfigFileWatcher != null)
                    {
                        ConfigFileWatcher.EnableRaisingEvents = false;
                        ConfigFileWatcher = null;
                    }
                }
                else
                {
                    // Watches the policy file's folder, narrowed by Filter to that one file name.
                    ConfigFileWatcher = new FileSystemWatcher(Path.GetDirectoryName(policy_file));
                    ConfigFileWatcher.Filter = Path.GetFileName(policy_file);
                    ConfigFileWatcher.Changed += new FileSystemEventHandler(ConfigFileWatcher_Changed);
                    ConfigFileWatcher.EnableRaisingEvents=true;
                }
            }
        }

        /// <summary>
        /// Runs on a watcher thread. Taking SyncRoot and checking Disposing and PluginManager keeps
        /// a late event from reloading into a disposed engine.
        /// </summary>
        private void ConfigFileWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            BusLogger.Instance.Debug("config file event: changed.");
            lock (SyncRoot)
            {
                if (Disposing || PluginManager == null)
                    return;
                ApplyPolicyInternal(ConfigFileName);
            }
        }

        private void BusWorkerThreadEntry()
        {
            BusLogger.Instance.Debug(String.Format("BusEngine: thread [{0}] entrance", Thread.CurrentThread.Name));
            BusWorkerThreadThreadFunction();
            BusLogger.Instance.Debug(String.Format("BusEngine: thread [{0}] exit", Thread.CurrentThread.Name));
        }

        private void BusWorkerThreadThreadFunction()
        {
            if (ToStopAllThreads.WaitOne(0,false))
                return;

            // Sleeps in 3000 ms slices until ToStopAllThreads is set, then returns.
            while (!ToStopAllThreads.WaitOne(MAX_WORKER_THREAD_TERMINATION_TIMEOUT/10, false))
			{
			}
		}
    }
	
    class BusException : Exception
    {
        public BusException()
            : base() { }
    }
}
