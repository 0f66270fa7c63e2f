/*
 * Observable group that shows or hides a fixed set of backing items under a key. Because
 * _collapsed starts false, the items constructor copies every item into the visible list straight
 * away. Setting Collapsed to true clears the visible list, and setting it to false re-adds the
 * backing items. Each change raises PropertyChanged for Collapsed. Collapsing never alters the
 * backing sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Collections.ObjectModel;

namespace Dordetro.Core.Model.ListView
{
    public class CollapsibleGroup<TK, T> : ObservableCollection<T>, IDisposable
    {
        public TK Key { get; }

        private bool _collapsed;
        /// <summary>
        /// Enumerated again on every expand, so a lazy query passed in runs each time.
        /// </summary>
        private readonly IEnumerable<T> _items;

        public bool Collapsed
        {
            get => _collapsed;

            set
            {
                // Only a change of state is handled, so expanding twice does not show the items
                // twice.
                if (_collapsed != value)
                {
                    HandleCollapse(value);
                }
            }
        }

        public CollapsibleGroup(TK key)
        {
            Key = key;
            // Empty backing list, so expanding a group built with only a key shows nothing.
            _items = new List<T>();
        }

        public CollapsibleGroup(TK key, IEnumerable<T> items)
        {
            Key = key;

            _items = items;
            HandleCollapse(_collapsed);
        }

        public T LastItem()
        {
            return Items.LastOrDefault();
        }
        
        public void Dispose()
        {
            // Clears only the visible items; the backing sequence is kept.
            Items?.Clear();
        }

        /// <summary>
        /// Expanding appends every backing item without clearing first, so it runs only when the
        /// group is collapsed or new.
        /// </summary>
        private void HandleCollapse(bool value)
        {
            _collapsed = value;

            if (value)
            {
                ClearItems();
            }
            else
            {
                foreach (var item in _items)
                {
                    Add(item);
                }
            }

            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(Collapsed)));
        }

        public string TableTitle
        {
            get
            {
                // Null whenever TK is not string.
                return Key as string;
            }
        }

        public bool CanGoBack
        {
            get
            {
                return false;
            }
        }
    }
}
