// Stand-in for the Syncfusion.SfListView.XForms package (Syncfusion.ListView.XForms.SfListView),
// written from the app's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    /// <summary>
    /// A list that creates one real view per row from ItemTemplate (or a DataTemplateSelector),
    /// plus a GroupHeaderTemplate view per group when DataSource.GroupDescriptors group the
    /// items, as children of an internal StackLayout (its Content). The rows follow ItemsSource
    /// and its collection changes. Taps and long presses reach it through SendItemTapped and
    /// SendItemHolding (each row view also has a TapGestureRecognizer calling SendItemTapped);
    /// a drop through SendItemDragged.
    /// </summary>
    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
            propertyChanged: (b, o, n) => ((SfListView)b).DataSource.Source = (IEnumerable)n);
        public static readonly BindableProperty ItemTemplateProperty = CreateLayoutProperty(nameof(ItemTemplate), typeof(DataTemplate), null);
        public static readonly BindableProperty GroupHeaderTemplateProperty = CreateLayoutProperty(nameof(GroupHeaderTemplate), typeof(DataTemplate), null);
        public static readonly BindableProperty HeaderTemplateProperty = CreateLayoutProperty(nameof(HeaderTemplate), typeof(DataTemplate), null);
        public static readonly BindableProperty FooterTemplateProperty = CreateLayoutProperty(nameof(FooterTemplate), typeof(DataTemplate), null);
        public static readonly BindableProperty OrientationProperty = CreateLayoutProperty(nameof(Orientation), typeof(Orientation), Orientation.Vertical);
        /// <summary>
        /// Nothing here reads AllowSwiping, SwipeOffset or the swipe templates, so no row can be
        /// swiped open; in the real SfListView, when AllowSwiping is true, swiping a row shows
        /// LeftSwipeTemplate or RightSwipeTemplate.
        /// </summary>
        public static readonly BindableProperty LeftSwipeTemplateProperty = BindableProperty.Create(nameof(LeftSwipeTemplate), typeof(DataTemplate), typeof(SfListView), null);
        public static readonly BindableProperty RightSwipeTemplateProperty = BindableProperty.Create(nameof(RightSwipeTemplate), typeof(DataTemplate), typeof(SfListView), null);
        public static readonly BindableProperty SwipeOffsetProperty = BindableProperty.Create(nameof(SwipeOffset), typeof(double), typeof(SfListView), 100d);
        public static readonly BindableProperty AllowSwipingProperty = BindableProperty.Create(nameof(AllowSwiping), typeof(bool), typeof(SfListView), false);
        public static readonly BindableProperty AllowDragAndDropProperty = BindableProperty.Create(nameof(AllowDragAndDrop), typeof(bool), typeof(SfListView), false);
        public static readonly BindableProperty AllowGroupExpandCollapseProperty = BindableProperty.Create(nameof(AllowGroupExpandCollapse), typeof(bool), typeof(SfListView), false);
        public static readonly BindableProperty AutoFitModeProperty = BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None);
        public static readonly BindableProperty IsStickyGroupHeaderProperty = BindableProperty.Create(nameof(IsStickyGroupHeader), typeof(bool), typeof(SfListView), false);
        public static readonly BindableProperty IsStickyFooterProperty = BindableProperty.Create(nameof(IsStickyFooter), typeof(bool), typeof(SfListView), false);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay);
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);
        public static readonly BindableProperty SelectionGestureProperty = BindableProperty.Create(nameof(SelectionGesture), typeof(TouchGesture), typeof(SfListView), TouchGesture.OnTap);
        /// <summary>
        /// ItemSpacing is stored only, and rows get no margin from it; the real SfListView spaces
        /// its items by it.
        /// </summary>
        public static readonly BindableProperty ItemSpacingProperty = BindableProperty.Create(nameof(ItemSpacing), typeof(Thickness), typeof(SfListView), default(Thickness));
        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), 40d);
        public static readonly BindableProperty IsScrollBarVisibleProperty = BindableProperty.Create(nameof(IsScrollBarVisible), typeof(bool), typeof(SfListView), true);
        public static readonly BindableProperty IsScrollingEnabledProperty = BindableProperty.Create(nameof(IsScrollingEnabled), typeof(bool), typeof(SfListView), true);
        public static readonly BindableProperty ColumnCountProperty = BindableProperty.Create(nameof(ColumnCount), typeof(int), typeof(SfListView), 1);

        readonly StackLayout rows = new StackLayout { Spacing = 0 };
        Dictionary<object, View> itemViews = new Dictionary<object, View>(new ReferenceComparer());
        bool building;
        bool pending;

        public SfListView()
        {
            // Rows sit in a plain StackLayout with no scroll view, so this list never scrolls, and
            // IsScrollingEnabled, IsScrollBarVisible and the sticky group header and footer
            // settings change nothing; the real SfListView scrolls its items itself and keeps
            // views only for the rows in view.
            Content = rows;
            DataSource = new Syncfusion.DataSource.DataSource();
            DataSource.Changed += (s, e) => Rebuild(false);
            LayoutManager = new LayoutBase();
            VisualContainer = new VisualContainer();
            ItemSizing = new BaseAutoFit(this);
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemHoldingEventArgs> ItemHolding;
        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<QueryItemSizeEventArgs> QueryItemSize;
        public event EventHandler<ItemAppearingEventArgs> ItemAppearing;
        public event EventHandler<ItemDisappearingEventArgs> ItemDisappearing;
        public event EventHandler<ItemDraggingEventArgs> ItemDragging;
        public event EventHandler<GroupExpandCollapseChangedEventArgs> GroupExpanded;
        public event EventHandler<GroupExpandCollapseChangedEventArgs> GroupCollapsed;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public DataTemplate GroupHeaderTemplate { get => (DataTemplate)GetValue(GroupHeaderTemplateProperty); set => SetValue(GroupHeaderTemplateProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public DataTemplate LeftSwipeTemplate { get => (DataTemplate)GetValue(LeftSwipeTemplateProperty); set => SetValue(LeftSwipeTemplateProperty, value); }
        public DataTemplate RightSwipeTemplate { get => (DataTemplate)GetValue(RightSwipeTemplateProperty); set => SetValue(RightSwipeTemplateProperty, value); }
        public double SwipeOffset { get => (double)GetValue(SwipeOffsetProperty); set => SetValue(SwipeOffsetProperty, value); }
        public bool AllowSwiping { get => (bool)GetValue(AllowSwipingProperty); set => SetValue(AllowSwipingProperty, value); }
        public bool AllowDragAndDrop { get => (bool)GetValue(AllowDragAndDropProperty); set => SetValue(AllowDragAndDropProperty, value); }
        public bool AllowGroupExpandCollapse { get => (bool)GetValue(AllowGroupExpandCollapseProperty); set => SetValue(AllowGroupExpandCollapseProperty, value); }
        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
        public bool IsStickyGroupHeader { get => (bool)GetValue(IsStickyGroupHeaderProperty); set => SetValue(IsStickyGroupHeaderProperty, value); }
        public bool IsStickyFooter { get => (bool)GetValue(IsStickyFooterProperty); set => SetValue(IsStickyFooterProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public TouchGesture SelectionGesture { get => (TouchGesture)GetValue(SelectionGestureProperty); set => SetValue(SelectionGestureProperty, value); }
        public Thickness ItemSpacing { get => (Thickness)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
        public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }
        public bool IsScrollBarVisible { get => (bool)GetValue(IsScrollBarVisibleProperty); set => SetValue(IsScrollBarVisibleProperty, value); }
        public bool IsScrollingEnabled { get => (bool)GetValue(IsScrollingEnabledProperty); set => SetValue(IsScrollingEnabledProperty, value); }
        public int ColumnCount { get => (int)GetValue(ColumnCountProperty); set => SetValue(ColumnCountProperty, value); }

        public Syncfusion.DataSource.DataSource DataSource { get; }
        public IList<object> SelectedItems { get; } = new List<object>();
        public LayoutBase LayoutManager { get; }
        public object ItemSizing { get; }

        internal VisualContainer VisualContainer { get; }

        /// <summary>Device stand-in hook: a tap on a row (a data item, or a GroupResult header).</summary>
        public void SendItemTapped(object item)
        {
            if (item is GroupResult group)
            {
                if (AllowGroupExpandCollapse)
                {
                    bool expand = !group.IsExpand;
                    DataSource.SetExpanded(group, expand);
                    var args = new GroupExpandCollapseChangedEventArgs(new List<GroupResult> { group });
                    (expand ? GroupExpanded : GroupCollapsed)?.Invoke(this, args);
                }
                return;
            }
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
            if (SelectionGesture == TouchGesture.OnTap)
            {
                Select(item);
            }
        }

        /// <summary>Device stand-in hook: a long press on a row.</summary>
        public void SendItemHolding(object item)
        {
            ItemHolding?.Invoke(this, new ItemHoldingEventArgs(item));
            if (SelectionGesture == TouchGesture.OnHold)
            {
                Select(item);
            }
        }

        /// <summary>Device stand-in hook: a row dragged and dropped at newIndex (the app moves the item).</summary>
        public void SendItemDragged(object item, int newIndex)
        {
            // Start and Drop are both raised even when AllowDragAndDrop is false, and no item is
            // moved; the real SfListView lets a row be dragged only when AllowDragAndDrop is true.
            int oldIndex = DataSource.DisplayItems.IndexOf(item);
            ItemDragging?.Invoke(this, new ItemDraggingEventArgs(DragAction.Start, item, oldIndex, oldIndex));
            ItemDragging?.Invoke(this, new ItemDraggingEventArgs(DragAction.Drop, item, oldIndex, newIndex));
        }

        /// <summary>
        /// This stub never scrolls: these ScrollTo overloads leave the view as it is, while the
        /// real SfListView brings the item, index or offset into view.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool disableAnimation = false)
        {
        }

        public void ScrollTo(int index, ScrollToPosition position, bool disableAnimation = false, Action action = null)
        {
            // The callback runs at once, since no scroll takes place.
            action?.Invoke();
        }

        public void ScrollTo(double offset, bool disableAnimation = false)
        {
        }

        /// <summary>Asks the row sizes again (QueryItemSize) for rows from..to; -1 means all.</summary>
        public void RefreshListViewItem(int from = -1, int to = -1, bool reload = false)
        {
            if (reload)
            {
                Rebuild(true);
                return;
            }
            var items = DataSource.DisplayItems;
            int first = from < 0 ? 0 : from;
            int last = to < 0 ? items.Count - 1 : Math.Min(to, items.Count - 1);
            for (int row = first; row <= last; row++)
            {
                if (!(items[row] is GroupResult) && itemViews.TryGetValue(items[row], out View view))
                {
                    SizeRow(view, items[row], row);
                }
            }
        }

        /// <summary>No row is swiped open here, so there is nothing to close.</summary>
        public void ResetSwipe(bool animate = false)
        {
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == HeightProperty.PropertyName || propertyName == WidthProperty.PropertyName)
            {
                UpdateScrollAxis();
            }
        }

        static BindableProperty CreateLayoutProperty(string name, Type type, object defaultValue)
        {
            return BindableProperty.Create(name, type, typeof(SfListView), defaultValue,
                propertyChanged: (b, o, n) => ((SfListView)b).Rebuild(true));
        }

        void Select(object item)
        {
            var removed = new List<object>();
            var added = new List<object>();
            switch (SelectionMode)
            {
                case SelectionMode.None:
                    return;
                case SelectionMode.Multiple:
                    if (SelectedItems.Remove(item))
                    {
                        removed.Add(item);
                    }
                    else
                    {
                        SelectedItems.Add(item);
                        added.Add(item);
                    }
                    SelectedItem = SelectedItems.FirstOrDefault();
                    break;
                default:
                    if (Equals(SelectedItem, item))
                    {
                        if (SelectionMode != SelectionMode.SingleDeselect)
                        {
                            return;
                        }
                        removed.Add(item);
                        SelectedItems.Clear();
                        SelectedItem = null;
                        break;
                    }
                    removed.AddRange(SelectedItems);
                    SelectedItems.Clear();
                    SelectedItems.Add(item);
                    added.Add(item);
                    SelectedItem = item;
                    break;
            }
            SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs(added, removed));
        }

        /// <summary>
        /// Lays the rows out again. Views of items still present are kept (fresh=false); the rest
        /// are created, and ItemAppearing / ItemDisappearing report the items that came and went.
        /// A rebuild asked for while one runs (from an event handler) runs right after it.
        /// </summary>
        void Rebuild(bool fresh)
        {
            if (building)
            {
                pending = true;
                return;
            }
            building = true;
            try
            {
                do
                {
                    pending = false;
                    BuildRows(fresh);
                    fresh = false;
                }
                while (pending);
            }
            finally
            {
                building = false;
            }
        }

        void BuildRows(bool fresh)
        {
            var oldViews = fresh ? new Dictionary<object, View>(new ReferenceComparer()) : itemViews;
            var newViews = new Dictionary<object, View>(new ReferenceComparer());
            var appeared = new List<object>();
            rows.Orientation = Orientation == Orientation.Horizontal ? StackOrientation.Horizontal : StackOrientation.Vertical;
            rows.Children.Clear();
            AddTemplateView(HeaderTemplate);
            var items = DataSource.DisplayItems;
            for (int row = 0; row < items.Count; row++)
            {
                object item = items[row];
                if (item is GroupResult)
                {
                    rows.Children.Add(CreateRowView(GroupHeaderTemplate, item));
                    continue;
                }
                // A null item gets a new row each time: it cannot be a key.
                if (item == null || newViews.ContainsKey(item) || !oldViews.TryGetValue(item, out View view))
                {
                    view = CreateRowView(ItemTemplate, item);
                    appeared.Add(item);
                }
                if (item != null)
                {
                    newViews[item] = view;
                }
                SizeRow(view, item, row);
                rows.Children.Add(view);
            }
            AddTemplateView(FooterTemplate);
            var disappeared = itemViews.Keys.Where(k => !newViews.ContainsKey(k) || fresh).ToList();
            itemViews = newViews;
            foreach (var item in disappeared)
            {
                ItemDisappearing?.Invoke(this, new ItemDisappearingEventArgs(item));
            }
            foreach (var item in appeared)
            {
                ItemAppearing?.Invoke(this, new ItemAppearingEventArgs(item));
            }
            UpdateScrollAxis();
        }

        void AddTemplateView(DataTemplate template)
        {
            if (template != null)
            {
                var content = template.CreateContent();
                var view = content as View ?? (content as ViewCell)?.View;
                if (view != null)
                {
                    rows.Children.Add(view);
                }
            }
        }

        View CreateRowView(DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(item, this);
            }
            var content = template?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View
                ?? new Label { Text = (item is GroupResult group ? group.Key : item)?.ToString() };
            view.BindingContext = item;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => SendItemTapped(item);
            view.GestureRecognizers.Add(tap);
            return view;
        }

        void SizeRow(View view, object item, int row)
        {
            var args = new QueryItemSizeEventArgs(item, row, ItemSize);
            QueryItemSize?.Invoke(this, args);
            if ((args.Handled || AutoFitMode == AutoFitMode.None) && args.ItemSize > 0)
            {
                if (Orientation == Orientation.Horizontal)
                {
                    view.WidthRequest = args.ItemSize;
                }
                else
                {
                    view.HeightRequest = args.ItemSize;
                }
            }
        }

        void UpdateScrollAxis()
        {
            var axis = VisualContainer?.ScrollRows;
            if (axis == null)
            {
                return;
            }
            bool horizontal = Orientation == Orientation.Horizontal;
            axis.TotalExtent = rows.Children.Sum(v => Math.Max(0, horizontal ? v.WidthRequest : v.HeightRequest));
            axis.ScrollPageSize = Math.Max(0, horizontal ? Width : Height);
            axis.RaiseChanged();
        }

        class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
