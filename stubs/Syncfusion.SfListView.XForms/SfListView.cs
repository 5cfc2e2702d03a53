// Stand-in for Syncfusion SfListView (package not served here): own code, not the vendor's.
// A ScrollView over a StackLayout of rows: the header from HeaderTemplate (list's BindingContext; with IsStickyHeader it
// sits above the ScrollView and stays while the rows scroll), then one row per item from ItemTemplate
// (BindingContext = item) inside a wrapper Grid whose first column takes the swipe view. Rows are rebuilt on ItemsSource
// replacement and collection changes (on the main thread); DataSource.Filter hides rows; a tap on a row raises ItemTapped.
// Phone-host hook: SwipeItem(item) shows the (single, reused) LeftSwipeTemplate view before that row.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum ItemType { Record, Header, Footer, GroupHeader, LoadMore }
    public enum SelectionMode { None, Single, SingleDeselect, Multiple }
    public enum AutoFitMode { None, Height, DynamicHeight }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData, ItemType itemType) { ItemData = itemData; ItemType = itemType; }
        public object ItemData { get; }
        public ItemType ItemType { get; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Unlike Syncfusion's arguments, these carry no RemovedItems, so a deselect shows only as
        /// an empty AddedItems list.
        /// </summary>
        public ItemSelectionChangedEventArgs(IList<object> addedItems) => AddedItems = addedItems;
        public IList<object> AddedItems { get; }
    }

    public class SwipeStartedEventArgs : EventArgs { }

    public class SwipeEndedEventArgs : EventArgs
    {
        public SwipeEndedEventArgs(object itemData) => ItemData = itemData;
        public object ItemData { get; }
    }

    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));

        readonly StackLayout stack = new StackLayout { Spacing = 0 };
        readonly ContentView stickyHeader = new ContentView();
        readonly List<(object Item, Grid Wrapper)> rows = new List<(object, Grid)>();
        DataTemplate itemTemplate, headerTemplate;
        View header, swipeView;
        object selectedItem;
        Thickness itemSpacing;
        volatile bool rebuildQueued;
        bool isStickyHeader;

        public SfListView()
        {
            Content = new StackLayout { Spacing = 0, Children = { stickyHeader, new ScrollView { Content = stack } } };
            DataSource.FilterRefreshed += (s, e) => { foreach (var r in rows) r.Wrapper.IsVisible = DataSource.Passes(r.Item); };
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;
        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => itemTemplate; set { itemTemplate = value; Rebuild(); } }
        public DataTemplate HeaderTemplate { get => headerTemplate; set { headerTemplate = value; header = null; Rebuild(); } }
        public DataTemplate LeftSwipeTemplate { get; set; }
        public bool AllowSwiping { get; set; }
        /// <summary>
        /// No swipe gesture exists here and SwipeOffset sets no width, so only SwipeItem shows the
        /// swipe view, whereas Syncfusion opens it by dragging a row up to that offset.
        /// </summary>
        public double SwipeOffset { get; set; }
        public bool IsStickyHeader { get => isStickyHeader; set { isStickyHeader = value; Rebuild(); } }
        /// <summary>
        /// Multiple is handled like Single here, so a tap replaces SelectedItem and no list of
        /// selected items is kept as in Syncfusion.
        /// </summary>
        public SelectionMode SelectionMode { get; set; } = SelectionMode.Single;
        public Color SelectionBackgroundColor { get; set; } = Color.Default;
        /// <summary>
        /// AutoFitMode is stored only, and rows always size to their content, while Syncfusion with
        /// None gives every row the fixed ItemSize.
        /// </summary>
        public AutoFitMode AutoFitMode { get; set; }
        public global::Syncfusion.DataSource.DataSource DataSource { get; } = new global::Syncfusion.DataSource.DataSource();

        public Thickness ItemSpacing
        {
            get => itemSpacing;
            set { itemSpacing = value; foreach (var r in rows) r.Wrapper.Padding = value; }
        }

        public object SelectedItem
        {
            get => selectedItem;
            set { selectedItem = value; ShowSelection(); }
        }

        public void SwipeItem(object item)
        {
            var row = rows.FirstOrDefault(r => Equals(r.Item, item));
            if (!AllowSwiping || LeftSwipeTemplate == null || row.Wrapper == null)
                return;
            SwipeStarted?.Invoke(this, new SwipeStartedEventArgs());
            if (swipeView == null)
                swipeView = LeftSwipeTemplate.CreateContent() as View;
            (swipeView.Parent as Grid)?.Children.Remove(swipeView);
            swipeView.BindingContext = item;
            row.Wrapper.Children.Insert(0, swipeView);
            SwipeEnded?.Invoke(this, new SwipeEndedEventArgs(item));
        }

        void OnItemsSourceChanged(INotifyCollectionChanged oldSource, INotifyCollectionChanged newSource)
        {
            if (oldSource != null) oldSource.CollectionChanged -= OnCollectionChanged;
            if (newSource != null) newSource.CollectionChanged += OnCollectionChanged;
            RequestRebuild();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => RequestRebuild();

        void RequestRebuild()
        {
            if (Device.PlatformServices == null || !Device.IsInvokeRequired)
            {
                Rebuild();
                return;
            }
            if (rebuildQueued)
                return;
            rebuildQueued = true;
            Device.BeginInvokeOnMainThread(() => { rebuildQueued = false; Rebuild(); });
        }

        void Rebuild()
        {
            (swipeView?.Parent as Grid)?.Children.Remove(swipeView);
            stickyHeader.Content = null;
            stack.Children.Clear();
            rows.Clear();
            if (headerTemplate != null)
            {
                if (header == null)
                {
                    header = headerTemplate.CreateContent() as View;
                    header.GestureRecognizers.Add(Tap(() => ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, ItemType.Header))));
                }
                if (isStickyHeader)
                    stickyHeader.Content = header;
                else
                    stack.Children.Add(header);
            }
            if (itemTemplate == null || ItemsSource == null)
                return;
            foreach (var item in ItemsSource.Cast<object>().ToList())
            {
                var content = itemTemplate.CreateContent();
                var view = content as View ?? (content as ViewCell)?.View;
                if (view == null)
                    continue;
                view.BindingContext = item;
                view.GestureRecognizers.Add(Tap(() => OnRowTapped(item)));
                var wrapper = new Grid
                {
                    Padding = itemSpacing,
                    ColumnSpacing = 0,
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition() },
                    IsVisible = DataSource.Passes(item),
                };
                wrapper.Children.Add(view, 1, 0);
                rows.Add((item, wrapper));
                stack.Children.Add(wrapper);
            }
            ShowSelection();
        }

        static TapGestureRecognizer Tap(Action action)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => action();
            return tap;
        }

        void OnRowTapped(object item)
        {
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item, ItemType.Record));
            if (SelectionMode == SelectionMode.None)
                return;
            bool deselect = SelectionMode == SelectionMode.SingleDeselect && Equals(selectedItem, item);
            SelectedItem = deselect ? null : item;
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs(deselect ? new List<object>() : new List<object> { item }));
        }

        void ShowSelection()
        {
            foreach (var r in rows)
                r.Wrapper.BackgroundColor = selectedItem != null && Equals(r.Item, selectedItem) ? SelectionBackgroundColor : Color.Default;
        }
    }
}

namespace Syncfusion.ListView.XForms.Control.Helpers
{
    // The library's helper class; the app imports its namespace but calls none of its members.
    public static class SfListViewHelper { }
}
