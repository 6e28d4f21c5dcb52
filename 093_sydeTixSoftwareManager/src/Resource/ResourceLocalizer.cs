using System;
using System.Collections.Generic;
using System.IO;
using sydeTix.Localizer;

namespace sydeTix.SoftwareManager.Resource
{
    /// <summary>
    /// The software manager's messages, by id, in "Resources-&lt;locale&gt;.xml" beside the plug-in.
    /// </summary>
    public enum TextIds
    {
        SuMsgTitle,
        UpdateIsInitiated,
        DoYouLikeToDownloadAndInstallUpdate,
        SoftwareUpdateAccepted,
        RunningInBackground,
        SoftwareUpdateStopped,
        SoftwareUpdateStoppedWithNoChange,
        UpdateDownloadFailed,
        DownloadFinished,
        ReadyToInstallDoYouLikeToInstallNow,
        ClientHasBeenUpdated,
        SoftwareUpdateCompleted,
        SoftwareUpdateFailed,
    }

    /// <summary>
    /// Reads the messages in the user's locale (as the UI reports it), falling back to en-US.
    /// </summary>
    internal class ResourceLocalizer
    {
        private const string DefaultLocale = "en-US";
        private readonly Localize Localizer;

        public ResourceLocalizer(string resourceDirectory)
        {
            Localizer = new Localize(resourceDirectory);
        }

        /// <summary>
        /// Every message must be in the en-US file, the fallback of every locale.
        /// </summary>
        /// <exception cref="InvalidDataException">The file is missing or lacks a message.</exception>
        public void VerifyAllResource()
        {
            Dictionary<string, string> messages;
            if (!Localizer.ReadLocaleMessages(DefaultLocale, out messages))
                throw new InvalidDataException("Software manager resources cannot be read, locale: " + DefaultLocale);

            foreach (TextIds id in Enum.GetValues(typeof(TextIds)))
            {
                if (!messages.ContainsKey(id.ToString()))
                    throw new InvalidDataException("Software manager resource is missing, id: " + id + ", locale: " + DefaultLocale);
            }
        }

        public string GetTextByID(TextIds id)
        {
            string text;
            if (Localizer.GetResourceByID(EPCmdProxy.Instance.GetCultureName(), id.ToString(), out text))
                return text;
            Localizer.GetResourceByID(DefaultLocale, id.ToString(), out text);
            return text;
        }
    }
}
