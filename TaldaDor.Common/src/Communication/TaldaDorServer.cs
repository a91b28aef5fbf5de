/*
 * Holds the service's model through a ChangeListener set by SetupModel, which ReadValues and
 * WriteValues rely on being called first. Each WriteValues pass accepts the waiting clients, sends
 * each one the whole model with a null path, starts a reader thread per client, and then
 * broadcasts the changes queued since the last pass. Reader threads only queue what clients send;
 * ReadValues applies it on the loop thread, and a change that fails is logged and skipped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Machine;
using TaldaDor.Common.ModelTracer;

namespace TaldaDor.Common.Communication
{
    /// <summary>
    /// Shares the service's settings model with its clients over loopback TCP: a client gets the
    /// whole model when it connects, then every change; the changes it sends are applied on the
    /// loop thread.
    /// </summary>
    public class TaldaDorServer : Device, IReadableDevice, IWriteableDevice
    {
        public ServiceServerSettings _settings;
        private AgileMachineSettings _root;
        private ChangeListener _listener;
        private TcpListener _server;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        /// <summary>
        /// Changes are queued from whichever thread makes them; readers set LineToSend from serial
        /// threads.
        /// </summary>
        private readonly ConcurrentQueue<TransferData> _changes = new ConcurrentQueue<TransferData>();
        /// <summary>
        /// Filled by every client's reader thread and drained only by ReadValues on the loop
        /// thread.
        /// </summary>
        private readonly ConcurrentQueue<TransferData> _received = new ConcurrentQueue<TransferData>();

        public TaldaDorServer(string name, ServiceServerSettings settings) : base(name, settings)
        {
            _settings = settings;
        }

        public void SetupModel(AgileMachineSettings root)
        {
            _root = root;
            _listener = ChangeListener.Create(root);
            _listener.ListenedPropertyChanged += Listener_ListenedPropertyChanged;
        }

        private void Listener_ListenedPropertyChanged(object sender, ListenedPropertyChangedEventArgs e)
        {
            // The value is read when the event fires, so clients get the model's current value at
            // that path.
            _changes.Enqueue(new TransferData(e.PropertyName, _listener.GetValue(e.PropertyName)));
        }

        protected override void init()
        {
            _server = new TcpListener(IPAddress.Loopback, _settings.Port);
            _server.Start();
            _log.Info("Listening on port " + _settings.Port);
        }

        /// <summary>
        /// Applies the clients' changes without reporting them back.
        /// </summary>
        public void ReadValues()
        {
            while (_received.TryDequeue(out var data))
            {
                try
                {
                    _listener.SetValue(data.Path, data.Value);
                }
                catch (Exception ex)
                {
                    _log.Warning("Change " + data.Path + " not applied: " + ex.Message);
                }
            }
        }

        public void WriteValues()
        {
            if (State != DeviceState.Run)
                return;
            // Pending keeps accepting non-blocking: only clients already waiting are taken, so the
            // loop is never held up.
            while (_server.Pending())
            {
                var client = _server.AcceptTcpClient();
                _log.Info("Client connected");
                // A client whose model send fails is closed by Send and is never added or read.
                if (Send(client, new TransferData(null, _root)))
                {
                    _clients.Add(client);
                    var reader = new Thread(() => ReadClient(client)) { IsBackground = true, Name = "Service server reader" };
                    reader.Start();
                }
            }
            SendChanges();
        }

        private void SendChanges()
        {
            // The queue is drained once into a list, so every client gets the same batch in the
            // same order; a client accepted in this pass gets it right after the model. With no
            // clients, the batch is dropped.
            var changes = new List<TransferData>();
            while (_changes.TryDequeue(out var data))
                changes.Add(data);
            // A copy is iterated because failed clients are removed inside the loop; a failed
            // client skips the rest of the batch.
            foreach (var client in _clients.ToArray())
            {
                foreach (var data in changes)
                {
                    if (!Send(client, data))
                    {
                        _clients.Remove(client);
                        break;
                    }
                }
            }
        }

        private bool Send(TcpClient client, TransferData data)
        {
            try
            {
                TransferData.Write(client.GetStream(), data);
                return true;
            }
            catch (Exception ex)
            {
                _log.Warning("Client dropped: " + ex.Message);
                client.Close();
                return false;
            }
        }

        private void ReadClient(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                while (true)
                    _received.Enqueue(TransferData.Read(stream));
            }
            catch (Exception ex)
            {
                // The client is not removed from _clients here; the next failed send removes it.
                _log.Info("Client disconnected: " + ex.Message);
            }
        }

        /// <summary>
        /// Sends what is still queued, such as the TriggerClose set while the tasks finalize,
        /// before the connections close.
        /// </summary>
        protected override void release()
        {
            SendChanges();
            foreach (var client in _clients)
                client.Close();
            _clients.Clear();
            _server?.Stop();
            _server = null;
        }
    }
}
