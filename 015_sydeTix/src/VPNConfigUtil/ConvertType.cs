/*
 * Converts enum values in both directions between the configuration types (MessageType,
 * NortelVPNAuthType, MediaType, ItemChoiceType) and the engine's Enum-prefixed types. Each ToLC
 * overload maps from a configuration type to an engine type, and each ToSC overload maps back.
 * Every method starts from a fixed default and overwrites it only when a case matches, so a value
 * with no case never throws and returns that default. Matching is by member name, one case per
 * member, so adding a member to either enum needs a new case in both directions.
 */
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.Shared;
using sydeTix.ConfigMgr;
using Microsoft.Win32;

namespace sydeTix.VPNConfigUtil
{
    internal static class ConvertType
    {
        public static EnumMessageType ToLC(MessageType type)
        {
            // Any MessageType other than Confirmation or Notification is returned as Confirmation.
            EnumMessageType messageType = EnumMessageType.Confirmation;
            switch (type)
            {
                case MessageType.Confirmation:
                    messageType = EnumMessageType.Confirmation;
                    break;
                case MessageType.Notification:
                    messageType = EnumMessageType.Notification;
                    break;
            }
            return messageType;
        }

        public static MessageType ToSC(EnumMessageType type)
        {
            // Unlisted engine message types come back as Confirmation.
            MessageType messageType = MessageType.Confirmation;
            switch (type)
            {
                case EnumMessageType.Confirmation:
                    messageType = MessageType.Confirmation;
                    break;
                case EnumMessageType.Notification:
                    messageType = MessageType.Notification;
                    break;
            }
            return messageType;
        }

        /// <summary>
        /// Maps the engine Nortel auth type to the configuration one. Local is both the default and
        /// an explicit case, so an unknown value and Local give the same result.
        /// </summary>
        public static NortelVPNAuthType ToSC(EnumNortelVPNAuthType autType)
        {
            NortelVPNAuthType authType = NortelVPNAuthType.Local;
            switch (autType)
            {
                case EnumNortelVPNAuthType.ConnectionProfile:
                    authType = NortelVPNAuthType.ConnectionProfile;
                    break;
                case EnumNortelVPNAuthType.Local:
                    authType = NortelVPNAuthType.Local;
                    break;
                case EnumNortelVPNAuthType.RADIUSLDAP:
                    authType = NortelVPNAuthType.RADIUSLDAP;
                    break;
            }
            return authType;
        }

        /// <summary>
        /// Reverse of the overload above, also falling back to Local for unmatched values.
        /// </summary>
        public static EnumNortelVPNAuthType ToLC(NortelVPNAuthType autType)
        {
            EnumNortelVPNAuthType authType = EnumNortelVPNAuthType.Local;
            switch (autType)
            {
                case NortelVPNAuthType.ConnectionProfile:
                    authType = EnumNortelVPNAuthType.ConnectionProfile;
                    break;
                case NortelVPNAuthType.Local:
                    authType = EnumNortelVPNAuthType.Local;
                    break;
                case NortelVPNAuthType.RADIUSLDAP:
                    authType = EnumNortelVPNAuthType.RADIUSLDAP;
                    break;
            }
            return authType;
        }

        /// <summary>
        /// WiFi is the fallback, so an unlisted MediaType cannot be told apart from a real WiFi
        /// setting after conversion.
        /// </summary>
        public static EnumMediaType ToLC(MediaType mediaType)
        {
            EnumMediaType result = EnumMediaType.WiFi;
            switch (mediaType)
            {
                case MediaType.Dial:
                    result = EnumMediaType.Dial;
                    break;
                case MediaType.DSL:
                    result = EnumMediaType.DSL;
                    break;
                case MediaType.Ethernet:
                    result = EnumMediaType.Ethernet;
                    break;
                case MediaType.MobileData:
                    result = EnumMediaType.MobileData;
                    break;
                case MediaType.WiFi:
                    result = EnumMediaType.WiFi;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Mirror of the MediaType conversion with the same WiFi fallback.
        /// </summary>
        public static MediaType ToSC(EnumMediaType mediaType)
        {
            MediaType result = MediaType.WiFi;
            switch (mediaType)
            {
                case EnumMediaType.Dial:
                    result = MediaType.Dial;
                    break;
                case EnumMediaType.DSL:
                    result = MediaType.DSL;
                    break;
                case EnumMediaType.Ethernet:
                    result = MediaType.Ethernet;
                    break;
                case EnumMediaType.MobileData:
                    result = MediaType.MobileData;
                    break;
                case EnumMediaType.WiFi:
                    result = MediaType.WiFi;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Used by VPNConfigFactory to pick a builder. An unmatched value yields None, and the
        /// factory returns null for None.
        /// </summary>
        public static EnumVPNType ToLC(ItemChoiceType VpnType)
        {
            EnumVPNType vpnType = EnumVPNType.None;
            switch (VpnType)
            {
                case ItemChoiceType.Aventail:
                    vpnType = EnumVPNType.Aventail;
                    break;
                case ItemChoiceType.CheckPoint:
                    vpnType = EnumVPNType.CheckPoint;
                    break;
                case ItemChoiceType.CiscoAnyConnect:
                    vpnType = EnumVPNType.CiscoAnyConnect;
                    break;
                case ItemChoiceType.CiscoIPSec:
                    vpnType = EnumVPNType.CiscoIPSec;
                    break;
                case ItemChoiceType.Custom:
                    vpnType = EnumVPNType.Custom;
                    break;
                case ItemChoiceType.Juniper:
                    vpnType = EnumVPNType.Juniper;
                    break;
                case ItemChoiceType.JunosPulse:
                    vpnType = EnumVPNType.JunosPulse;
                    break;
                case ItemChoiceType.NCP:
                    vpnType = EnumVPNType.NCP;
                    break;
                case ItemChoiceType.Nortel:
                    vpnType = EnumVPNType.Nortel;
                    break;
                case ItemChoiceType.SoftRemote:
                    vpnType = EnumVPNType.SoftRemote;
                    break;
                case ItemChoiceType.None:
                    vpnType = EnumVPNType.None;
                    break;
            }
            return vpnType;
        }

        /// <summary>
        /// The fallback here is Custom, not None. So an engine VPN type with no case is written
        /// back as Custom, while ItemChoiceType.None still comes from the explicit None case.
        /// </summary>
        public static ItemChoiceType ToSC(EnumVPNType VpnType)
        {
            // Example: EnumVPNType.Nortel gives ItemChoiceType.Nortel. A value outside the listed
            // cases stays Custom.
            ItemChoiceType vpnType = ItemChoiceType.Custom;
            switch (VpnType)
            {
                case EnumVPNType.Aventail:
                    vpnType = ItemChoiceType.Aventail;
                    break;
                case EnumVPNType.CheckPoint:
                    vpnType = ItemChoiceType.CheckPoint;
                    break;
                case EnumVPNType.CiscoAnyConnect:
                    vpnType = ItemChoiceType.CiscoAnyConnect;
                    break;
                case EnumVPNType.CiscoIPSec:
                    vpnType = ItemChoiceType.CiscoIPSec;
                    break;
                case EnumVPNType.Custom:
                    vpnType = ItemChoiceType.Custom;
                    break;
                case EnumVPNType.Juniper:
                    vpnType = ItemChoiceType.Juniper;
                    break;
                case EnumVPNType.JunosPulse:
                    vpnType = ItemChoiceType.JunosPulse;
                    break;
                case EnumVPNType.NCP:
                    vpnType = ItemChoiceType.NCP;
                    break;
                case EnumVPNType.Nortel:
                    vpnType = ItemChoiceType.Nortel;
                    break;
                case EnumVPNType.SoftRemote:
                    vpnType = ItemChoiceType.SoftRemote;
                    break;
                case EnumVPNType.None:
                    vpnType = ItemChoiceType.None;
                    break;
            }
            return vpnType;
        }
    }

}
