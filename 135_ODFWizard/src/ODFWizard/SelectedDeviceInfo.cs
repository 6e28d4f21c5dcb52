using System.Collections.Generic;

namespace ODFWizard
{
    /// <summary>
    /// One port of a modem device as Windows lists it; portResponse tells whether it answered the
    /// AT probe.
    /// </summary>
    public class PortInfo
    {
        public string deviceDesc { get; set; }
        public string pnPEnum { get; set; }
        public string PnPID { get; set; }
        public string deviceClassGUID { get; set; }
        public bool portResponse { get; set; }
    }

    /// <summary>
    /// A detected modem device: its modem port, its additional (COM) and NDIS ports, and what it
    /// says it is.
    /// </summary>
    public class DetectedDevice
    {
        public DetectedDevice()
        {
            modemport = new PortInfo();
            comport = new PortInfo();
            ndisport = new PortInfo();
        }

        public PortInfo modemport { get; set; }
        public PortInfo comport { get; set; }
        public PortInfo ndisport { get; set; }
        public string manufacturer { get; set; }
        public string model { get; set; }
    }

    /// <summary>
    /// The device the wizard integrates and the settings chosen for it, shared by its pages and
    /// the file generation.
    /// </summary>
    public class SelectedDeviceInfo : DetectedDevice
    {
        private static readonly SelectedDeviceInfo _instance = new SelectedDeviceInfo();

        public static SelectedDeviceInfo Instance
        {
            get { return _instance; }
        }

        private SelectedDeviceInfo()
        {
            selectedFlags = new List<string>();
        }

        /// <summary>
        /// Makes the detected device the one integrated; the chosen settings stay.
        /// </summary>
        public void Select(DetectedDevice device)
        {
            modemport = device.modemport;
            comport = device.comport;
            ndisport = device.ndisport;
            manufacturer = device.manufacturer;
            model = device.model;
        }

        public DeviceTypeEnum DeviceType { get; set; }
        public string baudrate { get; set; }
        public string PnPShareID { get; set; }
        public string RatModeEnabled { get; set; }
        public string RadioEnabled { get; set; }
        public string DefaultNetworkType { get; set; }
        public string DeviceFamily { get; set; }

        /// <summary>
        /// In milliseconds.
        /// </summary>
        public string ResumeDelay { get; set; }
        public bool XP { get; set; }
        public bool Vista { get; set; }
        public bool Win7 { get; set; }
        public bool IsNdisConfigure { get; set; }
        public List<string> selectedFlags { get; set; }

        /// <summary>
        /// The generated device file, as shown on the last page.
        /// </summary>
        public string DisplayData { get; set; }
    }
}
