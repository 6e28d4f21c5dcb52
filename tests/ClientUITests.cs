using System;
using System.Collections.Generic;
using System.IO;
using iMobility.Brokers;
using iMobility.Resources;
using iMobility.Util;
using sydeTix.galroLor;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// The parts of the main client (iMobility.exe) that run without WPF: the activation e-mail
    /// check, the mobile network's cause-code texts, the string table's fallback, the icon
    /// cache's file comparison and the proxy exceptions' way back to the engine.
    /// </summary>
    public class ClientUITests
    {
        [Fact]
        public void TheActivationFormTakesOnlyAnAddressWithADomain()
        {
            Assert.True(EmailValidator.IsEmailValid("user@example.com"));
            Assert.False(EmailValidator.IsEmailValid("user@localhost"));
            Assert.False(EmailValidator.IsEmailValid("user example.com"));
            Assert.False(EmailValidator.IsEmailValid(null));
        }

        [Fact]
        public void ACauseCodeIsFoundByCategoryAndCodeAndFallsBackToItsText()
        {
            CauseCodeMapping3GPP.SRIDCauseCodeMap map;
            Assert.True(CauseCodeMapping3GPP.CauseCodeToMessageTable.TryGetValue("101+2", out map));
            Assert.Equal(SRID.CauseCode_101_2, map.SRID);
            Assert.False(CauseCodeMapping3GPP.CauseCodeToMessageTable.ContainsKey("101+999"));
            // No translation ships, so the local text is absent and the table's text is used.
            Assert.Null(CauseCodeMapping3GPP.LocalCauseCodeMapping3GPP.CauseCodeToMessage("101", "2"));
            Assert.Equal(map.CauseCode, StringTable.Get(map.SRID, map.CauseCode));
        }

        [Fact]
        public void AStringWithoutTranslationIsTheCallersTextFormatted()
        {
            Assert.Null(SRID.Conn_Msg_Connecting.TryGet());
            Assert.Equal("Connecting to Home...", SRID.Conn_Msg_Connecting.Get("Connecting to {0}...", "Home"));
        }

        [Fact]
        public void AProxysExceptionsGoBackToTheEngineAsTheyCame()
        {
            var broker = new UserNtwkProfileBroker();
            var proxy = broker.Convert(new sydeTix.ClientDefinitions.CProxySetting { Exceptions = new List<string> { "*.local", "10.0.0.1" } });
            Assert.Equal(new[] { "*.local", "10.0.0.1" }, broker.Convert(proxy).Exceptions);
        }

        [Fact]
        public void AUsageLimitStaysUnchangedWhileItIsOnlyValidated()
        {
            // The constructor switches to All validation; the broker then clears IsDirty after
            // loading, as here, and a binding asks for the error.
            var item = new iMobility.Model.UsageLimitItem();
            Assert.False(item.IsDirty);
            item.UsageDataSource = sydeTix.Constants.EnumUsageDataSource.Unknown;
            item.LimitPerMonth = 5;
            item.IsDirty = false;
            Assert.Equal(item.NETWORKNAMES_MISSING, item["IsMissingNetworkName"]);
            Assert.False(item.IsDirty);
        }

        [Fact]
        public void AnIconIsCopiedAgainOnlyWhenItsBytesDiffer()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ClientUITests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string a = Path.Combine(dir, "a.ico"), b = Path.Combine(dir, "b.ico");
                File.WriteAllBytes(a, new byte[] { 1, 2, 3 });
                File.WriteAllBytes(b, new byte[] { 1, 2, 3 });
                Assert.True(FileUtilities.FileCompare(a, b));
                File.WriteAllBytes(b, new byte[] { 1, 2, 4 });
                Assert.False(FileUtilities.FileCompare(a, b));
                Assert.False(FileUtilities.FileCompare(a, Path.Combine(dir, "missing.ico")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
