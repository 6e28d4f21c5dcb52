namespace sydeTix.AccountManager
{
    /// <summary>
    /// Texts the AccountManager plug-in answers with.
    /// </summary>
    internal static class AccountManagerResources
    {
        internal const string GetInfo =
            "AccountManager plug-in\r\n" +
            "usage:\r\n" +
            " SetUserCredential /t:<account> [/u:<user name>] [/d:<domain>] [/p:<password>]\r\n" +
            " Sets the credentials of the account named <account>; a value with spaces is quoted, e.g. /u:\"joe smith\".\r\n";
    }
}
