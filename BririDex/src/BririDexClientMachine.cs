/*
 * Sets up the client-side machine, which has one service client device and a fixed set of control
 * tasks. CreateDevices builds the client, stores it on the machine and returns it as the only
 * device. CreateTasks returns settings, kill, line-processing, and battery popup tasks.
 */
using TaldaDor.Common.Communication;
using TaldaDor.Common.Machine;
using System.Runtime.Serialization;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Tasks;
using TaldaDor.Serial;
using TaldaDor.RvcLib;
using TaldaDor.RF521.Tasks;

namespace BririDex
{
    [DataContract]
    public class BririDexClientMachineSettings : ClientMachineSettings
    {
    }

    public class BririDexClientMachine : ClientMachineBase
    {
        public BririDexClientMachine(string name, BririDexClientMachineSettings settings) : base(name, settings) { }
        protected override Device[] CreateDevices()
        {
            // Client is stored on the machine as well as returned, so code holding the machine can
            // reach the same instance.
            this.Client = new TaldaDorClient("ServiceClient", new ServiceClientSettings());
            return new Device[] { this.Client };
        }

        protected override ControlTask[] CreateTasks()
        {
            // The two line tasks differ only in IO type: HOT_POINT for the normal line and RFID
            // for the RF line.
            return new ControlTask[]
            {
                new ClientSettingsTask<BririDexClientMachine>(this),
                new KillClientTask(this),
                new NormalLineProcessTask(this,IODeviceType.HOT_POINT),
                new RFLineProcessTask(this,IODeviceType.RFID),
                new BatteryPopupTask("Popup",this)
            };
        }
    }
}
