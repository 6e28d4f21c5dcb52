/*
 * Turns the device the user picked in the wizard, read from SelectedDeviceInfo.Instance, into
 * three kinds of XML record and writes them to disk. Each Get method builds a new single-device
 * DeviceDB, stores it in its public static field and returns it, or returns a boxed false when any
 * step throws. SaveXMLFiles does not rebuild the GPRS or CDMA record; it writes whatever gprsdb or
 * cdmadb last held, so a Get call, such as the one made by ODFWizardValidate, has to come first.
 * The admin device file is written once for each selected Windows version.
 */
using System;
using System.Collections.Generic;
using ODFWizard.ConfigMgr.MbLiteGprs;
using ODFWizard.ConfigMgr.MbLiteCdma;
using ODFWizard.ConfigMgr.Devices;
using System.Xml.Serialization;
using System.IO;
using ODFWizard.Utils;
using sydeTix.Logger;

namespace ODFWizard
{
    class ODFWizardXMLStore
    {
        /// <summary>
        /// Each field holds the last record built by its Get method, and SaveXMLFiles reads them. A
        /// failed build can leave a field holding a partly filled object.
        /// </summary>
        public static ODFWizard.ConfigMgr.MbLiteCdma.DeviceDB cdmadb;
        public static ODFWizard.ConfigMgr.MbLiteGprs.DeviceDB gprsdb;
        public static ODFWizard.ConfigMgr.Devices.DeviceDB devicesdb;
        private IAppLog _log;
        /// <summary>
        /// The constructor is private and every other member is static, so the class is used only
        /// through its static methods and fields.
        /// </summary>
        private ODFWizardXMLStore()
        {
            _log = new AppLog("", true);
        }
        /// <summary>
        /// Fills a CDMA record: the modem port is always written, and the additional and NDIS ports
        /// only when their conditions hold. Model, manufacturer, settings and the default network
        /// type follow.
        /// </summary>
        public static object GetMBLiteCdmaXMLObj()
        {
            try
            {
                // The field is assigned before filling, so if a later step throws, the partly
                // filled object stays in cdmadb while the caller gets false.
                cdmadb = new ODFWizard.ConfigMgr.MbLiteCdma.DeviceDB();
                cdmadb.version = "1.0";
                cdmadb.FileVersion = "4.6.0.1";
                // The list always holds exactly one device, with the fixed id 3001. version and
                // FileVersion are constants as well, whatever device was selected.
                cdmadb.DeviceList = new ODFWizard.ConfigMgr.MbLiteCdma.Device[1];

                cdmadb.DeviceList[0] = new ODFWizard.ConfigMgr.MbLiteCdma.Device();
                cdmadb.DeviceList[0].id = "3001";

                cdmadb.DeviceList[0].RegInfo = new ODFWizard.ConfigMgr.MbLiteCdma.RegInfo();
                cdmadb.DeviceList[0].RegInfo.ModemPort = new ODFWizard.ConfigMgr.MbLiteCdma.ModemPort();
                // Follows the XmlSerializer Specified pattern: when portResponse is false the
                // PrimaryPort element is left out, and when it is true PrimaryPort is written as
                // true.
                cdmadb.DeviceList[0].RegInfo.ModemPort.PrimaryPortSpecified = SelectedDeviceInfo.Instance.modemport.portResponse;
                cdmadb.DeviceList[0].RegInfo.ModemPort.PrimaryPort = SelectedDeviceInfo.Instance.modemport.portResponse;
                cdmadb.DeviceList[0].RegInfo.ModemPort.PortName = SelectedDeviceInfo.Instance.modemport.deviceDesc;
                cdmadb.DeviceList[0].RegInfo.ModemPort.PnPEnum = SelectedDeviceInfo.Instance.modemport.pnPEnum;
                cdmadb.DeviceList[0].RegInfo.ModemPort.PnPID = SelectedDeviceInfo.Instance.modemport.PnPID;
                cdmadb.DeviceList[0].RegInfo.ModemPort.DeviceClassGUID = SelectedDeviceInfo.Instance.modemport.deviceClassGUID;

                // The additional port is added only when the COM port has a non-empty description;
                // an empty or null deviceDesc leaves AdditionalPort null. Unlike the modem port,
                // it carries no DeviceClassGUID.
                if (!String.IsNullOrEmpty(SelectedDeviceInfo.Instance.comport.deviceDesc))
                {
                    cdmadb.DeviceList[0].RegInfo.AdditionalPort = new ODFWizard.ConfigMgr.MbLiteCdma.AdditionalPort();
                    cdmadb.DeviceList[0].RegInfo.AdditionalPort.PrimaryPortSpecified = SelectedDeviceInfo.Instance.comport.portResponse;
                    cdmadb.DeviceList[0].RegInfo.AdditionalPort.PrimaryPort = SelectedDeviceInfo.Instance.comport.portResponse;
                    cdmadb.DeviceList[0].RegInfo.AdditionalPort.PortName = SelectedDeviceInfo.Instance.comport.deviceDesc;
                    cdmadb.DeviceList[0].RegInfo.AdditionalPort.PnPEnum = SelectedDeviceInfo.Instance.comport.pnPEnum;
                    cdmadb.DeviceList[0].RegInfo.AdditionalPort.PnPID = SelectedDeviceInfo.Instance.comport.PnPID;
                }

                // NDIS data needs both the IsNdisConfigure choice and a non-empty NDIS
                // description; if either is missing, NDISPort stays null.
                if ((SelectedDeviceInfo.Instance.IsNdisConfigure) && (!String.IsNullOrEmpty(SelectedDeviceInfo.Instance.ndisport.deviceDesc)))
                {
                    cdmadb.DeviceList[0].RegInfo.NDISPort = new ODFWizard.ConfigMgr.MbLiteCdma.NDISPort();
                    cdmadb.DeviceList[0].RegInfo.NDISPort.PortName = SelectedDeviceInfo.Instance.ndisport.deviceDesc;
                    cdmadb.DeviceList[0].RegInfo.NDISPort.PnPEnum = SelectedDeviceInfo.Instance.ndisport.pnPEnum;
                    cdmadb.DeviceList[0].RegInfo.NDISPort.PnPID = SelectedDeviceInfo.Instance.ndisport.PnPID;
                    cdmadb.DeviceList[0].RegInfo.NDISPort.DeviceClassGUID = SelectedDeviceInfo.Instance.ndisport.deviceClassGUID;
                }


                cdmadb.DeviceList[0].DeviceInfo = new ODFWizard.ConfigMgr.MbLiteCdma.DeviceInfo();
                cdmadb.DeviceList[0].DeviceInfo.Model = SelectedDeviceInfo.Instance.model;
                cdmadb.DeviceList[0].DeviceInfo.Manufacturer = SelectedDeviceInfo.Instance.manufacturer;

                cdmadb.DeviceList[0].DeviceSettings = new ODFWizard.ConfigMgr.MbLiteCdma.DeviceSettings();
                cdmadb.DeviceList[0].DeviceSettings.BaudRate = SelectedDeviceInfo.Instance.baudrate;
                cdmadb.DeviceList[0].DeviceSettings.PnpIDShared = SelectedDeviceInfo.Instance.PnPShareID;
                // The single ResumeDelay value is copied to all three Windows versions.
                cdmadb.DeviceList[0].DeviceSettings.ResumeDelay = new ODFWizard.ConfigMgr.MbLiteCdma.ResumeDelay();
                cdmadb.DeviceList[0].DeviceSettings.ResumeDelay.WinXP = SelectedDeviceInfo.Instance.ResumeDelay;
                cdmadb.DeviceList[0].DeviceSettings.ResumeDelay.Vista = SelectedDeviceInfo.Instance.ResumeDelay;
                cdmadb.DeviceList[0].DeviceSettings.ResumeDelay.Win7 = SelectedDeviceInfo.Instance.ResumeDelay;

                cdmadb.DeviceList[0].DeviceSettings.DeviceFlags = new List<String>();
                // Flags are copied in selection order, then a final "0" entry is appended.
                // Selected flags 4 and 8 give 4, 8, 0, and with nothing selected the list holds
                // only 0.
                for (int i = 0; i < SelectedDeviceInfo.Instance.selectedFlags.Count; i++)
                {
                    cdmadb.DeviceList[0].DeviceSettings.DeviceFlags.Add(SelectedDeviceInfo.Instance.selectedFlags[i]);
                }
                cdmadb.DeviceList[0].DeviceSettings.DeviceFlags.Add("0");

                cdmadb.DeviceList[0].DeviceFunctionality = new ODFWizard.ConfigMgr.MbLiteCdma.DeviceFunctionality();
                cdmadb.DeviceList[0].DeviceFunctionality.NetworkType = new ODFWizard.ConfigMgr.MbLiteCdma.NetworkType();
                cdmadb.DeviceList[0].DeviceFunctionality.NetworkType.DefaultOutput = SelectedDeviceInfo.Instance.DefaultNetworkType;

                return cdmadb;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Builds the GPRS record with the same port, device-info, baud-rate, resume-delay and
        /// flag-copy steps as the CDMA one. It adds RAT mode and SMS settings, appends no "0" flag
        /// and names the network element GetNetworkType.
        /// </summary>
        public static object GetMBLiteGprsXMLObj()
        {
            try
            {
                gprsdb = new ODFWizard.ConfigMgr.MbLiteGprs.DeviceDB();
                gprsdb.version = "1.0";
                gprsdb.FileVersion = "4.6.0.1";
                gprsdb.DeviceList = new ODFWizard.ConfigMgr.MbLiteGprs.Device[1];

                gprsdb.DeviceList[0] = new ODFWizard.ConfigMgr.MbLiteGprs.Device();
                gprsdb.DeviceList[0].id = "3001";

                gprsdb.DeviceList[0].RegInfo = new ODFWizard.ConfigMgr.MbLiteGprs.RegInfo();
                gprsdb.DeviceList[0].RegInfo.ModemPort = new ODFWizard.ConfigMgr.MbLiteGprs.ModemPort();
                gprsdb.DeviceList[0].RegInfo.ModemPort.PrimaryPortSpecified = SelectedDeviceInfo.Instance.modemport.portResponse;
                gprsdb.DeviceList[0].RegInfo.ModemPort.PrimaryPort = SelectedDeviceInfo.Instance.modemport.portResponse;
                gprsdb.DeviceList[0].RegInfo.ModemPort.PortName = SelectedDeviceInfo.Instance.modemport.deviceDesc;
                gprsdb.DeviceList[0].RegInfo.ModemPort.PnPEnum = SelectedDeviceInfo.Instance.modemport.pnPEnum;
                gprsdb.DeviceList[0].RegInfo.ModemPort.PnPID = SelectedDeviceInfo.Instance.modemport.PnPID;
                gprsdb.DeviceList[0].RegInfo.ModemPort.DeviceClassGUID = SelectedDeviceInfo.Instance.modemport.deviceClassGUID;

                if (!String.IsNullOrEmpty(SelectedDeviceInfo.Instance.comport.deviceDesc))
                {
                    gprsdb.DeviceList[0].RegInfo.AdditionalPort = new ODFWizard.ConfigMgr.MbLiteGprs.AdditionalPort();
                    gprsdb.DeviceList[0].RegInfo.AdditionalPort.PrimaryPortSpecified = SelectedDeviceInfo.Instance.comport.portResponse;
                    gprsdb.DeviceList[0].RegInfo.AdditionalPort.PrimaryPort = SelectedDeviceInfo.Instance.comport.portResponse;
                    gprsdb.DeviceList[0].RegInfo.AdditionalPort.PortName = SelectedDeviceInfo.Instance.comport.deviceDesc;
                    gprsdb.DeviceList[0].RegInfo.AdditionalPort.PnPEnum = SelectedDeviceInfo.Instance.comport.pnPEnum;
                    gprsdb.DeviceList[0].RegInfo.AdditionalPort.PnPID = SelectedDeviceInfo.Instance.comport.PnPID;
                }

                if ((SelectedDeviceInfo.Instance.IsNdisConfigure) && (!String.IsNullOrEmpty(SelectedDeviceInfo.Instance.ndisport.deviceDesc)))
                {
                    gprsdb.DeviceList[0].RegInfo.NDISPort = new ODFWizard.ConfigMgr.MbLiteGprs.NDISPort();
                    gprsdb.DeviceList[0].RegInfo.NDISPort.PortName = SelectedDeviceInfo.Instance.ndisport.deviceDesc;
                    gprsdb.DeviceList[0].RegInfo.NDISPort.PnPEnum = SelectedDeviceInfo.Instance.ndisport.pnPEnum;
                    gprsdb.DeviceList[0].RegInfo.NDISPort.PnPID = SelectedDeviceInfo.Instance.ndisport.PnPID;
                    gprsdb.DeviceList[0].RegInfo.NDISPort.DeviceClassGUID = SelectedDeviceInfo.Instance.ndisport.deviceClassGUID;
                }

                gprsdb.DeviceList[0].DeviceInfo = new ODFWizard.ConfigMgr.MbLiteGprs.DeviceInfo();
                gprsdb.DeviceList[0].DeviceInfo.Model = SelectedDeviceInfo.Instance.model;
                gprsdb.DeviceList[0].DeviceInfo.Manufacturer = SelectedDeviceInfo.Instance.manufacturer;

                gprsdb.DeviceList[0].DeviceSettings = new ODFWizard.ConfigMgr.MbLiteGprs.DeviceSettings();
                gprsdb.DeviceList[0].DeviceSettings.BaudRate = SelectedDeviceInfo.Instance.baudrate;
                gprsdb.DeviceList[0].DeviceSettings.PnpIDShared = SelectedDeviceInfo.Instance.PnPShareID;
                gprsdb.DeviceList[0].DeviceSettings.RatModeEnabled = SelectedDeviceInfo.Instance.RatModeEnabled;
                // SMS send and receive are always written, both as false, because their Specified
                // flags are set to true.
                gprsdb.DeviceList[0].DeviceSettings.SMSSendSpecified = true;
                gprsdb.DeviceList[0].DeviceSettings.SMSReceiveSpecified = true;
                gprsdb.DeviceList[0].DeviceSettings.SMSSend = false;
                gprsdb.DeviceList[0].DeviceSettings.SMSReceive = false;
                gprsdb.DeviceList[0].DeviceSettings.ResumeDelay = new ODFWizard.ConfigMgr.MbLiteGprs.ResumeDelay();
                gprsdb.DeviceList[0].DeviceSettings.ResumeDelay.WinXP = SelectedDeviceInfo.Instance.ResumeDelay;
                gprsdb.DeviceList[0].DeviceSettings.ResumeDelay.Vista = SelectedDeviceInfo.Instance.ResumeDelay;
                gprsdb.DeviceList[0].DeviceSettings.ResumeDelay.Win7 = SelectedDeviceInfo.Instance.ResumeDelay;
                gprsdb.DeviceList[0].DeviceSettings.DeviceFlags = new List<string>();
                for (int i = 0; i < SelectedDeviceInfo.Instance.selectedFlags.Count; i++)
                {
                    gprsdb.DeviceList[0].DeviceSettings.DeviceFlags.Add(SelectedDeviceInfo.Instance.selectedFlags[i]);
                }

                gprsdb.DeviceList[0].DeviceFunctionality = new ODFWizard.ConfigMgr.MbLiteGprs.DeviceFunctionality();
                gprsdb.DeviceList[0].DeviceFunctionality.GetNetworkType = new ODFWizard.ConfigMgr.MbLiteGprs.GetNetworkType();
                gprsdb.DeviceList[0].DeviceFunctionality.GetNetworkType.DefaultOutput = SelectedDeviceInfo.Instance.DefaultNetworkType;
                // SetRatMode and its Family are added only when RatModeEnabled converts to true;
                // if the conversion throws, the catch below returns false.
                if (Convert.ToBoolean(SelectedDeviceInfo.Instance.RatModeEnabled))
                {
                    gprsdb.DeviceList[0].DeviceFunctionality.SetRatMode = new ODFWizard.ConfigMgr.MbLiteGprs.SetRatMode();
                    gprsdb.DeviceList[0].DeviceFunctionality.SetRatMode.Family = SelectedDeviceInfo.Instance.DeviceFamily;
                }
                return gprsdb;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Builds the admin device record from model and manufacturer only; ports and settings are
        /// not part of it.
        /// </summary>
        public static object GetDevicesXMLobj()
        {
            try
            {
                devicesdb = new ODFWizard.ConfigMgr.Devices.DeviceDB();
                devicesdb.version = "1.0";
                devicesdb.FileVersion = "4.6.0.1";
                devicesdb.DeviceList = new ODFWizard.ConfigMgr.Devices.Device[1];

                devicesdb.DeviceList[0] = new ODFWizard.ConfigMgr.Devices.Device();
                devicesdb.DeviceList[0].id = "3001";

                devicesdb.DeviceList[0].Model = SelectedDeviceInfo.Instance.model;
                devicesdb.DeviceList[0].Mfg = SelectedDeviceInfo.Instance.manufacturer;
                // GSM selects the GPRS binary, and every other device type, CDMA included, selects
                // the CDMA binary.
                if (SelectedDeviceInfo.Instance.DeviceType == DeviceTypeEnum.GSM)
                {
                    devicesdb.DeviceList[0].Bin = ODFWizard.ConfigMgr.Devices.Bin.ApplicationMBLiteGprsdll;
                }
                else
                {
                    devicesdb.DeviceList[0].Bin = ODFWizard.ConfigMgr.Devices.Bin.ApplicationMBLiteCdmadll;
                }
                // Implementation type, version and status are the same for every device.
                devicesdb.DeviceList[0].ImplType = ODFWizard.ConfigMgr.Devices.ImplType.ImplV2;
                devicesdb.DeviceList[0].Ver = ODFWizard.ConfigMgr.Devices.Ver.Item1001;
                devicesdb.DeviceList[0].Status = ODFWizard.ConfigMgr.Devices.Status.InUse;

                return devicesdb;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Writes the files into strPath, replacing files of the same name: MBLiteGprs.xml for GSM
        /// or MBLiteCdma.xml for CDMA, then one admin file for each chosen Windows version. GSM
        /// with XP and Win7 selected gives MBLiteGprs.xml, AdminWWDevices.xml and
        /// AdminWWDevicesWin7.xml. Any exception returns false, and files already written stay on
        /// disk.
        /// </summary>
        public static Boolean SaveXMLFiles(String strPath)
        {
            try
            {
                // For a device type that is neither GSM nor CDMA, no MBLite file is written.
                if (SelectedDeviceInfo.Instance.DeviceType == DeviceTypeEnum.GSM)
                {
                    XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                    namespaces.Add("noNamespaceSchemaLocation", "RulesMBLiteGprs.xsd");
                    namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");

                    XmlSerializer serializer = new XmlSerializer(typeof(ODFWizard.ConfigMgr.MbLiteGprs.DeviceDB));
                    FileStream filestream = new FileStream(Path.Combine(strPath, "MBLiteGprs.xml"), FileMode.Create);
                    // gprsdb is the object left by the last GetMBLiteGprsXMLObj call; it is not
                    // rebuilt here.
                    serializer.Serialize(filestream, gprsdb, namespaces);
                    filestream.Close();

                }
                else if (SelectedDeviceInfo.Instance.DeviceType == DeviceTypeEnum.CDMA)
                {
                    XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                    namespaces.Add("noNamespaceSchemaLocation", "RulesMBLiteCdma.xsd");
                    namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");

                    XmlSerializer serializer = new XmlSerializer(typeof(ODFWizard.ConfigMgr.MbLiteCdma.DeviceDB));
                    FileStream filestream = new FileStream(Path.Combine(strPath, "MBLiteCdma.xml"), FileMode.Create);
                    serializer.Serialize(filestream, cdmadb, namespaces);
                    filestream.Close();
                }
                // The admin files are written only when at least one Windows version is selected.
                if (SelectedDeviceInfo.Instance.XP || SelectedDeviceInfo.Instance.Vista || SelectedDeviceInfo.Instance.Win7)
                {
                    XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                    namespaces.Add("schemaLocation", "http://www.sydetix.com/ns/wwdfdb RulesAdminDevicesFile.xsd");
                    namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                    namespaces.Add("wwdfdb", "http://www.sydetix.com/ns/wwdfdb");

                    // This serializer gets wwdfdb as its default namespace, so elements without a
                    // namespace of their own are placed in it.
                    XmlSerializer serializer = new XmlSerializer(typeof(ODFWizard.ConfigMgr.Devices.DeviceDB), "http://www.sydetix.com/ns/wwdfdb");
                    if (SelectedDeviceInfo.Instance.XP)
                    {
                        FileStream filestream = new FileStream(Path.Combine(strPath, "AdminWWDevices.xml"), FileMode.Create);
                        // The XP and Vista files rebuild the admin record through
                        // GetDevicesXMLobj, which also refreshes devicesdb.
                        serializer.Serialize(filestream, ODFWizardXMLStore.GetDevicesXMLobj(), namespaces);
                        filestream.Close();
                    }
                    if (SelectedDeviceInfo.Instance.Vista)
                    {
                        FileStream filestream = new FileStream(Path.Combine(strPath, "AdminWWDevicesVista.xml"), FileMode.Create);
                        serializer.Serialize(filestream, ODFWizardXMLStore.GetDevicesXMLobj(), namespaces);
                        filestream.Close();
                    }
                    if (SelectedDeviceInfo.Instance.Win7)
                    {
                        FileStream filestream = new FileStream(Path.Combine(strPath, "AdminWWDevicesWin7.xml"), FileMode.Create);
                        // The Win7 file writes devicesdb as it stands. It is current when XP or
                        // Vista was also selected; otherwise it is whatever the last
                        // GetDevicesXMLobj call left, for example the one made by
                        // ValidateAdminDevices.
                        serializer.Serialize(filestream, devicesdb, namespaces);
                        filestream.Close();
                    }
                }

            }
            catch
            {
                return false;
            }
            return true;

        }
    }
}
