/*
 * Connects to the service over loopback TCP. A background thread queues each received message, and
 * ReadValues applies them on the loop thread: a null-path message replaces the model and rebuilds
 * the change listener, and any other message sets one value. Local changes to the model are queued
 * by the listener and sent by WriteValues. A connection loss seen on either thread only sets
 * _lost; ReadValues turns it into the Error state, and a later init reconnects with empty queues.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Machine;
using TaldaDor.Common.ModelTracer;

namespace TaldaDor.Common.Communication
{
    /// <summary>
    /// The client's connection to the service: receives the service's settings model and its
    /// changes, and sends the changes made here. Init throws while no service runs, so the loop
    /// retries it.
    /// </summary>
    public class TaldaDorClient : Device, IReadableDevice, IWriteableDevice
    {
        public ServiceClientSettings _settings;

        public event EventHandler<MainModelChangedEventArgs> MainModelChanged;

        private TcpClient _client;
        private ChangeListener _listener;
        private volatile bool _lost;
        private readonly ConcurrentQueue<TransferData> _changes = new ConcurrentQueue<TransferData>();
        private readonly ConcurrentQueue<TransferData> _received = new ConcurrentQueue<TransferData>();

        public TaldaDorClient(string name, ServiceClientSettings settings) : base(name, settings)
        {
            _settings = settings;
        }

        protected override void init()
        {
            // Init can run again after a failure, so the previous connection is closed and both
            // queues are emptied; leftovers from the old connection are neither applied nor sent.
            Close();
            _lost = false;
            _changes.Clear();
            _received.Clear();
            _client = new TcpClient("localhost", _settings.Port);
            var stream = _client.GetStream();
            // The reader thread gets the stream directly and only queues messages; it never
            // touches the model.
            var reader = new Thread(() => Read(stream)) { IsBackground = true, Name = "Service client reader" };
            reader.Start();
            _log.Info("Connected to the service on port " + _settings.Port);
        }

        private void Read(NetworkStream stream)
        {
            try
            {
                while (true)
                    _received.Enqueue(TransferData.Read(stream));
            }
            catch (Exception ex)
            {
                _log.Info("Service connection closed: " + ex.Message);
                // Only the flag is set here; ReadValues raises the Error state later, on the loop
                // thread.
                _lost = true;
            }
        }

        /// <summary>
        /// Applies what the service sent; a lost connection takes effect once all of it is applied.
        /// </summary>
        public void ReadValues()
        {
            // The flag is read before draining, so a loss flagged during this pass is reported on
            // the next pass, after the messages queued before it.
            bool lost = _lost;
            while (_received.TryDequeue(out var data))
            {
                if (data.Path == null)
                {
                    // A null path marks the whole model, which the service sends first on each
                    // connection.
                    SetupModel(data.Value as AgileMachineSettings);
                    continue;
                }
                try
                {
                    _listener?.SetValue(data.Path, data.Value);
                }
                catch (Exception ex)
                {
                    _log.Warning("Change " + data.Path + " not applied: " + ex.Message);
                }
            }
            if (lost)
                SetState(DeviceState.Error, "Connection to the service lost");
        }

        /// <summary>
        /// The listener is attached before MainModelChanged is raised, so what the handlers load
        /// into the new model reaches the service.
        /// </summary>
        private void SetupModel(AgileMachineSettings root)
        {
            _listener?.Dispose();
            _listener = ChangeListener.Create(root);
            _listener.ListenedPropertyChanged += Listener_ListenedPropertyChanged;
            _log.Info("Model received from the service: " + root.NameID);
            MainModelChanged?.Invoke(this, new MainModelChangedEventArgs(root));
        }

        private void Listener_ListenedPropertyChanged(object sender, ListenedPropertyChangedEventArgs e)
        {
            // The value is read from the model when the event fires, so the message holds the
            // current value at that path.
            _changes.Enqueue(new TransferData(e.PropertyName, (sender as ChangeListener).GetValue(e.PropertyName)));
        }

        public void WriteValues()
        {
            // Outside Run, changes stay queued, and a reconnect through init discards them.
            if (State != DeviceState.Run)
                return;
            try
            {
                while (_changes.TryDequeue(out var data))
                    TransferData.Write(_client.GetStream(), data);
            }
            catch (Exception ex)
            {
                _log.Warning("Sending to the service failed: " + ex.Message);
                // A write failure is handled like a lost read: ReadValues will switch to Error.
                _lost = true;
            }
        }

        protected override void release()
        {
            Close();
        }

        private void Close()
        {
            _client?.Close();
            _client = null;
        }
    }
}
