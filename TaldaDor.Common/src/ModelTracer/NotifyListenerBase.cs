using System;

namespace TaldaDor.Common.ModelTracer
{
    /// <summary>
    /// An object that a change path can address by ID, as in Devices[WIFI].
    /// </summary>
    public interface IIdentifyable
    {
        string ID { get; }
    }

    /// <summary>
    /// A change with its full property path and the ID of the object that raised it.
    /// </summary>
    public class ListenedPropertyChangedEventArgs : EventArgs
    {
        public string PropertyName { get; private set; }
        public string Guid { get; private set; }

        public ListenedPropertyChangedEventArgs(string propertyName, string guid)
        {
            PropertyName = propertyName;
            Guid = guid;
        }
    }

    /// <summary>
    /// Raises ListenedPropertyChanged for the changes a listener reports.
    /// </summary>
    public abstract class NotifyListenerBase
    {
        public event EventHandler<ListenedPropertyChangedEventArgs> ListenedPropertyChanged;

        protected void NotifyListenedPropertyChanged(string propertyName, string guid)
        {
            ListenedPropertyChanged?.Invoke(this, new ListenedPropertyChangedEventArgs(propertyName, guid));
        }
    }
}
