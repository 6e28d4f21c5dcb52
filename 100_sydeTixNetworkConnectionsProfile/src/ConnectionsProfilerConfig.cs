/*
 * Defines the XML-bound configuration for a network connections profiler and the helpers that read
 * it. Most settings arrive as raw attribute strings and are turned into typed values on each read
 * through Utils, falling back to a default or null when missing or unparsable. RoutePreference and
 * Cost decide whether an adapter's route is monitored: the first media entry in cost order whose
 * ConditionMatches accepts the adapter writes flags, a minimum quality and its order position into
 * the ConnectedAdapterProperties passed by ref. Quality grades a measured speed-test value against
 * unit-normalized thresholds. The rest covers speed-test providers and files, a sampling loop, and
 * route.exe command building.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Serialization;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.MB;
using sydeTix.NetworkStructs;

namespace sydeTix.NetworkConnectionsProfiler
{
	public delegate void HandleConnectionProfilerEventDelegate(ConnectionProfilerEvent evt);

	public enum EnumMonitorType
	{
		QUALITY,
		ROUTE,
		BOTH
	}
}

/*<!--RoutePreference     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	public class RoutePreference
	{
		[XmlElement("Cost")]
		public Cost CostConfig {get;set;}

		[XmlElement("HighestBandwidth")]
		public HighestBandwidth HighestBWConfig {get;set;}

		/// <summary>
		/// A Cost match returns true with cost flags already set on cap. Otherwise a configured
		/// HighestBandwidth entry still turns on route monitoring by bandwidth, but the method
		/// returns false. Changes to cap are made through ref, so they reach the caller's variable.
		/// </summary>
		public bool IsManaged(ref ConnectedAdapterProperties cap)
		{
			if (CostConfig != null && CostConfig.Matches(ref cap))
			{
				return true;
			}

			if (HighestBWConfig != null)
			{
				cap.MonitorRoute = true;
				cap.RouteMonProperties.MonitorByHighestBandwidth = true;
			}
			return false;
		}
	}
}

/*<!--Alert     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	public abstract class Alert
	{
		[XmlAttribute("alertID")]
		public string MessageID { get; set; }

		[XmlAttribute("needuserconsent")]
		public string UserConsentRqdStr { get; set; }

		public bool UserConsentRequired
		{
			get
			{
				// Only "yes" in any letter case counts; null, empty or any other text gives false.
				return String.Equals(UserConsentRqdStr, "yes", StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}

/*<!--HighestBandwidth     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	/// <summary>
	/// A user should not be notified when the available bandwidth is the same or high relative to the existing connection.
	/// This property checks the bandwidth difference and notifies and the user for noticeable differences
	/// </summary>
	public class HighestBandwidth : Alert
	{
		[XmlAttribute("bandwidthDelta")]
		public string BandWidthDeltaStr { get; set; }
	
		public Constants.EnumConnectionQuality BandwidthDelta
		{
			get
			{
				// ParseEnum matches names case-insensitively, and a missing or unknown name falls
				// back to UNDEFINED.
				var value = Utils.ParseEnum<Constants.EnumConnectionQuality>(BandWidthDeltaStr);
				return value.HasValue ? value.Value : Constants.EnumConnectionQuality.UNDEFINED;
			}
		}
	}
}
/*<!--SPProperties     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	public class Overrides
	{
		[XmlElement("CND")]
		public CND CNDConfig { get; set; }

		[XmlElement("VPN")]
		public VPN VPNConfig { get; set; }
	}

	public class CND : FeatureEnabled
	{
	}

	public class VPN : FeatureEnabled
	{
		/// <summary>
		/// Read from a VPNClients element holding one Name child per client.
		/// </summary>
		[XmlArray("VPNClients")]
		[XmlArrayItem("Name", Type = typeof(string))]
		public List<string> VPNClientNames { get; set; }
	}
}
/*<!--Sampling     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	public class Sampling
	{
		private const int DEFAULT_SAMPLE_SIZE = 5;
		private const int DEFAULT_SAMPLE_INTERVAL = 5 * 60 * 1000; // 5 minutes in milliseconds

		[XmlElement("Size")]
		public string SizeStr { get; set; }

		[XmlElement("Interval")]
		public string IntervalStr { get; set; }

		public int Size
		{
			get
			{
				// A missing or unparsable Size falls back to 5.
				int? value = Utils.ParseInt(SizeStr, 1);
				return value.HasValue ? value.Value : DEFAULT_SAMPLE_SIZE;
			}
		}

		public int Interval
		{
			get
			{
				// Interval is read as a plain integer: "60000" gives 60000, and a missing or bad
				// value gives 300000, the 5-minute default in milliseconds.
				int? value = Utils.ParseInt(IntervalStr, 1);
				return value.HasValue ? value.Value : DEFAULT_SAMPLE_INTERVAL;
			}
		}
	}
}
/*<!--Cost     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	public class Cost : Alert
	{
		/// <summary>
		/// The element names pick the media subclass, and list order is the preference order, since
		/// Matches stops at the first entry that accepts the adapter.
		/// </summary>
		[XmlArray("Order")]
		[XmlArrayItem("WiFi", typeof(WiFiMedia))]
		[XmlArrayItem("Ethernet", typeof(EthernetMedia))]
		[XmlArrayItem("MobileData", typeof(MobileDataMedia))]
		public List<AbstractMedia> CostPreferenceOrder { get; set; }

		public bool Matches(ref ConnectedAdapterProperties cap)
		{
			if (CostPreferenceOrder == null)
			{
				return false;
			}

			// The first matching entry wins, and its ConditionMatches has already written
			// MinQuality and CostPreferenceOrder into cap. The two flags below are set only on a
			// match.
			foreach (AbstractMedia connWithCost in CostPreferenceOrder)
			{
				if (connWithCost.ConditionMatches(ref cap))
				{
					cap.MonitorRoute = true;
					cap.RouteMonProperties.MonitorByCost = true;
					return true;
				}
			}

			return false; // No matches
		}

	}
}
/*<!--AbstractMedia     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	public abstract class AbstractMedia
	{
		/// <summary>
		/// Shared by every media subclass; each constructor increments it, so OrderID records
		/// creation order across all media objects in the process. XmlSerializer builds list items
		/// in document order, so the first config read gives 1, 2, 3 in order, and a later read
		/// keeps counting upward.
		/// </summary>
		public static int totalCount = 0;

		#region Common
		public int OrderID { get; set; }    // This value is set after parsing this config. Not from config file

		public EnumMediaType Media {get;set;}

		[XmlAttribute("quality")]
		public EnumConnectionQuality Quality { get; set; }

		public abstract bool ConditionMatches(ref ConnectedAdapterProperties cap);
		#endregion
	}
}
/*<!--EthernetMedia     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	public class EthernetMedia : AbstractMedia
	{
		public EthernetMedia()
		{
			OrderID = ++totalCount;
			Media = EnumMediaType.Ethernet;
		}

		public override bool ConditionMatches(ref ConnectedAdapterProperties cap)
		{
			// Non-Ethernet adapters are rejected before cap is touched.
			if (cap.Adapter.DeviceInfo.Media != EnumMediaType.Ethernet)
			{
				return false;
			}

			// UNDEFINED means no quality floor, so CostMonitorByQuality and MinQuality are left as
			// they were.
			if (Quality != EnumConnectionQuality.UNDEFINED)
			{
				cap.RouteMonProperties.CostMonitorByQuality = true;
				cap.RouteMonProperties.MinQuality = Quality;
			}

			cap.RouteMonProperties.CostPreferenceOrder = OrderID;
			return true;
		}
	}
}
/*<!--WiFiMedia     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	public class WiFiMedia : AbstractMedia
	{
		public WiFiMedia()
		{
			OrderID = ++totalCount;
			Media = EnumMediaType.WiFi;
		}

		#region WiFi Specific
		// Wi-Fi Provider
		[XmlAttribute("provisioner")]
		public string ProvisionerTypeStr { get; set; }

		[XmlAttribute("accessProcedure")]
		public string AccessProcedureStr { get; set; }

		/// <summary>
		/// An absent or unrecognized provisioner becomes UNKNOWN, which then has to equal the
		/// network's NetworkProvider for a match.
		/// </summary>
		public EnumProviderType Provider
		{
			get
			{
				var value = Utils.ParseEnum<EnumProviderType>(ProvisionerTypeStr);
				return value.HasValue ? value.Value : EnumProviderType.UNKNOWN;
			}
		}
		#endregion

		public override bool ConditionMatches(ref ConnectedAdapterProperties cap)
		{
			if (cap.Adapter.DeviceInfo.Media != EnumMediaType.WiFi)
			{
				return false;
			}

			// Determine the Provider from AdapterProperties and ignore cost if not matching
			if (cap.Network != null)
			{
				// Check if the Network Provider match
				if (cap.Network.NetworkProvider != Provider)
				{
					return false;
				}

				// Check if Access Procedure Match
				if (!String.IsNullOrEmpty(AccessProcedureStr))
				{
					if (!AccessProcedureStr.Equals(cap.Network.DirAuthMethod))
					{
						return false;
					}
				}
			}

			if (Quality != EnumConnectionQuality.UNDEFINED)
			{
				cap.RouteMonProperties.CostMonitorByQuality = true;
				cap.RouteMonProperties.MinQuality = Quality;
			}

			cap.RouteMonProperties.CostPreferenceOrder = OrderID;
			return true;
		}
	}
}
/*<!--MobileDataMedia     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	public class MobileDataMedia : AbstractMedia
	{
		#region Mobile Specific
		[XmlAttribute("roaming")]
		public string roamingStr { get; set; }

		[XmlAttribute("isCDMA")]
		public string isCDMAStr { get; set; }

		/// <summary>
		/// Maps the roaming attribute to the status compared in ConditionMatches. "Any" and
		/// unrecognized text both become Unknown, so such an entry matches only a network whose
		/// RoamingStatus is Unknown. Missing text also returns Unknown.
		/// </summary>
		private EnumMBNetworkRoamingType RoamingValue
		{
			get
			{
				EnumMBNetworkRoamingType value;

				try
				{
                    if (!String.IsNullOrEmpty(roamingStr))
                    {
						switch (roamingStr)
						{
							case "Any":
								value = EnumMBNetworkRoamingType.Unknown;
								break;

							case "Home":
								value = EnumMBNetworkRoamingType.Home;
								break;

							case "HEN":
								value = EnumMBNetworkRoamingType.HomeEquivalent;
								break;

							case "PRN":
								value = EnumMBNetworkRoamingType.PreferredRoaming;
								break;

							case "AllRoaming":
								value = EnumMBNetworkRoamingType.Roaming;
								break;

							default:
								value = EnumMBNetworkRoamingType.Unknown;
								break;
						}
						
						return value;
                    }
				}
				catch (Exception)
				{					
				}

				return EnumMBNetworkRoamingType.Unknown;	
			}
			set { }
		}
		#endregion
		public MobileDataMedia()
		{
			OrderID = ++totalCount;
			Media = EnumMediaType.MobileData;
		}

		public override bool ConditionMatches(ref ConnectedAdapterProperties cap)
		{
			// With no adapter, none of the media, CDMA or roaming checks run, and the entry
			// matches.
			if (cap.Adapter != null)
			{
				if (cap.Adapter.DeviceInfo.Media != EnumMediaType.MobileData)
				{
					return false;
				}

				// Verify if CDMA support is provided by the mobile card if requested
				if (!String.IsNullOrEmpty(isCDMAStr) && isCDMAStr.Equals("Yes"))
				{
					MBAdapter mbAdapter = cap.Adapter as MBAdapter;
					if (!mbAdapter.IsCDMAFamily)
					{
						return false;
					}
				}
				else if (cap.Network != null)	// Check #1: GSM Roaming
				{
					// The roaming status comes from the MBNetwork beneath cap.Network, and it must
					// equal the configured RoamingValue exactly.
					MBNetwork mbNetwork = cap.Network.Network as MBNetwork;
					if (mbNetwork.RoamingStatus != RoamingValue)
					{
						return false;
					}
				}
			}
			if (Quality != EnumConnectionQuality.UNDEFINED)
			{
				cap.RouteMonProperties.CostMonitorByQuality = true;
				cap.RouteMonProperties.MinQuality = Quality;
			}

			cap.RouteMonProperties.CostPreferenceOrder = OrderID;
			return true;
		}
	}
}
/*<!--ProfilerProperties     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	public class ProfilerProperties
	{
		[XmlElement("Quality")]
		public Quality QualityConfig { get; set; }

		[XmlElement("SpeedTestConfig")]
		public SpeedTestConfig SpeedTest { get; set; }
	}
}
/*<!--Quality     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	/// <summary>
	/// Abstract Class with common attributes for Applications, QualityKey and QualityParam
	/// </summary>
	public abstract class AbstractQualityAttributes
	{
		[XmlAttribute("Weight")]
		public double Weight { get; set; }

		[XmlAttribute("Type")]
		public SpeedTestParamType ParamType { get; set; }
	}

	public class Quality
	{
		private const double MB = 1048576;

		[XmlArray("Range")]
		[XmlArrayItem("Value", typeof(QualityType))]
		public List<QualityType> Range { get; set; }

		[XmlArrayItem("Application", typeof(ApplicationsQos))]
		[XmlArray("Applications")]
		public List<ApplicationsQos> AppQos { get; set; }

		[XmlArrayItem("Param", typeof(QualityParam))]
		[XmlArray("Params")]
		public List<QualityParam> Params { get; set; }

		/// <summary>
		/// Returns a pair whose Param and Grade may be null: a null value, no Params, no Param of
		/// this type, or no grade at or below the value. A null Param or Grade makes Weight or
		/// Score 0 in QualityPair.
		/// </summary>
		public QualityPair GetQuality(SpeedTestParamType paramType, double? value)
		{
			var param = (value == null || Params == null) ? null :
				Params.Find(o => (o.ParamType == paramType));

			// Thresholds are sorted from high to low, and the first one not above the value is
			// chosen, giving the highest grade reached. With grades at 1048576 (score 5), 262144
			// (score 3) and 0 (score 1), a value of 500000 skips 1048576 and takes score 3.
			var grade = (param == null || param.Grades == null) ? null :
				(System.Linq.Enumerable.FirstOrDefault(param.Grades.OrderByDescending(o => o.MinThreshold),
						o => (value >= o.MinThreshold)));

			var resultPair = new QualityPair() 
			{ 
				Param = param, Grade = grade 
			};

			return resultPair;
		}
	}

	public class QualityParam : AbstractQualityAttributes
	{
		[XmlArrayItem("Grade", typeof(QualityParamValue))]
		[XmlArray("Grades")]
		public List<QualityParamValue> Grades { get; set; }
	}

	public class QualityParamValue
	{
		[XmlAttribute("MinThreshold")]
		public double MinThresholdInternal { get; set; }

		[XmlAttribute("Score")]
		public int Score { get; set; }

		[XmlAttribute("Unit")]
		public SpeedUnit Unit { get; set; }

		private double? _computedThreshold;
		/// <summary>
		/// Normalizes the configured threshold to bytes for sizes and speeds, milliseconds for
		/// times, and a fraction for percents, so it compares directly with measured values. The
		/// result is cached on first read, so later changes to Unit or MinThresholdInternal are not
		/// reflected.
		/// </summary>
		public double MinThreshold
		{
			get
			{
				if (!_computedThreshold.HasValue)
				{
					double multiplier = 1;

					switch (Unit)
					{
						case SpeedUnit.Bits:
						case SpeedUnit.BitsPerSecond:
							multiplier = 1.0/8;
							break;

						case SpeedUnit.Bytes:
						case SpeedUnit.BytesPerSecond:
							multiplier = 1;
							break;

						case SpeedUnit.Kilobits:
						case SpeedUnit.KilobitsPerSecond:
							// 1024 / 8 bytes per kilobit. For example, 512 Kilobits gives 65536
							// bytes.
							multiplier = 128;
							break;

						case SpeedUnit.Kilobytes:
						case SpeedUnit.KilobytesPerSecond:
							multiplier = 1024;
							break;

						case SpeedUnit.Megabits:
						case SpeedUnit.MegabitsPerSecond:
							// 131072 bytes per megabit. For example, 2 Megabits gives 262144
							// bytes.
							multiplier = 1024*128;
							break;

						case SpeedUnit.Megabytes:
						case SpeedUnit.MegabytesPerSecond:
							multiplier = 1048576;
							break;

						case SpeedUnit.Milliseconds:
							multiplier = 1;
							break;

						case SpeedUnit.Seconds:
							multiplier = 1000;
							break;

						case SpeedUnit.Percent:
							// 5 Percent becomes 0.05.
							multiplier = 0.01;
							break;

						default:
							// An unlisted unit reaches Logic.Fail with the multiplier still at 1.
							Logic.Fail("Unhandled Unit: {0}", Unit);
							break;
					}
					_computedThreshold = MinThresholdInternal * multiplier;
				}

				return _computedThreshold.Value;
			}
		}

	}

	public struct QualityPair
	{
		public QualityParam Param { get; set; }
		public QualityParamValue Grade { get; set; }

		/// <summary>
		/// Weight comes from the matched QualityParam's configured Weight attribute.
		/// </summary>
		public double Weight
		{
			get
			{
				return Param != null ? Param.Weight : 0;
			}
		}

		public double Score
		{
			get
			{
				return Grade == null ? 0 : Grade.Score;
			}
		}

		public double WeightedScore
		{
			get
			{
				// For example, weight 0.4 with score 3 gives 1.2, and a missing param or grade
				// gives 0.
				return (Weight * Score);
			}
		}
	}

	/// <summary>
	/// Pairs a quality level name with a minimum score. An unknown or missing Type maps to
	/// UNDEFINED.
	/// </summary>
	public class QualityType
	{
		[XmlAttribute("Type")]
		public string QualityTypeStr { get; set; }

		[XmlAttribute("MinScore")]
		public int MinimumScore { get; set; }

		public Constants.EnumConnectionQuality Quality
		{
			get
			{
				var value = Utils.ParseEnum<Constants.EnumConnectionQuality>(QualityTypeStr);
				return value.HasValue ? value.Value : Constants.EnumConnectionQuality.UNDEFINED;
			}
		}
	}
}
/*<!--ApplicationsQos     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	public enum ApplicationType
	{
		[XmlIgnore]
		Undefined,

		Email,
		WebBrowsing,
		Voice,
		Video
	};

	public class ApplicationsQos : AbstractApplicationQos
	{
	}

	public abstract class AbstractApplicationQos
	{
		/// <summary>
		/// 1024 / 8: kilobits per second to bytes per second.
		/// </summary>
		private const int KilobitsToBytesMultiplier = 128;

		[XmlAttribute("MinDownloadKilobitsPerSecond")]
		public string MinDownloadKbpsStr { get; set; }

		[XmlAttribute("MinUploadKilobitsPerSecond")]
		public string MinUploadKbpsStr { get; set; }

		[XmlAttribute("MaxLatencyMS")]
		public string MaxLatencyMSStr { get; set; }

		[XmlAttribute("MaxPktLossPercent")]
		public string MaxPktLossPercentStr { get; set; }

		[XmlAttribute("Type")]
		public ApplicationType AppType { get; set; }

		//Ignore Weight for Applications

		/// <summary>
		/// returns (bytes/sec) for value read from config
		/// </summary>
		public long? MinUpload
		{
			get
			{
				// Null when the attribute is missing or unparsable. For example, 256 kbps gives
				// 32768 bytes/sec.
				return Utils.ParseLong(MinUploadKbpsStr, KilobitsToBytesMultiplier);
			}
		}

		public long? MinDownload
		{
			get
			{
				return Utils.ParseLong(MinDownloadKbpsStr, KilobitsToBytesMultiplier);
			}
		}

		public long? MaxLatencyMS
		{
			get
			{
				return Utils.ParseLong(MaxLatencyMSStr, 1);
			}
		}

		public double? MaxPktLossPercent
		{
			get
			{
				// Converts a percent to a fraction, so 2 gives 0.02.
				return Utils.ParseDouble(MaxPktLossPercentStr, 0.01);
			}
		}
	}
}
/*<!--SpeedTestConfig     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	public class SpeedTestConfig
	{
		[XmlElement("Frequency")]
		public FrequencyConfig Frequency { get; set; }

		[XmlArray("Providers")]
		[XmlArrayItem("HTTP", typeof(HTTPProvider))]
		[XmlArrayItem("FTP", typeof(FTPProvider))]
		public List<object> Providers { get; set; }
	}

	public class FrequencyConfig
	{
		private readonly static TimeSpan DefaultPollInterval = TimeSpan.FromMinutes(10);

		[XmlAttribute("Interval")]
		public string RawInterval { get; set; }

		[XmlAttribute("EnableBackOff")]
		public string EnablePollBackoffStr { get; set; }

		[XmlAttribute("DeltaKilobytesRecvd")]
		public string DeltaKilobytesRecvd { get; set;}

		[XmlAttribute("DeltaKilobytesSent")]
		public string DeltaKilobytesSent { get; set; }

		public TimeSpan Interval
		{
			get
			{
				// TimeSpan.TryParse text such as "00:05:00". A missing or unparsable value falls
				// back to 10 minutes.
				TimeSpan? full = Utils.ParseTimeSpan(RawInterval);
				return full.HasValue ? full.Value : DefaultPollInterval;
			}
		}

		public int DeltaBytesRecvd
		{
			get
			{
				// Default of 250000 bytes when the attribute is absent. Config values are in
				// decimal kilobytes (x1000), so "500" gives 500000. TryParse sets intvalue to 0
				// when it fails, so present but unparsable text gives 0. Results fit an int only
				// up to 2147483 kilobytes.
				int intvalue = 250000;

				if (DeltaKilobytesRecvd != null)
				{
					if (Int32.TryParse(DeltaKilobytesRecvd, out intvalue))
					{
						intvalue *= 1000;		// Convert Value read from config to Bytes
					}
				}

				return intvalue;
			}
		}

		public int DeltaBytesSent
		{
			get
			{
				// Same rules as DeltaBytesRecvd: 250000 when absent, 0 when unparsable, otherwise
				// kilobytes x 1000.
				int intvalue = 250000;

				if (DeltaKilobytesSent != null)
				{
					if (Int32.TryParse(DeltaKilobytesSent, out intvalue))
					{
						intvalue *= 1000;		// Convert Value read from config to Bytes
					}
				}

				return intvalue;
			}
		}

		public bool EnablePollBackoff
		{
			get
			{
				return String.Equals(EnablePollBackoffStr, "yes", StringComparison.OrdinalIgnoreCase);
			}
		}
	}

	public class FTPProvider : IProvider
	{
		[XmlArray("DownloadServers")]
		[XmlArrayItem("Server", typeof(SpeedTestServer))]
		public List<SpeedTestServer> DownloadServers { get; set; }

		[XmlArray("UploadServers")]
		[XmlArrayItem("Server", typeof(SpeedTestServer))]
		public List<SpeedTestServer> UploadServers { get; set; }

		[XmlElement("AutoTest")]
		public TestFile AutoTestFiles { get; set; }

		[XmlElement("ManualTest")]
		public TestFile ManualTestFiles { get; set; }

		#region IProvider Members

		public AbstractTestModule CreateTestModule(TestFile testFile,
													object synchronizationData,
													IPAddress connectedIP)
		{
			// Choosing an FTP provider makes module creation throw NotSupportedException.
			throw new NotSupportedException("FTP speed tests are not supported.");
		}

		#endregion
	}

	public class HTTPProvider : IProvider
	{
		[XmlArray("DownloadServers")]
		[XmlArrayItem("Server", typeof(SpeedTestServer))]
		public List<SpeedTestServer> DownloadServers { get; set; }

		[XmlArray("UploadServers")]
		[XmlArrayItem("Server", typeof(SpeedTestServer))]
		public List<SpeedTestServer> UploadServers { get; set; }

		[XmlElement("AutoTest")]
		public TestFile AutoTestFiles { get; set; }

		[XmlElement("ManualTest")]
		public TestFile ManualTestFiles { get; set; }

		#region IProvider Members

		public AbstractTestModule CreateTestModule(TestFile testFile,
													object synchronizationData,
													IPAddress connectedIP)

		{
			// synchronizationData is not passed on; the module gets only the test file and the
			// local IP it is bound to.
			return new HTTPModule(testFile, connectedIP);
		}

		#endregion
	}
}

/*<!--TestFile     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	public class TestFile
	{
		/// <summary>
		/// Used when MaxDownloadTime or MaxUploadTime is missing or unparsable.
		/// </summary>
		internal readonly static TimeSpan DefaultMaxTime = TimeSpan.FromSeconds(15);

		[XmlAttribute("MaxDownloadTime")]
		public string MaxDownloadTimeStr { get; set; }

		[XmlAttribute("MaxUploadTime")]
		public string MaxUploadTimeStr { get; set; }

		public TimeSpan MaxDownloadTime
		{
			get
			{
				TimeSpan? value = Utils.ParseTimeSpan(MaxDownloadTimeStr);
				return value.HasValue ? value.Value : DefaultMaxTime;
			}
		}

		public TimeSpan MaxUploadTime
		{
			get
			{
				TimeSpan? value = Utils.ParseTimeSpan(MaxUploadTimeStr);
				return value.HasValue ? value.Value : DefaultMaxTime;
			}
		}

		[XmlText]
		public string FileName { get; set; }

		[XmlAttribute("DownloadSizeMB")]
		public string RawDownloadSize { get; set; }

		[XmlAttribute("UploadSizeMB")]
		public string RawUploadSize { get; set; }

		public long DownloadSizeInBytes
		{
			get
			{
				// Sizes are in megabytes, so "1.5" gives 1572864 bytes, truncated to a long. A
				// missing or bad value gives Int64.MaxValue.
				double? value = Utils.ParseDouble(RawDownloadSize, 1024 * 1024);
				return value.HasValue ? (long)value.Value : Int64.MaxValue;
			}
		}

		public long UploadSizeInBytes
		{
			get
			{
				double? value = Utils.ParseDouble(RawUploadSize, 1024 * 1024);
				return value.HasValue ? (long)value.Value : Int64.MaxValue;
			}
		}
	}

	public class SpeedTestServer
	{
		[XmlAttribute("URL")]
		public string URL { get; set; }

		/// <summary>
		/// Lets a server print as its URL.
		/// </summary>
		public override string ToString()
		{
			return URL;
		}
	}
}
/*<!--QualitySampler     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	class QSParam
	{
		public string ThreadName { get; set; }
		public AutoResetEvent Exit { get; set; }
		public int SampleInterval { get; set; }
	}

	/// <summary>
	/// Runs on a caller-supplied thread. The private parameterless constructor forces creation with
	/// a QSParam whose Exit event and SampleInterval drive the loop.
	/// </summary>
	class QualitySampler
	{
		const string LOGTAG = "QualitySampler:";
		QSParam monitorParams;
		readonly AppLog _log;

		QualitySampler()
		{
			// Disable default ctor
		}

		public QualitySampler(QSParam x)
		{
			monitorParams = x;
			_log = new AppLog(LOGTAG, true);
		}

		public void Execute()
		{
			Dictionary<sydeTix.BasicStructs.AdapterId, int> avgQualities = new Dictionary<sydeTix.BasicStructs.AdapterId, int>();
			WaitHandle[] events = new WaitHandle[]
			{
				monitorParams.Exit
			};

			while (true)
			{
				// Sleeps up to SampleInterval milliseconds unless Exit is signalled; -1 waits with
				// no timeout.
				int index = WaitHandle.WaitAny(events, monitorParams.SampleInterval);

				switch (index)
				{
					case WaitHandle.WaitTimeout:
						// Each timeout asks the cache for per-adapter average qualities, and the
						// loop goes on to the next wait whatever the result.
						if (!QualitySampleCache.Instance.GetAverageQualities(out avgQualities))
						{
							continue;
						}

						break;

					// Exit is the only handle in the array, so index 0 ends the loop and the
					// method returns.
					case 0: // event-exit
					default:
						return;
				}
			}
		}
	}
}
/*<!--QualityCmd     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	/// <summary>
	/// Below functions are for Route changes which were used as workaround. 
	/// These may be used in future as well 
	/// </summary>
	class RouteCmd
	{
		private void AddRoute
		(
			string	networkDestination,
			string networkMask,
			string gatewayIP,
			string interfaceID = null,
			string metricValue = null
		)
		{
			String cmdArgs = String.Empty;
			if (String.IsNullOrEmpty(networkDestination) || 
				String.IsNullOrEmpty(networkMask) || 
				String.IsNullOrEmpty(gatewayIP))
			{
				return;
			}

			if (!IsSafeRouteArgument(networkDestination) ||
				!IsSafeRouteArgument(networkMask) ||
				!IsSafeRouteArgument(gatewayIP) ||
				!IsSafeRouteArgument(interfaceID) ||
				!IsSafeRouteArgument(metricValue))
			{
				return;
			}

			cmdArgs += networkDestination;
			cmdArgs += " MASK " + networkMask;
			cmdArgs += " " + gatewayIP;

			if (!String.IsNullOrEmpty(metricValue))
			{
				cmdArgs += " METRIC " + metricValue;
			}

			if (!String.IsNullOrEmpty(interfaceID))
			{
				cmdArgs += " IF " + interfaceID;
			}

			string routeParameters = "ADD " + cmdArgs;
			ExecuteRouteCommand(routeParameters);
		}

		private void DeleteRoute(string networkDestination)
		{
			if (!String.IsNullOrEmpty(networkDestination) && IsSafeRouteArgument(networkDestination))
			{
				string routeParameters = "Delete " + networkDestination;
				ExecuteRouteCommand(routeParameters);
			}
		}

		/// <summary>
		/// Allows only letters, digits, '.', ':', '*' and '%', so a value cannot contain spaces or
		/// split into extra route.exe arguments. Null or empty passes, which lets the optional
		/// interface and metric be omitted.
		/// </summary>
		private static bool IsSafeRouteArgument(string value)
		{
			if (String.IsNullOrEmpty(value))
			{
				return true;
			}

			foreach (char ch in value)
			{
				if (!Char.IsLetterOrDigit(ch) && ch != '.' && ch != ':' && ch != '*' && ch != '%')
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Runs route.exe hidden with no shell and blocks until it exits. Any exception from
		/// starting or waiting is caught and discarded, so the caller gets no sign of failure.
		/// </summary>
		private void ExecuteRouteCommand(string routeParams)
		{
			try
			{
				Process routeProcess = new Process();
				routeProcess.StartInfo.CreateNoWindow = true;
				routeProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

				routeProcess.StartInfo.UseShellExecute = false;
				routeProcess.StartInfo.FileName = "route.exe";
				routeProcess.StartInfo.Arguments = routeParams;

				routeProcess.Start();
				routeProcess.WaitForExit();
				routeProcess.Close();
			}
			catch (Exception)
			{
			}
		}
	}
}
/*<!--Utils     -->*/
namespace sydeTix.NetworkConnectionsProfiler
{
	internal static class Utils
	{
		/// <summary>
		/// Utility function to strip Protocol information from the URL
		/// </summary>
		public static string RemoveProtocol(string url)
		{
			int index = url.IndexOf("://");

			if (index >= 0 && index < url.IndexOf('/'))
			{
				url = url.Substring(index + "://".Length);
			}

			return url;
		}

		/// <summary>
		/// Returns only the host name part of the url. Also removes the protocol 
		/// </summary>
		public static string GetHostName(string url)
		{
			string hostName = RemoveProtocol(url);

			int index = hostName.IndexOf("/");
			if (index >= 0)
			{
				hostName = hostName.Substring(0, index);
			}

			return hostName;
		}

		public static string FormatRequest(string protocol, string url, string filename = null)
		{
			string requestFormat;

			if (url.Length == RemoveProtocol(url).Length)			// Doesn't contain http in the url
			{
				requestFormat = filename == null ? "{0}{1}" : "{0}{1}/{2}";
			}
			else
			{
				requestFormat = filename == null ? "{1}" : "{1}/{2}";
			}

			return String.Format(requestFormat, protocol, url, filename);
		}

		private delegate bool TryParseCallback2<T>(string input, NumberStyles style, IFormatProvider provider, out T result);
		
		private delegate bool TryParseCallback<T>(string input, out T result);

		/// <summary>
		/// Per enum type, a case-insensitive map from name to boxed value, filled on the first
		/// ParseEnum call for that type.
		/// </summary>
		private static readonly Dictionary<Type, Dictionary<string, object>> _typeToEnumValues =
			new Dictionary<Type, Dictionary<string, object>>();

		public static Nullable<T> ParseEnum<T>(string key) where T : struct // e.g. Type safe method for Enum.TryParse
		{
			Type type = typeof(T);

			Dictionary<string, object> values;
			if (!_typeToEnumValues.TryGetValue(type, out values))
			{
				// Asserted only when a type is first added to the cache.
				Logic.Assert(type.IsEnum, "Type {0} is not an Enum type", type);
				values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				foreach (var name in Enum.GetNames(type))
				{
					values[name] = Enum.Parse(type, name);
				}
				_typeToEnumValues[type] = values;
			}
			object value;
			// Null, empty or unknown names give null, so callers choose their own fallback.
			if (String.IsNullOrEmpty(key) || !values.TryGetValue(key, out value))
			{
				return null;
			}
			return (T)value;
		}

		public static Nullable<double> ParseDouble(string input, double multiplier = 1)
		{
			// Parsed with NumberStyles.Number and the invariant culture, so "1,234.5" reads as
			// 1234.5 whatever the machine locale. The multiplier converts units, and a multiplier
			// of 1 skips the multiplication.
			Nullable<double> result =
				ParseAsNullable<double>(input, double.TryParse, NumberStyles.Number);
			if (result != null && multiplier != 1)
			{
				result = result * multiplier;
			}
			return result;
		}

		public static Nullable<int> ParseInt(string input, int multiplier = 1)
		{
			Nullable<int> result =
				ParseAsNullable<int>(input, Int32.TryParse, NumberStyles.Number);
			if (result != null && multiplier != 1)
			{
				result = result * multiplier;
			}
			return result;
		}

		public static Nullable<long> ParseLong(string input, long multiplier = 1)
		{
			Nullable<long> result =
				ParseAsNullable<long>(input, Int64.TryParse, NumberStyles.Number);
			if (result != null && multiplier != 1)
			{
				result = result * multiplier;
			}
			return result;
		}

		public static Nullable<TimeSpan> ParseTimeSpan(string input)
		{
			// Unlike the numeric parsers, this uses TimeSpan.TryParse with the current culture.
			Nullable<TimeSpan> result =
				ParseAsNullable<TimeSpan>(input,  TimeSpan.TryParse);
			if (result != null)
			{
				result = result.Value;
			}
			return result;
		}

		private static Nullable<T> ParseAsNullable<T>(string input, TryParseCallback<T> callback) where T : struct
		{
			T value;
			if (String.IsNullOrEmpty(input) || !callback(input, out value))
			{
				return null;
			}
			return value;
		}

		private static Nullable<T> ParseAsNullable<T>
		(
			string input,
			TryParseCallback2<T> callback,
			NumberStyles style
		) where T : struct
		{
			T value;
			if (String.IsNullOrEmpty(input) ||
				!callback(input, style, CultureInfo.InvariantCulture, out value))
			{
				return null;
			}
			return value;
		}
	}
}
