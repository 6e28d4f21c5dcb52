/*
 * Builds an account identity string, uploads queued record files and detects the venue of a
 * network adapter. SqmIdentity is a lazily created single instance that rereads the master
 * account's attributes on each IsEmpty or Value read and fills a format template from them.
 * SQMUploader runs a timer that walks each subfolder of a shared queue folder. It renames each XML
 * file while sending it through an external command, then deletes it or renames it to a pending
 * file. VenueDetection asks the venue manager about an Ethernet or WiFi adapter, publishes the
 * result as bus variables and sends completion messages.
 */
using System;
using System.Collections.Generic;
using sydeTix.Logger;
using System.Threading;
using System.Net.NetworkInformation;
using System.Diagnostics;

namespace sydeTix.ConnectionsManager
{
    public class SqmIdentity
    {
        private static SqmIdentity _sqmIdentity;

        /// <summary>
        /// Template markers: %u becomes the user name, %d the realm value and %a the customer
        /// prefix. The default format turns user name user1 and realm corp into user1@corp.
        /// </summary>
        private const String DEFAULT_SQM_IDENTITY_FORMAT = "%u@%d";
        private const String UserNameIdentifier = "%u";
        private const String DomainIdentifier = "%d";
        private const String CustomerPrefixIdentifier = "%a";

        private string _userName;
        private string _domain;
        /// <summary>
        /// Starts true but is set on every Reload from whether the realm attribute exists; it picks
        /// the default format and decides whether an empty realm makes the identity empty.
        /// </summary>
        private bool _domainConfigured;
        private bool _isEmpty;
        private string _format;
        private string _customerPrefix;

        public bool IsEmpty
        {
            // Reload runs on every read, so the result reflects the master account at this moment
            // and costs one account lookup each time.
            get
            {
                Reload();
                return _isEmpty;
            }
        }

        public string Value
        {
            // Goes through IsEmpty, so each read reloads the attributes; an empty identity yields
            // an empty string.
            get { return CreateSqmIdentity(); }
        }

        private SqmIdentity()
        {
            _userName = string.Empty;
            _domain = string.Empty;
            _customerPrefix = string.Empty;
            _format = string.Empty;
            _domainConfigured = true; //By default domain is configured.
            _isEmpty = true;
        }

        public static SqmIdentity Instance
        {
            get
            {
                // Created on first access and kept afterwards, so all callers share the same
                // cached fields.
                if (_sqmIdentity == null)
                {
                    _sqmIdentity = new SqmIdentity();
                }
                return _sqmIdentity;
            }
        }

        /// <summary>
        /// A missing user name, realm or prefix attribute keeps the value from an earlier reload,
        /// since only found attributes overwrite those fields. The realm flag and the format
        /// follow each reload.
        /// </summary>
        private void Reload()
        {
            sydeTix.Shared.MultiUserAccount.MultiAccountMgr objMultiAccountMgr = sydeTix.Shared.MultiUserAccount.MultiAccountMgr.Instance;
            sydeTix.Shared.MultiUserAccount.AccountInfo objMasterInfo = new sydeTix.Shared.MultiUserAccount.AccountInfo();
            objMultiAccountMgr.GetMasterAccount(ref objMasterInfo, true);

            sydeTix.Shared.MultiUserAccount.IAccountAttribute attr;
            if (objMasterInfo.m_AccountAttributes.TryGetValue(sydeTix.Shared.MultiUserAccount.ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, out attr))
            {
                _userName = attr.Value ?? string.Empty;
            }
            if (objMasterInfo.m_AccountAttributes.TryGetValue(sydeTix.Shared.MultiUserAccount.ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN, out attr))
            {
                _domain = attr.Value ?? string.Empty;
                _domainConfigured = true;
            }
            else
            {
                // While the realm attribute is missing the instance is without a domain.
                _domainConfigured = false;
            }

            if (objMasterInfo.m_AccountAttributes.TryGetValue(sydeTix.Shared.MultiUserAccount.ENUMACCOUNTATTRIBUTE.ATTR_PREFIX, out attr))
            {
                _customerPrefix = attr.Value ?? string.Empty;
            }

            if (objMasterInfo.m_AccountAttributes.TryGetValue(sydeTix.Shared.MultiUserAccount.ENUMACCOUNTATTRIBUTE.ATTR_AUTH_FORMAT, out attr))
            {
                _format = attr.Value ?? string.Empty;
            }
            else
            {
                _format = string.Empty;
            }
            
			// A missing or empty format falls back to %u@%d when the realm attribute exists and to
			// %u alone otherwise, so the default never asks for a realm that is absent.
			if (string.IsNullOrEmpty(_format))
                _format = _domainConfigured ? DEFAULT_SQM_IDENTITY_FORMAT : UserNameIdentifier;

            // The realm is required only when its attribute exists and the format uses %d. With
            // the attribute missing, a custom format containing %d is not marked empty, and %d is
            // filled from whatever _domain kept or from an empty string. Example: user name user1,
            // realm attribute present but blank, format %u@%d gives empty; format %u gives not
            // empty.
            bool doesDomainRequiredButNotAvailable = _domainConfigured && _format.Contains(DomainIdentifier);
            if (String.IsNullOrEmpty(_userName) || doesDomainRequiredButNotAvailable && String.IsNullOrEmpty(_domain))
            {
                _isEmpty = true;
            }
            else
            {
                _isEmpty = false;
            }
        }

        private string CreateSqmIdentity()
        {
            String sqmId = string.Empty;
            if (!IsEmpty)
            {
                sqmId = _format;
                // Prefix is replaced first, then user name, then realm, so a %u or %d inside an
                // earlier substituted value is also replaced by the later steps.
                sqmId = sqmId.Replace(CustomerPrefixIdentifier, _customerPrefix);
                sqmId = sqmId.Replace(UserNameIdentifier, _userName);
                sqmId = sqmId.Replace(DomainIdentifier, _domain);
            }
            return sqmId;
        }

	/// <summary>
	/// Returns a new dictionary each call, so the two Add calls cannot meet an existing key. Only
	/// the WindowsORDeviceUsername setting fills it, with the logged-in user and the machine name,
	/// each left out when empty; None or any other value gives an empty dictionary.
	/// </summary>
	public Dictionary<sydeTix.Constants.EnumAlternateIDS, string> GetAlternateIDs()
        {
            Dictionary<sydeTix.Constants.EnumAlternateIDS, string> IDs_Dctnry = new Dictionary<sydeTix.Constants.EnumAlternateIDS, string>();
            sydeTix.Constants.EnumSQMUsernameAlternates eValue = ConfigMgr.ConfigManager.ConfigManagerInstance.GetSQMUsernameAlternates();
            switch (eValue)
            {
                case sydeTix.Constants.EnumSQMUsernameAlternates.WindowsORDeviceUsername:
                    string strOSUserName = sydeTix.galroLor.CurrentUserUtils.GetCurrentLoggedInUsername();
                    if (!string.IsNullOrEmpty(strOSUserName))
                    {
                        IDs_Dctnry.Add(sydeTix.Constants.EnumAlternateIDS.SystemUserName, strOSUserName);
                    }
                    string strComputerName = System.Environment.MachineName;
                    if (!string.IsNullOrEmpty(strComputerName))
                    {
                        IDs_Dctnry.Add(sydeTix.Constants.EnumAlternateIDS.DeviceName, strComputerName);
                    }
                    break;
                case sydeTix.Constants.EnumSQMUsernameAlternates.None:
                default:
                    break;
            }
            return IDs_Dctnry;
        }
    }

    public class SQMUploader : IDisposable
    {
        /// <summary>
        /// The tick handler sets this as the interval after each pass; only the first pass waits
        /// for _initialDelay instead.
        /// </summary>
        private static readonly TimeSpan _uploadInterval = TimeSpan.FromMinutes(10d); //by default upload every ten minutes
        private static readonly TimeSpan _initialDelay = TimeSpan.FromMilliseconds(250); //short delay to allow this to be created before being fired.
        private static readonly AppLog _log = new AppLog(string.Empty, true);
        /// <summary>
        /// The callback is static and shared by all instances; it receives the timer as sender and
        /// casts it back to ManagedTimer.
        /// </summary>
        private readonly ManagedTimer _sqmUploaderTimer = new ManagedTimer("PerformSQMUpload", _initialDelay, PerformSQMUpload);

        public SQMUploader()
        {
            // Starting here means every new instance begins uploading without any further call.
            _sqmUploaderTimer.Start();
        }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization.
        /// </summary>
        ~SQMUploader()
        {
            Dispose();
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            _sqmUploaderTimer.Stop();
            _sqmUploaderTimer.Dispose();
        }

        /// <summary>
        /// Resolves to CommonApplicationData\NGC\SQM\Queued and creates any missing level on every
        /// read, so callers can list it without checking.
        /// </summary>
        private static string SQMQueuedRecordsFolderPath
        {
            get
            {
                string specialFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                specialFolder = System.IO.Path.Combine(specialFolder, "NGC");
                specialFolder = System.IO.Path.Combine(specialFolder, "SQM");
                if (!(System.IO.Directory.Exists(specialFolder)))
                {
                    System.IO.Directory.CreateDirectory(specialFolder);
                }
                specialFolder = System.IO.Path.Combine(specialFolder, "Queued");
                if (!(System.IO.Directory.Exists(specialFolder)))
                {
                    System.IO.Directory.CreateDirectory(specialFolder);
                }
                return specialFolder;
            }            
        }


        private static void PerformSQMUpload(object sender, EventArgs e)
        {
            string specialFolder = SQMQueuedRecordsFolderPath;
            // Each subfolder name is a record type; files lying directly in Queued are not read.
            string[] directories = System.IO.Directory.GetDirectories(specialFolder);
            foreach (string directory in directories)
            {
                // Errors are caught per folder, so one failing type does not stop the others or
                // the interval change below.
                try
                {
                    if (IsValidMediaForRecordToUpload(directory))
                    {
                        // Passes only the folder name, for example wifidiag, which later selects
                        // the service type.
                        PerformSQMUpload(System.IO.Path.GetFileName(directory));
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Exception caught when processing {0} files; {1}, {2}", directory, ex.Message, ex.StackTrace);
                }
            }
            // Reached after every folder has been tried, including ones that threw, so the 250 ms
            // start delay is replaced by the ten-minute interval.
            ManagedTimer timer = (ManagedTimer)sender;
            timer.Interval = _uploadInterval;   
        }

        private static bool IsValidMediaForRecordToUpload(string sqmType)
        {
            try
            {
                // Receives the full folder path, so this matches a folder whose name ends in
                // wifidiag in any case. Only those folders are held back: when mediaType is
                // mobiledata, or when it is wifi and isProvisioned is true. Example: WiFi and True
                // returns false; Ethernet and True, or an empty isProvisioned, returns true.
                if (sqmType.ToLower().EndsWith("wifidiag"))
                {
                    string netMedia, isprovisioned;
                                        
                    netMedia = EPcmdHelper.EPCmdProxy.Instance.GetBusVariableValue("mediaType", false);
                    isprovisioned = EPcmdHelper.EPCmdProxy.Instance.GetBusVariableValue("isProvisioned", false);
                    if (!string.IsNullOrEmpty(isprovisioned))
                    {
                        // bool.Parse accepts only true or false in any case; other text throws,
                        // and the catch below lets the upload go ahead.
                        bool provisioned = bool.Parse(isprovisioned);
                        if (!string.IsNullOrEmpty(netMedia))
                        {
                            //Check if the socket is Mobile Data Socket
                            if (netMedia.ToLower() == "mobiledata")
                            {
                                return false;
                            }
                            else if (netMedia.ToLower() == "wifi" && provisioned)
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Exception :{0} ", ex.Message);                

            }
            return true;
        }
        /// <summary>
        /// Works in two passes over one type's folder. First, files that still have processing in
        /// their name, left by an interrupted run, become new pending copies. Then it relists the
        /// folder and sends every XML file, pending copies included.
        /// </summary>
        private static void PerformSQMUpload(string sqmType)
        {
            string specialFolder = System.IO.Path.Combine(SQMQueuedRecordsFolderPath, sqmType);
            // Only *.xml files count; an empty folder ends the call here.
            string[] files = System.IO.Directory.GetFiles(specialFolder, "*.xml");

            if (files.Length <= 0)
            {
                return;
            }

            //The above file / files could be left over from the last SQM Upload, process them first, 
            //rename the files to Pending and processed later
            foreach (string file in files)
            {
                //if a file finished with _processing, this was left from the last upload. 
                string oFile = System.IO.Path.GetFileNameWithoutExtension(file);
                if (oFile.Contains("processing"))
                {
                    // Pending names carry Environment.TickCount, for example Pending_123456.xml,
                    // and still end in .xml, so the second pass below sends them in this same run.
                    string pFile = String.Format("{0}\\Pending_{1}.xml", specialFolder, Environment.TickCount);
                    if (System.IO.File.Exists(pFile))
                    {
                        pFile = String.Format("{0}\\Pending_{1}.xml", specialFolder, Environment.TickCount); //Try again to get a unique name
                    }
                    System.IO.File.Copy(file, pFile); //copy content to Pending File
                    //Delete _Processing file
                    if (!DeleteFile(file))
                    {
                        //try again after sometime. 
                        System.Threading.Thread.Sleep(1000);
                        DeleteFile(file);
                    }
                }
            }

            //Now process new entries.
            files = System.IO.Directory.GetFiles(specialFolder, "*.xml");
            foreach (string file in files)
            {
                string fileNameOriginal = System.IO.Path.GetFileNameWithoutExtension(file);
                // Example: report.xml becomes report_processing_123456.xml; that marker is what
                // the first pass of a later run looks for.
                string fileNameProcessing = string.Format("{0}\\{1}_processing_{2}.xml", specialFolder, fileNameOriginal, Environment.TickCount);
                if (System.IO.File.Exists(fileNameProcessing))
                {
                    if (!DeleteFile(fileNameProcessing))
                    {
                        //try again
                        Thread.Sleep(1000);
                        DeleteFile(fileNameProcessing);
                    }
                }
                try
                {
                    // If the move fails, for example because the file is still open, the file is
                    // left as it is and tried again on a later tick.
                    System.IO.File.Move(file, fileNameProcessing);
                }
                catch (Exception ex)
                {
                    string x = ex.Message;
                    continue;
                }
                
                // determine servicetype
                string serviceType = getServiceType(sqmType);

                // Success deletes the file; failure renames it to a fresh pending name, so it is
                // sent again on the next tick.
                bool status = UploadRecords(serviceType, fileNameProcessing); 
                if (status)
                {
                    //Delete processing file.
                    if (!DeleteFile(fileNameProcessing))
                    {
                        System.Threading.Thread.Sleep(1000);
                        DeleteFile(fileNameProcessing);
                    }
                }
                else
                {
                    //Rename it to Pending.
                    string pendingFile = String.Format("{0}\\Pending_{1}.xml", specialFolder, Environment.TickCount);
                    // Sleeps 1 ms and rereads TickCount until the name is unused, so the move
                    // below does not meet an existing file.
                    while (System.IO.File.Exists(pendingFile))
                    {
                        Thread.Sleep(1);
                        pendingFile = String.Format("{0}\\Pending_{1}.xml", specialFolder, Environment.TickCount);//Try again to get a unique name
                    }
                    System.IO.File.Move(fileNameProcessing, pendingFile);
                }
            }
        }

        // Determine service type by sqmType
        private static string getServiceType(string sqmType)
        {
            // Example: folder WiFiDiag or DIAG gives SQM; any other folder name is used unchanged
            // as the service type.
            switch (sqmType.ToLower())
            {
                case "wifidiag":
                case "diag":
                    return "SQM";
                default:
                    return sqmType;
            }
        }

        /// <summary>
        /// Builds for example "sydeTix.Updater.UploadFile SQM;&lt;path&gt;"; status 0 means the
        /// upload succeeded.
        /// </summary>
        private static bool UploadRecords(string sqmServiceType, string filename) 
        {
            string strCmd = String.Format("{0} {1};{2}", "sydeTix.Updater.UploadFile", sqmServiceType, filename);
            string outStr;    
            int status = EPcmdHelper.EPCmdProxy.Instance.ExecuteEPCmd(strCmd, out outStr);
            
            // A non-zero status is logged with the command output and returns false, which sends
            // the file back to pending.
            if (status != 0)
            {
                _log.Info("Failed to execute command {0}, status {1}, message {2}", strCmd, status, outStr);
            }
            return (status == 0);
        }

        private static bool DeleteFile(string filePath)
        {
            bool status = true;
            try
            {
                System.IO.File.Delete(filePath);
            }
            catch (Exception ex)
            {
                _log.Info("{0} could not be deleted. The error is: {1}", filePath, ex.Message);
                // Only an IOException counts as failure and makes callers sleep and retry once;
                // other errors, such as denied access, are logged but return true. File.Delete
                // does not throw for a missing file, so that case also returns true.
                if (ex is System.IO.IOException)
                {
                    status = false;
                }
            }
            return status;
        }
    }

    /// <summary>
    /// Immutable result of venue detection; any field may be null when nothing was found or
    /// detection failed.
    /// </summary>
    public class VenueInfo
    {
        public readonly string Description;
        public readonly string Id;
        public readonly string Type;

        public VenueInfo(string description, string id, string type)
        {
            Description = description;
            Id = id;
            Type = type;
        }
    }

    public class VenueDetection
    {
        private readonly IAppLog _log;

        public VenueDetection(IAppLog log)
        {
            _log = log;
        }

        public void DetectVenue(sydeTix.AdapterCommon.GenericAdapter adapter, String networkName, out VenueInfo info, bool verboseMode = false)
        {
            _log.Info("DetectVenue: Start");
            // With a null adapter, gdeviceInfo is null and the switch below throws inside the try,
            // which ends in the catch with an all-null result.
            sydeTix.AdapterCommon.GenericDeviceInfo gdeviceInfo = adapter?.DeviceInfo;
            String venueDescription = null;
            String venueID = null;
            String venueType = null;
            string adapterId = string.Empty;
            if (adapter != null && adapter.DeviceInfo != null && adapter.DeviceInfo.Id != null)
            {
                adapterId = adapter.DeviceInfo.Id.NativeId;
            }
            try
            {
                // Only Ethernet and WiFi adapters are queried; any other media leaves all three
                // values null and ends in the no-venue branch.
                switch (gdeviceInfo.Media)
                {
                    case sydeTix.Constants.EnumMediaType.Ethernet:
                        // The LAN interface is reset before discovery, and DHCP and DNS state is
                        // logged before and after it.
                        sydeTix.Ethernet.ENetAdapter lanAdapter = adapter as sydeTix.Ethernet.ENetAdapter;
                        (gdeviceInfo as sydeTix.AdapterCommon.LANDeviceInfo).LogDhcpAndDNS("Before Venue detection");
                        (gdeviceInfo as sydeTix.AdapterCommon.LANDeviceInfo).ResetNetworkInterface("Venue detection");
                        sydeTix.Shared.VenueDiscovery.VenueManager.VenueManagerInstance.DiscoverVenue(gdeviceInfo.Media, lanAdapter.AdapterAddressProperties, networkName,
                            out venueDescription, out venueID, out venueType, verboseMode);
                        (gdeviceInfo as sydeTix.AdapterCommon.LANDeviceInfo).LogDhcpAndDNS("After Venue detection");
                        break;
                    case sydeTix.Constants.EnumMediaType.WiFi:
                        sydeTix.WiFi.WifiAdapter wifiAdapter = adapter as sydeTix.WiFi.WifiAdapter;
                        sydeTix.Shared.VenueDiscovery.VenueManager.VenueManagerInstance.DiscoverVenue(gdeviceInfo.Media, wifiAdapter.AdapterAddressProperties, networkName,
                            out venueDescription, out venueID, out venueType, verboseMode);
                        break;
                    default:
                        break;
                }
                info = new VenueInfo(venueDescription, venueID, venueType);
            }
            catch (Exception e)
            {
                // After an exception no bus variables are set and neither message below is sent.
                info = new VenueInfo(null, null, null);
                _log.Info("DetectVenue: Exception. Exception message {0}", e.Message);
                return;
            }
            // No ID clears the ID, description and adapter ID variables and marks the type as not
            // detected. An ID without a type overwrites only venueType, so the other variables
            // keep values from an earlier run. Only a full result sets all five variables and
            // sends MsgVenueDetected.
            if (string.IsNullOrEmpty(venueID))
            {
                EPcmdHelper.EPCmdProxy.Instance.SetBusVariable(new EPcmdHelper.BusVariable("venueType", "no venue detected", EPcmdHelper.EnumVarMode.System), true);
                EPcmdHelper.EPCmdProxy.Instance.SetBusVariable(new EPcmdHelper.BusVariable("venueID", string.Empty, EPcmdHelper.EnumVarMode.System), true);
                EPcmdHelper.EPCmdProxy.Instance.SetBusVariable(new EPcmdHelper.BusVariable("venueDescription", string.Empty, EPcmdHelper.EnumVarMode.System), true);
                EPcmdHelper.EPCmdProxy.Instance.SetBusVariable(new EPcmdHelper.BusVariable("venueAdapterID", string.Empty, EPcmdHelper.EnumVarMode.System), true);
                _log.Info("DetectVenue: No Venue detected");
            }
            else if (string.IsNullOrEmpty(venueType))
            {
                _log.Info("DetectVenue: No Venue Type Detected.");
                EPcmdHelper.EPCmdProxy.Instance.SetBusVariable(new EPcmdHelper.BusVariable("venueType", "no venue detected", EPcmdHelper.EnumVarMode.System), true);
            }
            else
            {
                _log.Info("DetectVenue: Venue Detected. Discovered Venue , VenueID: {0} , Venue Description: {1} , Venue Type {2}", venueID, venueDescription, venueType);
                EPcmdHelper.EPCmdProxy.Instance.SetBusVariables(
                     new EPcmdHelper.BusVariable("mediaType", adapter.DeviceInfo.Media.ToString(), EPcmdHelper.EnumVarMode.System),
                     new EPcmdHelper.BusVariable("venueID", venueID, EPcmdHelper.EnumVarMode.System),
                     new EPcmdHelper.BusVariable("venueDescription", venueDescription, EPcmdHelper.EnumVarMode.System),
                     new EPcmdHelper.BusVariable("venueAdapterID", adapterId, EPcmdHelper.EnumVarMode.System),
                     new EPcmdHelper.BusVariable("venueType", venueType, EPcmdHelper.EnumVarMode.System)
                     );

                const string epMessage = "message /send ConnManager.MsgVenueDetected";
                SendVenueDetectionMessage(epMessage);
            }

            // Sent after every run that did not throw, whatever was found.
            const string epMessage1 = "message /send ConnManager.MsgVenueDetectionCompleted";
            SendVenueDetectionMessage(epMessage1);
            _log.Info("DetectVenue: Finish");

        }


        private void SendVenueDetectionMessage(string message)
        {
            String epmOut = string.Empty;
            // The status is cast only so it can be logged; a failed send changes nothing here.
            var sendStatus = (EPcmdHelper.EPCmdProxy.MsgReturnAction)EPcmdHelper.EPCmdProxy.Instance.ExecuteEPCmd(message, out epmOut);
            _log.Info("EPcmd: Sent Venue message {0}: sendStatus={1}", message, sendStatus);
        }
    }
}
