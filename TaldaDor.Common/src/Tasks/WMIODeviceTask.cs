/*
 * Turns toggle requests into WMIO device states. A request comes either from the device control
 * service settings or from a Pressed flag on a device in one of the two WMIO groups, and it flips
 * that device's Enabled value. When any flip happens in a tick, both groups are written to the
 * hardware and the state is saved as the last-time settings. DeviceChanged and ClientOpened are
 * then raised, so the client saves its registry and the server task refreshes reader ports.
 */
using TaldaDor.Common.Machine;

namespace TaldaDor.Common.Tasks
{
    /// <summary>
    /// Handing communication between settings and wmio
    /// </summary>
    public class WMIODeviceTask : MachineTask<ServerMachineBase>
    {
        /// <summary>
        /// Initing task
        /// </summary>
        /// <param name="machine">Owner machine</param>
        public WMIODeviceTask(ServerMachineBase machine) : base("WMIO Device switch", machine) { }

        /// <summary>
        /// Apply default settings and read touch version
        /// </summary>
        protected override void init()
        {
            // Defaults are applied once at start, before any toggles are processed.
            _machine.WMIO.ApplyDefault();
            _machine.WMIO.GetTouchVersion();
        }

        /// <summary>
        /// Run if data exist
        /// </summary>
        /// <returns></returns>
        protected override bool canRun()
        {
            if (!checkDevices(new Devices.Device[]
                    {
                        _machine,
                        _machine.WMIO
                    }
                ))
                return false;
            return true;
        }

        /// <summary>
        /// Check pressed states and set registry
        /// </summary>
        protected override void run()
        {
            if (_machine.DeviceControlService._settings.DeviceType != null &&
                _machine.DeviceControlService._settings.DeviceState != null)
            {
                // Both request fields are cleared before acting, so each request is handled once.
                var tp = _machine.DeviceControlService._settings.DeviceType.Value;
                var ts = _machine.DeviceControlService._settings.DeviceState == true;
                _machine.DeviceControlService._settings.DeviceType = null;
                _machine.DeviceControlService._settings.DeviceState = null;

                // A request becomes a Pressed flag only when the state differs. For example, with
                // a device already enabled, a request for true does nothing, while a request for
                // false marks it pressed, and the loops below flip it in the same tick when it is
                // in Devices1 or Devices2.
                if (_machine.WMIO.AllDevice[tp].Enabled != ts)
                    _machine.WMIO.AllDevice[tp].Pressed = true;
            }
            bool change1 = false;
            bool change2 = false;
            foreach (var io in _machine.WMIO.Devices1)
            {
                if (io.Pressed)
                {
                    io.Enabled = !io.Enabled;
                    io.Pressed = false;
                    change1 = true;
                }
            }
            foreach (var io in _machine.WMIO.Devices2)
            {
                if (io.Pressed)
                {
                    io.Enabled = !io.Enabled;
                    io.Pressed = false;
                    change2 = true;
                }
            }
            if (change1 || change2)
            {
                // Both groups are written even when only one of them changed.
                _machine.WMIO.SetDevices1();
                _machine.WMIO.SetDevices2();
                _machine.WMIO.SaveLastTime();
                _machine.RootSettings.ServerSettings.DeviceChanged = true;
                _machine.RootSettings.ServerSettings.ClientOpened = true;
            }
        }

        /// <summary>
        /// Nothing to do here
        /// </summary>
        protected override void finalize() { }
    }
}
