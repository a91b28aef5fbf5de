/*
 * Carries the client-side permission level and popup message as data-contract members that raise a
 * change notification named after the property on every assignment.
 */
using TaldaDor.Common.Model;
using System.Runtime.Serialization;

namespace TaldaDor.Common.Machine
{
    [DataContract]
    public class ClientMachineSettings : SettingsBase
    {
        private PermissionLevel _Level;
        [DataMember]
        public PermissionLevel Level { get { return _Level; } set { _Level = value; NotifyPropertyChanged("Level"); } }
        private string _PopupMessage;
        [DataMember]
        public string PopupMessage { get { return _PopupMessage; } set { _PopupMessage = value; NotifyPropertyChanged("PopupMessage"); } }
    }
}
