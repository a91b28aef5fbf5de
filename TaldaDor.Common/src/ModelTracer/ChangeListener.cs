using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;

namespace TaldaDor.Common.ModelTracer {
  /// <summary>
  /// Abstract base class watching changes of the watched object
  /// </summary>
  public abstract class ChangeListener : NotifyListenerBase, IDisposable {
    protected string _propertyName = null;
    [ThreadStatic] private static bool _Paused;
    protected abstract void Unsubscribe();
    public abstract void setValue(string propertyName, Object obj);
    public abstract object GetValue(string propertyName);
    public abstract string GetID();

    /// <summary>
    /// Set the value of a Property with a certain propertyName
    /// </summary>
    /// <param name="propertyName">the property to be changed</param>
    /// <param name="obj">the new value of the property</param>
    public void SetValue(string propertyName, Object obj) {
      // Suppresses RaisePropertyChanged on this thread while the value is written, so this change is
      // not reported back; what other threads change meanwhile still is.
      _Paused = true;
      try {
        setValue(propertyName, obj);
      } finally {
        _Paused = false;
      }
    }
    #region Listeners

    /// <summary>
    /// Reserved; has no effect
    /// </summary>
    protected void Pause() {
    }

    /// <summary>
    /// Reserved; has no effect
    /// </summary>
    protected void Continue() {
    }

    /// <summary>
    /// Raises the change notification for the listened property path
    /// </summary>
    protected virtual void RaisePropertyChanged(string propertyName, string guid) {
      // The path is built as prefix, optional "[id]", a dot and the property, e.g. "Items", "7",
      // "Name" gives "Items[7].Name"; with no prefix and no id it is just "Name".
      if (!_Paused)
        NotifyListenedPropertyChanged(String.Format("{0}{1}{2}{3}", new Object[] { _propertyName, guid != null ? "[" + guid + "]" : "", (_propertyName != null) || (guid != null) ? "." : "", propertyName }), GetID());
    }
    #endregion Listeners

    #region Static Factory Methods

    /// <summary>
    /// Create Change Listener according to the type of Listened Property
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static ChangeListener Create(object value) {
      return Create(value, null);
    }

    public static ChangeListener Create(object value, string propertyName) {
      // Order matters: observable collections are also IEnumerable, so they must be tested first.
      if (value is INotifyCollectionChanged) {
        return new ObservableCollectionChangeListener(value as INotifyCollectionChanged, propertyName);
      } else if (value is IEnumerable) {
        return new EnumerableChangeListener(value as IEnumerable, propertyName);
      } else if (value is INotifyPropertyChanged) {
        return new ChildChangeListener(value as INotifyPropertyChanged, propertyName);
      } else {
        // Values that are neither collections nor notifying objects get no listener; callers must
        // handle null.
        return null;
      }
    }

    #endregion Static Factory Methods

    #region IDisposable
    private bool disposedValue = false;

    /// <summary>
    /// Actual dispose process
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing) {
      if (!disposedValue) {
        if (disposing) {
          // Unsubscribe only on explicit Dispose; during finalization the watched objects may
          // already be collected.
          Unsubscribe();
        }
        disposedValue = true;
      }
    }

    /// <summary>
    /// Destructor
    /// </summary>
    ~ChangeListener() {
      Dispose(false);
    }

    /// <summary>
    /// Public Disposeable pattern implementation
    /// </summary>
    public void Dispose() {
      Dispose(true);
    }
    #endregion IDisposable
  }
}
