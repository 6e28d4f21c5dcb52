/*
 * Starts the Junos Pulse client as a child process to connect or sign out a VPN session. Before
 * Connect, the caller must set ConnectionParams and both folder properties. Connect then chooses
 * one-click mode, which runs pulselauncher.exe with URL, user, password and realm arguments and
 * waits for its exit code, or 1.5-click mode, which only launches Pulse.exe. 1.5-click mode sets
 * the static JunosPulseVPNWrapper.m_OneAndHalfClick to true and Connect keeps the gateway URL in
 * m_PulseURL; Disconnect reads both to choose between a -stop call and a -signout for that URL.
 * Both methods return NOT_RUNNING when the executable is missing or an exception is caught before
 * a result is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using sydeTix.Logger;

namespace sydeTix.JunosPulseVPN
{
    /// <summary>
    /// Implementation of the JunosPulseHandlerInterface that will handle VPN Connect and Disconnect 
    /// functionality with the command line interface.
    /// </summary>
    public class JunosPulseCLIHandler : JunosPulseHandlerInterface
    {
        private IAppLog _log;
        private Dictionary<string, string> connectionParams;

        /// <summary>
        /// Gateway URL resolved by the last Connect; Disconnect signs out of this URL, so it stays
        /// empty if Disconnect runs before any Connect on this instance.
        /// </summary>
        string m_PulseURL = string.Empty;

        /// <summary>
        /// Default wait in milliseconds (60 s), used by Connect when ConnWaitTimeout is missing,
        /// zero or negative, and always by Disconnect.
        /// </summary>
        int TIMEOUT = 60000;
        /// <summary>
        /// Both folders are set through the properties below and joined with a backslash and an
        /// executable name, so a trailing backslash here would give a doubled separator.
        /// </summary>
        string juniperCommonFolder = string.Empty;
        string juniperIntegrationFolder = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger"></param>
        public JunosPulseCLIHandler(IAppLog logger)
        {
            _log = logger;
        }

        /// <summary>
        /// Write only property to set the 'Connection Parameters' for the VPN to be connected.
        /// </summary>
        public Dictionary<string, string> ConnectionParams
        {
            // Stored by reference; Connect reads it but writes the domain-qualified user name only
            // into its own copy.
            set { connectionParams = value; }
        }

        public string JuniperCommonFolder
        {
            set { juniperCommonFolder = value; }
        }
        public string JuniperIntegrationFolder
        {
            set { juniperIntegrationFolder = value; }
        }

        /// <summary>
        /// Connects to a VPN App using a process, by passing command line arguments for connection - ONE and HALF click
        /// </summary>
        /// <returns>Returns the exit status of the process (TRUE or FALSE) based on whether application exited successfully or not</returns>
        public int Connect()
        {
            _log.Info("JunosPulseCLIHandler: Junos Pulse Call to Connect the VPN...");

            int returnValue = (int)JunosPulseConstants.PulseErrorCodes.NOT_RUNNING;
            string arguments = string.Empty;
            string userName = string.Empty;
            string userPassword = string.Empty;
            string connWaitTimeout = string.Empty;
            string autoByCert = string.Empty;
            string destSelected = string.Empty;
            string userDomain = string.Empty;
            string junosPulseFile = string.Empty;
            // Copies with the same key comparer so lookups behave as on the original, and the
            // user@domain change below does not reach the caller's dictionary; ConnectionParams
            // must be set first, since a null dictionary throws here, outside the try block.
            Dictionary<string, string> commandParams = new Dictionary<string, string>(connectionParams, connectionParams.Comparer);

            bool oneandHalfClick = false;

            /* Check the inclusion parameter - Authentication by certificate */
            connectionParams.TryGetValue("AuthByCertificate", out autoByCert);

            connectionParams.TryGetValue("UserName", out userName);

            connectionParams.TryGetValue("UserPassword", out userPassword);
            
            // A missing key leaves its variable null, because TryGetValue writes the default value
            // when the key is absent.
            connectionParams.TryGetValue("ConnWaitTimeout", out connWaitTimeout);

            // The domain is appended only when a user name exists, and it is written into a copy
            // of connectionParams so CommandGenerator sends "user@domain".
            if (string.IsNullOrEmpty(userName))
            {
                _log.Info("userName is not provided ");
            }
            else if(connectionParams.TryGetValue("UserDomain", out userDomain))
            {
                // For example, UserName "user1" with UserDomain "dom" gives "user1@dom"; an empty
                // domain leaves the name unchanged.
                if ((!string.IsNullOrEmpty(userDomain)) && (!string.IsNullOrEmpty(userName)))
                {
                    userName = userName + "@" + userDomain;
                    _log.Info("Username is concatenated with domain: {0}", userName);
                    commandParams["UserName"] = userName;
                }
            }

            /* AuthByCertificate -  Executing 1.5 click connection instead of One click. It will launch the Pulse UI.*/
            if (!string.IsNullOrEmpty(autoByCert) && autoByCert.ToLower() == "true")
            {
                _log.Info("ConnectVPN :Authentication by Certificate, Hence Executing 1.5 click connection");
                // The ToLower comparison makes "True" or "TRUE" select 1.5 click as well; this
                // method only ever sets the static flag to true, and
                // JunosPulseVPNWrapper.ConnectVPN clears it before each call.
                JunosPulseVPNWrapper.m_OneAndHalfClick = oneandHalfClick = true;
            }
            else if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(userPassword))
            {
                _log.Info("ConnectVPN : Username or Password is empty, Hence Executing 1.5 click connection");
                // Missing credentials fall back to the Pulse UI instead of calling the launcher
                // with an empty -u or -p value.
                JunosPulseVPNWrapper.m_OneAndHalfClick = oneandHalfClick = true;
            }

            connectionParams.TryGetValue("SelectedDestination", out destSelected);

            _log.Info("ConnectVPN : Translating Profile name to get URL");
            // Kept for Disconnect; CreateCommandLine repeats the same lookup for its -url
            // argument. An unmatched name comes back unchanged, so an empty result means
            // SelectedDestination was missing or empty.
            m_PulseURL = DatFileParser.TranslateProfileNameToURL(destSelected);

            if (string.IsNullOrEmpty(m_PulseURL))
            {
                _log.Info("ConnectVPN : Translation of profile name to URL returned empty string");
            }


            
            if (oneandHalfClick == false)
            {
                _log.Info("ConnectVPN : Executing One click connection");
                // One click: pulselauncher.exe gets -url, -u, -p and -r, each followed by a
                // quoted, escaped value taken from the commandParams copy.
                junosPulseFile = juniperIntegrationFolder + "\\" + JunosPulseConstants.JunosPulseCLIExe;
                arguments = CommandGenerator.CreateCommandLine(commandParams);
            }
            else
            {
                // 1.5 click: Pulse.exe is started from the JamUI folder with no arguments.
                junosPulseFile = juniperCommonFolder + "\\" + JunosPulseConstants.JunosPulseInstallFolder + "\\" + JunosPulseConstants.JunosPulseEXE;
            }
            try
            {
                // When the chosen executable does not exist, nothing is started and the
                // NOT_RUNNING default is returned.
                if (File.Exists(junosPulseFile))
                {
                    if (oneandHalfClick)
                    {
                        // Success here only means the UI process started; the connection result is
                        // not awaited, and the wrapper later checks that the Pulse process is
                        // still running in GetConnectionStatus.
                        System.Diagnostics.Process.Start(junosPulseFile);
                        returnValue = (int)JunosPulseConstants.PulseErrorCodes.SUCCESS;
                    }
                    else
                    {
                        Process myProcess = new Process();
                        myProcess.StartInfo.FileName = junosPulseFile;
                        myProcess.StartInfo.Arguments = arguments;
                        myProcess.StartInfo.UseShellExecute = false;
                        // UseShellExecute must be false for output redirection and CreateNoWindow
                        // to take effect.
                        myProcess.StartInfo.RedirectStandardOutput = true;

                        myProcess.StartInfo.CreateNoWindow = true;
                        myProcess.Start();

                        int timeVal = 0;
                        // Convert.ToInt32 turns null into 0, so a missing ConnWaitTimeout falls
                        // back to 60000 ms; "30000" waits 30 s, while text that is not a number
                        // throws and the catch below leaves NOT_RUNNING.
                        timeVal = Convert.ToInt32(connWaitTimeout);

                        if (timeVal <= 0)
                        {
                            timeVal = TIMEOUT;
                        }
                        myProcess.WaitForExit(timeVal);

                        // The exit code is returned as is, and the wrapper compares it with
                        // PulseErrorCodes.SUCCESS. If the process is still running when the wait
                        // ends, reading ExitCode throws and the catch leaves NOT_RUNNING.
                        returnValue = myProcess.ExitCode;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error("ConnectVPN: Exception {0} {1}", e.Message, e.InnerException);
            }

            _log.Info("ConnectVPN : Return Value = {0}", returnValue);

            return returnValue;
        }

        /// <summary>
        /// Disconnects the VPN tunnel by launching the Disconnect processExeIntegration.
        /// </summary>
        /// <returns>Returns the exit status of the process (TRUE or FALSE) based on whether Connect Exe exited successfully or not</returns>
        public int Disconnect()
        {
            _log.Info("JunosPulseCLIHandler: Junos Pulse Call to Disconnect the VPN...");
            int returnValue = (int)JunosPulseConstants.PulseErrorCodes.NOT_RUNNING;
            string arguments = string.Empty;
            // Both disconnect forms go through pulselauncher.exe, even after a 1.5-click Connect
            // that started Pulse.exe.
            string junosPulseFile = juniperIntegrationFolder + "\\" + JunosPulseConstants.JunosPulseCLIExe;

            if (JunosPulseVPNWrapper.m_OneAndHalfClick == true)
            {
                _log.Info("DisconnectVPN : 1.5 click connection, Disconnecting the connection and exiting the UI");
                arguments = JunosPulseConstants.StopParam; 
            }
            else
            {
                _log.Info("DisconnectVPN : One Click connection, only disconnecting the connection");
                // One click: signs out of the URL kept by Connect, giving ' -signout  -url
                // "<url>"' with the value escaped for quoting.
                arguments = JunosPulseConstants.DisconnectParam + JunosPulseConstants.URLParam + JunosPulseConstants.StartDoubleQuote
                    + CommandGenerator.EscapeArgument(m_PulseURL) + JunosPulseConstants.EndDoubleQuote; 
            }

            try
            {
                if (File.Exists(junosPulseFile))
                {
                    Process myProcess = new Process();
                    myProcess.StartInfo.FileName = junosPulseFile;
                    myProcess.StartInfo.Arguments = arguments;
                    myProcess.StartInfo.UseShellExecute = false;
                    myProcess.StartInfo.RedirectStandardOutput = true;
                    myProcess.StartInfo.CreateNoWindow = true;

                    myProcess.Start();

                    // Uses the fixed 60 s TIMEOUT; ConnWaitTimeout only affects Connect.
                    myProcess.WaitForExit(TIMEOUT);

                    returnValue = myProcess.ExitCode;
                }

            }
            catch (Exception e)
            {
                _log.Error("DisconnectVPN: Exception {0} {1}", e.Message, e.InnerException);
            }

            _log.Info("DisconnectVPN : Return Value = {0}", returnValue);

            return returnValue;
        }
    }
}
