using System;
using System.Windows.Forms;
using System.Diagnostics;
using RunHidden;
using sydeTix.EPcmdHelper;

namespace RunHidden
{
	class Program
	{
		static int Main(string[] args)
		{
			string app = string.Empty;
			string arg = string.Empty;
			try
			{
				if (args != null && args.Length > 0)
				{
					//For backward compartibility
					//first argument is the executed command
					app = args[0];
					if (args.Length == 1)
					{
						if (args[0].ToLower().Equals("usage"))
						{
							ShowUsage();
							return 0;
						}

					}
					else if (args.Length > 1)
					{
						//start from second argument
						//this will contands arguments
						for (int i = 1; i < args.Length; i++)
						{
							// Arguments are rejoined with single spaces; those containing
							// spaces are wrapped in quotes so they stay whole.
							arg += string.Format(args[i].Contains(" ") ? " \"{0}\"" : " {0}", args[i]);
						}
					}
				}
				else
				{
					ShowUsage();
					return 0;
				}

				app = NormalizePath(app);
				if (!String.IsNullOrEmpty(arg))
				{
					arg = NormalizePath(arg);
				}

				ProcessStartInfo startInfo = new ProcessStartInfo();
				startInfo.FileName = app;
				startInfo.Arguments = arg;
				// Shell execution lets FileName be a document or a name found via the shell.
				startInfo.UseShellExecute = true;
				startInfo.CreateNoWindow = true;
				startInfo.WindowStyle = ProcessWindowStyle.Hidden;
				Process.Start(startInfo);

			}
			catch (Exception)
			{

			}
			return 0;
		}

		static string NormalizePath(string rawPath)
		{
			//expand the env value variable e.g. %programfiles%
			try
			{
				string epcmdCmdParse = @"var /parse";
				string epcmdFullCmd = epcmdCmdParse + " " + rawPath;
				string actualPath = string.Empty;
				// If the tool is absent, actualPath comes back empty and the raw path is used
				// instead, so the fallback below can still run.
				EPCmdProxy.Instance.ExecuteEPCmd(epcmdFullCmd, out actualPath);
				if (String.IsNullOrEmpty(actualPath))
					actualPath = rawPath;

				// An unchanged result that still holds "%" means the tool did not expand it, so
				// each piece between "%" signs is looked up in the environment instead.
				if (actualPath.ToLower().Equals(rawPath.ToLower()) && rawPath.Contains("%"))
				{
					//If the path is not changed normalize it
					actualPath = string.Empty;
					string[] tempPath = rawPath.Split('%');
					foreach (string temp in tempPath)
					{
						try
						{
							// Empty pieces come from adjacent or edge "%" signs; skipping them
							// drops the signs, e.g. "%TEMP%\a" splits into "", "TEMP", "\a".
							if (String.IsNullOrEmpty(temp))
								continue;

							string finalTemp = Environment.GetEnvironmentVariable(temp);
							if (String.IsNullOrEmpty(finalTemp))
							{
								// Unknown names are kept as plain text, without their "%" signs.
								actualPath += temp;
							}
							else
							{
								actualPath += finalTemp;
							}
						}
						catch (Exception)
						{
							actualPath += temp;
						}
					}
				}

				return actualPath;

			}
			catch (Exception)
			{

			}

			return string.Empty;


		}

		static void ShowUsage()
		{
			MessageBox.Show("Usage: RunHidden.exe {Application name} {Application Command line Parameters}");
		}

	}
}
