using TaldaDor.Common.Machine;

namespace TaldaDor.Common.Tasks
{
    /// <summary>
    /// Steps the touch mode in the firmware when a client asks for it with CycleTouch
    /// </summary>
    public class TouchCycleTask : MachineTask<ServerMachineBase>
    {
        /// <summary>
        /// Initing task
        /// </summary>
        /// <param name="name">Name of the task</param>
        /// <param name="machine">Owner machine</param>
        public TouchCycleTask(string name, ServerMachineBase machine) : base(name, machine) { }

        /// <summary>
        /// Nothing to do here
        /// </summary>
        protected override void init() { }

        /// <summary>
        /// Run while the machine and the WMIO run
        /// </summary>
        /// <returns></returns>
        protected override bool canRun()
        {
            return checkDevices(_machine, _machine.WMIO);
        }

        /// <summary>
        /// Cycle the touch mode once and clear the request
        /// </summary>
        protected override void run()
        {
            if (_machine.RootSettings.ServerSettings.CycleTouch)
            {
                _machine.WMIO.CycleTouchSettings();
                _machine.RootSettings.ServerSettings.CycleTouch = false;
            }
        }

        /// <summary>
        /// Nothing to do here
        /// </summary>
        protected override void finalize() { }
    }
}
