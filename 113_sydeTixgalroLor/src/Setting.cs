using System;
using System.Collections.Generic;
using sydeTix.galroLor;

namespace sydeTix.SystemSettingsHelper
{
    /// <summary>
    /// One system setting given as command-line options: "/proxy:&lt;server&gt;" (with
    /// "/exceptions:&lt;bypass list&gt;", "/autoconfigurl:&lt;script url&gt;" and
    /// "/autodetect:true|false") sets the user's proxy, and "/proxy:" alone clears it;
    /// "/printer:&lt;path&gt;" makes that printer the default.
    /// </summary>
    public class Setting
    {
        /// <exception cref="ArgumentException">The text names no setting or cannot be parsed.</exception>
        /// <exception cref="InvalidOperationException">The setting could not be applied.</exception>
        public void Set(string parameter)
        {
            var args = new List<string>();
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            CommandLineParser.ParseToDictionary(parameter, ref args, ref options, false);

            string value;
            bool applied;
            if (options.TryGetValue("proxy", out value))
            {
                string exceptions, autoConfigUrl, autoDetect;
                options.TryGetValue("exceptions", out exceptions);
                options.TryGetValue("autoconfigurl", out autoConfigUrl);
                options.TryGetValue("autodetect", out autoDetect);
                applied = ProxySettingsServices.SetGlobalProxySettings(value, exceptions, autoConfigUrl,
                    string.Equals(autoDetect, Boolean.TrueString, StringComparison.OrdinalIgnoreCase));
            }
            else if (options.TryGetValue("printer", out value) && !string.IsNullOrEmpty(value))
            {
                applied = PrinterServices.AssignDefaultPrinter(value);
            }
            else
            {
                throw new ArgumentException("No system setting named: " + parameter);
            }

            if (!applied)
            {
                throw new InvalidOperationException("The system setting was not applied: " + parameter);
            }
        }
    }
}
