using System;

namespace sydeTix.NetworkStructs {
	public class ConnectionTimeout {
		private string _type = "";
		/// <summary>
		/// The event type that these timeouts are associated with
		/// </summary>
		public string Type { get { return _type; } }

		/// <summary>
		/// Stays TIMEOUT_NOT_SET only until the constructor runs, since the constructor always
		/// assigns it.
		/// </summary>
		private int _timeout = TIMEOUT_NOT_SET;
		/// <summary>
		/// The timeout value in seconds
		/// </summary>
		public int Timeout { get { return _timeout; } }

		public const int TIMEOUT_NOT_SET = -1;

		private int[] _retryTimeouts;
		/// <summary>
		/// Timeouts to use if this event fails and is retried.
		/// </summary>
		public int[] RetryTimeouts { get { return _retryTimeouts; } }

		public ConnectionTimeout(string eventType, int timeout) {
			_type = eventType;
			_timeout = timeout;
		}

		public void UpdateTimeout(int timeout) {
			_timeout = timeout;
		}

		public void UpdateRetryTimeouts(int[] timeouts) {
			if (null == timeouts) {
				_retryTimeouts = null;
				return;
			}

			// Resizing a null array creates a new one, so the first call needs no prior
			// allocation; the copy keeps the caller's array separate.
			Array.Resize<int>(ref _retryTimeouts, timeouts.Length);
			Array.Copy(timeouts, _retryTimeouts, timeouts.Length);
		}

		/// <summary>
		/// Get the timeout value for a specific retry attempt.
		/// </summary>
		/// <param name="retryAttempt">
		///	 0 - based
		/// First Attempt = 0, so retryAttempt refers to the retry index and not the total number of timeouts
		/// i.e. Total number of timeouts = retryAttempt + 1
		/// </param>
		public bool TryGetTimeout(int retryAttempt, out int timeout) {
			timeout = 0;

			try {
				// An index past the end, or a null retry array, is reported as false instead of
				// throwing; timeout is left at 0.
				timeout = _retryTimeouts[retryAttempt];
				return true;
			}
			catch (Exception) {
				return false;
			}
		}
	}
}
