/*
 * Numeric control types, read from the first comma-separated field of an INI control line and
 * stored in HtmlCtrlConfig.ctrlType.
 */
using System.Collections.Generic;

namespace sydeTix.WebAuthConfigDefs
{
    public abstract class HtmlCtrlSydetixType
    {
        /* List of predefined control types*/
        public const int unknown = 0;
        public const int submitButton = 1;
        public const int href = 2;
        public const int url = 3;
        public const int scriptButton = 4;
        public const int submitButtonNoName = 5;
        public const int checkbox = 6;
        public const int radio = 7;
        /// <summary>
        /// Values 8 to 10 are not assigned here.
        /// </summary>
        public const int editbox = 11;
        public const int combobox = 12;
    }
}
