/*
 * Tests that a service and a client, started through a shared Rig under one machine name, keep one
 * settings model in step. Each test builds its own Rig in a using block, so the rig is disposed
 * when the test ends. The checks cover the client receiving the service's model and NameID, edits
 * travelling in both directions, the client closing when the service is released, and the client
 * culture following the service's Language setting.
 */
using System.Globalization;
using System.Linq;
using TaldaDor.Common.Model;
using Xunit;

namespace TaldaDor.Tests
{
    /// <summary>
    /// The service and its client share one settings model.
    /// </summary>
    public class ServiceClientTests
    {
        [Fact]
        public void ClientGetsTheModelAndChangesTravelBothWays()
        {
            using (var rig = new Rig())
            {
                var service = rig.StartService("PelleBex");
                bool appliedSeen = false;
                // The flag is combined with |= so that later events cannot clear it once it is
                // set. It turns true only when the event names Applied and the service's value is
                // true at that moment.
                service.RootSettings.ServerSettings.PropertyChanged += (s, e) => appliedSeen |= e.PropertyName == "Applied" && service.RootSettings.ServerSettings.Applied;
                string nameID = null;
                var client = rig.CreateClient("PelleBex");
                // The handler is attached before Init, so a model delivered while Init runs is
                // still seen.
                client.Client.MainModelChanged += (s, e) => nameID = e.RootSettings.NameID;
                client.Init();

                Assert.True(Rig.WaitFor(() => nameID != null));
                Assert.Equal("PelleBex Server", nameID);
                client.RootSettings.ServerSettings.Applied = true;
                Assert.True(Rig.WaitFor(() => appliedSeen));
                service.RootSettings.ServerSettings.BarcodeSettings.Prefix = "from service";
                Assert.True(Rig.WaitFor(() => client.RootSettings.ServerSettings.BarcodeSettings.Prefix == "from service"));
                // Single throws unless there is exactly one device. The test sets Pressed on the
                // service side and expects the client to see Enabled.
                service.RootSettings.ServerSettings.Devices.Single().Pressed = true;
                Assert.True(Rig.WaitFor(() => client.RootSettings.ServerSettings.Devices.Single().Enabled));
            }
        }

        [Fact]
        public void StoppingTheServiceClosesTheClient()
        {
            using (var rig = new Rig())
            {
                rig.StartService("BririDex");
                bool closing = false;
                rig.StartClient("BririDex").OnMachineClosing += (s, e) => closing = true;

                // The service is released directly here, and its Rig property is cleared, so that
                // the client's OnMachineClosing event can be observed.
                rig.Service.Release();
                rig.Service = null;
                Assert.True(Rig.WaitFor(() => closing));
            }
        }

        [Fact]
        public void ClientCultureFollowsTheServiceLanguage()
        {
            try
            {
                using (var rig = new Rig())
                {
                    // Language is written to the system value before the service starts.
                    rig.SetSystemValue(@"TaldaDorService\ServiceServerSettings", "Language", "hu-HU");
                    rig.StartService("PelleBex");
                    rig.StartClient("PelleBex");
                    Assert.Equal("hu-HU", CultureInfo.DefaultThreadCurrentCulture.Name);
                }
            }
            finally
            {
                // The default cultures are process-wide, so they are reset even when an assertion
                // fails, which keeps the culture from reaching other tests.
                CultureInfo.DefaultThreadCurrentCulture = null;
                CultureInfo.DefaultThreadCurrentUICulture = null;
            }
        }
    }
}
