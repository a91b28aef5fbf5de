/*
 * Holds the shared base for bindable model classes, a delegate-backed command for views, and small
 * enums used by the device and settings code.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Input;

namespace TaldaDor.Common.Model
{
    /// <summary>
    /// Base of every bindable model class: raises PropertyChanged under the name it is given.
    /// </summary>
    [DataContract]
    public class NotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            // The name is passed on unchecked. ChildChangeListener looks it up as a property, so
            // it must match the real property name for child listeners to be renewed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A command that hands its parameter to the given delegates.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Predicate<object> _canExecute;
        private readonly Action<object> _execute;

        public event EventHandler CanExecuteChanged;

        public RelayCommand(Predicate<object> canExecute, Action<object> execute)
        {
            _canExecute = canExecute;
            _execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            // A null predicate makes the command always executable.
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // The parameter is handed to the delegate as received, even when it is null.
            _execute(parameter);
        }
    }

    public enum TouchMode { Hand, Pen, Gloves }

    public enum MouseMode { Multitouch }

    public enum BatteryStatus { Undefined, AC, chargeLow, charge25, charge50, charge75, charge100 }

    public enum FunctionType { ExecuteProcess, Hotkey, TriggerCamera, CycleTouchMode, VolumeControl }
}
