using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace TaldaDor.Common.Model
{
    /// <summary>
    /// A single setting as a string value, with its options, conditions, type and permission level.
    /// </summary>
    [DataContract]
    public class SettingsParam : NotifyBase
    {
        // Backing fields for properties
        private string _Name;
        private string _Value;
        [DataMember(Name = "OriginalValue")]
        private string _OriginalValue;
        private string[] _Options;
        private string[] _Condition;
        private string[] _ConditionValue;
        private ParameterType _Type;
        private PermissionLevel _Level;
        private int _Order;

        [DataMember]
        public string Name
        {
            get => _Name;
            set
            {
                _Name = value;
                NotifyPropertyChanged(nameof(Name));
            }
        }

        [DataMember]
        public string Value
        {
            get => _Value;
            set
            {
                _Value = value;
                NotifyPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Compares with the value given at construction, using ordinal string equality, where null
        /// equals null. Nothing here resets the baseline, which is serialized with the value; the
        /// setter only lets the data contract serializer read the member back.
        /// </summary>
        [DataMember]
        public bool IsChanged { get => _OriginalValue != Value; private set { } }

        [DataMember]
        public string[] Options
        {
            get => _Options;
            set
            {
                _Options = value;
                NotifyPropertyChanged(nameof(Options));
            }
        }

        [DataMember]
        public string[] Condition
        {
            get => _Condition;
            set
            {
                _Condition = value;
                NotifyPropertyChanged(nameof(Condition));
            }
        }

        [DataMember]
        public string[] ConditionValue
        {
            get => _ConditionValue;
            set
            {
                _ConditionValue = value;
                NotifyPropertyChanged(nameof(ConditionValue));
            }
        }

        [DataMember]
        public ParameterType Type
        {
            get => _Type;
            set
            {
                _Type = value;
                NotifyPropertyChanged(nameof(Type));
            }
        }

        [DataMember]
        public PermissionLevel Level
        {
            get => _Level;
            set
            {
                _Level = value;
                NotifyPropertyChanged(nameof(Level));
            }
        }

        /// <summary>
        /// Gets or sets the order of the parameter.
        /// The setter is internal to this assembly.
        /// </summary>
        [DataMember]
        public int Order
        {
            // Only code in this assembly may assign the order.
            get => _Order;
            internal set
            {
                _Order = value;
                NotifyPropertyChanged(nameof(Order));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsParam"/> class.
        /// </summary>
        /// <param name="name">Parameter name.</param>
        /// <param name="value">Parameter value.</param>
        /// <param name="type">Parameter type.</param>
        /// <param name="level">Permission level.</param>
        public SettingsParam(string name, string value, ParameterType type, PermissionLevel level)
        {
            Name = name;
            Value = value;
            // Captured once, as the baseline for IsChanged.
            _OriginalValue = value;
            Type = type;
            Level = level;
        }

        /// <summary>
        /// Event handler for PropertyChanged events from a source object.
        /// When the property matching the parameter name is changed on the source,
        /// this method updates the current parameter’s value.
        /// </summary>
        /// <param name="sender">The source object that raised the event.</param>
        /// <param name="e">The event argument containing the property name.</param>
        public void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Name must match the source property's name exactly. Events for other properties are
            // ignored.
            if (e.PropertyName == Name)
            {
                // Takes the first public property with that name, found by reflection on each
                // event.
                var prop = sender.GetType().GetProperties()
                                  .Where(p => p.Name == Name)
                                  .FirstOrDefault();
                if (prop != null)
                {
                    // A null property value gives a null Value. Other values are stored as their
                    // ToString text, for example "True" or an enum name.
                    Value = prop.GetValue(sender)?.ToString();
                }
            }
        }
    }
}
