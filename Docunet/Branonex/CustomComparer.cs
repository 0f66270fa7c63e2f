/*
 * Orders objects by the length of their string form, so content is never compared, and the sort
 * direction flips the sign of each result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Syncfusion.DataSource;

namespace Branonex
{
    public class CustomComparer : IComparer<object>, ISortDirection
    {
        ListSortDirection _SortDirection;

        public int Compare(object x, object y)
        {
            // Equal lengths give 0 in either direction; for example "abc" against "de" gives 1
            // when ascending and -1 when descending. A null argument throws when ToString is
            // called on it.
            int leftLength = x.ToString().Length;
            int rightLength = y.ToString().Length;
            if (leftLength.CompareTo(rightLength) > 0)
            {
                return (this.SortDirection == ListSortDirection.Ascending) ? 1 : -1;
            }
            else if (leftLength.CompareTo(rightLength) == -1)
            {
                return (this.SortDirection == ListSortDirection.Ascending) ? -1 : 1;
            }
            return 0;
        }

        public ListSortDirection SortDirection
        {
            get
            {
                return _SortDirection;
            }
            set
            {
                _SortDirection = value;
            }
        }
    }
}
