using TaldaDor.Common.Machine;

namespace TaldaDor.Common.Tasks
{
    /// <summary>
    /// Shows the battery message of the service to the user
    /// </summary>
    public class BatteryPopupTask : MachineTask<ClientMachineBase>
    {
        private string _shown;

        /// <summary>
        /// Initing task
        /// </summary>
        /// <param name="name">Name of the task</param>
        /// <param name="machine">Owner machine</param>
        public BatteryPopupTask(string name, ClientMachineBase machine) : base(name, machine) { }

        /// <summary>
        /// Nothing to do here
        /// </summary>
        protected override void init() { }

        /// <summary>
        /// Run while the machine runs
        /// </summary>
        /// <returns></returns>
        protected override bool canRun()
        {
            return checkDevices(_machine) && _machine.RootSettings.ClientSettings != null;
        }

        /// <summary>
        /// Show the message each time it changes to a text, and tell when it clears
        /// </summary>
        protected override void run()
        {
            string message = _machine.RootSettings.ClientSettings.PopupMessage;
            if (message != _shown)
            {
                if (!string.IsNullOrEmpty(message))
                    Log.Warning(message);
                else
                    Log.Info("Battery message cleared");
                _shown = message;
            }
        }

        /// <summary>
        /// Nothing to do here
        /// </summary>
        protected override void finalize() { }
    }
}
