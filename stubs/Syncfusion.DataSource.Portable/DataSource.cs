// Stand-in for the Syncfusion.DataSource.Portable package (Syncfusion.DataSource), written from
// the app's callers: filtering, sorting and grouping of a list's items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Syncfusion.DataSource.Extensions;

namespace Syncfusion.DataSource
{
    public enum ListSortDirection
    {
        Ascending,
        Descending
    }

    /// <summary>A comparer that is told the direction of the descriptor it sorts for.</summary>
    public interface ISortDirection
    {
        ListSortDirection SortDirection { get; set; }
    }

    public class SortDescriptor
    {
        public string PropertyName { get; set; }
        public ListSortDirection Direction { get; set; }
        public IComparer<object> Comparer { get; set; }
    }

    /// <summary>
    /// This stub groups only by reading the property named in PropertyName, unlike the Syncfusion
    /// GroupDescriptor, which also takes a KeySelector function to compute each item's group key.
    /// </summary>
    public class GroupDescriptor
    {
        public string PropertyName { get; set; }
    }

    /// <summary>The top-level groups of a data source.</summary>
    public class GroupList : List<GroupResult>
    {
    }

    /// <summary>
    /// Views a source collection: Filter, then SortDescriptors, then GroupDescriptors (one level
    /// per descriptor). Items holds the filtered, sorted items; DisplayItems adds a GroupResult
    /// header before each group's rows and leaves out the rows of collapsed groups. Any change
    /// of the source collection or the descriptors rebuilds the view and raises Changed.
    /// </summary>
    public class DataSource
    {
        IEnumerable source;
        readonly Dictionary<string, bool> expandState = new Dictionary<string, bool>();

        public DataSource()
        {
            GroupDescriptors.CollectionChanged += (s, e) => Refresh();
            SortDescriptors.CollectionChanged += (s, e) => Refresh();
        }

        /// <summary>Raised after each rebuild.</summary>
        public event EventHandler Changed;

        public IEnumerable Source
        {
            get => source;
            set
            {
                if (source is INotifyCollectionChanged oldCollection)
                {
                    oldCollection.CollectionChanged -= OnSourceCollectionChanged;
                }
                source = value;
                if (source is INotifyCollectionChanged newCollection)
                {
                    newCollection.CollectionChanged += OnSourceCollectionChanged;
                }
                Refresh();
            }
        }

        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();
        public ObservableCollection<SortDescriptor> SortDescriptors { get; } = new ObservableCollection<SortDescriptor>();
        public Predicate<object> Filter { get; set; }
        public IList<object> Items { get; private set; } = new List<object>();
        public IList<object> DisplayItems { get; private set; } = new List<object>();
        public GroupList Groups { get; private set; } = new GroupList();

        public void RefreshFilter()
        {
            Refresh();
        }

        public void Refresh()
        {
            IEnumerable<object> items = source?.Cast<object>() ?? Enumerable.Empty<object>();
            if (Filter != null)
            {
                items = items.Where(i => Filter(i));
            }
            foreach (var sort in SortDescriptors.Where(d => !IsGroupProperty(d.PropertyName)).Reverse())
            {
                var comparer = ComparerFor(sort);
                items = items.OrderBy(i => ReadProperty(i, sort.PropertyName), comparer).ToList();
            }
            Items = items.ToList();
            Groups = new GroupList();
            Groups.AddRange(MakeGroups(Items, 0, ""));
            var display = new List<object>();
            if (GroupDescriptors.Count == 0)
            {
                display.AddRange(Items);
            }
            else
            {
                AddDisplayItems(Groups, display);
            }
            DisplayItems = display;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Expands or collapses a group and rebuilds the view.</summary>
        public void SetExpanded(GroupResult group, bool expanded)
        {
            group.IsExpand = expanded;
            expandState[group.Path] = expanded;
            Refresh();
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        bool IsGroupProperty(string propertyName)
        {
            return GroupDescriptors.Any(g => g.PropertyName == propertyName);
        }

        List<GroupResult> MakeGroups(IList<object> items, int level, string parentPath)
        {
            var groups = new List<GroupResult>();
            if (level >= GroupDescriptors.Count)
            {
                return groups;
            }
            string property = GroupDescriptors[level].PropertyName;
            foreach (var grouping in items.GroupBy(i => ReadProperty(i, property)))
            {
                string path = parentPath + "/" + grouping.Key;
                var group = new GroupResult
                {
                    Key = grouping.Key,
                    Level = level + 1,
                    Path = path,
                    IsExpand = !expandState.TryGetValue(path, out bool expanded) || expanded
                };
                group.ItemList.AddRange(grouping);
                group.SubGroupList.AddRange(MakeGroups(group.ItemList, level + 1, path));
                groups.Add(group);
            }
            var sort = SortDescriptors.FirstOrDefault(d => d.PropertyName == property);
            if (sort != null)
            {
                // A descriptor's Comparer orders whole groups (it is given GroupResult pairs);
                // without one the keys are compared.
                IComparer<object> comparer = sort.Comparer != null ? ComparerFor(sort) : new KeyComparer(sort.Direction);
                groups = groups.OrderBy(g => (object)g, comparer).ToList();
            }
            return groups;
        }

        static void AddDisplayItems(IEnumerable<GroupResult> groups, List<object> display)
        {
            foreach (var group in groups)
            {
                display.Add(group);
                if (!group.IsExpand)
                {
                    continue;
                }
                if (group.SubGroupList.Count > 0)
                {
                    AddDisplayItems(group.SubGroupList, display);
                }
                else
                {
                    display.AddRange(group.ItemList);
                }
            }
        }

        static IComparer<object> ComparerFor(SortDescriptor sort)
        {
            if (sort.Comparer == null)
            {
                return new KeyComparer(sort.Direction);
            }
            if (sort.Comparer is ISortDirection directed)
            {
                directed.SortDirection = sort.Direction;
                return sort.Comparer;
            }
            return sort.Direction == ListSortDirection.Ascending ? sort.Comparer : new ReverseComparer(sort.Comparer);
        }

        internal static object ReadProperty(object item, string propertyName)
        {
            if (item == null || string.IsNullOrEmpty(propertyName))
            {
                return item;
            }
            return item.GetType().GetRuntimeProperty(propertyName)?.GetValue(item);
        }

        class KeyComparer : IComparer<object>
        {
            readonly ListSortDirection direction;

            public KeyComparer(ListSortDirection direction)
            {
                this.direction = direction;
            }

            public int Compare(object x, object y)
            {
                if (x is GroupResult gx && y is GroupResult gy)
                {
                    x = gx.Key;
                    y = gy.Key;
                }
                int result = Comparer<object>.Default.Compare(x, y);
                return direction == ListSortDirection.Ascending ? result : -result;
            }
        }

        class ReverseComparer : IComparer<object>
        {
            readonly IComparer<object> inner;

            public ReverseComparer(IComparer<object> inner)
            {
                this.inner = inner;
            }

            public int Compare(object x, object y)
            {
                return inner.Compare(y, x);
            }
        }
    }
}
