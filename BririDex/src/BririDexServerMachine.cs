/*
 * Assembles the server-side machine. CreateDevices builds the device control server, the WMIO
 * board, a serial barcode reader, an RF521 RFID reader, an RvcLib device and the service server.
 * CreateTasks wires tasks to those devices, looking up WMIO slots by type, so HOT_POINT, RFID and
 * PAUSE must be in BririDexDevice's layout.
 */
using TaldaDor.Common.Communication;
using TaldaDor.Common.Machine;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Tasks;
using TaldaDor.RvcLib;
using TaldaDor.Serial;
using System.Runtime.Serialization;


namespace BririDex
{
    [DataContract]
    public class BririDexServerMachineSettings : ServerMachineSettings
    {
    }

    public class BririDexServerMachine : ServerMachineBase
    {
        /// <summary>
        /// Kept in a private field so CreateTasks can pass the same RvcLib device to the LED light
        /// task.
        /// </summary>
        private RvcDevice _rvc;
        public BririDexServerMachine(string name, BririDexServerMachineSettings settings) : base(name, settings)
        {
            // Relies on ServiceServer already being set; only CreateDevices assigns it here.
            this.ServiceServer.SetupModel(this.RootSettings);
        }
        protected override Device[] CreateDevices()
        {
            this.DeviceControlService = new DeviceControlServer("DeviceControlService", new DeviceControlServerSettings());
            this.WMIO = new BririDexDevice();
            this.BarcodeReader = new SerialReader("Barcode", new SerialReaderSettings(), true);
            this.RFIDReader = new TaldaDor.RF521.RF521Reader("RFID", new TaldaDor.RF521.RF521ReaderSettings());
            this.ServiceServer = new TaldaDorServer("Server", new ServiceServerSettings());
            _rvc = new RvcDevice("RvcLib control", new RvcDeviceSettings(), false);

            return new Device[]
            {
                this.DeviceControlService, this.WMIO, this.BarcodeReader, this.RFIDReader, _rvc, this.ServiceServer
            };
        }


        protected override ControlTask[] CreateTasks()
        {
            // Both reader handlers use one task type and differ in reader and WMIO slot: HOT_POINT
            // for barcode, RFID for the RF521 reader.
            return new ControlTask[]
            {
                new ServerSettingsTask(this),
                new WMIODeviceTask(this),
                new RvcLedLightTask(this, this._rvc, this.WMIO.AllDevice[IODeviceType.PAUSE]),
                new BarcodeReaderHandlerTask("Barcode handler", this, BarcodeReader, WMIO.AllDevice[IODeviceType.HOT_POINT]),
                new BarcodeReaderHandlerTask("RFID handler", this, RFIDReader, WMIO.AllDevice[IODeviceType.RFID]),
                new KeepAliveClientTask(this),
                new BatterySwitchTask("Batteries", this),
                new TouchCycleTask("Touch cycle",this),
            };
        }
    }
}
