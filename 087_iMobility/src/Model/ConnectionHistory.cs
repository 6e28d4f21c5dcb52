/*
 * Records one network connection per element: its date, network, start and end times, bytes sent
 * and received, and an info text. Display strings are computed when read and are kept out of the
 * XML. ConnectionHistory holds an observable list of these elements and reads and writes it as XML
 * with XmlSerializer. Loading from a string or a file goes through DeSerialize, which builds a
 * separate instance and replaces Items only on success. A failed load therefore returns false,
 * logs the error and leaves the current items as they were. Saving does not catch errors.
 */
using System.Xml.Serialization;
using System;
using System.Collections.ObjectModel;
using iMobility.Resources;
using System.IO;
using System.Text;
using sydeTix.Logger;
using iMobility.Util;
using sydeTix.Presentation.Utils;

namespace iMobility.Model
{
	[Serializable]
	public class ConnectionHistoryElement
	{
		public DateTime Date { get; set; }
		[XmlIgnore]
		public string DateString { get { return Date.ToShortDateString(); } }

		public string NetworkString { get; set; }

		public DateTime Start { get; set; }
		[XmlIgnore]
		public string StartString { get { return Start.ToShortTimeString(); } }

		[XmlIgnore]
		public string StartOrDateString
		{
			get
			{
				string startOrDate;
				var now = DateTime.Now;
				// The start time is shown when the connection began on today's date or less than
				// 12 hours ago. For example, a start at 23:00 yesterday seen at 08:00 today is 9
				// hours old, so it shows the time and not the yesterday text.
				if (now.Date == Start.Date || now - Start < TimeSpan.FromHours(12))
				{
					startOrDate = StartString;
				}
				else if (now.Date.AddDays(-1) == Start.Date)
				{
					startOrDate = StringTable.Get(SRID.Time_DayAgo, "Yesterday");
				}
				else
				{
					// Starts older than yesterday, and yesterday's starts more than 12 hours old
					// that are not caught above, show the short date instead.
					startOrDate = DateString;
				}

				return startOrDate;
			}
		}

		public DateTime? End { get; set; }
		[XmlIgnore]
		public string EndString { get { return End == null ? String.Empty : End.Value.ToShortTimeString(); } }


		[XmlIgnore]
		public TimeSpan Duration
		{
			get {
				// Both ends are converted to UTC before subtracting, because an open connection
				// (End null) is measured against DateTime.UtcNow. For example, a start at 10:00
				// and an end at 11:30 give 1:30. An end at or before the start gives zero, never a
				// negative span.
				var startTime = Start.ToUniversalTime();
				var endTime = (End ?? DateTime.UtcNow).ToUniversalTime();
				return (endTime > startTime) ? endTime - startTime : TimeSpan.Zero;
			}
		}
		[XmlIgnore]
		public string DurationString { get { return Utils.ConvertDurationToShortString(Duration); } }

		public long BytesSent { get; set; }

		public long BytesRecd { get; set; }

		/// <summary>
		/// Has no setter, so XmlSerializer skips it even without XmlIgnore.
		/// </summary>
		public long BytesTotal { get { return BytesSent + BytesRecd; } }

		[XmlIgnore]
		public string SentString { get { return ByteHelper.ConvertBytesToShortString(BytesSent); } }

		[XmlIgnore]
		public string RecdString { get { return ByteHelper.ConvertBytesToShortString(BytesRecd); } }

		[XmlIgnore]
		public string TotalSentRecdString { get { return ByteHelper.ConvertBytesToShortString(BytesTotal); } }

		public string InfoString { get; set; }

		// empty constructor is required by serializer
		public ConnectionHistoryElement() { }
	}

	/// <summary>
	/// Connection history object
	/// </summary>
	[Serializable]
	public class ConnectionHistory
	{
		static readonly IAppLog _log = new AppLog("", true);

		[XmlArray("Items")]
		public ObservableCollection<ConnectionHistoryElement> Items { get; set; }

		/// <summary>
		/// deserialize connection history items from a stream.
		/// </summary>
		/// <param name="stream">input stream</param>
		/// <returns>true if deserialize successful, false otherwise</returns>
		bool DeSerialize(Stream stream)
		{
			// Deserializes into a separate instance, so a partial or failed read never changes
			// this object's Items.
			ConnectionHistory connHistory = null;
			try
			{
				var serializer = new System.Xml.Serialization.XmlSerializer(typeof(ConnectionHistory));
				// The "as" cast makes a document whose root is some other type come out as null,
				// and the method then returns false.
				connHistory = serializer.Deserialize(stream) as ConnectionHistory;
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}

			if (connHistory != null)
			{
				// The list reference itself is replaced, so code still holding the old collection
				// keeps seeing the old items.
				Items = connHistory.Items;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Load connection history items from a string
		/// </summary>
		/// <param name="text">the input string</param>
		/// <returns>true if deserailize successful, false otherwise</returns>
		public bool LoadFromString(string text)
		{
			bool bRet = false;
			try
			{
				byte[] buf = null;
				using (var memStream = new MemoryStream())
				{
					// A null text throws from GetBytes, is caught below and makes the method
					// return false.
					buf = Encoding.UTF8.GetBytes(text);
					memStream.Write(buf, 0, buf.Length);
					memStream.Seek(0, SeekOrigin.Begin);
					bRet = DeSerialize(memStream);
				}
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}
			return bRet;
		}

		/// <summary>
		/// Load connection history items from a file.
		/// </summary>
		/// <param name="filename">Input file name</param>
		/// <returns>true if deserailize successful, false otherwise</returns>
		public bool LoadFromFile(string filename)
		{
			bool bRet = false;
			// A missing file returns false without logging anything.
			if (File.Exists(filename))
			{
				try
				{
					using (var fileStream = File.Open(filename, FileMode.Open))
					{
						bRet = DeSerialize(fileStream);
					}
				}
				catch (Exception ex)
				{
					_log.Error(ex);
				}
			}
			return bRet;
		}

		/// <summary>
		/// Save connection history items to the specified file
		/// </summary>
		/// <param name="filename"></param>
		public void SaveToFile(string filename)
		{
			// StreamWriter creates or overwrites the file, and any serialization or IO exception
			// reaches the caller.
			var serializer = new System.Xml.Serialization.XmlSerializer(typeof(ConnectionHistory));
			using (var stream = new StreamWriter(filename))
			{
				serializer.Serialize(stream, this);
			}
		}
	}
}
