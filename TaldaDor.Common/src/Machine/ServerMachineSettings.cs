/*
 * Holds the server-side settings tree: status flags, display-only system information strings, and
 * settings objects for the readers, service server, touch, hotkeys, IO devices and batteries.
 * ServerMachineBase fills these settings objects by reference from its devices. Every property
 * except Name is a DataMember whose setter raises a notification with its own name. Only the six
 * information strings carry Parameter attributes, each with an empty default, StoreType.User and a
 * Display type.
 */
using TaldaDor.Common.Communication;
using TaldaDor.Common.Devices;
using TaldaDor.Common.Model;
using System.Runtime.Serialization;

namespace TaldaDor.Common.Machine
{
    [DataContract]
    public class ServerMachineSettings : SettingsBase
    {
        /// <summary>
        /// Not a DataMember, so it is not part of the data contract, and its setter is private.
        /// </summary>
        public string Name { get; private set; } = "Settings";

        /// <summary>
        /// The flags from Applied to DeviceChanged have neither Order nor Parameter attributes.
        /// </summary>
        private bool _Applied;
        [DataMember]
        public bool Applied
        {
            get { return _Applied; }
            set { _Applied = value; NotifyPropertyChanged("Applied"); }
        }

        private bool _CycleTouch;
        [DataMember]
        public bool CycleTouch
        {
            get { return _CycleTouch; }
            set { _CycleTouch = value; NotifyPropertyChanged("CycleTouch"); }
        }

        private bool _ServerSaved;
        [DataMember]
        public bool ServerSaved
        {
            get { return _ServerSaved; }
            set { _ServerSaved = value; NotifyPropertyChanged("ServerSaved"); }
        }

        private bool _ClientSaved;
        [DataMember]
        public bool ClientSaved
        {
            get { return _ClientSaved; }
            set { _ClientSaved = value; NotifyPropertyChanged("ClientSaved"); }
        }

        private bool _DeviceChanged;
        [DataMember]
        public bool DeviceChanged
        {
            get { return _DeviceChanged; }
            set { _DeviceChanged = value; NotifyPropertyChanged("DeviceChanged"); }
        }

        /// <summary>
        /// The first of six display-only information strings, numbered Order 1 to 6.
        /// </summary>
        private string _TaldaDorVersion;
        [DataMember]
        [Order(1)]
        [Parameter("", StoreType.User, PermissionLevel.User, ParameterType.Display)]
        public string TaldaDorVersion
        {
            get { return _TaldaDorVersion; }
            set { _TaldaDorVersion = value; NotifyPropertyChanged("TaldaDorVersion"); }
        }

        private string _OSVersion;
        [DataMember]
        [Order(2)]
        [Parameter("", StoreType.User, PermissionLevel.User, ParameterType.Display)]
        public string OSVersion
        {
            get { return _OSVersion; }
            set { _OSVersion = value; NotifyPropertyChanged("OSVersion"); }
        }

        private string _BIOSVersion;
        [DataMember]
        [Order(3)]
        [Parameter("", StoreType.User, PermissionLevel.User, ParameterType.Display)]
        public string BIOSVersion
        {
            get { return _BIOSVersion; }
            set { _BIOSVersion = value; NotifyPropertyChanged("BIOSVersion"); }
        }

        private string _ECVersion;
        [DataMember]
        [Order(4)]
        [Parameter("", StoreType.User, PermissionLevel.User, ParameterType.Display)]
        public string ECVersion
        {
            get { return _ECVersion; }
            set { _ECVersion = value; NotifyPropertyChanged("ECVersion"); }
        }

        private string _ModelName;
        [DataMember]
        [Order(5)]
        [Parameter("", StoreType.User, PermissionLevel.User, ParameterType.Display)]
        public string ModelName
        {
            get { return _ModelName; }
            set { _ModelName = value; NotifyPropertyChanged("ModelName"); }
        }

        private string _SerialNumber;
        [DataMember]
        [Order(6)]
        [Parameter("", StoreType.User, PermissionLevel.User, ParameterType.Display)]
        public string SerialNumber
        {
            get { return _SerialNumber; }
            set { _SerialNumber = value; NotifyPropertyChanged("SerialNumber"); }
        }

        /// <summary>
        /// ServerMachineBase sets this to WMIO.DeviceList; it shares Order(6) with SerialNumber.
        /// </summary>
        private IODevice[] _Devices;
        [DataMember]
        [Order(6)]
        public IODevice[] Devices
        {
            get { return _Devices; }
            set { _Devices = value; NotifyPropertyChanged("Devices"); }
        }

        private bool _BusyVisible;
        [DataMember]
        public bool BusyVisible
        {
            get { return _BusyVisible; }
            set { _BusyVisible = value; NotifyPropertyChanged("BusyVisible"); }
        }

        /// <summary>
        /// Holds the same ReaderSettings object as BarcodeReader, assigned in ServerMachineBase, so
        /// a change made through either reference shows in both. RFIDSettings is linked to
        /// RFIDReader the same way.
        /// </summary>
        private ReaderSettings _BarcodeSettings;
        [DataMember]
        [Order(2)]
        public ReaderSettings BarcodeSettings
        {
            get { return _BarcodeSettings; }
            set { _BarcodeSettings = value; NotifyPropertyChanged("BarcodeSettings"); }
        }

        private ReaderSettings _RFIDSettings;
        [DataMember]
        [Order(3)]
        public ReaderSettings RFIDSettings
        {
            get { return _RFIDSettings; }
            set { _RFIDSettings = value; NotifyPropertyChanged("RFIDSettings"); }
        }

        /// <summary>
        /// The ServerMachineBase constructor takes this from ServiceServer._settings.
        /// </summary>
        private ServiceServerSettings _ServiceServerSettings;
        [DataMember]
        [Order(5)]
        public ServiceServerSettings ServiceServerSettings
        {
            get { return _ServiceServerSettings; }
            set { _ServiceServerSettings = value; NotifyPropertyChanged("ServiceServerSettings"); }
        }

        /// <summary>
        /// Set from WMIO.Touch; its Order(1) equals that of TaldaDorVersion.
        /// </summary>
        private TouchSettings _Touch;
        [DataMember]
        [Order(1)]
        public TouchSettings Touch
        {
            get { return _Touch; }
            set { _Touch = value; NotifyPropertyChanged("Touch"); }
        }

        /// <summary>
        /// The ServerMachineBase constructor replaces this with six FunctionKey entries. Fn1 and
        /// Fn2, each with a long variant, use ExecuteProcess; plus and minus use VolumeControl.
        /// </summary>
        private Hotkeys _Hotkeys;
        [DataMember]
        [Order(4)]
        public Hotkeys Hotkeys
        {
            get { return _Hotkeys; }
            set { _Hotkeys = value; NotifyPropertyChanged("Hotkeys"); }
        }
       
        /// <summary>
        /// TriggerClose, ClientOpened, TriggerReset and ClientLoaded are plain flags with no Order
        /// or Parameter attributes.
        /// </summary>
        private bool _TriggerClose;
        [DataMember]
        public bool TriggerClose
        {
            get { return _TriggerClose; }
            set { _TriggerClose = value; NotifyPropertyChanged("TriggerClose"); }
        }

        private bool _ClientOpened;
        [DataMember]
        public bool ClientOpened
        {
            get { return _ClientOpened; }
            set { _ClientOpened = value; NotifyPropertyChanged("ClientOpened"); }
        }

        private bool _TriggerReset;
        [DataMember]
        public bool TriggerReset
        {
            get { return _TriggerReset; }
            set { _TriggerReset = value; NotifyPropertyChanged("TriggerReset"); }
        }

        private bool _ClientLoaded;
        [DataMember]
        public bool ClientLoaded
        {
            get { return _ClientLoaded; }
            set { _ClientLoaded = value; NotifyPropertyChanged("ClientLoaded"); }
        }

        /// <summary>
        /// ServerMachineBase stores two entries here: the internal battery first, then the external
        /// one.
        /// </summary>
        private BatteryModel[] _Batteries;
        [DataMember]
        public BatteryModel[] Batteries
        {
            get { return _Batteries; }
            set { _Batteries = value; NotifyPropertyChanged("Batteries"); }
        }
        
        /// <summary>
        /// A DataMember string with no Order or Parameter attribute.
        /// </summary>
        private string _LogToPath;
        [DataMember]
        public string LogToPath
        {
            get { return _LogToPath; }
            set { _LogToPath = value; NotifyPropertyChanged("LogToPath"); }
        }
    }

}
