/*
 * Wraps the web view and database helper that the state machine exposes through ISMTask, turning
 * their raw results into FHAuthStatusCode values, found actions and a connectivity verdict. The
 * state machine creates one instance on the first Authenticating entry and calls PerformLookup,
 * IsNetworkConfigured, PerformAction, FindDefaultAction and CheckInternet as its flow needs them.
 */
using System;
using System.Linq;
using sydeTix.Logger;
using sydeTix.AmIOn;
using sydeTix.EngineDefinitions;

namespace sydeTix.FHIS
{
	internal class FHTask
	{
		protected ISMTask _fhTask;
		protected AppLog _log = new AppLog("`FH: ", true);
		/// <summary>
		/// Asserts the task, its interface and a non-empty network name, so it must be built after
		/// Authenticate sets them.
		/// </summary>
		internal FHTask(ISMTask task)
		{
			Logic.Assert(task != null, "Empty NetworkName");
			Logic.Assert(task.NetInterface != null, "Empty Network Interface");                   
			Logic.Assert(!string.IsNullOrEmpty(task.NetworkName), "Empty NetworkName");
			_fhTask = task;
		}

		/// <summary>
		/// An uninitialized web view gives WebviewLoadFailed, a failed Navigate gives
		/// LookupTimedOut, an empty page gives CaptivePageNotFoundLoginFailed, and any content
		/// gives CaptivePageFound. pageContent starts as an empty string, so the first two failures
		/// return it empty.
		/// </summary>
		internal FHAuthStatusCode PerformLookup(string url, out string pageContent)
		{
			_log.Info("PerformLookup on url: {0}", url);            
			pageContent = "";
			//Take webview, make http request	
			if (_fhTask.WebBrowser.IsInitialized == false)
			{
				return FHAuthStatusCode.WebviewLoadFailed;
			}
			var webViewRequestResult = _fhTask.WebBrowser.Navigate(url);
			if (webViewRequestResult)
			{
				pageContent = _fhTask.WebBrowser.GetPageContent();
				_log.Verbose("Webbrowser Response is: {0}", pageContent);
				if (!string.IsNullOrEmpty(pageContent))
				{
					return FHAuthStatusCode.CaptivePageFound;
				}
				_log.Info("Http lookup failed. No captive page found ");
				return FHAuthStatusCode.CaptivePageNotFoundLoginFailed;
			}
			_log.Info(" Http lookup failed." );
			return FHAuthStatusCode.LookupTimedOut;
		}

		internal FHAuthStatusCode IsNetworkConfigured()
		{
			var fhDBStatus = _fhTask.FHDBManager.IsFHISDataAvailableInDirectory(_fhTask.NetworkName);
			_log.Info("IsNetworkConfigured: {0}", fhDBStatus);
			// Any database status other than the two SSID values is treated as database
			// unavailable.
			switch (fhDBStatus)
			{
				case FHDBStatus.FH_SSID_AVAILABLE_DB:
					return FHAuthStatusCode.NetworkConfigured;
				case FHDBStatus.FH_SSID_NOT_AVAILABLE_DB:
					return FHAuthStatusCode.SSIDNotFoundLoginFailed;
                default:
                    return FHAuthStatusCode.DatabaseNotAvailableLoginFailed;
			}			
			
		}

		internal FHAction FindAction(string pageContent, out string config, out string regex)
		{
			_log.Verbose("FindAction  entered");
			config = regex = "";
			var action = _fhTask.FHDBManager.FindAction(
								  _fhTask.NetworkName, pageContent, out config, out regex);
			return action;
		}

		internal FHAction FindDefaultAction(string pageContent, out string config)
		{
			_log.Verbose("FindDefaultAction  entered"); 
			config = "";
			return _fhTask.FHDBManager.CreateDefaultAction(pageContent);
		}

		internal PerformActionResult PerformAction(string payload)
		{
			_log.Info("PerformAction: {0}", payload);
			PerformActionResult result = _fhTask.WebBrowser.PerformAction(payload);
			return result;
		}

		/// <summary>
		/// If the first AmIOn entry has a non-empty Url, it replaces both the URL and the expected
		/// substring; otherwise the passed defaults are used. A failed Navigate returns false. For
		/// example, a page containing the expected substring yields true, while an empty page
		/// yields false.
		/// </summary>
		internal bool CheckInternet(AmIOnConfig amIOnConfig, string defaultURL,
			string defaultResponse, int msTimeout = 0)
		{
			bool result = true;
			string url = defaultURL;
			string response = defaultResponse;
			if (amIOnConfig != null)
			{
				AmIOnURL amIOnURL = amIOnConfig.UrlList.FirstOrDefault();
				if (null != amIOnURL)
				{
					if (!String.IsNullOrEmpty(amIOnURL.Url))
					{
						url = amIOnURL.Url;
						response = amIOnURL.ResponseSubstring;
					}
				}
			}
			result = _fhTask.WebBrowser.Navigate(url);
			if (result)
			{
				string amIOnPageContent = _fhTask.WebBrowser.GetPageContent();
				_log.Info("Webbrowser response is: {0}", amIOnPageContent);
				if ((!string.IsNullOrEmpty(amIOnPageContent)) && (amIOnPageContent.Contains(response)))
				{
					result = true;
				}
				else
				{
					result = false;
				}
			}
			else
			{
				_log.Info("Navigation timed out");
			}            
			_log.Info("AmIOn result is: {0}", result);
			return result;
		}
	}
}
