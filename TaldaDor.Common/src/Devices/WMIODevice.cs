/*
 * Keeps the in-memory view of a device's switchable peripherals, touch panel, buttons and
 * batteries in step with a hardware interface that a derived class supplies. Derived classes also
 * supply two arrays of device slots, read at indexes 0 to 7. The constructor indexes those slots
 * by type into AllDevice and builds DeviceList in a fixed order. Each slot's Enabled flag maps to
 * one bit of a status byte, so GetDevices spreads hardware bytes onto the slots and SetDevices
 * packs the slots back into bytes. Every call on the interface runs inside a lock on TSWMIO, so
 * calls from several threads reach it one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaldaDor.Common.Model;
using System.Runtime.Serialization;

namespace TaldaDor.Common.Devices
{
    public abstract class WMIODevice : Device
    {

        #region Variables

        private IWMIO _wmio;

        private IODevice[] _Devices1;
        private IODevice[] _Devices2;
        public Dictionary<IODeviceType, IODevice> AllDevice { get; set; }
        public IODevice[] DeviceList { get; set; }


        private IODevice _FlashLight;
        private IODevice _BatterySwitch;

        private WMIODeviceSettings _settings;

        private object TSWMIO = new object();

        #endregion

        #region Abstract

        protected abstract void CreateDevices(out IODevice[] Dev1, out IODevice[] Dev2);
        protected abstract IWMIO CreateWMIO();

        #endregion

        #region Properties

        public IODevice[] Devices1 { get { return _Devices1; } }
        public IODevice[] Devices2 { get { return _Devices2; } }

        /// <summary>
        /// Packs the Enabled flags of slots 0 to 7 into one byte, with bit i for slot i; an empty
        /// slot reads as 0. Example: only slots 0 and 2 enabled gives 1 | 4 = 5. The array needs at
        /// least eight entries, or the loop throws IndexOutOfRangeException.
        /// </summary>
        protected byte Device1States
        {
            get
            {
                byte states = 0;
                for (int i = 0; i < 8; i++)
                {
                    if (_Devices1[i] != null)
                    {
                        if (_Devices1[i].Enabled)
                        {
                            states |= (byte)(1 << i);
                        }
                    }
                }
                return states;
            }
            // Unpacks a byte the other way: value 5 enables slots 0 and 2 and disables slots 1 and
            // 3 to 7. Enabled is written only where it differs, so slots already in the right
            // state are left untouched, and empty slots ignore their bit.
            private set
            {
                for (int i = 0; i < 8; i++)
                {
                    bool val = (value & (1 << i)) > 0;

                    if (_Devices1[i] != null)
                    {
                        if (_Devices1[i].Enabled != val)
                        {
                            _Devices1[i].Enabled = val;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Same bit layout as Device1States, applied to the second array and the second hardware
        /// byte.
        /// </summary>
        protected byte Device2States
        {
            get
            {
                byte states = 0;
                for (int i = 0; i < 8; i++)
                {
                    if (_Devices2[i] != null)
                    {
                        if (_Devices2[i].Enabled)
                        {
                            states |= (byte)(1 << i);
                        }
                    }
                }
                return states;
            }
            private set
            {
                for (int i = 0; i < 8; i++)
                {
                    bool val = (value & (1 << i)) > 0;

                    if (_Devices2[i] != null)
                    {
                        if (_Devices2[i].Enabled != val)
                        {
                            _Devices2[i].Enabled = val;
                        }
                    }
                }
            }
        }

        public TouchSettings Touch { get; set; }
        public BatteryModel InternalBattery { get; set; }
        public BatteryModel ExternalBattery { get; set; }

        [DataMember]
        public IODevice FlashLight { get { return _FlashLight; } set { _FlashLight = value; } }
        [DataMember]
        public IODevice BatterySwitch { get { return _BatterySwitch; } set { _BatterySwitch = value; } }

        #endregion

        #region Construction

        /// <summary>
        /// The two abstract factories run here, before any derived constructor body, so overrides
        /// cannot depend on state set there. The flashlight flag only decides whether the light
        /// appears in DeviceList; FlashLight is created and registered in AllDevice either way.
        /// </summary>
        public WMIODevice(string name, WMIODeviceSettings settings, bool flashlight)
            : base(name, settings, true)
        {
            _wmio = CreateWMIO();
            _settings = settings;

            CreateDevices(out _Devices1, out _Devices2);

            Dictionary<IODeviceType, IODevice> Dev = new Dictionary<IODeviceType, IODevice>();


            // Only the first device of each type is indexed, and the first array takes precedence
            // over the second; null slots and type None are skipped. A later device of the same
            // type stays in its slot and in the status bytes but cannot be reached through
            // AllDevice.
            foreach (IODevice io in _Devices1)
            {
                if (io == null || io.Type == IODeviceType.None) { continue; }
                if (!Dev.ContainsKey(io.Type))
                {
                    Dev.Add(io.Type, io);
                }
            }
            foreach (IODevice io in _Devices2)
            {
                if (io == null || io.Type == IODeviceType.None) { continue; }
                if (!Dev.ContainsKey(io.Type))
                {
                    Dev.Add(io.Type, io);
                }
            }

            // FlashLight is a new object outside both arrays, so its Enabled flag is never part of
            // the status bytes. Dev.Add throws if either array already supplied a Light device.
            FlashLight = new IODevice(IODeviceType.Light);
            Dev.Add(FlashLight.Type, FlashLight);

            Touch = new TouchSettings() { NameID = "Touch screen" };
            InternalBattery = new BatteryModel() { NameID = "Internal", Removeable = false };
            ExternalBattery = new BatteryModel() { NameID = "External", Removeable = true };
            AllDevice = Dev;

            // Builds the display list in a fixed order, WIFI through ExpandCOM and then the light
            // and AllLED, taking only types present in the dictionary.
            List<IODevice> d = new List<IODevice>();
            if (Dev.ContainsKey(IODeviceType.WIFI))
            {
                d.Add(Dev[IODeviceType.WIFI]);
            }
            if (Dev.ContainsKey(IODeviceType.LTE))
            {
                d.Add(Dev[IODeviceType.LTE]);
            }
            if (Dev.ContainsKey(IODeviceType.Bluetooth))
            {
                d.Add(Dev[IODeviceType.Bluetooth]);
            }
            if (Dev.ContainsKey(IODeviceType.Webcam))
            {
                d.Add(Dev[IODeviceType.Webcam]);
            }
            if (Dev.ContainsKey(IODeviceType.Barcode))
            {
                d.Add(Dev[IODeviceType.Barcode]);
            }
            if (Dev.ContainsKey(IODeviceType.RFID))
            {
                d.Add(Dev[IODeviceType.RFID]);
            }
            if (Dev.ContainsKey(IODeviceType.GPS))
            {
                d.Add(Dev[IODeviceType.GPS]);
            }
            if (Dev.ContainsKey(IODeviceType.GPSAntenna))
            {
                d.Add(Dev[IODeviceType.GPSAntenna]);
            }
            if (Dev.ContainsKey(IODeviceType.ExpandUSB))
            {
                d.Add(Dev[IODeviceType.ExpandUSB]);
            }
            if (Dev.ContainsKey(IODeviceType.ExpandCOM))
            {
                d.Add(Dev[IODeviceType.ExpandCOM]);
            }


            if (flashlight)
            {
                // Light was always added above, so this lookup cannot miss.
                d.Add(Dev[IODeviceType.Light]);
            }
            if (Dev.ContainsKey(IODeviceType.AllLED))
            {
                d.Add(Dev[IODeviceType.AllLED]);
            }
            DeviceList = d.ToArray();
        }

        #endregion

        #region initialize & release

        /// <summary>
        /// Startup reads the touch panel identity, pushes the current touch and mouse modes, then
        /// unlocks the menu and function buttons.
        /// </summary>
        protected override void init()
        {
            GetTouchVersion();
            SetTouchSettings();
            UnlockButtons();
        }
        protected override void release()
        {
            // The empty block only acquires and releases the lock, which waits for any interface
            // call running on another thread to finish.
            lock (TSWMIO)
            {
            }
        }

        #endregion

        #region Apply

        /// <summary>
        /// Sets Enabled from EnabledWhenLoggedOff for every indexed device, then sends both status
        /// bytes and the touch modes. FlashLight changes only in memory here, because SetDevices
        /// sends just the array slots.
        /// </summary>
        public void ApplyDefault()
        {
            foreach (var io in AllDevice.Keys)
            {
                IODevice valueDev = AllDevice[io];

                valueDev.Enabled = valueDev.EnabledWhenLoggedOff;
            }

            SetDevices();
            SetTouchSettings();
        }
        /// <summary>
        /// Unlike ApplyDefault, this leaves the touch modes as they are.
        /// </summary>
        public void ApplyLastTime()
        {
            foreach (var io in AllDevice.Keys)
            {
                IODevice valueDev = AllDevice[io];

                // A device comes on if any of the three flags is set; for example, EnabledLastTime
                // false but EnabledByDefault true still enables it.
                valueDev.Enabled = valueDev.EnabledLastTime || valueDev.EnabledWhenLoggedOff || valueDev.EnabledByDefault;
            }

            SetDevices();
        }
        /// <summary>
        /// Snapshots the current in-memory Enabled flags for a later ApplyLastTime; nothing is read
        /// from or sent to hardware.
        /// </summary>
        public void SaveLastTime()
        {
            foreach (var io in AllDevice.Keys)
            {
                IODevice valueDev = AllDevice[io];

                valueDev.EnabledLastTime = valueDev.Enabled;
            }
        }

        #endregion

        #region Get & Set


        /// <summary>
        /// Reads each hardware byte and spreads it onto the slots. The two reads take the lock
        /// separately, so another thread's call can run between them, and no result of the reads is
        /// checked.
        /// </summary>
        public void GetDevices()
        {
            lock (TSWMIO)
            {
                byte status;
                _wmio.GetDevice(out status);
                Device1States = status;
            }
            lock (TSWMIO)
            {

                byte status;
                _wmio.GetDevice2(out status);
                Device2States = status;

            }
        }
        /// <summary>
        /// Sends both bytes inside one lock, so no other interface call can run between them;
        /// SetDevices1 and SetDevices2 each send only one byte.
        /// </summary>
        public void SetDevices()
        {
            lock (TSWMIO)
            {
                _wmio.SetDevice(Device1States);
                _wmio.SetDevice2(Device2States);
            }
        }
        public void SetDevices1()
        {
            lock (TSWMIO)
            {
                _wmio.SetDevice(Device1States);
            }
        }
        public void SetDevices2()
        {
            lock (TSWMIO)
            {
                _wmio.SetDevice2(Device2States);
            }
        }

        public void TurnOffFlashLight()
        {
            lock (TSWMIO)
            {
                _wmio.SetFlashOff();
            }
        }

        public void TurnOnFlashLight()
        {
            lock (TSWMIO)
            {
                _wmio.SetFlashOn();
            }
        }

        /// <summary>
        /// On failure, Touch keeps its previous Model and Version and only a warning is logged.
        /// </summary>
        public void GetTouchVersion()
        {
            lock (TSWMIO)
            {
                string ver;
                string model;
                if (_wmio.GetTocuhModelVersion(out model, out ver))
                {
                    Touch.Version = ver;
                    Touch.Model = model;
                    _log.Info("Touch reader " + model + ", ver. " + ver);
                }
                else
                {
                    _log.Warning("Touch read failed");
                }
            }
        }

        /// <summary>
        /// Reads touch mode and mouse mode under separate locks and copies them into Touch without
        /// checking whether the reads succeeded.
        /// </summary>
        public void GetTouchSettings()
        {
            lock (TSWMIO)
            {
                TouchMode touch;
                _wmio.GetTouchMode(out touch);
                Touch.Touch = touch;
            }
            lock (TSWMIO)
            {
                MouseMode mouse;
                _wmio.GetMouseMultiTouchMode(out mouse);
                Touch.Mouse = mouse;
            }
        }

        /// <summary>
        /// Chooses the next mode before taking the lock: Hand goes to Pen, Pen to Gloves and Gloves
        /// back to Hand. Any other mode is sent again unchanged.
        /// </summary>
        public void CycleTouchSettings()
        {
            TouchMode touch = Touch.Touch;

            switch (Touch.Touch)
            {
                case TouchMode.Hand:
                    touch = TouchMode.Pen;
                    break;
                case TouchMode.Pen:
                    touch = TouchMode.Gloves;
                    break;
                case TouchMode.Gloves:
                    touch = TouchMode.Hand;
                    break;
                default:
                    break;
            }
            lock (TSWMIO)
            {
                if (!_wmio.SetTouchMode(touch))
                {
                    _log.Warning("Set touch failed.");
                }
                else
                {
                    // Touch.Touch advances only when the hardware accepted the new mode, so after
                    // a failure the next cycle starts again from the same mode.
                    Touch.Touch = touch;
                }

                // The current mouse mode is sent again on every cycle, whatever the touch result.
                if (!_wmio.SetMouseMultiTouchMode(Touch.Mouse))
                {
                    _log.Warning("Set mouse failed.");
                }
            }
        }
        /// <summary>
        /// Both modes are sent even if the first one fails; each failure is only logged, so callers
        /// receive no error.
        /// </summary>
        public void SetTouchSettings()
        {
            lock (TSWMIO)
            {
                if (!_wmio.SetTouchMode(Touch.Touch))
                {
                    _log.Warning("Set touch failed.");
                }
                if (!_wmio.SetMouseMultiTouchMode(Touch.Mouse))
                {
                    _log.Warning("Set mouse failed.");
                }
            }
        }

        public void UnlockButtons()
        {
            lock (TSWMIO)
            {
                _log.Info("Unlocking menu");
                _wmio.MenuButtonUnlock();
                _wmio.FunctionButtonUnlock();
            }
        }
        /// <summary>
        /// Locks in the reverse order of UnlockButtons: the function button first, then the menu
        /// button.
        /// </summary>
        public void LockButtons()
        {
            lock (TSWMIO)
            {
                _wmio.FunctionButtonLock();
                _wmio.MenuButtonLock();
            }
        }

        /// <summary>
        /// These wrappers only pass the call through the lock and return the interface's success
        /// flag together with its out value.
        /// </summary>
        public bool GetBatteryStatus(out int status)
        {
            lock (TSWMIO)
            {
                return _wmio.GetBatteryStatus(out status);
            }
        }
        public bool SwapBattery()
        {
            lock (TSWMIO)
            {
                return _wmio.SetHotSwap();
            }
        }

        public bool GetAccelerometer(out double[] acceleration)
        {
            lock (TSWMIO)
            {
                return _wmio.GetAccelerometer(out acceleration);
            }
        }
        public bool GetACStatus(out int value)
        {
            lock (TSWMIO)
            {
                return _wmio.GetACStatus(out value);
            }
        }
        public bool GetBattery1Percentage(out int value)
        {
            lock (TSWMIO)
            {
                return _wmio.GetBattery1Percentage(out value);
            }
        }
        public bool GetBattery2Percentage(out int value)
        {
            lock (TSWMIO)
            {
                return _wmio.GetBattery2Percentage(out value);
            }
        }

        /// <summary>
        /// Returns the interface's version string as it is, also under the lock.
        /// </summary>
        public string GetECVersion()
        {
            lock (TSWMIO)
            {
                return _wmio.GetECVersion();
            }
        }

        #endregion
    }
}
