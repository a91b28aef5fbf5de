/*
 * Describes one configurable key action whose KeyType selects between launching a process and
 * sending a key combination. The process fields (ExecutionPath, Arguments, UseShellExecute) carry
 * ConditionalParameter attributes naming KeyType with ExecuteProcess, and the hotkey fields (Alt,
 * Ctrl, Shift, Windows, Key) carry ones naming KeyType with Hotkey. KeyCode turns the stored Key
 * name into a WindowsInput virtual key code through the static _keyCodes table. Every property
 * setter raises a change notification, and the Parameter-marked properties are written to and read
 * from the registry by the reflection passes inherited from SettingsBase.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using WindowsInput.Native;

namespace TaldaDor.Common.Model
{
    /// <summary>
    /// NameID is inherited from SettingsBase; when FunctionKey objects sit in an array of a
    /// settings object, each one is saved and loaded under a registry key named after its NameID.
    /// </summary>
    [DataContract]
    public class FunctionKey : SettingsBase
    {
        // Key names mapped to the virtual key codes sent for them.
        private static readonly Dictionary<string, VirtualKeyCode> _keyCodes = new Dictionary<string, VirtualKeyCode>
        {
            { "Tab", VirtualKeyCode.TAB },
            { "Space", VirtualKeyCode.SPACE },
            { "PageUp", VirtualKeyCode.PRIOR },
            { "PageDown", VirtualKeyCode.NEXT },
            { "End", VirtualKeyCode.END },
            { "Home", VirtualKeyCode.HOME },
            { "Left", VirtualKeyCode.LEFT },
            { "Up", VirtualKeyCode.UP },
            { "Right", VirtualKeyCode.RIGHT },
            { "Down", VirtualKeyCode.DOWN },
            { "0", VirtualKeyCode.VK_0 },
            { "1", VirtualKeyCode.VK_1 },
            { "2", VirtualKeyCode.VK_2 },
            { "3", VirtualKeyCode.VK_3 },
            { "4", VirtualKeyCode.VK_4 },
            { "5", VirtualKeyCode.VK_5 },
            { "6", VirtualKeyCode.VK_6 },
            { "7", VirtualKeyCode.VK_7 },
            { "8", VirtualKeyCode.VK_8 },
            { "9", VirtualKeyCode.VK_9 },
            { "Multiply", VirtualKeyCode.MULTIPLY },
            { "Add", VirtualKeyCode.ADD },
            { "Separator", VirtualKeyCode.SEPARATOR },
            { "Subtract", VirtualKeyCode.SUBTRACT },
            { "Decimal", VirtualKeyCode.DECIMAL },
            { "Divide", VirtualKeyCode.DIVIDE },
            { "A", VirtualKeyCode.VK_A },
            { "B", VirtualKeyCode.VK_B },
            { "C", VirtualKeyCode.VK_C },
            { "D", VirtualKeyCode.VK_D },
            { "E", VirtualKeyCode.VK_E },
            { "F", VirtualKeyCode.VK_F },
            { "G", VirtualKeyCode.VK_G },
            { "H", VirtualKeyCode.VK_H },
            { "I", VirtualKeyCode.VK_I },
            { "J", VirtualKeyCode.VK_J },
            { "K", VirtualKeyCode.VK_K },
            { "L", VirtualKeyCode.VK_L },
            { "M", VirtualKeyCode.VK_M },
            { "N", VirtualKeyCode.VK_N },
            { "O", VirtualKeyCode.VK_O },
            { "P", VirtualKeyCode.VK_P },
            { "Q", VirtualKeyCode.VK_Q },
            { "R", VirtualKeyCode.VK_R },
            { "S", VirtualKeyCode.VK_S },
            { "T", VirtualKeyCode.VK_T },
            { "U", VirtualKeyCode.VK_U },
            { "V", VirtualKeyCode.VK_V },
            { "W", VirtualKeyCode.VK_W },
            { "X", VirtualKeyCode.VK_X },
            { "Y", VirtualKeyCode.VK_Y },
            { "Z", VirtualKeyCode.VK_Z },
        };

        // Backing fields for properties
        private FunctionType _KeyType;
        /// <summary>
        /// _ExecutionPath and _Arguments start as null; a save writes a null string as an empty
        /// registry value, so after a save and a load they come back as empty strings.
        /// </summary>
        private string _ExecutionPath;
        private string _Arguments;
        private bool _UseShellExecute;
        private bool _Alt;
        private bool _Ctrl;
        private bool _Shift;
        private bool _Windows;
        private string _Key;

        /// <summary>
        /// Saved as the enum name. On load, a name that Enum.Parse rejects falls back to the first
        /// name from FunctionType's GetEnumNames, while an undefined number such as "42" falls back
        /// to the attribute default.
        /// </summary>
        [DataMember]
        [Order(1)]
        [Parameter(FunctionType.ExecuteProcess, StoreType.User, PermissionLevel.User)]
        public FunctionType KeyType
        {
            get => _KeyType;
            set
            {
                _KeyType = value;
                // Raised on every assignment, even of an equal value, so listeners cannot rely on
                // it meaning a real change.
                NotifyPropertyChanged(nameof(KeyType));
            }
        }

        [DataMember]
        [Parameter("", StoreType.User, PermissionLevel.User, ParameterType.Text, null, Type = ParameterType.Path)]
        [Order(2)]
        [ConditionalParameter("KeyType", "ExecuteProcess")]
        public string ExecutionPath
        {
            get => _ExecutionPath;
            set
            {
                _ExecutionPath = value;
                NotifyPropertyChanged(nameof(ExecutionPath));
            }
        }

        [DataMember]
        [Parameter("", StoreType.User, PermissionLevel.User, ParameterType.Text, null)]
        [ConditionalParameter("KeyType", "ExecuteProcess")]
        [Order(3)]
        public string Arguments
        {
            get => _Arguments;
            set
            {
                _Arguments = value;
                NotifyPropertyChanged(nameof(Arguments));
            }
        }

        /// <summary>
        /// Booleans are stored as the exact text True or False; on load anything other than exactly
        /// "True", such as "true" or "1", sets false.
        /// </summary>
        [DataMember]
        [Parameter(false, StoreType.User, PermissionLevel.User)]
        [Order(4)]
        [ConditionalParameter("KeyType", "ExecuteProcess")]
        public bool UseShellExecute
        {
            get => _UseShellExecute;
            set
            {
                _UseShellExecute = value;
                NotifyPropertyChanged(nameof(UseShellExecute));
            }
        }

        [DataMember]
        [Parameter(false, StoreType.User, PermissionLevel.User)]
        [ConditionalParameter("KeyType", "Hotkey")]
        [Order(10)]
        public bool Alt
        {
            get => _Alt;
            set
            {
                _Alt = value;
                NotifyPropertyChanged(nameof(Alt));
            }
        }

        [DataMember]
        [Parameter(false, StoreType.User, PermissionLevel.User)]
        [ConditionalParameter("KeyType", "Hotkey")]
        [Order(11)]
        public bool Ctrl
        {
            get => _Ctrl;
            set
            {
                _Ctrl = value;
                NotifyPropertyChanged(nameof(Ctrl));
            }
        }

        [DataMember]
        [Parameter(false, StoreType.User, PermissionLevel.User)]
        [ConditionalParameter("KeyType", "Hotkey")]
        [Order(12)]
        public bool Shift
        {
            get => _Shift;
            set
            {
                _Shift = value;
                NotifyPropertyChanged(nameof(Shift));
            }
        }

        [DataMember]
        [Parameter(false, StoreType.User, PermissionLevel.User)]
        [ConditionalParameter("KeyType", "Hotkey")]
        [Order(13)]
        public bool Windows
        {
            get => _Windows;
            set
            {
                _Windows = value;
                NotifyPropertyChanged(nameof(Windows));
            }
        }

        /// <summary>
        /// Each name in this options list has an entry in _keyCodes (the digits appear in a
        /// different order but cover the same ten names), so a Key picked from it maps to its own
        /// code in KeyCode.
        /// </summary>
        [DataMember]
        [Parameter("Tab", StoreType.User, PermissionLevel.User, ParameterType.Text, new[]
        {
            "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M",
            "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z",
            "Tab", "Space", "PageUp", "PageDown", "End", "Home", "Left", "Up", "Right", "Down",
            "1", "2", "3", "4", "5", "6", "7", "8", "9", "0",
            "Multiply", "Add", "Separator", "Subtract", "Decimal", "Divide"
        })]
        [ConditionalParameter("KeyType", "Hotkey")]
        [Order(20)]
        public string Key
        {
            get => _Key;
            set
            {
                _Key = value;
                NotifyPropertyChanged(nameof(Key));
            }
        }

        /// <summary>
        /// Gets the virtual key code for the configured key; Tab if the key is unknown.
        /// </summary>
        /// <returns>The virtual key code.</returns>
        public VirtualKeyCode KeyCode()
        {
            // Lookup uses the dictionary's default ordinal, case-sensitive comparison: "PageUp"
            // yields PRIOR, while "pageup", an empty string or null all fall through to TAB. The
            // null test comes first because TryGetValue throws on a null key.
            if (Key != null && _keyCodes.TryGetValue(Key, out var code))
            {
                return code;
            }
            return VirtualKeyCode.TAB;
        }
    }
}
