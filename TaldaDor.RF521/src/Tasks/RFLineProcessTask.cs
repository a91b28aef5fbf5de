/*
 * Passes the server's RFID settings to the inherited barcode-reader routine on each run, and
 * reports itself done only for an RF521 reader set to Once mode.
 */
using TaldaDor.Common;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Tasks;

namespace TaldaDor.RF521.Tasks
{
    public class RFLineProcessTask : LineProcessTask
    {
        public RFLineProcessTask(TaldaDor.Common.Machine.ClientMachineBase machine, IODeviceType device) : base(machine, device) { }

        protected override void run()
        {
            base.ProcessBarcodeReader(_machine.RootSettings.ServerSettings.RFIDSettings);
        }

        protected override bool IsDone()
        {
            // Any other settings type, or any other mode, returns false.
            return _machine.RootSettings.ServerSettings.RFIDSettings is RF521ReaderSettings && (_machine.RootSettings.ServerSettings.RFIDSettings as RF521ReaderSettings).RFMode == RFReaderMode.Once;
        }
    }
}
