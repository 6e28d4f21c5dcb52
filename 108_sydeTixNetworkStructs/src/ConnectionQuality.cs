/*
 * Holds a connection's nullable download rate, upload rate and latency, a quality grade, and flags
 * for email, web browsing, voice and video.
 */
using sydeTix.Constants;

namespace sydeTix.NetworkStructs {
	public class ConnectionQuality {
		public long? DownloadDataRate { get; set; }
		public long? UploadDataRate { get; set; }
		public long? Latency { get; set; }
		public EnumConnectionQuality Grade { get; set; }
		public bool Email { get; set; }
		public bool WebBrowsing { get; set; }
		public bool Voice { get; set; }
		public bool Video { get; set; }
	}
}
