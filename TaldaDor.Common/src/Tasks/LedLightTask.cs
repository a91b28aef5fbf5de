using TaldaDor.Common.Machine;
using TaldaDor.Common.Model;

namespace TaldaDor.Common.Tasks
{
    /// <summary>
    /// Set flash light device
    /// </summary>
    public class LedLightTask : MachineTask<ServerMachineBase>
    {
        /// <summary>
        /// Initing task
        /// </summary>
        /// <param name="machine">Owner machine</param>
        public LedLightTask(ServerMachineBase machine) : base("Led light task", machine) { }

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
            IODevice flashLight = _machine.WMIO.FlashLight;
            bool nextState = flashLight.Enabled;
            if (flashLight.Pressed)
            {
                nextState = !flashLight.Enabled;
                flashLight.Pressed = false;
            }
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
            _machine.WMIO.TurnOffFlashLight();
        }
    }
}
