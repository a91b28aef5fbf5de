/*
 * Holds a reader's settings: its serial port and the list of available ports, the reading mode,
 * the last read code in two forms, and a set of per-reader options. Every setter stores the value
 * and raises a notification with the property's own name, so renaming a property means updating
 * that string too. Most properties carry a ConditionalParameter that names InputReaderMode with
 * the text "VirtualKeyboard". Condition values are written the way ToString renders them for bool
 * and enum values, such as "True" and "Filter".
 */
using System;
using System.Runtime.Serialization;
using TaldaDor.Common.Model;

namespace TaldaDor.Common.Devices
{
    [DataContract]
    public class ReaderSettings : DeviceSettings
    {
        /// <summary>
        /// Defaults to "COM0" and is stored with StoreType.System, unlike the user-stored options
        /// below.
        /// </summary>
        private string _Port;
        [DataMember]
        [Order(4)]
        [Parameter("COM0", StoreType.System, PermissionLevel.User, ParameterType.Text)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public String Port
        {
            get { return _Port; }
            set{ _Port = value;  NotifyPropertyChanged("Port"); }
        }

        /// <summary>
        /// ReaderDevice.UpdatePortNames fills this from SerialPort.GetPortNames. Unlike Port, it
        /// has no Parameter attribute.
        /// </summary>
        private string[] _PortNames;
        [DataMember]
        [Order(3)]
        public string[] PortNames
        {
            get { return _PortNames; }
            set { _PortNames = value; NotifyPropertyChanged("PortNames"); }
        }

        /// <summary>
        /// Defaults to ReaderMode.Normal. The ConditionalParameter entries on the other properties
        /// name this property with the value "VirtualKeyboard".
        /// </summary>
        private ReaderMode _InputReaderMode;
        [DataMember]
        [Order(1)]
        [Parameter(ReaderMode.Normal, StoreType.User, PermissionLevel.User)]
        public ReaderMode InputReaderMode
        {
            get { return _InputReaderMode; }
            set { _InputReaderMode = value; NotifyPropertyChanged("InputReaderMode"); }
        }

        /// <summary>
        /// Uses StoreType.None and an empty default, as does the raw counterpart below.
        /// </summary>
        private String _LastReadedCode;
        [DataMember]
        [Order(2)]
        [Parameter("", StoreType.None, PermissionLevel.User, ParameterType.Text, null, Type = ParameterType.Display)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public String LastReadedCode
        {
            get { return _LastReadedCode; }
            set { _LastReadedCode = value; NotifyPropertyChanged("LastReadedCode"); }
        }

        /// <summary>
        /// Matches LastReadedCode except for PermissionLevel.Service instead of User; it shares
        /// Order(3) with PortNames.
        /// </summary>
        private String _LastReadedCodeRaw;
        [DataMember]
        [Order(3)]
        [Parameter("", StoreType.None, PermissionLevel.Service, ParameterType.Text, null, Type = ParameterType.Display)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public String LastReadedCodeRaw
        {
            get { return _LastReadedCodeRaw; }
            set { _LastReadedCodeRaw = value; NotifyPropertyChanged("LastReadedCodeRaw"); }
        }

        private bool _PlaySound;
        [DataMember]
        [Order(8)]
        [Parameter(false, StoreType.User, PermissionLevel.User)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public bool PlaySound
        {
            get { return _PlaySound; }
            set { _PlaySound = value; NotifyPropertyChanged("PlaySound"); }
        }

        private bool _OpenURL;
        [DataMember]
        [Order(9)]
        [Parameter(false, StoreType.User, PermissionLevel.User)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public bool OpenURL
        {
            get { return _OpenURL; }
            set { _OpenURL = value; NotifyPropertyChanged("OpenURL"); }
        }

        private bool _UsePrefix;
        [DataMember]
        [Order(10)]
        [Parameter(false, StoreType.User, PermissionLevel.User)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public bool UsePrefix
        {
            get { return _UsePrefix; }
            set { _UsePrefix = value; NotifyPropertyChanged("UsePrefix"); }
        }

        /// <summary>
        /// Carries two ConditionalParameter entries, one on InputReaderMode and one on UsePrefix
        /// with "True"; Suffix is paired with UseSuffix the same way.
        /// </summary>
        private String _Prefix;
        [DataMember]
        [Order(11)]
        [Parameter("", StoreType.User, PermissionLevel.User, ParameterType.Text)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        [ConditionalParameter("UsePrefix", "True")]
        public String Prefix
        {
            get { return _Prefix; }
            set { _Prefix = value; NotifyPropertyChanged("Prefix"); }
        }

        private bool _UseSuffix;
        [DataMember]
        [Order(12)]
        [Parameter(false, StoreType.User, PermissionLevel.User)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public bool UseSuffix
        {
            get { return _UseSuffix; }
            set { _UseSuffix = value; NotifyPropertyChanged("UseSuffix"); }
        }

        private String _Suffix;
        [DataMember]
        [Order(13)]
        [Parameter("", StoreType.User, PermissionLevel.User, ParameterType.Text)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        [ConditionalParameter("UseSuffix", "True")]
        public String Suffix
        {
            get { return _Suffix; }
            set { _Suffix = value; NotifyPropertyChanged("Suffix"); }
        }

        private bool _AddEnter;
        [DataMember]
        [Order(14)]
        [Parameter(false, StoreType.User, PermissionLevel.User)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public bool AddEnter
        {
            get { return _AddEnter; }
            set { _AddEnter = value; NotifyPropertyChanged("AddEnter"); }
        }
        /// <summary>
        /// Shares Order(14) with AddEnter.
        /// </summary>
        private bool _AddNewLine;
        [DataMember]
        [Order(14)]
        [Parameter(false, StoreType.User, PermissionLevel.User)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public bool AddNewLine
        {
            get { return _AddNewLine; }
            set { _AddNewLine = value; NotifyPropertyChanged("AddNewLine"); }
        }

        private bool _AddTab;
        [DataMember]
        [Order(15)]
        [Parameter(false, StoreType.User, PermissionLevel.User)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public bool AddTab
        {
            get { return _AddTab; }
            set { _AddTab = value; NotifyPropertyChanged("AddTab"); }
        }

        /// <summary>
        /// Defaults to RegexMode.Filter. RegexFilter names this property with "Filter", and
        /// RegexReplace names it with "Replace".
        /// </summary>
        private RegexMode _RegMode;
        [DataMember]
        [Order(20)]
        [Parameter(RegexMode.Filter, StoreType.User, PermissionLevel.User)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public RegexMode RegMode
        {
            get { return _RegMode; }
            set { _RegMode = value; NotifyPropertyChanged("RegMode"); }
        }

        /// <summary>
        /// The backing field is named _Regex, but the notification uses the property name
        /// RegexFilter.
        /// </summary>
        private String _Regex;
        [DataMember]
        [Order(21)]
        [Parameter("", StoreType.User, PermissionLevel.User, ParameterType.Text)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        [ConditionalParameter("RegMode", "Filter")]
        public String RegexFilter
        {
            get { return _Regex; }
            set { _Regex = value; NotifyPropertyChanged("RegexFilter"); }
        }
        private String _RegexReplace;
        [DataMember]
        [Order(22)]
        [Parameter("", StoreType.User, PermissionLevel.User, ParameterType.Text)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        [ConditionalParameter("RegMode", "Replace")]
        public String RegexReplace
        {
            get { return _RegexReplace; }
            set { _RegexReplace = value; NotifyPropertyChanged("RegexReplace"); }
        }

        private Boolean _AntiRepeat;
        [DataMember]
        [Order(56)]
        [Parameter(false, StoreType.User, PermissionLevel.User)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        public Boolean AntiRepeat
        {
            get { return _AntiRepeat; }
            set { _AntiRepeat = value; NotifyPropertyChanged("AntiRepeat"); }
        }

        /// <summary>
        /// Defaults to 5. Besides InputReaderMode, its conditions also name AntiRepeat with "True".
        /// </summary>
        private int _AntiRepeatMeltdown;
        [DataMember]
        [Order(57)]
        [Parameter(5, StoreType.User, PermissionLevel.User)]
        [ConditionalParameter("InputReaderMode", "VirtualKeyboard")]
        [ConditionalParameter("AntiRepeat", "True")]
        public int AntiRepeatMeltdown
        {
            get { return _AntiRepeatMeltdown; }
            set { _AntiRepeatMeltdown = value; NotifyPropertyChanged("AntiRepeatMeltdown"); }
        }

        /// <summary>
        /// Has only DataMember, with no Order or Parameter attribute.
        /// </summary>
        private String _LineToSend;
        [DataMember]
        public String LineToSend
        {
            get { return _LineToSend; }
            set { _LineToSend = value; NotifyPropertyChanged("LineToSend"); }
        }
    }
}
