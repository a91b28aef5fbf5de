/*
 * These tests check how the service loads settings from the system store, and how the client and
 * service apply and save settings through their handshake. They also check that OS and firmware
 * version details are read when the service starts. Each test uses its own Rig, so its registry
 * and firmware state are separate.
 */
using System.Linq;
using TaldaDor.Common.Model;
using Xunit;

namespace TaldaDor.Tests
{
    /// <summary>
    /// Settings and system information come from and go to the registry.
    /// </summary>
    public class RegistryTests
    {
        [Fact]
        public void ServiceLoadsTheSystemStoreAndTheHandshakeSavesBothSides()
        {
            using (var rig = new Rig())
            {
                // The value is written before the service starts, so it must come from the store
                // at load time.
                rig.SetSystemValue(@"TaldaDorService\BarcodeSettings", "Suffix", "-S");
                var service = rig.StartService("PelleBex");
                Assert.Equal("-S", service.RootSettings.ServerSettings.BarcodeSettings.Suffix);
                // Defaults are filled in for what the store lacked.
                Assert.Equal("COM0", rig.GetSystemValue(@"TaldaDorService\BarcodeSettings", "Port"));

                var client = rig.StartClient("PelleBex");
                client.RootSettings.ServerSettings.BarcodeSettings.Prefix = "P-";
                // A null suffix is stored as an empty string, as the check on the store below
                // shows.
                client.RootSettings.ServerSettings.BarcodeSettings.Suffix = null;
                // Setting Applied starts the save handshake; the check below waits for every
                // handshake flag to clear on both sides.
                client.RootSettings.ServerSettings.Applied = true;

                Assert.True(Rig.WaitFor(() => rig.GetSystemValue(@"TaldaDorService\BarcodeSettings", "Prefix") == "P-"));
                Assert.True(Rig.WaitFor(() => rig.GetSystemValue(@"TaldaDorService\BarcodeSettings", "Suffix") == ""));
                var flags = client.RootSettings.ServerSettings;
                Assert.True(Rig.WaitFor(() => !flags.Applied && !flags.ClientSaved && !flags.ServerSaved
                    && !service.RootSettings.ServerSettings.Applied && !service.RootSettings.ServerSettings.ServerSaved));
                // The saved prefix also reaches the current user's store, not only the system
                // store.
                using (var user = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\GARVETRO\TaldaDorService\BarcodeSettings"))
                    Assert.Equal("P-", user.GetValue("Prefix"));

                // A subkey that exists already is opened for writing too.
                using (var software = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software", true))
                using (var garvetro = software.OpenOrCreate("GARVETRO"))
                    garvetro.SetValue("Saved", "True");
            }
        }

        [Fact]
        public void SystemInformationIsReadAtStart()
        {
            using (var rig = new Rig())
            {
                // The OS version is read from the OS key of the system store.
                rig.SetSystemValue("OS", "Version", "10.0.19045");
                // The firmware state file is replaced with a single line holding the EC version,
                // which the service reads at start.
                rig.SetWmioState("ECVersion=1.07");
                var settings = rig.StartService("BririDex").RootSettings.ServerSettings;
                Assert.Equal("10.0.19045", settings.OSVersion);
                Assert.Equal("1.07", settings.ECVersion);
            }
        }
    }
}
