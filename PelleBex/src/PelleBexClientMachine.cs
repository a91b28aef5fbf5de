/*
 * Builds the client side of the machine: its only device is a service client, and its tasks handle
 * settings, client shutdown, barcode and RFID line processing and a battery popup.
 */
using TaldaDor.Common.Machine;
using TaldaDor.Common.Communication;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Tasks;
using TaldaDor.RF521.Tasks;

namespace PelleBex
{
    public class PelleBexClientMachine : ClientMachineBase
    {
        public PelleBexClientMachine(string name,PelleBexClientMachineSettings settings) : base(name, settings)
        {

        }

        protected override Device[] CreateDevices()
        {
            // Assigned to Client as well as returned in the device list, with a fresh
            // ServiceClientSettings each time.
            Client = new TaldaDorClient("ServiceClient",new ServiceClientSettings());
            return new Device[] {Client};
        }

        protected override ControlTask[] CreateTasks()
        {
            return new ControlTask[]{
                new ClientSettingsTask<PelleBexClientMachine>(this),
                new KillClientTask(this),     
                new NormalLineProcessTask(this,IODeviceType.BarcodeLed),
                new RFLineProcessTask(this,IODeviceType.RFIDLed),

                new BatteryPopupTask("Popup", this)
            };
        }
    }
}
