/*
 * Runs logon scripts chosen by file extension. The list overload builds each path from a
 * ScriptInfo and passes it to the single-file overload. That overload checks that the file exists,
 * reads its extension, and hands .bat or .cmd files to BatchScript and .vbs files to VBScript,
 * passing the engine's log to each.
 */
using System;
using System.IO;

using sydeTix;
using sydeTix.Logger;
using System.Collections;

namespace sydeTix.LogonPolicy
{
    internal class ScriptEngine : IScriptEngine
    {
        private IAppLog _log;
        public ScriptEngine(IAppLog log)
        {
			_log = log;
        }

		public bool Execute(ArrayList list)
		{
			for(int i = 0;i < list.Count;i++)
			{
				ScriptInfo scriptInfo = list[i] as ScriptInfo;
				// Path and Name are joined with no separator, so Path must end with one, e.g.
				// "C:\s\" + "a.vbs".
				string scriptPath = scriptInfo.Path + scriptInfo.Name;
				Execute(scriptPath);
			}
			return true;
		}

        public bool Execute(string filename)
        {
			IRunScript iScript = null;

			if (!File.Exists(filename))
			{
				_log.Error("Script is  not available in path {0}", filename);
				return false;
			}

			// Only a missing file returns false; unsupported types, and the result of the runner
			// itself, still return true.
			Consts.ScriptExtn scriptType = GetType(filename);
			switch (scriptType)
			{
				case Consts.ScriptExtn.BAT:
				case Consts.ScriptExtn.CMD:
					iScript = new BatchScript(_log);
					iScript.Execute(filename);
					break;
				case Consts.ScriptExtn.VBS:
					iScript = new VBScript(_log);
					iScript.Execute(filename);
					break;
				case Consts.ScriptExtn.NotSupported:
					_log.Info("Configured script is not supported: {0}", filename);
					break;
			}
			return true;
        }

        private Consts.ScriptExtn GetType(string script)
        {
            // Only the last three characters count, compared case-insensitively, so "Run.VBS"
            // gives VBS and "x.ps1" gives NotSupported; a name under three characters makes
            // Substring throw.
            string extn = script.Substring(script.Length - 3, 3);

			if (extn.Equals(Consts.ScriptExtn.VBS.ToString(), StringComparison.OrdinalIgnoreCase))
				return Consts.ScriptExtn.VBS;
			else if (extn.Equals(Consts.ScriptExtn.BAT.ToString(), StringComparison.OrdinalIgnoreCase))
			       return Consts.ScriptExtn.BAT;
			else if (extn.Equals(Consts.ScriptExtn.CMD.ToString(), StringComparison.OrdinalIgnoreCase))
			      return Consts.ScriptExtn.CMD;
			else
				return Consts.ScriptExtn.NotSupported;
        }
    }
}
