using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using ODFWizard.Utils;
using sydeTix.Logger;

namespace ODFWizard
{
    /// <summary>
    /// What the wizard's pages share: the option lists, the devices detected, which later pages are
    /// already in the navigation journal, and the client service the detection must stop.
    /// </summary>
    public class ODFWizardHelper
    {
        private static readonly ODFWizardHelper _instance = new ODFWizardHelper();
        private readonly IAppLog _log = new AppLog("", true);

        public static ODFWizardHelper Instance
        {
            get { return _instance; }
        }

        private ODFWizardHelper()
        {
            Configstore = new ODFWizardConfigStore();
            Configstore.Initialize();
            detectedDevice = new List<DetectedDevice>();
        }

        public ODFWizardConfigStore Configstore { get; private set; }

        public List<DetectedDevice> detectedDevice { get; private set; }

        public bool DeviceInfoPage { get; set; }
        public bool DeviceSettingPage { get; set; }
        public bool FilesSavePage { get; set; }

        /// <summary>
        /// Detects the modems plugged in (it blocks while their ports are probed).
        /// </summary>
        public void GetDevices()
        {
            var errorResults = Configstore.Config != null ? Configstore.Config.ErrorResult : new List<string>();
            detectedDevice = ModemDetector.Detect(errorResults);
            _log.Info("{0} device(s) detected", detectedDevice.Count);
        }

        /// <summary>
        /// The folder of the tool, where the schemas stand.
        /// </summary>
        public string GetCurrentPath()
        {
            return Path.GetDirectoryName(typeof(ODFWizardHelper).Assembly.Location);
        }

        public bool ServiceRunning(string serviceName)
        {
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    return service.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception ex)
            {
                _log.Info("Service {0} not found: {1}", serviceName, ex.Message);
                return false;
            }
        }

        public void StopService(string serviceName)
        {
            ChangeService(serviceName, ServiceControllerStatus.Stopped);
        }

        public void StartService(string serviceName)
        {
            ChangeService(serviceName, ServiceControllerStatus.Running);
        }

        private void ChangeService(string serviceName, ServiceControllerStatus status)
        {
            try
            {
                using (var service = new ServiceController(serviceName))
                {
                    if (service.Status != status)
                    {
                        if (status == ServiceControllerStatus.Running)
                            service.Start();
                        else
                            service.Stop();
                        service.WaitForStatus(status, TimeSpan.FromMinutes(1));
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Cannot make service {0} {1}: {2}", serviceName, status, ex.Message);
            }
        }
    }
}
