/*
 * Builds a tree of listeners over a model: each node subscribes to its object's PropertyChanged
 * and creates child listeners for property values that notify or are non-string collections. Any
 * change, its own or a child's, is reported upward through RaisePropertyChanged, and a changed
 * property first gets its child listener rebuilt for the new value. setValue and GetValue walk the
 * same tree by splitting a path at the first dot or bracket and handing the rest to the child
 * listener under that name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace TaldaDor.Common.ModelTracer
{
    /// <summary>
    /// Watches one object and keeps a child listener for each public property whose value is a
    /// notifying object or a collection, renewed when that property changes. Changes come out as
    /// paths such as "ServerSettings.Devices[WIFI].Pressed".
    /// </summary>
    public class ChildChangeListener : ChangeListener
    {
        private readonly INotifyPropertyChanged _value;
        private readonly Dictionary<string, ChangeListener> _childListeners = new Dictionary<string, ChangeListener>();

        public ChildChangeListener(INotifyPropertyChanged value, string propertyName)
        {
            _value = value;
            _propertyName = propertyName;
            Subscribe();
        }

        private void Subscribe()
        {
            _value.PropertyChanged += value_PropertyChanged;
            // ResetChildListener calls RemoveChild first, so a name that appears twice in
            // GetProperties, as with a property hidden by new, still leaves only one child.
            foreach (var prop in _value.GetType().GetProperties())
                ResetChildListener(prop.Name);
        }

        private PropertyInfo GetProperty(string name)
        {
            // The first public property of that name, as SettingsParam finds it.
            return _value.GetType().GetProperties().FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
        }

        private void ResetChildListener(string propertyName)
        {
            RemoveChild(propertyName);
            var prop = GetProperty(propertyName);
            if (prop == null || !prop.CanRead)
                return;
            var propertyValue = prop.GetValue(_value);
            // Strings are IEnumerable but are excluded so that text stays a plain leaf value; a
            // null value gets no child.
            if (propertyValue is INotifyPropertyChanged || (propertyValue is IEnumerable && !(propertyValue is string)))
            {
                var listener = ChangeListener.Create(propertyValue, propertyName);
                listener.ListenedPropertyChanged += Child_ListenedPropertyChanged;
                _childListeners.Add(propertyName, listener);
            }
        }

        private void RemoveChild(string propertyName)
        {
            if (_childListeners.TryGetValue(propertyName, out var listener))
            {
                listener.ListenedPropertyChanged -= Child_ListenedPropertyChanged;
                listener.Dispose();
                _childListeners.Remove(propertyName);
            }
        }

        private void Child_ListenedPropertyChanged(object sender, ListenedPropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName, null);
        }

        private void value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Rebuilding before raising means the new value's children already exist when handlers
            // read paths under it.
            ResetChildListener(e.PropertyName);
            RaisePropertyChanged(e.PropertyName, null);
        }

        protected override void Unsubscribe()
        {
            _value.PropertyChanged -= value_PropertyChanged;
            // The keys are copied because RemoveChild edits the dictionary.
            foreach (var name in _childListeners.Keys.ToList())
                RemoveChild(name);
        }

        /// <summary>
        /// Splits "Name.rest" into Name and "rest", and "Name[id].rest" into Name and "[id].rest".
        /// A path without rest has no child.
        /// </summary>
        private string Split(string path, out string rest)
        {
            int index = path.IndexOfAny(new[] { '.', '[' });
            if (index == -1)
            {
                rest = null;
                return path;
            }
            rest = path[index] == '.' ? path.Substring(index + 1) : path.Substring(index);
            return path.Substring(0, index);
        }

        public override void setValue(string propertyName, object obj)
        {
            string name = Split(propertyName, out string rest);
            // For example, "Devices[WIFI].Pressed" splits into Devices and "[WIFI].Pressed", which
            // goes to the Devices child listener, while "Port" has no rest and is set by
            // reflection on this object. An unknown name, or a property without a child listener,
            // throws; the server and client catch and log this.
            if (rest == null)
                GetProperty(name).SetValue(_value, obj);
            else
                _childListeners[name].SetValue(rest, obj);
        }

        public override object GetValue(string propertyName)
        {
            string name = Split(propertyName, out string rest);
            if (rest == null)
                return GetProperty(name).GetValue(_value);
            return _childListeners[name].GetValue(rest);
        }

        public override string GetID()
        {
            // Null unless the watched object implements IIdentifyable.
            return (_value as IIdentifyable)?.ID;
        }
    }
}
