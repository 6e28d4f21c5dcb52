using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading;
using sydeTix.Logger;

namespace sydeTix.JunosPulseVPN
{
    public class Utils
    {
        /// <summary>
        /// Checks if an process with given process name is running..
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public static bool IsProcessRunning(string processName)
        {
            Process[] processList = Process.GetProcessesByName(processName);

            if (processList.Length > 0)
            {
                return true;
            }

            return false;

        }


        /// <summary>
        ///If profile has One and Half click configuration (authentication by certificate), and Pulse Control App was in the background, then it
        ///would take forever for the command line process to return. Hence, this function is introduced for that purpose only. 
        ///sydeTix Control will call this function if it needs to connect the VPN and it detects that the Pulse Control 
        ///is running already which can happen in a 1.5 click profile..
        /// </summary>
        /// <returns></returns>
        public static bool ShutdownPulseAppIfRunning()
        {
            bool result = false;

            try
            {
                if (IsProcessRunning(JunosPulseConstants.PulseProcessName) == true)
                {
                    // Every matching process is killed, and the loop below waits until
                    // every Pulse process has gone.
                    Process[] processStr = Process.GetProcessesByName(JunosPulseConstants.PulseProcessName);
                    if (processStr.Length > 0)
                    {
                        foreach (Process processObj in processStr)
                        {
                            processObj.Kill();
                        }

                        // The wait is limited: if a Pulse process never exits, false is returned.
                        // Polling runs every 250 ms.
                        int attempts = 0;
                        while (result == false && attempts < 40)
                        {
                            attempts++;
                            Thread.Sleep(250);

                            processStr = Process.GetProcessesByName(JunosPulseConstants.PulseProcessName);
                            if (processStr.Length == 0)
                            {
                                result = true;
                            }
                        }
                    }
                    else
                    {
                        result = true;
                    }
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception)
            {
                result = false;
            }


            return result;
        }

        /// <summary>
        /// Gets the Junos intergration folder path from the Registry in case of Pulse Version 1
        /// Junos Integration proper path example: "C:\Program Files\Common Files\Juniper Networks\Integration\\pulselauncher.exe".
        /// </summary>
        /// <returns></returns>
        public static string GetJunosIntegrationPathFromRegistry()
        {
            string integrationPath = string.Empty;

            RegistryKey localMach = Registry.LocalMachine;
            try
            {
                integrationPath = GetStringValue(localMach, JunosPulseConstants.JUNOS_REGPATH, JunosPulseConstants.JUNOS_INTEGRATION);
            }
            catch (Exception e)
            {
                e.ToString();
            }

            // The value read from the registry includes the executable name; the part after the
            // last backslash is removed to leave the folder. A missing value gives an empty path.
            if (string.IsNullOrEmpty(integrationPath))
            {
                return string.Empty;
            }

            int index = integrationPath.LastIndexOf(JunosPulseConstants.BACKSLASH);
            integrationPath = integrationPath.Remove(index);

            return integrationPath;
        }

        /// <summary>
        /// Helper function to fetch the string value from Registry..
        /// </summary>
        /// <param name="hiveKey"></param>
        /// <param name="strSubKey"></param>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public static string GetStringValue(RegistryKey hiveKey, string strSubKey, string strValue)
        {
            object objValue = null;
            RegistryKey hive = null;

            try
            {
                hive = hiveKey.OpenSubKey(strSubKey);

                if (hive == null)
                {
                    // Returns null without closing the key when the subkey or the value is
                    // missing. On success the hive passed in is closed too, so callers must not
                    // reuse it.
                    return null;
                }

                objValue = hive.GetValue(strValue);
                if (objValue == null)
                {
                    return null;
                }

                hive.Close();
                hiveKey.Close();
            }
            catch (Exception e)
            {
                e.ToString();
                return null;
            }

            return objValue.ToString();
        }
    }
}
