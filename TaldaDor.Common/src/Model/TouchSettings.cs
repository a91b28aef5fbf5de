/*
 * Holds touch and mouse mode settings as a SettingsBase. Model and Version are Display parameters,
 * which the registry passes skip, while Touch and Mouse are enum parameters marked with the User
 * store type and saved by name.
 */
using System.Runtime.Serialization;

namespace TaldaDor.Common.Model
{
    [DataContract]
    public class TouchSettings : SettingsBase
    {
        // Backing fields for properties
        private string _Model;
        private string _Version;
        private TouchMode _Touch;
        private MouseMode _Mouse;

        [DataMember]
        [Order(-2)]
        [Parameter("", StoreType.None, PermissionLevel.User, ParameterType.Text, null, Type = ParameterType.Display)]
        public string Model
        {
            get => _Model;
            set
            {
                _Model = value;
                NotifyPropertyChanged(nameof(Model));
            }
        }

        [DataMember]
        [Order(-1)]
        [Parameter("", StoreType.None, PermissionLevel.User, ParameterType.Text, null, Type = ParameterType.Display)]
        public string Version
        {
            get => _Version;
            set
            {
                _Version = value;
                NotifyPropertyChanged(nameof(Version));
            }
        }

        /// <summary>
        /// A stored name that TouchMode lacks loads as the first name from GetEnumNames, while an
        /// undefined number loads the attribute default.
        /// </summary>
        [DataMember]
        [Parameter(TouchMode.Hand, StoreType.User, PermissionLevel.User)]
        public TouchMode Touch
        {
            get => _Touch;
            set
            {
                _Touch = value;
                NotifyPropertyChanged(nameof(Touch));
            }
        }

        [DataMember]
        [Parameter(MouseMode.Multitouch, StoreType.User, PermissionLevel.User)]
        public MouseMode Mouse
        {
            get => _Mouse;
            set
            {
                _Mouse = value;
                NotifyPropertyChanged(nameof(Mouse));
            }
        }
    }
}
