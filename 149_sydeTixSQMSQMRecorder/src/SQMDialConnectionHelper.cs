using System;

namespace sydeTix.SQM.SQMRecorder 
{
    using sydeTix.Logger;
    using sydeTix.Constants;
    using sydeTix.EngineDefinitions;
    using sydeTix.SQM.DataCollector;
    using sydeTix.SQM.SQMRecord;
    using sydeTix.SensitiveDataStore;
    using System.Security;

    /// <summary>
    /// SQM Helper class for dial connection
    /// </summary>
    public class SQMDialConnectionHelper :
        SQMAbstractHelper
    {
        /// <summary>
        /// Record class passed to the data collector for every dial record this helper opens; start
        /// and stop records share it with the "dial" subclass.
        /// </summary>
        private const string SqmRecordClass = "SQMConnection";

        private static readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// Single shared instance, so the record index and the current session parameters carry
        /// over from a start record to the stop record that follows it.
        /// </summary>
        private static readonly SQMDialConnectionHelper _instance = new SQMDialConnectionHelper();

        private SQMDialSessionParams _dialSessionParams = new SQMDialSessionParams();
        /// <summary>
        /// Counts records written within the current dial session; it is reset to zero when a start
        /// record begins a session and stamped on each record as "index".
        /// </summary>
        private int _currentRecordIndex = 0;
        /// <summary>
        /// Record currently being filled; set by OpenDialSQMRecord and written by
        /// CloseDialSQMRecord.
        /// </summary>
        private ISQMRecord _sqmRecord = null;

        /// <summary>
        /// Constructor
        /// </summary>
        private SQMDialConnectionHelper()
        {
        }

        /// <summary>
        /// Gets the instance of this class - singleton
        /// </summary>
        public static SQMDialConnectionHelper Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Create SQM Dial Connection Record
        /// </summary>
        /// <param name="sqmdialparam"></param>
        /// <returns></returns>
        public bool CreateSQMDialConnectionRecord( SQMDialSessionParams sqmdialparam)
        {
           bool result = false;
           try
           {
               // IsStartRecord picks the branch: a start record opens a new session, any other
               // record closes it.
               if ( sqmdialparam.IsStartRecord )
               {
                   // Called through Instance, so the start and stop records always use the shared
                   // singleton state even if this method is reached on another object.
                   result = Instance.SQMCreateDialConnectionStartRecord(sqmdialparam);
               }
               else
               {
                   result = Instance.SQMCreateDialConnectionStopRecord( sqmdialparam);
               }

               return result;
           }
           catch (Exception e)
           {
               _log.Error("Error creating dial SQM connection record");
               _log.Error(e);
               return false;
           }
        }

        /// <summary>
        /// Create SQM Dial Connection Start Record
        /// </summary>
        /// <param name="dialSessionParams"></param>
        /// <returns></returns>
        private bool SQMCreateDialConnectionStartRecord(SQMDialSessionParams dialSessionParams)
        {
            try
            {
                // A start record without a session id writes nothing, and the earlier session
                // parameters are left in place.
                if (string.IsNullOrEmpty(dialSessionParams.SessionID))
                {
                    return false;
                }

                // Kept as the session state because OpenDialSQMRecord, SetDialAttribute and
                // CloseDialSQMRecord all check _dialSessionParams.SessionID rather than a
                // parameter.
                _dialSessionParams = dialSessionParams;

                //1. Start a new SQM session - this is one connection.
                
                bool sessionResult = StartDialSQMSession();
                if (!sessionResult)
                {
                    return false;
                }

                //2. Create a new XML record and set its attributes
                if (OpenDialSQMRecord())
                {
                    //1. "clientid" is the initialized install id.
                    string clientID = USID.Instance.GetDialerId();
                    // SetDialAttribute skips null or empty values, so any field left unset is
                    // simply absent from the record and does not fail the call.
                    SetDialAttribute("clientid", clientID);

                    //2. it is the id of the company and not the overall installer for windows/mac etc.
                    SetDialAttribute("companyid", GetCompanyID());

                    //3.
                    SetDialAttribute("starttime", _dialSessionParams.StartTime);
               
                    //4.
                    SetDialAttribute("endtime", _dialSessionParams.StopTime);

                    //5.
                    SetDialAttribute("userId", _dialSessionParams.UserID);

                    //6.
                    SetDialAttribute("loginString", _dialSessionParams.LoginString);

                    //7.
                    SetDialAttribute("sqmusid", _dialSessionParams.SQMUsid);

                    //8.
                    SetDialAttribute("profileId", _dialSessionParams.ProfileId);

                    //9;   UserInfo
                    UserInfo userInfo = new UserInfo();
                    userInfo.UserName = _dialSessionParams.UserName;
                    userInfo.DomainName = _dialSessionParams.DomainName;
                    userInfo.Password = _dialSessionParams.Password;

                    //10.Connection Status.
                    SetDialAttribute("connectionstatus", _dialSessionParams.ConnectionStatus);
                    
                    //11.
                    SetDialAttribute("connectionstatuscode", _dialSessionParams.ConnectionStatusCode);

                    //13. next set of dial parameters that are for Dial sessions.
                    SetDialAttribute("osVersion", _dialSessionParams.OSVersion);

                    //14
                    SetDialAttribute("rasVersion", _dialSessionParams.RasVersion);

                    //15
                    SetDialAttribute("deviceName", _dialSessionParams.DeviceName);

                    //16
                    SetDialAttribute("deviceType", _dialSessionParams.DeviceType);

                    //17
                    SetDialAttribute("dialString", _dialSessionParams.DialString);

                    //18
                    SetDialAttribute("popId", _dialSessionParams.POPId);     // pop id

                    //19
                    SetDialAttribute("scriptFileName", _dialSessionParams.ScriptFileName);

                    //20
                    SetDialAttribute("softwareCompression", _dialSessionParams.SoftwareCompression);

                    //21
                    SetDialAttribute("pppExtensions", _dialSessionParams.PPPExtensions);

                    //22
                    SetDialAttribute("baudRate", _dialSessionParams.BaudRate);

                    //23
                    SetDialAttribute("modemNegotiatedTime", _dialSessionParams.ModemNegotiatedTime);

                    //24
                    SetDialAttribute("popType", _dialSessionParams.POPType);   // pop type

                    //25
                    SetDialAttribute("popCountryCode", _dialSessionParams.POPCountryCode); // pop country

                    //26
                    SetDialAttribute("modemPhoneNumber", _dialSessionParams.ModemPhoneNumber);

                    //27
                    SetDialAttribute("popStateCode", _dialSessionParams.POPStateCode);  // pop state code

                    //28
                    SetDialAttribute("popCity", _dialSessionParams.POPCity);  // pop city

                    //29
                    SetDialAttribute("popStateCode", _dialSessionParams.POPStateCode); // pop state code

                    // Access type, the client and server IP addresses and the time to connect.
                    SetDialAttribute("accessTypeDetail", _dialSessionParams.AccessType);
                    // Each field is written independently; a missing address or time only leaves
                    // out that attribute.
                    SetDialAttribute("clientIpAddress", _dialSessionParams.ClientIPAddress);
                    SetDialAttribute("serverIpAddress", _dialSessionParams.ServerIPAddress);
                    SetDialAttribute("timetoconnect", _dialSessionParams.TimeToConnect);

                    //30;
                    SetDialAttribute("stage", "start");

                    //31:Current Record Index
                    SetDialAttribute("index", _currentRecordIndex.ToString());

                    // Close the current XML record session so that the XML data is written to the XML file.
                    CloseDialSQMRecord();

                    // Bumped after the write, so the first record of a session carries index 0 and
                    // the stop record carries 1.
                    _currentRecordIndex++;

                    return true;
                }
            } 
            catch (Exception e)
            {
                string message = e.Message;
                return false;
            }

            // Reached when OpenDialSQMRecord fails, for example when the collector returns no
            // record.
            return false;
        }

        /// <summary>
        /// Create SQM Dial Connection Stop Record
        /// </summary>
        /// <returns></returns>
        private bool SQMCreateDialConnectionStopRecord(SQMDialSessionParams sessionParams)
        {
            bool result = false;

            // A stop record without a session id returns before StopSQMSession, so the session
            // state is left unchanged.
            if (string.IsNullOrEmpty(sessionParams.SessionID))
            {
                return false; 
            }

            // The stop record reads its fields from sessionParams, but OpenDialSQMRecord and
            // SetDialAttribute still check _dialSessionParams.SessionID, which was set by the last
            // start record.
            if (OpenDialSQMRecord())
            {
                //1. "clientid"
                string clientID = USID.Instance.GetDialerId();
                SetDialAttribute("clientid", clientID);
               
                //2. it is the id of the company and not the overall installer for windows/mac etc.
                SetDialAttribute("companyid", GetCompanyID());

                //3.
                SetDialAttribute("starttime", sessionParams.StartTime);

                //4.
                SetDialAttribute("endtime" , sessionParams.StopTime );
                //5. 
                SetDialAttribute("userId" , sessionParams.UserID );

                //6. 
                SetDialAttribute("profileId" , sessionParams.ProfileId);

                //6.  
                SetDialAttribute("sessionlength", sessionParams.SessionLength);
             
                //7.   
                SetDialAttribute("disconnectreasoncode", sessionParams.DisconnectReasonCode );
               
                // 8.   
                SetDialAttribute("stage", "stop");

                //9.   Current Record Index
                SetDialAttribute("index", _currentRecordIndex.ToString());
                
                // 10. Close the current XML record session so that the XML data is written to the XML file.
                CloseDialSQMRecord();

                result = true;
            }

            // Runs whether or not the record was written, so the session is cleared even when the
            // collector returned no record.
            StopSQMSession();

            // True only when a record was opened and filled; the write result from
            // CloseDialSQMRecord does not affect it.
            return result;
        }

        /// <summary>
        /// Create new SQM session for dial
        /// </summary>
        /// <returns></returns>
        private bool StartDialSQMSession()
        {
            // Reinit the record index for the new session.
            _currentRecordIndex = 0;
            
            return true;
        }


        /// <summary>
        /// Open dial SQM session
        /// </summary>
        /// <returns></returns>
        private bool OpenDialSQMRecord()
        {
            // Every record is tagged with the session id, so no record is opened unless a session
            // id exists.
            if (string.IsNullOrEmpty(_dialSessionParams.SessionID))
            {
                return false;
            }

            // Replaces any earlier record reference; a record that was opened but never closed is
            // not written.
            _sqmRecord = SQMDataCollector.Instance.GetSQMRecord(SqmRecordClass, "dial");
            if (_sqmRecord != null)
            {
                //1. Set session ID and dial parameter
                _sqmRecord.SetAttribute("sessionid", _dialSessionParams.SessionID);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Commit the data of the SQM record
        /// </summary>
        /// <returns></returns>
        private bool CloseDialSQMRecord()
        {
            // A cleared session id stops the write, so nothing reaches the collector after
            // StopSQMSession has run.
            if (string.IsNullOrEmpty(_dialSessionParams.SessionID))
            {
                return false; 
            }

            if (_sqmRecord == null)
            {
                return false;
            }

            // Anything other than ERR_SUCCESS from the collector is reported as false.
            SQM_ERR_CODE sqmErr = SQMDataCollector.Instance.WriteSQMRecord(_sqmRecord);
            if (sqmErr != SQM_ERR_CODE.ERR_SUCCESS)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Set a SQM dial attribute
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool SetDialAttribute(string key, string value)
        {
            if (string.IsNullOrEmpty(_dialSessionParams.SessionID))
            {
                return false;
            }

            // Empty values are dropped on purpose, so optional dial fields never produce empty
            // attributes.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
            {
                return false;
            }


            // _sqmRecord must already have been set by OpenDialSQMRecord.
            SQM_ERR_CODE sqmErr = _sqmRecord.SetAttribute(key, value);
            if (sqmErr != SQM_ERR_CODE.ERR_SUCCESS)
            {
                return false;
            }

            return true;
        }

       
        /// <summary>
        /// Stop and terminate a SQM dial session.
        /// </summary>
        /// <returns></returns>
        private bool StopSQMSession()
        {
            // Clearing the id makes the SessionID checks in open, set and close fail until the
            // next start record supplies a new one.
            _dialSessionParams.SessionID = string.Empty;

            return true;
        }
    }
}
