using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace ValviRel.Helper
{
    /// <summary>
    /// Calls addAction for each item present at watch time, each item added later, and again
    /// whenever any of those items raises PropertyChanged; removeAction runs for removed items,
    /// and for every item when the collection is cleared.
    /// </summary>
    public class ObservableCollectionWatcher<T> where T : INotifyPropertyChanged
    {
        Dictionary<T, PropertyChangedEventHandler> _handlerDictionary = new Dictionary<T, PropertyChangedEventHandler>();
        public void WatchObservableCollection(ObservableCollection<T> targetCollection, Action<T> addAction, Action<T> removeAction)
        {
            if (targetCollection == null)
            {
                return;
            }
            foreach (var target in targetCollection)
            {
                var handler = new PropertyChangedEventHandler((s, e) =>
                    {
                        addAction(target);
                    });
                // One handler per item, so an item held twice in the collection is watched once.
                if (_handlerDictionary.ContainsKey(target))
                    target.PropertyChanged -= _handlerDictionary[target];
                target.PropertyChanged += handler;
                _handlerDictionary[target] = handler;
                addAction(target);
            }
            targetCollection.CollectionChanged += (s, e) =>
                {
                    // A Reset (Clear) carries no OldItems, so every watched item is let go here.
                    if (e.Action == NotifyCollectionChangedAction.Reset)
                    {
                        foreach (var pair in _handlerDictionary.ToArray())
                        {
                            pair.Key.PropertyChanged -= pair.Value;
                            _handlerDictionary.Remove(pair.Key);
                            removeAction(pair.Key);
                        }
                    }
                    // On Replace both OldItems and NewItems are set, so the old item is detached
                    // before the new one is attached.
                    if (e.OldItems != null)
                    {
                        foreach (T target in e.OldItems.OfType<T>())
                        {
                            if (_handlerDictionary.ContainsKey(target))
                            {
                                target.PropertyChanged -= _handlerDictionary[target];
                                _handlerDictionary.Remove(target);
                            }
                            // removeAction runs even for items that were never tracked.
                            removeAction(target);
                        }
                    }

                    if (e.NewItems != null)
                    {
                        foreach (var item in e.NewItems.OfType<T>())
                        {
                            var handler = new PropertyChangedEventHandler((ss, ee) =>
                                {
                                    addAction(item);
                                });
                            if (_handlerDictionary.ContainsKey(item))
                                item.PropertyChanged -= _handlerDictionary[item];
                            item.PropertyChanged += handler;
                            _handlerDictionary[item] = handler;
                            addAction(item);
                        }
                    }
                };
        }
    }
}
