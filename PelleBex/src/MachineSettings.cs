/*
 * Declares the server and client machine settings types as data contracts, and both only call
 * their base constructors and add nothing.
 */
using TaldaDor.Common.Machine;
using System.Runtime.Serialization;

namespace PelleBex
{
    [DataContract]
    public class PelleBexServerMachineSettings : ServerMachineSettings
    {
        public PelleBexServerMachineSettings() : base()
        {
        }
    }

    [DataContract]
    public class PelleBexClientMachineSettings : ClientMachineSettings
    {
        public PelleBexClientMachineSettings() : base()
        {
        }
    }
}
