/*
 * Holds the settings shared by every device: the log level, the current state name and a state
 * message. Each setter raises a notification with its own property name. The negative Order values
 * are lower than any Order used by the derived settings here.
 */
using TaldaDor.Common.Model;
using System.Runtime.Serialization;

namespace TaldaDor.Common.Devices
{
    [DataContract]
    public class DeviceSettings : SettingsBase
    {
        private Logger.Level _LogLevel;
        [DataMember]
        [Order(-99)]
        public Logger.Level LogLevel
        {
            get { return _LogLevel; }
            set { _LogLevel = value; NotifyPropertyChanged("LogLevel"); }
        }

        /// <summary>
        /// Device.SetState writes this from the DeviceState enum name; its Parameter default
        /// "Standby" matches the state a new device enters.
        /// </summary>
        private string _State;
        [DataMember]
        [Order(-98)]
        [Parameter("Standby", StoreType.None, PermissionLevel.User, ParameterType.Display)]
        public string State
        {
            get { return _State; }
            set { _State = value; NotifyPropertyChanged("State"); }
        }

        private string _StateMessage;
        [DataMember]
        [Order(-97)]
        public string StateMessage
        {
            get { return _StateMessage; }
            set { _StateMessage = value; NotifyPropertyChanged("StateMessage"); }
        }
    }
}
