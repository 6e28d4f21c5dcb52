/*
 * Turns an opcode name into a new probe object that implements IOpcodeInterface. The single shared
 * factory is reached through OpcodeFactoryInstance. GetOpCode parses the name into OPCODE_TYPE
 * with EnumUtil.TryParse, creates a fresh probe for the matching member, and hands it back through
 * the ref parameter along with SUCCEEDED. Empty names, unparsable names, names without a probe
 * class here, and exceptions all give failure codes.
 */
using System;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace sydeTix.Shared.VenueDiscovery
{
    public class OpcodeFactory
    {
        /// <summary>
        /// Private, so callers must use OpcodeFactoryInstance, which the static field initializer
        /// creates once.
        /// </summary>
        private OpcodeFactory()
        {

        }
        /// <summary>
        /// Log used only by GetOpCode.
        /// </summary>
        private readonly IAppLog _log = new AppLog("", true);
        private static readonly OpcodeFactory _instance = new OpcodeFactory();
        
        public static OpcodeFactory OpcodeFactoryInstance
        {
            get
            {
                return _instance;
            }
        }     
        
        /// <summary>
        /// Creates a new probe object on every call, so probes never share state between calls. The
        /// ref argument is set to null for empty or unparsable names. An OPCODE_TYPE member with no
        /// case below, or an exception, leaves the ref argument unchanged while FAILED is returned.
        /// </summary>
        public VENUE_DISCOVERY_RETURN_CODES GetOpCode(String opCode, ref IOpcodeInterface opcode)
        {
            try
            {
                if (string.IsNullOrEmpty(opCode))
                {
                    _log.Info("OpcodeFactory : invalid input params");
                    opcode = null;
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_NULL_OR_INVALID_INPUT_DATA;
                }
                OPCODE_TYPE OpCodeType;
                // A string that is not recognised as an OPCODE_TYPE member returns
                // ERROR_INVALID_OPCODE, with opcode set to null.
                if (EnumUtil.TryParse<OPCODE_TYPE>(opCode, true, out OpCodeType))
                {
                    // The enum and class names do not always line up; for example, NETWORKDEVICE
                    // gives OpcodePing, HOST gives OpcodeDNSHost, DOMAIN gives OpcodeDNSSuffix and
                    // IPRANGE gives OpcodeAssignedIP.
                    switch (OpCodeType)
                    {
                        case OPCODE_TYPE.GATEWAY:
                            opcode = new OpcodeGateway();
                            break;
                        case OPCODE_TYPE.NETWORKDEVICE:
                            opcode = new OpcodePing();
                            break;
                        case OPCODE_TYPE.DHCPSERVER:
                            opcode = new OpcodeDHCP();
                            break;
                        case OPCODE_TYPE.DNS:
                            opcode = new OpcodeDNS();
                            break;
                        case OPCODE_TYPE.HOST:
                            opcode = new OpcodeDNSHost();
                            break;
                        case OPCODE_TYPE.DOMAIN:
                            opcode = new OpcodeDNSSuffix();
                            break;
                        case OPCODE_TYPE.PRINTER:
                            opcode = new OpcodePrinter();
                            break;
                        case OPCODE_TYPE.URL:
                            opcode = new OpcodeURL();
                            break;
                        case OPCODE_TYPE.NETWORKDRIVE:
                            opcode = new OpcodeNetworkDrive();
                            break;
                        case OPCODE_TYPE.VIRTUALADAPTER:
                            opcode = new OpcodeVirtualAdapter();
                            break;
                        case OPCODE_TYPE.REGISTRYENTRY:
                            opcode = new OpcodeRegistry();
                            break;
                        case OPCODE_TYPE.IPRANGE:
                            opcode = new OpcodeAssignedIP();
                            break;
                        case OPCODE_TYPE.SSID:
                            opcode = new OpcodeConnectedNetwork();
                            break;
                        // Reached for OPCODE_TYPE members that have no probe class listed above.
                        default:
                            return VENUE_DISCOVERY_RETURN_CODES.FAILED;
                    }
                }
                else
                {
                    _log.Info("OpcodeFactory : Opcode not available in dictionary");
                    opcode = null;
                    return VENUE_DISCOVERY_RETURN_CODES.ERROR_INVALID_OPCODE;
                }
                return VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED;
            }
            catch (Exception e)
            {
                // Logs the whole exception object, not only its message as the probes do.
                _log.Error("OpcodeFactory : Exception {0}", e);
                return VENUE_DISCOVERY_RETURN_CODES.FAILED;
            }
        }
    }
}
