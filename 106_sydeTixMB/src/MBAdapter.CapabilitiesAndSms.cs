/*
 * Queries a mobile broadband device through ManagedTWWAWrapper for its software, hardware and
 * driver versions, its capabilities and its SMS support. It also applies network mode, band and
 * bearer preferences read from MBHelper. Results are cached in adapter fields such as _devcap,
 * _smsCapabilities, _softwareVersion and _deviceDriverVersions, which the public getters and SMS
 * methods read later, so the capability queries must run before those calls give meaningful
 * answers. SMS send, delete, read and the polling thread are gated on device servicability and,
 * for non-CDMA devices, on cached SIM status, and several of them lock _currentTwwaDeviceInUse.
 * Read messages are reassembled from multipart fragments and then parsed for embedded sender and
 * subject markers, and device band lists are mapped to bearer generations.
 */
namespace sydeTix.MB
{
    using System;
    using System.IO;
    using System.Diagnostics;    
    using System.Threading;
    using System.Text;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;    
    using System.Collections;
    using System.Xml;

    using sydeTix.EngineDefinitions;
    using sydeTix.Logger;
    using sydeTix.ManagedTWWA;
    using sydeTix.BasicStructs;
    using sydeTix.AdapterCommon;
    using sydeTix.AdapterCommon.Events;
    using sydeTix.MB.Events;
    using sydeTix.Constants;
    using Microsoft.Win32;

    public partial class MBAdapter : GenericAdapter, IMBAdapter, IScan, IRadioControl
    {
        #region Private Methods

        /// <summary>
        /// Query Device software/Hardware/Driver versions
        /// </summary>
        private void QueryDeviceHwSwDriverVersions()
        {
            // Runs against the current device, and the overload below does the same for a given
            // device id and model. The three queries are independent, so a failing one is logged
            // and the next still runs.
            _log.Info("renneVio: Getting Device hardware,software and driver versions");

            try
            {
                // Get Software version
                TwwaReasonCodeEnum resultStatus = TwwaReasonCodeEnum.TWWA_ADAPTER_ERROR;
                // The same value is both the StringBuilder capacity and the size argument handed
                // to the wrapper, so the two agree on the buffer size.
                ushort length = 260;
                StringBuilder strSWVersion = new StringBuilder(length);

                // Get Software Version
                resultStatus = ManagedTWWAWrapper.QuerySwVersion(strSWVersion, length);
                if (resultStatus == TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    // _softwareVersion is replaced only on success, so a failed query leaves the
                    // previous value in place.
                    _softwareVersion = strSWVersion.ToString();
                    _log.Info("renneVio: Device Software version {0}", strSWVersion);
                }
                else
                {
                    _log.Info("renneVio: Failed to get Device Software version {0}", resultStatus);
                }

                // Get Hardware Version
                length = 260;
                StringBuilder strHWVersion = new StringBuilder(length);
                resultStatus = ManagedTWWAWrapper.QueryHwVersion(strHWVersion, length);
                if (resultStatus == TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    // The hardware version follows the same rule: the cached value changes only on
                    // success.
                    _hardwareVersion = strHWVersion.ToString();
                    _log.Info("renneVio: Device Hardware version {0}", strHWVersion);
                }
                else
                {
                    _log.Info("renneVio: Failed to get Device Hardware version {0}", resultStatus);
                }

                // Get Driver Version
                TWWADEVICEDRIVERS devDrvr = new TWWADEVICEDRIVERS();

                // cbSize must hold the marshaled size of the struct before the call, because the
                // native side receives the struct by reference.
                devDrvr.cbSize = (uint)Marshal.SizeOf(typeof(TWWADEVICEDRIVERS));
                resultStatus = ManagedTWWAWrapper.QueryDriverVersions(ref devDrvr);
                if (resultStatus != TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    _log.Info("renneVio: Failed to get Device Driver versions {0}", resultStatus);
                }
                else
                {
                    // The dictionary is cleared only after a successful query, so a failed query
                    // keeps the earlier driver list.
                    _deviceDriverVersions.Clear();
                    if (devDrvr.DriverInfo != null)
                    {
                        foreach (TWWADRIVERINFO driverInfo in devDrvr.DriverInfo)
                        {
                            // Entries with an empty file name or version are skipped, and the
                            // first version seen for a file name wins. Later duplicates are
                            // ignored instead of making Add throw.
                            if (!string.IsNullOrEmpty(driverInfo.szDriverFileName) && !string.IsNullOrEmpty(driverInfo.szVersion) && !_deviceDriverVersions.ContainsKey(driverInfo.szDriverFileName))
                            {
                                _deviceDriverVersions.Add(driverInfo.szDriverFileName, driverInfo.szVersion);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so callers get no failure signal from
                // this method beyond the log.
                _log.Info("renneVio: Exception in GetDeviceHwSwDriverVersions {0}", ex);
            }
        }

        /// <summary>
        /// Query Device software/Hardware/Driver versions
        /// </summary>
        /// <param name="nDeviceID">Device Id</param>
        /// <param name="strModel">Device Model Name</param>
        public void QueryDeviceHwSwDriverVersions(ushort nDeviceID, string strModel)
        {
            // Same sequence as the parameterless version, but each query is routed to nDeviceID
            // with strModel. It writes the same shared fields, so the last device queried decides
            // what the getters report.
            _log.Info("renneVio: Getting Device hardware,software and driver versions");
            try
            {
                // Get Software version
                TwwaReasonCodeEnum resultStatus = TwwaReasonCodeEnum.TWWA_ADAPTER_ERROR;
                ushort length = 260;
                StringBuilder strSWVersion = new StringBuilder(length);

                // Get Software Version
                resultStatus = ManagedTWWAWrapper.QuerySwVersionByDeviceID(nDeviceID, strSWVersion, length, strModel);
                if (resultStatus == TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    _softwareVersion = strSWVersion.ToString();
                    _log.Info("renneVio: Device Software version {0}", strSWVersion);
                }
                else
                {
                    _log.Info("renneVio: Failed to get Device Software version {0}", resultStatus);
                }

                // Get Hardware Version
                length = 260;
                StringBuilder strHWVersion = new StringBuilder(length);
                // The hardware query goes to the same device id and model as the software query
                // above.
                resultStatus = ManagedTWWAWrapper.QueryHwVersionByDeviceID(nDeviceID, strHWVersion, length, strModel);
                if (resultStatus == TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    _hardwareVersion = strHWVersion.ToString();
                    _log.Info("renneVio: Device Hardware version {0}", strHWVersion);
                }
                else
                {
                    _log.Info("renneVio: Failed to get Device Hardware version {0}", resultStatus);
                }

                // Get Driver Version
                TWWADEVICEDRIVERS devDrvr = new TWWADEVICEDRIVERS();

                devDrvr.cbSize = (uint)Marshal.SizeOf(typeof(TWWADEVICEDRIVERS));
                // On success the driver versions for this device replace the shared dictionary,
                // just as in the current-device version.
                resultStatus = ManagedTWWAWrapper.QueryDriverVersionsByDeviceID(nDeviceID, ref devDrvr, strModel);
                if (resultStatus != TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    _log.Info("renneVio: Failed to get Device Driver versions {0}", resultStatus);
                }
                else
                {
                    _deviceDriverVersions.Clear();
                    if (devDrvr.DriverInfo != null)
                    {
                        foreach (TWWADRIVERINFO driverInfo in devDrvr.DriverInfo)
                        {
                            if (!string.IsNullOrEmpty(driverInfo.szDriverFileName) && !string.IsNullOrEmpty(driverInfo.szVersion) && !_deviceDriverVersions.ContainsKey(driverInfo.szDriverFileName))
                            {
                                _deviceDriverVersions.Add(driverInfo.szDriverFileName, driverInfo.szVersion);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info("renneVio: Exception in GetDeviceHwSwDriverVersions {0}", ex);
            }
        }

        /// <summary>
        /// Set Network mode preference
        /// </summary>
        private void SetNetworkModePreference()
        {
            _log.Info("renneVio: Setting network Mode preference");
            // Nothing is changed when the device is not servicable, so _currentNetworkMode keeps
            // its old value.
            if (IsDeviceServicable())
            {
                if (!IsCDMAFamily)
                {
                    string plmnCode;
                    // plmnCode is used only for manual mode and is ignored when the stored mode is
                    // AUTOMATIC.
                    _currentNetworkMode = MBHelper.Instance.GetPreferredNetworkScanMode(out plmnCode);
                    if (_currentNetworkMode == NetworkModesEnum.AUTOMATIC)
                    {
                        _log.Info("renneVio: Setting network mode as automatic");
                        SetAutomaticNetworkMode();                        
                    }
                    else
                    {
                        _log.Info("renneVio: Setting Manual Network mode. Manual network number is {0}", plmnCode);
                        // Any mode other than AUTOMATIC is applied as manual registration on the
                        // stored network code.
                        SetManualNetworkMode(plmnCode);
                    }
                }
                else
                {
                    _log.Info("renneVio: Device is a CDMA device. Setting current network mode to Automatic");
                    // No mode is sent to a CDMA device; only the cached mode is recorded as
                    // automatic.
                    _currentNetworkMode = NetworkModesEnum.AUTOMATIC;
                }
            }
        }

        /// <summary>
        /// Set Preferred Band
        /// </summary>
        private void SetBandPreference()
        {
            if (IsDeviceServicable())
            {
                // The stored band preference is applied through SetBand only while the device is
                // servicable; otherwise nothing happens.
                EnumBandType bandType = MBHelper.Instance.GetPreferredBand();
                _log.Info("renneVio: Setting preferred band as {0}", bandType);
                SetBand(bandType);
            }
        }

        /// <summary>
        /// Set Preferred bearer type
        /// </summary>
        private void SetBearerPreference()
        {
            if (IsDeviceServicable())
            {
                // Same pattern as the band preference: the value is read from MBHelper, applied
                // through SetBearerType, and skipped when the device is not servicable.
                EnumBearerType bearerType = MBHelper.Instance.GetPreferredBearer();
                _log.Info("renneVio: Setting preferred bearer as {0}", bearerType);
                SetBearerType(bearerType);
            }
        }

        /// <summary>
        /// Gets the device capabilities
        /// </summary>
        private void GetDeviceCapabilities()
        {
            // The device lock is held so the capability query and the follow-up SMS query act on
            // the same current device. Nothing is queried when no device Id is set.
            lock (_currentTwwaDeviceInUse)
            {
                if (_currentTwwaDeviceInUse.Id != null)
                {
                    // A fresh struct replaces _devcap before each query, so values from an earlier
                    // query are not mixed with the new result.
                    _devcap = new TwwaDeviceCapabilityStruct();
                    _devcap.cbSize = (uint)Marshal.SizeOf(typeof(TwwaDeviceCapabilityStruct));

                    TwwaReasonCodeEnum resultStatus = ManagedTWWAWrapper.GetCurrentDeviceCapabilities(ref _devcap);
                    if (resultStatus != TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        _log.Info("renneVio: Error Getting Device Capabilities");
                    }

                    // This check runs even when the query returned an error, reading whatever the
                    // new _devcap holds. SMS capabilities are refreshed only for SMS-capable
                    // devices; otherwise _smsCapabilities keeps its earlier values.
                    if (_devcap.bSMS == true)
                    {
                        _log.Info("renneVio: Device is SMS capable");
                        GetDeviceSMSCapabilities();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the device capabilities
        /// </summary>
        public void GetDeviceCapabilities(ushort nDeviceId, string model = null)
        {
            // Unlike the parameterless version, this takes no lock and does not query SMS
            // capabilities. It only replaces the shared _devcap that IsSMSCapable and
            // IsExMBRadioEnableCapable read.
            _devcap = new TwwaDeviceCapabilityStruct();
            _devcap.cbSize = (uint)Marshal.SizeOf(typeof(TwwaDeviceCapabilityStruct));

            TwwaReasonCodeEnum resultStatus = ManagedTWWAWrapper.GetDeviceCapabilities(nDeviceId, ref _devcap, model);
            if (resultStatus != TwwaReasonCodeEnum.TWWA_SUCCESS)
            {
                _log.Info("renneVio: Error Getting Device Capabilities");
            }
        }

        /// <summary>
        /// Gets whether the profile config is enabled
        /// </summary>
        private void GetIsProfileConfilEnabled()
        {
            bool config = false;

            // _isProfileConfigEnabled changes only on success, so after a failure the logged value
            // is the previous one.
            TwwaReasonCodeEnum resultStatus = ManagedTWWAWrapper.IsProfileConfigEnabled(ref config);
            if (resultStatus == TwwaReasonCodeEnum.TWWA_SUCCESS)
            {
                _isProfileConfigEnabled = config;
            }

            _log.Info("renneVio: Device is IsProfileConfigEnabled = {0}", _isProfileConfigEnabled);           
        }

        /// <summary>
        /// Gets the device SMS capabilities
        /// </summary>
        private void GetDeviceSMSCapabilities()
        {
            try
            {
                // Get SMS capabilities                                                           
                if (_smsCapabilities != null)
                {
                    bool mtCapable = false;
                    bool moCapable = false;

                    // The mt flag maps to Receive and the mo flag to Send.
                    TwwaReasonCodeEnum status = ManagedTWWAWrapper.IsSMSCapable(ref mtCapable, ref moCapable);

                    if (status == TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        // Receive gates ReadSMS and the poll thread, and Send gates SendSMS.
                        _smsCapabilities.Receive = mtCapable;
                        _smsCapabilities.Send = moCapable;

                        _log.Info("renneVio: Device SMS capabilities Receive: {0} Send: {1}", _smsCapabilities.Receive, _smsCapabilities.Send);
                    }
                    else
                    {
                        // On failure the earlier Receive and Send values stay as they were.
                        _log.Info("renneVio: Device SMS capabilities query failed {0}", status);
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info("renneVio: Exception while getting SMS capability {0}", ex);
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the SMS capabilities
        /// </summary>
        /// <param name="mtCapable">out value indicating whether mobile terminate capable. true if capable, false otherwise</param>                                
        /// <param name="moCapable">out value indicating whether mobile originate capable. true if capable, false otherwise</param>
        public void GetSMSCapabilities(out bool mtCapable, out bool moCapable)
        {
            // Returns the cached values from the last successful SMS capability query without
            // touching the device.
            mtCapable = _smsCapabilities.Receive;
            moCapable = _smsCapabilities.Send;
        }

        /// <summary>
        /// Identify if device is capab of exclusive function
        /// </summary>
        /// <returns>true of capable</returns>
        public bool IsExMBRadioEnableCapable()
        {
            // Reads the cached _devcap, so the answer reflects the last GetDeviceCapabilities call
            // of either overload.
            return _devcap.bExRadioEnable;
        }

        /// <summary>
        /// Check if device is profile config is enabled
        /// </summary>
        /// <returns>True if profile enabled</returns>
        public bool IsProfileConfigEnabled()
        {
            return _isProfileConfigEnabled;
        }

        /// <summary>
        /// To know if the device is sms capable
        /// </summary>
        /// <returns>true if sms capable</returns>
        public bool IsSMSCapable()
        {
            // Like the radio check, this reads the cached capability flag instead of querying the
            // device.
            return _devcap.bSMS;
        }

        /// <summary>
        /// Sends an SMS
        /// </summary>
        /// <param name="targetMobileNumber">target Mobile Number</param>
        /// <param name="smsMessage">SMS Message</param>
        /// <returns>true if successfull, or false otherwise</returns>
        public bool SendSMS(string targetMobileNumber, string smsMessage)
        {
            // A null or empty number or text fails at once, without changing the progress state.
            if (string.IsNullOrEmpty(targetMobileNumber) || string.IsNullOrEmpty(smsMessage))
            {
                _log.Info("renneVio: SendSMS: Invalid Parameters");
                return false;
            }

            // The state is marked in progress before the lock is taken, so CancelSMSSend can flag
            // a cancel even while this call waits for or holds the device lock.
            _smsProgressState = SMSSendProgressState.InProgress;
            if (IsDeviceServicable() == false)
            {
                _log.Info("renneVio: SendSMS: Error Device not servicable");
                return false;
            }

            // The lock is held across all attempts, so other locked device calls wait until
            // sending succeeds, is cancelled or gives up.
            lock (_currentTwwaDeviceInUse)
            {
                if (_smsCapabilities.Send == true)
                {
                    // Up to three attempts are made with no delay between them. For example, if
                    // attempt 0 fails and the user then cancels, the check at the start of attempt
                    // 1 sees UserCanceled and returns without sending again.
                    for (int count = 0; count < 3; count++)
                    {

                        if (SMSSendProgressState.UserCanceled == _smsProgressState)
                        {
                            _log.Info("renneVio: SendSMS: Send canceled by user");
                            // The caller receives true for a cancelled send.
                            return true;
                        }

                        TwwaReasonCodeEnum resultStatus = ManagedTWWAWrapper.SendSMS(targetMobileNumber, smsMessage);
                        if (resultStatus == TwwaReasonCodeEnum.TWWA_SUCCESS)
                        {
                            _log.Info("renneVio: SMS successfully sent to {0}", targetMobileNumber);
                            return true;
                        }

                        // The logged attempt number is zero-based, so the last failure shows
                        // attempt 2.
                        _log.Info("renneVio: Error Sending SMS {0} Attempt {1}", resultStatus, count);
                    }
                }
                else
                {
                    // Send capability comes from the cached _smsCapabilities, which stays false
                    // when the SMS capability query never ran.
                    _log.Info("renneVio: MobileData Device not capable of sending SMS");
                }
            }

            // This is reached after three failed attempts or when the device cannot send.
            _log.Info("renneVio: Failed to send SMS");
            return false;
        }

        /// <summary>
        /// Cancel SMS send
        /// </summary>
        public void CancelSMSSend()
        {
            _log.Info("renneVio: CancelSMSSend Entered");
            // Only a send marked InProgress can be cancelled. The flag is read without the device
            // lock, so this can run while SendSMS holds it.
            if (SMSSendProgressState.InProgress == _smsProgressState)
            {
                // The native query is cancelled first, and then the state changes so the next loop
                // pass in SendSMS stops retrying.
                ManagedTWWAWrapper.CancelDeviceQuery();
                _log.Info("renneVio: SMS send cancelled");
                _smsProgressState = SMSSendProgressState.UserCanceled;
            }
            else
            {
                _log.Info("renneVio: CancelSMSSend: No SMS send in progress");
            }
            _log.Info("renneVio: CancelSMSSend Exiting");
        }

        public bool DeleteSMS(SMSContent sms)
        {
            // On non-CDMA devices, the call is refused unless the SIM status is OK or is
            // not handled. This is the same gate used by ReadSMS and the poll thread.
            if (IsCDMAFamily == false && GetCachedSimStatus() != SIMStatusEnum.OK && IsSIMStateUnHandled() == false)
            {
                _log.Info("renneVio: DeleteSMS: Device not in servicable state");
                return false;
            }

            // The delete is serialized with sends and capability queries on the device lock.
            lock (_currentTwwaDeviceInUse)
            {
                if (sms != null)
                {
                    // MessageIndex holds the nRefId that BuildSMSMessage copied when the message
                    // was read, so the index given to the device is the one it reported.
                    TwwaReasonCodeEnum resultStatus = ManagedTWWAWrapper.DeleteSMS(sms.MessageIndex);
                    if (resultStatus == TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        _log.Info("renneVio: Successfully deleted SMS");
                        return true;
                    }

                    // Any non-success status from the device is returned to the caller as false.
                    _log.Info("renneVio: Failed to delete SMS. Error {0}", resultStatus);
                    return false;
                }

                // A null message is logged and falls through to return false.
                _log.Info("renneVio: DeleteSMS, no message specified to delete");
            }
            return false;
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// New SMS Poll thread
        /// </summary>
        private void NewSMSPoll()
        {
            try
            {
                // Initialize
                TwwaReasonCodeEnum resultStatus = TwwaReasonCodeEnum.TWWA_WWANDEVICE_NOT_FOUND;

                // A device that cannot receive never polls, and the thread ends at once.
                if (_smsCapabilities.Receive == false)
                {
                    _log.Info("renneVio: New SMS Poll Thread: Device not capable of receiving SMS");                    
                    return;
                }

                // The wait list holds only the exit event, so WaitAny returns either 0 or a
                // timeout.
                ArrayList waithandlers = new ArrayList();
                waithandlers.Add(_osSMSPollExit);

                while (true)
                {
                    // Check for valid sim status. If GetSimStatus returns unavailable query sim status. Status will get cached if the query returns success. Else we set it as uknown.
                    // In the next iteration we recheck and retry get sim status query.
                    // During the initial timeout we get device cap and do other set actions, so when we come here either we must have valid sim status cached or we should have re tried the query to get the sim status.
                    if (IsCDMAFamily == true || (IsCDMAFamily == false && (GetCachedSimStatus() == SIMStatusEnum.OK || IsSIMStateUnHandled() == true)))
                    {
                        // newMessages is filled by the refresh call. It stays 0 when the SIM gate
                        // fails or nothing new arrived.
                        byte newMessages = 0;
                        // Retrieve only new messages
                        resultStatus = ManagedTWWAWrapper.RefreshSMS(1u, ref newMessages);
                        // A full store is reported as MBSIMFull only when new messages were
                        // counted. The status is then treated as success so that the received
                        // notification below still fires.
                        if (newMessages > 0 && resultStatus == TwwaReasonCodeEnum.TWWA_SMS_CAPACITY_FULL)
                        {
                            _log.Info("renneVio: NewSMSPoll: Error Device Full");
                            SendNotificationEvents(new MBSIMFull());
                            resultStatus = TwwaReasonCodeEnum.TWWA_SUCCESS;
                        }

                        if (resultStatus == TwwaReasonCodeEnum.TWWA_SUCCESS && newMessages > 0)
                        {
                            _log.Info("renneVio: NewSMSPoll: New SMS receieved.New messages count: {0}", newMessages);
                            // Only a notification is sent; the messages themselves are read later
                            // through ReadSMS.
                            SendNotificationEvents(new MBSMSRecieved());
                        }
                    }

                    // Waits for the poll interval unless the exit event is set. The SIM gate and
                    // refresh repeat after each timeout, even when the gate failed last time.
                    int result = WaitHandle.WaitAny(waithandlers.ToArray(typeof(WaitHandle)) as WaitHandle[], SMS_POL_INTERVAL, false);
                    if (result == WaitHandle.WaitTimeout)
                    {
                        continue;
                    }

                    if (result == 0)
                    {
                        // Index 0 is the exit event, which ends the thread.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends polling for good, because the catch sits outside the while
                // loop.
                _log.Info("renneVio: Exception at New SMS Poll thread {0}", ex);
            }
        }
       
        /// <summary>
        /// Creates a XMLAttribute
        /// </summary>
        /// <param name="document">XML Document</param>
        /// <param name="name">attribute name</param>
        /// <param name="value">attribute value</param>
        /// <returns>the created attribute</returns>
        private XmlAttribute CreateXmlAttribute(XmlDocument document, string name, string value)
        {
            // The attribute is created by the given document so it can be appended to that
            // document's elements.
            XmlAttribute attr = document.CreateAttribute(name);
            attr.Value = value;
            return attr;
        }

        /// <summary>
        /// Logs Twwa Messages on to a XML file
        /// </summary>
        /// <param name="smsMsgs">list of SMS messages</param>
        [Conditional("DEBUG")]
        private void LogTwwaSMSMessages(List<TwwaSMSMsgStruct> smsMsgs)
        {
            // Because of Conditional DEBUG, calls to this method are removed from builds without
            // the DEBUG symbol. Each message becomes a TWWASMSMessage element under
            // TWWASMSMessages/Items, with its fields as attributes and its text as element
            // content.
            XmlDocument doc = new XmlDocument();
            XmlNode doc_root = doc.CreateElement("TWWASMSMessages");
            XmlNode doc_root_items = doc.CreateElement("Items");

            doc.AppendChild(doc_root);
            doc_root.AppendChild(doc_root_items);

            foreach (var msg in smsMsgs)
            {
                XmlNode xmlSmsMessage = doc.CreateElement("TWWASMSMessage");
                xmlSmsMessage.Attributes.Append(CreateXmlAttribute(doc, "RefId", msg.nRefId.ToString()));
                xmlSmsMessage.Attributes.Append(CreateXmlAttribute(doc, "Size", msg.cbSize.ToString()));
                xmlSmsMessage.Attributes.Append(CreateXmlAttribute(doc, "NewMessage", msg.bNewMessage.ToString()));
                xmlSmsMessage.Attributes.Append(CreateXmlAttribute(doc, "ConcatinateNumber", string.Format("{0}", msg.nConcatenateNum)));
                xmlSmsMessage.Attributes.Append(CreateXmlAttribute(doc, "ConcatinatePlace", string.Format("{0}", msg.nConcatenatePlace)));
                xmlSmsMessage.Attributes.Append(CreateXmlAttribute(doc, "Address", msg.szAddress));
                xmlSmsMessage.Attributes.Append(CreateXmlAttribute(doc, "TimeStamp", msg.szTimeStamp));

                xmlSmsMessage.AppendChild(doc.CreateTextNode(msg.szSmsMessage));
                doc_root_items.AppendChild(xmlSmsMessage);
            }

            StringBuilder xmlString = new StringBuilder();

            {
                // The XML is written indented and without a declaration into a StringBuilder, so
                // the same string can be both logged and written to file.
                using (XmlWriter xmlWriter = XmlWriter.Create(xmlString, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
                {
                    doc.Save(xmlWriter);

                    // Log the XML
                    _log.Info(xmlString.ToString());

                    // Write the XML To file
                    // Setup file name
                    string strTWWASMSLogFile = "";

                    // Get the folder
                    string logFolder = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"NGC\Logs");
                    // The folder under the common application data path is created on demand. The
                    // second existence check leaves the file name empty if the folder still does
                    // not exist, which skips the file write.
                    if (!Directory.Exists(logFolder))
                    {
                        Directory.CreateDirectory(logFolder);
                    }

                    if (Directory.Exists(logFolder))
                    {
                        strTWWASMSLogFile = Path.Combine(logFolder, "TWWASMSMessages.xml");
                    }

                    // Write to file
                    if (!string.IsNullOrEmpty(strTWWASMSLogFile))
                    {
                        // StreamWriter with a path overwrites the file, so it holds only the last
                        // batch of messages logged.
                        TextWriter tw = new StreamWriter(strTWWASMSLogFile);
                        tw.Write(xmlString.ToString());
                        tw.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Read all the SMS
        /// </summary>
        /// <param name="retrieveType">Type of SMS to retrieve</param>
        /// <returns>List of SMS messages, or null if they could not be read</returns>
        public List<SMSContent> ReadSMS(EnumSMSRetrieveType retrieveType)
        {
            // Returns null when the device is not servicable, the SIM gate fails, receiving is
            // unsupported or the refresh fails. A successful refresh with no messages gives an
            // empty list.
            TwwaReasonCodeEnum resultStatus = TwwaReasonCodeEnum.TWWA_WWANDEVICE_NOT_FOUND;
            List<SMSContent> smsMessages = null;
            // Maps a multipart ref id to its slot list of fragment texts, which is filled while
            // reading and joined afterwards.
            Dictionary<ushort, ArrayList> strfragMessages = new Dictionary<ushort, ArrayList>();
            if (IsDeviceServicable() == true)
            {
                try
                {
                    // Same SIM gate as DeleteSMS and the poll thread: CDMA devices pass, and other
                    // devices need SIM status OK or an unhandled SIM state.
                    if (IsCDMAFamily == false && GetCachedSimStatus() != SIMStatusEnum.OK && IsSIMStateUnHandled() == false)
                    {
                        _log.Info("renneVio: Device not in servicable state retrieve Type{0} ", retrieveType);
                        return smsMessages;
                    }

                    byte messageCount = 0;
                    if (_smsCapabilities.Receive == false)
                    {
                        _log.Info("renneVio: Device not capable of reading SMS {0}", retrieveType);
                        return smsMessages;
                    }

                    // retrieveType is passed straight through as the refresh selector, and
                    // messageCount receives the count the device reports for it.
                    resultStatus = ManagedTWWAWrapper.RefreshSMS((uint)retrieveType, ref messageCount);
                    if (resultStatus == TwwaReasonCodeEnum.TWWA_SMS_CAPACITY_FULL)
                    {
                        _log.Info("renneVio: ReadSMS: Error Device Full");
                        // A full store is treated as success so the stored messages can still be
                        // read. MBSIMFull is raised only for an ALL read, so other read types stay
                        // silent.
                        if (retrieveType == EnumSMSRetrieveType.ALL)
                        {
                            SendNotificationEvents(new MBSIMFull());
                        }

                        resultStatus = TwwaReasonCodeEnum.TWWA_SUCCESS;
                    }

                    if (resultStatus == TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        smsMessages = new List<SMSContent>();

                        _log.Info("renneVio: ReadSMS type ={0}, Message count = {1}", retrieveType, messageCount);
                        #region Read SMS
                        // With a count of zero the empty list from above is returned without
                        // walking the device's messages.
                        if (messageCount > 0)
                        {
                            List<TwwaSMSMsgStruct> msgStructs = new List<TwwaSMSMsgStruct>();
                            TwwaSMSMsgStruct msgStruct = new TwwaSMSMsgStruct();
                            msgStruct.cbSize = (uint)Marshal.SizeOf(typeof(TwwaSMSMsgStruct));

                            // GetFirstSMS and GetNextSMS walk the device's messages with one
                            // reused struct, and the loop ends at the first non-success status.
                            resultStatus = ManagedTWWAWrapper.GetFirstSMS(ref msgStruct);
                            if (resultStatus == TwwaReasonCodeEnum.TWWA_SUCCESS)
                            {
                                while (resultStatus == TwwaReasonCodeEnum.TWWA_SUCCESS)
                                {
                                    msgStructs.Add(msgStruct);
                                    SMSContent smsContent = new SMSContent();
                                    //Check for My Concatenated SMS
                                    if (msgStruct.nConcatenateNum > 1)
                                    {
                                        ArrayList concatenatedMessage = new ArrayList();
                                        // Only the first fragment seen for a ref id creates an
                                        // SMSContent entry. Later fragments only fill slots in
                                        // that ref id's list.
                                        if (strfragMessages.ContainsKey(msgStruct.nRefId))
                                        {
                                            strfragMessages.TryGetValue(msgStruct.nRefId, out concatenatedMessage);
                                            // A fragment goes in slot nConcatenatePlace of its
                                            // ref id's list, which the first fragment sized to the
                                            // part count, so fragments may come in any order.
                                            concatenatedMessage[msgStruct.nConcatenatePlace] = msgStruct.szSmsMessage;
                                            strfragMessages.Remove(msgStruct.nRefId);
                                            strfragMessages.Add(msgStruct.nRefId, concatenatedMessage);
                                        }
                                        else
                                        {
                                            // The list gets nConcatenateNum + 1 empty slots, so
                                            // places 0 through nConcatenateNum all fit. For a
                                            // three-part message that is four slots, indexes 0 to
                                            // 3.
                                            concatenatedMessage.AddRange(new string[msgStruct.nConcatenateNum + 1]);
                                            concatenatedMessage[msgStruct.nConcatenatePlace] = msgStruct.szSmsMessage;
                                            strfragMessages.Add(msgStruct.nRefId, concatenatedMessage);
                                            // The first fragment supplies the entry's address,
                                            // time stamp and ref id; its text is replaced after
                                            // joining.
                                            BuildSMSMessage(msgStruct, ref smsContent);
                                            smsMessages.Add(smsContent);

                                        }
                                    }
                                    else
                                    {
                                        // A single-part message whose ref id already has a
                                        // fragment list is inserted at its place, shifting later
                                        // slots, instead of becoming its own entry.
                                        if (strfragMessages.ContainsKey(msgStruct.nRefId))
                                        {
                                            ArrayList concatenatedMessage = new ArrayList();
                                            strfragMessages.TryGetValue(msgStruct.nRefId, out concatenatedMessage);
                                            concatenatedMessage.Insert((int)msgStruct.nConcatenatePlace, msgStruct.szSmsMessage);
                                            strfragMessages.Remove(msgStruct.nRefId);
                                            strfragMessages.Add(msgStruct.nRefId, concatenatedMessage);
                                        }
                                        else
                                        {
                                            // A single-part message with an unknown ref id becomes
                                            // its own entry.
                                            BuildSMSMessage(msgStruct, ref smsContent);
                                            smsMessages.Add(smsContent);
                                        }
                                    }

                                    // The same struct is refilled by GetNextSMS for each following
                                    // message.
                                    resultStatus = ManagedTWWAWrapper.GetNextSMS(ref msgStruct);
                                }
                                //Build fragmented messages
                                if (strfragMessages.Count > 0)
                                {
                                    _log.Info("renneVio: ReadSMS ,Building fragmented messages");
                                    // The list is rebuilt from a copy so the original order is
                                    // kept while joined entries take the place of their first
                                    // fragment's text.
                                    List<SMSContent> tempMessages = new List<SMSContent>(smsMessages);
                                    smsMessages.Clear();
                                    foreach (SMSContent content in tempMessages)
                                    {
                                        // MessageIndex was set from nRefId, which is also the key
                                        // of the fragment lists.
                                        if (strfragMessages.ContainsKey(content.MessageIndex))
                                        {
                                            SMSContent smsContent = content;
                                            ArrayList concatenatedMessage = new ArrayList();

                                            strfragMessages.TryGetValue(content.MessageIndex, out concatenatedMessage);
                                            // The first fragment's text is dropped here so that
                                            // only the slot contents make up the joined message.
                                            smsContent.Message = string.Empty;
                                            // Parts are joined in slot order, and empty slots add
                                            // nothing. For example, parts "Hel" at place 0 and
                                            // "lo" at place 1 give "Hello".
                                            for (int i = 0; i < concatenatedMessage.Count; i++)
                                            {
                                                smsContent.Message = smsContent.Message + (concatenatedMessage[i] as string);
                                            }

                                            // Marker parsing runs on the joined text, so a sender
                                            // or subject split across fragments is still found.
                                            ProcessMessage(smsContent);

                                            smsMessages.Add(smsContent);
                                        }
                                        else
                                        {
                                            ProcessMessage(content);
                                            smsMessages.Add(content);
                                        }
                                    }
                                }
                                else
                                {
                                    // ProcessMessage changes each SMSContent object directly, so
                                    // the list needs no rebuilding.
                                    foreach (SMSContent content in smsMessages)
                                    {
                                        ProcessMessage(content);
                                    }
                                }
                            }
                        }// message count > 0
                        #endregion
                    }
                }
                catch (Exception ex)
                {
                    // An exception is logged, and the list built so far, or null, is returned.
                    _log.Info("renneVio: ReadSMS Exception {0}", ex);
                }
            }

            return smsMessages;
        }

        /// <summary>
        /// Processes SMS address/message
        /// </summary>
        /// <param name="message">SMSContent details</param>
        private void ProcessMessage(SMSContent message)
        {            
            // Looks for the frm:, subj: and msg: markers in the trimmed text regardless of case,
            // and parses only when frm: exists and msg: comes after it. For example, "frm:555
            // subj:Hi msg:Hello" gives positions 0, 8 and 16, phone number "555" and message "(Hi)
            // Hello".
            string messageText = message.Message.Trim();
            int frmAddrPos = messageText.ToLowerInvariant().IndexOf("frm:");
            int SubjPos = messageText.ToLowerInvariant().IndexOf("subj:");
            int msgPos = messageText.ToLowerInvariant().IndexOf("msg:");
            
            if (frmAddrPos >= 0 && msgPos > frmAddrPos)
            {
                if (SubjPos > msgPos)
                {
                    // A subj: marker that comes after msg: is left in the body, and the sender
                    // then runs up to msg:.
                    SubjPos = -1;
                }
                int frmAddrIdx = frmAddrPos + 4;
                int subjAddrIdx = SubjPos + 5;
                int msgIdx = msgPos + 4;
                // The sender spans from just after frm: to the subject marker when one is used,
                // otherwise to msg:. In the example that is positions 4 to 8, which is "555 "
                // before trimming.
                int fromAddressLen = (SubjPos > 0 ? SubjPos : msgPos) - frmAddrIdx;
                int subjLen = (SubjPos > 0 ? msgPos - subjAddrIdx : 0);
                string fromAddress = messageText.Substring(frmAddrIdx, fromAddressLen).Trim();
                string subject = SubjPos > 0 ? messageText.Substring(subjAddrIdx, subjLen).Trim() : "";
                string msg = messageText.Substring(msgIdx).Trim();

                if (!string.IsNullOrEmpty(fromAddress))
                {
                    // An empty sender text leaves the phone number from the device unchanged.
                    message.PhoneNumber = fromAddress;
                }

                // Text before frm: is kept at the front of the body. For "Note frm:555 msg:Hi" the
                // body becomes "Note Hi".
                if (frmAddrPos > 0)
                {
                    msg = messageText.Substring(0, frmAddrPos) + msg;
                }
                // A non-empty subject is put in parentheses with a space before the body.
                message.Message = string.Format("{0}{1}", (string.IsNullOrEmpty(subject) ? "" : string.Format("({0}) ", subject)), msg);
            }
        }

        /// <summary>
        /// Build SMS Message
        /// </summary>
        /// <param name="smsMsg">SMS message</param>
        /// <param name="smsMessage">SMS content to fill in</param>
        private void BuildSMSMessage(TwwaSMSMsgStruct smsMsg, ref SMSContent smsMessage)
        {
            // Empty strings from the device leave the existing fields untouched, while the ref id
            // and the new flag are copied every time.
            if (smsMessage != null)
            {
                if (!string.IsNullOrEmpty(smsMsg.szSmsMessage))
                {
                    smsMessage.Message = smsMsg.szSmsMessage;
                }

                if (!string.IsNullOrEmpty(smsMsg.szAddress))
                {
                    smsMessage.PhoneNumber = smsMsg.szAddress;
                }

                if (!string.IsNullOrEmpty(smsMsg.szTimeStamp))
                {
                    smsMessage.TimeStamp = smsMsg.szTimeStamp;
                }

                smsMessage.MessageIndex = smsMsg.nRefId;
                smsMessage.IsNewMessage = smsMsg.bNewMessage;
            }
        }
        #region Band Selection

        /// <summary>
        /// Gets the band list
        /// </summary>
        /// <returns>List of supported band types</returns>
        public Dictionary<EnumBandType, EnumBearerType> GetBandlist()
        {
            // The list always starts with RADIOBAND_NONE mapped to automatic. Callers get at least
            // this entry even when the device is not servicable, cannot select bands or the query
            // fails.
            Dictionary<EnumBandType, EnumBearerType> bandList = new Dictionary<EnumBandType, EnumBearerType>();
            bandList.Add(EnumBandType.RADIOBAND_NONE, EnumBearerType.TYPE_AUTOMATIC);

            if (IsDeviceServicable() == true)
            {
                if (IsBandTypeSupported() == false)
                {
                    _log.Info("renneVio: Device not capable of band selection");
                    return bandList;
                }

                try
                {
                    // Get bandlist
                    TwwaNetworkBandListStruct bandListStruct = new TwwaNetworkBandListStruct();
                    bandListStruct.cbSize = (uint)Marshal.SizeOf(typeof(TwwaNetworkBandListStruct));

                    // On success this also updates _currentBandType as a side effect.
                    TwwaReasonCodeEnum resultStatus = ManagedTWWAWrapper.GetBandList(ref bandListStruct);
                    if (resultStatus == TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        // Band values from the device are cast straight to EnumBandType. Values
                        // that are not defined keep their number and map to the automatic bearer.
                        _currentBandType = (EnumBandType)bandListStruct.nCurrentBand;
                        _log.Info("current band  {0}", this._currentBandType.ToString());

                        // Only the first nCount entries of aBand are read. A band already in the
                        // list, including NONE, keeps its first bearer.
                        for (int count = 0; count < bandListStruct.nCount; count++)
                        {
                            EnumBandType bandType = (EnumBandType)bandListStruct.aBand[count];
                            EnumBearerType bearerType = GetBearerTypeForBand(bandType);
                            if (!bandList.ContainsKey(bandType))
                            {
                                bandList.Add(bandType, bearerType);
                            }
                        }
                    }
                    else
                    {
                        _log.Info("renneVio: Failed to get bandlist");
                    }
                }
                catch (Exception ex)
                {
                    _log.Info("renneVio: GetBandlist: Exception {0}", ex);
                }
            }

            return bandList;
        }

        /// <summary>
        /// Gets the bearer type for a given band
        /// </summary>
        /// <param name="band">EnumBandType value</param>
        /// <returns>EnumBearerType</returns>
        private EnumBearerType GetBearerTypeForBand(EnumBandType band)
        {
            // GSM-only bands map to 2G, bands with WCDMA and no LTE map to 3G, and bands with LTE
            // map to 4G, including the combined LTE and WCDMA band.
            switch (band)
            {
                case EnumBandType.RADIOBAND_PGSM_900:
                case EnumBandType.RADIOBAND_EGSM_900:
                case EnumBandType.RADIOBAND_GSM_1800:
                case EnumBandType.RADIOBAND_EGSM_900_1800:
                case EnumBandType.RADIOBAND_PGSM_900_1800:
                case EnumBandType.RADIOBAND_GSM_1900:
                case EnumBandType.RADIOBAND_PGSM_900_1900:
                case EnumBandType.RADIOBAND_EGSM_900_1900:
                case EnumBandType.RADIOBAND_GSM_850:
                case EnumBandType.RADIOBAND_GSM_850_1900:
                case EnumBandType.RADIOBAND_GSM_ALL:
                    return EnumBearerType.TYPE_2G;

                case EnumBandType.RADIOBAND_WCDMA_2100:
                case EnumBandType.RADIOBAND_WCDMA_850_1900:
                case EnumBandType.RADIOBAND_WCDMA_850_1900_GSM_850_1900:
                case EnumBandType.RADIOBAND_WCDMA_2100_GSM_900_1800:
                case EnumBandType.RADIOBAND_WCDMA_ALL:
                case EnumBandType.RADIOBAND_WCDMA_850_2100:
                case EnumBandType.RADIOBAND_WCDMA_800_2100:
                case EnumBandType.RADIOBAND_WCDMA_850_2100_GSM_900_1800:
                case EnumBandType.RADIOBAND_WCDMA_850_GSM_900_1800:
                case EnumBandType.RADIOBAND_WCDMA_850:
                case EnumBandType.RADIOBAND_WCDMA_900_2100_GSM_900_1800:
                case EnumBandType.RADIOBAND_WCDMA_900:
                case EnumBandType.RADIOBAND_WCDMA_1900:
                case EnumBandType.RADIOBAND_WCDMA_900_2100:
                    return EnumBearerType.TYPE_3G;

                case EnumBandType.RADIOBAND_LTE_1800_WCDMA_850_2100:
                case EnumBandType.RADIOBAND_LTE_1800:
                case EnumBandType.RADIOBAND_LTE_1800_2600:
                case EnumBandType.RADIOBAND_LTE_ALL:
                    return EnumBearerType.TYPE_4G;

                // None, Automatic and all bands belong to no one bearer.
                default:
                    return EnumBearerType.TYPE_AUTOMATIC;
            }
        }
        #endregion
        #endregion

    }
}
