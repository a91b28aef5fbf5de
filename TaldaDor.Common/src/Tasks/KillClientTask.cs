using TaldaDor.Common.Machine;

namespace TaldaDor.Common.Tasks
{
    /// <summary>
    /// Closes the client when the service stops (TriggerClose) or asks for a reset (TriggerReset)
    /// </summary>
    public class KillClientTask : MachineTask<ClientMachineBase>
    {
        private bool _closing;

        /// <summary>
        /// Initing task
        /// </summary>
        /// <param name="machine">Owner machine</param>
        public KillClientTask(ClientMachineBase machine) : base("Kill client", machine) { }

        /// <summary>
        /// Nothing to do here
        /// </summary>
        protected override void init() { }

        /// <summary>
        /// Run once the service settings are there
        /// </summary>
        /// <returns></returns>
        protected override bool canRun()
        {
            return checkDevices(_machine) && _machine.RootSettings.ServerSettings != null;
        }

        /// <summary>
        /// Close the machine once
        /// </summary>
        protected override void run()
        {
            var settings = _machine.RootSettings.ServerSettings;
            if (!_closing && (settings.TriggerClose || settings.TriggerReset))
            {
                _closing = true;
                Log.Warning("Service asked the client to close");
                _machine.MachineClosing();
            }
        }

        /// <summary>
        /// Nothing to do here
        /// </summary>
        protected override void finalize() { }
    }
}
