/*
 * Connects an application launcher to a command bus. The constructor initializes AppManager and
 * registers bus messages that route connection events, update reloads and a credential-prompt
 * variable change to the static handlers here. It then tells the UI, off-thread, that the app list
 * changed. The bus calls each handler with a parameter string and a StringBuilder for text output.
 * All handlers share the static loggers and return 0, except OnUpdateReload, which returns 1 when
 * a reload fails. Apps are launched on connection events, on a user request, or after the
 * credential prompt reports OK.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

using sydeTix.AppLaunchLib;
using sydeTix.EPcmdHelper;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.AppLauncher
{
  public class AppLauncherPlugin : IDisposable
  {

    #region variable

    /// <summary>
    /// Static and set once in the static constructor, so the static handlers can log even if no
    /// instance has been built.
    /// </summary>
    private static readonly AppLog _log;
    private static readonly TSLogger _troubleShootLogger;

    #endregion
    
    #region constructor

    static AppLauncherPlugin()
    {
      // The log file is initialized before the AppLog is created, so the logger has a target from
      // its first use.
      AppLog.Initialize("BusPlugins.log", null);
      _log = new AppLog("`AL:", true);
      _troubleShootLogger = new TSLogger();
    }

    public AppLauncherPlugin()
    {
      Init();
    }

    #endregion

    #region init

    private void Init()
    {
      _log.Info("AppLauncherPlugin: AppLauncherPlugin Initializing");
      // AppManager is initialized before InitMessages registers handlers, so a handler that fires
      // right after registration finds it set up.
      AppManager.Instance.Initialize();
      InitMessages();
    }

    private static void InitMessages()
    {
      EPCmdProxy epcmd = EPCmdProxy.Instance;
      string result;
      // Each command binds a bus message to a handler in this class. The result of every
      // registration is ignored, so a failed registration goes unnoticed.
      epcmd.ExecuteEPCmd(String.Format("message /register /m {0} sydeTix.AppLauncher.{1}", "ConnManager.MsgConnected", "OnMsgHandler"), out result);
      epcmd.ExecuteEPCmd(String.Format("message /register /m {0} sydeTix.AppLauncher.{1}", "VPNAssistant.MsgConnected", "OnMsgHandler"), out result);
      epcmd.ExecuteEPCmd(String.Format("message /register /m {0} sydeTix.AppLauncher.{1}", "Updater.CompleteReload.Profile", "OnUpdateReload"), out result);
      epcmd.ExecuteEPCmd(String.Format("message /register /m {0} sydeTix.AppLauncher.{1}", "Updater.SpecificReload.Directory", "OnUpdateReload"), out result);
      // {0} is filled with a variable name. A change to credALPromptResult then invokes
      // OnCredPromptChange.
      const string varListenMsg = "message /register /m System.MsgVarChanged.{0} sydeTix.AppLauncher.OnCredPromptChange";
      epcmd.ExecuteEPCmd(String.Format(varListenMsg, "credALPromptResult"), out result);
      // Queued on the thread pool so the constructor does not wait on the UI notification. The
      // optional object parameter lets FireAppsChanged serve as the WaitCallback.
      ThreadPool.QueueUserWorkItem(FireAppsChanged);
    }

    #endregion
   
    #region Dispose Function

    public void Dispose()
    {
      Console.WriteLine("Disposed .... ");
      _log.Finish();
    }
    #endregion

    #region plugin action functions
    /// <summary>
    /// The parameter is ignored and the app XML is appended to the output.
    /// </summary>
    public static int GetInfo(string parameter, ref StringBuilder outputstr)
    {
      outputstr.Append(AppManager.Instance.GetAppXML());
      return 0;
    }

    public static int GetUserDefinedInfo(string parameter, ref StringBuilder outputstr)
    {
      outputstr.Append(AppManager.Instance.GetUserDefinedXML());
      return 0;
    }

    /// <summary>
    /// For "Updater.CompleteReload.Profile", the admin apps are reloaded and the UI is notified
    /// whether or not the reload succeeds. When no reload is required, nothing is fired and 0 is
    /// returned.
    /// </summary>
    public static int OnUpdateReload(string parameter, ref StringBuilder outputstr)
    {
      _log.Info("AppLauncherPlugin: Reload handler called");

      var retVal = 0;
      if (IsReloadRequired(parameter))
      {
        if (AppManager.Instance.ReloadAdminApps())
        {
          _log.Info("AppLauncherPlugin: Reload success");
        }
        else
        {
          retVal = 1;
          _log.Info("AppLauncherPlugin: Reload failed");
        }
        FireAppsChanged();
      }
      return retVal;
    }

    public static int OnMsgHandler(string parameter, ref StringBuilder outputstr)
    {
      // A null or empty parameter gets usage text and still returns 0.
      if (string.IsNullOrEmpty(parameter))
      {
        outputstr.AppendLine("AppLauncher Plugin OnMsgHandler:: No message provided\r\nusage:\r\n OnMsgHandler <message>\r\n ");
        return 0;
      }

      try
      {
        var message = String.Format("AppLauncherPlugin: OnMsgHandler:: got message {0}", parameter);
        Console.Write(message);
        _log.Info(message);

        // Only these three names launch apps. InitMessages registers just the two Connected
        // messages, so MsgPreConnect reaches this point only if it is sent directly. Any other
        // name is logged and ignored.
        switch (parameter)
        {
          case "ConnManager.MsgPreConnect":
          case "ConnManager.MsgConnected":
          case "VPNAssistant.MsgConnected":
            _troubleShootLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "APPLAUNCH", "APPLAUNCH_ONEVENT", parameter);
            AppManager.Instance.LaunchAppsOnEvent(parameter);
            break;
        }
      }
      catch (Exception e)
      {
        _log.Error("AppLauncherPlugin: Exception for message {0}. Error - {1}", parameter, e.Message);
        _troubleShootLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "APPLAUNCH", "APPLAUNCH_EXCEPTION", e.Message);
      }

      return 0;
    }

    public static int OnCredPromptChange(string parameter, ref StringBuilder outputstr)
    {
      _log.Error("AppLauncherPlugin: Got notification OnCredPromptChange ");
      const string message = "var /get credALPromptResult";
      string result;
      // Apps launch only when the variable read succeeds (returns 0) and the value is exactly
      // "OK", case-sensitive.
      if (EPCmdProxy.Instance.ExecuteEPCmd(message, out result) == 0)
      {
        _log.Info("Got prompt result from UIPlugin {0}", result);
        if (result.Equals("OK"))
        {
          AppManager.Instance.LaunchPendingApp();
        }
      }
      return 0;
    }

    public static int LaunchApp(string parameter, ref StringBuilder outputstr)
    {
      if (string.IsNullOrEmpty(parameter))
      {
        outputstr.AppendLine(
        "AppLauncher Plugin LaunchApp:: No application id provided\r\nusage:\r\n LaunchApp <appid>\r\n Where <appid> is the application id configured in AppLauncher.xml");
        return 0;
      }

      try
      {
        // Any parameter containing "/url" takes the browser path and skips the troubleshoot log
        // entry.
        if (parameter.Contains("/url"))
        {
          _log.Info("Launching default browser with url: {0}", parameter);
          AppManager.Instance.LaunchWebApplication(parameter);
          return 0;
        }

        _log.Info("AppLauncherPlugin: Message to launch application with ID {0}", parameter);
        var message = String.Format("AppLauncher Plugin LaunchApp :: got message {0}", parameter);
        Console.Write(message);
        _troubleShootLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "APPLAUNCH", "APPLAUNCH_ONUSERREQUEST", parameter);

        AppManager.Instance.LaunchApplication(parameter);
      }
      catch (Exception e)
      {
        _log.Error("AppLauncherPlugin: Exception thrown while launching application. Error:");
        _log.Error(e);
        _troubleShootLogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "APPLAUNCH", "APPLAUNCH_EXCEPTION", e.Message);
      }
      return 0;
    }
    #endregion

    /// <summary>
    /// After the user-defined apps are updated, the UI is told to refresh its list.
    /// </summary>
    public static int UpdateDefinedApps(string definedApps, ref StringBuilder outputstr)
    {
      _log.Info("AppLauncherPlugin: Updating user defined applications");
      AppManager.Instance.UpdateUserDefinedApps(definedApps);
      FireAppsChanged();
      return 0;
    }

    private static void FireAppsChanged(object param = null)
    {
      // Sent as a bus command, and its result is discarded.
      var message = "sydeTix.UI.OnAppsChanged";
      string msgRes;
      EPCmdProxy.Instance.ExecuteEPCmd(message, out msgRes);
    }

    /// <summary>
    /// Example: "Updater.SpecificReload.Directory x,AdminFile" splits into the message name and
    /// "x,AdminFile". Reload is true if any comma entry matches the admin file name, ignoring case.
    /// A Directory message with no second token returns false, and tokens after a second space are
    /// never checked.
    /// </summary>
    private static bool IsReloadRequired(string parameter)
    {
      var reload = false;
      string[] args = parameter.Split(' ');
      if (string.Equals(args[0], "Updater.CompleteReload.Profile", StringComparison.OrdinalIgnoreCase))
      {
        reload = true;
      }
      else if (string.Equals(args[0], "Updater.SpecificReload.Directory", StringComparison.OrdinalIgnoreCase) && args.Length > 1)
      {
        string[] updatedDirs = args[1].Split(',');
        foreach (string updDir in updatedDirs)
        {
          if (string.Equals(updDir, AppManager.Instance.GetAdminFileName(), StringComparison.OrdinalIgnoreCase))
          {
            reload = true;
          }
        }
      }
      return reload;
    }
  }
}
