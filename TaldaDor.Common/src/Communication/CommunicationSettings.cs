/*
 * Settings for the three loopback endpoints. The model server and the client that connects to it
 * share the default port 8733, and the device control server listens on 8734. Every setter raises
 * NotifyPropertyChanged with the property's name, which is how change listeners over the settings
 * model notice edits.
 */
using System.Runtime.Serialization;
using TaldaDor.Common.Devices;

namespace TaldaDor.Common.Communication
{
    /// <summary>
    /// Settings of the service's model server; Language is the culture the client follows.
    /// </summary>
    [DataContract]
    public class ServiceServerSettings : DeviceSettings
    {
        private string _Language;
        [DataMember]
        [Parameter("en-US", StoreType.System, PermissionLevel.User)]
        public string Language
        {
            get { return _Language; }
            set { _Language = value; NotifyPropertyChanged("Language"); }
        }

        /// <summary>
        /// Port has no Parameter attribute and no DataMember, unlike Language, so it is not among
        /// the stored or serialized members.
        /// </summary>
        private int _Port = 8733;
        public int Port
        {
            get { return _Port; }
            set { _Port = value; NotifyPropertyChanged("Port"); }
        }
    }

    public class ServiceClientSettings : DeviceSettings
    {
        private int _Port = 8733;
        public int Port
        {
            get { return _Port; }
            set { _Port = value; NotifyPropertyChanged("Port"); }
        }
    }

    /// <summary>
    /// The last device request from another program; WMIODeviceTask takes it and clears it.
    /// </summary>
    public class DeviceControlServerSettings : DeviceSettings
    {
        /// <summary>
        /// Both request properties are nullable, so null can mean that no request is pending.
        /// </summary>
        private IODeviceType? _DeviceType;
        public IODeviceType? DeviceType
        {
            get { return _DeviceType; }
            set { _DeviceType = value; NotifyPropertyChanged("DeviceType"); }
        }

        private bool? _DeviceState;
        public bool? DeviceState
        {
            get { return _DeviceState; }
            set { _DeviceState = value; NotifyPropertyChanged("DeviceState"); }
        }

        private int _Port = 8734;
        public int Port
        {
            get { return _Port; }
            set { _Port = value; NotifyPropertyChanged("Port"); }
        }
    }
}
