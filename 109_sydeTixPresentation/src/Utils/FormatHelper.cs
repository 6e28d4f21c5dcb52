/*
 * Two string helpers: one turns arbitrary text into an identifier-like name, the other splits a
 * CamelCase word with spaces.
 */
using System;
using System.Text;

namespace sydeTix.Presentation.Utils {
    public static class FormatHelper {
        /// <summary>
        /// Keeps letters, digits and underscores, turns whitespace into '_', drops every other
        /// character, and adds a leading '_' when the text starts with a digit. Null, or text with
        /// nothing kept, gives "_". For example "2 pay-day" becomes "_2_payday".
        /// </summary>
        public static string ConvertToName(string param) {
            var ret = new StringBuilder();
            if(param != null) {
                if(param.Length > 0 && char.IsDigit(param[0])) ret.Append('_');
                foreach(var c in param) {
                    if(c == '_' || char.IsLetterOrDigit(c)) ret.Append(c);
                    else if(char.IsWhiteSpace(c)) ret.Append('_');
                }
            }
            return ret.Length == 0 ? "_" : ret.ToString();
        }
        /// <summary>
        /// Inserts a space before a capital unless the capitals on both sides are also capitals;
        /// the first and last characters are never tested. For example "MyURLValue" becomes "My URL
        /// Value", and i++ skips the letter that moved right.
        /// </summary>
        public static string ConvertToTitle(string param) {
            var title = new StringBuilder(param);
            for(var i = 1;i < title.Length - 1;i++) {
                if(char.IsUpper(title[i])) {
                    if(!char.IsUpper(title[i + 1]) || !char.IsUpper(title[i - 1])) {
                        title.Insert(i++, ' ');
                    }
                }
            }
            return title.ToString();
        }
    }
}
