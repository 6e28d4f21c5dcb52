using sydeTix.Bus;
using sydeTix.PluginConstants;
using sydeTix.Shared.MultiUserAccount;

namespace sydeTix.AppLaunchLib
{
    /// <summary>
    /// One defined application and how it is started: a program with its arguments and working
    /// folder, or a URL opened in the default browser, as the logged-on user.
    /// </summary>
    class AppLaunchWrapper
    {
        public AppToLaunch App { get; private set; }

        public AppLaunchWrapper(AppToLaunch app)
        {
            App = app;
        }

        /// <summary>
        /// The command line as configured, account placeholders ($$ACCT:name.field$$) included.
        /// </summary>
        public string CommandLine
        {
            get
            {
                if (App.AppType == EnumAppType.URL)
                    return "explorer.exe \"" + App.Location + "\"";
                string program = "\"" + App.Location + "\"";
                return string.IsNullOrEmpty(App.Arguments) ? program : program + " " + App.Arguments;
            }
        }

        /// <summary>
        /// Starts the application with its account placeholders filled from the stored accounts;
        /// false, and nothing started, when a placeholder names credentials that are not stored.
        /// </summary>
        /// <exception cref="System.ComponentModel.Win32Exception">The program could not be started.</exception>
        public bool Launch()
        {
            string commandLine = CommandLine;
            MultiAccountHelper.ParseAccountInfo(ref commandLine);
            if (string.IsNullOrEmpty(commandLine))
                return false;

            int pid; bool exited; int exitCode;
            PluginHelper.CreateProcessAsCurrentUser(commandLine, string.IsNullOrEmpty(App.WorkingDir) ? null : App.WorkingDir, false, -1, out pid, out exited, out exitCode);
            return true;
        }
    }
}
