/*
 * Swaps a collection's whole content and raises a single Reset notification instead of one event
 * per item, so bound views rebuild once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Synotec.Mobile.UI
{
    /// <summary>
    /// An observable collection whose whole content can be swapped with one Reset notification.
    /// </summary>
    public class EnhancedObservableCollection<T> : ObservableCollection<T>
    {
        public void Replace(IEnumerable<T> items)
        {
            // This fails inside a change handler, as the base methods do. Writing to Items raises
            // no per-item events.
            CheckReentrancy();
            Items.Clear();
            // A null sequence just empties the collection.
            if (items != null)
                foreach (var item in items)
                    Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
