/*
 * Wraps one configured plugin command and runs it, either by launching command lines or by calling
 * a public static method in a plugin assembly. The constructor builds the command's identity from
 * the config entry and the plugin id. Execute checks the caller's context, then runs each
 * configured command line and then each DLL entry in order, and returns the code of the last one
 * run. Command lines get their macros substituted before launch. Failures on either path are
 * logged and returned as -3800 rather than thrown.
 */
using System;
using System.Text;


using System.Reflection;
using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;

using sydeTix.Bus.Config;

namespace sydeTix.Bus
{
    public class Command
    {
        /// <summary>
        /// Replaced in each command line by the parameter given to Execute.
        /// </summary>
        public const string COMMAND_PARAMETER_MACRO = "%PARAM%";
        /// <summary>
        /// Replaced in each command line by WorkDirectory, after the parameter has been
        /// substituted.
        /// </summary>
        public const string PLUGIN_DIR_MARCO = "%PLUGINDIR%";

        PluginCommand ConfigCommand;

        // Run within an intalled plugin, the lower cases name: "<plugin GUID>.<command name>".
        // For example: "{85BF7B75-729E-4D9E-8736-6A289BC1715D}.install.engfw".


        public readonly string Name;
        public readonly string Id;
        public readonly string FullName;
        public readonly string PluginId;
        public readonly string WorkDirectory;
        public readonly PluginCommandContext RequiredContext;


        public int MAX_CLI_WAITTING_TIME = 120 * 1000; // Max EpCmdSrv waits for conpletion, 2 minuts.

        /// <summary>
        /// work_directory is the base for relative DLL file names and the value of the
        /// plugin-directory macro.
        /// </summary>
        public Command(PluginCommand configCommand, string plugin_id, string work_directory)
        {
            this.ConfigCommand = configCommand;
            this.PluginId = plugin_id;
            this.WorkDirectory = work_directory;

            this.Name = configCommand.Name;
            this.FullName = plugin_id + '.' + this.Name;
            // Id is the lower-cased FullName, so lookups by Id ignore case while FullName keeps
            // the configured spelling for log messages.
            this.Id = this.FullName.ToLower();
            this.RequiredContext = configCommand.Context;
        }

        public int Execute(string parameter, ref StringBuilder outputstr, PluginCommandContext currentContext)
        {
            // The context is checked before the output is cleared, so a refused call leaves the
            // caller's builder untouched.
            if (currentContext != this.RequiredContext)
                throw new InvalidOperationException("ADD CODE: The command needs to run in different execution level: " + this.FullName);

            int ret = 0;
            // The builder is emptied once per Execute, not once per step, so DLL steps share it
            // and append to whatever earlier steps left.
            outputstr.Length = 0;
            if (ConfigCommand.RunCLI != null)
            {
                foreach (string cli in this.ConfigCommand.RunCLI)
                {
                    // Each step overwrites ret, so a failure is hidden if a later step succeeds;
                    // with neither list configured the result is 0.
                    ret = this.ExecuteCLI(cli, parameter, ref outputstr);
                }
            }
            if (ConfigCommand.RunDLL != null)
            {
                foreach (PluginCommandRunDLL runDLL in this.ConfigCommand.RunDLL)
                {
                    ret = this.ExecuteDLL(runDLL.File, runDLL.Class, parameter, ref outputstr);
                }
            }
            return ret;
        }

        private int ExecuteDLL(string filename, string classname, string parameter, ref StringBuilder outputstr)
        {
            string dllPath = Path.Combine(WorkDirectory, filename);
            Assembly pluginAssembly = AssemblyLoader.LoadFile(dllPath);


            Type pluginType = pluginAssembly.GetType(classname);
            object[] args = new object[2] { parameter, outputstr };
            int ret = -3800; //"fail and need to debug"
            try
            {
                // The invoked method is named after the command itself and must be public and
                // static in the given class. It receives the parameter string and the shared
                // output builder, and its return value is unboxed as int.
                ret = (int)pluginType.InvokeMember(Name, BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, args);
            }
            catch (Exception ex)
            {
                BusLogger.Instance.Error(string.Format("Failed to call plug-in command, plug-in: {0}, class: {1}, method: {2}, see exception for details.", dllPath, classname, Name));
                BusLogger.Instance.Error("\r\nException:\r\n" + ex.ToString());
                // Reflection wraps exceptions thrown inside the invoked method, so the inner
                // exception carries the plugin's own error.
                if (ex.InnerException != null)
                    BusLogger.Instance.Error("\r\nInnerException:\r\n" + ex.InnerException.ToString());
            }
            return ret;
        }

        private int ExecuteCLI(string cli, string parameter, ref StringBuilder outputstr)
        {
            int ret = 0;
            using (Process p = new Process())
            {
                string file_name;
                string parameters;
                // The split executable name and arguments go only to the debug log; the launch
                // below uses the whole expanded line.
                cli = ParseMarcos(cli, parameter, out file_name, out parameters);

                BusLogger.Instance.Debug(string.Format("RUNCLI: {0}\r\nfilename: {1}\r\nparameter: {2}", cli, file_name, parameters));

                try
                {
                    int Pid;
                    bool Exited;
                    int ExitCode;

                    LaunchInDiffSess.CreateProcessAsCurrentUser(cli, false, -1, out Pid, out Exited, out ExitCode); 
                    // The child's exit code becomes the result; its output is not captured, so
                    // command lines add nothing to the output builder.
                    ret = ExitCode;
                }
                catch (System.Exception ex)
                {
                    ret = -3800; //"fail and need to debug"
                    BusLogger.Instance.Error(string.Format("Failed to call plug-in command, plug-in: {0}, CLI: {1}, see exception for details.", this.PluginId, cli));
                    BusLogger.Instance.Error("\r\nException:\r\n" + ex.ToString());
                }
            }
            return ret;
        }

        private string ParseMarcos(string cli_input, string func_parameter, out string exec_name, out string parameter)
        {
            exec_name = null;
            parameter = null;

            // Example: " %PLUGINDIR%\tool.exe /x %PARAM% " with parameter "a" and WorkDirectory
            // "C:\p" becomes "C:\p\tool.exe /x a". Because the parameter is substituted first, a
            // parameter that contains the plugin-directory macro is expanded too.
            string cli = cli_input.Trim().Replace(COMMAND_PARAMETER_MACRO, func_parameter);
            cli = cli.Trim().Replace(PLUGIN_DIR_MARCO, this.WorkDirectory);
            OSUtil.SplitCommandLine(cli, out exec_name, out parameter);
            return cli;
        }




    }


    /// <summary>
    /// Carries the unresolved command name and the full request text; the pipe server catches it to
    /// log the request and skip it.
    /// </summary>
    public class CommandNotFoundException : Exception
    {
        public string FullCommand { get; private set; }
        public string CommandName { get; private set; }

        public CommandNotFoundException(string msg, string command_name, string full_command)
            : base(msg)
        {
            this.CommandName = command_name;
            this.FullCommand = full_command;
        }

        public override string ToString()
        {
            // The extra fields are appended straight after the base text, with no separator.
            return base.ToString() + "Command Name:" + this.CommandName + ", Full Command: " + this.FullCommand;
        }
    }
}
