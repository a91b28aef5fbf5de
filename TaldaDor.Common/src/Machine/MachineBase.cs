/*
 * Runs a machine as a device that owns other devices and a ParalellTaskSwitch of tasks. The
 * constructor builds both through the abstract factories. init loads the stored settings,
 * initializes the tasks and starts a background "Main Loop" thread. Each pass of that loop
 * services devices by state, runs the tasks, lets writable devices write, then sleeps 10 ms.
 * release clears Run, waits for the thread, finalizes the tasks and releases each device. Save and
 * Load are reached through the Registry methods with the StoreType given at construction.
 */
using TaldaDor.Common.Communication;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Model;
using TaldaDor.Common.Tasks;
using System;
using System.Threading;

namespace TaldaDor.Common.Machine
{
    public abstract class MachineBase : Device
    {
        public abstract void Save(StoreType type);
        public abstract void Load(StoreType type);
        protected abstract Device[] CreateDevices();
        protected abstract ControlTask[] CreateTasks();
        private Device[] _devices;
        private ParalellTaskSwitch _tasks;
        protected SettingsBase _settings;

        private object _RunLocker = new object();
        /// <summary>
        /// Locked because the loop thread reads Run while release() clears it from another thread.
        /// </summary>
        public bool Run
        {
            get
            {
                lock (_RunLocker)
                {
                    return _Run;
                }
            }
            set
            {
                lock (_RunLocker)
                {
                    _Run = value;
                }
            }
        }

        private Thread _loop;
        private StoreType _type;
        private bool _Run;

        public MachineBase(string name, DeviceSettings settings, StoreType type) : base(name, settings)
        {
            string folder = System.IO.Directory.GetCurrentDirectory();
            _log.Info("Current directory is " + folder);
            _type = type;


            
            // These overridable factories run inside the base constructor, before the derived
            // constructor body and before _settings is assigned below.
            _devices = CreateDevices();
            _tasks = new ParalellTaskSwitch("Main Switch", CreateTasks());
            _settings = settings;
        }

        protected override void init()
        {
            LoadRegistry();
            _tasks.Init();

            // Run must be true before the thread starts, or Loop would exit on its first check.
            Run = true;
            _loop = new Thread(Loop);
            _loop.Name = "Main Loop";
            _loop.IsBackground = true;
            _loop.Start();
            
        }
        /// <summary>
        /// Load runs before Save, so values read from the store are written back along with
        /// anything the load filled in.
        /// </summary>
        public void SyncRegistry()
        {
            Load(_type);
            Save(_type);
        }

        public void SaveRegistry()
        {
            Save(_type);
        }

        public void LoadRegistry()
        {
            Load(_type);
        }

        protected override void release()
        {
            Run = false;

            // Waits up to 10 seconds for the loop to see Run = false; only after that does it
            // abort the thread, ignoring any exception.
            if (_loop != null)
                if (!_loop.Join(10000))
                {
                    _log.Warning("Loop releasing timeout!");
                    if (_loop.IsAlive)
                    {
                        try
                        {
                            _loop.Abort();
                        }
                        catch { }
                    }
                }
            // Tasks are finalized and devices released only after the loop has stopped or been
            // aborted.
            _loop = null;
            _tasks.Finalize();
            foreach (Device d in _devices)
                d.Release();
        }

        public void Loop()
        {
            while (Run)
            {
                foreach (Device d in _devices)
                    switch (d.State)
                    {
                        case DeviceState.Run:
                            if (!d.Enabled)
                            {
                                d.Release();
                                // continue moves on to the next device, so a disabled running
                                // device is released and not read.
                                continue;
                            }
                            if (d is IReadableDevice)
                                (d as IReadableDevice).ReadValues();
                            break;
                        case DeviceState.Standby:
                        case DeviceState.Error:
                            // Retries are paced by LastInit: a device whose last Init began at
                            // second 0 is tried again only on the first pass after second 3.
                            if (d.Enabled)
                                if (d.LastInit.AddSeconds(3) < DateTime.Now)
                                    d.Init();
                            break;
                    }

                _tasks.Run();

                foreach (Device d in _devices)
                {
                    if (d is IWriteableDevice)
                        (d as IWriteableDevice).WriteValues();
                }
                Thread.Sleep(10);
            }
        }
        protected TransferDataResolver CreateResolver()
        {
            return new TransferDataResolver();
        }
    }
}
