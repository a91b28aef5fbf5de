/*
 * Line-process task whose run step processes the barcode reader with the server's barcode
 * settings, and which never reports itself done.
 */
using TaldaDor.Common.Devices;
using TaldaDor.Common.Machine;

namespace TaldaDor.Common.Tasks
{
    public class NormalLineProcessTask : LineProcessTask
    {
        public NormalLineProcessTask(ClientMachineBase machine, IODeviceType device) : base(machine, device) { }

        protected override void run()
        {
            ProcessBarcodeReader(_machine.RootSettings.ServerSettings.BarcodeSettings);
        }

        /// <summary>
        /// Returning a constant false means completion is never signalled from here.
        /// </summary>
        protected override bool IsDone()
        {
            return false;
        }
    }
}
