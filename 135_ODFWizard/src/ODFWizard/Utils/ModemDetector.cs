using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using sydeTix.Logger;

namespace ODFWizard.Utils
{
    /// <summary>
    /// Finds the modems Windows lists (WMI's Win32_POTSModem) and asks each on its port who made it
    /// and what it is (AT+CGMI, AT+CGMM); a port that answers with one of the error results, or not
    /// at all, has not responded.
    /// </summary>
    internal static class ModemDetector
    {
        private const string ModemClassGuid = "{4D36E96D-E325-11CE-BFC1-08002BE10318}";
        private static readonly IAppLog _log = new AppLog("", true);

        public static List<DetectedDevice> Detect(List<string> errorResults)
        {
            var devices = new List<DetectedDevice>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Description, PNPDeviceID, AttachedTo FROM Win32_POTSModem"))
                {
                    foreach (ManagementBaseObject modem in searcher.Get())
                    {
                        string pnpId = (string)modem["PNPDeviceID"] ?? string.Empty;
                        var device = new DetectedDevice();
                        device.modemport.deviceDesc = (string)modem["Description"];
                        device.modemport.PnPID = pnpId;
                        device.modemport.pnPEnum = pnpId.Split('\\')[0];
                        device.modemport.deviceClassGUID = ModemClassGuid;
                        string port = (string)modem["AttachedTo"];
                        device.manufacturer = Ask(port, "AT+CGMI", errorResults);
                        device.model = Ask(port, "AT+CGMM", errorResults);
                        device.modemport.portResponse = device.manufacturer != null;
                        devices.Add(device);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Modem detection failed: {0}", ex.Message);
            }
            return devices;
        }

        /// <summary>
        /// The first line of the modem's answer, or null when it gives none or an error result.
        /// </summary>
        private static string Ask(string portName, string command, List<string> errorResults)
        {
            try
            {
                using (var port = new SerialPort(portName) { ReadTimeout = 3000, WriteTimeout = 3000, NewLine = "\r\n" })
                {
                    port.Open();
                    port.Write(command + "\r");
                    string line;
                    while ((line = port.ReadLine().Trim()) == command || line.Length == 0)
                    {
                    }
                    return errorResults.Any(e => line.StartsWith(e, StringComparison.OrdinalIgnoreCase)) || line == "OK" ? null : line;
                }
            }
            catch (Exception ex)
            {
                _log.Info("No answer to {0} on {1}: {2}", command, portName, ex.Message);
                return null;
            }
        }
    }
}
