using System;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using sydeTix.Bus;
using System.Threading;

namespace sydeTix.iPlatformHost
{
	class Program
	{
		// for testing during development
		private static readonly bool PopupWhoopsMessageOnUnhandledException = false;

		#region AppDomain button

		static void AppDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
		{
			LogAssemblyLoaded(args.LoadedAssembly );
		}

		static void LogAssemblyLoaded(Assembly assembly)
		{
			string location = null;
			// Dynamic assemblies throw on Location, so the failure is swallowed and logged as
			// dynamic.
			try { location = assembly.Location; }
			catch{} // dynamic assemblies throw on .Location
			BusLogger.Instance.Debug(String.Format("Assembly loaded: '{0}' from {1}", assembly.FullName, location ?? "<dynamic>"));
		}

		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			try
			{
				Exception ex = (Exception)e.ExceptionObject;
				try
				{
					// Logging is guarded separately so a logger failure still lets the popup and
					// exit run.
					BusLogger.Instance.Error("FATAL ERROR: Unhandled Exception.\r\n" + ex.ToString());
				}
				catch (Exception) { }
				if (PopupWhoopsMessageOnUnhandledException)
				{
					MessageBox.Show("Whoops! Please contact sydeTix support with the following information:\n\n" + ex.ToString(),
						"Fatal Error",
						 MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			finally
			{
				// Runs in finally so the process exits even if the popup or cast throws.
				Environment.Exit(-1);
			}
		}
		#endregion

		#region Entry point

		private static string STOP_EVENT_NAME_PREFIX = "iPlatformHost_NE_SP";

		static void Main(string[] args)
		{
			AppDomain current_domain = AppDomain.CurrentDomain;
			current_domain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

			if(args.Length >= 1)
			{
				if (0 == String.Compare(args[0], "/bp", true))
				{
					System.Diagnostics.Debugger.Launch();
				}

				if (0 == String.Compare(args[0], "/stop", true))
				{
					// A pid must follow /stop; a missing or non-numeric second argument throws
					// here and goes to the unhandled-exception handler.
					StopHost(int.Parse(args[1]));
					return;
				}
			}

			// We need to create this in a thread other than the main thread
			// since reading the console will lock the thread, which the logger
			// needs to lock to write to the console as well.  Locking the main
			// thread will prevent the EventViewer from shutting down.
			var thread = new Thread(ConsoleThread);
			// Background so a thread blocked in ReadLine does not keep the process alive after
			// Exec returns.
			thread.IsBackground = true;
			thread.Start();

	

			Exec();

			// force exit
			Environment.Exit(0);
		}

		private static void ConsoleThread()
		{
	
			// Get the stop message on the console while we continue to Exec
			var stop_message = "close sesame";
			Console.WriteLine("To stop, please enter \"" + stop_message + "\", then press <ENTER> button.");

			string ss;
			// ReadLine returns null once stdin is closed or redirected input ends, so the loop
			// exits instead of spinning; the comparison ignores case.
			while (0 != String.Compare((ss = Console.ReadLine()), stop_message, true))
			{
				// no more console input can arrive
				if (ss == null)
					return;
			}
			Console.WriteLine("stopping bus...");

			// force our process to stop
			StopHost(Process.GetCurrentProcess().Id);
		}

		static string GetStopEventName(int pid)
		{
			return STOP_EVENT_NAME_PREFIX + pid.ToString();
		}

		// Simply signals the other instance of this process to fall out of the sleep while
		// that other instance is running policy.
		static void StopHost(int pid_to_stop)
		{
			// The event is named per target pid, so opening it here reaches the instance whose
			// Exec created the same name; if that instance is not running, this creates a new
			// unsignalled-then-set event nobody waits on.
			EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.ManualReset, GetStopEventName(pid_to_stop));
			ewh.Set();
		}

		static void Exec()
		{
			// This creates an outside behaviour of getting the process to gracefully exit,
			// will be used to ensure the process shuts down at the appropriate time.
			EventWaitHandle ewh_stop = new EventWaitHandle(false, EventResetMode.ManualReset, GetStopEventName(Process.GetCurrentProcess().Id));

			BusLogger.Instance.Debug("Loading iPlatformHost...");
			EnableTlsStrictMode();
			
			AppDomain host_domain = AppDomain.CurrentDomain;

			// log the current state
			foreach (Assembly list_assembly in host_domain.GetAssemblies())
			{
				// Assemblies already loaded never raise AssemblyLoad, so they are listed once
				// before subscribing.
				LogAssemblyLoaded(list_assembly);
			}

			// log anything loaded from here on
			host_domain.AssemblyLoad += new AssemblyLoadEventHandler(AppDomain_AssemblyLoad);

			{
				Bus.Bus bus = Bus.Bus.Instance;
				bus.ApplyPolicy();			///> Get the policy if any.
				BusLogger.Instance.Debug("iPlatformHost loaded.");

				// Wait here until this process is allowed to exit
				ewh_stop.WaitOne();

				BusLogger.Instance.Debug("Unloading iPlatformHost...");
				bus.Dispose();
				bus = null;
				BusLogger.Instance.Debug("iPlatformHost unloaded...\r\n\r\n\r\n\r\n");
			}
		}

		private static void EnableTlsStrictMode()
		{
			// Replaces the process-wide protocol set, allowing TLS 1.0 through 1.2 for every later
			// connection.
			System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12
				| System.Net.SecurityProtocolType.Tls11
				| System.Net.SecurityProtocolType.Tls;

			BusLogger.Instance.Debug("SecurityProtocol for process: " + System.Net.ServicePointManager.SecurityProtocol.ToString());
		}


		#endregion
	}
}
