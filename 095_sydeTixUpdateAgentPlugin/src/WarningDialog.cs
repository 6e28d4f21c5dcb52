/*
 * Shows a warning message box asking the user to close a file that is in use, by building a
 * message box command line and running it through the command proxy. The text comes from the
 * FileInUse resource when it exists, otherwise from a built-in English message, and the file name
 * is appended after a blank line. Failures are only logged, so the caller is never told whether
 * the box appeared.
 */
using System;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.EPcmdHelper;
using sydeTix.Constants;




namespace sydeTix.UpdateAgent.Plugin
{
    public class WarningDialog
    {
        IAppLog _log = new AppLog("`UA: ", true);

		public void Show(string fileName)
		{
			//show a message box in UI to prompt user to close the file that is in use
			string caption = WinProgram.GetProductTitle();

			string message = "To complete the profile update, please make sure the following file is closed before clicking OK.";
			string mssageResRetVal = EPCmdProxy.Instance.GetResource("FileInUse", message);
			if (!string.IsNullOrEmpty(mssageResRetVal))
			{
				message = mssageResRetVal;
			}

			message = message + "\n\n" + fileName;

			uint autoDismissTimeOutInMS = 120000; // 120 seconds

			string commnandOutput = string.Empty;

			// The box shows only an OK button and is dismissed automatically after the timeout.
			string exeCommand = string.Format("sydeTix.UI.MessageBoxEx \"{0}\" /Caption \"{1}\" /Buttons {2} /Icon {3} /AutoDismiss {4} /noautoreset /TopMost", 
							message, 
							caption, 
							"OK",
							"Warning", 
							autoDismissTimeOutInMS);

			try
			{
				int rtn = EPCmdProxy.Instance.ExecuteEPCmd(exeCommand, out commnandOutput);
				if (rtn != 0)
				{
					_log.Info("Failed to pop up message box");
				}
			}
			catch (Exception ex)
			{
				_log.Info(ex.ToString());
			}

		}	
	}
}
