/*
 * Sorts group results by their keys, reading each key as hyphen-separated numbers compared part by
 * part, so "2-10" sorts after "2-9" instead of before it as plain text would.
 */
using System;
using System.Collections.Generic;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Docunet.Views.TabbedPages
{
    public partial class SearchPage : ContentPage, Behaviours.IActiveAware, Prism.Navigation.IDestructible
    {
        class SortComparer : IComparer<object>
        {
            /// <summary>
            /// Returns 0 whenever either object is not a GroupResult, so such pairs count as equal.
            /// </summary>
            public int Compare(object xobj, object yobj)
            {
                var x = xobj as GroupResult;
                if (x != null)
                {
                    var y = yobj as GroupResult;
                    if (y != null)
                    {
                        // Both keys are split and parsed again on every comparison; nothing is
                        // cached between calls.
                        var xs = SplitKey(x.Key.ToString());
                        var ys = SplitKey(y.Key.ToString());
                        var xe = xs.GetEnumerator();
                        var ye = ys.GetEnumerator();
                        int comparison = 0;
                        // The loop stops at the first part that differs or when the shorter key
                        // runs out; if all shared parts match, the shorter key sorts first.
                        while (comparison == 0 && xe.MoveNext() && ye.MoveNext())
                        {
                            var xi = xe.Current;
                            var yi = ye.Current;
                            comparison = xi.CompareTo(yi);
                        }
                        // Example: "1-2" against "1-2-0" gives [1,2] and [1,2,0]; the shared parts
                        // match, so the counts 2 and 3 decide and "1-2" comes first.
                        return comparison != 0 ? comparison : xs.Count.CompareTo(ys.Count);
                    }
                }
                return 0;
            }

            private List<long> SplitKey(string key)
            {
                var result = new List<long>();
                // An empty key splits into one empty part, giving [0]; a leading hyphen such as
                // "-5" gives [0,5].
                var parts = key.Split(new char[] { '-' });
                foreach (var part in parts)
                {
                    long val;
                    if (long.TryParse(part, out val))
                    {
                        result.Add(val);
                    }
                    else
                    {
                        // Non-numeric parts become 0, so "a-1" and "0-1" compare equal.
                        result.Add(0L);
                    }
                }
                return result;
            }
        }
    }
}
