using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace sydeTix.JunosPulseVPN
{
    public class CommandGenerator
    {
        /// <summary>
        /// Create the Command Line parameters depening on whether connection parameter 'Authentication by Certificate' is selected or not
        /// If  'Authentication by Certificate' is true then -cert parameter will be appended to the command line arguments for Junos Pulse Connect
        /// else Username password will be used for connection
        /// </summary>
        /// <param name="connectionParams">Connection parameters passed by the VPN assitant from the Server EMP Profile</param>
        /// <returns>Returns a string to be appended as command line arguments to Connect Junos Pulse</returns>
        public static string CreateCommandLine(Dictionary<string, string> connectionParams)
        {
            string cmdParams = string.Empty;
            string username = string.Empty;
            string password = string.Empty;
            string realm = string.Empty;
            string destSelected = string.Empty;
            string urlTranslated = string.Empty;

            //AuthByCertificate is already being checked at the connect function, hence need not test here again

            /* Get Gateway - URL */
            connectionParams.TryGetValue("SelectedDestination", out destSelected);

            urlTranslated = DatFileParser.TranslateProfileNameToURL(destSelected);

            connectionParams.TryGetValue("UserName", out username);

            connectionParams.TryGetValue("UserPassword", out password);

            connectionParams.TryGetValue("Realm", out realm);

            // Produces -url "u" -u "n" -p "p" -r "r"; each value is escaped so that quotes and
            // backslashes stay inside their own argument.
            cmdParams = JunosPulseConstants.URLParam + JunosPulseConstants.StartDoubleQuote
                + EscapeArgument(urlTranslated) + JunosPulseConstants.EndDoubleQuote + JunosPulseConstants.UserParam
                + JunosPulseConstants.StartDoubleQuote + EscapeArgument(username) + JunosPulseConstants.EndDoubleQuote
                + JunosPulseConstants.PwdParam + JunosPulseConstants.StartDoubleQuote + EscapeArgument(password)
                + JunosPulseConstants.EndDoubleQuote + JunosPulseConstants.RealmParam + JunosPulseConstants.StartDoubleQuote + EscapeArgument(realm)
                + JunosPulseConstants.EndDoubleQuote;

            return cmdParams;
        }

        /// <summary>
        /// Escapes a value so that it stays a single argument when placed between double quotes on a command line.
        /// </summary>
        /// <param name="value">Value to escape</param>
        /// <returns>Returns the escaped value</returns>
        public static string EscapeArgument(string value)
        {
            // Null and empty values are returned unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder();
            int backslashes = 0;

            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Backslashes before a quote are doubled and one more escapes the quote: a\"b
                // becomes a\\\"b.
                if (ch == '"')
                {
                    escaped.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    escaped.Append('\\', backslashes);
                }

                escaped.Append(ch);
                backslashes = 0;
            }

            // Trailing backslashes are doubled so that the closing quote added by the caller still
            // ends the argument: c:\ becomes c:\\.
            escaped.Append('\\', backslashes * 2);
            return escaped.ToString();
        }
    }
}
