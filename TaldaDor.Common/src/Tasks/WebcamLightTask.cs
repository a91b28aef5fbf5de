using TaldaDor.Common.Machine;
using TaldaDor.Common.Model;

namespace TaldaDor.Common.Tasks
{
    /// <summary>
    /// Set flash light device
    /// </summary>
    public class WebcamLightTask : MachineTask<ServerMachineBase>
    {
        /// <summary>
        /// Initing task
        /// </summary>
        /// <param name="machine">Owner machine</param>
        public WebcamLightTask(ServerMachineBase machine) : base("Led light task", machine) { }

        /// <summary>
        /// Nothing to do here
        /// </summary>
        protected override void init() { }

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
        /// Check pressed and set device states
        /// </summary>
        protected override void run()
        {
            // Toggles the flash light once per press. Pressed is cleared after it is read, so one
            // press flips the state once.
            IODevice flashLight = _machine.WMIO.FlashLight;
            bool nextState = flashLight.Enabled;
            if (flashLight.Pressed)
            {
                nextState = !flashLight.Enabled;
                flashLight.Pressed = false;
            }
            // The hardware call is made only when the state actually changes.
            if (flashLight.Enabled != nextState)
            {
                flashLight.Enabled = nextState;
                if (flashLight.Enabled)
                    _machine.WMIO.TurnOnFlashLight();
                else
                    _machine.WMIO.TurnOffFlashLight();
            }
        }

        /// <summary>
        /// Turn off light
        /// </summary>
        protected override void finalize()
        {
            // The light is forced off on shutdown no matter what state Enabled holds.
            _machine.WMIO.TurnOffFlashLight();
        }
    }
}
