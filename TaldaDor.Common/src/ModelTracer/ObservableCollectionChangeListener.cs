/*
 * Relays property changes from a collection's items up a tree of change listeners, and resolves
 * item paths of the form "[id]" followed by a separator and the rest of the path, for getting and
 * setting values. Each collection listener maps every item to a child ChangeListener made by
 * ChangeListener.Create and re-raises the child's ListenedPropertyChanged with the same property
 * name and Guid. ObservableCollectionChangeListener also follows CollectionChanged to add and drop
 * child listeners as items come and go, while EnumerableChangeListener wires up only the items
 * present at construction. Unsubscribe disposes every child listener.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Collections;

namespace TaldaDor.Common.ModelTracer
{
    public class ObservableCollectionChangeListener : ChangeListener
    {
        private readonly INotifyCollectionChanged _value;
        /// <summary>
        /// Keyed by item instance, so an item that appears twice in the collection has one entry,
        /// and removing either occurrence drops it.
        /// </summary>
        private readonly Dictionary<INotifyPropertyChanged, ChangeListener> _collectionListeners = new Dictionary<INotifyPropertyChanged, ChangeListener>();

        public ObservableCollectionChangeListener(INotifyCollectionChanged collection, string propertyName)
        {
            _value = collection;
            _propertyName = propertyName;
            Subscribe();
        }

        private void Subscribe()
        {
            _value.CollectionChanged += value_CollectionChanged;
            // The foreach casts every element, so a null element or one that is not
            // INotifyPropertyChanged makes construction throw.
            foreach (INotifyPropertyChanged item in (IEnumerable)_value)
                ResetChildListener(item);

        }

        /// <summary>
        /// Removing any existing listener first keeps Dictionary.Add from throwing for an item
        /// already tracked and leaves the item with one fresh listener. When Create returns null,
        /// the item stays untracked.
        /// </summary>
        private void ResetChildListener(INotifyPropertyChanged item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            RemoveItem(item);

            ChangeListener newListener = ChangeListener.Create(item, null);

            if (newListener != null)
            {
                newListener.ListenedPropertyChanged += Listener_ListenedPropertyChanged;
                _collectionListeners.Add(item, newListener);
            }
        }

        /// <summary>
        /// The child's property name and Guid are passed on unchanged.
        /// </summary>
        private void Listener_ListenedPropertyChanged(object sender, ListenedPropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName, e.Guid);
        }

        /// <summary>
        /// Detaches this handler before disposing, so the disposed child no longer reaches this
        /// listener; untracked items are ignored.
        /// </summary>
        private void RemoveItem(INotifyPropertyChanged item)
        {
            if (_collectionListeners.ContainsKey(item))
            {
                _collectionListeners[item].ListenedPropertyChanged -= Listener_ListenedPropertyChanged;
                _collectionListeners[item].Dispose();
                _collectionListeners.Remove(item);
            }
        }

        /// <summary>
        /// The map is emptied in one step after the loop, because removing entries while
        /// enumerating Keys would throw.
        /// </summary>
        private void ClearCollection()
        {
            foreach (INotifyPropertyChanged item in _collectionListeners.Keys)
            {
                _collectionListeners[item].Dispose();
            }
            _collectionListeners.Clear();
        }

        private void value_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset event carries no item lists, so every child listener is dropped, and none
            // are recreated here for items still in the collection.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                ClearCollection();
                return;
            }

            // Old items are handled before new ones, so a Replace or Move that names the same
            // instance in both lists ends with a fresh listener for it.
            if (e.OldItems != null)
            {
                foreach (INotifyPropertyChanged item in e.OldItems)
                {
                    RemoveItem(item);
                }
            }
            if (e.NewItems != null)
            { 
                foreach (INotifyPropertyChanged item in e.NewItems)
                {
                    ResetChildListener(item);
                }
            }
        }


        protected override void Unsubscribe()
        {
            ClearCollection();
            _value.CollectionChanged -= value_CollectionChanged;
        }

        /// <summary>
        /// The first character is skipped and one separator after ']' is dropped: for "[42].Name",
        /// index is 3, id is "42" and remainder is "Name". A path that ends at ']' makes
        /// Substring(index + 2) throw. Every item with a matching ID is updated.
        /// </summary>
        public override void setValue(string propertyName, object obj)
        {
            int index = propertyName.IndexOf("]");
            if (index == -1)
            {
                throw new Exception("Invalid argument:" + propertyName);
            }
            string id = propertyName.Substring(1, index - 1);
            string remainder = propertyName.Substring(index + 2);

            // Each element is cast to IIdentifyable, and the matching item must have a child
            // listener, or the dictionary lookup throws.
            foreach (IIdentifyable item in (IEnumerable)_value)
            {
                if (item.ID == id)
                {
                    _collectionListeners[item as INotifyPropertyChanged].SetValue(remainder, obj);
                }
            }
        }

        /// <summary>
        /// Parses the path as setValue does, but returns the first matching item's value, or null
        /// when no ID matches.
        /// </summary>
        public override object GetValue(string propertyName)
        {
            int index = propertyName.IndexOf("]");
            if (index == -1)
            {
                throw new Exception("Invalid argument:" + propertyName);
            }

            string id = propertyName.Substring(1, index - 1);
            string remainder = propertyName.Substring(index + 2);

            foreach (IIdentifyable item in (IEnumerable)_value)
            {
                if (item.ID == id)
                {
                    return _collectionListeners[item as INotifyPropertyChanged].GetValue(remainder);
                }
            }
            return null;
        }

        public override string GetID()
        {
            if (_value is IIdentifyable) return (_value as IIdentifyable).ID;
            else return null;
        }
    }

    /// <summary>
    /// With no change events, items later added to or removed from the sequence are not picked up.
    /// </summary>
    public class EnumerableChangeListener : ChangeListener
    {
        private readonly IEnumerable _value;
        private readonly Dictionary<INotifyPropertyChanged, ChangeListener> _collectionListeners = new Dictionary<INotifyPropertyChanged, ChangeListener>();

        public EnumerableChangeListener(IEnumerable collection, string propertyName)
        {
            _value = collection;
            _propertyName = propertyName;
            Subscribe();
        }

        private void Subscribe()
        {
            // Items that are not INotifyPropertyChanged are skipped here, and so they are in
            // setValue and GetValue, which find items through their IIdentifyable ID.
            foreach (Object item in _value)
                if (item is INotifyPropertyChanged)
                    ResetChildListener(item as INotifyPropertyChanged);
        }

        private void ResetChildListener(INotifyPropertyChanged item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            RemoveItem(item);

            ChangeListener newListener = ChangeListener.Create(item, null);

            if (newListener != null)
            {
                newListener.ListenedPropertyChanged += Listener_ListenedPropertyChanged;
                _collectionListeners.Add(item, newListener);
            }
        }

        private void Listener_ListenedPropertyChanged(object sender, ListenedPropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName, e.Guid);
        }

        private void RemoveItem(INotifyPropertyChanged item)
        {
            if (_collectionListeners.ContainsKey(item))
            {
                _collectionListeners[item].ListenedPropertyChanged -= Listener_ListenedPropertyChanged;
                _collectionListeners[item].Dispose();
                _collectionListeners.Remove(item);

            }
        }

        private void ClearCollection()
        {
            foreach (INotifyPropertyChanged item in _collectionListeners.Keys)
            {
                _collectionListeners[item].Dispose();
            }
            _collectionListeners.Clear();
        }


        /// <summary>
        /// Only the children are disposed; there is no collection event to detach from.
        /// </summary>
        protected override void Unsubscribe() { ClearCollection(); }

        /// <summary>
        /// As in the observable version, every element is cast to IIdentifyable during the loop;
        /// the INotifyPropertyChanged test guards only the dictionary lookup.
        /// </summary>
        public override void setValue(string propertyName, object obj)
        {
            int index = propertyName.IndexOf("]");
            if (index == -1)
            {
                throw new Exception("Invalid argument:" + propertyName);
            }
            string id = propertyName.Substring(1, index - 1);
            string remainder = propertyName.Substring(index + 2);

            foreach (IIdentifyable item in _value)
            {
                if (item.ID == id && item is INotifyPropertyChanged)
                {
                    _collectionListeners[item as INotifyPropertyChanged].SetValue(remainder, obj);
                }
            }
        }

        public override object GetValue(string propertyName)
        {
            int index = propertyName.IndexOf("]");
            if (index == -1)
            {
                throw new Exception("Invalid argument:" + propertyName);
            }

            string id = propertyName.Substring(1, index - 1);
            string remainder = propertyName.Substring(index + 2);

            foreach (IIdentifyable item in _value)
            {
                if (item.ID == id && item is INotifyPropertyChanged)
                {
                    return _collectionListeners[item as INotifyPropertyChanged].GetValue(remainder);
                }
            }
            return null;

        }

        public override string GetID()
        {
            if (_value is IIdentifyable) return (_value as IIdentifyable).ID;
            else return null;
        }




    }

}
