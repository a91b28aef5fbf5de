/*
 * Abstract DataContract settings type with no members; its protected constructor lets only derived
 * classes create instances.
 */
using TaldaDor.Common.Devices;
using TaldaDor.Common.Model;
using System.Runtime.Serialization;

namespace TaldaDor.Common.Machine
{
    [DataContract]
    public abstract class MachineSettings : DeviceSettings
    {
        
        protected MachineSettings() { 
        }
    }
}
