using TaldaDor.Common.Devices;
using TaldaDor.Common.Machine;
using TaldaDor.Common.Model;

namespace TaldaDor.Common.Tasks
{
    /// <summary>
    /// Runs a reader exactly while its module's IODevice is on and its mode is VirtualKeyboard; in
    /// Normal mode the port is left to other programs.
    /// </summary>
    public class BarcodeReaderHandlerTask : MachineTask<ServerMachineBase>
    {
        private ReaderDevice _reader;
        private IODevice _device;

        /// <summary>
        /// Initing task
        /// </summary>
        /// <param name="name">Name of the task</param>
        /// <param name="machine">Owner machine</param>
        /// <param name="reader">The reader to switch</param>
        /// <param name="device">The switch of the reader module</param>
        public BarcodeReaderHandlerTask(string name, ServerMachineBase machine, ReaderDevice reader, IODevice device) : base(name, machine)
        {
            _reader = reader;
            _device = device;
        }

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
            return checkDevices(_machine);
        }

        /// <summary>
        /// Enable or disable the reader; the machine loop then opens or releases it
        /// </summary>
        protected override void run()
        {
            bool enabled = _device.Enabled && _reader._settings.InputReaderMode == ReaderMode.VirtualKeyboard;
            if (_reader.Enabled != enabled)
            {
                _reader.Enabled = enabled;
                Log.Info("Reader " + (enabled ? "enabled" : "disabled"));
            }
        }

        /// <summary>
        /// Nothing to do here
        /// </summary>
        protected override void finalize() { }
    }
}
