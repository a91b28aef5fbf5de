/*
 * Xunit tests that start a PelleBex or BririDex service through a Rig and check that device
 * switches reach the firmware state, read back with WmioState, or the camera log. Each test makes
 * its own Rig in a using block, acts on the service by pressing a device, changing its settings or
 * writing lines to the control port, and then asserts that Rig.WaitFor sees the expected state.
 * Device1 and Device2 are compared as two-digit hex bytes, the form the Module1 stub writes them
 * in. One test creates a video4linux folder for a camera and removes it afterwards.
 */
using System.IO;
using System.Linq;
using System.Net.Sockets;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Model;
using Xunit;

namespace TaldaDor.Tests
{
    /// <summary>
    /// Devices switched through the firmware and the camera.
    /// </summary>
    public class DeviceTests
    {
        [Fact]
        public void PressedDeviceFlipsItsFirmwareBit()
        {
            using (var rig = new Rig())
            {
                var service = rig.StartService("PelleBex");
                // The logged-off defaults: the constant slots and VerticalViewingAngle.
                Assert.True(Rig.WaitFor(() => rig.WmioState("Device1") == "C1" && rig.WmioState("Device2") == "00"));

                // Each press flips bit 0 of Device2, so two presses go from 00 to 01 and back to
                // 00.
                service.WMIO.AllDevice[IODeviceType.BarcodeLed].PressCommand.Execute(null);
                Assert.True(Rig.WaitFor(() => rig.WmioState("Device2") == "01"));
                service.WMIO.AllDevice[IODeviceType.BarcodeLed].PressCommand.Execute(null);
                Assert.True(Rig.WaitFor(() => rig.WmioState("Device2") == "00"));
            }
        }

        [Fact]
        public void ExternalRequestSwitchesADeviceAndBadLinesAreIgnored()
        {
            using (var rig = new Rig())
            {
                var service = rig.StartService("BririDex");
                // The control port is written to only after the device control service reports
                // Run.
                Assert.True(Rig.WaitFor(() => service.DeviceControlService.State == DeviceState.Run));
                using (var tcp = new TcpClient("127.0.0.1", rig.ControlPort))
                using (var writer = new StreamWriter(tcp.GetStream()) { AutoFlush = true })
                {
                    // Neither line is acted on: the first gives a value other than True and the
                    // second names no device the service knows.
                    writer.WriteLine("RFID maybe");
                    writer.WriteLine("Nothing True");
                    // A fixed pause is used because the absence of a change cannot be waited for.
                    System.Threading.Thread.Sleep(300);
                    // Only the constant slot 5 is on.
                    Assert.Equal("20", rig.WmioState("Device2"));

                    writer.WriteLine("RFID True");
                    // RFID is bit 2 of Device2: 0x20 | 0x04 gives 0x24.
                    Assert.True(Rig.WaitFor(() => rig.WmioState("Device2") == "24"));
                    // A request for the state a device already has changes nothing.
                    writer.WriteLine("RFID True");
                    System.Threading.Thread.Sleep(300);
                    Assert.Equal("24", rig.WmioState("Device2"));
                }
            }
        }

        [Fact]
        public void PelleBexFlashLightSwitchesTheFirmwareFlash()
        {
            using (var rig = new Rig())
            {
                var service = rig.StartService("PelleBex");
                // The switch is made on the settings' device list rather than on service.WMIO, and
                // the firmware Flash key must still turn On.
                service.RootSettings.ServerSettings.Devices.Single(d => d.Type == IODeviceType.Light).Pressed = true;
                Assert.True(Rig.WaitFor(() => rig.WmioState("Flash") == "On"));
            }
        }

        [Fact]
        public void BririDexFlashLightWritesTheCameraLed()
        {
            // The DirectShowLib stub lists this folder as a video input named 10.1 TPC, its name
            // file trimmed, with the path /dev/video0.
            const string camera = "/sys/class/video4linux/video0";
            Directory.CreateDirectory(camera);
            File.WriteAllText(Path.Combine(camera, "name"), "10.1 TPC\n");
            try
            {
                using (var rig = new Rig())
                {
                    var service = rig.StartService("BririDex");
                    service.WMIO.AllDevice[IODeviceType.PAUSE].Pressed = true;
                    service.WMIO.FlashLight.Pressed = true;
                    string log = Path.Combine(rig.Dir, "rvclib.log");
                    // The LED command is looked for in rvclib.log under the rig's folder.
                    Assert.True(Rig.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("66: 01 A4")));
                }
            }
            finally
            {
                // The camera folder is deleted in finally, so it is removed even when the test
                // fails.
                Directory.Delete("/sys/class/video4linux", true);
            }
        }

        [Fact]
        public void ReaderRunsWhileItsDeviceIsOnInVirtualKeyboardMode()
        {
            using (var rig = new Rig())
            {
                // The mode is stored in the system values before the service starts, so the
                // service starts in VirtualKeyboard mode.
                rig.SetSystemValue(@"TaldaDorService\BarcodeSettings", "InputReaderMode", "VirtualKeyboard");
                var service = rig.StartService("BririDex");
                var hotPoint = service.WMIO.AllDevice[IODeviceType.HOT_POINT];
                // In VirtualKeyboard mode the reader stays off while HOT_POINT is off.
                Assert.True(Rig.WaitFor(() => !service.BarcodeReader.Enabled));

                hotPoint.Pressed = true;
                Assert.True(Rig.WaitFor(() => service.BarcodeReader.Enabled));
                // Normal mode turns the reader off even with HOT_POINT on, and going back to
                // VirtualKeyboard turns it on again.
                service.RootSettings.ServerSettings.BarcodeSettings.InputReaderMode = ReaderMode.Normal;
                Assert.True(Rig.WaitFor(() => !service.BarcodeReader.Enabled));
                service.RootSettings.ServerSettings.BarcodeSettings.InputReaderMode = ReaderMode.VirtualKeyboard;
                Assert.True(Rig.WaitFor(() => service.BarcodeReader.Enabled));
                // Setting Pressed to true a second time is expected to switch HOT_POINT off, which
                // turns the reader off.
                hotPoint.Pressed = true;
                Assert.True(Rig.WaitFor(() => !service.BarcodeReader.Enabled));
            }
        }
    }
}
