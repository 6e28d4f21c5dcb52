/*
 * Holds eight general option values in a struct, so each assignment or argument pass copies every
 * field and no state is shared.
 */
using sydeTix.Logger;

namespace iMobility.Model
{
    struct GeneralSettings
    {
        public bool IsMinimizeOnConnect;
        public bool IsDisplayToast;
        public bool UseBackgroundTransparency;
        public double BackgroundOpacity;
        public string SelectedLanguage;
        public bool IsShowAppLaunchPad;
        public bool IsShowAppLaunchpadEnabled;
        public bool IsClientStartupManagedByUser;
    }
}
