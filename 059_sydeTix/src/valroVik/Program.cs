using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using sydeTix.DalvaRo.AppLogging;


namespace sydeTix.valroVik
{
    /// <summary>
    /// Exit code is the only result a silent deployment sees in uninstall mode; Show mode reports
    /// through message boxes.
    /// </summary>
    class Program
    {
        // Exit codes are returned from this tool to communicate to the outside world the
        // results.  The specific exit code values are chosen to easily assist test in
        // determining the cause for the failure.  Because the SCCM / Altiris deployment
        // and push infrastructure differentiates the zero and non-zero return codes,
        // these specific numbers are not imperative.
        private enum ExitCodes
        {
            Success = 0,
            Failure = 1,
            SydeTixConnectNotFound = 2
        };

        /// <summary>
        /// Entry point to this program.  This program expects one argument, either Show or Uninstall.  The
        /// Show command will return info about the installed sydeTix Connect profile.  The Uninstall function
        /// will create an InstallShield script and pass it to the sydeTix Connect client InstallShield
        /// uninstall routine.
        /// </summary>
        static int Main(string[] args)
        {
            bool showUsage = false;

            // Only accept one argument
            if (args == null || args.Length != 1)
            {
                // Zero or several arguments both fall through to the usage box and return Failure.
                showUsage = true;
            }
            else if (args[0].Equals("show", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    var sbResult = new StringBuilder();

                    RemoveProfileUtility.ProfileInfo profileInfo = RemoveProfileUtility.GetProfileInfo();

                    if (profileInfo == null)
                    {
                        sbResult.AppendLine("sydeTixConnect not found.");

                        MessageBox.Show(sbResult.ToString(),
                            AppDomain.CurrentDomain.FriendlyName);

                        // Not-found is a distinct code so callers can tell "nothing to remove"
                        // from a failed removal.
                        return (int)ExitCodes.SydeTixConnectNotFound;
                    }

                    sbResult.AppendLine(profileInfo.ToString());
                    MessageBox.Show(sbResult.ToString(),
                        AppDomain.CurrentDomain.FriendlyName);
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.ToString(),
                        AppDomain.CurrentDomain.FriendlyName);

                    return (int)ExitCodes.Failure;
                }
            }
            else if (args[0].Equals("uninstall", StringComparison.OrdinalIgnoreCase))
            {
                RemoveProfileUtility.ProfileInfo profileInfo = null;

                // The log is opened only for Uninstall; Show writes no log and never calls
                // AppLogFile.Write.
                AppLogFile.Open();
                var logFile = new AppLogFile();
                try
                {
                    logFile.Write(LogLevel.Info, "*** UNINSTALL ***");

                    // GetProfileInfo can throw (multiple versions or folders), which the outer
                    // catch turns into Failure.
                    profileInfo = RemoveProfileUtility.GetProfileInfo();

                    if (profileInfo == null)
                    {
                        logFile.Write(LogLevel.Error, "sydeTixConnect not found.");
                        return (int)ExitCodes.SydeTixConnectNotFound;
                    }

                    logFile.Write(LogLevel.Info, profileInfo);

                    ////////////////////////////////////////////////////////////////
                    // Create/write the InstallShield .iss script and get the result file

                    string scriptFilePath = RemoveProfileUtility.CreateInstallShieldScript(profileInfo);
                    // Fixed name, so each run overwrites the previous InstallShield result log.
                    string resultFilePath = Path.Combine(Path.GetTempPath(), "valroVikIS.log");

                    logFile.Write(LogLevel.Info, "Generated InstallShield Script: {0}", scriptFilePath);
                    logFile.Write(LogLevel.Info, "InstallShield Setup.exe Log: {0}", resultFilePath);

                    ///////////////////////////////////////////////////////////////
                    // Clone InstallShield / Setup.exe file so we don't have issues with sydeTixConnect
                    // MSI installer running while trying to complete the removal.

                    File.Copy(Path.Combine(profileInfo.InstallShieldPath, "Setup.exe"),
                       Path.Combine(profileInfo.InstallShieldPath, "ClonedSetup.exe"), true);

                    // Must run after the copy and before launching setup so the client's GUI and
                    // service are not holding files the uninstall removes.
                    RemoveProfileUtility.ShutDownClient();

                    ///////////////////////////////////////////////////////////////
                    // Kick off the uninstall

                    var psi = new ProcessStartInfo(
                        Path.Combine(profileInfo.InstallShieldPath, "ClonedSetup.exe"),
                        String.Format("-SMS -s -f1\"{0}\" -f2\"{1}\"", scriptFilePath, resultFilePath));
                    psi.WindowStyle = ProcessWindowStyle.Hidden;

                    logFile.Write(LogLevel.Info, "Executing: {0}", psi.FileName);
                    logFile.Write(LogLevel.Info, "Passed Arguments: {0}", psi.Arguments);

                    Process uninstallProcess = Process.Start(psi);
                    // Blocks with no timeout; a hung setup hangs this tool too.
                    uninstallProcess.WaitForExit();

                    ///////////////////////////////////////////////////////////////
                    // InstallShield creates a RunOnce key during uninstall

                    var runOnceKey = Registry.LocalMachine.OpenSubKey(
                        @"Software\Microsoft\Windows\CurrentVersion\RunOnce", true);

                    // OpenSubKey opened writable and is assumed to exist; a missing key or no
                    // admin rights throws and yields Failure.
                    var names = runOnceKey.GetValueNames();
                    foreach (var name in names)
                    {
                        // Removing these entries stops the leftover InstallShield task from
                        // running at next logon after the profile is gone.
                        if (name.StartsWith("InstallShieldSetup"))
                        {
                            runOnceKey.DeleteValue(name);
                        }
                    }
                    runOnceKey.Close();


                    ///////////////////////////////////////////////////////////////
                    // Parse the InstallShield log to see if the uninstall was successful

                    int resultCode = RemoveProfileUtility.ParseLogFileForResult(resultFilePath);

                    logFile.Write(LogLevel.Info, "InstallShield Setup ResultCode: {0}", resultCode);

                    // Any nonzero InstallShield ResultCode, including negative ones, is reported
                    // as Failure.
                    if (resultCode != 0)
                    {
                        return (int)ExitCodes.Failure;
                    }

                    ///////////////////////////////////////////////////////////////
                    // Validate uninstall profile info to confirm the profile was removed.

                    if (RemoveProfileUtility.GetProfileInfo() != null)
                    {
                        // Thrown rather than returned so the error is logged with its message by
                        // the outer catch.
                        throw new Exception("False positive. Uninstall failed.");
                    }

                    ///////////////////////////////////////////////////////////////
                    // Attempt to delete the profile info directory.

                    try
                    {
                        // Only reached after the registry check confirms removal, so deleting the
                        // InstallShield folder cannot orphan a live install.
                        Directory.Delete(profileInfo.InstallShieldPath, true);
                    }
                    catch (Exception ex)
                    {
                        // No need to have the script return a failure if the profile was successfully
                        // uninstalled and all that remains is cleanup.
                        logFile.Write(LogLevel.Warning,
                            "Failed deleting InstallShieldPath directory: {0}", ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    logFile.Write(LogLevel.Error, ex);

                    return (int)ExitCodes.Failure;
                }
                finally
                {
                    // Runs on every exit path, including early returns; the clone is removed only
                    // when the profile was found, since the path comes from profileInfo.
                    if ((profileInfo != null) &&
                        File.Exists(Path.Combine(profileInfo.InstallShieldPath, "ClonedSetup.exe")))
                    {
                        File.Delete(Path.Combine(profileInfo.InstallShieldPath, "ClonedSetup.exe"));
                    }
                }
            }
            else
            {
                showUsage = true;
            }

            // If we didn't exit early, print the usage to the user
            if (showUsage)
            {
                var sbUsage = new StringBuilder();
                sbUsage.AppendLine(
                    "Usage: " + AppDomain.CurrentDomain.FriendlyName + " <Command>");
                sbUsage.AppendLine(
                    "Version: " + Assembly.GetEntryAssembly().GetName().Version);
                sbUsage.AppendLine("  Commands:");
                sbUsage.AppendLine(String.Format(
                    "   {0,-10} Show installed profile information.", "Show"));
                sbUsage.AppendLine(String.Format(
                    "   {0,-10} Uninstall current profile.", "Uninstall"));
                MessageBox.Show(sbUsage.ToString(),
                    AppDomain.CurrentDomain.FriendlyName);

                // Bad usage counts as Failure so deployment does not report success for a mistyped
                // command.
                return (int)ExitCodes.Failure;
            }

            return (int)ExitCodes.Success;
        }
    }
}
