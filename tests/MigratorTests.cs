using System;
using System.IO;
using Microsoft.Win32;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Migrator;
using Xunit;

namespace sydeTix.Tests
{
    /// <summary>
    /// Migrator.exe's branding, as its App reads it: the active profile's UIConfig.xml gives the
    /// window's title and icon, the icon named relative to the profile.
    /// </summary>
    [Collection("ActiveProfile")]
    public class MigratorTests
    {
        [Fact]
        public void TheProfilesUIConfigBrandsTheMigratorWithAnIconFromTheProfile()
        {
            const string ProfileId = "MigratorTests";
            string profile = Path.Combine(Path.GetTempPath(), "migrator-" + Guid.NewGuid().ToString("N"));
            string oldActive = ActivePath.GetActiveProfileId();
            Directory.CreateDirectory(profile);
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId)))
                    key.SetValue("Path", profile);
                ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", ProfileId);
                File.WriteAllText(Path.Combine(profile, "brand.ico"), "");
                File.WriteAllText(Path.Combine(profile, "UIConfig.xml"),
                    "<UIConfig><ReBrand><TitleText>Acme Migration</TitleText><WindowIcon>brand.ico</WindowIcon></ReBrand></UIConfig>");

                UIConfig.Instance.LoadFromFile(Path.Combine(ActivePath.GetActiveProfilePath(), "UIConfig.xml"));
                Assert.True(UIConfig.Instance.HasRebrand);
                Assert.Equal("Acme Migration", UIConfig.Instance.ReBrand.TitleText);
                Assert.Equal(Path.Combine(profile, "brand.ico"), UIConfig.Instance.ReBrand.WindowIcon);

                // an icon the profile does not hold stays as named
                File.WriteAllText(Path.Combine(profile, "UIConfig.xml"),
                    "<UIConfig><ReBrand><WindowIcon>other.ico</WindowIcon></ReBrand></UIConfig>");
                UIConfig.Instance.LoadFromFile(Path.Combine(profile, "UIConfig.xml"));
                Assert.Equal("other.ico", UIConfig.Instance.ReBrand.WindowIcon);
                Assert.Equal(string.Empty, UIConfig.Instance.ReBrand.TitleText);
            }
            finally
            {
                ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", oldActive ?? string.Empty);
                Registry.LocalMachine.DeleteSubKeyTree(Path.Combine(Consts.LocalMachine_MobilityClientConfigRegistryPath, ProfileId), false);
                Directory.Delete(profile, true);
            }
        }
    }
}
