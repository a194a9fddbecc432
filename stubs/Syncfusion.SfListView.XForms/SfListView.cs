// Stand-in for the Syncfusion.SfListView.XForms package (not served here): only the members LorraZo calls.
using System;
using System.Collections;
using System.Linq;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public enum AutoFitMode
    {
        None,
        Height
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; set; }
    }

    /// <summary>
    /// A list whose content is its rows: the header, then one view per display item of DataSource,
    /// made from GroupHeaderTemplate for group headers and ItemTemplate for items.
    /// </summary>
    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView),
                propertyChanged: (bindable, oldValue, newValue) => ((SfListView)bindable).DataSource.SetSource((IEnumerable)newValue));

        /// <summary>
        /// Every display item becomes a real view in one StackLayout, rebuilt from scratch on each
        /// change with no scrolling or reuse, unlike the SfListView, which virtualizes its rows.
        /// </summary>
        readonly StackLayout rows = new StackLayout { Spacing = 0 };
        DataTemplate itemTemplate;
        DataTemplate groupHeaderTemplate;
        DataTemplate headerTemplate;

        public SfListView()
        {
            Content = rows;
            DataSource.DisplayItemsChanged += (s, e) => BuildRows();
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public global::Syncfusion.DataSource.DataSource DataSource { get; } = new global::Syncfusion.DataSource.DataSource();

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set { itemTemplate = value; BuildRows(); }
        }

        public DataTemplate GroupHeaderTemplate
        {
            get { return groupHeaderTemplate; }
            set { groupHeaderTemplate = value; BuildRows(); }
        }

        public DataTemplate HeaderTemplate
        {
            get { return headerTemplate; }
            set { headerTemplate = value; BuildRows(); }
        }

        public double ItemSize { get; set; }

        public AutoFitMode AutoFitMode { get; set; }

        /// <summary>
        /// SelectionMode, SelectionBackgroundColor and IsStickyGroupHeader are only stored; a tap
        /// here never selects an item, while the SfListView selects it in Single or Multiple mode.
        /// </summary>
        public SelectionMode SelectionMode { get; set; }

        public Color SelectionBackgroundColor { get; set; }

        public bool IsStickyGroupHeader { get; set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        /// <summary>
        /// Device hook: the user taps the row of <paramref name="item"/> (one of DataSource.DisplayItems).
        /// </summary>
        public void TapItem(object item)
        {
            if (!DataSource.DisplayItems.Contains(item))
                throw new InvalidOperationException("The item is not shown.");

            ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = item });
        }

        void BuildRows()
        {
            rows.Children.Clear();
            if (headerTemplate != null)
                rows.Children.Add((View)headerTemplate.CreateContent());

            foreach (var item in DataSource.DisplayItems)
            {
                var template = item is GroupResult ? groupHeaderTemplate : itemTemplate;
                if (template == null)
                    continue;

                var row = (View)template.CreateContent();
                row.BindingContext = item;
                if (!(item is GroupResult) && AutoFitMode == AutoFitMode.None && ItemSize > 0)
                    row.HeightRequest = ItemSize;
                rows.Children.Add(row);
            }
        }
    }
}
