/*
 * Converts the client library's connection-history records into the app's ConnectionHistoryElement
 * model, and passes a Wi-Fi key through the client library's remote-data call. Convert chooses the
 * concrete history type from the record's Media value, fills the two display strings from that
 * type's own fields, and then copies the times and byte counts shared by every record.
 * GetEncryptedKey gets the service public key from a utility manager that all instances share.
 */
using System;
using iMobility.Model;
using ClientDefinitions = sydeTix.ClientDefinitions;
using EnumMediaType = sydeTix.Constants.EnumMediaType;
using ClientUtilitySDK = sydeTix.ClientUtilitySDK;

namespace iMobility.Brokers
{
    class ConnectivityBroker
    {
        public iMobility.Model.ConnectionHistoryElement Convert(sydeTix.ClientDefinitions.CConnectionHistory src)
        {
            iMobility.Model.ConnectionHistoryElement item = null;
            // A null source, or a media type with no case below (Dial, for one), leaves item null,
            // so the caller gets null back.
            if (src != null)
            {
                switch (src.Media)
                {
                    case EnumMediaType.Ethernet:

                        // If the record is not of the subtype its Media value implies, the 'as'
                        // cast gives null and the element is still created, with both strings
                        // null.
                        ClientDefinitions.CEnetConnectionHistory ethernetHistory = src as ClientDefinitions.CEnetConnectionHistory;

                        item = new ConnectionHistoryElement
                        {
                            NetworkString = (ethernetHistory == null ? null : ethernetHistory.NetworkName),
                            InfoString = (ethernetHistory == null ? null : ethernetHistory.Domain)
                        };

                        break;

                    case EnumMediaType.WiFi:

                        ClientDefinitions.CWifiConnectionHistory wifiHistory = src as ClientDefinitions.CWifiConnectionHistory;

                        item = new ConnectionHistoryElement
                        {
                            NetworkString = (wifiHistory == null ? null : wifiHistory.SSID),
                            InfoString = (wifiHistory == null ? null : wifiHistory.AccessPointMAC),
                        };

                        break;

                    case EnumMediaType.MobileData:

                        ClientDefinitions.CMBConnectionHistory mbHistory = src as ClientDefinitions.CMBConnectionHistory;

                        item = new ConnectionHistoryElement
                        {
                            NetworkString = (mbHistory == null ? null : mbHistory.NetworkName),
                            InfoString = (mbHistory == null ? null : mbHistory.APN),
                        };

                        break;

                    case EnumMediaType.DSL:

                        // DSL history has no second detail to show, so InfoString is always null
                        // for it.
                        ClientDefinitions.CDSLConnectionHistory dslHistory = src as ClientDefinitions.CDSLConnectionHistory;

                        item = new ConnectionHistoryElement
                        {
                            NetworkString = (dslHistory == null ? null : dslHistory.ServiceName),
                            InfoString = null,
                        };

                        break;
                }

                // Shared fields are copied only after a media case has built the element.
                if (item != null)
                {
                    // Converting to UTC and back gives a DateTime of Local kind whatever the
                    // source kind was: a Utc 12:00 start becomes 14:00 local in a UTC+2 zone,
                    // while an Unspecified value is treated as local and keeps its clock time.
                    item.Date = src.StartTime.ToUniversalTime().ToLocalTime();
                    item.Start = src.StartTime.ToUniversalTime().ToLocalTime();
                    // A null EndTime stays null.
                    item.End = src.EndTime == null ? null : new DateTime?(src.EndTime.Value.ToUniversalTime().ToLocalTime());
                    item.BytesRecd = src.BytesRecvd;
                    item.BytesSent = src.BytesSent;
                }
            }

            return item;
        }

        /// <summary>
        /// A single static instance, created once when the type is initialised and used by every
        /// ConnectivityBroker.
        /// </summary>
        private static readonly ClientUtilitySDK.IClientUtilityMgr _utilityMgr = new ClientUtilitySDK.ClientUtilityMgr();

        public string GetEncryptedKey(string wifiKey)
        {
            return GetEncryptedPassword(wifiKey);
        }

        /// <summary>
        /// Hands the service public key and the plain password to the CDR manager singleton's
        /// GetRemoteData and returns its string unchanged.
        /// </summary>
        private string GetEncryptedPassword(string password)
        {
            sydeTix.CDRLib.CDRManager cdrManager = sydeTix.CDRLib.CDRManager.CDRManagerInstance;
            byte[] publicKey = _utilityMgr.GetServicePublicKey();
            return cdrManager.GetRemoteData(publicKey, password);
        }
    }
}
