using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using sydeTix.Bus.Config;
using sydeTix.Util;

namespace sydeTix.Bus
{
    /// <summary>
    /// What plug-in commands (System.ListAllCommands, message handlers, PowerString) may call on
    /// the bus.
    /// </summary>
    public interface IPluginManagerForHelper
    {
        /// <exception cref="CommandNotFoundException">The first token names no loaded command.</exception>
        int ExecuteCommand(string full_command, ref StringBuilder outputstr);
        Command[] GetCommands();
        Service[] GetServices();
    }

    /// <summary>
    /// Loads the plug-ins the policy names from "Plug-ins\&lt;id&gt;\plugin.xml", holds their
    /// commands and services, and runs commands for the pipe server and for other plug-ins.
    /// </summary>
    internal class PluginManager : IPluginManagerForHelper, IDisposable
    {
        private const string PLUGIN_MANIFEST_FILENAME = "plugin.xml";

        private readonly object SyncRoot = new object();

        private readonly string PluginDirectory;
        private readonly PluginCommandContext CurrentContext;
        private readonly string PeerBusPipeName;
        private readonly PluginCommandContext PeerBusContext;

        private string[] Filter = new string[0];
        private BusConfigSecurity Security;

        // Keyed by Command.Id ("<plugin id>.<name>", lower case); Commands keeps the load order.
        private Dictionary<string, Command> CommandDict = new Dictionary<string, Command>();
        private List<Command> Commands = new List<Command>();
        // Services in creation order; they are disposed in reverse order.
        private List<Service> Services = new List<Service>();

        public PluginManager(string plugin_directory, PluginCommandContext currentContext, string peerBusPipeName, PluginCommandContext peerBusContext)
        {
            PluginDirectory = plugin_directory;
            CurrentContext = currentContext;
            PeerBusPipeName = peerBusPipeName;
            PeerBusContext = peerBusContext;
        }

        /// <summary>
        /// Plug-in ids to load, from the policy's Load elements.
        /// </summary>
        public void SetFilter(string[] filter)
        {
            lock (SyncRoot)
            {
                Filter = filter ?? new string[0];
            }
        }

        public void SetSecurity(BusConfigSecurity security)
        {
            lock (SyncRoot)
            {
                Security = security;
            }
        }

        /// <summary>
        /// Rebuilds the command table from the plug-ins in the filter, creates the services of this
        /// bus's context that are not running yet (highest Priority first) and disposes the services
        /// of plug-ins no longer in the filter. A plug-in that cannot be read is logged and skipped.
        /// </summary>
        public void LoadPlugins()
        {
            lock (SyncRoot)
            {
                var commandDict = new Dictionary<string, Command>();
                var commands = new List<Command>();
                var newServices = new List<Service>();
                var loadedIds = new List<string>();

                foreach (string pluginId in Filter)
                {
                    Plugin plugin = ReadPlugin(pluginId);
                    if (plugin == null)
                        continue;
                    loadedIds.Add(pluginId);
                    string workDirectory = Path.Combine(PluginDirectory, pluginId);

                    if (plugin.Command != null)
                    {
                        foreach (PluginCommand configCommand in plugin.Command)
                        {
                            var command = new Command(configCommand, pluginId, workDirectory);
                            if (commandDict.ContainsKey(command.Id))
                            {
                                BusLogger.Instance.Error("Duplicate command skipped: " + command.FullName);
                                continue;
                            }
                            commandDict[command.Id] = command;
                            commands.Add(command);
                        }
                    }

                    if (plugin.Service != null)
                    {
                        foreach (PluginService configService in plugin.Service)
                        {
                            if (configService.Context != CurrentContext)
                                continue;
                            if (Services.Exists(s => s.PluginId == pluginId && s.ConfigName == configService.Name))
                                continue;
                            newServices.Add(new Service(configService, pluginId, workDirectory));
                        }
                    }
                }

                CommandDict = commandDict;
                Commands = commands;

                // Services of plug-ins that left the filter go first, newest first.
                for (int i = Services.Count - 1; i >= 0; i--)
                {
                    if (!loadedIds.Contains(Services[i].PluginId))
                    {
                        Services[i].Dispose();
                        Services.RemoveAt(i);
                    }
                }

                // Stable sort: equal priorities keep their manifest order.
                var ordered = new List<Service>();
                foreach (Service service in newServices)
                {
                    int at = ordered.FindIndex(s => s.Priority < service.Priority);
                    ordered.Insert(at < 0 ? ordered.Count : at, service);
                }
                foreach (Service service in ordered)
                {
                    if (service.Start())
                        Services.Add(service);
                    else
                        service.Dispose();
                }

                BusLogger.Instance.Debug(String.Format("Plug-ins loaded: {0} plug-in(s), {1} command(s), {2} service(s).", loadedIds.Count, Commands.Count, Services.Count));
            }
        }

        private Plugin ReadPlugin(string pluginId)
        {
            string pluginDir = Path.Combine(PluginDirectory, pluginId);
            string manifest = Path.Combine(pluginDir, PLUGIN_MANIFEST_FILENAME);
            if (!File.Exists(manifest))
            {
                BusLogger.Instance.Error("Plug-in manifest does not exist: " + manifest);
                return null;
            }

            FilePack.Reason reason;
            List<FileStream> fileLocks;
            if (!new FilePack().VerifyDirectory(pluginDir, out reason, FilePack.FileProtection.None, out fileLocks))
            {
                if (Security != null && Security.UnsignedPluginActionSpecified && Security.UnsignedPluginAction == BusConfigSecurityUnsignedPluginAction.Deny)
                {
                    BusLogger.Instance.Error(String.Format("Plug-in {0} is not signed ({1}), it is not loaded.", pluginId, reason));
                    return null;
                }
                BusLogger.Instance.Warning(String.Format("Plug-in {0} is not signed ({1}), loading it anyway.", pluginId, reason));
            }

            try
            {
                using (TextReader reader = new StreamReader(manifest))
                {
                    Plugin plugin = (Plugin)new XmlSerializer(typeof(Plugin)).Deserialize(reader);
                    BusLogger.Instance.Debug(String.Format("Plug-in read: {0} ({1} {2})", pluginId, plugin.Name, plugin.Version));
                    return plugin;
                }
            }
            catch (InvalidOperationException ex)
            {
                BusLogger.Instance.Error("Failed to read plug-in manifest " + manifest + "\r\n" + ex);
                return null;
            }
        }

        /// <summary>
        /// Services are disposed newest first.
        /// </summary>
        public void UnloadAllServices()
        {
            lock (SyncRoot)
            {
                for (int i = Services.Count - 1; i >= 0; i--)
                {
                    Services[i].Dispose();
                }
                Services.Clear();
            }
        }

        /// <summary>
        /// The first token of full_command names the command, by full name ("System.Var") or by
        /// its name alone ("var"); the rest, without surrounding blanks, is its parameter (so a
        /// handler registered with /m gets just the message name when the message has no
        /// parameter). A command of the peer bus's context is sent to the peer bus's pipe.
        /// </summary>
        public int ExecuteCommand(string full_command, ref StringBuilder outputstr)
        {
            string trimmed = full_command.TrimStart();
            int split = trimmed.IndexOfAny(new char[] { ' ', '\t', '\r', '\n' });
            string name = split < 0 ? trimmed : trimmed.Substring(0, split);
            string parameter = split < 0 ? string.Empty : trimmed.Substring(split + 1).Trim();

            Command command = FindCommand(name.ToLower());
            if (command == null)
                throw new CommandNotFoundException("Command not found: " + name, name, full_command);

            if (command.RequiredContext == CurrentContext)
                return command.Execute(parameter, ref outputstr, CurrentContext);

            if (command.RequiredContext == PeerBusContext)
            {
                outputstr.Length = 0;
                var client = new EPHelperCommandPipeClient(PeerBusPipeName);
                return client.ExecuteCommand(full_command, ref outputstr, EPHelperCommandPipeClient.CommandPipeDefaultTimeout);
            }

            return command.Execute(parameter, ref outputstr, CurrentContext);
        }

        private Command FindCommand(string id)
        {
            lock (SyncRoot)
            {
                Command command;
                if (CommandDict.TryGetValue(id, out command))
                    return command;
                return Commands.Find(c => c.Name.ToLower() == id);
            }
        }

        public Command[] GetCommands()
        {
            lock (SyncRoot)
            {
                return Commands.ToArray();
            }
        }

        public Service[] GetServices()
        {
            lock (SyncRoot)
            {
                return Services.ToArray();
            }
        }

        public void Dispose()
        {
            UnloadAllServices();
            lock (SyncRoot)
            {
                CommandDict.Clear();
                Commands.Clear();
            }
        }
    }
}
