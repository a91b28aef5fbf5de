/*
 * Holds the state a settings configurator binds to: the root settings items, the current
 * selection, the chosen permission view mode and the modes offered for choosing. Each setter
 * stores the new value and then calls NotifyPropertyChanged with the property's name, even when
 * the value did not change.
 */
using TaldaDor.Common.Model;

namespace TaldaDor.Common.Configurator
{
    public class ConfiguratorModel : NotifyBase
    {
        public SettingsItem[] RootItem
        {
            get
            {
                return _RootItem;
            }

            set
            {
                _RootItem = value;
                NotifyPropertyChanged("RootItem");
            }
        }
        public SettingsItem SelectedItem
        {
            get
            {
                return _SelectedItem;
            }

            set
            {
                _SelectedItem = value;
                NotifyPropertyChanged("SelectedItem");
            }
        }
        public PermissionLevel SelectedViewMode
        {
            get
            {
                return _SelectedViewMode;
            }

            set
            {
                _SelectedViewMode = value;
                NotifyPropertyChanged("SelectedViewMode");
            }
        }
        public PermissionLevel[] ViewModes
        {
            get
            {
                return _ViewModes;
            }

            set
            {
                _ViewModes = value;
                NotifyPropertyChanged("ViewModes");
            }
        }


        SettingsItem[] _RootItem;
        SettingsItem _SelectedItem;
        PermissionLevel _SelectedViewMode;
        /// <summary>
        /// Offers these four modes in this order until ViewModes is replaced; SelectedViewMode is
        /// not set here, so it starts at the enum's default value.
        /// </summary>
        PermissionLevel[] _ViewModes = new PermissionLevel[] { PermissionLevel.User, PermissionLevel.Advanced, PermissionLevel.Admin, PermissionLevel.Service };
    }
}
