/*
 * Tells whether Windows' view of connected networks and their internet reachability has changed
 * since the last check. GetConnectionState builds a signature string from the connected networks,
 * and the static constructor stores the first one. InternetStatusChanged compares each new
 * signature with the stored one and replaces it only when it differs. Before Vista the signature
 * is always "Unknown", so no change is ever reported.
 */
#region Using directives

using System;
using Microsoft.WindowsAPICodePack.Net;
using sydeTix.Logger;
using sydeTix.galroLor;

#endregion

namespace sydeTix.ConnectionsManager
{
	class InternetStatusMonitor
	{
		private const string IDENTIFYING = "Identifying";
		static string _prevState;
		static IAppLog _log;

		static InternetStatusMonitor()
		{
			_log = new AppLog("", true);
			_prevState = GetConnectionState();
		}

		public static bool InternetStatusChanged()
		{
			string currentState = GetConnectionState();
			// A transient Identifying network is not treated as a change and does not overwrite
			// _prevState.
			if (currentState == InternetStatusMonitor.IDENTIFYING)
			{
				return false;
			}
			if (currentState != _prevState)
			{
				_log.Info("NA API Internet status changed prev={0} ***  current={1}", _prevState, currentState);
				_prevState = currentState;
				return true;
			}
			return false;
		}

		private static string GetConnectionState()
		{
			if (WinVersion.VistaOrAbove == false)
			{
				return "Unknown";
			}

			string strInternetState = string.Empty;

			NetworkCollection networckCol = NetworkListManager.GetNetworks(NetworkConnectivityLevels.Connected);
			foreach (Network network in networckCol)
			{
				// Any network still being identified cuts the scan short, so no partial signature
				// is produced.
				if (network.Name.StartsWith(IDENTIFYING))
				{
					_log.Info(IDENTIFYING);
					return IDENTIFYING;
				}
				// Each network adds ":" + name + "-", followed by each internet flag name it has
				// plus "-", so the string changes when a network or its flags change.
				strInternetState += ":" + network.Name + "-";
				ulong connectivity = (ulong)network.Connectivity;
				if ((connectivity & (ulong)Connectivity.Internet) != 0)
				{
					strInternetState += (Connectivity.Internet) + "-";
				}
				if ((connectivity & (ulong)Connectivity.InternetIPv6) != 0)
				{
					strInternetState += (Connectivity.InternetIPv6) + "-";
				}
			}
			return strInternetState;
		}


	}
}
