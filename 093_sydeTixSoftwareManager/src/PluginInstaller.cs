using System;
using System.Xml.Serialization;
using System.IO;
using sydeTix.Bus.Config;
using sydeTix.SoftwareManager.Config;

namespace sydeTix.SoftwareManager
{
    class PluginInstaller
    {
        private const string PLUGIN_MANIFEST_FILENAME = "plugin.xml";
        private const int MaxRunCLITimeout = 10 * 60 * 1000; //unit: ms

        private static string GetpluginsDir(string om_directory)
        {
            return Path.Combine(om_directory, @"omsi\Plug-ins");
        }

        /// <summary>
        /// Install all plugins in specified directory, sorted by directory name
        /// </summary>
        /// <param name="om_directory"></param>
        /// <returns></returns>
        public static int InstallAllPlugins(string om_directory)
        {
            string pluginsDir = GetpluginsDir(om_directory);

            Utils.DebugLog("Installing all plugins, dir: " + pluginsDir);
            int ret = ActOnAllPlugins(true, pluginsDir);
            Utils.DebugLog("all plugin installation completed, ret: " + ret);
            return ret;
        }

        /// <summary>
        /// Uninstall all plugins in specified directory
        /// </summary>
        /// <param name="om_directory"></param>
        /// <returns></returns>
        public static int UninstallAllPlugins(string om_directory)
        {
            string pluginsDir = GetpluginsDir(om_directory);
            Utils.DebugLog("Uninstalling all plugins, dir: " + pluginsDir);
            int ret = ActOnAllPlugins(false, pluginsDir);
            Utils.DebugLog("all plugin uninstallation completed, ret: " + ret);
            return ret;
        }

        /// <summary>
        /// Install if "install = true", Uninstall if "install = false"
        /// </summary>
        /// <param name="install"></param>
        /// <param name="pluginsDir"></param>
        /// <returns></returns>
        private static int ActOnAllPlugins(bool install, string pluginsDir)
        {
            int result = 0;

            // each dir contains one plugin, no recursion is required
            string[] dirs = Directory.GetDirectories(pluginsDir);
            // Sorting by directory name gives a fixed order for installing and uninstalling, so
            // plug-ins can control their order through their folder names.
            Array.Sort(dirs);
            foreach (var dir in dirs)
            {
                int retval;
                try
                {
                    // A failing plug-in, including an exception, does not stop the others. It only
                    // records -1 if it is the first failure.
                    retval = ActOnPlugin(install, dir);
                }
                catch (Exception ex)
                {
                    Utils.DebugLog("Plugin action failed, install: " + install + ", dir: " + dir);
                    Utils.DebugLog(ex.ToString());
                    retval = -1;
                }

                //if error already happened, do not overwrite it
                if (retval != 0 && result == 0)
                {
                    result = retval;
                }
            }
            return result;
        }

        /// <summary>
        /// Install or uninstall a plugin
        /// </summary>
        /// <param name="install"></param>
        /// <param name="pluginDir"></param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"></exception>
        private static int ActOnPlugin(bool install, string pluginDir)
        {
            string manifestFile = Path.Combine(pluginDir, PLUGIN_MANIFEST_FILENAME);
            // A directory without a manifest is not treated as a plug-in and counts as success.
            if (!File.Exists(manifestFile))
            {
                Utils.DebugLog("no plugin.xml, skip it");
                return 0;
            }

            Utils.DebugLog(String.Format("Read plugin: {0}", pluginDir));
            Plugin p;

            using (TextReader reader = new StreamReader(manifestFile))
            {
                XmlSerializer s = new XmlSerializer(typeof(Plugin));
                p = (Plugin)s.Deserialize(reader);
            }

            //choose appropriate tag
            String[] tags = install ? p.Install : p.Uninstall;
            if (tags == null || tags.Length == 0)
            {
                Utils.DebugLog("no tag, skip it. ");
                return 0;
            }

            int result = 0;
            //process each tag in order
            foreach (var cli in tags)
            {
                int timeout = MaxRunCLITimeout;
                try
                {
                    string new_cli = cli;
                    RunCLIContext context = RunCLIContext.System;
                    Utils.DebugLog("Run CLI, context: " + context + ", cli: " + new_cli);
                    int retval = sydeTix.SoftwareManager.CLIUtil.ExecuteCLI(new_cli, context, timeout, pluginDir);
                    Utils.DebugLog("CLI completed, cli: " + new_cli + ", return: " + retval);

                    //if error already happened, do not overwrite it
                    if (retval != 0 && result == 0)
                    {
                        result = retval;
                    }
                }
                catch (Exception ex)
                {
                    // An exception from a command is logged and records -1 if it is the first
                    // failure, so it makes the plug-in fail.
                    Utils.DebugLog(ex.ToString());
                    if (result == 0)
                    {
                        result = -1;
                    }
                }

            }
            return result;
        }
    }
}
