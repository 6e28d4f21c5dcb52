using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.TokenAuthProvider;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The account manager over a temporary active profile. On this host the tests run as the
    /// system with no user logged on, so accounts take the pre-logon path (no bus here).
    /// </summary>
    [Collection("ActiveProfile")]
    public class AccountTests : IDisposable
    {
        private const string Display = "<Display><Show>yes</Show><AllowModify>{0}</AllowModify><DisplayText>{1}</DisplayText></Display>";

        private static readonly string CorpAccount =
            "<Account Name=\"Corp\"><Description>Corporate</Description><DisplayText>Corporate account</DisplayText><Attributes>" +
            "<Domain>" + string.Format(Display, "no", "Domain") + "<DefaultValue>CORP</DefaultValue><List><Value>CORP</Value><Value>LAB</Value></List></Domain>" +
            "<Username Type=\"static\">" + string.Format(Display, "yes", "Username") + "<DefaultValue>joe</DefaultValue></Username>" +
            "<Password Type=\"static\">" + string.Format(Display, "yes", "Password") + "<DefaultValue>{0}</DefaultValue><Cache Type=\"forever\"><AllowEditCache>yes</AllowEditCache></Cache></Password>" +
            "</Attributes></Account>";

        private static readonly string GuestAccount =
            "<Account Name=\"Guest\"><DisplayText>Guest</DisplayText><Attributes>" +
            "<Token Type=\"softtoken\">" + string.Format(Display, "yes", "Token") + "<TokenProvider>RSA</TokenProvider><Cache Type=\"byinterval\" Interval=\"30\" /></Token>" +
            "</Attributes></Account>";

        private readonly string _profile = Path.Combine(Path.GetTempPath(), "accounts-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldActive;
        private const string ProfileId = "AccountTests";

        public AccountTests()
        {
            Directory.CreateDirectory(_profile);
            WriteAccounts("Corp", string.Format(CorpAccount, "secret") + GuestAccount);
            _oldActive = ActivePath.GetActiveProfileId();
            using (var key = Registry.LocalMachine.CreateSubKey(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId)))
            {
                key.SetValue("Path", _profile);
            }
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", ProfileId);
            MultiAccountMgr.Instance.ReloadAdminAccounts();
        }

        public void Dispose()
        {
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", _oldActive ?? string.Empty);
            Registry.LocalMachine.DeleteSubKeyTree(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId), false);
            Directory.Delete(_profile, true);
            MultiAccountMgr.Instance.ReloadAdminAccounts();
        }

        private void WriteAccounts(string master, string accounts)
        {
            File.WriteAllText(Path.Combine(_profile, "Accounts.xml"),
                "<Accounts><ProfileID>1</ProfileID><MasterAccount>" + master + "</MasterAccount>" + accounts + "</Accounts>");
        }

        private static Dictionary<ENUMACCOUNTATTRIBUTE, string> AcaCredentials(string password)
        {
            return new Dictionary<ENUMACCOUNTATTRIBUTE, string>
            {
                { ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, "aca-user" },
                { ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN, "aca.example" },
                { ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, password },
                { ENUMACCOUNTATTRIBUTE.ATTR_CREDTYPE, ENUMACACREDTYPE.AUTOASSIGNED.ToString() },
                { ENUMACCOUNTATTRIBUTE.ATTR_ACTIVATIONEMAIL, "user@example.com" },
            };
        }

        [Fact]
        public void GetAccountReturnsTheProfileAccountWithItsAttributes()
        {
            MultiAccountMgr mgr = MultiAccountMgr.Instance;
            var corp = new AccountInfo();
            Assert.True(mgr.GetAccount("corp", ref corp));
            Assert.Equal("Corp", corp.m_AccountName);
            Assert.Equal(ENUMACCOUNTOWNER.ADMIN, corp.m_accountOwner);
            Assert.Equal("Corporate account", corp.m_DisplayText);

            IAccountAttribute domain = corp.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN];
            Assert.Equal("CORP", domain.Value);
            Assert.Equal(new[] { "CORP", "LAB" }, domain.AttributeValues);
            // the profile forbids changing it, but before logon the CBL dialog may edit every field
            Assert.True(domain.AllowEdit);
            Assert.Equal("joe", corp.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_USERNAME].Value);
            var password = (AttributePassword)corp.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD];
            Assert.Equal(ENUMCACHETYPE.FOREVER, password.CacheType);
            Assert.Equal("secret", password.Value);
            Assert.False(password.ShowSavePassword); // nothing is saved before logon

            // a soft token brings its passcode attribute along
            var guest = new AccountInfo();
            Assert.True(mgr.GetAccount("Guest", ref guest));
            var token = (AttributeToken)guest.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_TOKEN];
            Assert.Equal("RSA", token.TokenProvider);
            Assert.Equal(ENUMCACHETYPE.INTERVAL, token.CacheType);
            Assert.Equal(30, token.CacheInterval);
            Assert.IsType<AttributePasscode>(guest.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE]);

            // each read is a copy: changes are not kept without UpdateAccount
            domain.Value = "CHANGED";
            var again = new AccountInfo();
            mgr.GetAccount("Corp", ref again);
            Assert.Equal("CORP", again.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN].Value);
        }

        [Fact]
        public void GetAccountsListsTheProfileAccountsWithTheVpnAccountAndNamesTheMaster()
        {
            File.WriteAllText(Path.Combine(_profile, "AccountsEx.XML"),
                "<Accounts><Account Name=\"$sydeTixReservedVPNAccount$\"><DisplayText>VPN</DisplayText><Attributes /></Account></Accounts>");
            MultiAccountMgr mgr = MultiAccountMgr.Instance;
            Assert.True(mgr.ReloadAdminAccounts());

            List<string> names = mgr.GetAccounts(ENUMACCOUNTOWNER.ADMIN).Select(a => a.m_AccountName).ToList();
            Assert.Equal(new[] { "$sydeTixReservedVPNAccount$", "Corp", "Guest" }, names.OrderBy(n => n, StringComparer.Ordinal));
            Assert.Empty(mgr.GetAccounts(ENUMACCOUNTOWNER.ACA));
            Assert.Equal("Corp", mgr.GetMasterAccountName(false));
            Assert.True(mgr.IsAccountValid("$sydeTixReservedVPNAccount$"));
        }

        [Fact]
        public void ReloadTakesTheChangedSecuredProfile()
        {
            WriteAccounts("Lab", "<Account Name=\"Lab\"><DisplayText>Lab</DisplayText><Attributes /></Account>");
            string path = Path.Combine(_profile, "Accounts.xml");
            SecuredXML.Secure(path, path, SecuredXML.SecureOption.DecryptionAllowed);
            MultiAccountMgr mgr = MultiAccountMgr.Instance;

            Assert.True(mgr.ReloadAdminAccounts());
            Assert.Equal("Lab", mgr.GetMasterAccountName(true));
            var corp = new AccountInfo();
            Assert.False(mgr.GetAccount("Corp", ref corp));
            Assert.True(mgr.IsAccountValid("Lab"));
        }

        [Fact]
        public void WithoutAccountsXmlReloadFailsAndNoAccountIsFound()
        {
            File.Delete(Path.Combine(_profile, "Accounts.xml"));
            MultiAccountMgr mgr = MultiAccountMgr.Instance;

            Assert.False(mgr.ReloadAdminAccounts());
            Assert.Equal(string.Empty, mgr.GetMasterAccountName(false));
            var master = new AccountInfo();
            Assert.False(mgr.GetMasterAccount(ref master, true));
            Assert.False(mgr.UpdateAccount(new AccountInfo { m_AccountName = "Corp" }));
            Assert.False(mgr.UpdateAccount(null));
            Assert.False(mgr.CreateAccount("Mine", new Dictionary<ENUMACCOUNTATTRIBUTE, string>()));
        }

        [Fact]
        public void SavedACACredentialsStandForTheMasterAccountExceptForCBL()
        {
            MultiAccountMgr mgr = MultiAccountMgr.Instance;
            Assert.True(mgr.SaveToACAAccount(AcaCredentials("pw")));
            // kept secured in the profile, so a reload finds it again
            Assert.False(File.ReadAllText(Path.Combine(_profile, "ACAAccount.xml")).TrimStart().StartsWith("<"));
            Assert.True(mgr.ReloadAdminAccounts());

            Assert.True(mgr.HasACACredentials());
            string acaName = mgr.GetACAAccountName();
            Assert.Equal(acaName, mgr.GetMasterAccountName(true));
            Assert.Equal("Corp", mgr.GetMasterAccountName(false));
            var master = new AccountInfo();
            Assert.True(mgr.GetMasterAccount(ref master, true));
            Assert.Equal(ENUMACCOUNTOWNER.ACA, master.m_accountOwner);
            Assert.True(master.IsAssignedCredentials());
            Assert.Equal("user@example.com", master.GetActivationEmail());
            Assert.Equal("pw", master.m_AccountAttributes[ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD].Value);

            mgr.ResetACAStateForCBL();
            Assert.False(mgr.HasACACredentials());
            Assert.Equal("Corp", mgr.GetMasterAccountName(true));
            mgr.UpdateCurrentUserUtilCache("OS.MsgSessionChange.SessionLogon");
            Assert.True(mgr.HasACACredentials());
        }

        [Fact]
        public void DeletingTheACACredentialsTellsTheSubscribers()
        {
            MultiAccountMgr mgr = MultiAccountMgr.Instance;
            int lost = 0;
            mgr.SubscribeACACredentialsLostEvent(() => lost++);
            mgr.SaveToACAAccount(AcaCredentials("pw"));

            mgr.DeleteACACredentials();
            Assert.Equal(1, lost);
            Assert.False(mgr.HasACACredentials());
            Assert.Equal(string.Empty, mgr.GetACAAccountName());
            Assert.False(File.Exists(Path.Combine(_profile, "ACAAccount.xml")));
            mgr.DeleteACACredentials();
            Assert.Equal(1, lost);
        }

        [Fact]
        public void IncompleteAssignedCredentialsAreMissingAndNotImported()
        {
            MultiAccountMgr mgr = MultiAccountMgr.Instance;
            Assert.False(mgr.ImportAssignedCredentials());

            mgr.SaveToACAAccount(AcaCredentials(""));
            Assert.True(mgr.IsACACredentialsMissing());
            Assert.False(mgr.ImportAssignedCredentials());

            mgr.SaveToACAAccount(AcaCredentials("pw"));
            Assert.False(mgr.IsACACredentialsMissing());
            Assert.True(mgr.ImportAssignedCredentials());
        }

        [Fact]
        public void MigrationIsRequiredOnlyForUserCredentialsWithoutACAAccount()
        {
            MultiAccountMgr mgr = MultiAccountMgr.Instance;
            Assert.True(mgr.IsCredentialsMigrationRequired());

            mgr.SaveToACAAccount(AcaCredentials("pw"));
            Assert.False(mgr.IsCredentialsMigrationRequired());

            mgr.DeleteACACredentials();
            WriteAccounts("Corp", string.Format(CorpAccount, ""));
            mgr.ReloadAdminAccounts();
            Assert.False(mgr.IsCredentialsMigrationRequired());
        }

        [Fact]
        public void AccountPlaceholdersAreReplacedAndAnUnknownOneBlanksTheCommand()
        {
            string command = "connect /u:$$ACCT:Corp.username$$@$$ACCT:Corp.domain$$";
            MultiAccountHelper.ParseAccountInfo(ref command);
            Assert.Equal("connect /u:joe@CORP", command);
            Assert.Equal("Corp", MultiAccountHelper.GetAccountNameFromString("x $$ACCT:Corp.username$$"));

            string unknown = "connect $$ACCT:Corp.nosuchfield$$";
            MultiAccountHelper.ParseAccountInfo(ref unknown);
            Assert.Equal(string.Empty, unknown);
        }

        [Fact]
        public void ASoftTokenKeepsItsMinimumAndMaximumLength()
        {
            var token = new AttributeToken();
            token.Initialize(new Token { Type = "softtoken", MinLength = 4, MaxLength = 8 });
            Assert.Equal(4, token.MinLength);
            Assert.Equal(8, token.MaxLength);
        }

        [Fact]
        public void TokenCodesNeedASoftTokenAndAPin()
        {
            string passcode;
            var token = new AttributeToken();
            Assert.Equal(EnumTokenError.TokenProviderUnavailable, token.GetPasscode("id", out passcode));

            Assert.Equal(EnumTokenError.PinUnspecified, new TokenAssistant("", "id", "RSA").GetPasscode(out passcode));
            Assert.Equal(string.Empty, passcode);
        }
    }
}
