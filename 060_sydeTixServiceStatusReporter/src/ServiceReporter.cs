/*
 * Holds one process-wide instance recording the service's current status and the ID of the process
 * it runs in, read once at construction; each status change is logged before being stored.
 */
using sydeTix.Constants;
using sydeTix.Logger;
using System.Diagnostics;

namespace sydeTix.ServiceStatusReporter
{
	public class ServiceReporter
	{
		private static readonly ServiceReporter _instance = new ServiceReporter();
		private EnumServiceStatus _serviceStatus;
		private int _processId;
		private readonly IAppLog _log = new AppLog("`O", true);

		private ServiceReporter()
		{
			using (Process p = Process.GetCurrentProcess())
			{
				// Assigned to the field directly, so no log entry is written for the initial ID.
				_processId = p.Id;
			}
		}

		public static ServiceReporter Instance
		{
			get
			{
				return _instance;
			}
		}

		public EnumServiceStatus ServiceStatus
		{
			get
			{
				return _serviceStatus;
			}

			set
			{
				_log.Info("Setting Service status = {0}", value);
				_serviceStatus = value;
			}
		}

		public int ProcessId
		{
			get
			{
				return _processId;
			}

			private set
			{
				_log.Info("Setting ProcessId = {0}", value);
				_processId = value;
			}
		}
	}
}
