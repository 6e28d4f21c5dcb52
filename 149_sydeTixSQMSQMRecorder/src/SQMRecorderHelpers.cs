/*
 * Builds SQM records that describe connection sessions, connection-quality tests and network
 * devices, and hands each one to the SQMDataCollector singleton to be written. SQMConnectionHelper
 * keeps state across calls: the current session parameters, the record being filled and a running
 * record index. A start call resets the index and writes record 0. In-session calls only advance
 * the index. A stop call writes a final record and then clears the SessionID, and every record
 * operation refuses to run while the SessionID is empty. SQMConnectionQualityHelper and
 * SQMDeviceHelper keep no session state and build one record per call from a parameter object or
 * an adapter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using sydeTix.Constants;
using sydeTix.AdapterCommon;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;
using sydeTix.MB;
using sydeTix.RasAdapter;
using sydeTix.SmartPhoneAgent;
using sydeTix.SQM.SQMRecord;
using sydeTix.SQM.DataCollector;
using sydeTix.SensitiveDataStore;
using sydeTix.NetworkStructs;
using sydeTix.galroLor;
using sydeTix.EngineDefinitions;

namespace sydeTix.SQM.SQMRecorder
{
	/// <summary>
	/// Carries the values for one connection session into the start and stop calls. The start and
	/// stop times are stored as raw strings and are reformatted through DateTimeUtility.FormatDate
	/// on every read, so a getter does not return what was set.
	/// </summary>
	public class SQMSessionParams
	{
		private string _startTime;
		private string _stopTime;

		/// <summary>
		/// Only UNKNOWN has an explicit value, so the members count up from 0 in declared order and
		/// CONNECTED is 7.
		/// </summary>
		public enum AdapterCurrentStatus : int
		{
			UNKNOWN = 0,
			DISCONNECTED,
			DISCONNECTING,
			CONNECTING,
			CONNECTING_WAITING_KEY,
			LINKEDUP,
			EXTERNAL_LINKEDUP_WAITING_CREDS,
			CONNECTED
		}
		/// <summary>
		/// Starts as an empty dictionary, so a caller that adds nothing produces an empty string
		/// from FormatAlternateIDs and no alternateIds attribute.
		/// </summary>
		private Dictionary<EnumAlternateIDS, string> _alternateIDs = new Dictionary<EnumAlternateIDS, string>();
		public Dictionary<EnumAlternateIDS, string> AlternateIDs
		{
			set { _alternateIDs = value; }
			get { return _alternateIDs; }
		}

		public OpenMobileNetwork NetInfo { get; set; }
		public AdapterCurrentStatus CurrentConnectStatus { get; set; }
		/// <summary>
		/// Both status numbers are written as decimal text, so a value of 0 becomes "0", which is
		/// not empty and is still recorded.
		/// </summary>
		public int ConnectionStatus { get; set; }
		public int ConnectionStatusCode { get; set; }
		public string LoginFormat { get; set; }

		public string StartTime
		{
			get { return DateTimeUtility.FormatDate(_startTime); }
			set { _startTime = value; }
		}

		public string StopTime
		{
			get { return DateTimeUtility.FormatDate(_stopTime); }
			set { _stopTime = value; }
		}

		public string DisconnectReasonCode { get; set; }
		public string SessionID { get; set; }
		public string SqmIdentity { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public string DomainName { get; set; }
		public string NetworkName { get; set; }
		public bool ISEELEnabled { get; set; }
		public string VPN { get; set; }
		/// <summary>
		/// The WiFi and Ethernet stop records read these counts; the mobile data stop record takes
		/// its counts from the adapter instead.
		/// </summary>
		public long BytesSent { get; set; }
		public long BytesRecvd { get; set; }
		public string LoginURL { get; set; }
		public string LocationName { get; set; }
		public string AccessLocation { get; set; }
	}

	/// <summary>
	/// Each connection would create one session. Session contains records before/after 
	/// established each WAN connection. IWAN account may have more than one WAN connections sharing oone single session.
	/// </summary>
	public class SQMConnectionHelper : SQMAbstractHelper
	{
		/// <summary>
		/// Written as authMethod for 802.1x WiFi profiles in place of the directory auth method.
		/// </summary>
		const string AuthMethodOCR = "OCR";

		/// <summary>
		/// Set to 0 by StartSQMSession and written as the index attribute of each record, then
		/// incremented. For example, a start record is written with 0 and leaves 1, one in-session
		/// call leaves 2, and the stop record is written with index 2.
		/// </summary>
		private int _currentRecordIndex;
		/// <summary>
		/// The record currently being filled. OpenSQMRecord replaces it, SetAttribute writes into
		/// it and CloseSQMRecord hands it to the collector.
		/// </summary>
		private ISQMRecord _sqmRecord;
		/// <summary>
		/// Replaced with the caller's own object on each start or stop call. Its SessionID decides
		/// whether the open, close and set operations run at all.
		/// </summary>
		private SQMSessionParams _sessionParams = new SQMSessionParams();
		private IAppLog _log = new AppLog("", true);
		/// <summary>
		/// Its media type selects the record subclass and the attribute setter. The casts to
		/// LANDeviceInfo, MBAdapter and DSLAdapter assume the adapter type matches that media.
		/// </summary>
		private GenericAdapter _adapter;

		public SQMConnectionHelper(GenericAdapter adapter)
		{
			_adapter = adapter;
		}

		/// <summary>
		/// Emits one alternateId element for each entry, with the enum member name as
		/// identifierType and the value as element text, in the dictionary's enumeration order.
		/// </summary>
		private string FormatAlternateIDs(Dictionary<EnumAlternateIDS, string> altIDs)
		{
			StringBuilder sb = new StringBuilder();

			foreach (KeyValuePair<EnumAlternateIDS, string> pair in altIDs)
				sb.AppendFormat("<alternateId identifierType=\"{0}\">{1}</alternateId>", pair.Key, pair.Value);

			return sb.ToString();
		}

		/// <summary>
		/// Returns five sibling elements built from the network's directory data. The tags are
		/// literal text, so the result is never empty.
		/// </summary>
		private string GetINRSQMBlob(OpenMobileNetwork network)
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("<{0}>{1}</{0}>", "dirConfidence", network.DirINPR);	// We use dirinpr as directory confidence
			sb.AppendFormat("<{0}>{1}</{0}>", "overallConfidence", network.OCN);
			sb.AppendFormat("<{0}>{1}</{0}>", "historyAvailability", network.GetHistoryAvailability());
			sb.AppendFormat("<{0}>{1}</{0}>", "hotspotAvailability", network.GetHotspotAvailability());
			sb.AppendFormat("<{0}>{1}</{0}>", "hotspotListing", network.GetHotspotListing());

			return sb.ToString();
		}



		/// <summary>
		/// Requires a non-empty SessionID. It stores the parameters, resets the index to 0 and
		/// writes a start record. An exception is logged and turned into false. The End line is
		/// logged only once the try block has been entered.
		/// </summary>
		public bool SQMCreateConnectionStartRecord(SQMSessionParams sessionParams)
		{
			_log.Info("`SQM: StartRecord: Begin({0})", sessionParams.SessionID);

			// This early return happens before the parameters are stored, so a rejected call
			// leaves the previous session's parameters in place.
			if (string.IsNullOrEmpty(sessionParams.SessionID)) return false;

			_sessionParams = sessionParams;

			bool success = StartSQMSession();
			if (!success) return false;

			try
			{
				return CreateRecord(sessionParams, true);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
				return false;
			}
			finally
			{
				_log.Info("`SQM: StartRecord: End");
			}
		}

		private static string GetVPNClientName()
		{
			// A missing bus value becomes an empty string, which SetAttribute rejects, so the vpn
			// attribute is then left out.
			return EPCmdProxy.Instance.GetBusVariableValue("VPNClientName", true) ?? string.Empty;
		}

		/// <summary>
		/// Writes the stop record and then ends the session. If CreateRecord throws, the method
		/// returns before StopSQMSession runs, so the SessionID stays set. A plain false result
		/// from CreateRecord still ends the session.
		/// </summary>
		public bool SQMCreateConnectionStopRecord(SQMSessionParams sessionParams)
		{
			bool success = false;

			_log.Info("`SQM: StopRecord: Begin({0})", sessionParams.SessionID);

			if (string.IsNullOrEmpty(sessionParams.SessionID)) return false;

			_sessionParams = sessionParams;

			try
			{
				success = CreateRecord(sessionParams, false);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
				return false;
			}

			// Clearing the SessionID makes every later open, close and set call fail until the
			// next start call supplies parameters with a new id.
			StopSQMSession();

			_log.Info("`SQM: StopRecord: End");

			return success;
		}

		/// <summary>
		/// Opens a record for the adapter's media, then fills it in this order: the common
		/// attributes, the media-specific attributes, then stage and index. It then writes the
		/// record and advances the index. Returning false at any step leaves the index unchanged.
		/// </summary>
		private bool CreateRecord(SQMSessionParams sessionParams, bool isStartRecord)
		{
			if (OpenSQMRecord())
			{
				string connectReason;
				if (isStartRecord)
				{
					// Only start records carry connectReason, and only when the bus variable has a
					// value.
					connectReason = EPCmdProxy.Instance.GetBusVariableValue("connectReason", false);
					if (!string.IsNullOrEmpty(connectReason))
					{
						SetAttribute("connectReason", connectReason);
					}
				}
				else
					SetAttribute("disconnectreasoncode", sessionParams.DisconnectReasonCode);

				string dialerId = USID.Instance.GetDialerId();
				// The record has already been opened at this point. Returning here means the
				// record is never written and the index does not advance.
				if (string.IsNullOrEmpty(dialerId)) return false;

				SetAttribute("clientid", dialerId);
				SetAttribute("companyid", GetCompanyID());
				// Both times go into start and stop records alike. A time that formats to an empty
				// string is skipped.
				SetAttribute("starttime", sessionParams.StartTime);
				SetAttribute("endtime",  sessionParams.StopTime);
				// SqmIdentity takes precedence over UserName. If both are empty, the record has no
				// userId.
				if (!string.IsNullOrEmpty(sessionParams.SqmIdentity))
				{
					SetAttribute("userId", sessionParams.SqmIdentity);
				}
				else if (!string.IsNullOrEmpty(sessionParams.UserName))
				{
					SetAttribute("userId", sessionParams.UserName);
				}
				string alternateIDs = FormatAlternateIDs(sessionParams.AlternateIDs);
				if (!string.IsNullOrEmpty(alternateIDs))
				{
					SetAttribute("alternateIds", alternateIDs);
				}
				SetAttribute("profileId", GetProfileID());
				string loginStr = sessionParams.LoginFormat;
				// For WiFi this writes an empty value, which SetAttribute drops. SetWiFiAttributes
				// writes loginString itself, and only when the directory network id is not 0.
				SetAttribute("loginString", (!string.IsNullOrEmpty(loginStr) && _adapter.DeviceInfo.Media != EnumMediaType.WiFi) ? loginStr : string.Empty);
				SetAttribute("connectionstatus", sessionParams.ConnectionStatus.ToString());
				SetAttribute("connectionstatuscode", sessionParams.ConnectionStatusCode.ToString());
				SetAttribute("vpn", GetVPNClientName());

				// OpenSQMRecord has already returned false for any other media, so only these four
				// cases can arrive here.
				switch (_adapter.DeviceInfo.Media)
				{
					case EnumMediaType.WiFi:
						SetWiFiAttributes(sessionParams, isStartRecord, loginStr);
					break;

					case EnumMediaType.Ethernet:
						SetEthernetAttributes(sessionParams, isStartRecord);
					break;

					case EnumMediaType.MobileData:
						SetMobileDataAttributes(sessionParams, isStartRecord);
					break;

					case EnumMediaType.DSL:
						// If the adapter is not a DSLAdapter, the record is still written, but
						// only with the common attributes.
						DSLAdapter adpt = _adapter as DSLAdapter;
						if (null != adpt)
						{
							SetAttribute("serviceName", sessionParams.NetworkName);
							SetAttribute("deviceName",	_adapter.DeviceInfo.FriendlyName);
							RASDeviceInfo devInfo = _adapter.DeviceInfo as RASDeviceInfo;
							if (null != devInfo)
								SetAttribute("deviceType",   devInfo.DeviceType);
							SetAttribute("softwareCompression", adpt.SWCompression);
							SetAttribute("pppExtensions", adpt.PPPExtensions);
							SetAttribute("baudRate",      adpt.BaudRate);
							SetAttribute("accessTypeDetail", adpt.AccessType);
							SetAttribute("popType", adpt.POPType);
							SetAttribute("rasVersion",  adpt.RasVersion);
							SetAttribute("clientIPAddress", adpt.ClientIPAddress);
							SetAttribute("serverIPAddress",  adpt.ServerIPAddress);
						}
					break;
				}

				// Written last, after all other attributes, so that the index reflects this
				// record's position before it is incremented below.
				SetAttribute("stage", (isStartRecord) ? "start" : "stop");
				SetAttribute("index", _currentRecordIndex.ToString());

				CloseSQMRecord();

				// Advances only after a record has been opened and filled, so failed attempts do
				// not use up an index.
				_currentRecordIndex++;

				return true;
			}

			return false;
		}

		/// <summary>
		/// Sets the attributes that depend on WiFi. It assumes DeviceInfo is a LANDeviceInfo. If it
		/// is not, the MacAddress access throws, and the caller's catch turns that into a false
		/// result.
		/// </summary>
		private void SetWiFiAttributes(SQMSessionParams sessionParams, bool isStartRecord, string loginStr)
		{
			if (isStartRecord)
			{
				// Set tether state
				SMARTPHONEPLATFORM platform;
				// The tether state is recorded only in start records. The platform reported
				// through the out parameter is not used.
				SetAttribute("tethered", (SmartPhoneHelper.SmartPhoneHelperInstance.IsTetheredAsWifiHotspot(out platform)) ? "1" : "0");
			}

			SetAttribute("clientMacAddress", (_adapter.DeviceInfo as LANDeviceInfo).MacAddress);

			IPAddress ipAddr = null;
			// The adapter fills ipAddr through the ref parameter. If it stays null,
			// clientIpAddress is left out.
			_adapter.GetCurrentIPAddress(ref ipAddr);
			if (ipAddr != null)
				SetAttribute("clientIpAddress", ipAddr.ToString());

			// Without network info, the record gets only the client addresses, the ssid and the
			// stop-time byte counts.
			if (sessionParams.NetInfo != null)
			{
				if (!string.IsNullOrEmpty(sessionParams.NetInfo.MacAdress))
					SetAttribute("accessPointMacAddress", sessionParams.NetInfo.MacAdress);

				// A directory network id of 0 means no loginString is written. For example, a
				// login string with DirNetworkID 0 yields no loginString attribute.
				if (sessionParams.NetInfo.DirNetworkID != 0)
				{
					if (!string.IsNullOrEmpty(loginStr))
						SetAttribute("loginString", loginStr);
				}

				SetAttribute("networkID", sessionParams.NetInfo.DirNetworkID.ToString());
				SetAttribute("directoryid", sessionParams.NetInfo.DirID);
				WiFiNetwork profile = sessionParams.NetInfo.Network as WiFiNetwork;
				string accessProcedure = string.Empty;
				// 802.1x profiles take the fixed auth method and the profile's
				// AccessProcedureName. All other networks use the directory auth method for both
				// authMethod and accessProcedure.
				if (profile != null && profile.Is8021x == true)
				{
					accessProcedure = profile.AccessProcedureName;
					SetAttribute("authMethod", AuthMethodOCR);
					SetAttribute("accessProcedure", accessProcedure);
				}
				else
				{
					if (!string.IsNullOrEmpty(sessionParams.NetInfo.DirAuthMethod))
					{
						SetAttribute("authMethod", sessionParams.NetInfo.DirAuthMethod);
						if (string.IsNullOrEmpty(accessProcedure))
						{
							accessProcedure = sessionParams.NetInfo.DirAuthMethod;
						}

						// Location, login URL and inr data are per network, so they go only into
						// start records, and only when a directory auth method exists. The prefix
						// tests use String.StartsWith(string), which compares in the current
						// culture.
						if (isStartRecord)
						{
							//This is a per network value, hence should go in the start record
							if (sessionParams.NetInfo.DirAuthMethod.StartsWith("GI") 
							|| sessionParams.NetInfo.DirAuthMethod.StartsWith("GC")
							|| sessionParams.NetInfo.DirAuthMethod.StartsWith("CG"))
							{
								if (!string.IsNullOrEmpty(sessionParams.LocationName))
									SetAttribute("locationDescription", sessionParams.LocationName);

								if (!string.IsNullOrEmpty(sessionParams.AccessLocation))
									SetAttribute("locationId", sessionParams.AccessLocation);

								if (!string.IsNullOrEmpty(sessionParams.LoginURL))
								{
									//base64 encode here.
									byte[] loginUrlAsUTF8Bytes = Encoding.UTF8.GetBytes(sessionParams.LoginURL);
									// The login URL is Base64-encoded from its UTF-8 bytes. For
									// example, "ab" becomes the bytes 0x61 0x62 and then "YWI=".
									string loginUrl = System.Convert.ToBase64String(loginUrlAsUTF8Bytes);

									SetAttribute("loginUrl", loginUrl);
								}
							}
							string inr = GetINRSQMBlob(sessionParams.NetInfo);
							if (!string.IsNullOrEmpty(inr))
								SetAttribute("inr", inr);
						}
					}

					if (!string.IsNullOrEmpty(accessProcedure))
					{
						SetAttribute("accessProcedure", accessProcedure);
					}
				}
				// securityMode is written for any WiFi profile, 802.1x or not. Signal strength is
				// a start-only value.
				if (profile != null)
				{
					//This is a per network security type
					SetAttribute("securityMode", profile.SecurityType.ToString());
					if (isStartRecord)
					{
						SetAttribute("signalStrength", profile.SignalStrength.ToString());
					}
				}
			}

			// Written in every WiFi record, including those without network info.
			SetAttribute("ssid", sessionParams.NetworkName);

			if (!isStartRecord)
			{
				SetAttribute("uploadedbytes",   sessionParams.BytesSent.ToString());
				SetAttribute("downloadedbytes", sessionParams.BytesRecvd.ToString());
			}
		}

		/// <summary>
		/// Records the tether state, the client addresses and the stop-time byte counts. A
		/// restricted Ethernet profile also gets a fixed accessProcedure.
		/// </summary>
		private void SetEthernetAttributes(SQMSessionParams sessionParams, bool isStartRecord)
		{
			if (isStartRecord)
			{
				// Set tether state
				SMARTPHONEPLATFORM platform;
				// Checks USB tethering here, where the WiFi path checks hotspot tethering.
				SetAttribute("tethered", (SmartPhoneHelper.SmartPhoneHelperInstance.IsUSBTethered(out platform)) ? "1" : "0");
			}

			SetAttribute("clientMacAddress", (_adapter.DeviceInfo as LANDeviceInfo).MacAddress);

			IPAddress ipAddr = null;
			_adapter.GetCurrentIPAddress(ref ipAddr);
			if (ipAddr != null)
				SetAttribute("clientIpAddress", ipAddr.ToString());

			if (!isStartRecord)
			{
				SetAttribute("uploadedbytes",   sessionParams.BytesSent.ToString());
				SetAttribute("downloadedbytes", sessionParams.BytesRecvd.ToString());
			}

			// If NetInfo is null or its network is not an EthernetNetwork, the profile is null and
			// no accessProcedure is written.
			EthernetNetwork profile = (sessionParams.NetInfo == null) ? null : sessionParams.NetInfo.Network as EthernetNetwork;

			if ((profile != null) && (profile.IsRestrictedNetwork))
				SetAttribute("accessProcedure", "GI");
		}

		private void SetMobileDataAttributes(SQMSessionParams sessionParams, bool isStartRecord)
		{
			// This is a hard cast, so a non-MBAdapter throws InvalidCastException, which
			// CreateRecord's callers log and turn into false.
			MBAdapter adpt = (MBAdapter) _adapter;

			// Every stats-based attribute below comes from this one snapshot.
			MBNetworkStats stats = adpt.NetworkStats;

			string imei = adpt.QueryHwSerialNumber();
			string imsi = adpt.QueryIMEI();

			if (isStartRecord)
			{
				if (stats.HasLocationAreaCode)
				{
					SetAttribute("locationareacode", stats.LocationAreaCode.ToString());
				}
			}

			SetAttribute("deviceid", _adapter.DeviceInfo.Id.ToString());
			// An empty network id is recorded as the literal "unknown" instead of being dropped.
			SetAttribute("networkid", ((!string.IsNullOrEmpty(stats.NetworkID)) ? stats.NetworkID : "unknown"));
			SetAttribute("cellid", stats.CellID);
			SetAttribute("networkname", sessionParams.NetworkName);
			if (isStartRecord)
			{
				if (!string.IsNullOrEmpty(sessionParams.NetworkName))
				{
					// The match is a case-insensitive substring test, so "BlackBerry Net" gives
					// tethered "1". An empty network name writes no tethered attribute at all.
					if (sessionParams.NetworkName.IndexOf("blackberry", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						SetAttribute("tethered", "1");
					}
					else
						SetAttribute("tethered", "0");
				}
			}
			SetAttribute("roamingindicator", stats.IsRoaming.ToString());
			SetAttribute("signalstrength", stats.SignalPercent.ToString());
			SetAttribute("devicepower", stats.DevicePower);
			SetAttribute("hostpower", stats.HostPower);
			SetAttribute("powersource", stats.PowerSource);
			SetAttribute("imei",   imei);
			SetAttribute("imsi",   imsi);
			SetAttribute("networktype", stats.CurrentNetworkType.ToString());

			// Non-CDMA networks add APN, band and registration details. LTE reports RSRP alongside
			// RSSI, and other network types report RSCP alongside RSSI.
			if (!stats.IsCDMA)
			{
				SetAttribute("accesspointname", stats.APN);
				SetAttribute("country", stats.Country);
				SetAttribute("networkmode", adpt.GetCurrentNetworkMode());
				SetAttribute("band", adpt.GetCurrentNetworkBand());
				SetAttribute("networkregistration", adpt.GetCurrentNetworkRegistrationStatus());
				SetAttribute("bearer", adpt.GetBearerTypeText());
				string rssi;
				string rscp;
				string rsrp;
				if (stats.CurrentNetworkType == NetworkTypeEnum.LTE)
				{
					adpt.GetRSRPandRSSI(out rsrp, out rssi);
					SetAttribute("rssi", rssi);
					SetAttribute("rsrp", rsrp);
				}
				else
				{
					adpt.GetRSCPandRSSI(out rscp, out rssi);
					SetAttribute("rssi", rssi);
					SetAttribute("rscp", rscp);
				}
			}

			// Stop records take the uploaded and downloaded counts from the adapter as uint, not
			// from the BytesSent or BytesRecvd parameters.
			if (!isStartRecord)
			{
				uint sentdata;
				uint recvdata;
				adpt.GetConnectionDataStats(out sentdata, out recvdata);
				SetAttribute("uploadedbytes",   sentdata.ToString());
				SetAttribute("downloadedbytes", recvdata.ToString());
			}
		}

		/// <summary>
		/// Writes nothing. It only advances the index, so the next record written in this session
		/// skips a number. It always returns true.
		/// </summary>
		public bool SQMCreateConnectionInSessionRecord()
		{
			_currentRecordIndex++;
			return true;
		}

		/// <summary>
		/// Resets the index so that the start record is numbered 0. It always returns true.
		/// </summary>
		private bool StartSQMSession()
		{
			_currentRecordIndex = 0;
			return true;
		}

		/// <summary>
		/// Gets an SQMConnection record whose subclass depends on the media type, and sets
		/// sessionid directly on that record. Any other media returns false before the collector is
		/// called.
		/// </summary>
		private bool OpenSQMRecord()
		{
			if (string.IsNullOrEmpty(_sessionParams.SessionID)) return false;

			string subclass = string.Empty;
			switch(_adapter.DeviceInfo.Media)
			{
				case EnumMediaType.WiFi:
					subclass = "wifi";
					break;
				case EnumMediaType.Ethernet:
					subclass = "ethernet";
					break;
				case EnumMediaType.MobileData:
					subclass = "mobiledata";
					break;
				case EnumMediaType.DSL:
					subclass = "dsl";
					break;
				default:
					return false;
			}

			// A null record from the collector makes this method return false, so CreateRecord
			// writes nothing for that call.
			_sqmRecord = SQMDataCollector.Instance.GetSQMRecord("SQMConnection", subclass);
			if (_sqmRecord != null)
			{
				_sqmRecord.SetAttribute("sessionid", _sessionParams.SessionID);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes the current record and reports success only when the collector returns
		/// ERR_SUCCESS.
		/// </summary>
		private bool CloseSQMRecord()
		{
			if (string.IsNullOrEmpty(_sessionParams.SessionID)) return false;

			if (_sqmRecord == null) return false;

			SQM_ERR_CODE status = SQMDataCollector.Instance.WriteSQMRecord(_sqmRecord);
			if (status != SQM_ERR_CODE.ERR_SUCCESS) return false;

			return true;
		}

		/// <summary>
		/// Skips the call while no session is active, and skips any empty key or value, so optional
		/// values that are blank never reach the record. It requires OpenSQMRecord to have set
		/// _sqmRecord.
		/// </summary>
		private bool SetAttribute(string key, string value)
		{
			if (string.IsNullOrEmpty(_sessionParams.SessionID)) return false;

			if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
				return false;

			SQM_ERR_CODE status = _sqmRecord.SetAttribute(key, value);
			if (status != SQM_ERR_CODE.ERR_SUCCESS) return false;

			return true;
		}

		private bool StopSQMSession()
		{
			// Because _sessionParams refers to the caller's object, this also clears the SessionID
			// on the object the caller passed in.
			_sessionParams.SessionID = string.Empty;

			return true;
		}
	}


	public class SQMConnQualityParams
	{
		///
		/// Stores various test quality values.
		/// 

		public string SessionId { get; set; }
		/// <summary>
		/// Only Complete and Canceled map to their own results; every other status is reported as
		/// Failed.
		/// </summary>
		public EnumConnectionQualityTestStatus TestStatus { get; set; }
		/// <summary>
		/// A null value means "not measured," and the matching attribute is then left out of the
		/// record.
		/// </summary>
		public long? DownloadDataRate { get; set; }
		public long? UploadDataRate { get; set; }
		public long? Latency { get; set; }
		/// <summary>
		/// Treated as a fraction, multiplied by 100 and truncated to an int. For example, 0.256
		/// becomes 25.6 and is recorded as 25.
		/// </summary>
		public double? PacketLoss { get; set; }
		public TestType TestType { get; set; }
		public string UploadServerURL { get; set; }
		public string DownloadServerURL { get; set; }
		public DateTime TimeStamp { get; set; }
	}


	public class SQMConnectionQualityHelper : SQMAbstractHelper
	{
		///
		/// This class is just a record placeholder for logging SQM records.
		/// 
		const string SqmRecordClass = "SQMConnectionQuality";
		const string SqmSubClass = "connectionQuality";

		/// <summary>
		/// Builds and writes one record per call. It returns true once the record has been handed
		/// to WriteSQMRecord, and false when the collector returns no record or anything throws,
		/// since the catch swallows every exception.
		/// </summary>
		public bool SQMCreateConnectionQualityRecord(SQMConnQualityParams qualityParams)
		{
			bool recordStatus = false;
			try
			{
				ISQMRecord oRecord = null;

				oRecord = SQMDataCollector.Instance.GetSQMRecord(SqmRecordClass, SqmSubClass);

				//Set the no. of attributes in this record
				if (oRecord != null)
				{
					string dialerId = USID.Instance.GetDialerId();
					// SecurityElement.Escape replaces XML special characters with entities. For
					// example, "a&b" becomes "a&amp;b". The same is done for the session id.
					oRecord.SetAttribute("clientid", System.Security.SecurityElement.Escape(dialerId));
					oRecord.SetAttribute("companyId", GetCompanyID());
					oRecord.SetAttribute("profileId", GetProfileID());
					oRecord.SetAttribute("sessionId", System.Security.SecurityElement.Escape(qualityParams.SessionId));
					oRecord.SetAttribute("time", DateTimeUtility.FormatDate(qualityParams.TimeStamp));

					if (qualityParams.DownloadDataRate != null)
					{
						oRecord.SetAttribute("downloadRate", (qualityParams.DownloadDataRate != null) ? qualityParams.DownloadDataRate.Value.ToString() : string.Empty);
					}
					if (qualityParams.UploadDataRate != null)
					{
						oRecord.SetAttribute("uploadRate", (qualityParams.UploadDataRate != null) ? qualityParams.UploadDataRate.Value.ToString() : string.Empty);
					}
					if (qualityParams.Latency != null)
					{
						oRecord.SetAttribute("latency", (qualityParams.Latency != null) ? qualityParams.Latency.Value.ToString() : string.Empty);
					}
					if (qualityParams.PacketLoss != null)
					{
						int packetLoss = 0;
						if (qualityParams.PacketLoss != null)
						{
							packetLoss = (int) (qualityParams.PacketLoss.Value * 100);
							oRecord.SetAttribute("packetLoss", packetLoss.ToString());
						}
						else
						{
							oRecord.SetAttribute("packetLoss", string.Empty);
						}
					}

					// Failed is the default result, so any status other than Complete or Canceled
					// is recorded as Failed.
					TestResult result = TestResult.Failed;
					if (qualityParams.TestStatus == EnumConnectionQualityTestStatus.Complete)
					{
						result = TestResult.Success;
					}
					else if (qualityParams.TestStatus == EnumConnectionQualityTestStatus.Canceled)
					{
						result = TestResult.Cancelled;
					}
					oRecord.SetAttribute("testStatus", result.ToString());
					oRecord.SetAttribute("testMode", qualityParams.TestType.ToString());
					if (!string.IsNullOrEmpty(qualityParams.UploadServerURL))
					{
						oRecord.SetAttribute("uploadServer", qualityParams.UploadServerURL);
					}
					if (!string.IsNullOrEmpty(qualityParams.DownloadServerURL))
					{
						oRecord.SetAttribute("downloadServer", qualityParams.DownloadServerURL);
					}
					// Starts as Internet. A non-empty venueID changes it to Corporate, and a
					// tunnelStatus exactly equal to "Connected" (case-sensitive) changes it to
					// VPN, which overrides Corporate when both are set.
					string connectionMode = "Internet";
					string venueID = EPCmdProxy.Instance.GetBusVariableValue("venueID", false);
					if (!string.IsNullOrEmpty(venueID))
					{
						connectionMode = "Corporate";
					}

					string vpnStatus = EPCmdProxy.Instance.GetBusVariableValue("tunnelStatus", false);
					if (vpnStatus == "Connected")
					{
						connectionMode = "VPN";
					}
					oRecord.SetAttribute("connectionMode", connectionMode);

					SQMDataCollector.Instance.WriteSQMRecord(oRecord);
					recordStatus = true;
				}
			}
			catch
			{
			}

			return recordStatus;
		}
	}


	/// <summary>
	/// Writes one SQMDevice record for a mobile data or DSL adapter. WiFi and Ethernet return
	/// false, and so does any other media.
	/// </summary>
	public class SQMDeviceHelper
	{
		///
		/// This class is just a record placeholder for logging SQM records of Device as a subclass.
		/// 
		const string SqmRecordClass = "SQMDevice";

		/// <summary>
		/// Static, so one log instance is shared by every SQMDeviceHelper.
		/// </summary>
		private static readonly IAppLog _log = new AppLog("", true);

		//Devicetype values for MB
        const string MB_DEVICETYPE_GSM = "GSM";
        const string MB_DEVICETYPE_CDMA = "CDMA";

		public bool CreateSQMDeviceRecord(GenericAdapter adapter)
		{
			try
			{
				if (adapter == null)
				{
					_log.Info("SQMDeviceHelper: CreateSQMDeviceRecord : adapter instance is null");
					return false;
				}

				string subclass = string.Empty;
				// WiFi and Ethernet return false without logging. Only media types outside the
				// four known ones are logged.
				switch (adapter.DeviceInfo.Media)
				{
					case EnumMediaType.WiFi:
						return false;

					case EnumMediaType.Ethernet:
						return false;

					case EnumMediaType.MobileData:
						subclass = "mobiledata";
						break;
			
					case EnumMediaType.DSL:
						subclass = "dsl";
						break;
				
					default:
						_log.Info("SQMDeviceHelper: CreateSQMDeviceRecord : Unrecognised media type");
						return false;
				}

				ISQMRecord oRecord = SQMDataCollector.Instance.GetSQMRecord(SqmRecordClass, subclass);

				//Set the no. of attributes in this record
				if (oRecord != null)
				{
					string dialerId = USID.Instance.GetDialerId();
					oRecord.SetAttribute("clientid", System.Security.SecurityElement.Escape(dialerId));
					// The first switch lets only MobileData and DSL reach this point, so this
					// second switch selects which attributes to fill.
					switch (adapter.DeviceInfo.Media)
					{
						case EnumMediaType.MobileData:
							// The as-casts are not null-checked. A mismatched adapter throws on
							// member access, and the exception is then logged and turns into
							// false.
							MBAdapter mbaAdapter = adapter as MBAdapter;
							MBDeviceInfo mbDeviceInfo = mbaAdapter.DeviceInfo as MBDeviceInfo;

							oRecord.SetAttribute("deviceid", mbaAdapter.DeviceInfo.Id.ToString());
							oRecord.SetAttribute("accesstypedetail", "unknown");
							oRecord.SetAttribute("portname", mbDeviceInfo.DevicePort);					// Port to which device is connected
							oRecord.SetAttribute("imei", mbaAdapter.QueryHwSerialNumber());
							oRecord.SetAttribute("manufacturer", mbDeviceInfo.Manufacturer);
							oRecord.SetAttribute("model", mbDeviceInfo.Model);
							string hwVer = string.Empty;
							string swVer = string.Empty;
							Dictionary<string, string> driverVersions = new Dictionary<string, string>();
							// The versions come back through out parameters. The driver map is
							// then flattened into "key : value " pairs, so {a:1, b:2} becomes "a :
							// 1 b : 2 " with a trailing space.
							mbaAdapter.GetDeviceHwSwDriverVersions(out swVer, out hwVer, out driverVersions);
							oRecord.SetAttribute("hardwareversion", hwVer);
							oRecord.SetAttribute("softwareversion", swVer);
							string driversVer = string.Empty;
							if (driverVersions.Count > 0)
							{
								foreach(KeyValuePair<string, string> item in driverVersions)
								{
									string version = string.Format("{0} : {1} ", item.Key, item.Value);
									driversVer += version;
								}
							}
							oRecord.SetAttribute("driverversion", driversVer);  
							oRecord.SetAttribute("roaminglistversion", "unknown");						// Info not available
							oRecord.SetAttribute("name", mbaAdapter.DeviceInfo.FriendlyName);
							// The device type is chosen from the adapter's CDMA family flag and is
							// either CDMA or GSM.
							if(mbaAdapter.IsCDMAFamily)
								{
									oRecord.SetAttribute("type", MB_DEVICETYPE_CDMA);
								}
							else
								{
									oRecord.SetAttribute("type", MB_DEVICETYPE_GSM);
								}
						break;

						case EnumMediaType.DSL:
							DSLAdapter adpt = adapter as DSLAdapter;
							// If the adapter is not a DSLAdapter, the record is still written, but
							// only with clientid.
							if (null != adpt)
							{
								RASDeviceInfo devInfo = adapter.DeviceInfo as RASDeviceInfo;
								if (null != devInfo)
									oRecord.SetAttribute("type",   devInfo.DeviceType);
								oRecord.SetAttribute("accessTypeDetail", adpt.AccessType);
								oRecord.SetAttribute("popType", adpt.POPType);
								oRecord.SetAttribute("name", adpt.DeviceInfo.FriendlyName);
							}
						break;

						default:
							_log.Info("SQMDeviceHelper: CreateSQMDeviceRecord : Unrecognised media type");
							return false;
					}

					SQMDataCollector.Instance.WriteSQMRecord(oRecord);
					return true;
				}
			}
			catch(Exception ex)
			{
				// Exceptions are logged at Info level and the method falls through to return
				// false.
				_log.Info("SQMDeviceHelper : Exception {0}", ex);
			}

			return false;
		}
	}


	///
	/// Session Start parameters
	///


	public class SQMDialSessionParams
	{
		/// <summary>
		/// Record relative to the start of the connection attempt
		/// Container to store all relevant params required for logging start/stop records for DSL based connect/disconnect tunnel/bootless tunnel/casual case
		/// </summary>
		public bool IsStartRecord { get; set; }
		#region - SQM Start & Stop Common Records -

		/// <summary>
		/// The time values are stored as raw strings, and FormatDate converts them on every read.
		/// </summary>
		private string _startTime;
		private string _stopTime;
		private string _modemNegotiatedTime;

		public string ProfileId { get; set; }
		public string ConnectionStatus { get; set; }
		public string ConnectionStatusCode { get; set; }
		public string LoginString { get; set; }

		public string StartTime
		{
			get { return FormatDate(_startTime); }
			set { _startTime = value; }
		}

		public string StopTime
		{
			get { return FormatDate(_stopTime); }
			set { _stopTime = value; }
		}

		public string DisconnectReasonCode { get; set; }
		public string SessionID { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }
		public string DomainName { get; set; }
		public bool ISEELEnabled { get; set; }

		/// <summary>
		/// DSL - On connect
		/// </summary>
		public string ClientIPAddress { get; set; }
		public string ServerIPAddress { get; set; }
		public string OSVersion { get; set; }
		public string RasVersion { get; set; }
		public string DeviceName { get; set; }  //FriendlyName
		public string DeviceType { get; set; }
		public string DialString { get; set; }
		public string POPId { get; set; }
		public string ScriptFileName { get; set; }
		public string SoftwareCompression { get; set; }
		public string PPPExtensions { get; set; }
		public string BaudRate { get; set; }
		public string ModemPhoneNumber { get; set; }


		/// <summary>
		/// DSL - On disconnect
		/// </summary>
		public string ModemNegotiatedTime
		{
			// Formatted the same way as StartTime and StopTime.
			get { return FormatDate(_modemNegotiatedTime); }
			set { _modemNegotiatedTime = value; }
		}

		/// <summary>
		/// DIal
		/// </summary>

		public string POPType { get; set; }
		public string POPCountryCode { get; set; }
		public string POPStateCode { get; set; }
		public string POPCity { get; set; }
		public string AccessType { get; set; }

		public string TimeToConnect { get; set; }
		public string SessionLength { get; set; }
		public string UserID { get; set; }

		public string SQMUsid { get; set; }

		/// <summary>
		/// Parses the exact pattern year-month-day hour:minute:second and returns it as
		/// month/day/year with the same time. Null or empty input gives an empty string. A
		/// non-empty value that does not parse is replaced with the current UTC time. Any exception
		/// gives an empty string.
		/// </summary>
		private string FormatDate(string time)
		{
			try
			{
				if (String.IsNullOrEmpty(time)) return String.Empty;

				DateTime parsed;
				// A null provider means the current culture is used for parsing, but the pattern
				// is fixed, so only exact matches succeed.
				if (!DateTime.TryParseExact(time, "yyyy-MM-dd HH:mm:ss", null, System.Globalization.DateTimeStyles.None, out parsed))
					parsed = DateTime.UtcNow;

				// Formatting with en-US fixes "/" and ":" as the separators whatever the machine's
				// culture is.
				CultureInfo clt = new CultureInfo("en-US");
				return parsed.ToString("MM/dd/yyyy HH:mm:ss", clt);
			}
			catch (Exception) { }

			return String.Empty;
		}
		#endregion
	}
}
