/*
 * ObservableCollection that can swap all its items while notifying bindings only once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace LorraZo.Helpers
{
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Replaces the contents with the given items and raises a single Reset.
        /// </summary>
        public void ReplaceRange(IEnumerable<T> collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            // Throws InvalidOperationException when called from a CollectionChanged handler while
            // more than one handler is attached.
            CheckReentrancy();
            // Copied first, so a lazy sequence or the collection itself is read in full before
            // Items is cleared.
            var items = new List<T>(collection);
            Items.Clear();
            foreach (var item in items)
            {
                Items.Add(item);
            }

            // Writes went to Items, which raises nothing, so Count, the indexer and one Reset are
            // announced here.
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
