using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace SelsaTo.Tests
{
    /// <summary>
    /// The licence stays in force: the engine's licence runtime refuses everything, so the facade
    /// reports locked. The licence dialog's paths behind the gate still keep what the user enters
    /// in the registry.
    /// </summary>
    [Collection("WinForms")]
    public class LicenseControlTests
    {
        [Fact]
        public void WithoutALicenceTheGatedFeaturesAreOffAndActivationIsRefused()
        {
            Assert.False(LicenseControl.Activate(1, "no code", out string laasMessage));
            Assert.False(LicenseControl.Activate("no key", out string legacyMessage));

            Assert.NotEqual("", laasMessage);
            Assert.NotEqual("", legacyMessage);
            Assert.False(LicenseControl.IsBasicEnabled);
            Assert.False(LicenseControl.IsCreativeEnabled);
            Assert.False(LicenseControl.IsGranularEnabled);
            Assert.False(LicenseControl.IsDeveloperEnabled);
            Assert.False(LicenseControl.IsCableSupportEnabled);
            Assert.False(LicenseControl.IsGamePadSupportEnabled);
        }

        [Fact]
        public void AStoredKeyStaysAfterAFailedDeactivationAndUnlocksNothing()
        {
            // Without any stored licence the facade holds a LaaS control.
            Assert.True(LicenseControl.IsLaasLicense);
            try
            {
                Assert.True(LicenseControl.StoreLicenseKey("not a licence"));
                Assert.Equal("not a licence", RegistryUtils.GetRegistryValue("LicenseKeyLaas"));

                Assert.False(LicenseControl.Deactivate());

                Assert.Equal("not a licence", RegistryUtils.GetRegistryValue("LicenseKeyLaas"));
                Assert.False(LicenseControl.IsBasicEnabled);
            }
            finally
            {
                RemoveStoredValue("LicenseKeyLaas");
            }
        }

        [Fact]
        public void AFloatingLicencePathIsKeptOnlyBesideItsFileAndIsClearedAgain()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            var changes = new List<LicenseControl.LicenseChangeStatus>();
            EventHandler<LicenseControl.LicenseEventArgs> onChanged = (sender, e) => changes.Add(e.ChangeStatus);
            LicenseControl.Changed += onChanged;
            try
            {
                Assert.False(LicenseControl.SetFloatingLicensePath(folder, out string _));
                Assert.Equal("", LicenseControl.GetFloatingLicensePath());

                string licenceFile = Path.Combine(folder, "floating.lfx");
                File.WriteAllText(licenceFile, "licence server");
                Assert.True(LicenseControl.SetFloatingLicensePath(licenceFile, out string _));

                Assert.Equal(folder, LicenseControl.GetFloatingLicensePath());
                Assert.Equal(LicenseControl.LicenseChangeStatus.Locked, changes.Last());
                Assert.False(LicenseControl.IsBasicEnabled);
            }
            finally
            {
                LicenseControl.Changed -= onChanged;
                RemoveStoredValue("FloatingLicensePath");
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Removes what a test stored. Under Mono a value deleted through a key opened with a
        /// trailing separator (as RegistryUtils.DeleteRegistryValue opens it) stays visible to
        /// Registry.GetValue in the same process, so the tests clean up through the key path
        /// that Registry.GetValue and SetValue use.
        /// </summary>
        private static void RemoveStoredValue(string name)
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Melnevex\DraneMex", true))
            {
                key?.DeleteValue(name, false);
            }
        }
    }
}
