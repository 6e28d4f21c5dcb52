using System;
using sydeTix.EPcmdHelper;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.PluginConstants;
using sydeTix.Shared.MultiUserAccount;

namespace sydeTix.AppLaunchLib
{
    /// <summary>
    /// The administrator's and the user's applications, launched on request or on the events they
    /// list. An application whose account has no stored credentials waits while the user is asked
    /// for them, and starts when the prompt's answer is OK.
    /// </summary>
    public class AppManager
    {
        private static readonly AppLog _log = new AppLog("`AL:", true);

        public static readonly AppManager Instance = new AppManager();

        private readonly AdminDefinedApps _adminApps = new AdminDefinedApps();
        private readonly UserDefinedApps _userApps = new UserDefinedApps();
        private AppLaunchWrapper _pendingApp;

        private AppManager()
        {
        }

        public void Initialize()
        {
            _adminApps.Initialize();
            _userApps.Initialize();
        }

        public string GetAppXML()
        {
            return _adminApps.GetAppXML().ToString();
        }

        public string GetUserDefinedXML()
        {
            return _userApps.GetAppXML().ToString();
        }

        public bool ReloadAdminApps()
        {
            return _adminApps.Reload();
        }

        public string GetAdminFileName()
        {
            return _adminApps.ConfigFile;
        }

        public void UpdateUserDefinedApps(string definedApps)
        {
            _userApps.UpdateUserDefinedApps(definedApps);
        }

        /// <summary>
        /// Administrator's applications first, then the user's.
        /// </summary>
        public void LaunchAppsOnEvent(string eventName)
        {
            foreach (AppLaunchWrapper app in _adminApps.GetEventApps(eventName))
                Launch(app);
            foreach (AppLaunchWrapper app in _userApps.GetEventApps(eventName))
                Launch(app);
        }

        /// <exception cref="ArgumentException">No application has this id.</exception>
        public void LaunchApplication(string appId)
        {
            AppLaunchWrapper app = _adminApps.GetApp(appId) ?? _userApps.GetApp(appId);
            if (app == null)
                throw new ArgumentException("No application defined with id " + appId);
            Launch(app);
        }

        /// <summary>
        /// "/url &lt;address&gt;": opens the address in the default browser.
        /// </summary>
        public void LaunchWebApplication(string parameter)
        {
            string[] args = CommandLineParser.ParseToArray(parameter, false);
            int at = Array.FindIndex(args, a => string.Equals(a, "/url", StringComparison.OrdinalIgnoreCase));
            if (at < 0 || at + 1 >= args.Length)
                throw new ArgumentException("No address after /url: " + parameter);
            Launch(new AppLaunchWrapper(new AppToLaunch { AppType = EnumAppType.URL, AppId = "url", Location = args[at + 1] }));
        }

        public void LaunchPendingApp()
        {
            AppLaunchWrapper app = System.Threading.Interlocked.Exchange(ref _pendingApp, null);
            if (app != null)
                Launch(app);
        }

        private void Launch(AppLaunchWrapper app)
        {
            _log.Info("AppLauncherPlugin: Launching application {0}", app.App.AppId);
            if (app.Launch())
                return;

            string account = MultiAccountHelper.GetAccountNameFromString(app.CommandLine);
            if (string.IsNullOrEmpty(account))
            {
                _log.Error("AppLauncherPlugin: Application {0} names an unknown account", app.App.AppId);
                return;
            }
            // the UI sets credALPromptResult when the user answers, which reaches OnCredPromptChange
            _pendingApp = app;
            EPCmdProxy.Instance.ExecuteEPCmd("var /delete " + PluginDefs.VariableNames.VarALCredPromptResult);
            EPCmdProxy.Instance.ExecuteEPCmd(PluginDefs.PluginCommands.CmdCredentialsBox + " " + account + " " + PluginDefs.VariableNames.VarALCredPromptResult);
        }
    }
}
