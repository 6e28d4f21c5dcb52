using System;
using System.IO;
using System.Reflection;
using sydeTix.Bus.Config;

namespace sydeTix.Bus
{
    /// <summary>
    /// A plug-in service: each RunDLL class is created when the plug-in loads (public constructor)
    /// and disposed when it unloads; each RunCLI line is started once, without waiting.
    /// </summary>
    public class Service : IDisposable
    {
        private readonly PluginService ConfigService;
        private readonly string WorkDirectory;
        private object[] Instances = new object[0];

        /// <summary>"&lt;plugin id&gt;.&lt;service name&gt;"</summary>
        public readonly string Name;
        public readonly string ConfigName;
        public readonly string PluginId;
        public readonly int Priority;

        public Service(PluginService configService, string plugin_id, string work_directory)
        {
            ConfigService = configService;
            PluginId = plugin_id;
            WorkDirectory = work_directory;
            ConfigName = configService.Name;
            Name = plugin_id + '.' + configService.Name;
            Priority = configService.Priority;
        }

        /// <summary>
        /// Returns false, after logging, when a class cannot be created.
        /// </summary>
        internal bool Start()
        {
            BusLogger.Instance.Debug(String.Format("Starting service {0} (priority {1}).", Name, Priority));
            try
            {
                if (ConfigService.RunCLI != null)
                {
                    foreach (string cli in ConfigService.RunCLI)
                    {
                        int pid; bool exited; int exitCode;
                        string line = cli.Trim().Replace(Command.PLUGIN_DIR_MARCO, WorkDirectory);
                        LaunchInDiffSess.CreateProcessAsCurrentUser(line, WorkDirectory, false, -1, out pid, out exited, out exitCode);
                    }
                }
                if (ConfigService.RunDLL != null)
                {
                    Instances = new object[ConfigService.RunDLL.Length];
                    for (int i = 0; i < Instances.Length; i++)
                    {
                        // Filled in one by one, so Dispose also ends the ones created before a failure.
                        PluginServiceRunDLL runDLL = ConfigService.RunDLL[i];
                        Assembly assembly = AssemblyLoader.LoadFile(Path.Combine(WorkDirectory, runDLL.File));
                        Instances[i] = Activator.CreateInstance(assembly.GetType(runDLL.Class, true));
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                BusLogger.Instance.Error(String.Format("Failed to start service {0}.\r\n{1}", Name, ex));
                return false;
            }
        }

        public void Dispose()
        {
            for (int i = Instances.Length - 1; i >= 0; i--)
            {
                var disposable = Instances[i] as IDisposable;
                if (disposable == null)
                    continue;
                try
                {
                    disposable.Dispose();
                }
                catch (Exception ex)
                {
                    BusLogger.Instance.Error(String.Format("Failed to stop service {0}.\r\n{1}", Name, ex));
                }
            }
            Instances = new object[0];
            BusLogger.Instance.Debug("Service stopped: " + Name);
        }
    }
}
