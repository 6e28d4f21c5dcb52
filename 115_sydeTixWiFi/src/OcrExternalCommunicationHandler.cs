/*
 * Bridges an external process and the Wi-Fi engine over a named pipe for campus-network challenge
 * prompts. Start registers for Wi-Fi notifications and opens a single-instance asynchronous pipe
 * server. When a client connects, RecvServerMessage reads one message, decodes either a GTC
 * challenge or a smart-card PIN request, and raises a campus request event for the stored network
 * name. The user's reply is sent back by SendClientResponse as a marshalled CLIENT_RESPONSE. Stop,
 * a connected or connection-failure notification, or a write failure runs Cleanup, which
 * unregisters the notification, sends a cancel only when stopping while connected, and disposes
 * the pipe.
 */
using NativeWifi;
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using System;
using System.IO.Pipes;
using System.Text;
using System.Runtime.InteropServices;

namespace sydeTix.WiFi
{
    internal class OCRExternalCommunicationHandler
    {
        private const string PIPE_NAME = "OMOCRPipe_9279C58E-8DD8-4c5b-BE56-252442352BB3";
        /// <summary>
        /// Fixed byte length of szClientResponse in every response. A reply's encoded text must fit
        /// within this length.
        /// </summary>
        public const ushort ClientResponseSize = 508;

        private NamedPipeServerStream _pipe;
        private string _serverMessage;
        private string _networkName;
        /// <summary>
        /// Guards against double starts and makes a late connection callback return early once
        /// Cleanup has run.
        /// </summary>
        private bool _started;
        private INativeWifiContext nwContext;
        private static IAppLog _log = new AppLog("`OCRExtCommHandler: ");

        public string ServerMessage
        {
            get { return _serverMessage; }
        }

        public bool IsStarted
        {
            get { return _started; }
        }

        public OCRExternalCommunicationHandler(INativeWifiContext context) 
        {
            nwContext = context;
            _started = false;
        }

        public void Start(string networkName)
        {
            try
            {
                // A second Start while already started does nothing, so the earlier network name
                // stays in effect.
                if (!IsStarted)
                {
                    _started = true;
                    _networkName = networkName;

                    nwContext.RegisterWifiNotification(new WiFiNotificationDelegate(NotifyMe));
                    // Allows at most one server instance. The pipe is asynchronous so that
                    // BeginWaitForConnection can be used.
                    _pipe = new NamedPipeServerStream(PIPE_NAME, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    _pipe.BeginWaitForConnection(new AsyncCallback(RecvServerMessage), _networkName);
                    _log.Info("Started external communication handler...");
                }
            }
            catch (Exception e)
            {
                _log.Info(e);
            }
        }

        public void Stop()
        {
            Cleanup(true);
        }

        /// <summary>
        /// Encodes the text with the system default code page into a zero-filled 508-byte buffer
        /// and records the encoded length. For example, "1234" gives 4 bytes and szResponseSize 4.
        /// A reply longer than 508 bytes makes BlockCopy throw, which SendClientResponse catches
        /// before running Cleanup.
        /// </summary>
        private CLIENT_RESPONSE GenerateResponseData(string clientResponse)
        {
            string szResponse = String.IsNullOrEmpty(clientResponse) ? String.Empty : clientResponse;

            CLIENT_RESPONSE response = new CLIENT_RESPONSE();
            response.eUserAction = UserAction.Action_Response;
            byte[] responseBytes = Encoding.Default.GetBytes(szResponse);
            response.szResponseSize = (ushort)responseBytes.Length;
            response.szClientResponse = new byte[ClientResponseSize];
            Buffer.BlockCopy(responseBytes, 0, response.szClientResponse, 0, responseBytes.Length);

            return response;
        }

        /// <summary>
        /// A cancel carries only the action and an empty buffer; szResponseSize keeps its default
        /// of zero.
        /// </summary>
        private CLIENT_RESPONSE GenerateCancelData()
        {
            CLIENT_RESPONSE response = new CLIENT_RESPONSE();
            response.eUserAction = UserAction.Action_Cancel;
            response.szClientResponse = new byte[ClientResponseSize];

            return response;
        }

        /// <summary>
        /// The array length comes from Marshal.SizeOf, so it follows the struct's marshalling
        /// layout. Any marshalling error returns null instead of throwing.
        /// </summary>
        private byte[] ConvertResponseToBytes(CLIENT_RESPONSE clientResponse)
        {
            byte[] cliRes = null;
            IntPtr pAlloc = IntPtr.Zero;
            
            try
            {
                int iSize = Marshal.SizeOf(clientResponse);
                cliRes = new byte[iSize];
                pAlloc = Marshal.AllocHGlobal(iSize);
                Marshal.StructureToPtr(clientResponse, pAlloc, false);
                Marshal.Copy(pAlloc, cliRes, 0, iSize);
            }
            catch (Exception e)
            {
                _log.Error(e);
                cliRes = null;
            }
            finally
            {
                // Free hglobal memory even in case of exception
                Marshal.FreeHGlobal(pAlloc);
            }

            return cliRes;
        }

        /// <summary>
        /// Writes only when a pipe exists and is connected. If conversion yields null, the handler
        /// is cleaned up without sending a cancel.
        /// </summary>
        public void SendClientResponse(string clientResponse)
        {
            try
            {
                if (_pipe != null && _pipe.IsConnected)
                {
                    CLIENT_RESPONSE cliRes = GenerateResponseData(clientResponse);
                    byte[] cliResBytes = ConvertResponseToBytes(cliRes);
                    if (cliResBytes != null)
                    {
                        _pipe.Write(cliResBytes, 0, cliResBytes.Length);
                        _log.Info("Successfully wrote client response");
                    }
                    else if (_pipe != null)
                    {
                        Cleanup(false);
                    }

                    // CA may resend challenge on authentication failure (one time only.) The communication pipe is already closed by the server
                    // on sending a reply of OCR_ACTION_CLIENT_RESPONSE. _pipe IsConnected will return 'false'.
                    // It is ok, since server will cleanly shutdown.
                    if (_pipe.IsConnected)
                    {
                        // The pipe is still connected, so it is replaced by a new server that
                        // waits for the next connection under the same name.
                        _pipe.Dispose();
                        _pipe = null;

                        _pipe = new NamedPipeServerStream(PIPE_NAME, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                        _pipe.BeginWaitForConnection(new AsyncCallback(RecvServerMessage), _networkName);
                        _log.Info("Created new communication pipe for subsequent challenge.");
                    }
                }
                else
                {
                    _log.Info("Could not write client response, pipe disconnected or null");
                }
            }
            catch (Exception e)
            {
                _log.Info(e);
                if (_pipe != null)
                {
                    Cleanup(false);
                }
            }
        }

        /// <summary>
        /// Marks the handler stopped first, so a pending RecvServerMessage returns early. A new
        /// delegate over the same method compares equal for unregistering. Only Stop passes true,
        /// so a cancel is sent only when stopping while a client is connected.
        /// </summary>
        private void Cleanup(bool bConnCancelled)
        {
            _started = false;
            nwContext.UnRegisterWifiNotification(new WiFiNotificationDelegate(NotifyMe));

            if (_pipe != null)
            {
                if (bConnCancelled && _pipe.IsConnected)
                {
                    CancelWaitForResponse();
                }
                _pipe.Dispose();
                _pipe = null;
                _log.Info("Stopped external communication challenge handler...");
            }
        }


        /// <summary>
        /// Reads a single message of up to 1024 bytes. Byte 0 is the request type, bytes 1 and 2
        /// are the text length in the machine's byte order, and the text starts at offset 3. For
        /// example, a type byte followed by 0x0A 0x00 gives a length of 10 and decodes bytes 3 to
        /// 12. GTC text is decoded with the default code page and PIN text as UTF-16.
        /// </summary>
        private void RecvServerMessage(IAsyncResult res)
        {
            if (!_started) return;
            try
            {   
                // Wait for the connection to arrive
                _pipe.WaitForConnection();

                if (_pipe.IsConnected)
                {
                    // Read server message only when it's available
                    byte[] szServerMsg = new byte[1024];
                    _pipe.Read(szServerMsg, 0, 1024);

                    byte firstByte = 0; 
                    EnumWlanInputRequestType reqType;
                    ushort msgLen = 0;
                    int msgOffset = sizeof(byte) + sizeof(ushort);

                    firstByte = szServerMsg[0];
                    msgLen = BitConverter.ToUInt16(szServerMsg, 1);

                    _log.Info("Server challenge received, raising request for user input");

                    // Parsing the numeric string accepts any byte value, so values outside the two
                    // handled types fall through to the default branch.
                    reqType = (EnumWlanInputRequestType)Enum.Parse(typeof(EnumWlanInputRequestType), firstByte.ToString());
                    
                    WLANUserInputReqEventData eventData = new WLANUserInputReqEventData();
                    

                    switch (reqType)
                    {
                        case EnumWlanInputRequestType.GTCChallenge:
                            _serverMessage = Encoding.Default.GetString(szServerMsg, msgOffset, msgLen);
                            eventData.WlanRequestType = EnumWlanInputRequestType.GTCChallenge;
                            eventData.MoreData = ServerMessage;
                            break;

                        case EnumWlanInputRequestType.SmartCardPin:
                            _serverMessage = Encoding.Unicode.GetString(szServerMsg, msgOffset, msgLen);
                            eventData.WlanRequestType = EnumWlanInputRequestType.SmartCardPin;
                            eventData.MoreData = ServerMessage;
                            break;

                        default:
                            // Unsupported types return without raising an event, and no new
                            // connection wait is started.
                            _log.Error("Un-supported request code {0}",(byte)reqType);
                            return;
                    }
                    // Sets the adapter state in engine to CAM_STATE_CHALLENGE and raises UserInput notification
                    nwContext.RaiseCampusRequestEvent(_networkName, eventData);
                    return;
                }
            }
            catch (Exception e)
            {
                _log.Info(e);
            }
        }

        /// <summary>
        /// Sends a Cancel action on the current pipe. Failures are only logged, because Cleanup
        /// disposes the pipe right afterwards.
        /// </summary>
        private void CancelWaitForResponse()
        {
            try
            {
                CLIENT_RESPONSE cliRes = GenerateCancelData();
                byte[] cliResBytes = ConvertResponseToBytes(cliRes);
                if (cliResBytes != null)
                {
                    _pipe.Write(cliResBytes, 0, cliResBytes.Length);
                    _log.Info("Wait for token response cancelled");
                }
            }
            catch (Exception e)
            {
                _log.Info(e);
            }
        }

        /// <summary>
        /// A media-connected event or a campus connection failure ends the exchange without sending
        /// a cancel; other codes are ignored.
        /// </summary>
        private void NotifyMe(WiFiNotifyData notify)
        {
            EnumNetworkEventType type = (EnumNetworkEventType)(notify.NotifyCode);
            switch (type)
            {
                case EnumNetworkEventType.sydeTix_Media_Connected:
                case EnumNetworkEventType.sydeTix_Media_CampusNetwork_ConnectionFailure_Event:
                    Cleanup(false);
                    break;

                default:
                    break;
            }
        }
    }
}
