/*
 * Builds the server side of the machine: it creates the device control service, the WMIO board,
 * the barcode and RFID readers and the service server, plus tasks that react to them. The
 * constructor passes RootSettings to ServiceServer.SetupModel, which needs ServiceServer already
 * set, and this class sets it only in CreateDevices.
 */
using TaldaDor.Common.Machine;
using TaldaDor.Common.Communication;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Tasks;
using TaldaDor.SSI;
using wmio2wrapper;
using TaldaDor.RF521;

namespace PelleBex
{
    public class PelleBexServerMachine : ServerMachineBase
    {
        public PelleBexServerMachine(string name, PelleBexServerMachineSettings settings) : base(name, settings)
        {
            ServiceServer.SetupModel(RootSettings);
        }

        protected override Device[] CreateDevices()
        {
            DeviceControlService = new DeviceControlServer("DeviceControlService", new DeviceControlServerSettings());
            // WMIO must exist before CreateTasks, which looks up the barcode and RFID LEDs in
            // WMIO.AllDevice.
            WMIO = new PelleBexDevice();
            BarcodeReader = new SimplifiedSSIReader("Barcode", new SimplifiedSSIReaderSettings(), true);
            RFIDReader = new RF521Reader("RFID", new RF521ReaderSettings());
            ServiceServer = new TaldaDorServer("Server", new ServiceServerSettings());
            return new Device[] { DeviceControlService, WMIO, BarcodeReader, RFIDReader, ServiceServer };
        }

        protected override ControlTask[] CreateTasks()
        {
            return new ControlTask[]{
                new ServerSettingsTask(this),
                new WMIODeviceTask(this),
                new LedLightTask(this),
                new BarcodeReaderHandlerTask("Barcode handler",this,BarcodeReader,WMIO.AllDevice[IODeviceType.BarcodeLed]),
                new BarcodeReaderHandlerTask("RFID handler",this,RFIDReader,WMIO.AllDevice[IODeviceType.RFIDLed]),
                new KeepAliveClientTask(this),
                new BatterySwitchTask("Batteries",this),
                new TouchCycleTask("Touch cycle",this)
            };
        }


    }
}
