/*
 * Wraps a VPN client behind the managed VPN wrapper interface as a single process-wide instance.
 * OnDLLInitialize picks a client handler: the API handler if it initializes, otherwise the
 * command-line handler. ParseInitialParameters stores the configuration dictionary and may
 * overwrite entries from an XML block in it. ConnectVPN merges that configuration into the
 * connection parameters and passes them to the handler; GetVPNGatewayList reads the same
 * dictionary, so ParseInitialParameters must run before either of them. Connection progress lives
 * in two public static fields, which ConnectVPN, DisconnectVPN and GetConnectionStatus read and
 * reset.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;

using sydeTix.Logger;

using System.Diagnostics;
using sydeTix.CommonWrapperInterface;
using sydeTix.VpnUtilities;

namespace sydeTix.ManagedNortelVPN
{
    /// <summary>
    /// Instances are only created through ManagedNortelWrapperInstance, because the constructor is
    /// private.
    /// </summary>
    public class ManagedNortelVPNWrapper : IManagedVPNWrapperInterface
    {
        private IAppLog _log;

        private NortelHandlerInterface handler;

        /// <summary>
        /// Created lazily on first access and then reused for the life of the process.
        /// </summary>
        private static ManagedNortelVPNWrapper managedNortelInstance = null;

        private static readonly object managedGenericLock = new object();

        /// <summary>
        /// Holds an ERR_VPNCONNECTION value as uint; it is public and static, so code outside this
        /// class can also set it.
        /// </summary>
        public static uint m_VPNConnectionStatus = (uint)ERR_VPNCONNECTION.Vpn_Idle;

        /// <summary>
        /// Cleared at the start of each ConnectVPN. When it is true while the status is
        /// trying-to-connect, GetConnectionStatus checks whether the client process is still
        /// running.
        /// </summary>
        public static bool m_OneAndHalfClick = false;
        /// <summary>
        /// Holds the caller's own dictionary rather than a copy, so AddConfigParams also changes
        /// the dictionary passed to ParseInitialParameters.
        /// </summary>
        private IDictionary<string, string> _configParams;

        private ManagedNortelVPNWrapper()
        {
            _log = new AppLog("`VPN:", true);
        }

        /// <summary>
        /// The lock makes racing threads create only one instance. If construction throws, null is
        /// returned, and the next access tries again because the field is still null.
        /// </summary>
        public static ManagedNortelVPNWrapper ManagedNortelWrapperInstance
        {
            get
            {
                try
                {
                    lock (managedGenericLock)
                    {
                        if (managedNortelInstance == null)
                        {
                            managedNortelInstance = new ManagedNortelVPNWrapper();
                        }
                    }
                }
                catch
                {
                    return null;
                }
                return managedNortelInstance;
            }
        }

        /// <summary>
        /// Returns true when there is no VpnClientConfiguration entry or it is empty; otherwise
        /// returns the XML parse result. A null dictionary throws at TryGetValue.
        /// </summary>
        public bool ParseInitialParameters(Dictionary<string, string> InitParams)
        {
            bool returnValue = false;
            _configParams = InitParams;

            string vpnClientConfigXml;
            _configParams.TryGetValue("VpnClientConfiguration", out vpnClientConfigXml);
            if (!string.IsNullOrEmpty(vpnClientConfigXml))
            {
                returnValue = ParseInitParametersXml(vpnClientConfigXml);
            }
            else
            {
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// The API handler is tried first, and the command-line handler only if that fails. The
        /// result is VPNAPI_SUCCESS when a handler is set, else VPNAPI_NOT_INSTALLED. The handler
        /// field is never cleared here, so a later call where both fail still reports success with
        /// the earlier handler.
        /// </summary>
        public UInt32 OnDLLInitialize()
        {
            _log.TraceEnter();
            _log.Info("Entering the OnDLLInitialize functionality in the wrapper.");
            UInt32 returnValue = (uint)ERR_VPN.VPNAPI_NOT_INSTALLED;

            NortelApiHandler handlerVersion10x = new NortelApiHandler(_log);
            bool returnResult = handlerVersion10x.Initialize();
            if (returnResult == true)
            {
                handler = handlerVersion10x;
            }
            else
            {
                NortelCLIHandler handlerVersion8 = new NortelCLIHandler(_log);
                returnResult = handlerVersion8.Initialize();
                if (returnResult == true)
                {
                    handler = handlerVersion8;
                }
            }
            // The log line names the handler type, not which Initialize call succeeded in this
            // run.
            if (handler != null)
            {
                if (handler is NortelApiHandler)
                {
                    _log.Info("Nortel VPN  version 10.x is installed on the target machine.");
                }
                else
                {
                    _log.Info("Nortel VPN  old version is installed on the target machine.");
                }
                returnValue = (uint)ERR_VPN.VPNAPI_SUCCESS;
            }
            else
            {
                _log.Info("Nortel VPN is not installed on the target machine.");
            }
            _log.Info("OnDLLInitialize : Return Value = {0}", returnValue);
            _log.TraceExit();
            return returnValue;
        }

        /// <summary>
        /// Always returns VpnConn_Success; the caller learns the outcome by polling
        /// GetConnectionStatus. Any running client UI is killed first. Without a handler, only the
        /// status is changed.
        /// </summary>
        public uint ConnectVPN(Dictionary<string, string> connectionParams)
        {
            IfNortelUIExistsWaitToExit();

            _log.TraceEnter();
            uint retValue = (uint)ERR_VPNCONNECTION.VpnConn_Success;
            m_OneAndHalfClick = false;

            //
            // Set the connection status on the receiver to trying to connect.
            //
            m_VPNConnectionStatus = (uint)ERR_VPNCONNECTION.Vpn_VPNTryingToConnect;

            if (handler != null)
            {
                if (_configParams != null)
                {
                    foreach (KeyValuePair<string, string> param in _configParams)
                    {
                        // Add throws ArgumentException if connectionParams already contains a
                        // configuration key, so callers must not pass keys that also come from the
                        // configuration.
                        connectionParams.Add(param.Key, param.Value);
                    }
                }

                (handler as NortelHandler).ConnectionParams = connectionParams;
                // The int returned by Connect is ignored; the outcome is read from
                // m_VPNConnectionStatus afterwards.
                handler.Connect();
            }

            // After Connect returns, connected and failed are kept as they are; every other
            // state is reported as still trying to connect.
            if (m_VPNConnectionStatus != (uint)ERR_VPNCONNECTION.SYDETIX_CONNECTED &&
                m_VPNConnectionStatus != (uint)ERR_VPNCONNECTION.Vpn_ConnectFailed)
                m_VPNConnectionStatus = (uint)ERR_VPNCONNECTION.Vpn_VPNTryingToConnect;

            return retValue;
        }

        /// <summary>
        /// Kills at most one process: the first "Nvc" process if one exists, otherwise the first
        /// process of the command-line client. It does not wait for that process to end.
        /// </summary>
        private void IfNortelUIExistsWaitToExit()
        {
            _log.Info("Exiting the Nortel UI if it is running");
            Process process = null;
            bool retValue = Utils.IsNortelProcessRunning(Utils.NORTEL_Api_VPN_PROCESS);
            if (retValue)
            {
                process = Utils.GetNortelProcess(Utils.NORTEL_Api_VPN_PROCESS);
                process.Kill();
                return;
            }
            // GetProcessesByName matches names without the extension, so ".exe" is stripped first.
            string exeFileName = Path.GetFileNameWithoutExtension(Utils.NORTEL_CLI_VPN_PROCESS_NAME);
            retValue = Utils.IsNortelProcessRunning(exeFileName);
            if (retValue)
            {
                process = Utils.GetNortelProcess(exeFileName);
                process.Kill();
            }
        }

        /// <summary>
        /// Appends to szBuffer without clearing it, and nBuffer is not checked. Gateway names are
        /// taken from the bracketed list the handler returns and joined with '\n'. For example,
        /// "[A][B]" becomes "A\nB" with nBytesWritten 3. Local authentication returns success with
        /// zero bytes and the buffer untouched.
        /// </summary>
        public uint GetVPNGatewayList(StringBuilder szBuffer, uint nBuffer, ref uint nBytesWritten)
        {
            _log.TraceEnter();
            uint returnVal = (uint)ERR_VPN.VPNAPI_SUCCESS;
            String gatewayInfo = string.Empty;
            string authType;
            _configParams.TryGetValue("VPNAuthType", out authType);
            _log.Info("GetVPNGatewayList : The  Concentrator Authentication type is {0} ", authType);
            // The comparison trims the value and ignores case, so " local " also takes this early
            // return.
            if (!string.IsNullOrEmpty(authType) && authType.Trim().Equals("Local", StringComparison.CurrentCultureIgnoreCase))
            {
                nBytesWritten = 0;
                return returnVal;
            }

            if (handler != null)
            {
                gatewayInfo = handler.GetGatewaysList();
            }

            List<string> gwList;
            Utils.ParseProfileInfo(gatewayInfo, out gwList);
            if (gwList.Count > 0)
            {
                foreach (string gw in gwList)
                {
                    szBuffer.Append(gw);
                    szBuffer.Append('\n');
                }
            }
            // An empty buffer leaves nBytesWritten unchanged and returns VPNAPI_ERROR_NO_MEM.
            if (szBuffer.Length == 0)
            {
                returnVal = (uint)ERR_VPN.VPNAPI_ERROR_NO_MEM;
            }
            if (szBuffer.Length > 0)
            {
                // This removes the last character, which is the trailing separator when names were
                // appended. The NO_PROFILE result is reached only when the buffer held a single
                // character, for example input "[]", which appends just '\n'.
                szBuffer.Remove(szBuffer.Length - 1, 1);
                nBytesWritten = (uint)szBuffer.Length;
                if (nBytesWritten <= 0)
                {
                    returnVal = (uint)ERR_VPN.VPNAPI_NO_PROFILE;
                }
            }
            _log.Info("GetVPNGatewayList : Return Value = {0}", returnVal);
            _log.TraceExit();
            return returnVal;
        }

        /// <summary>
        /// Always returns success and resets the status to idle, whether or not a handler exists.
        /// </summary>
        public uint DisconnectVPN()
        {
            if (handler != null)
            {
                handler.Disconnect();
            }
            m_VPNConnectionStatus = (uint)ERR_VPNCONNECTION.Vpn_Idle;
            return (uint)ERR_VPNCONNECTION.VpnConn_Success;
        }

        /// <summary>
        /// The result comes only from the network adapter check, not from the handler or the stored
        /// status.
        /// </summary>
        public uint GetVPNTunnelStatus()
        {
            _log.Info("Get Tunnel Status function entering");
            int nRet = (int)ERR_VPN.VPN_DISCONNECTED;
            nRet = (TunnelStatusDetector.GetAdapterConnectStatus("Nortel")) ? (int)ERR_VPN.VPNAPI_SUCCESS : (int)ERR_VPN.VPN_DISCONNECTED;

            _log.Info("GetVPNTunnelStatus : Return Value = {0}", nRet);
            return (uint)nRet;
        }

        /// <summary>
        /// A final state (connected, failed or cancelled) is returned once, and the stored status
        /// is then reset to idle. For example, after Vpn_ConnectFailed the first call returns
        /// failed and the next returns Vpn_Idle. In the 1.5-click case, a missing client process is
        /// reported as failed. That check needs a handler, and it runs only while trying to connect
        /// with the flag set.
        /// </summary>
        public uint GetConnectionStatus()
        {
            uint ret = m_VPNConnectionStatus;

            if (m_VPNConnectionStatus == (uint)ERR_VPNCONNECTION.Vpn_VPNTryingToConnect && m_OneAndHalfClick
                && !(VpnUtils.IsProcessRunning(handler.GetProcessName())))
            {
                _log.Info("Started to connect 1.5-click , Nortel app is not running, returning connection status Vpn_ConnectFailed");
                m_VPNConnectionStatus = (uint)ERR_VPNCONNECTION.Vpn_Idle;
                ret = (uint)ERR_VPNCONNECTION.Vpn_ConnectFailed;
            }
            else if (ret == (uint)ERR_VPNCONNECTION.SYDETIX_CONNECTED || ret == (uint)ERR_VPNCONNECTION.Vpn_ConnectFailed ||
                ret == (uint)ERR_VPNCONNECTION.Vpn_ConnectionCancel)
            {
                m_VPNConnectionStatus = (uint)ERR_VPNCONNECTION.Vpn_Idle;
            }
            return ret;
        }

        public uint PreVPNFunction()
        {
            _log.TraceEnter();
            uint returnValue = (uint)ERR_VPN.VPNAPI_SUCCESS;
            _log.Info("PreVPNFunction : Return Value = {0}", returnValue);
            _log.TraceExit();
            return returnValue;
        }

        public uint PostVPNFunction()
        {
            _log.TraceEnter();
            uint returnValue = (uint)ERR_VPN.VPNAPI_SUCCESS;
            _log.Info("PostVPNFunction : Return Value = {0}", returnValue);
            _log.TraceExit();
            return returnValue;
        }

        public uint OnDLLExit()
        {
            _log.TraceEnter();
            uint returnValue = (uint)ERR_VPN.VPNAPI_SUCCESS;
            _log.Info("OnDLLExit : Return Value = {0}", returnValue);
            _log.TraceExit();
            return returnValue;
        }

        /// <summary>
        /// Reads the child elements of the root's first child element, such as
        /// &lt;root&gt;&lt;params&gt;&lt;GroupId&gt;x&lt;/GroupId&gt;&lt;/params&gt;&lt;/root&gt;.
        /// Unknown element names are ignored. Any exception, including malformed XML or a missing
        /// child, returns false, and entries already added stay in the dictionary.
        /// </summary>
        private bool ParseInitParametersXml(string vpnClientConfigXml)
        {
            bool returnValue;
            try
            {
                XmlDocument vpnClientXml = new XmlDocument();
                // Setting the resolver to null stops XmlDocument from loading external DTDs or
                // entities while parsing.
                vpnClientXml.XmlResolver = null;
                vpnClientXml.InnerXml = vpnClientConfigXml;
                XmlNodeList configParamsList = vpnClientXml.DocumentElement.ChildNodes[0].ChildNodes;
                foreach (XmlNode node in configParamsList)
                {
                    switch (node.Name)
                    {
                        case "RunHiddenEnabled":
                            // Stores the negation. A configured "false" is stored as "true", and
                            // any other text is stored as "false".
                            bool isRunHidden = node.InnerText.Trim().ToLower().Equals("false", StringComparison.CurrentCultureIgnoreCase);
                            AddConfigParams("RunHiddenEnabled", isRunHidden.ToString().ToLower());
                            break;

                        case "DefaultDestination":
                            AddConfigParams("DefaultDestination", node.InnerText);
                            break;

                        case "VPNAuthType":
                            AddConfigParams("VPNAuthType", node.InnerText);
                            break;

                        case "GroupId":
                            AddConfigParams("GroupId", node.InnerText);
                            break;

                        case "GroupPassword":
                            AddConfigParams("GroupPassword", node.InnerText);
                            break;

                        case "AuthByCertificate":
                            // Stored trimmed and lower-cased; GenerateAuth10Command compares it
                            // with "true".
                            AddConfigParams("AuthByCertificate", node.InnerText.Trim().ToLower());
                            break;
                    }
                }
                returnValue = true;
            }
            catch
            {
                returnValue = false;
            }
            return returnValue;
        }


        /// <summary>
        /// Replaces any existing value, so a repeated key keeps the last value instead of throwing.
        /// </summary>
        private void AddConfigParams(string key, string value)
        {
            if (_configParams.ContainsKey(key))
            {
                _configParams.Remove(key);
            }
            _configParams.Add(key, value);
        }
    }
}
