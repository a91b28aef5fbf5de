/*
 * Rig starts a service and a client of one model the way the start programs do. It points the
 * registry, the firmware state file and the camera log at a fresh temporary folder, and gives the
 * client the service's port. Pty makes a pair of linked pseudo-terminals with socat, so device
 * code opens a /dev/ttyUSB path while the test plays the device on the other end. The assembly
 * attribute turns off parallel tests, since environment variables, registry roots and port names
 * are shared by the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BririDex;
using Microsoft.Win32;
using PelleBex;
using TaldaDor.Common.Machine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaldaDor.Tests
{
    /// <summary>
    /// A service and a client of one model, built and started as the start programs do, each run
    /// with its own registry, firmware state and ports.
    /// </summary>
    public sealed class Rig : IDisposable
    {
        /// <summary>
        /// A new GUID per Rig keeps each rig's registry and state files apart from other runs.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "taldador-" + Guid.NewGuid().ToString("N"));
        public ServerMachineBase Service;
        public ClientMachineBase Client;
        /// <summary>
        /// The service server listens here and the client connects here, so both sides must use the
        /// same port.
        /// </summary>
        private readonly int _port = FreePort();
        public readonly int ControlPort = FreePort();

        public Rig()
        {
            Directory.CreateDirectory(Dir);
            // The environment variables point the registry and firmware state at files inside this
            // rig's folder.
            Environment.SetEnvironmentVariable("REGISTRY_ROOT", Path.Combine(Dir, "registry"));
            Environment.SetEnvironmentVariable("WMIO_STATE", Path.Combine(Dir, "wmio.state"));
            // The camera library stand-in is native code: it reads the process environment.
            setenv("RVCLIB_LOG", Path.Combine(Dir, "rvclib.log"), 1);
        }

        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        public static int FreePort()
        {
            // Binding to port 0 lets the OS choose a free port; the listener is stopped at once,
            // so only the number is kept.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                if (condition())
                    return true;
                Thread.Sleep(20);
            }
            // One last check after the deadline, so a condition that turns true just at the
            // timeout still counts.
            return condition();
        }

        /// <summary>
        /// Writes a system-store value as a user or installer would before the service starts.
        /// </summary>
        public void SetSystemValue(string key, string name, string value)
        {
            // CreateSubKey creates any missing keys on the path, so a value can be set under a key
            // that does not exist yet.
            using (var k = Registry.LocalMachine.CreateSubKey(@"Software\GARVETRO\" + key))
                k.SetValue(name, value);
        }

        public string GetSystemValue(string key, string name)
        {
            using (var k = Registry.LocalMachine.OpenSubKey(@"Software\GARVETRO\" + key))
                return k?.GetValue(name) as string;
        }

        public string WmioState(string key)
        {
            // This returns the text after the first "key=" line. It gives null if there is no such
            // line, and File.ReadAllLines throws if the file does not exist.
            var line = File.ReadAllLines(Path.Combine(Dir, "wmio.state")).FirstOrDefault(l => l.StartsWith(key + "="));
            return line?.Substring(key.Length + 1);
        }

        public void SetWmioState(params string[] lines)
        {
            // The whole state file is replaced, so any lines written earlier are lost.
            File.WriteAllLines(Path.Combine(Dir, "wmio.state"), lines);
        }

        public ServerMachineBase StartService(string model)
        {
            // Any model name other than PelleBex starts a BririDex machine.
            Service = model == "PelleBex"
                ? new PelleBexServerMachine("PelleBex Server", new PelleBexServerMachineSettings())
                : new BririDexServerMachine("BririDex Server", new BririDexServerMachineSettings());
            // The ports must be set before Init, which starts the servers.
            Service.ServiceServer._settings.Port = _port;
            Service.DeviceControlService._settings.Port = ControlPort;
            Service.Init();
            Assert.True(WaitFor(() => Service.ServiceServer.State == TaldaDor.Common.Devices.DeviceState.Run), "service server runs");
            // The serial number is the last value the settings task reads at start.
            Assert.True(WaitFor(() => Service.RootSettings.ServerSettings.SerialNumber != null), "settings loaded");
            return Service;
        }

        public ClientMachineBase CreateClient(string model)
        {
            Client = model == "PelleBex"
                ? new PelleBexClientMachine("PelleBex Client", new PelleBexClientMachineSettings())
                : new BririDexClientMachine("BririDex Client", new BririDexClientMachineSettings());
            Client.Client._settings.Port = _port;
            // The current instance is copied to a local, so the handler keeps using this client
            // even if Client is assigned again later.
            var client = Client;
            client.Client.MainModelChanged += (sender, e) =>
            {
                client.SetVersion(typeof(Rig).Assembly.GetName().Version.ToString());
                client.RootSettings.ServerSettings.ClientLoaded = true;
            };
            return Client;
        }

        public ClientMachineBase StartClient(string model)
        {
            CreateClient(model).Init();
            // TaldaDorVersion being set shows the client has received the model from the service.
            Assert.True(WaitFor(() => Client.RootSettings.ServerSettings?.TaldaDorVersion != null), "client gets the model");
            return Client;
        }

        public void Dispose()
        {
            // The client is released before the service it is connected to.
            Client?.Release();
            Service?.Release();
            try
            {
                // Deleting the folder can fail on files that are still open; that failure is
                // ignored.
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// A serial port pair: the code opens /dev/ttyUSB&lt;n&gt;, the test plays the device on Peer.
    /// </summary>
    public sealed class Pty : IDisposable
    {
        public readonly string Port;
        public readonly SerialPort Peer;
        private readonly string _peer;
        private readonly Process _socat;

        public Pty(int number)
        {
            Port = "/dev/ttyUSB" + number;
            string peer = _peer = Path.Combine(Path.GetTempPath(), "ttyPeer" + number);
            // Stale links left by an earlier run are removed, so the wait below sees the links
            // made by the new socat.
            File.Delete(Port);
            File.Delete(peer);
            // Raw mode with echo off makes the link pass bytes through unchanged in both
            // directions.
            _socat = Process.Start("socat", $"-d pty,raw,echo=0,link={Port} pty,raw,echo=0,link={peer}");
            Assert.True(Rig.WaitFor(() => File.Exists(Port) && File.Exists(peer), 5000), "socat made the ports");
            // With the 5000 ms read timeout, reads on the peer end with TimeoutException instead
            // of blocking forever.
            Peer = new SerialPort(peer, 9600) { ReadTimeout = 5000 };
            Peer.Open();
        }

        public void Write(byte[] bytes)
        {
            Peer.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Reads until the bytes read end with the expected ones.
        /// </summary>
        public bool ReadUntil(byte[] expected)
        {
            var read = new System.Collections.Generic.List<byte>();
            try
            {
                // This compares the last expected.Length bytes read with the expected bytes after
                // each byte; bytes before a match are read and discarded.
                while (read.Count < expected.Length || !read.Skip(read.Count - expected.Length).SequenceEqual(expected))
                    read.Add((byte)Peer.ReadByte());
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            // The peer is closed before socat is killed, and the links are deleted only after
            // socat has exited.
            Peer.Close();
            _socat.Kill();
            _socat.WaitForExit();
            File.Delete(Port);
            File.Delete(_peer);
        }
    }
}
