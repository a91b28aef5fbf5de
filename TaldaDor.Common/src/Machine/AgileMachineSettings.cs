/*
 * Holds a machine's settings as two serializable halves, client and server, each raising a
 * property-change notification under its own name whenever it is replaced.
 */
using System.Runtime.Serialization;

namespace TaldaDor.Common.Machine
{
    [DataContract]  // Required for serialization/deserialization.
    public class AgileMachineSettings : MachineSettings
    {
        private ClientMachineSettings _ClientSettings;
        [DataMember]
        [Order(2)]
        public ClientMachineSettings ClientSettings { get { return _ClientSettings; } set { _ClientSettings = value; NotifyPropertyChanged("ClientSettings"); } }

        private ServerMachineSettings _ServerSettings;
        [DataMember]
        [Order(2)]
        public ServerMachineSettings ServerSettings { get { return _ServerSettings; } set { _ServerSettings = value; NotifyPropertyChanged("ServerSettings"); } }


    }
}
