using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ValviRel.Helper
{
    /// <summary>
    /// Calls addAction for each item present at watch time, each item added later, and again
    /// whenever any of those items raises PropertyChanged; removeAction runs for removed items.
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
                PropertyChangedEventHandler handler = null;
                handler = new PropertyChangedEventHandler((s, e) =>
                    {
                        addAction(target);
                    });
                target.PropertyChanged += handler;
                // One handler per item key, so an item held twice in the collection keeps only the
                // last handler here and the earlier one stays subscribed.
                _handlerDictionary[target] = handler;
                addAction(target);
            }
            // A Reset (Clear) carries no OldItems, so cleared items keep their handlers and get no
            // removeAction.
            targetCollection.CollectionChanged += (s, e) =>
                {
                    // On Replace both OldItems and NewItems are set, so the old item is detached
                    // before the new one is attached.
                    if (e.OldItems != null)
                    {
                        foreach (T target in e.OldItems.OfType<T>())
                        {
                            if (_handlerDictionary.ContainsKey(target))
                            {
                                target.PropertyChanged -= _handlerDictionary[target];
                            }
                            // removeAction runs even for items that were never tracked; the
                            // dictionary entry is not removed, so it keeps a reference to the
                            // item.
                            removeAction(target);
                        }
                    }

                    if (e.NewItems != null)
                    {
                        foreach (var item in e.NewItems.OfType<T>())
                        {
                            PropertyChangedEventHandler handler = null;
                            handler = new PropertyChangedEventHandler((ss, ee) =>
                                {
                                    addAction(item);
                                });
                            item.PropertyChanged += handler;
                            _handlerDictionary[item] = handler;
                            addAction(item);
                        }
                    }
                };
        }
    }
}
