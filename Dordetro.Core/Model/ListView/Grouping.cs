/*
 * Observable collection tagged with a Key, used as one group of items. The items constructor adds
 * straight to the underlying Items list, so no collection-change events fire while it is built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dordetro.Core.Model.ListView
{
    public class Grouping<K, T> : ObservableCollection<T>, IDisposable
    {
        public Grouping(K key) => Key = key;
        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;

            foreach (var item in items)
                Items.Add(item);
        }

        public Grouping(IEnumerable<Grouping<string, object>> enumerable)
        {
            this.enumerable = enumerable;
        }

        IEnumerable<Grouping<string, object>> enumerable;

        public K Key { get; set; }

        /// <summary>
        /// Clears through Items, so no reset notification is raised.
        /// </summary>
        public void Dispose()
        {
            if (this.Items != null)
            {
                this.Items.Clear();
            }
        }
    }
}
