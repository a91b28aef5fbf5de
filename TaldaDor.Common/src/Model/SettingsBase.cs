/*
 * Persists settings objects to the Windows registry by reflection, under Software\GARVETRO in
 * either the current-user or the local-machine hive. saveSettings and loadSettings walk the public
 * properties of the runtime type: a property with a ParameterAttribute whose Type is not Display
 * is converted to or from a string, a property whose type derives from SettingsBase is walked with
 * the property name appended to the path, and an array of such objects is walked with each
 * element's NameID appended as a further key. Each value is routed through save or load, which
 * choose the store from the pass's StoreType and the attribute's Store. A load sets a property
 * only when a value comes back, and parse failures fall back to defaults for enums while other
 * types keep their current value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.Win32;
using TaldaDor.Common.ModelTracer;

namespace TaldaDor.Common.Model
{
    /// <summary>
    /// NameID carries no ParameterAttribute, so it is never stored as a value itself; it only names
    /// the registry key of an array element.
    /// </summary>
    [DataContract]
    public abstract class SettingsBase : NotifyBase, IIdentifyable
    {
        /// <summary>
        /// Receives the warnings written when a stored enum value is replaced by a fallback during
        /// loadSettings.
        /// </summary>
        private static Logger _settingsLog = new Logger("Settings", null, Logger.Level.Debug);

        // Backing field for the NameID property.
        private string _Name;

        /// <summary>
        /// Gets or sets the identifier name.
        /// </summary>
        [DataMember]
        public string NameID
        {
            get => _Name;
            set
            {
                _Name = value;
                NotifyPropertyChanged(nameof(NameID));
            }
        }

        /// <summary>
        /// Array elements are addressed by their NameID in change paths, as in Devices[WIFI].
        /// </summary>
        public string ID => NameID;

        /// <summary>
        /// Saves the settings to the registry.
        /// </summary>
        /// <param name="path">The registry path.</param>
        /// <param name="type">The store type.</param>
        internal void saveSettings(string path, StoreType type)
        {
            // GetProperties returns the public instance properties of the concrete type, inherited
            // ones included, so a subclass is picked up without any registration. The Parameter
            // block and the two nesting blocks below are independent checks on each property.
            var props = GetType().GetProperties();
            foreach (var prop in props)
            {
                var param = prop.GetCustomAttribute(typeof(ParameterAttribute)) as ParameterAttribute;
                if (param != null)
                {
                    // Display parameters are excluded from both saving and loading.
                    if (param.Type != ParameterType.Display)
                    {
                        if (prop.PropertyType == typeof(string))
                        {
                            // A null text is written as an empty one, which the registry can hold.
                            save(path, prop.Name, param, prop.GetValue(this)?.ToString() ?? "", type);
                        }
                        if (prop.PropertyType == typeof(int))
                        {
                            save(path, prop.Name, param, ((int)prop.GetValue(this)).ToString(CultureInfo.InvariantCulture), type);
                        }
                        if (prop.PropertyType == typeof(long))
                        {
                            save(path, prop.Name, param, ((long)prop.GetValue(this)).ToString(CultureInfo.InvariantCulture), type);
                        }
                        if (prop.PropertyType == typeof(short))
                        {
                            save(path, prop.Name, param, ((short)prop.GetValue(this)).ToString(CultureInfo.InvariantCulture), type);
                        }
                        if (prop.PropertyType == typeof(byte))
                        {
                            save(path, prop.Name, param, ((byte)prop.GetValue(this)).ToString(CultureInfo.InvariantCulture), type);
                        }
                        if (prop.PropertyType == typeof(bool))
                        {
                            // The exact words True and False are what the bool branch of
                            // loadSettings compares against.
                            save(path, prop.Name, param, (bool)prop.GetValue(this) ? "True" : "False", type);
                        }
                        // Numbers are written with the invariant culture, so 1.5 is stored as
                        // "1.5" whatever the machine's decimal separator, matching the invariant
                        // parse on load.
                        if (prop.PropertyType == typeof(double))
                        {
                            save(path, prop.Name, param, ((double)prop.GetValue(this)).ToString(CultureInfo.InvariantCulture), type);
                        }
                        if (prop.PropertyType.IsEnum)
                        {
                            // Enums are written by name, e.g. "Hand"; a value with no defined name
                            // is written as its number.
                            save(path, prop.Name, param, prop.GetValue(this).ToString(), type);
                        }
                    }
                }

                // Nested settings objects go one key deeper: at path "A" a property named Touch is
                // saved under "A\Touch", and at the empty root path it is just "Touch", with no
                // leading separator.
                if (typeof(SettingsBase).IsAssignableFrom(prop.PropertyType))
                {
                    var p = path;
                    if (!string.IsNullOrEmpty(p))
                    {
                        p += "\\";
                    }
                    var obj = prop.GetValue(this);
                    if (obj != null)
                    {
                        (obj as SettingsBase).saveSettings(p + prop.Name, type);
                    }
                }

                // The cast below relies on array covariance, since an array of any SettingsBase
                // subclass is an IEnumerable<SettingsBase>. Elements sharing a NameID share one
                // key, so the later element's values overwrite the earlier one's.
                if (prop.PropertyType.IsArray && typeof(SettingsBase).IsAssignableFrom(prop.PropertyType.GetElementType()))
                {
                    var p = path;
                    if (!string.IsNullOrEmpty(p))
                    {
                        p += "\\";
                    }
                    var obj = prop.GetValue(this);
                    if (obj != null)
                    {
                        foreach (var o in obj as IEnumerable<SettingsBase>)
                        {
                            // Example: path "A", property Keys and an element with NameID "F1"
                            // give the key "A\Keys\F1".
                            o.saveSettings($"{p}{prop.Name}\\{o.NameID}", type);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads settings from the registry into this object.
        /// </summary>
        /// <param name="path">The registry path.</param>
        /// <param name="type">The store type.</param>
        /// <param name="useDefault">Whether to use default values if not found in the registry.</param>
        internal void loadSettings(string path, StoreType type, bool useDefault)
        {
            // Loading fills objects that already exist; it never creates nested objects or array
            // elements, it only assigns the scalar properties it finds.
            foreach (var prop in GetType().GetProperties())
            {
                var param = prop.GetCustomAttribute(typeof(ParameterAttribute)) as ParameterAttribute;
                if (param != null)
                {
                    if (param.Type != ParameterType.Display)
                    {
                        // Any exception from reading the registry or parsing a value lands in the
                        // outer catch below.
                        try
                        {
                            if (prop.PropertyType == typeof(string))
                            {
                                var s = load(path, prop.Name, param, type, useDefault);
                                var sp = prop.GetValue(this);
                                // Null from load means no value was found or the store does not
                                // apply, and the property is left as it is; an equal string is not
                                // reassigned, so no change notification fires.
                                if (s != null && (sp == null || !sp.Equals(s)))
                                {
                                    prop.SetValue(this, s);
                                }
                            }
                            if (prop.PropertyType == typeof(int))
                            {
                                var s = load(path, prop.Name, param, type, useDefault);
                                var sp = prop.GetValue(this);
                                if (s != null && (sp == null || !sp.Equals(s)))
                                {
                                    // Parsed with the invariant culture to mirror saveSettings;
                                    // text such as "abc" throws, and the outer catch then leaves
                                    // the property unchanged.
                                    prop.SetValue(this, int.Parse(s.ToString(), CultureInfo.InvariantCulture));
                                }
                            }
                            if (prop.PropertyType == typeof(long))
                            {
                                var s = load(path, prop.Name, param, type, useDefault);
                                var sp = prop.GetValue(this);
                                if (s != null && (sp == null || !sp.Equals(s)))
                                {
                                    prop.SetValue(this, long.Parse(s.ToString(), CultureInfo.InvariantCulture));
                                }
                            }
                            if (prop.PropertyType == typeof(short))
                            {
                                var s = load(path, prop.Name, param, type, useDefault);
                                var sp = prop.GetValue(this);
                                if (s != null && (sp == null || !sp.Equals(s)))
                                {
                                    // A short is parsed as an int and then cast, so in an
                                    // unchecked context "70000" becomes 4464 instead of throwing.
                                    prop.SetValue(this, (short)int.Parse(s.ToString(), CultureInfo.InvariantCulture));
                                }
                            }
                            if (prop.PropertyType == typeof(byte))
                            {
                                var s = load(path, prop.Name, param, type, useDefault);
                                var sp = prop.GetValue(this);
                                if (s != null && (sp == null || !sp.Equals(s)))
                                {
                                    // Text outside 0 to 255, e.g. "300", throws and is handled by
                                    // the outer catch, which leaves the property unchanged.
                                    prop.SetValue(this, byte.Parse(s.ToString(), CultureInfo.InvariantCulture));
                                }
                            }
                            if (prop.PropertyType == typeof(bool))
                            {
                                var s = load(path, prop.Name, param, type, useDefault);
                                var sp = prop.GetValue(this);
                                // The comparison uses the parsed bool, so only the exact text
                                // "True" gives true; "true", "1" or "False" all give false.
                                if (s != null && (sp == null || !sp.Equals(s.ToString() == "True")))
                                {
                                    prop.SetValue(this, s.ToString() == "True");
                                }
                            }
                            if (prop.PropertyType == typeof(double))
                            {
                                var s = load(path, prop.Name, param, type, useDefault);
                                var sp = prop.GetValue(this);
                                if (s != null && (sp == null || !sp.Equals(s)))
                                {
                                    prop.SetValue(this, double.Parse(s.ToString(), CultureInfo.InvariantCulture));
                                }
                            }
                            if (prop.PropertyType.IsEnum)
                            {
                                var s = load(path, prop.Name, param, type, useDefault);
                                if (s != null && !prop.GetValue(this).Equals(s))
                                {
                                    var value = s.ToString();
                                    try
                                    {
                                        // Enum.Parse accepts a name or a number. The (int)
                                        // unboxing also throws for an enum whose underlying type
                                        // is not int, which lands in the catch below.
                                        int val = (int)Enum.Parse(prop.PropertyType, value);
                                        // A number with no defined member, e.g. "42", parses but
                                        // fails IsDefined, so the attribute's default name is
                                        // parsed instead.
                                        if (!Enum.IsDefined(prop.PropertyType, val))
                                        {
                                            value = param.DefaultValue;
                                            _settingsLog.Warning($"Value error, using default {value} for {prop.Name}");
                                        }
                                        prop.SetValue(this, Enum.Parse(prop.PropertyType, value));
                                    }
                                    catch
                                    {
                                        // An unknown name falls back to the first name from
                                        // GetEnumNames, not to the attribute default.
                                        var d = prop.PropertyType.GetEnumNames()[0];
                                        _settingsLog.Warning($"Value error, using first enum value {d} for {prop.Name}");
                                        prop.SetValue(this, Enum.Parse(prop.PropertyType, d));
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // Only enum properties can recover here: Enum.Parse on any other type
                            // throws, b stays false and the property keeps its current value. A
                            // null or unparsable default also leaves it unchanged.
                            var value = param.DefaultValue;
                            object v = null;
                            bool b = true;
                            try
                            {
                                v = Enum.Parse(prop.PropertyType, value);
                            }
                            catch
                            {
                                b = false;
                            }
                            if (b)
                            {
                                prop.SetValue(this, v);
                            }
                        }
                    }
                }
                // A null nested object is skipped, so its settings stay unloaded until an instance
                // is assigned and the load runs again.
                if (typeof(SettingsBase).IsAssignableFrom(prop.PropertyType))
                {
                    var p = path;
                    if (!string.IsNullOrEmpty(p))
                    {
                        p += "\\";
                    }
                    var obj = prop.GetValue(this);
                    if (obj != null)
                    {
                        (obj as SettingsBase).loadSettings(p + prop.Name, type, useDefault);
                    }
                }

                if (prop.PropertyType.IsArray && typeof(SettingsBase).IsAssignableFrom(prop.PropertyType.GetElementType()))
                {
                    var p = path;
                    if (!string.IsNullOrEmpty(p))
                    {
                        p += "\\";
                    }
                    var obj = prop.GetValue(this);
                    if (obj != null)
                    {
                        foreach (var o in obj as IEnumerable<SettingsBase>)
                        {
                            // Elements are matched to registry keys by their current NameID; the
                            // array's length and members come from the object, not from the
                            // registry.
                            o.loadSettings($"{p}{prop.Name}\\{o.NameID}", type, useDefault);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A User pass writes only parameters whose Store is User; a System pass writes every
        /// parameter it is given, whatever its Store; any other pass writes nothing.
        /// </summary>
        private void save(string path, string name, ParameterAttribute param, object value, StoreType type)
        {
            if (param.Store == StoreType.User && type == StoreType.User)
            {
                saveUserSettings(path, name, value);
            }
            if (type == StoreType.System)
            {
                saveSystemSettings(path, name, value);
            }
        }

        /// <summary>
        /// Returns null for a User pass over a non-User parameter and for a pass that is neither
        /// User nor System; loadSettings treats null as nothing to set.
        /// </summary>
        private object load(string path, string name, ParameterAttribute param, StoreType type, bool useDefault)
        {
            if (param.Store == StoreType.User && type == StoreType.User)
            {
                return loadUserSettings(path, name, param, useDefault);
            }
            if (type == StoreType.System)
            {
                return loadSystemSettings(path, name, param);
            }
            return null;
        }

        private void saveSystemSettings(string path, string name, object value)
        {
            // The relative name contains a backslash, so OpenOrCreate never finds it among the
            // direct subkey names and calls CreateSubKey, which opens the key if it exists and
            // creates every missing level otherwise.
            using (var localSoftwareReg = Registry.LocalMachine.OpenSubKey("Software", true))
            using (var reg = localSoftwareReg.OpenOrCreate("GARVETRO\\" + path))
            {
                // saveSettings always passes a string, so the registry holds a string value that
                // the load side reads back as text.
                reg.SetValue(name, value);
            }
        }

        private object loadSystemSettings(string path, string name, ParameterAttribute param)
        {
            // Read access is enough, so a user who may not write the system store still loads it.
            using (var localSoftwareReg = Registry.LocalMachine.OpenSubKey("Software"))
            using (var reg = localSoftwareReg.OpenSubKey("GARVETRO\\" + path))
            {
                // A value or key missing from the system store always yields the attribute default.
                return reg == null ? param.DefaultValue : reg.GetValue(name, param.DefaultValue);
            }
        }

        private void saveUserSettings(string path, string name, object value)
        {
            // Opened writable so that missing keys can be created beneath it.
            using (var userSoftwareReg = Registry.CurrentUser.OpenSubKey("Software", true))
            using (var reg = userSoftwareReg.OpenOrCreate("GARVETRO\\" + path))
            {
                reg.SetValue(name, value);
            }
        }

        private object loadUserSettings(string path, string name, ParameterAttribute param, bool useDefault)
        {
            // Opened writable and created if absent, so even a load leaves the key path in place
            // under the current user.
            using (var userSoftwareReg = Registry.CurrentUser.OpenSubKey("Software", true))
            using (var reg = userSoftwareReg.OpenOrCreate("GARVETRO\\" + path))
            {
                // With useDefault, a missing value yields the attribute default; without it
                // GetValue returns null and loadSettings leaves the property as it was.
                if (useDefault)
                {
                    return reg.GetValue(name, param.DefaultValue);
                }
                return reg.GetValue(name);
            }
        }
    }
}
