/*
 * Listens on the loopback address, accepts connections on one background thread and reads each
 * connection on its own thread, one request per text line. A valid request is stored in the shared
 * settings object; an invalid line is only logged. Nothing is sent back to the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TaldaDor.Common.Devices;

namespace TaldaDor.Common.Communication
{
    /// <summary>
    /// Lets other programs switch a device with a text line "&lt;IODeviceType&gt; &lt;True|False&gt;"
    /// on the loopback port; WMIODeviceTask takes the request from the settings.
    /// </summary>
    public class DeviceControlServer : Device
    {
        public DeviceControlServerSettings _settings;
        private TcpListener _server;

        public DeviceControlServer(string name, DeviceControlServerSettings settings) : base(name, settings)
        {
            _settings = settings;
        }

        protected override void init()
        {
            _server = new TcpListener(IPAddress.Loopback, _settings.Port);
            _server.Start();
            // The accept thread keeps its own reference, so release nulling _server does not
            // affect it. Stopping the listener makes AcceptTcpClient throw, and the catch then
            // ends the loop.
            var server = _server;
            new Thread(() => Accept(server)) { IsBackground = true, Name = "Device control" }.Start();
            _log.Info("Listening on port " + _settings.Port);
        }

        private void Accept(TcpListener server)
        {
            try
            {
                while (true)
                {
                    var client = server.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true, Name = "Device control client" }.Start();
                }
            }
            catch (Exception ex)
            {
                _log.Debug("Device control stopped: " + ex.Message);
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (var reader = new StreamReader(client.GetStream()))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        Request(line);
                }
            }
            catch (Exception ex)
            {
                _log.Warning("Device control connection error: " + ex.Message);
            }
            client.Close();
        }

        private void Request(string line)
        {
            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Enum.TryParse is case-sensitive here and also accepts numbers, so "WIFI True" and "2
            // true" pass while "wifi true" fails. IsDefined rejects a number such as 99 that names
            // no member. bool.TryParse ignores case.
            if (parts.Length == 2 && Enum.TryParse(parts[0], out IODeviceType type) && Enum.IsDefined(type) && bool.TryParse(parts[1], out bool state))
            {
                _log.Info("Device request: " + type + " " + state);
                // The type is written last, so once it is set, the matching state is already in
                // place.
                _settings.DeviceState = state;
                _settings.DeviceType = type;
            }
            else
            {
                _log.Warning("Device request ignored: " + line);
            }
        }

        protected override void release()
        {
            _server?.Stop();
            _server = null;
        }
    }
}
