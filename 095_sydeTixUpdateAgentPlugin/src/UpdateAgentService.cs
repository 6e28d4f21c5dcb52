/*
 * Hosts the update agent's command entry points. The constructor sets up logging, registers three
 * message routes and starts the transaction processor and the connection state machine, and
 * Dispose stops that state machine. Each static handler takes a parameter string and an output
 * buffer, passes the work to a shared singleton, and returns an int in which 0 means success.
 * Connection messages become dispatched events, and two handlers write values under the local
 * machine registry hive.
 */
using System;
using System.Collections.Generic;
using sydeTix.Logger;
using sydeTix.EPcmdHelper;
using sydeTix.EventDispatchAndSink;
using sydeTix.UpdateAgent.Plugin.Tasks;
using sydeTix.UpdateAgent.Plugin.Events;
using Microsoft.Win32;
using sydeTix.galroLor;
using System.Threading;
using System.Text;
using System.Security;
using sydeTix.Constants;
using System.Net;

namespace sydeTix.UpdateAgent.Plugin
{
	public class UpdateAgentService : IDisposable
    {
        /// <summary>
        /// Created together with the service, started in the constructor and stopped in Dispose.
        /// </summary>
        private ConnectionStateMachine connectionStateMachine = new ConnectionStateMachine();

        public void Dispose()
        {
            connectionStateMachine.Stop();
        }

		public UpdateAgentService()
        {
            AppLog.Initialize("BusPlugins.log", null);
			// With this off, .NET HTTP requests send their body at once instead of first waiting
			// for a 100-Continue reply.
			ServicePointManager.Expect100Continue = false;

			string cmdOutput;
			
			// Each route maps a message name to a handler name; the three targets match
			// OnMsgSoftwareUpdateCompleted, OnMsgConnected and OnMsgDisconnected below. The
			// command output is discarded.
			EPCmdProxy.Instance.ExecuteEPCmd("message /register sydeTix.SoftwareManager.SoftwareUpdateCompletedSuccessfully sydeTix.Updater.OnMsgSoftwareUpdateCompleted", out cmdOutput);
            EPCmdProxy.Instance.ExecuteEPCmd("message /register ConnManager.MsgConnected sydeTix.Updater.OnMsgConnected", out cmdOutput);
            EPCmdProxy.Instance.ExecuteEPCmd("message /register ConnManager.MsgDisconnected sydeTix.Updater.OnMsgDisconnected", out cmdOutput);
			
			// The transaction processor is started before the connection state machine.
			ClientTransactionProcessor.Instance.Start();
			connectionStateMachine.Start();
						
		}


		/// <summary>
		/// Expects "first;second" and passes the first two fields on; any further fields are
		/// ignored. Fewer than two fields, or a failed upload, returns Failed.
		/// </summary>
		public static int UploadFile(string parameter,ref StringBuilder outputstr)
		{
			string[]s = parameter.Split(';');
			if (s.Length >= 2)
			{
				if (ClientTransactionProcessor.Instance.UploadFile(s[0], s[1]))
				{
					return (int)RetCodes.Success;
				}				
			}
			
			return (int)RetCodes.Failed;
		}

		/// <summary>
		/// The whole parameter string is passed on unparsed.
		/// </summary>
		public static int DownloadJob(string parameter, ref StringBuilder outputstr)
		{	
			if (ClientTransactionProcessor.Instance.DownloadJob(parameter))
				return (int)RetCodes.Success;

			return (int)RetCodes.Failed;
		}

        public static int ProcessActivationData(string activationXml, ref StringBuilder outputstr)
        {
            if (ClientTransactionProcessor.Instance.ProcessActivationData(activationXml))
                return (int)RetCodes.Success;

            return (int)RetCodes.Failed;
        }

        /// <summary>
        /// Returns 0 whatever the provisioning outcome, because DoProvision's result is not
        /// checked.
        /// </summary>
        public static int ProcessProvisionData(string url, ref StringBuilder outputStr)
        {
            ProvisionMgr.Instance.DoProvision(url);

            return 0; //0 as success
        }
		
		/// <summary>
		/// Downloads file from internet. Returns 0 on success, -1 on failure.
		/// </summary>
		/// <param name="parameter">Remote file to download and local file</param>
		/// <param name="outputstr"></param>
		/// <returns></returns>
		public static int DownloadFile(string parameter, ref StringBuilder outputstr)
		{
			// Plain arguments are collected in order, so the first is the remote URL and the
			// second is the local path; switches such as /disableredirect go into the dictionary.
			List<string> filesOutOfParams = new List<string>();
			// The case-insensitive comparer lets the switch match in any letter case.
			Dictionary<string, string> parsedParams = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			CommandLineParser.ParseToDictionary(parameter, ref filesOutOfParams, ref parsedParams, false);

			if (filesOutOfParams.Count < 2)
			{
				outputstr.AppendLine("Error in command line parameters. Usage: [/disableredirect] <remote url> <local file>");
				return -1;
			}

			// allowDirect becomes true only when the disableredirect switch is present.
			bool allowDirect = false;

			if (parsedParams.Count > 0 && parsedParams.ContainsKey("disableredirect"))
				allowDirect = true;

			string remoteFile = filesOutOfParams[0];
			
			string localFile = filesOutOfParams[1];

			if (ClientTransactionProcessor.Instance.DownloadFile(remoteFile, localFile, allowDirect))
			{
				return (int)RetCodes.Success;
			}
			// Failures return -1 rather than RetCodes.Failed, as do usage errors.
			outputstr.AppendLine("Failed to download the file");
			return -1;
		}

		/// <summary>
		/// Ignores its parameter and only dispatches a fresh connection-dropped event.
		/// </summary>
		public static int OnMsgDisconnected(string parameter, ref  StringBuilder outputstr)
		{
			ConnectionDroppedEvent e = new ConnectionDroppedEvent();
			MobilityEngineEventDispatcher.DispatchEvent(e);

			return (int)RetCodes.Success;
		}

		/// <summary>
		/// Ignores its parameter and only dispatches a fresh connection-established event.
		/// </summary>
		public static int OnMsgConnected(string parameter, ref  StringBuilder outputstr)
		{
			ConnectionEstablishedEvent e = new ConnectionEstablishedEvent();
			MobilityEngineEventDispatcher.DispatchEvent(e);

			return (int)RetCodes.Success;
		}

		/// <summary>
		/// Splits on spaces and passes the first two tokens on, so "A 1.2" calls
		/// RegisterVersion("A", "1.2").
		/// </summary>
		public static int RegisterVersion(string parameter, ref  StringBuilder outputstr)
		{
			string[] @params = parameter.Split(' ');

			ClientTransactionProcessor.Instance.RegisterVersion(@params[0], @params[1]);

			return (int)RetCodes.Success;
		}
		
		/// <summary>
		/// Splits on semicolons and passes the first two fields on.
		/// </summary>
		public static int SetUploadUrl(string parameter, ref  StringBuilder outputstr)
		{
			string[] @params = parameter.Split(';');

			ClientTransactionProcessor.Instance.SetUploadUrl(@params[0], @params[1]);

			return (int)RetCodes.Success;
		}

		/// <summary>
		/// Writes a success or failure message to the output in both cases.
		/// </summary>
		public static int SetProfileMode(string parameter, ref StringBuilder outputstr)
		{
			if (ClientTransactionProcessor.Instance.SetProfileMode(parameter))
			{
				outputstr.AppendFormat("SetProfileMode: Successfully set the profile status mode to {0}", parameter);
				return (int)RetCodes.Success;
			}

			outputstr.AppendFormat("SetProfileMode: Failed to set the profile status mode to {0}", parameter);
			return (int)RetCodes.Failed;
		}

        /// <summary>
        /// The processor's update check runs on the calling thread. The software manager trigger
        /// then runs on a new thread named "Software Update", and the handler returns Success
        /// without waiting for it.
        /// </summary>
        public static int GetUpdates(string parameter, ref StringBuilder outputstr)
        {
            ClientTransactionProcessor.Instance.GetUpdates();
            ThreadStart start = () =>
            {
                EPCmdProxy.Instance.TriggerSoftwareManagerUpdates();
            };

            Thread softwareManagerThread = ManagedThread.CreateThread("Software Update", start);

            softwareManagerThread.Start();
       
            return (int)RetCodes.Success;
        }

        public static int OnMsgSoftwareUpdateCompleted(string parameter, ref StringBuilder outputstr)
        {

            ClientTransactionProcessor.Instance.ProcessSoftwareUpdateCompletion();

            return (int)RetCodes.Success;
        }

		/// <summary>
		/// Checks, in order, the parameter, the parsed data, the path, the key name and the type,
		/// and returns -1 with a reason at the first check that fails. An empty value is allowed
		/// and is written as "".
		/// </summary>
		public static int SetRegValue(string parameter,ref StringBuilder outputstr)
		{
			#region Parameter Validation
			if (string.IsNullOrEmpty(parameter))
			{
				outputstr.AppendLine("Parameter is empty or null");
				return -1;
			}

			RegistryData regData=null;
			
			RegsitryDataHelper.ParseParameters(parameter, out regData);
			if (regData ==null)
			{
				outputstr.AppendLine("Parameter is empty or in incorrect format.");
				return -1;
			}

			string registryPath = regData.Path;
			if (string.IsNullOrEmpty(registryPath))
			{
				outputstr.AppendLine("Registry Path is null or empty");
				return -1;
			}

			string registryValueKeyName = regData.KeyName;
			
			if (string.IsNullOrEmpty(registryValueKeyName))
			{
				outputstr.AppendLine("Registry key name is null or empty");
				return -1;
			}

			string registryValueValue = "";
			if (!string.IsNullOrEmpty(regData.Value))
				registryValueValue = regData.Value;
			

			string registryValueType = regData.Type;
			if (string.IsNullOrEmpty(registryValueType))
			{
				outputstr.AppendLine("Registry data type is null or empty");
				return -1;
			}
			// A type name that maps to RegistryValueKind.Unknown is rejected before the registry
			// is touched.
			RegistryValueKind regType = RegsitryDataHelper.GetRegistryValueType(registryValueType);
			if (regType == RegistryValueKind.Unknown)
			{
				outputstr.AppendLine("RegistryValue data type is unknown.");
				return -1;
			}
			#endregion

			try
			{
				
				//Write to root key
				RegistryKey rKey = Registry.LocalMachine.OpenSubKey(registryPath, true);
				if (rKey != null)
				{
					rKey.SetValue(registryValueKeyName, registryValueValue, regType);
					rKey.Close();
				}
				else
				{
					outputstr.AppendLine("Registry path does not exist");
					return -1;
				}
			}
			catch (Exception eSafeRegistryHandle)
			{
				outputstr.AppendLine(eSafeRegistryHandle.ToString());
				return -1;
			}

			return (int)RetCodes.Success;
		}

		/// <summary>
		/// Reads the profile name from /i and the path from /p; if either is empty, it returns -1
		/// before touching the registry.
		/// </summary>
		public static int CreateProfileRegistry(string parameter,ref StringBuilder outputstr)
		{
			Dictionary<string, string> parsedParams = new Dictionary<string, string>();
			const bool parseResourceName=false;

			string profileName = string.Empty;
			string profilePath = string.Empty;
			List<String> filesOutOfParams = new List<string>();

			filesOutOfParams.Clear();
			CommandLineParser.ParseToDictionary(parameter, ref filesOutOfParams, ref parsedParams, parseResourceName);
			
			if (parsedParams != null)
			{
				string valueRetVal = "";

				parsedParams.TryGetValue("i", out valueRetVal);
				profileName = valueRetVal;

				parsedParams.TryGetValue("p", out valueRetVal);
				profilePath = valueRetVal;


				if (string.IsNullOrEmpty(profileName) || string.IsNullOrEmpty(profilePath))
				{
					return -1;
				}
			}

			// CreateSubKey opens the profile key if it already exists, so repeated calls overwrite
			// ProfileName and Path. The using blocks close both keys.
			using (RegistryKey rkProfiles = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientConfigRegistryPath, true))
			{
				using (RegistryKey rkCommonProfile = rkProfiles.CreateSubKey(profileName))
				{
					rkCommonProfile.SetValue("ProfileName", profileName, RegistryValueKind.String);
					rkCommonProfile.SetValue("Path", profilePath, RegistryValueKind.String);
				}
			}

			return 0;
		}
    }
}
