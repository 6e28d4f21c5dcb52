/*
 * Ensures a COM library is registered on this Windows machine. If it is not, the code registers it
 * silently with regsvr32 and then checks again. Detection runs as a chain that stops at the first
 * hit: first it tries to create the COM object, then it reads the InprocServer32 default value for
 * one fixed class GUID under HKLM and HKCR, and finally it scans every CLSID in HKCR. The DLL path
 * used for registration is built from an InstallPath registry value. Every method is static, and
 * the only state they share is the log set up in the static constructor.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using Microsoft.Win32;
using sydeTix.Constants;
using sydeTix.Logger;


namespace sydeTix.SoftwareUpdateAssistant
{ 
    public class SWUpdateAssistant: IDisposable
    {
        #region Constants
        /// <summary>
        /// Shared by every static method; it is assigned once in the static constructor, so it is
        /// ready before any check runs.
        /// </summary>
        private static readonly IAppLog _log;
        private const string COM_DLL_NAME = "OesisCom.dll";
        private const string OPSWAT_INSTALL_FOLDER = "opswat";
        /// <summary>
        /// Used only by the fast path, which looks up this one class directly instead of scanning
        /// all CLSIDs.
        /// </summary>
        private const string OESISCoreComClassGUID = "{D6E7D82D-3230-4374-BC81-8B580DB5CEDD}";
        #endregion


        /// <summary>
        /// Runs once before any static member is first used, so logging is configured before
        /// IsOPSWATLibraryRegistered can log.
        /// </summary>
        static SWUpdateAssistant()
        {
            AppLog.Initialize("BusPlugins.log", null);
            _log = new AppLog("`SWUpdateAssistant:", true);
        }

        /// <summary>
        /// Nothing to release, since the class keeps no instance fields and all work happens in
        /// static methods.
        /// </summary>
        public void Dispose()
        {

        }

        /// <summary>
        /// Returns true once regsvr32 has started and exited, whatever its exit code, so success
        /// here does not prove registration; the caller re-checks the registry afterwards.
        /// </summary>
        static bool RegisterOPSWATLibrary()
        {
            _log.Info("OPSWATLibrary registration started.");

            string dllPath = GetInstallpath();

            // File.Exists returns false for an empty string, so a missing InstallPath also ends
            // here.
            if (File.Exists(dllPath) == false)
            {
                _log.Info("Installed path is Null or empty, return false");
                return false;
            }

            try                                                
            {   
                // The /s switch suppresses regsvr32's message boxes, and the quotes keep a path
                // with spaces as one argument, e.g. /s "C:\Program Files\App\opswat\OesisCom.dll".
                string Args = "/s \"" + dllPath + "\"";
                
                System.Diagnostics.Process computeRegistration = new System.Diagnostics.Process();
                computeRegistration.StartInfo.FileName = "regsvr32.exe";
                computeRegistration.StartInfo.Arguments = Args;
                computeRegistration.StartInfo.UseShellExecute = false;
                computeRegistration.StartInfo.CreateNoWindow = true;
                computeRegistration.StartInfo.RedirectStandardOutput = true;
                
                computeRegistration.Start();

                // Blocking until regsvr32 finishes matters because the caller re-checks right
                // after, and that check must see the registry entries regsvr32 writes.
                computeRegistration.WaitForExit();
                computeRegistration.Close();

                return true;
            }
            catch(Exception e)
            {
                _log.Error("Exception while running regsvr32, return FALSE. Exception: {0}", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Tries the cheaper targeted checks first and falls back to the full CLSID scan only when
        /// they all miss; any exception counts as not registered.
        /// </summary>
        static bool IsOesisCOMRegistered()
        {
            _log.Info("Entering IsOesisCOMRegistered.");
            
            bool oesisCOMFound = false;
            try
            {
                oesisCOMFound = IsOesisCOMRegisteredFast();
                if (oesisCOMFound)
                {
                    return oesisCOMFound;
                }
                oesisCOMFound = IsOesisComRegisteredHKCR();
                if (oesisCOMFound)
                {
                    return oesisCOMFound;
                }
                                
            }
            catch (Exception e)
            {
                _log.Error("Exception on IsOesisCOMRegistered, Exception: {0}, Return as Opswat Unregistered.", e.Message);
                return false;
            }

            return oesisCOMFound;
        }

        /// <summary>
        /// Walks every subkey of HKCR\CLSID and looks for any class whose in-process server path
        /// points at the DLL, whatever GUID it was registered under; this can be slow on machines
        /// with many classes.
        /// </summary>
        static bool IsOesisComRegisteredHKCR()
        {
            bool oesisCOMFound = false;
            try
            {
                RegistryKey oPSWATKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("CLSID");
                string[] oPSWATSubKeyNames = oPSWATKey.GetSubKeyNames();
                string oPSWATSubKeyName = "";

                for (int i = 0; i < oPSWATSubKeyNames.Length; i++)
                {                    
                    oPSWATSubKeyName = oPSWATSubKeyNames[i];
                    // The double negation means only subkey names that begin with "{" (GUID-shaped
                    // names) are examined.
                    if (!(oPSWATSubKeyName.Substring(0, 1) != "{"))
                    {
                        // Classes without an InprocServer32 subkey return null here and are only
                        // logged, so the scan continues.
                        RegistryKey clsidCurKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("CLSID\\" + oPSWATSubKeyName + "\\InprocServer32");
                        if (clsidCurKey == null)
                        {
                            _log.Verbose("IsOesisComRegisteredHKCR:could not read {0}", "CLSID\\" + oPSWATSubKeyName + "\\InprocServer32");
                        }
                        else
                        {
                            // The "" fallback for a missing default value keeps ToString from
                            // running on null.
                            string sValue = clsidCurKey.GetValue("", "").ToString();
                            // Both substrings must be present, and Contains is case-sensitive:
                            // "C:\App\opswat\OesisCom.dll" matches, but "C:\App\lib\OesisCom.dll"
                            // does not because it lacks the folder name.
                            if ((!string.IsNullOrEmpty(sValue)) && (sValue.Contains(COM_DLL_NAME) && sValue.Contains(OPSWAT_INSTALL_FOLDER)))
                            {
                                oesisCOMFound = true;
                                _log.Info("IsOesisComRegisteredHKCR:Oesis COM found Registered");
                                break;
                            }
                        }
                    }
                }
                return oesisCOMFound;
            }
            catch (Exception e)
            {
                _log.Error("Exception on IsOesisComRegisteredHKCR, Exception: {0}, Return as Opswat Unregistered.", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Three checks run in order, and each returns at its first hit; an exception in any of
        /// them skips the rest and yields false.
        /// </summary>
        static bool IsOesisCOMRegisteredFast()
        {
            _log.Info("Entering IsOesisCOMRegisteredFast.");
            bool oesisCOMFound = false;
            try
            {                
                //byInit
                oesisCOMFound = IsOesisComRegisteredByInit();
                if (oesisCOMFound)
                {
                    return oesisCOMFound;
                }

                //Search in HKLM
                using (RegistryKey clsidKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Classes\\CLSID\\" + OESISCoreComClassGUID + "\\InprocServer32"))
                {
                    // HKLM\Software\Classes holds machine-wide registrations, which is where
                    // regsvr32 run elevated writes them.
                    if (clsidKey == null)
                    {
                        _log.Info("IsOesisCOMRegisteredFast:HKLM::could not read {0}", "Software\\Classes\\CLSID\\" + OESISCoreComClassGUID + "\\InprocServer32");
                    }
                    else
                    {
                        string sValue = clsidKey.GetValue("", "").ToString();
                        if ((!string.IsNullOrEmpty(sValue)) && (sValue.Contains(COM_DLL_NAME) && sValue.Contains(OPSWAT_INSTALL_FOLDER)))
                        {
                            oesisCOMFound = true;
                            _log.Info("IsOesisCOMRegisteredFast:HKLM::Oesis COM found Registered");
                            return oesisCOMFound;
                        }
                    }
                }
                // The HKCR view merges machine and per-user class registrations, so this can find
                // a per-user registration that the HKLM lookup missed.
                using (RegistryKey clsidKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("CLSID\\" + OESISCoreComClassGUID + "\\InprocServer32"))
                {
                    if (clsidKey == null)
                    {
                        _log.Info("IsOesisCOMRegisteredFast:HKCR::could not read {0}", "CLSID\\" + OESISCoreComClassGUID + "\\InprocServer32");
                        // Returning here gives the same false result as falling through to the
                        // end.
                        return oesisCOMFound;
                    }

                    string sValue = clsidKey.GetValue("", "").ToString();

                    if ((!string.IsNullOrEmpty(sValue)) && (sValue.Contains(COM_DLL_NAME) && sValue.Contains(OPSWAT_INSTALL_FOLDER)))
                    {
                        oesisCOMFound = true;
                        _log.Info("IsOesisCOMRegisteredFast:HKCR::Oesis COM found Registered");
                        return oesisCOMFound;
                    }
                }

            }
            catch (Exception e)
            {
                _log.Error("Exception on IsOesisCOMRegisteredFast, Exception: {0}, Return as Opswat Unregistered.", e.Message);
            }

            return oesisCOMFound;
        }

        /// <summary>
        /// Creating the object succeeds only if COM can activate the class, so this also catches a
        /// registry entry that points at a DLL that no longer loads; activation failures throw and
        /// are logged as not registered.
        /// </summary>
        static bool IsOesisComRegisteredByInit()
        {
            _log.Info("Entering IsOesisComRegisteredByInit.");

            bool oesisCOMFound = false;

            try
            {
                var opswatAPI = new OESISComLib.OESISCoreComClass();
                if (opswatAPI != null)
                {
                    oesisCOMFound = true;
                    _log.Info("IsOesisComRegisteredByInit:Oesis COM found Registered");
                }
            }
            catch(Exception e)
            {
                _log.Error("Exception on IsOesisComRegisteredByInit, Exception: {0}, Return as Opswat Unregistered.", e.Message);
            }
            return oesisCOMFound;
        }

        /// <summary>
        /// Returns 0 when the library is registered, either already or after a registration
        /// attempt, and 1 otherwise or on an exception; parameter and outputstr are neither read
        /// nor written.
        /// </summary>
        public static int IsOPSWATLibraryRegistered(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                _log.Info("Check if Oesis COM Registered.");
                bool oesisCOMFound = IsOesisCOMRegistered();
               
                if (!oesisCOMFound)
                {
                    _log.Info("Oesis COM not registered. Start registration.");
                    // This result is overwritten by the re-check below, so only the registry state
                    // after regsvr32 decides the return value.
                    oesisCOMFound = RegisterOPSWATLibrary();

                    _log.Info("Re-check if Oesis COM Registered.");
                    oesisCOMFound = IsOesisCOMRegistered();                    

                    if (oesisCOMFound)
                    {
                        _log.Info("Oesis COM is registered.");
                    }
                    else
                    {
                        _log.Info("Oesis COM could not be registered.");
                    }
                }
                return oesisCOMFound ? 0 : 1;
            }
            catch(Exception e)
            {
                _log.Error("Exception on IsOPSWATLibraryRegistered, Exception: {0}, Return as Opswat Unregistered.", e.Message);
                return 1;
            }
            
        }

        /// <summary>
        /// Returns an empty string when the key or the InstallPath value is missing or unreadable,
        /// and RegisterOPSWATLibrary treats that as failure.
        /// </summary>
        static string GetInstallpath()
        {
            _log.Info("GetInstallpath function entered.");

            String installPath = string.Empty;
            RegistryKey regKeyLM;
            try
            {
                regKeyLM = Registry.LocalMachine.OpenSubKey(
                                            Consts.LocalMachine_MobilityClientRegistryPath,
                                            false);

                if (regKeyLM != null)
                {
                    // A missing value yields null, which the cast accepts and the IsNullOrEmpty
                    // test below handles.
                    installPath = (string)regKeyLM.GetValue("InstallPath");
                    regKeyLM.Close();
                }
            }
            catch (Exception ex)
            {
                _log.Info("GetInstallpath exception while opening the registry:{0}",ex.Message);
            }

            if(string.IsNullOrEmpty(installPath) == false)
            {
                // Prevents a doubled separator: both "C:\App" and "C:\App\" become
                // "C:\App\opswat\OesisCom.dll".
                if(installPath.EndsWith("\\") == false)
                {
                    installPath += "\\";
                }
                installPath += "opswat\\OesisCom.dll";
            }
            _log.Info("Installpath is: {0}.", installPath);

            return installPath;
        }
    }
}
