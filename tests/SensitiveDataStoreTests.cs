using System;
using sydeTix.EngineDefinitions;
using sydeTix.SensitiveDataStore;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The login strings made from an account (SPAP credential formats) and the unique session
    /// id kept in SPAP.xml. iSEEL encryption is ip_spap.dll's, which is not here.
    /// </summary>
    public class SensitiveDataStoreTests
    {
        private static AuthenticationInfo Account(string domain = "corp.example")
        {
            return new AuthenticationInfo
            {
                Username = "alice", Password = "s3cret", Domain = domain, ContainsDomain = domain != null, Prefix = "CP/"
            };
        }

        [Fact]
        public void TheLoginCarriesTheRoutingPrefixTheSessionIdAndTheAccountInItsFormat()
        {
            USID.Instance.IncrementDialerCounter();
            string counter = USID.Instance.GetDialerCounter();
            USID.Instance.IncrementDialerCounter();
            Assert.Equal(long.Parse(counter) + 1, long.Parse(USID.Instance.GetDialerCounter()));

            AuthenticationInfo auth = Account();
            Assert.True(new LoginFormat().GetLoginFormat("ROAM/", "#s", false, true, null, ref auth));
            string usid = USID.Instance.GetCurrentSessionID();
            Assert.Equal(USID.Instance.GetDialerId() + USID.Instance.GetDialerCounter() + "0", usid);
            Assert.Equal("ROAM/" + usid + "/CP/alice@corp.example#s", auth.FormattedUsername);
            Assert.Equal("s3cret", auth.FormattedPassword);
        }

        [Fact]
        public void TheNetworksFormatWinsAndAMissingDomainLeavesTheFormat()
        {
            AuthenticationInfo auth = Account();
            auth.AuthFormat = "%u";
            Assert.True(new LoginFormat().GetLoginFormat(null, null, false, false, "%d\\%u", ref auth));
            Assert.Equal("corp.example\\alice", auth.FormattedUsername);

            auth = Account(null);
            Assert.True(new LoginFormat().GetLoginFormat(null, null, false, false, null, ref auth));
            Assert.Equal("CP/alice", auth.FormattedUsername);

            auth = Account();
            auth.Password = "";
            Assert.False(new LoginFormat().GetLoginFormat(null, null, false, false, null, ref auth));
            auth = Account();
            auth.Username = "";
            Assert.False(new LoginFormat().GetLoginFormat(null, null, false, false, null, ref auth));
        }

        [Fact]
        public void AniSEELLoginFailsWithoutTheSecurePapLibrary()
        {
            AuthenticationInfo auth = Account();
            Assert.False(new LoginFormat().GetLoginFormat("ROAM/", null, true, true, null, ref auth));
            Assert.Null(auth.FormattedUsername);
        }
    }
}
