/*
 * Gives every device a common lifecycle. Init moves the device through Init to Run, or to Error
 * and then Release if the derived init() throws. Release moves it through Release to Standby, or
 * to Error if release() throws. Each change goes through SetState, which updates the locked State,
 * logs the reason and copies the state name into Settings.State. LastInit records when each Init
 * attempt started, for callers that pace retries.
 */
using System;
using System.Runtime.Serialization;
using TaldaDor.Common.Model;

namespace TaldaDor.Common.Devices
{
    public abstract class Device
    {
        protected Logger _log;
        private Object _StateLocker = new Object();
        private DeviceState _State;
        /// <summary>
        /// Reads and writes are locked because a loop thread may read State while another thread
        /// calls Init or Release.
        /// </summary>
        public DeviceState State
        {
            get
            {
                lock (_StateLocker)
                {
                    return _State;
                }
            }
            set
            {
                lock (_StateLocker)
                {
                    _State = value;
                }
            }
        }
        private bool _Enabled;
        [DataMember]
        public bool Enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }
        public DateTime LastInit { get; set; } = DateTime.MinValue;
        public DeviceSettings Settings { get; private set; }

        /// <summary>
        /// settings must not be null: the constructor writes its NameID, and SetState writes its
        /// State before the constructor returns.
        /// </summary>
        public Device(string name, DeviceSettings settings, bool enabled = true)
        {
            _log = new Logger(name, newLine, Logger.Level.Debug);
            Enabled = enabled;
            Settings = settings;
            Settings.NameID = name;
            SetState(DeviceState.Standby, "Waiting for first startup");
        }

        private void newLine(string s)
        {
        }

        protected void SetState(DeviceState state, string message)
        {
            State = state;
            _log.Info(String.Format("State changed to {0} because {1}", state, message));
            Settings.State = state.ToString();
        }

        public void Init()
        {
            _log.SetLevel(Settings.LogLevel);
            // A running device is released first, so init() never runs on top of an open one.
            if (State == DeviceState.Run)
                Release();
            SetState(DeviceState.Init, "Device initializing");
            // This is stamped before init() runs, so a failed attempt still counts as the latest
            // try.
            LastInit = DateTime.Now;
            try
            {
                init();
                SetState(DeviceState.Run, "Device initialized");
            }
            catch (Exception ex)
            {
                SetState(DeviceState.Error, ex.Message);
                _log.Warning("Current directory: " + Environment.CurrentDirectory);
                _log.Error("Init exception: ", ex);
                // Release sets Release and then Standby, so after a failed init the final state is
                // Standby, not Error, unless release() also throws.
                Release();
            }
        }


        protected abstract void init();

        public void Release()
        {
            try
            {
                SetState(DeviceState.Release, "Device releasing");
                release();
                SetState(DeviceState.Standby, "Device released");
            }
            catch (Exception ex)
            {
                SetState(DeviceState.Error, ex.Message);
                _log.Error("Release exception: ", ex);
            }
            // Runs whether release() succeeded or threw.
            _log.Info("Device released.");
        }
        protected abstract void release();

    }
}
