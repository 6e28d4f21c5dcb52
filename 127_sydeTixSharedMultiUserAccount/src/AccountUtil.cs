/*
 * Looks up localized UI strings for account attributes, falling back from the user's locale to
 * en-US and then to a default the caller supplies. The locale and the Localize loader are each
 * held in a CachedVariable built with a five-second span. The loader reads the resource file last
 * passed to GetLocalizedResource, which is kept in the shared _resourceFile, so changing that file
 * invalidates the cached loader.
 */
using System;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.Localizer;
using sydeTix.EPcmdHelper;

namespace sydeTix.Shared.MultiUserAccount
{
    static class AccountUtil
    {
        private static readonly IAppLog _log = new AppLog("MulAcct: ", true);
        private static CachedVariable<string> _selectedLocale = new CachedVariable<string>(GetSelectedLocale, TimeSpan.FromSeconds(5));
        private static CachedVariable<Localize> _localize = new CachedVariable<Localize>(GetLocalize, TimeSpan.FromSeconds(5));
        private static string _resourceFile = string.Empty;
        
        /// <summary>
        /// Returns null when there is no active profile path, which makes GetLocalizedResource fall
        /// back to the default text.
        /// </summary>
        private static Localize GetLocalize()
        {
            Localize localize = null;
            var profilePath = ActivePath.GetActiveProfilePath();
            if (profilePath != null)
            {
                localize = string.IsNullOrEmpty(_resourceFile) ? new Localize(profilePath) :
                                                                 new Localize(profilePath, _resourceFile);
            }
            return localize;
        }

        public static string GetSelectedLocale()
        {
            string locale;
            // The locale comes back through the out parameter. Null or empty falls back to en-US,
            // so this method never returns null.
            EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.UI.GetUserLocale", out locale);

            if (!string.IsNullOrEmpty(locale))
            {
                return locale;
            }
            return "en-US";
        }

        public static string GetLocalizedResource(string resourceFile, string resourceID, string defaultText)
        {
            string text = defaultText;
            if (!string.IsNullOrEmpty(resourceID))
            {
                // Switching files discards the cached Localize, so the next Value read builds one
                // for the new file.
                if (_resourceFile != resourceFile)
                {
                    _resourceFile = resourceFile;
                    _localize.InvalidateCache();
                }
            
                var selectedLocale = _selectedLocale.Value;
                var localize = _localize.Value;
                bool success = false;

                if (localize != null)
                {
                    success = localize.GetResourceByID(selectedLocale, resourceID, out text);
                }

                // Example: if the selected locale is fr-FR and it has no entry, en-US is tried,
                // then defaultText.
                if ((!success || string.IsNullOrEmpty(text)) && localize != null)
                {
                    success = localize.GetResourceByID("en-US", resourceID, out text);
                }

                if (!success || string.IsNullOrEmpty(text))
                {
                    text = defaultText;
                }
            }
            _log.Info("Message Id: {0}    Message value: {1}", resourceID, text);
            return text;
        }
    }
}
