// Stand-in for the Syncfusion.DataSource.Portable package (Syncfusion.DataSource.Extensions),
// written from the app's callers.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Syncfusion.DataSource.Extensions
{
    /// <summary>One group of a grouped data source: its key, level (1 = top), rows and subgroups.</summary>
    public class GroupResult : INotifyPropertyChanged
    {
        object key;
        bool isExpand = true;

        internal readonly List<object> ItemList = new List<object>();
        internal readonly List<GroupResult> SubGroupList = new List<GroupResult>();
        internal string Path;

        public event PropertyChangedEventHandler PropertyChanged;

        public object Key
        {
            get => key;
            set
            {
                key = value;
                OnPropertyChanged();
            }
        }

        public bool IsExpand
        {
            get => isExpand;
            set
            {
                isExpand = value;
                OnPropertyChanged();
            }
        }

        public int Level { get; internal set; }
        public int Count => ItemList.Count;
        public IEnumerable<object> Items => ItemList;

        /// <summary>The next level's groups, or null at the last grouping level.</summary>
        public IEnumerable<GroupResult> SubGroups => SubGroupList.Count > 0 ? SubGroupList : null;

        void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public static class DataSourceExtensions
    {
        /// <summary>The items of an untyped sequence as a list of T (e.g. a group's Items).</summary>
        public static List<T> ToList<T>(this IEnumerable source)
        {
            return source.Cast<T>().ToList();
        }
    }
}
