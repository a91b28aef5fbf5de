using System;
using System.Runtime.Serialization;
using TaldaDor.Common.Devices;

namespace TaldaDor.Common.Model
{
    /// <summary>
    /// One I/O device switch. Type, Enabled and Pressed have no Parameter attribute, so
    /// saveSettings and loadSettings do not persist them.
    /// </summary>
    [DataContract]
    public class IODevice : SettingsBase
    {
        // Backing field to control the Enabled property for Unknown devices.
        private bool? _constant;
        private IODeviceType _Type;
        private bool _Enabled;
        private bool _Pressed;
        private bool _Visible;
        private bool _EnabledWhenLoggedOff;
        private bool _EnabledByDefault;
        private bool _EnabledLastTime;

        /// <summary>
        /// Gets the relay command used to simulate pressing this IO device.
        /// </summary>
        public RelayCommand PressCommand { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="IODevice"/> class.
        /// </summary>
        /// <param name="type">The type of the IO device.</param>
        public IODevice(IODeviceType type)
        {
            // NameID also names the registry subkey when the device is saved as an array element,
            // as in "...\Devices\Camera" for a property Devices.
            NameID = type.ToString();
            Type = type;
            _constant = null; // not constant
            CreateCommands();
        }

        /// <summary>
        /// Creates and initializes command objects (e.g., PressCommand).
        /// </summary>
        public void CreateCommands()
        {
            // The command can always execute. Executing it only sets Pressed to true, and nothing
            // in this class sets it back.
            PressCommand = new RelayCommand(p => true, P => Pressed = true);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IODevice"/> class for an unknown device.
        /// </summary>
        /// <param name="constant">Indicates whether the device is constantly enabled.</param>
        public IODevice(bool constant)
        {
            // This constructor sets neither NameID nor PressCommand, so both stay null.
            Type = IODeviceType.Unknown;
            _constant = constant;
        }

        /// <summary>
        /// Gets or sets the type of the IO device.
        /// </summary>
        [DataMember]
        public IODeviceType Type
        {
            get => _Type;
            set
            {
                _Type = value;
                NotifyPropertyChanged(nameof(Type));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the IO device is enabled.
        /// For devices of type Unknown, enabled is constant and its value is determined at construction.
        /// </summary>
        [DataMember]
        public bool Enabled
        {
            // For Unknown devices the getter returns the constructor's value, and a null value
            // reads as false. The setter still stores _Enabled and raises a notification, but the
            // getter ignores that value.
            get => Type == IODeviceType.Unknown ? (_constant ?? false) : _Enabled;
            set
            {
                _Enabled = value;
                NotifyPropertyChanged(nameof(Enabled));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the IO device is pressed.
        /// </summary>
        [DataMember]
        public bool Pressed
        {
            get => _Pressed;
            set
            {
                _Pressed = value;
                NotifyPropertyChanged(nameof(Pressed));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the IO device is visible.
        /// </summary>
        [DataMember]
        [Order(3)]
        [Parameter(true, StoreType.System, PermissionLevel.Service)]
        public bool Visible
        {
            get => _Visible;
            set
            {
                _Visible = value;
                NotifyPropertyChanged(nameof(Visible));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the IO device remains enabled when the user is logged off.
        /// </summary>
        [DataMember]
        [Parameter(false, StoreType.System, PermissionLevel.Admin)]
        public bool EnabledWhenLoggedOff
        {
            get => _EnabledWhenLoggedOff;
            set
            {
                _EnabledWhenLoggedOff = value;
                NotifyPropertyChanged(nameof(EnabledWhenLoggedOff));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the IO device is enabled by default.
        /// </summary>
        [DataMember]
        [Parameter(false, StoreType.System, PermissionLevel.Admin)]
        public bool EnabledByDefault
        {
            get => _EnabledByDefault;
            set
            {
                _EnabledByDefault = value;
                NotifyPropertyChanged(nameof(EnabledByDefault));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the IO device was enabled last time.
        /// </summary>
        [DataMember]
        [Parameter(false, StoreType.User, PermissionLevel.Service)]
        public bool EnabledLastTime
        {
            get => _EnabledLastTime;
            set
            {
                _EnabledLastTime = value;
                NotifyPropertyChanged(nameof(EnabledLastTime));
            }
        }
    }
}
