/*
 * A singleton helper for the dial component. GetSQMDialSessionParams converts the native SQMData
 * from a callback into the CSQMDialSessionParams that SQMUtil records, filling the identity fields
 * from the connectivity manager. IsVPNConnected and RetrieveValueFromBus read variables from the
 * bus with "var /get" commands through EPCmdProxy. When a command returns a nonzero status, they
 * treat the output as an empty string.
 */
using System;
using System.Linq;
using sydeTix.ClientDefinitions;
using sydeTix.Logger;
using EPcmdHelper = sydeTix.EPcmdHelper;
using sydeTix.EPcmdHelper;
using static sydeTix.EngineDefinitions.DialInfo;
using sydeTix.ConnectivitySDK;
using sydeTix.galroLor;

namespace sydeTix.Dial
{
    public class DialUtil
    {
        private static readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// A single shared connectivity manager instance serves every call on the singleton.
        /// </summary>
        private static readonly IConnectivityManager _connectivitySDK = new ConnectivityManager();
        /// <summary>
        /// Static field initialisation with a private constructor means only this one instance
        /// exists, reachable through Instance.
        /// </summary>
        private static readonly DialUtil _instance = new DialUtil();
        private DialUtil()
        {
        }

        public static DialUtil Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Most fields are copied one to one from sqmData. UserID, ProfileId and SessionID come
        /// from the connectivity manager instead, and TimeToConnect is converted to text.
        /// </summary>
        public CSQMDialSessionParams GetSQMDialSessionParams(SQMData sqmData)
        {
            // Create a CSQMDialSessionParams object and copy the data from the SQMData object
            CSQMDialSessionParams sqmDialSessionParams = new CSQMDialSessionParams();

            sqmDialSessionParams.AccessType = sqmData.AccessType;
            sqmDialSessionParams.BaudRate = sqmData.BaudRate;
            sqmDialSessionParams.ClientIPAddress = sqmData.ClientIp;
            sqmDialSessionParams.ConnectionStatus = sqmData.ConnectionStatus;
            sqmDialSessionParams.ConnectionStatusCode = sqmData.ConnectionStatusCode;
            sqmDialSessionParams.DeviceName = sqmData.RasDeviceName;
            sqmDialSessionParams.DeviceType = sqmData.RasDeviceType;
            sqmDialSessionParams.DialString = sqmData.DestPhoneNumber;

            sqmDialSessionParams.DisconnectReasonCode = sqmData.DRCode;
            sqmDialSessionParams.DomainName = sqmData.UserDomain;
            sqmDialSessionParams.ISEELEnabled = sqmData.m_biSEELEnabled;
            sqmDialSessionParams.ModemNegotiatedTime = sqmData.ModemNegotiated;
            sqmDialSessionParams.ModemPhoneNumber = sqmData.ModemPhone;
            sqmDialSessionParams.OSVersion = sqmData.OSVersion;
            sqmDialSessionParams.POPCity = sqmData.PopCity;
            sqmDialSessionParams.POPCountryCode = sqmData.PopCountryCode;
            sqmDialSessionParams.POPId = sqmData.PopID;
            sqmDialSessionParams.POPStateCode = sqmData.PopRegionCode;
            sqmDialSessionParams.POPType = sqmData.PopType;
            sqmDialSessionParams.SoftwareCompression = sqmData.SoftwareComp;
            sqmDialSessionParams.PPPExtensions = sqmData.PppLcpExt;
            sqmDialSessionParams.RasVersion = sqmData.RasVersion;
            sqmDialSessionParams.ScriptFileName = sqmData.Script;
            sqmDialSessionParams.ServerIPAddress = sqmData.ServerIp;
            sqmDialSessionParams.StartTime = sqmData.DialStart;
            sqmDialSessionParams.StopTime = sqmData.DialStop;
            sqmDialSessionParams.LoginString = sqmData.LoginString;
            sqmDialSessionParams.SQMUsid = sqmData.SqmUsid;
            sqmDialSessionParams.UserID = _connectivitySDK.GetSQMIdentity();
            // TimeToConnect is turned into its string form with ToString, because the session
            // parameter holds text.
            sqmDialSessionParams.TimeToConnect = sqmData.TimeToConnect.ToString();
            sqmDialSessionParams.SessionLength = sqmData.SessLen;

            sqmDialSessionParams.ProfileId = _connectivitySDK.GetProfileId();

            // SessionID depends on ISEELEnabled, so it must be read after ISEELEnabled has been
            // copied from sqmData above.
            sqmDialSessionParams.SessionID = _connectivitySDK.GetUSID(sqmDialSessionParams.ISEELEnabled);

            return sqmDialSessionParams;
        }


        public bool IsVPNConnected()
        {
            bool isVPNConnected = false;
            string cmdOutput;
            string cmd = "var /get tunnelStatus";
            // A nonzero return means the command failed. The output is replaced with an empty
            // string, so it can never match "Connected" below.
            if (EPCmdProxy.Instance.ExecuteEPCmd(cmd, out cmdOutput) != 0)
            {
                _log.Info("Failed to execute the {0} command to EPCmdProxy", cmd);
                cmdOutput = String.Empty;
            }

            // The check is an exact, case-sensitive match. Any other output, such as "connected"
            // or "Connected " with a trailing space, counts as not connected.
            if (cmdOutput == "Connected")
            {
                isVPNConnected = true;
                _log.Info("VPN is connected successfully");
            }
            else
            {
                _log.Info("VPN failed to connect");
            }
            return isVPNConnected;
        }

        public string RetrieveValueFromBus(string varToBeRetrieved)
        {
            string cmdOutput;
            //get the value of the variable from the bus
            string cmd = "var /get " + varToBeRetrieved;
            // For example, RetrieveValueFromBus("profileID") sends "var /get profileID". On
            // failure it returns an empty string, which callers cannot tell apart from a variable
            // whose value is empty.
            if (EPCmdProxy.Instance.ExecuteEPCmd(cmd, out cmdOutput) != 0)
            {
                cmdOutput = String.Empty;
            }
            return cmdOutput;
        }

        
    }
}
