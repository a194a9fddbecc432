// Stand-in for the Syncfusion.SfListView.XForms package (not served here): only the members LorraZo calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Syncfusion.DataSource.Extensions;

namespace Syncfusion.DataSource
{
    public enum ListSortDirection
    {
        Ascending,
        Descending
    }

    public class GroupDescriptor
    {
        public string PropertyName { get; set; }

        /// <summary>
        /// Gives the group key of an item; without it the key is the value of PropertyName.
        /// </summary>
        public Func<object, object> KeySelector { get; set; }
    }

    public class SortDescriptor
    {
        public string PropertyName { get; set; }

        public ListSortDirection Direction { get; set; }
    }

    /// <summary>
    /// The rows a list shows: its items filtered, sorted, then grouped (groups in the order their
    /// first item comes, each headed by a GroupResult).
    /// </summary>
    public class DataSource
    {
        IEnumerable source;
        IReadOnlyList<object> displayItems = new List<object>();

        public DataSource()
        {
            GroupDescriptors.CollectionChanged += (s, e) => Refresh();
            SortDescriptors.CollectionChanged += (s, e) => Refresh();
        }

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();

        public ObservableCollection<SortDescriptor> SortDescriptors { get; } = new ObservableCollection<SortDescriptor>();

        /// <summary>
        /// Items for which it returns false are not shown, from the next refresh (RefreshFilter).
        /// </summary>
        public Predicate<object> Filter { get; set; }

        /// <summary>
        /// Device hook: the rows shown, group headers as GroupResult.
        /// </summary>
        public IReadOnlyList<object> DisplayItems => displayItems;

        internal event EventHandler DisplayItemsChanged;

        public void RefreshFilter()
        {
            Refresh();
        }

        internal void SetSource(IEnumerable items)
        {
            if (source is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= OnSourceCollectionChanged;
            source = items;
            if (source is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += OnSourceCollectionChanged;
            Refresh();
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        void Refresh()
        {
            IEnumerable<object> items = source?.Cast<object>() ?? Enumerable.Empty<object>();
            if (Filter != null)
                items = items.Where(i => Filter(i));

            IOrderedEnumerable<object> sorted = null;
            foreach (var sort in SortDescriptors)
            {
                var descriptor = sort;
                Func<object, object> key = i => ValueOf(i, descriptor.PropertyName);
                if (sorted == null)
                    sorted = descriptor.Direction == ListSortDirection.Ascending ? items.OrderBy(key, Comparer<object>.Default) : items.OrderByDescending(key, Comparer<object>.Default);
                else
                    sorted = descriptor.Direction == ListSortDirection.Ascending ? sorted.ThenBy(key, Comparer<object>.Default) : sorted.ThenByDescending(key, Comparer<object>.Default);
            }
            if (sorted != null)
                items = sorted;

            var rows = new List<object>();
            AddGroups(rows, items.ToList(), 0);
            displayItems = rows;
            DisplayItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        void AddGroups(List<object> rows, List<object> items, int level)
        {
            if (level == GroupDescriptors.Count)
            {
                rows.AddRange(items);
                return;
            }

            var descriptor = GroupDescriptors[level];
            foreach (var group in items.GroupBy(i => descriptor.KeySelector != null ? descriptor.KeySelector(i) : ValueOf(i, descriptor.PropertyName)))
            {
                var groupItems = group.ToList();
                rows.Add(new GroupResult(group.Key));
                AddGroups(rows, groupItems, level + 1);
            }
        }

        static object ValueOf(object item, string propertyName)
        {
            return item?.GetType().GetProperty(propertyName)?.GetValue(item);
        }
    }
}

namespace Syncfusion.DataSource.Extensions
{
    public class GroupResult
    {
        internal GroupResult(object key)
        {
            Key = key;
        }

        public object Key { get; }
    }
}
