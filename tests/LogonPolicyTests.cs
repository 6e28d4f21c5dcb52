using System;
using System.Collections;
using System.IO;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.LogonPolicy;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The logon policy that LogonProcessor.exe runs: its LogonPolicy.xml in the active profile,
    /// the logon script kinds and the password expiry count. The domain (Active Directory) is
    /// Windows', so the directory answers come from a test double here.
    /// </summary>
    [Collection("ActiveProfile")]
    public class LogonPolicyTests : IDisposable
    {
        private readonly TempActiveProfile _active = new TempActiveProfile("LogonPolicyTest");
        private readonly AppLog _log = new AppLog("LPT: ");

        public void Dispose()
        {
            _active.Dispose();
        }

        private string Script(string name)
        {
            string path = Path.Combine(_active.Folder, name);
            File.WriteAllText(path, "echo logged on\r\n");
            return path;
        }

        [Fact]
        public void TheLogonPolicyIsReadFromTheActiveProfile()
        {
            var policy = new LogonPolicyImpl(_log);
            Assert.False(policy.Initialize());

            File.WriteAllText(Path.Combine(_active.Folder, "LogonPolicy.xml"),
                "<LogonPolicy><PasswordExpiration Enabled=\"true\"><NotifyDays>14</NotifyDays></PasswordExpiration>" +
                "<LogonScript Enabled=\"true\"><PreferredMedia><MediaType>WiFi</MediaType><MediaType> Ethernet</MediaType></PreferredMedia>" +
                "<ScriptType>alternate</ScriptType><AlternatePath>" + Script("logon.bat") + "</AlternatePath></LogonScript>" +
                "<GPUpdate Enabled=\"false\" /><ProfileID>42</ProfileID></LogonPolicy>");
            var config = new LogonPolicyConfig(_log);
            Assert.True(config.LoadConfiguration());
            Assert.Equal(14u, config.ConfigurationData.PasswordExpiration.NotifyDays);
            Assert.Equal(new[] { "WiFi", " Ethernet" }, config.ConfigurationData.LogonScriptData.PreferredMediaList.ToArray());
            Assert.False(config.ConfigurationData.GPUpdate.Enabled);
            Assert.Equal(42, config.ConfigurationData.ProfileID);

            Assert.True(policy.Initialize());
        }

        [Fact]
        public void AScriptIsStartedOnlyWhenItsFileIsThere()
        {
            // A batch script is handed to Windows' command processor, which is not here; only a
            // missing file is refused before that
            var engine = new ScriptEngine(_log);
            Assert.True(new AlternateScriptImpl(_log, Script("logon.bat")).Execute());
            Assert.True(engine.Execute(new ArrayList { new ScriptInfo { Path = _active.Folder + "/", Name = "logon.bat" } }));
            Assert.False(engine.Execute(Path.Combine(_active.Folder, "missing.cmd")));
        }

        private class Directory_ : IADHelper
        {
            public long Expires, LastChange, MaxAge;
            public bool IsDomainAvailable { get { return true; } }
            public string CurrentDomainName { get { return "corp.example"; } }
            public long IsPasswordExpires { get { return Expires; } }
            public bool IsUserExists { get { return true; } }
            public long UserLastPasswordChange { get { return LastChange; } }
            public long DomainPasswordAge { get { return MaxAge; } }
            public string UserScriptName { get { return string.Empty; } }
            public ArrayList EnumeratePolicyLinks() { return new ArrayList(); }
            public void GetGPOAttrib(string gpoPath, ref string name, ref string flag) { }
        }

        [Fact]
        public void ThePasswordExpiresTheDomainsMaximumAgeAfterItsLastChange()
        {
            // The domain keeps the maximum age as negative ticks and the last change as a FILETIME
            var domain = new Directory_
            {
                MaxAge = -TimeSpan.FromDays(42).Ticks,
                LastChange = DateTime.Now.AddDays(-40).AddHours(12).ToFileTime()
            };
            int days;
            Assert.True(new PasswordExpireImpl(_log, domain).GetPasswordRemainingDays(out days));
            Assert.Equal(2, days);

            domain.LastChange = DateTime.Now.AddDays(-43).ToFileTime();
            Assert.True(new PasswordExpireImpl(_log, domain).GetPasswordRemainingDays(out days));
            Assert.Equal(-1, days);

            domain.Expires = 1;
            Assert.False(new PasswordExpireImpl(_log, domain).GetPasswordRemainingDays(out days));
            domain.Expires = -1;
            Assert.False(new PasswordExpireImpl(_log, domain).GetPasswordRemainingDays(out days));
            domain.Expires = 0;
            domain.MaxAge = 0;
            Assert.False(new PasswordExpireImpl(_log, domain).GetPasswordRemainingDays(out days));
        }
    }
}
