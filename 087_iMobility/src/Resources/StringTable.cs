using System;
using sydeTix.Localizer;

namespace iMobility.Resources
{
    /// <summary>
    /// The UI's texts by SRID: the translation in the user's language (the localizer's
    /// Resources-&lt;locale&gt;.xml beside the program, resource ID = the SRID's name) where there is
    /// one, else the text the caller gives.
    /// </summary>
    public static class StringTable
    {
        /// <summary>
        /// The text for id, formatted with args when there are any.
        /// </summary>
        public static string Get(this SRID id, string defaultText, params object[] args)
        {
            string text = TryGet(id) ?? defaultText;
            return (args != null && args.Length > 0) ? string.Format(text, args) : text;
        }

        /// <summary>
        /// The translated text for id, or null when no translation has it.
        /// </summary>
        public static string TryGet(this SRID id)
        {
            string value;
            try
            {
                if (Localize.DefaultLocalizer.GetResourceByID(id.ToString(), out value) && !string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
