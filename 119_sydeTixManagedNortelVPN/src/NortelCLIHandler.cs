/*
 * Drives an older VPN client by launching its Extranet.exe with command-line arguments. Initialize
 * must succeed first. It takes the install folder from the old-version registry key, falls back to
 * the newer key, and then requires Extranet.exe in that folder. Connect and Disconnect start the
 * executable, with connection arguments or with the disconnect argument. GetGatewaysList returns
 * the raw text of a profile file chosen by the executable's file version. Paths here are joined
 * with an explicit backslash because no trailing slash is added.
 */
using System;
using System.Diagnostics;
using System.IO;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace sydeTix.ManagedNortelVPN
{
    public class NortelCLIHandler : NortelHandler, NortelHandlerInterface
    {
        private IAppLog _log;

        /// <summary>
        /// Set only by Initialize. While false, Connect launches nothing, Disconnect returns 0, and
        /// GetGatewaysList returns empty.
        /// </summary>
        bool _installed = false;

        public NortelCLIHandler(IAppLog logger)
            : base()
        {
            _log = logger;
        }

        public bool Initialize()
        {
            if (GetInstallPath())
            {
                _extranetExeFullName = _strInstalledPath + "\\Extranet.exe";
                _log.Info("Old version executable: {0}", _extranetExeFullName);

                if (File.Exists(_extranetExeFullName))
                {
                    _installed = true;
                }
            }

            return _installed;
        }

        string _strInstalledPath = "";
        public bool GetInstallPath()
        {
            bool foundValidInstall = false;

            // The old-version key is tried first, then the newer client's key. Either non-empty
            // value counts as an install.
            _strInstalledPath = Utils.GetNortelInstallPathFromRegistry(NortelConstants.RegKey_OldVer);
            if (string.IsNullOrEmpty(_strInstalledPath))
            {
                _strInstalledPath = Utils.GetNortelInstallPathFromRegistry(NortelConstants.RegKey_10xVer);
            }

            if (!string.IsNullOrEmpty(_strInstalledPath))
            {
                foundValidInstall = true;
                _log.Info("Old version installation path: {0}", _strInstalledPath);
            }
            else
            {
                _log.Info("Old version is not installed");
            }
            return foundValidInstall;
        }

        public string GetProcessName()
        {
            return NortelConstants.NortelExeShortName_OldVer;
        }

        string _extranetExeFullName = "";
        string strAuthType = "";

        /// <summary>
        /// Null parameters set the failed status and FAILED as the return code, and launching still
        /// depends only on _installed. When _installed is false nothing is started and the current
        /// return code is returned.
        /// </summary>
        public int Connect()
        {
            _log.TraceEnter();

            NortelConstants.ReturnCodes returnCode = NortelConstants.ReturnCodes.SUCCESS;
            if (connectionParams == null)
            {
                ManagedNortelVPNWrapper.m_VPNConnectionStatus = (uint)CommonWrapper.VPNConnectionStatus.VPN_ERROR_CONNECTION_FAILED;
                returnCode = NortelConstants.ReturnCodes.FAILED;
            }

            //Local file path and name including app name
            if (_installed)
            {
                string fullCommand = _strInstalledPath + "\\Extranet.exe";

                bool oneAndHalfClick;
                // Both flags are false here, so no destination is marked global, unlike the API
                // handler.
                string arguments = Utils.CommandGenerator.CreateCommandLine(connectionParams, false, false, out oneAndHalfClick, _log);
                ManagedNortelVPNWrapper.m_OneAndHalfClick = oneAndHalfClick;
                if (oneAndHalfClick)
                {
                    _log.Info("Connect request for 1.5-click connection");
                }
                try
                {
                    // A launch exception sets the failed status and return code. A missing window
                    // handle is only logged.
                    Process GatewayManager = Process.Start(fullCommand, arguments);
                    if (GatewayManager != null)
                    {
                        IntPtr hNortel = IntPtr.Zero;
                        EnableWindowTop wnd = new EnableWindowTop();
                        hNortel = wnd.FindWindowHandle(GatewayManager);

                        if (hNortel != System.IntPtr.Zero)
                        {
                            wnd.BringWindowTop(hNortel);
                        }
                        else
                        {
                            _log.Info("Nortel Handle is null");
                        }
                    }
                }
                catch (Exception e)
                {
                    _log.Error("ConnectVPN: Exception {0} {1}", e.Message, e.InnerException);
                    ManagedNortelVPNWrapper.m_VPNConnectionStatus = (uint)CommonWrapper.VPNConnectionStatus.VPN_ERROR_CONNECTION_FAILED;
                    returnCode = NortelConstants.ReturnCodes.FAILED;
                }
            }

            _log.Info("ConnectVPN : Return Value = {0}", (int)returnCode);
            _log.TraceExit();
            return (int)returnCode;
        }

        /// <summary>
        /// Returns 1 only when starting the executable throws. When _installed is false nothing is
        /// launched and 0 is returned.
        /// </summary>
        public int Disconnect()
        {
            _log.TraceEnter();

            int retval = 0;
            if (_installed)
            {
                string arguments = "";

                string fileName = _strInstalledPath + "\\Extranet.exe";

                //Check file exists or not
                if (File.Exists(fileName))
                {
                    // A non-empty strAuthType is appended after the disconnect argument with a
                    // separating space. Otherwise the disconnect argument is used alone.
                    if (!strAuthType.Equals(""))
                    {
                        arguments = NortelConstants.DisconnectArg + " " + strAuthType;
                    }
                    else
                    {
                        arguments = NortelConstants.DisconnectArg;
                    }
                }

                try
                {
                    Process GatewayManager = Process.Start(fileName, arguments);
                }
                catch (Exception e)
                {
                    _log.Error("ConnectVPN: Exception {0} {1}", e.Message, e.InnerException);
                    retval = 1;
                }
            }
            return retval;
        }

        /// <summary>
        /// File versions starting with "05" or "06" read Baynet.tbk. Every other version reads
        /// Profiles.dat. A missing file, or an uninstalled client, yields an empty string.
        /// </summary>
        public string GetGatewaysList()
        {
            string all = "";

            if (!_installed)
            {
                return string.Empty;
            }

            String gatewayFilePath = "";

            System.Diagnostics.FileVersionInfo extranetVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(_extranetExeFullName);
            String fileVersion = extranetVersionInfo.FileVersion;
            // The prefix test is on the FileVersion text, so a version string such as "05.01"
            // selects Baynet.tbk.
            if (fileVersion.StartsWith("05") || fileVersion.StartsWith("06"))
            {
                gatewayFilePath = _strInstalledPath + "\\Baynet.tbk";
            }
            else //This means old version client version is 04.xx 
            {
                gatewayFilePath = _strInstalledPath + "\\" + NortelConstants.OldVerProfileDatFile;
            }
            if (!File.Exists(gatewayFilePath))
            {
                _log.Info("No profile file found: {0}", gatewayFilePath);
                return all;
            }

            StreamReader reader = new StreamReader(gatewayFilePath);
            all = reader.ReadToEnd();
            reader.Close();
            _log.Info("Got gateway info: {0}", all);

            return all;
        }

        public string GetErrorString()
        {
            return string.Empty;
        }
    }
}
