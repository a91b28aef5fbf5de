/*
 * Keeps an RvcDevice's enabled flag in step with its IODevice model and turns each press of the
 * WMIO flash-light input into a toggle of the camera's flash light; canRun gates runs on
 * checkDevices, and finalize switches the light off.
 */
using TaldaDor.Common.Machine;
using TaldaDor.Common.Model;
using TaldaDor.Common;
using TaldaDor.RvcLib;

namespace TaldaDor.Common.Tasks
{
    public class RvcLedLightTask : MachineTask<ServerMachineBase>
    {
        RvcDevice _device;
        IODevice _model;

        public RvcLedLightTask(ServerMachineBase machine, RvcDevice device, IODevice model) : base("Led light task", machine)
        {
            _device = device;
            _model = model;
        }

        protected override void init()
        {
        }

        protected override bool canRun()
        {
            if (!checkDevices(_machine, _machine.WMIO))
                return false;
            return true;
        }

        protected override void run()
        {
            IODevice dev = _machine.WMIO.FlashLight;

            if (_model.Enabled)
            {
                // The device is switched on only when DirectShow reports at least one video input,
                // so with none the flag stays off even though the model is enabled.
                if (!_device.Enabled && _device.CapDevicesNum > 0)
                {
                    _device.Enabled = true;
                }
            }
            else
            {
                if (_device.Enabled)
                {
                    _device.Enabled = false;
                }
            }

            bool enabled = dev.Enabled;

            // Pressed is cleared once read, so one press flips the state once: Enabled false and
            // Pressed true gives enabled true, then Flash(true).
            if (dev.Pressed)
            {
                enabled = !dev.Enabled;
                dev.Pressed = false;
            }

            // Runs without a press leave the state unchanged, so nothing is sent to the camera.
            if (dev.Enabled != enabled)
            {
                dev.Enabled = enabled;
                _device.Flash(dev.Enabled);
            }
        }

        protected override void finalize()
        {
            _machine.WMIO.TurnOffFlashLight();
        }
    }
}
