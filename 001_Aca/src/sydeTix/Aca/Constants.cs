/*
 * Shared constants for the activation code: a one-day retry interval in milliseconds, named result
 * strings and credential type labels.
 */
namespace sydeTix.Aca
{
    public class Constants
    {
        /// <summary>
        /// 24 × 60 × 60 × 1000 = 86,400,000 milliseconds, well within the range of int.
        /// </summary>
        public const int TWENTY_FOUR_HRS_RETRY_INTERVAL = 24 * 60 * 60 * 1000;

        /// <summary>
        /// Each result string equals its own constant name.
        /// </summary>
        public class Result
        {
            public const string Success = "Success";
            public const string NoAction = "NoAction";
            public const string EmailRequired = "EmailRequired";
            public const string AuthorizedRetryLater = "AuthorizedRetryLater";
            public const string ServerError = "ServerError";
            public const string ServiceNotEnabled = "ServiceNotEnabled";
            public const string EmailSent = "EmailSent";
            public const string InvalidEmail_CompanyNotFound = "InvalidEmail_CompanyNotFound";
            public const string ValidEmail_FavoriteProfileNotFound = "ValidEmail_FavoriteProfileNotFound";
            public const string Deactivate_UserSuspended = "Deactivate_UserSuspended";
        }

        /// <summary>
        /// As with Result, each value equals its name.
        /// </summary>
        public class CredTypes
        {
            public const string ACAMigrated = "ACAMigrated";
            public const string AutoAssigned = "AutoAssigned";
        }
    }
}
