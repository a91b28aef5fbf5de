/*
 * Tests service tasks against simulated firmware state that the Rig sets and reads by name through
 * SetWmioState and WmioState. Each test starts a service and a client for one machine name, then
 * drives them through model changes or the client's function-key calls. The results are checked in
 * firmware values, the battery model, the client popup, captured console output, or side effects
 * of started programs.
 */
using System;
using System.IO;
using System.Threading;
using TaldaDor.Common.Model;
using Xunit;

namespace TaldaDor.Tests
{
    /// <summary>
    /// Batteries, touch mode and function keys.
    /// </summary>
    public class TaskTests
    {
        [Fact]
        public void LyingFlatOnBatteryWithAnExternalPackSwapsOnceAndTheClientShowsIt()
        {
            // The original writer is kept so that the finally block can restore it.
            var console = Console.Out;
            var output = new StringWriter();
            try
            {
                using (var rig = new Rig())
                {
                    // Both packs installed (0x42), no AC, lying flat, running on the external pack.
                    rig.SetWmioState("ACStatus=66", "Battery1=80", "Battery2=20", "Accelerometer=0 0.1 0.98", "BatteryLocation=2");
                    var service = rig.StartService("PelleBex");
                    // Output is captured from this point on, and the synchronized wrapper guards
                    // writes that may come from other threads.
                    Console.SetOut(TextWriter.Synchronized(output));
                    var client = rig.StartClient("PelleBex");

                    // The service is expected to move the location from the external pack (2) to
                    // the internal one (1).
                    Assert.True(Rig.WaitFor(() => rig.WmioState("BatteryLocation") == "1"));
                    var batteries = service.RootSettings.ServerSettings.Batteries;
                    Assert.True(Rig.WaitFor(() => batteries[0].CurrentStatus == BatteryStatus.charge100));
                    Assert.Equal("Internal: 80%", batteries[0].StatusMessage);
                    Assert.Equal("External: 20%", batteries[1].StatusMessage);
                    // Read on location 2 before the swap, then reported as undefined on location 1.
                    Assert.True(Rig.WaitFor(() => batteries[1].CurrentStatus == BatteryStatus.Undefined));
                    Assert.True(Rig.WaitFor(() => client.RootSettings.ClientSettings.PopupMessage == "Battery in switch mode"));
                    Assert.True(Rig.WaitFor(() => output.ToString().Contains("Warning: Battery in switch mode")));
                    // After 2.5 seconds the location must still be 1, which shows the pack is
                    // switched once and not swapped back.
                    Thread.Sleep(2500);
                    Assert.Equal("1", rig.WmioState("BatteryLocation"));
                }
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        [Fact]
        public void CycleTouchModeKeyStepsTheFirmwareTouchMode()
        {
            using (var rig = new Rig())
            {
                var service = rig.StartService("PelleBex");
                var client = rig.StartClient("PelleBex");
                // The firmware touch mode starts at 0.
                Assert.Equal("0", rig.WmioState("TouchMode"));
                client.RootSettings.ServerSettings.Hotkeys.Fn1.KeyType = FunctionType.CycleTouchMode;
                // Waiting for the service to see the new key type ensures the press below is
                // handled as CycleTouchMode.
                Assert.True(Rig.WaitFor(() => service.RootSettings.ServerSettings.Hotkeys.Fn1.KeyType == FunctionType.CycleTouchMode));

                client.Fn1();
                // One press moves the firmware value from 0 to 1, and the service reports that
                // value as Pen. The CycleTouch flag is then expected to be cleared on both sides.
                Assert.True(Rig.WaitFor(() => rig.WmioState("TouchMode") == "1"));
                Assert.Equal(TouchMode.Pen, service.RootSettings.ServerSettings.Touch.Touch);
                Assert.True(Rig.WaitFor(() => !service.RootSettings.ServerSettings.CycleTouch && !client.RootSettings.ServerSettings.CycleTouch));
            }
        }

        [Fact]
        public void ExecuteProcessKeyStartsItsProgramWithItsArguments()
        {
            using (var rig = new Rig())
            {
                rig.StartService("BririDex");
                var client = rig.StartClient("BririDex");
                string file = Path.Combine(rig.Dir, "started");
                var key = client.RootSettings.ServerSettings.Hotkeys.Fn2_long;
                // The external touch program creates the file named in the arguments, so the
                // file's existence proves the program ran with those arguments.
                key.ExecutionPath = "touch";
                key.Arguments = file;

                client.Fn2_long();
                Assert.True(Rig.WaitFor(() => File.Exists(file)));
            }
        }

        [Fact]
        public void CameraKeySendsTheHotkeyToTheRunningCameraApp()
        {
            // PATH and DISPLAY are saved so the finally block can restore them.
            string path = Environment.GetEnvironmentVariable("PATH"), display = Environment.GetEnvironmentVariable("DISPLAY");
            using (var rig = new Rig())
            {
                // The camera app is a program of that name; xdotool records what it is asked to send.
                string camera = Path.Combine(rig.Dir, "TaldaDor.Camera"), sent = Path.Combine(rig.Dir, "sent");
                // A copy of sleep running under the camera app's name gives a live process with
                // that name, and the argument 30 keeps it running for 30 seconds.
                File.Copy("/bin/sleep", camera);
                // The fake xdotool writes the arguments it receives into the sent file.
                File.WriteAllText(Path.Combine(rig.Dir, "xdotool"), $"#!/bin/sh\necho \"$@\" > {sent}\n");
                File.SetUnixFileMode(Path.Combine(rig.Dir, "xdotool"), (UnixFileMode)0x1ED);
                var app = System.Diagnostics.Process.Start(camera, "30");
                try
                {
                    // The rig directory is put first in PATH so that the fake xdotool is found
                    // before any installed one.
                    Environment.SetEnvironmentVariable("PATH", rig.Dir + ":" + path);
                    Environment.SetEnvironmentVariable("DISPLAY", ":99");
                    rig.StartService("BririDex");
                    var client = rig.StartClient("BririDex");
                    client.RootSettings.ServerSettings.Hotkeys.Fn1.KeyType = FunctionType.TriggerCamera;

                    client.Fn1();
                    Assert.True(Rig.WaitFor(() => File.Exists(sent)));
                    // The exact key chord the service sends to the camera app.
                    Assert.Equal("key Alt_R+Control_R+Shift_R+9\n", File.ReadAllText(sent));
                }
                finally
                {
                    // The camera process is killed and the environment is restored even if an
                    // assertion fails.
                    app.Kill();
                    Environment.SetEnvironmentVariable("PATH", path);
                    Environment.SetEnvironmentVariable("DISPLAY", display);
                }
            }
        }
    }
}
