/*
 * Finds the directory of a Windows service through its registry ImagePath, loads epcmd.exe from
 * that directory as an assembly, and runs one command through a public static method reached by
 * reflection. One shared instance is created lazily; its constructor does the registry lookup and
 * the load once, leaving the path and assembly null when either is absent. ExecuteEPCmd wraps
 * ExecuteDLL, gives back the command's text output, and turns exceptions into BusError.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Win32;

namespace RunHidden
{
	///<summary>
	/// EPCmd proxy
	/// empowers user to run single EPCmd script command programmed  by using managed .NET code
	///</summary>
	public class EPCmdProxy
	{
		#region EPCmd Execution Status Code
		public enum EPCmdReservedErrCode
		{
			OK = 0,
			InternalError = -3800,
			BusError = -3801,
			NotFoundError = -3802,
		}
		#endregion

		#region file and service key
		private const string BusServiceName = @"iPlatformService";
		private const string EPCmdFileName = @"epcmd.exe";
		private const string EPCmdClassName = "EPCmd.EPCmd";
		private const string EPCmdMethodName = "ExecuteSingleCommand";
		private static volatile EPCmdProxy _instance;
		private static readonly Object _syncRoot = new Object();
		#endregion

		#region fields
		private readonly string EPCmdFullPathName;
		#endregion

		#region singletone
		public static EPCmdProxy Instance
		{
			get
			{
				// The second null check inside the lock stops two threads that both saw null from
				// building two instances.
				if (_instance == null)
				{
					lock (_syncRoot)
					{
						if (_instance == null)
						{
							_instance = new EPCmdProxy();
						}
					}
				}

				return _instance;
			}
		}
		#endregion  

		private void LogDebug(string msg)
		{
			Console.WriteLine(msg); 
		}

		#region literal function
		private EPCmdProxy()
		{
			string keyString = @"System\CurrentControlSet\Services\" + BusServiceName;
			RegistryKey hk = Registry.LocalMachine.OpenSubKey(keyString);
			// A missing service key leaves both EPCmdFullPathName and assembly null, so later
			// calls return 1 without running anything.
			if (hk == null) 
				  return;
			  string imagePathname = (string) hk.GetValue("ImagePath", null);

			if (imagePathname != null)
			{
				// Surrounding quotes are stripped before taking the directory; for example
				// "C:\Svc\svc.exe" in quotes gives C:\Svc\epcmd.exe.
				EPCmdFullPathName = Path.Combine(Path.GetDirectoryName(imagePathname.Trim().Trim("\"".ToCharArray())), EPCmdFileName);
				string dllPathFile = this.EPCmdFullPathName;
				assembly = Assembly.LoadFile(dllPathFile);
				
				LogDebug("EPCmdProxy: EPCmd was found, " + this.EPCmdFullPathName);
			}
			

		}

		private bool IsEPCmdAvailable
		{
			get { return (EPCmdFullPathName != null); }
		}
		#endregion

		#region private object field
		private Assembly assembly;
		#endregion

		[MethodImpl(MethodImplOptions.NoInlining)]
		[DebuggerNonUserCode]
		private int ExecuteDLL(string parameter, ref StringBuilder outputstr)
		{
			// Stays 1 when no assembly was loaded, which differs from every reserved code.
			int rtnExecCode = 1;

			if (assembly != null)
			{
				//Invoke dll with reflection
				try
				{
					Type type = assembly.GetType(EPCmdClassName);
					// The invoked method gets the caller's StringBuilder instance, so text it
					// appends reaches ExecuteEPCmd.
					object[] methodParams = new object[] { parameter, outputstr };
					rtnExecCode = (int)type.InvokeMember(EPCmdMethodName,
									BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod,
									null, null, methodParams);
				}
				catch (TargetInvocationException)
				{
					// Exceptions from inside the invoked method arrive wrapped in
					// TargetInvocationException; others, such as a missing class, propagate to
					// ExecuteEPCmd.
					rtnExecCode = (int)EPCmdReservedErrCode.BusError;//Unable to invoke given method
				}
			}
			return rtnExecCode;
		}
		
		public int ExecuteEPCmd(string fullCommand, out string outputstr)
		{
			int execitonResult = 0;
			StringBuilder outputStringStream = new StringBuilder();
			// Left empty when the call throws, so callers see no partial output.
			outputstr = string.Empty;
			// execute given command directly
			
			
			try
			{
				execitonResult = ExecuteDLL(fullCommand, ref outputStringStream);
				outputstr = outputStringStream.ToString();
			}
			catch (TargetInvocationException)
			{
				execitonResult = (int)EPCmdReservedErrCode.BusError;//Cannot proceed to execute given method
			}
			catch (Exception)
			{
				execitonResult = (int)EPCmdReservedErrCode.BusError;//Cannot proceed to execute the command
			}
			
			return execitonResult;
		}
	}
}
