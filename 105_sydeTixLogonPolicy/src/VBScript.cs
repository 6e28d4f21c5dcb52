/*
 * Runs a .vbs file under cscript.exe from the Windows system directory and blocks until the script
 * ends, logging launch, output markers and any exception.
 */
using System;
using System.IO;
using System.Diagnostics;

using sydeTix;
using sydeTix.Logger;

namespace sydeTix.LogonPolicy
{
    internal class VBScript : RunScriptHelper, IRunScript
    {
        private IAppLog _log;
        public VBScript(IAppLog log)
            : base(log)
		{
			_log = log;
		}

        public bool Execute(string filename)
        {
			try
			{
				Process newProc = new Process();
				// The path is wrapped in double quotes so that a path with spaces, e.g. C:\My
				// Scripts\a.vbs, reaches cscript as one argument.
				filename = filename.Insert(0, "\"");
				filename = filename.Insert(filename.Length, "\"");

				newProc.StartInfo.FileName = Environment.SystemDirectory + "\\cscript.exe";
				newProc.StartInfo.Arguments = filename;
				SetStartupInfo(ref newProc);
				if (newProc.Start())
				{
					_log.Info("Launched script from : {0}", filename);
				}
				else
				{
					_log.Info("Launching script FAILED: {0}", filename);
					return false;
				}

                _log.Info(" *********  Script output start  *********");
                // BeginOutputReadLine throws unless standard output was redirected, so
                // SetStartupInfo must set that up.
                newProc.BeginOutputReadLine();
				// The wait has no timeout, so a script that never ends keeps the logon step
				// waiting.
				newProc.WaitForExit();
                _log.Info(" *********  Script output End  *********");

				newProc.Close();
			}
			catch (Exception ex)
			{
				// Any exception, including a failed start, is logged and reported as false.
				_log.Error(ex);
				return false;
			}

			return true;
        }

        public bool Execute(ScriptInfo script)
        {
            string filename = script.Path + script.Name;
            return Execute(filename);
        }
    }
}
