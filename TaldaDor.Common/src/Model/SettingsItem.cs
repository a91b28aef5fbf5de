using System.Runtime.Serialization;

namespace TaldaDor.Common.Model
{
    /// <summary>
    /// A node of the settings tree. It holds parameters and optional child nodes.
    /// </summary>
    [DataContract]
    public class SettingsItem : NotifyBase
    {
        // Backing fields for properties
        private string _Name;
        private SettingsItem[] _Subitems;
        private SettingsParam[] _Parameters;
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
        public SettingsItem[] SubItems
        {
            get => _Subitems;
            set
            {
                _Subitems = value;
                NotifyPropertyChanged(nameof(SubItems));
            }
        }

        [DataMember]
        public SettingsParam[] Parameters
        {
            get => _Parameters;
            set
            {
                _Parameters = value;
                NotifyPropertyChanged(nameof(Parameters));
            }
        }

        [DataMember]
        public int Order
        {
            get => _Order;
            set
            {
                _Order = value;
                NotifyPropertyChanged(nameof(Order));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsItem"/> class.
        /// </summary>
        /// <param name="name">The name of the settings item.</param>
        /// <param name="subitems">Sub-items belonging to this settings item.</param>
        /// <param name="parameters">Parameters associated with this settings item.</param>
        public SettingsItem(string name, SettingsItem[] subitems, SettingsParam[] parameters)
        {
            // Order is not set here and stays 0 until assigned.
            Name = name;
            SubItems = subitems;
            Parameters = parameters;
        }

        /// <summary>
        /// Calculates the total number of parameters including parameters from sub-items recursively.
        /// </summary>
        /// <returns>Total count of parameters.</returns>
        public int ParamCount()
        {
            // Parameters must not be null, though SubItems may be. For example, 2 own parameters
            // with children holding 3 and 1 gives 6.
            int count = Parameters.Length;
            if (SubItems != null)
            {
                foreach (var s in SubItems)
                {
                    count += s.ParamCount();
                }
            }
            return count;
        }
    }
}
